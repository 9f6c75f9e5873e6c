using System;
using UnityEngine;

/// <summary>
/// This class manages all events NOT related to the game of the world.
/// If it is to create a new event it has to manage like this class.
/// </summary>
public class MiscEvents
{
    //Tresaure Collect Event
    //Return money collected and treasure name
    public event Action<int, string> onCoinCollected;

    //Call From Tresaure
    public void CoinCollected(int money, string treasureName)
    {
        // The null check keeps raising an event with no subscribers from throwing. Handlers run
        // synchronously in subscription order, and an exception in one skips the rest.
        if (onCoinCollected != null)
        {
            onCoinCollected(money, treasureName);
        }
    }

    //Place Move
    //Return a string for name place
    public event Action<string> onReachPlace;

    //Call From Place
    public void ReachPlace(string _namePlace)
    {
        // Same guard as CoinCollected. The name is passed on unchecked, so listeners may receive
        // null or an empty string.
        if (onReachPlace != null)
        {
            onReachPlace(_namePlace);
        }
    }

    //Death of some object or player
    //Return nothing
    public event Action onSomeoneDeath;

    //Call From Death
    public void SomeoneDeath()
    {
        if (onSomeoneDeath != null)
        {
            onSomeoneDeath();
        }
    }

    //Event button for the game
    public event Action<GameEventsManager.ActionOn> onGameButtonAction;

    //Call From Game
    public void GameButtonAction(GameEventsManager.ActionOn actionOnThis)
    {
        if (onGameButtonAction != null)
        {
            onGameButtonAction(actionOnThis);
        }
    }
}
