/*
 * Keeps the shared gold total on the server and announces it through two plain C# events:
 * GoldGained reports an amount earned, and GoldChange reports the new total. Only the server
 * listens for gains and adds them to the synced value, whose hook then raises GoldChange.
 */
using Mirror;
using UnityEngine;

public class GoldEvents
{
    public event System.Action<int> onGoldGained;
    public void GoldGained(int gold)
    {
        onGoldGained?.Invoke(gold);
    }
    
    public event System.Action<int> onGoldChange;
    public void GoldChange(int gold)
    {
        onGoldChange?.Invoke(gold);
    }
}

public class GoldManager : NetworkBehaviour
{
    [Header("Configuration")]
    [SyncVar(hook = nameof(CurrentGoldChanged))]
    private int currentGold = 0;
    public int CurrentGold => currentGold;
    
    public override void OnStartServer()
    {
        GameEventsManager.instance.goldEvents.onGoldGained += GoldGained;
    }

    public override void OnStopServer()
    {
        GameEventsManager.instance.goldEvents.onGoldGained -= GoldGained;
    }
    
    private void Start()
    {
        // Raises the starting value once so listeners show a total before any change arrives.
        GameEventsManager.instance.goldEvents.GoldChange(currentGold);
    }

    private void GoldGained(int gold)
    {
        currentGold += gold;
    }

    private void CurrentGoldChanged(int oldGold, int newGold)
    {
        GameEventsManager.instance.goldEvents.GoldChange(newGold);
    }    
}
