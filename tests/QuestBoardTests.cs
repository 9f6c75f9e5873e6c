using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

// Job 12 (quest board): inspect a note, take it, see it in the quest inventory, track it.
public class QuestBoardTests
{
    // A hosted game, the player swum from the boat to the board (into its trigger).
    static Player HostAtTheBoard()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do("click HostButton", "click NewSaveButton", "frames 1", "click Host_1", "frames 3", "click Ready", "seconds 2");
        Assert.False(Game.Shown("BoardHint"));
        Game.Do("aim QuestBoard", "hold w", "seconds 0.7", "release w", "seconds 0.5");
        Assert.True(Game.Shown("BoardHint"));
        return NetworkClient.localPlayer.GetComponent<Player>();
    }

    static string Text(string name) => Game.Find(name).GetComponentInChildren<TMP_Text>().text;
    static bool Free(Player player) => player.inMenu && Cursor.visible && Cursor.lockState == CursorLockMode.None;
    static bool Held(Player player) => !player.inMenu && !Cursor.visible && Cursor.lockState == CursorLockMode.Locked;

    [Fact]
    public void InspectANoteTakeItSeeItInTheQuestInventoryAndTrackIt()
    {
        var player = HostAtTheBoard();
        Assert.Equal(3, Object.FindObjectsByType<QuestBoardItem>(FindObjectsSortMode.None).Length);
        var column = Game.Find("BoardLevel1").transform;
        Assert.Equal("A chest adrift", column.GetComponentInChildren<QuestBoardItem>().GetComponentInChildren<TMP_Text>().text);

        Game.Do("aim BoardLevel1", "frames 2", "press e", "frames 1");
        Assert.True(Game.Shown("InspectionPanel") && Free(player));
        Assert.Equal(("A chest adrift", "Open a treasure chest"), (Text("InspectionTitle"), Text("InspectionObjective")));

        Game.Do("press e", "frames 1");
        Assert.True(!Game.Shown("InspectionPanel") && column.childCount == 0 && Held(player));

        Game.Do("press i");
        Assert.True(Game.Shown("QuestInventoryPanel") && Free(player));
        Assert.Equal(("A chest adrift", "Suivre"), (Text("CardTitle"), Text("FollowButton")));
        Game.Do("click FollowButton", "frames 1");
        Assert.True(Game.Shown("TrackingPopup"));
        Assert.Equal(("A chest adrift", "Open a treasure chest", "\u2713 Suivie"), (Text("TrackingTitle"), Text("TrackingObjective"), Text("FollowButton")));
        Game.Do("press i");
        Assert.True(!Game.Shown("QuestInventoryPanel") && Held(player));
        Game.Do("press u");
        Assert.False(Game.Shown("TrackingPopup"));
        Game.Do("press u");
        Assert.True(Game.Shown("TrackingPopup"));
    }

    [Fact]
    public void ATakenNoteIsGoneTheNoteMovesOnlyWhileRightDraggedAndTheInventoryStopsWalkingAndTracksNothingAtFirst()
    {
        var player = HostAtTheBoard();
        // Nothing tracked yet: the tracking key shows no popup.
        Game.Do("press u");
        Assert.False(Game.Shown("TrackingPopup"));

        // Inspecting: the mouse moves the note only while the right button is held; the wheel turns it then.
        var note = (RectTransform)Game.Find("BoardLevel0").transform.GetChild(0);
        Game.Do("aim BoardLevel0", "frames 2", "press e", "mouse 50 0", "frames 1");
        var (at, angle) = (note.anchoredPosition, note.localEulerAngles.z);
        Game.Do("hold rightButton", "frames 1", "mouse 50 20", "frames 1", "scroll 120", "frames 1", "release rightButton", "frames 1");
        Assert.Equal(at + new Vector2(50f, 20f), note.anchoredPosition);
        Assert.Equal(Mathf.Repeat(angle - 10f, 360f), Mathf.Repeat(note.localEulerAngles.z, 360f), 3);

        // Taken, the note is gone: E at its place again inspects nothing and adds no second card.
        Game.Do("press e", "frames 1", "aim BoardLevel0", "frames 2", "press e", "frames 1");
        Assert.False(Game.Shown("InspectionPanel"));
        Game.Do("press i", "frames 1");
        Assert.Single(Game.Find("QuestGrid").GetComponentsInChildren<QuestInventoryCard>());

        // With the inventory open the player doesn't walk; closed, it does.
        var from = player.transform.position;
        Game.Do("hold w", "seconds 0.3", "release w");
        Assert.True(Flat(player.transform.position - from).magnitude < 0.1f);
        Game.Do("press i", "hold w", "seconds 0.3", "release w");
        Assert.True(Flat(player.transform.position - from).magnitude > 0.5f);
    }

    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
}
