using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

// Job 8 (the player): health and oxygen, diving, damage, death as a barrel and revival (the pause menu: ItemsTests).
public class PlayerTests
{
    // A hosted game with a second player, Bob, who got ready in the room as his client would.
    static (Player me, Player bob) HostWithBob()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do("click HostButton", "click NewSaveButton", "frames 1", "click Host_1", "frames 3", "peer Bob", "frames 2");
        LobbyRoomManager.singleton.roomSlots.First(p => !p.isLocalPlayer).CmdChangeReadyState(true);
        Game.Do("click Ready", "seconds 4");
        var players = Object.FindObjectsByType<Player>(FindObjectsSortMode.None);
        return (players.Single(p => p.isLocalPlayer), players.Single(p => !p.isLocalPlayer));
    }

    [Fact]
    public void DiveSurfaceGetHurtHealDieInDeepWaterAndAreRevivedFromTheBarrel()
    {
        var (me, bob) = HostWithBob();
        // No sharks here: their bites would blur the health counted below.
        Object.Destroy(Object.FindFirstObjectByType<SharkSpawner>().gameObject);
        foreach (var shark in Object.FindObjectsByType<Shark>(FindObjectsSortMode.None)) Object.Destroy(shark.gameObject);
        Assert.Same(me.transform, Camera.main.transform.parent);
        Assert.True(Cursor.lockState == CursorLockMode.Locked && !Cursor.visible);
        // The mouse turns the player and tilts its camera (a look up tilts it up), within limits.
        Game.Do("mouse 900 0", "frames 1");
        Assert.Equal(90f, me.transform.eulerAngles.y, 1f);
        Game.Do("mouse -900 3000", "frames 1");
        Assert.Equal(0f, Mathf.DeltaAngle(0f, me.transform.eulerAngles.y), 1f);
        Assert.Equal(10f, Vector3.Angle(Vector3.up, Camera.main.transform.forward), 1f);
        Game.Do("mouse 0 -800", "frames 1");

        // Off the deck into the water, then down: bubbles and oxygen going; back up, it refills.
        Game.Do("hold w", "seconds 1", "release w", "seconds 2", "hold leftCtrl", "seconds 2", "release leftCtrl");
        Assert.True(me.depth < -3f && Game.Shown("Bubbles") && me.oxygene < 100);
        Game.Do("hold space", "seconds 3", "release space");
        Assert.True(me.depth > 0f && !Game.Shown("Bubbles"));
        Game.Do("seconds 4");
        Assert.Equal(100, me.oxygene);

        // The debug keys hurt; the HUD bar shows it, and health comes back, 5 a tick once the delay is over.
        var fill = (RectTransform)Game.Find("HealthFill").transform;
        Game.Do("press f1", "press f2", "seconds 0.5");
        Assert.Equal((90f, 90), (me.hp, me.oxygene));
        Assert.InRange(fill.sizeDelta.x, 340f, 370f);
        Game.Do("seconds 4");
        Assert.Equal((100f, 100), (me.hp, me.oxygene));

        // Ahead of the boat and down into the deep water: dead, a barrel with the name; one of two dead is no game over.
        int deaths = 0;
        GameEventsManager.instance.miscEvents.onSomeoneDeath += () => deaths++;
        Game.Do("hold w", "seconds 2", "release w", "hold leftCtrl", "seconds 1", "release leftCtrl");
        var barrel = NetworkClient.localPlayer.GetComponent<Barrel>();
        Assert.Equal((1, SaveManager.Settings.playerName), (deaths, barrel.playerName));
        Assert.Equal("Player_Barrel_" + barrel.playerName, barrel.name);
        Assert.False(me.gameObject.activeSelf || Game.Shown("GameOverPanel"));

        // Bob uses the barrel: back whole, the barrel gone, and no longer counted dead.
        barrel.Interact(bob);
        Game.Do("frames 2");
        Assert.True(me.isLocalPlayer && me.gameObject.activeSelf && me.hp == 100f && barrel == null);
        bob.CmdDie();
        Game.Do("frames 2");
        Assert.False(Game.Shown("GameOverPanel"));
        me.CmdDie();
        Game.Do("frames 2");
        Assert.True(Game.Shown("GameOverPanel"));
    }

    [Fact]
    public void DyingWhileDeadMakesNoSecondBarrelAndCountsOnce()
    {
        var (me, _) = HostWithBob();
        me.CmdDie();
        me.CmdDie();
        Game.Do("frames 2");
        Assert.Single(Object.FindObjectsByType<Barrel>(FindObjectsSortMode.None));
        Assert.False(Game.Shown("GameOverPanel"));
    }
}
