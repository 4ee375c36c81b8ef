using System;
using System.IO;
using CustomSectMod;
using HarmonyLib;
using Il2Cpp;
using Xunit;

// The mod keeps static state and Harmony patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the host on stubs/world.json with a freshly loaded mod and types commands into it.</summary>
public abstract class HostTest : IDisposable
{
    readonly TextWriter _console = Console.Out;
    readonly StringWriter _out = new StringWriter();
    protected readonly string StartOutput;

    protected HostTest()
    {
        new Harmony("CustomSectMod").UnpatchAll("CustomSectMod");
        Plugin.PlayerSectID = -1;
        Plugin.PlayerAreaID = 0;
        Plugin.AllNPCRecruitable = Plugin.AllNPCKillable = Plugin.AllNPCLovable = Plugin.EnablePromotionFeature = false;
        NpcPromotionPatches.ClearCurrentHero();
        Console.SetOut(_out);
        GameHost.Start("world.json");
        StartOutput = _out.ToString();
    }

    protected static WorldData World => GameController.Instance.worldData;

    protected string Run(params string[] lines)
    {
        _out.GetStringBuilder().Clear();
        foreach (var line in lines) GameHost.Step(line);
        return _out.ToString();
    }

    public void Dispose() => Console.SetOut(_console);
}
