// Stand-in for MelonLoader, the mod loader that runs inside the game: the attributes, MelonMod, the logger,
// the preferences file, and the loading part that creates the mod and drives its frames. HarmonyX's
// Harmony.PatchAll(Type) is here too, handing on to the real Lib.Harmony.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink)
        {
            SystemType = type;
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer, string name) { }
    }

    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            readonly string _name;

            public Instance(string name) { _name = name; }

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
            public void Error(string text) => Console.WriteLine($"[{_name}] [ERROR] {text}");
        }
    }

    /// <summary>The logger is named from the mod assembly's MelonInfo, so it works before the mod exists.</summary>
    public static class Melon<T>
    {
        public static MelonLogger.Instance Logger { get; } =
            new MelonLogger.Instance(typeof(T).Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? typeof(T).Name);
    }

    public static class MelonPreferences
    {
        public const string FilePath = "UserData/MelonPreferences.cfg";

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName) =>
            new MelonPreferences_Category(identifier);
    }

    public class MelonPreferences_Category
    {
        readonly string _identifier;
        readonly List<(string id, object entry)> _entries = new List<(string, object)>();

        internal MelonPreferences_Category(string identifier) { _identifier = identifier; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName)
        {
            var entry = new MelonPreferences_Entry<T> { Value = defaultValue };
            _entries.Add((identifier, entry));
            return entry;
        }

        /// <summary>Writes this category and its entries to UserData/MelonPreferences.cfg.</summary>
        public void SaveToFile(bool printMessage)
        {
            var lines = new List<string> { $"[{_identifier}]" };
            foreach (var (id, entry) in _entries)
            {
                lines.Add($"{id} = {entry}");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
            File.WriteAllLines(MelonPreferences.FilePath, lines);
        }
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }

        public override string ToString() => Value is bool b ? (b ? "true" : "false") : Value?.ToString();
    }

    /// <summary>
    /// The loading part: creates the mod named by the assembly's MelonInfo, initializes it once, then runs
    /// frames. A frame calls OnUpdate, then OnGUI for the input event and once more for the repaint that is drawn.
    /// </summary>
    public static class MelonHandler
    {
        public static MelonMod LoadMod(Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.OnInitializeMelon();
            return mod;
        }

        public static void RunFrame(MelonMod mod)
        {
            Input.BeginFrame();
            mod.OnUpdate();
            GUI.BeginPass(EventType.MouseDown);
            mod.OnGUI();
            GUI.BeginPass(EventType.Repaint);
            mod.OnGUI();
        }
    }
}

namespace HarmonyLib
{
    /// <summary>HarmonyX's PatchAll(Type), which Lib.Harmony lacks, handed on to Lib.Harmony.</summary>
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
