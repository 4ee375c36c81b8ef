// Stand-in for the host: the game with MelonLoader inside it. It loads the world, sets up the game's
// controllers, loads the mod through the MelonLoader stand-in, then runs one frame for each typed command:
// "key F8", "click <text>", "type <text>", "detail <heroID>" (the game opens that hero's panel first),
// or an empty line. End of input ends the program.
using System;
using System.IO;
using System.Text.Json;
using Il2Cpp;
using MelonLoader;
using UnityEngine;

public static class GameHost
{
    public static MelonMod Mod;

    public static int Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "stubs/world.json");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Step(line);
        }
        return 0;
    }

    public static void Start(string worldPath)
    {
        GameController.Instance = new GameController
        {
            worldData = JsonSerializer.Deserialize<WorldData>(File.ReadAllText(worldPath))
        };
        BigMapController.Instance = new BigMapController();
        Mod = MelonHandler.LoadMod(typeof(CustomSectMod.Plugin).Assembly);
    }

    public static void Step(string line)
    {
        Console.WriteLine($"> {line}");
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string argument = space < 0 ? "" : line.Substring(space + 1);
        switch (command)
        {
            case "key": Input.QueueKey(Enum.Parse<KeyCode>(argument)); break;
            case "click": GUI.QueueClick(argument); break;
            case "type": GUI.QueueTyping(argument); break;
            case "detail":
                new HeroDetailController().ShowHeroDetail(GameController.Instance.worldData.GetHero(int.Parse(argument)));
                break;
            case "": break;
            default: Console.WriteLine($"unknown command: {line}"); return;
        }
        MelonHandler.RunFrame(Mod);
    }
}
