using UnityEngine;
using Mirror;

/// <summary>
/// This class is executed when a player enters a trigger and is intended to kill them.
/// Such as a water trigger or like when a hanged person falls on the ground
/// </summary>
public class PlayerKiller : NetworkBehaviour
{
    //Called when the player collides with a non-trigger collider
    private void OnCollisionEnter(Collision collision)
    {
    }

    //Called when the player is entering in a collider trigger
    private void OnTriggerEnter(Collider collision)
    {
        Debug.Log("col " + collision.gameObject.name);
        // Looking in parents lets any child collider of a player count.
        Player player = collision.gameObject.GetComponentInParent<Player>();

        //is the one causing the collision
        if (player && player.isLocalPlayer)
        {
            player.CmdDie();
        }
    }
}
