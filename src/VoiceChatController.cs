using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using ProximityChat;
using System;

/// <summary>
/// This class manages the voice communication, using fmod make has a proximity.
/// There is a setting where the player can set it for push to talk, if it is disabled, the player will always be transmitting
/// In the editor, it sends the voice to all the room, so to test these must have a build open.
/// </summary>
[RequireComponent(typeof(VoiceNetworker))]
[RequireComponent(typeof(StudioVoiceEmitter))]
[RequireComponent(typeof(VoiceRecorder))]
public class VoiceChatController : NetworkBehaviour
{
    //Input actions
    InputAction actionPushToTalk;

    //Component
    VoiceNetworker voiceNetworker;
    VoiceRecorder voiceRecorder;

    [SyncVar(hook = nameof(OnSpeakingChanged))]
    private bool isSpeaking = false;

    //Visibility Speaking Icon
    public Action<bool> onSpeakingChanged;

    public bool IsSpeaking => isSpeaking;

    void Start()
    {
        actionPushToTalk = InputSystem.actions.FindAction("Player/PushToTalk");
        actionPushToTalk?.Enable();

        voiceNetworker = GetComponent<VoiceNetworker>();
        voiceRecorder = GetComponent<VoiceRecorder>();

        // -1 means the saved guid matched no input driver, so the recorder keeps its default
        // driver.
        int driverId = FMODUtils.GetInputDriverIdFromGuid(SaveManager.Settings.inputDriver.guid);
        if (voiceRecorder != null && driverId != -1)
            voiceRecorder.SetRecordDriver(driverId);

    }


    /// <summary>
    /// If push to talk is enabled the player will transmit the voice when the button is pressed
    /// If push to talk is disabled the entity will still always broadcast.
    /// </summary>
    void Update()
    {
        // Only the owner records and sends commands. Remote copies only receive the synced
        // isSpeaking.
        if (!isLocalPlayer) return;

        //Check if the player use push to talk
        if (SaveManager.Settings.pushToTalk && actionPushToTalk is not null)
        {
            if (actionPushToTalk.WasPressedThisFrame())
            {
                voiceNetworker.StartRecording();
                CmdSetIsSpeaking(true);
            }
            else if (actionPushToTalk.WasReleasedThisFrame())
            {
                voiceNetworker.StopRecording();
                CmdSetIsSpeaking(false);
            }
        } //If is not, the player will always broadcast
        else if (!voiceRecorder.IsRecording)
        {
            voiceNetworker.StartRecording();
            CmdSetIsSpeaking(true);
        }
    }

    [Command]
    void CmdSetIsSpeaking(bool speaking)
    {
        // Runs on the server. The new value syncs to clients, where OnSpeakingChanged raises
        // onSpeakingChanged for the speaking icon.
        isSpeaking = speaking;
    }

    void OnSpeakingChanged(bool previous, bool current)
    {
        onSpeakingChanged?.Invoke(current);
    }
}
