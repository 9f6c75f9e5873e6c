// The host's commands, standing in for the keyboard, the mouse and the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class Commands
{
    public const float FrameTime = 1f / 60f;
    readonly TextWriter output;

    public Commands(TextWriter output) { this.output = output; }

    /// <summary>Runs one command line; false once the program should quit.</summary>
    public bool Execute(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "frames":
                Frames(int.Parse(arg, CultureInfo.InvariantCulture));
                break;
            case "seconds":
                Frames((int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) / FrameTime));
                break;
            case "print":
                Print();
                break;
            case "press":
                HostInput.Press(arg);
                Frames(1);
                break;
            case "hold":
                HostInput.Hold(arg);
                break;
            case "release":
                HostInput.Release(arg);
                break;
            case "mouse":
                HostInput.MoveMouse(ParseVector(arg));
                break;
            case "scroll":
                HostInput.Scroll(new Vector2(0f, float.Parse(arg, CultureInfo.InvariantCulture)));
                break;
            case "click":
                Click(arg);
                break;
            case "type":
                var parts = arg.Split(' ', 2);
                var field = Find<TMP_InputField>(parts[0]);
                if (field == null) break;
                field.text = "";
                field.SimulateTyping(parts.Length > 1 ? parts[1] : "");
                field.onEndEdit.Invoke(field.text);
                break;
            case "slide":
                var slide = arg.Split(' ', 2);
                var slider = Find<Slider>(slide[0]);
                if (slider != null) slider.value = float.Parse(slide[1], CultureInfo.InvariantCulture);
                break;
            case "drag":
                Drag(arg);
                break;
            case "aim":
                Aim(arg);
                break;
            case "teleport":
                // The local player is moved there, as the debug console's teleports move it; a dead one (its barrel) isn't.
                var xyz = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                var mover = NetworkClient.localPlayer?.GetComponent<NetworkTransformBase>();
                if (mover == null) output.WriteLine("no player to teleport");
                else mover.CmdTeleport(new Vector3(xyz[0], xyz[1], xyz[2]));
                break;
            case "serve":
                Serve(arg);
                break;
            case "peer":
                Peer(arg);
                break;
            case "ready":
                // A remote player's client says it is ready, as its room GUI would.
                var slot = LobbyRoomManager.singleton?.roomSlots.Find(p => ((LobbyRoomPlayer)p).PlayerName == arg);
                if (slot != null) slot.CmdChangeReadyState(true);
                else output.WriteLine($"no player {arg} in the room");
                break;
            case "console":
                // A line typed into the in-game debug console.
                IngameDebugConsole.DebugLogConsole.ExecuteCommand(arg);
                break;
            case "quit":
                return false;
            default:
                output.WriteLine($"unknown command: {words[0]}");
                break;
        }
        return !Engine.QuitRequested;
    }

    static Vector2 ParseVector(string arg)
    {
        var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        return new Vector2(xy[0], xy[1]);
    }

    // The active component of that type on an active object of that name; says so when there is none.
    T Find<T>(string name) where T : Component
    {
        var found = UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault(c => c.name == name);
        if (found == null) output.WriteLine($"no {typeof(T).Name} named {name}");
        return found;
    }

    // A UI button by its object's name, else an on-screen (IMGUI) button by its caption, drawn next frame.
    void Click(string name)
    {
        var button = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None).FirstOrDefault(b => b.name == name && b.isActiveAndEnabled);
        if (button == null && !GUIHost.Shown.Any(caption => caption.Split('\n')[0] == name)) button = Captioned(name)?.GetComponent<Button>();
        if (button != null)
        {
            if (button.interactable) button.onClick.Invoke();
            else output.WriteLine($"{name} is not interactable");
            return;
        }
        GUIHost.Click(name);
        Frames(1);
    }

    // An active button by its caption (the first text in it, e.g. a layer row's "Layer 2"), or a child of it
    // by a path from there ("Layer 2/DeleteButton").
    static GameObject Captioned(string path)
    {
        var parts = path.Split('/');
        var t = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
            .FirstOrDefault(b => b.isActiveAndEnabled && b.GetComponentInChildren<TMP_Text>()?.text == parts[0])?.transform;
        foreach (var part in parts.Skip(1)) t = t?.Find(part);
        return t?.gameObject;
    }

    // Drags the active object of that name (or caption, as for click) to the screen point X Y: its drag
    // handlers get the start where it is, a move to the point, and the end there, a frame apart.
    void Drag(string arg)
    {
        var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string name = string.Join(" ", words.Take(words.Length - 2));
        var target = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).FirstOrDefault(t => t.name == name)?.gameObject ?? Captioned(name);
        if (words.Length < 3 || target == null)
        {
            output.WriteLine(words.Length < 3 ? "drag NAME X Y" : $"no {name} to drag");
            return;
        }
        var data = new UnityEngine.EventSystems.PointerEventData(null) { pressPosition = target.transform.position, position = target.transform.position };
        foreach (var handler in target.GetComponents<UnityEngine.EventSystems.IBeginDragHandler>()) handler.OnBeginDrag(data);
        Frames(1);
        data.position = ParseVector(words[^2] + " " + words[^1]);
        foreach (var handler in target.GetComponents<UnityEngine.EventSystems.IDragHandler>()) handler.OnDrag(data);
        Frames(1);
        foreach (var handler in target.GetComponents<UnityEngine.EventSystems.IEndDragHandler>()) handler.OnEndDrag(data);
        Frames(1);
    }

    // Turns the local player toward the named object and points the camera at it.
    void Aim(string name)
    {
        var target = GameObject.Find(name);
        var player = NetworkClient.localPlayer;
        if (target == null || player == null || Camera.main == null)
        {
            output.WriteLine(target == null ? $"no {name} to aim at" : "no player or camera to aim with");
            return;
        }
        var flat = target.transform.position - player.transform.position;
        flat.y = 0f;
        if (flat != Vector3.zero) player.transform.rotation = Quaternion.LookRotation(flat);
        Camera.main.transform.LookAt(target.transform.position);
        output.WriteLine($"{name}: {flat.magnitude:0.0} m ahead, {target.transform.position.y - player.transform.position.y:0.0} m above");
    }

    // Another machine's server, in this process: it advertises the given ship and waits for players.
    void Serve(string shipName)
    {
        SaveManager.Instance.CreateSave(shipName);
        NetworkManager.singleton.StartServer();
        NetworkManager.singleton.GetComponent<LobbyDiscovery>().AdvertiseServer();
        output.WriteLine($"serving {shipName} on port {MainMenuScene.Port}");
    }

    // Another player joins the server of this process under that name; the answer it reads is printed.
    void Peer(string playerName)
    {
        var peer = RemoteClient.Connect(new UriBuilder("kcp", "localhost", MainMenuScene.Port).Uri);
        if (peer == null)
        {
            output.WriteLine("no server to join");
            return;
        }
        peer.RegisterHandler<LobbyAuthenticator.AuthResponseMessage>(msg => output.WriteLine($"{playerName}: {msg.code} {msg.message}"));
        peer.Send(new LobbyAuthenticator.AuthRequestMessage { authPlayerUsername = playerName, authGameVersion = Application.version });
        Frames(1);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.QuitRequested; i++) Engine.Tick(FrameTime);
    }

    void Print()
    {
        output.WriteLine($"scene: {SceneManager.GetActiveScene().name}");
        // The active scene's objects, then those that outlive it.
        foreach (var root in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null)
                     .OrderBy(t => t.gameObject.scene != SceneManager.GetActiveScene()))
            PrintTree(root, 1);
        var texts = UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None)
            .Where(t => t.enabled && !string.IsNullOrEmpty(t.text) && t.GetComponentsInParent<Canvas>().All(c => c.enabled)).ToArray();
        if (texts.Length > 0) output.WriteLine("texts:");
        foreach (var t in texts)
        {
            var colour = ColorUtility.ToHtmlStringRGB(t.color);
            output.WriteLine($"  {t.name}: {t.text.Replace("\n", " / ")}" + (colour == "FFFFFF" ? "" : $" (#{colour})"));
        }
        // Turned or partly filled images, such as a dial's needle and zones: clockwise from the top.
        var dials = UnityEngine.Object.FindObjectsByType<Image>(FindObjectsSortMode.None)
            .Where(i => i.enabled && i.GetComponentsInParent<Canvas>().All(c => c.enabled) && (i.transform.localEulerAngles.z != 0f || i.fillAmount < 1f)).ToArray();
        if (dials.Length > 0) output.WriteLine("dials:");
        foreach (var i in dials)
            output.WriteLine($"  {i.name}: at {(360f - i.transform.localEulerAngles.z) % 360f:0}°" + (i.fillAmount < 1f ? $", {i.fillAmount * 360f:0}° wide" : ""));
        // The icons switched on (ready and speaking icons, the voice chat HUD's), after the object they belong to.
        var icons = UnityEngine.Object.FindObjectsByType<Behaviour>(FindObjectsSortMode.None)
            .Where(b => (b is RawImage || b is CurvedUIUtility.CurvedImage) && b.enabled && b.GetComponentsInParent<Canvas>().All(c => c.enabled)).ToArray();
        if (icons.Length > 0) output.WriteLine("icons: " + string.Join(", ", icons.Select(b => b.transform.root.name + "/" + b.name)));
        var local = NetworkClient.localPlayer != null ? NetworkClient.localPlayer.GetComponent<Player>() : null;
        if (local != null) output.WriteLine($"player: health {local.hp:0}, oxygen {local.oxygene}, depth {local.depth:0.0}, at {local.transform.position}");
        var cycle = UnityEngine.Object.FindFirstObjectByType<DayNightCycle>();
        if (cycle != null) output.WriteLine(WorldScene.State(cycle));
        var sounds = FMOD.Studio.EventInstance.Playing().GroupBy(p => p ?? "(no path)").Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key).ToArray();
        if (sounds.Length > 0) output.WriteLine("sounds playing: " + string.Join(", ", sounds));
        if (GUIHost.Shown.Count > 0) output.WriteLine("on screen: " + string.Join(" | ", GUIHost.Shown).Replace("\n", " / "));
    }

    void PrintTree(Transform t, int depth)
    {
        if (!t.gameObject.activeSelf) return;
        output.WriteLine(new string(' ', depth * 2) + t.name);
        foreach (Transform child in t) PrintTree(child, depth + 1);
    }
}
