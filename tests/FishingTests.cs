/*
 * Drives the fishing rod and its skill check through the host's input commands, reading the
 * wheel's needle and success zone off their rotations and fill amount to time each space press.
 * The first test covers a whole cast: the bite, two hits, a miss, the timeout and recasting. The
 * second calls the private zone test by reflection, then feeds a standalone ProgressionManager to
 * check score, streak, progress and tier.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 15 (fish): the rod in hand, the bobber, the bite and its skill check.
public class FishingTests
{
    static string Text(string name) => Game.Find(name).GetComponent<TMP_Text>().text;
    // An angle on the wheel, clockwise from the top, as the manager turns the needle and the zones.
    static float Angle(string name) => (360f - Game.Find(name).transform.localEulerAngles.z) % 360f;

    // Waits for the needle to be about to enter (hit) or stay out of (miss) the success zone, then presses space.
    static void PressSpace(bool hit)
    {
        float last = Angle("Needle");
        for (int i = 0; i < 200; i++)
        {
            Game.Do("frames 1");
            // The step since the last frame, wrapped modulo 360 so that passing the top still
            // counts as forward, is added to the current angle to predict the next one: last 350
            // and now 10 give a step of 20 and a next of 30.
            float now = Angle("Needle"), next = (now + (now - last + 360f) % 360f) % 360f;
            last = now;
            // How far the predicted needle lies into the zone, clockwise from the zone's start,
            // wrapped into 0..360.
            float into = (next - Angle("SuccessZone") + 360f) % 360f;
            float size = Game.Find("SuccessZone").GetComponent<Image>().fillAmount * 360f;
            // A hit waits until the prediction is more than a degree inside both edges of the
            // zone. A miss waits until it is over 20 degrees past the zone's end and over 20
            // degrees short of its start.
            if (hit ? into > 1f && into < size - 1f : into > size + 20f && into < 340f) { Game.Do("press space"); return; }
        }
        // Reached only when 200 frames pass without a suitable moment.
        Assert.Fail("the needle never came round");
    }

    static void WaitForTheBite()
    {
        // Polls in quarter seconds, for 15 seconds at most.
        for (int i = 0; i < 60 && !Game.Shown("SkillCheck"); i++) Game.Do("seconds 0.25");
        Assert.True(Game.Shown("SkillCheck"));
    }

    [Fact]
    public void TheRodCastsAFishBitesTheSkillCheckScoresAndResetsTheStreakTimesOutAndTheRodReelsIn()
    {
        Game.StartWithShippedItems();
        Game.Do(Game.IntoTheGame);
        Game.Do("scroll 120", "frames 2", "press leftButton", "frames 1");
        Assert.NotNull(Game.Find("Bobber(Clone)"));
        Assert.False(Game.Shown("SkillCheck"));
        WaitForTheBite();
        Assert.True(Game.Find("Bobber(Clone)").GetComponentInChildren<Canvas>().enabled);
        Assert.Equal(("0%", "Score\n0", ""), (Text("SkillCheckPercent"), Text("SkillCheckScore"), Text("SkillCheckStreak")));
        var feedback = (RectTransform)Game.Find("SkillCheckFeedback").transform;
        var rest = feedback.anchoredPosition;

        PressSpace(true);
        PressSpace(true);
        Assert.Equal("x2 Streak!", Text("SkillCheckStreak"));
        // These are lower bounds only: the two hits must add at least 100 and then 125 to the
        // score.
        Assert.True(ProgressionManager.Instance.Score >= 100 + 125 && ProgressionManager.Instance.Progress >= 0.24f);
        Assert.Equal($"Score\n{ProgressionManager.Instance.Score:N0}", Text("SkillCheckScore"));
        float progress = ProgressionManager.Instance.Progress;
        PressSpace(false);
        Assert.Equal(("", "Fail!"), (Text("SkillCheckStreak"), Text("SkillCheckFeedback")));
        Assert.True(ProgressionManager.Instance.Progress < progress);

        // The timer (15 s at most) runs out: the bobber is gone and the rod casts again.
        for (int i = 0; i < 64 && Game.Shown("SkillCheck"); i++) Game.Do("seconds 0.25");
        Game.Do("frames 1");
        Assert.False(Game.Shown("SkillCheck"));
        Assert.Equal("Trop lent!", Text("SkillCheckFeedback"));
        // Each feedback rose from where the text rests, however soon the next one came.
        Game.Do("seconds 1");
        // A second later the feedback text is back at the position captured before the first
        // press.
        Assert.Equal(rest, feedback.anchoredPosition);
        Assert.Null(Game.Find("Bobber(Clone)"));

        Game.Do("press leftButton", "seconds 2");
        Assert.NotNull(Game.Find("Bobber(Clone)"));
        Game.Do("press leftButton", "seconds 1.5");
        Assert.Null(Game.Find("Bobber(Clone)"));
    }

    [Fact]
    public void ZonesWrapPastTheTopAndProgressionClimbsATierEveryFiveSuccesses()
    {
        // IsAngleInZone is private and static, so it is reached by reflection. The cases cover a
        // plain zone from 90 to 105 and one that wraps from 350 through 10.
        var inZone = typeof(SkillCheckManager).GetMethod("IsAngleInZone", BindingFlags.NonPublic | BindingFlags.Static);
        bool In(float angle, float start, float size) => (bool)inZone.Invoke(null, new object[] { angle, start, size });
        Assert.True(In(100f, 90f, 15f) && !In(106f, 90f, 15f) && In(5f, 350f, 20f) && !In(345f, 350f, 20f));

        Game.Start(Scenes.MainMenu);
        var data = Resources.Load<SkillCheckData>("SkillCheck/SkillCheckData");
        var progression = new GameObject("Progression").AddComponent<ProgressionManager>();
        // Set by reflection before any registration, so the calls below use the shipped
        // SkillCheckData asset.
        Fields.Set(progression, "data", data);
        int completed = 0;
        progression.OnTaskCompleted += () => completed++;
        progression.RegisterSuccess(isGreat: false);
        progression.RegisterSuccess(isGreat: true);
        // A plain success followed by a great one gives a streak of 2 and a score of 350.
        Assert.Equal((225 + 100 + 25, 2), (progression.Score, progression.Streak));
        Assert.Equal(0.29f, progression.Progress, 3);
        progression.RegisterFail();
        // A fail zeroes the streak and drops progress from 0.29 to 0.21.
        Assert.Equal((0, 0.21f), (progression.Streak, (float)System.Math.Round(progression.Progress, 2)));
        for (int i = 0; i < 3; i++) progression.RegisterSuccess(isGreat: false);
        // After three more successes the difficulty level is 1 but no task has completed yet. Four
        // more bring progress to exactly 1 and fire OnTaskCompleted once.
        Assert.Equal((1, 0), (progression.DifficultyLevel, completed));
        for (int i = 0; i < 4; i++) progression.RegisterSuccess(isGreat: false);
        Assert.Equal((1, 1, 1f), (progression.DifficultyLevel, completed, progression.Progress));
    }
}
