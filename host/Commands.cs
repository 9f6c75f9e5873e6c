// The host's commands, standing in for the keyboard, the mouse and the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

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
            case "quit":
                return false;
            default:
                output.WriteLine($"unknown command: {words[0]}");
                break;
        }
        return !Engine.QuitRequested;
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.QuitRequested; i++) Engine.Tick(FrameTime);
    }

    void Print()
    {
        output.WriteLine($"scene: {SceneManager.GetActiveScene().name}");
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            PrintTree(root.transform, 1);
    }

    void PrintTree(Transform t, int depth)
    {
        if (!t.gameObject.activeSelf) return;
        output.WriteLine(new string(' ', depth * 2) + t.name);
        foreach (Transform child in t) PrintTree(child, depth + 1);
    }
}
