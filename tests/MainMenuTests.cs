/*
 * Drives the main menu with the Game helper's scripted clicks and waits, then asserts which panels
 * are shown and what the save manager holds. One test opens and closes each menu panel, lets the
 * credits close by themselves and clicks leave. The other writes two save slots and deletes one,
 * then restarts the menu to check the slot list and naming, and hosts the slot that is left.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 1 (Start) and 4 (Saves), from the main menu.
public class MainMenuTests
{
    [Fact]
    public void TheMenuOpensEachPanelAndComesBack()
    {
        Game.Start(Scenes.MainMenu);
        Assert.True(Game.Shown("MainMenuPanel"));
        Assert.False(Game.Shown("ConnectionError"));
        // Each tuple is the button that opens a panel, that panel, and the button that goes back
        // from it.
        foreach (var (button, panel, back) in new[] { ("HostButton", "HostPanel", "BackHostButton"), ("JoinButton", "JoinPanel", "BackJoinButton"),
                     ("SettingsButton", "SettingsPanel", "BackSettingsButton"), ("CreditsButton", "CreditsPanel", "BackCreditsButton") })
        {
            Game.Do("click " + button, "frames 1");
            Assert.True(Game.Shown(panel), panel);
            Assert.False(Game.Shown("MainMenuPanel"));
            Game.Do("click " + back, "frames 1");
            Assert.False(Game.Shown(panel));
            Assert.True(Game.Shown("MainMenuPanel"));
        }

        // The credits scroll past and give the main panel back by themselves.
        Game.Do("click CreditsButton", "seconds 25");
        Assert.False(Game.Shown("CreditsPanel"));
        Assert.True(Game.Shown("MainMenuPanel"));

        Game.Do("click LeaveButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void SaveSlotsAreWrittenDeletedAndHosted()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do("click HostButton", "click NewSaveButton", "click NewSaveButton", "frames 1");
        // Sorted so the check doesn't depend on the order GetSaveNames returns names in.
        Assert.Equal(new[] { "Save_1", "Save_2" }, SaveManager.Instance.GetSaveNames().OrderBy(n => n));

        Game.Do("click Delete_1", "frames 1");
        Assert.Null(Game.Find("Save_1"));
        Assert.Equal(new[] { "Save_2" }, SaveManager.Instance.GetSaveNames().ToArray());
        Assert.Null(SaveManager.Instance.ReadSaveFromFile("Save_1"));

        // The next start lists the save left, and a new slot doesn't take its name.
        long written = SaveManager.Instance.ReadSaveFromFile("Save_2", false).lastSaveTimestamp;
        Game.Start(Scenes.MainMenu, true);
        Game.Do("click HostButton", "click NewSaveButton", "frames 1");
        // The new slot becomes Save_3 rather than reusing the deleted Save_1.
        Assert.Equal(new[] { "Save_2", "Save_3" }, SaveManager.Instance.GetSaveNames().OrderBy(n => n));
        Assert.Equal(written, SaveManager.Instance.ReadSaveFromFile("Save_2", false).lastSaveTimestamp);

        // Host_1 hosts the first listed slot, which after the deletion is Save_2; three frames
        // pass before the scene and connection checks.
        Game.Do("click Host_1", "frames 3");
        Assert.Equal("Save_2", SaveManager.CurrentSave.shipName);
        Assert.Equal(Scenes.Room, SceneManager.GetActiveScene().name);
        Assert.True(NetworkServer.active && NetworkClient.isConnected);
    }
}
