/*
 * Hosts a game from the menu and holds or releases V, checking the speaking icons (in the room, on
 * the HUD and on the barrel) and the controller's IsSpeaking and the recorder's IsRecording. Each
 * icon counts as shown when its image component is enabled. The second test changes
 * SaveManager.Settings.pushToTalk at runtime to switch from push to talk to an always-on
 * microphone.
 */
using Mirror;
using ProximityChat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 19 (voice chat): push to talk or always on, the speaking icons on the HUD, in the room and on a barrel.
public class VoiceChatTests
{
    static bool HudIcon => Game.Find("VoiceChatIcon").GetComponent<CurvedUIUtility.CurvedImage>().enabled;
    static bool RoomIcon => Game.Find("VoiceIcon").GetComponent<RawImage>().enabled;

    [Fact]
    public void HoldingPushToTalkShowsTheSpeakingIconsInTheRoomOnTheHudAndOnTheBarrel()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do(Game.HostFromTheMenu);
        Assert.False(RoomIcon);
        Game.Do("hold v", "frames 2");
        Assert.True(RoomIcon);
        Game.Do("release v", "frames 2");
        Assert.False(RoomIcon);

        // Ready and four seconds take the host from the room into the game, where the HUD icon
        // replaces the room icon.
        Game.Do("click Ready", "seconds 4", "hold v", "frames 2");
        Assert.True(HudIcon);
        // Dead with the key still down: the barrel has not spoken yet, and the HUD follows it.
        Game.Do("hold w", "seconds 3", "release w", "hold leftCtrl", "seconds 1", "release leftCtrl", "frames 2");
        var barrel = NetworkClient.localPlayer.GetComponent<Barrel>();
        var barrelIcon = barrel.GetComponentInChildren<RawImage>();
        Assert.False(HudIcon || barrelIcon.enabled);
        // After death the key has to be pressed anew before the barrel speaks.
        Game.Do("release v", "frames 1", "hold v", "frames 2");
        Assert.True(HudIcon && barrelIcon.enabled);
        Game.Do("release v", "frames 2");
        Assert.False(HudIcon || barrelIcon.enabled);
    }

    [Fact]
    public void PushToTalkSpeaksWhileTheKeyIsDownAndWithoutItTheMicrophoneStaysOn()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do(Game.HostFromTheMenu);
        var voice = NetworkClient.localPlayer.GetComponent<VoiceChatController>();
        var microphone = voice.GetComponent<VoiceRecorder>();
        (bool, bool) State() => (voice.IsSpeaking, microphone.IsRecording);

        // A fresh start gives push to talk on by default.
        Assert.True(SaveManager.Settings.pushToTalk);
        Game.Do("frames 2");
        Assert.Equal((false, false), State());
        Game.Do("hold v", "frames 2");
        Assert.Equal((true, true), State());
        Game.Do("release v", "frames 2");
        Assert.Equal((false, false), State());

        // The setting is read live: two frames later the microphone records without the key, and V
        // then changes nothing.
        SaveManager.Settings.pushToTalk = false;
        Game.Do("frames 2");
        Assert.Equal((true, true), State());
        Game.Do("press v", "frames 2", "hold v", "frames 2", "release v", "frames 2");
        Assert.Equal((true, true), State());
    }
}
