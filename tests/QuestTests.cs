using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

// Job 11 (quests from characters): the captain's chain (Supplies, then Seaworthy) and the hermit's Favour,
// which needs Supplies.
public class QuestTests
{
    static Player HostAGame(bool withBob = false)
    {
        Game.StartWithShippedItems();
        Game.Do(Game.HostFromTheMenu);
        if (withBob) Game.Do("peer Bob", "frames 2", "ready Bob");
        Game.Do("click Ready", "seconds 4");
        return Object.FindObjectsByType<Player>(FindObjectsSortMode.None).FirstOrDefault(p => !p.isLocalPlayer);
    }

    static int Gold => Object.FindFirstObjectByType<GoldManager>().CurrentGold;
    static int Held(string item) => Inventory.instance.m_buildItems.FirstOrDefault(i => i.data.name == item)?.count ?? 0;
    static QuestInfo Info(string id) => QuestInfoRegistry.instance.GetById(id);
    static QuestPoint Giver(string name) => Game.Find(name).GetComponent<QuestPoint>();
    static QuestState State(string giver) => (QuestState)typeof(QuestPoint).GetField("currentQuestState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Giver(giver));
    // The step under way, as the quest manager holds it.
    static string Step => Game.Find("QuestManager").GetComponentsInChildren<QuestStep>().SingleOrDefault(s => !s.isFinished)?.name.Replace("(Clone)", "");
    static string Log(string quest) => Game.Find("QD" + quest)?.GetComponent<TMP_Text>().text;

    // Presses e on the giver as many times; the line it then says, or null when it says none.
    static string Talk(string giver, int presses = 1)
    {
        Game.Do("aim " + giver, "frames 1");
        for (int i = 0; i < presses; i++) Game.Do("press e", "frames 1");
        var line = Game.Find(giver).transform.Find("Dialogue/DialoguePanel");
        return line.gameObject.activeSelf ? line.GetComponentInChildren<TMP_Text>().text : null;
    }

    [Fact]
    public void TalkGetRefusedAcceptFollowEachKindOfStepHandInForTheRewardsAndChainToTheNext()
    {
        var bob = HostAGame(withBob: true);
        // Off the deck to port, where the aim to the givers and resources is clear.
        Game.Do("hold a", "seconds 0.4", "release a");
        Assert.Equal("Hm? A visitor...", Talk("Hermit"));
        Assert.Equal((null, "I only deal with those who have helped the captain."), (Talk("Hermit"), Talk("Hermit")));
        Assert.Equal(QuestState.REQUIREMENTS_NOT_MET, State("Hermit"));

        Assert.Equal("Ahoy! I am the captain of this boat.", Talk("Captain"));
        Assert.Equal("Then swim out to the buoy and see that it still floats.", Talk("Captain", 4));
        Assert.Null(Talk("Captain"));
        Assert.Equal((QuestState.IN_PROGRESS, "CollectWood"), (State("Captain"), Step));
        Assert.Equal("\n1 - Bring 4 wood to the captain\n2 - Take 25 coins from the treasure\n3 - Swim to the buoy", Log("Supplies"));
        Assert.Equal("50 Gold\n2 Metal", Game.Find("RewardDescription").GetComponent<TMP_Text>().text);

        // The wood floats off the bow: swim north along the port side, past the deck's edge, to see over it;
        // then on to the treasure beyond them.
        foreach (var (route, target, next) in new[]
        {
            (new[] { "aim Hermit", "hold d", "seconds 0.8", "release d" }, "Wood1", "CollectWood"),
            (new string[0], "Wood2", "CollectCoins"),
            (new[] { "aim Treasure", "hold w", "seconds 0.4", "release w" }, "Treasure", "ReachBuoy"),
        })
        {
            Game.Do(route);
            Game.Do("aim " + target, "frames 1", "press e", "frames 1");
            Assert.Equal(next, Step);
        }
        Assert.StartsWith(" <color=green>\n1 - Bring 4 wood", Log("Supplies"));
        Assert.NotNull(Game.Find("CompassBar").transform.Find("Quest"));
        Game.Do("aim Buoy", "hold w", "seconds 1", "release w", "frames 1");
        Assert.Equal((QuestState.CAN_FINISH, null), (State("Captain"), Step));
        Assert.Null(Game.Find("CompassBar").transform.Find("Quest"));

        // Back to the captain: his lines, then the pay (the wood is his).
        Game.Do("aim Captain", "hold w", "seconds 2", "release w");
        Assert.Equal("Here is your pay.", Talk("Captain", 2));
        Assert.Equal((25, 0, 4), (Gold, Held("Metal"), Held("Wood")));
        Assert.Null(Talk("Captain"));
        Assert.Equal((75, 2, 0), (Gold, Held("Metal"), Held("Wood")));
        Assert.Equal((QuestState.CAN_START, QuestState.CAN_START, "Seaworthy"), (State("Captain"), State("Hermit"), Giver("Captain").GetQuestName()));
        Assert.True(Game.Shown("NoQuest"));

        // The next quest of the chain: open the log, build a part as the build menu does, someone dies.
        Assert.Equal("Keep your quest log at hand, build, and learn what the deep does to the careless.", Talk("Captain", 2));
        Assert.Null(Talk("Captain"));
        Assert.Equal("OpenQuestLog", Step);
        Game.Do("press q", "frames 1", "press q", "frames 1");
        Assert.Equal("BuildPart", Step);
        var boat = Object.FindFirstObjectByType<Boat>().transform;
        Object.FindFirstObjectByType<BuildingManager>().CmdBuildServer(0, boat.position + boat.right * 2f, boat.rotation);
        Assert.Equal("SomeoneDies", Step);
        bob.CmdDie();
        Game.Do("frames 1");
        Assert.Equal(QuestState.CAN_FINISH, State("Captain"));

        // Seaworthy has no next quest: the captain has given all he had.
        Assert.Equal("You have learned the sea.", Talk("Captain"));
        Assert.Equal("That is all the work I have. Fair winds!", Talk("Captain"));
        Assert.Equal((175, 3), (Gold, Held("Fabric")));
        Assert.False(Giver("Captain").isStartPoint() || Game.Find("Captain").transform.Find("QuestIcon").gameObject.activeSelf);
        Assert.Equal((null, "Fair winds, sailor."), (Talk("Captain"), Talk("Captain")));
    }

    [Fact]
    public void RequirementsGateTheStartAStepFinishedTwiceInAFrameAdvancesOnceAndRewardsArePaidOnce()
    {
        HostAGame();
        var events = GameEventsManager.instance.questEvents;
        events.RequierementNotMetQuest(Info("Favour"));
        events.StartQuest(Info("Favour"));
        Assert.Equal((QuestState.REQUIREMENTS_NOT_MET, null), (State("Hermit"), Step));

        events.StartQuest(Info("Supplies"));
        var wood = ItemDatabase.Instance.GetItemById("Wood");
        Inventory.instance.CmdAddItem(new Item(wood, 4));
        Inventory.instance.CmdAddItem(new Item(wood, 4));
        Assert.Equal("CollectCoins", Step);
        GameEventsManager.instance.miscEvents.CoinCollected(25, "Treasure");
        GameEventsManager.instance.miscEvents.ReachPlace("Buoy");
        Assert.Equal(QuestState.CAN_FINISH, State("Captain"));

        events.FinishQuest(Info("Supplies"));
        events.FinishQuest(Info("Supplies"));
        Assert.Equal((50, 2, 4), (Gold, Held("Metal"), Held("Wood")));
        // Every prerequisite counts, not only the last: before the unfinished Seaworthy, Supplies lets no one start Favour.
        var needs = Info("Favour").questPrerequisites;
        needs.Insert(0, Info("Seaworthy"));
        events.RequierementNotMetQuest(Info("Favour"));
        needs.RemoveAt(0);
        Assert.Equal(QuestState.REQUIREMENTS_NOT_MET, State("Hermit"));
        events.RequierementNotMetQuest(Info("Favour"));
        Assert.Equal(QuestState.CAN_START, State("Hermit"));

        // The recheck after a hand-in leaves a quest under way as it is, beside another one.
        events.RequierementNotMetQuest(Info("Seaworthy"));
        events.StartQuest(Info("Favour"));
        events.StartQuest(Info("Seaworthy"));
        events.ChangeQuestToNextQuest();
        Assert.Equal(QuestState.IN_PROGRESS, State("Hermit"));
    }
}
