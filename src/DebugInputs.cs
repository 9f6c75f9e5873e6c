/*
 * Registers console commands that kill or revive the local player, teleport them, spawn creatures
 * or boats, grant items, force the time of day, toggle a free camera and show an FPS counter.
 * Start finds the scene managers and binds each command to a private method. Update caches the
 * local Player once it exists, and most commands read that cached field. Networked commands run as
 * Mirror commands on the server without authority. Teleports and time changes are then echoed to
 * every client through a ClientRpc, so a command has a player to act on only after Update has
 * filled the field.
 */
using System;
using System.Collections.Generic;
using IngameDebugConsole;
using UnityEngine;
using UnityEngine.Rendering;
using Mirror;
using UnityTemplateProjects;
using Random = UnityEngine.Random;

public class DebugInputs : NetworkBehaviour
{
    [Header("References")]
    private Player player;
    private BoatManager boatManager;
    private Inventory inventory;
    private DayNightCycle dayNightCycle;
    [SerializeField] private GameObject gameUI;
    [SerializeField] private SimpleCameraController freecamPrefab;
    [SerializeField] private List<Item> items = new();

    [Header("Position")]
    [SerializeField] private Transform spawnPosition;
    [SerializeField] private Transform islandPosition;
    [SerializeField] private Transform islandTunnel;
    [SerializeField] private Transform islandParkour;

    [Header("Boat Prefabs")]
    [SerializeField] private GameObject littleBoat;
    [SerializeField] private GameObject mediumBoat;
    [SerializeField] private GameObject bigBoat;

    [Header("Life Prefabs")]
    [SerializeField] private GameObject sharkPrefab;
    [SerializeField] private GameObject fishPrefab;
    [SerializeField] private GameObject krakenPrefab;
    /// <summary>
    /// Flipped by the "fps" console command and read every frame by OnGUI.
    /// </summary>
    private bool showFps;
    /// <summary>
    /// Holds the live free camera instance; null means the free camera is off, which is what
    /// ToggleFreecam tests.
    /// </summary>
    private GameObject freecamObject;

    private void Start()
    {
        // Each lookup returns the first instance in the scene, or null if none exists, so the
        // matching commands need that manager present.
        boatManager = FindFirstObjectByType<BoatManager>();
        inventory = FindFirstObjectByType<Inventory>();
        dayNightCycle = FindFirstObjectByType<DayNightCycle>();

        DebugLogConsole.AddCommand("kill", "Kill the local player", KillLocalPlayer);
        DebugLogConsole.AddCommand("revive", "Revive the local player", ReviveLocalPlayer);
        DebugLogConsole.AddCommand<bool>("fps", "Toggle FPS display", () => showFps = !showFps);
        DebugLogConsole.AddCommand("tpSpawn", "Teleport player to the spawn", TpToSpawn);
        DebugLogConsole.AddCommand("tpIsland", "Teleport player to the first island", TpToIsland);
        DebugLogConsole.AddCommand("tpTunnel", "Teleport player to the tunnel island", TpTunnel);
        DebugLogConsole.AddCommand("tpParkour", "Teleport player to the parkour island", TpParkour);
        DebugLogConsole.AddCommand("spawnShark", "Spawn a shark in front of the player", CmdSpawnShark);
        DebugLogConsole.AddCommand("spawnKraken", "Spawn a kraken in front of the player", CmdSpawnKraken);
        DebugLogConsole.AddCommand("tpBoat", "Teleport the boat in front of host", CmdMoveBoat);
        DebugLogConsole.AddCommand("spawnLittleBoat", "Replace the boat by a little boat", CmdSpawnLittleBoat);
        DebugLogConsole.AddCommand("spawnMediumBoat", "Replace the boat by a medium boat", CmdSpawnMediumBoat);
        DebugLogConsole.AddCommand("freecam", "Toggles freecam", ToggleFreecam);
        DebugLogConsole.AddCommand("giveWood", "Give 1000 Wood", AddWood);
        DebugLogConsole.AddCommand("giveMetal", "Metal 1000 Wood", AddMetal);
        DebugLogConsole.AddCommand("giveStone", "Stone 1000 Wood", AddStone);
        DebugLogConsole.AddCommand("giveFabric", "Fabric 1000 Wood", AddFabric);

        DebugLogConsole.AddCommand("day", "Force set day time", CmdSetDay);
        DebugLogConsole.AddCommand("night", "Force set night time", CmdSetNight);
    }

    /// <summary>
    /// Polls each frame so the player reference is picked up whenever the local player appears,
    /// then stops assigning once set.
    /// </summary>
    private void Update()
    {
        // None until the local player has spawned.
        if (player == null && NetworkClient.localPlayer != null)
        {
            player = NetworkClient.localPlayer.gameObject.GetComponent<Player>();
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdMoveBoat()
    {
        boatManager.GetBoat().GetComponent<BoatController>().ForceAnchorLaunch();
        
        Vector3 newPos = player.transform.position + player.transform.forward * 20f;
        boatManager.GetBoat().transform.position = newPos;
    }

    [Command(requiresAuthority = false)]
    private void CmdSpawnShark()
    {
        Vector3 spawnPos = player.transform.position + player.transform.forward * 20f;
        GameObject shark = Instantiate(sharkPrefab, spawnPos, Quaternion.identity);
        NetworkServer.Spawn(shark);
    }

    [Command(requiresAuthority = false)]
    private void CmdSpawnKraken()
    {
        // The kraken goes twice as far ahead as the shark and is forced below the surface. For a
        // player at (10, 2, 0) facing +X, spawnPos becomes (50, -20, 0).
        Vector3 spawnPos = player.transform.position + player.transform.forward * 40f;
        spawnPos.y = -20f;
        GameObject kraken = Instantiate(krakenPrefab, spawnPos, Quaternion.identity);
        NetworkServer.Spawn(kraken);
    }

    /// <summary>
    /// Client-side entry point that sends the local player's NetworkIdentity to the server, which
    /// relays it to all clients.
    /// </summary>
    private void TpToSpawn()
    {
        CmdTpToSpawn(player.GetComponent<NetworkIdentity>());
    }

    [Command(requiresAuthority = false)]
    private void CmdTpToSpawn(NetworkIdentity targetId)
    {
        NetworkIdentity playerObj = player.GetComponent<NetworkIdentity>();
        if (player == null)
        {
            player = NetworkClient.localPlayer.gameObject.GetComponent<Player>();
        }
        RpcTpToSpawn(targetId);
    }

    [ClientRpc]
    private void RpcTpToSpawn(NetworkIdentity targetId)
    {
        // Every client runs this, each asking the target's network transform to move it to that
        // client's scene spawn point.
        targetId.gameObject.GetComponent<NetworkTransformBase>().CmdTeleport(spawnPosition.position);
    }

    /// <summary>
    /// Follows the same client, command, rpc chain as TpToSpawn, with only the destination
    /// transform differing; TpTunnel and TpParkour follow it too.
    /// </summary>
    private void TpToIsland()
    {
        CmdTpToIsland(player.GetComponent<NetworkIdentity>());
    }

    [Command(requiresAuthority = false)]
    private void CmdTpToIsland(NetworkIdentity targetId)
    {
        RpcTpToIsland(targetId);
    }

    [ClientRpc]
    private void RpcTpToIsland(NetworkIdentity targetId)
    {
        targetId.gameObject.GetComponent<NetworkTransformBase>().CmdTeleport(islandPosition.position);
    }

    private void TpTunnel()
    {
        CmdTpTunnel(player.GetComponent<NetworkIdentity>());
    }

    [Command(requiresAuthority = false)]
    private void CmdTpTunnel(NetworkIdentity targetId)
    {
        RpcTpTunnel(targetId);
    }

    [ClientRpc]
    private void RpcTpTunnel(NetworkIdentity targetId)
    {
        targetId.gameObject.GetComponent<NetworkTransformBase>().CmdTeleport(islandTunnel.position);
    }

    private void TpParkour()
    {
        CmdTpParkour(player.GetComponent<NetworkIdentity>());
    }

    [Command(requiresAuthority = false)]
    private void CmdTpParkour(NetworkIdentity targetId)
    {
        RpcTpParkour(targetId);
    }

    [ClientRpc]
    private void RpcTpParkour(NetworkIdentity targetId)
    {
        targetId.gameObject.GetComponent<NetworkTransformBase>().CmdTeleport(islandParkour.position);
    }

    [Command(requiresAuthority = false)]
    private void CmdSpawnLittleBoat()
    {
        // BoatManager.SpawnBoat receives the prefab; the console help describes this as replacing
        // the current boat.
        boatManager.SpawnBoat(littleBoat);
    }

    [Command(requiresAuthority = false)]
    private void CmdSpawnMediumBoat()
    {
        boatManager.SpawnBoat(mediumBoat);
    }

    [Command(requiresAuthority = false)]
    private void CmdSpawnBigBoat()
    {
        boatManager.SpawnBoat(bigBoat);
    }

    /// <summary>
    /// The item list must hold at least four entries in the order wood, metal, stone, fabric, since
    /// each give method reads a fixed index. A shorter list throws ArgumentOutOfRangeException,
    /// while a null slot just skips the call.
    /// </summary>
    private void AddWood()
    {
        if (items[0] != null)
        {
            inventory.CmdAddItem(items[0]);
        }
    }

    private void AddMetal()
    {
        if (items[1] != null)
        {
            inventory.CmdAddItem(items[1]);
        }
    }

    private void AddStone()
    {
        if (items[2] != null)
        {
            inventory.CmdAddItem(items[2]);
        }
    }

    private void AddFabric()
    {
        if (items[3] != null)
        {
            inventory.CmdAddItem(items[3]);
        }
    }

    private void KillLocalPlayer()
    {
        GameObject localPlayer = NetworkClient.localPlayer.gameObject;
        localPlayer.GetComponent<Player>().CmdDie();
    }

    private void ReviveLocalPlayer()
    {
        GameObject localPlayer = NetworkClient.localPlayer.gameObject;
        // Revival goes through the Barrel component on the local player object, using the player
        // that Barrel references rather than the Player component found elsewhere here.
        localPlayer.GetComponent<Barrel>().player.CmdRespawn();
    }

    private void ToggleFreecam()
    {
        GameObject localPlayer = NetworkClient.localPlayer.gameObject;

        if (freecamObject != null)
        {
            // Destroys at once rather than at end of frame, and the field is cleared so the null
            // check below sees the camera as gone.
            DestroyImmediate(freecamObject);
            freecamObject = null;
        }
        else
        {
            freecamObject = Instantiate(freecamPrefab, localPlayer.transform.position, Quaternion.identity).gameObject;
        }

        // True once the free camera is gone, so the player object and game UI come back. When a
        // camera was just created, both are hidden instead.
        bool state = freecamObject == null;
        localPlayer.SetActive(state);
        gameUI.SetActive(state);
    }

    [Command(requiresAuthority = false)]
    private void CmdSetDay()
    {
        RpcSetDay();
    }

    [ClientRpc]
    private void RpcSetDay()
    {
        // Hour 12 is used as midday; the RPC sets it on every client's cycle so all machines
        // agree.
        dayNightCycle.currentHour = 12;
    }

    [Command(requiresAuthority = false)]
    private void CmdSetNight()
    {
        RpcSetNight();
    }

    [ClientRpc]
    private void RpcSetNight()
    {
        // Sets the hour just past zero rather than exactly zero.
        dayNightCycle.currentHour = .001f;
    }

    #region FPS

    private void OnGUI()
    {
        if (!showFps)
        {
            return;
        }
        
        GUIStyle label = new GUIStyle(GUI.skin.label);
        label.alignment = TextAnchor.UpperRight;
        label.fontStyle = FontStyle.Bold;
        label.fontSize = 24;
        // The label spans the screen width and is right-aligned, so it sits in the top-right
        // corner. With an unscaled frame time of 0.016 s, 1/0.016 = 62.5, which the int cast
        // truncates to 62.
        GUI.Label(new Rect(0f, 0f, Screen.width, 30f), "FPS: " + ((int)(1.0f / Time.unscaledDeltaTime)), label);
    }

    #endregion
}
