// The host's part of starting the game or one of its tools: registers the scenes by name, loads the first
// one and runs the engine stand-in's player loop on the typed commands of standard input.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Debug.Output = Console.Error;
        Scenes.RegisterAll();
        Engine.LoadSceneNow(args.Length > 0 ? args[0] : "Preloader");
        TextScreen.Run(Console.In, Console.Out);
        return 0;
    }
}
