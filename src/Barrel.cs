/*
 * Represents a stuck player as a networked barrel. On creation it hides its visual while a death
 * particle effect plays, then shows the visual again. The server fills in the synced name from the
 * owning connection's login data. The name's hook refreshes the name tag, and the tag also follows
 * the voice controller's speaking state. When another player interacts, a command runs on the
 * server, notifies GameOver and sends a target call to the owner's client, which asks its player
 * to respawn.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using ProximityChat;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class Barrel : NetworkBehaviour, IInteractable
{
    [HideInInspector]
    [SyncVar(hook = nameof(OnNameChanged))] public string playerName = "Player";
    [HideInInspector]
    public Player player;
    private StudioVoiceEmitter voiceEmitter;
    private VoiceChatController voiceChatController;
    [SerializeField] private float dieFxTimer = 5f;
    [SerializeField] private float timerBeforeRespawn = 2f;
    [SerializeField] private GameObject dieFx;
    [SerializeField] private TextMeshProUGUI nameTagText;
    [SerializeField] private GameObject visual;

    private GameObject dieFxSystem;

    void Awake()
    {
        voiceEmitter = GetComponent<StudioVoiceEmitter>();
        voiceChatController = GetComponent<VoiceChatController>();
        voiceChatController.onSpeakingChanged += OnSpeakingChanged;
        StartCoroutine(DieFx());
    }

    public override void OnStartServer()
    {
        // With no client connection, or auth data of another type, customAuth is null and the name
        // falls back to a placeholder.
        var customAuth = connectionToClient?.authenticationData as LobbyAuthenticator.PlayerAuthData;
        playerName = customAuth != null
            ? customAuth.playerUsername
            : "Unnamed Player";
    }

    private void Update()
    {
        if (voiceEmitter.enabled)
        {
            // This is set every frame while the emitter is enabled, so the parameter stays at 1.
            voiceEmitter.SetParameter("UnderwaterFilter", 1f);
        }
    }

    private void OnDestroy()
    {
        // Undoes the subscription made in Awake so the controller no longer calls into a destroyed
        // object.
        voiceChatController.onSpeakingChanged -= OnSpeakingChanged;
    }

    private void OnNameChanged(string oldName, string newName)
    {
        UpdateNameTag();
        name = "Player_Barrel_" + newName;
    }

    private void OnSpeakingChanged(bool current)
    {
        UpdateNameTag();
    }

    private void UpdateNameTag()
    {
        // Settle name tag
        if (nameTagText != null)
        {
            nameTagText.SetText(playerName);
        }

        // Settle speaking icon
        RawImage speakingIcon = GetComponentInChildren<RawImage>();
        if (speakingIcon != null)
        {
            speakingIcon.enabled = voiceChatController.IsSpeaking;
        }
    }

    public void Interact(Player player)
    {
        // The barrel's own player cannot free itself; only another player's interaction sends the
        // command.
        if (this.player == player)
        {
            return;
        }

        CmdRevivePlayer(GetComponent<NetworkIdentity>());
    }

    [Command(requiresAuthority = false)]
    void CmdRevivePlayer(NetworkIdentity identity)
    {
        // Any client may call this because no authority is required, but connectionToClient is
        // still the owner's connection, so the owner's client performs the respawn.
        TargetRevivePlayer(connectionToClient);
        Debug.Log("Barrel CmdRevivePlayer: " + playerName);
        FindFirstObjectByType<GameOver>().PlayerRevive(playerName);
    }

    [TargetRpc]
    void TargetRevivePlayer(NetworkConnection target)
    {
        player.CmdRespawn();
    }

    // Label
    public string GetLabel(Player player)
    {
        return "Unstuck";
    }

    private IEnumerator DieFx()
    {
        visual.SetActive(false);
        // Spawn the particle system and make sure it's stopped before we play it
        dieFxSystem = Instantiate(dieFx, transform.position, quaternion.identity);
        yield return null; // Wait a frame to initialize components

        // Stop all particle systems first
        ParticleSystem[] particleSystems = dieFxSystem.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Stop();
        }

        // Play all particle systems
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Play();
        }

        // Wait for the dieFxTimer
        yield return new WaitForSeconds(dieFxTimer);

        // Stop all particle systems before waiting for cleanup
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Stop();
        }

        // Wait for the timerBeforeRespawn
        yield return new WaitForSeconds(timerBeforeRespawn);
        // With the defaults of 5 and 2 seconds, the visual returns about 7 seconds after Awake,
        // and the effect is destroyed 2 seconds after that.
        visual.SetActive(true);

        // Wait an additional 2 seconds before destroy the fx
        yield return new WaitForSeconds(2f);

        Destroy(dieFxSystem);
    }
}
