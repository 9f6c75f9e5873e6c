/*
 * Shows a curved HUD image only while the local player's voice chat controller reports speaking.
 * Each frame it checks whether the local player changed, moves its speaking-changed subscription
 * to the new player's controller and syncs the image at once.
 */
using Mirror;
using UnityEngine;

public class VoiceChatHud : MonoBehaviour
{
    private VoiceChatController voiceChatController;
    private NetworkIdentity lastLocalPlayer;

    private CurvedUIUtility.CurvedImage image;

    // Start is called before the first frame update
    void Start()
    {
        image = this.GetComponent<CurvedUIUtility.CurvedImage>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!NetworkClient.active) { return; }

        var newLocalPlayer = NetworkClient.localPlayer;
        // A null local player (for example after disconnect) also counts as a change, dropping the
        // old subscription.
        if (newLocalPlayer != lastLocalPlayer) {
            if (voiceChatController != null) {
                voiceChatController.onSpeakingChanged -= OnSpeakingChanged;
            }

            lastLocalPlayer = newLocalPlayer;
            voiceChatController = newLocalPlayer?.GetComponent<VoiceChatController>();
            if (voiceChatController != null) {
                voiceChatController.onSpeakingChanged += OnSpeakingChanged;
                // Applies the current speaking state now rather than waiting for the next event.
                OnSpeakingChanged(voiceChatController.IsSpeaking);
            }
        }
    }

    /// <summary>
    /// Unsubscribing keeps the controller from calling back into this destroyed HUD's image.
    /// </summary>
    void OnDestroy() {
        if (voiceChatController != null) {
            voiceChatController.onSpeakingChanged -= OnSpeakingChanged;
        }
    }

    private void OnSpeakingChanged(bool current) {
        image.enabled = current;
    }
}
