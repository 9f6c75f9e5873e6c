/*
 * Hosts a game with the shipped items, then drives the debug console through Game.Do command
 * lines. It checks the effects on the local player, on the scene's shark and kraken counts, on the
 * inventory and on the GUI text. The second test sends the same commands with extra arguments and
 * checks that none of their effects appear.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

// Job 20 (debug console): the console commands DebugInputs registers - kill, revive, teleports, spawns, items, fps.
public class DebugConsoleTests
{
    static void HostAGame()
    {
        Game.StartWithShippedItems();
        Game.Do(Game.IntoTheGame);
    }

    /// <summary>
    /// Counts the live objects of type T in the scene; no sort order is asked for because only the
    /// length is used.
    /// </summary>
    static int Count<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None).Length;

    [Fact]
    public void TheConsoleKillsRevivesTeleportsSpawnsGivesAndShowsTheFps()
    {
        HostAGame();
        var me = NetworkClient.localPlayer.GetComponent<Player>();
        Game.Do("console kill", "frames 2");
        // After kill the local player's object carries a Barrel component; revive must then give
        // back the very same GameObject with hp at 100.
        Assert.NotNull(NetworkClient.localPlayer.GetComponent<Barrel>());
        Game.Do("console revive", "frames 2");
        Assert.Same(me.gameObject, NetworkClient.localPlayer.gameObject);
        Assert.Equal(100f, me.hp);

        // From the boat's deck to the island's top, where the player stays.
        Game.Do("console tpIsland", "seconds 1");
        Assert.True(Vector3.Distance(me.transform.position, new Vector3(30f, 3f, 0f)) < 0.1f);

        // The counts are taken before spawning, so the check holds however many sharks or krakens
        // the scene already has.
        int sharks = Count<Shark>(), krakens = Count<Kraken>();
        Game.Do("console spawnShark", "console spawnKraken", "frames 1");
        Assert.Equal((sharks + 1, krakens + 1), (Count<Shark>(), Count<Kraken>()));

        Game.Do("console giveWood", "console giveWood", "console giveFabric", "frames 1");
        // The two giveWood lines stack into one Wood entry of 2000, so each adds 1000, and entries
        // keep the order they were first given in.
        Assert.Equal(new[] { ("Wood", 2000), ("Fabric", 1000) }, Inventory.instance.m_buildItems.Select(i => (i.data.name, i.count)));

        Game.Do("console fps", "frames 1");
        Assert.Contains(GUIHost.Shown, s => s.StartsWith("FPS: "));
    }

    [Fact]
    public void AConsoleLineWithWrongArgumentsIsRefusedWithoutRunning()
    {
        HostAGame();
        // Each line carries an argument its command does not take; the checks below show that none
        // of the three ran.
        Game.Do("console kill now", "console giveWood 1000", "console fps on", "frames 1");
        Assert.NotNull(NetworkClient.localPlayer.GetComponent<Player>());
        Assert.Empty(Inventory.instance.m_buildItems);
        Assert.DoesNotContain(GUIHost.Shown, s => s.StartsWith("FPS: "));
    }
}
