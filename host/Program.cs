// The start: does the engine's part. Registers the scenes, loads the first one and runs frames while it
// reads commands from standard input, one a line (see README.md).
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scenes.RegisterAll();
        Engine.LoadScene(Scenes.Splash);
        var commands = new Commands(Console.Out);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (!commands.Execute(line)) break;
        }
    }
}
