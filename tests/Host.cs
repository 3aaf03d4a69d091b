using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using MyCoolMod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyCoolMod.Tests
{
    /// <summary>
    /// Starts the game once per run (a second load would patch twice), with a config file that turns
    /// DebugLogging on; each test then gets the config's start values, a new world (which ends the
    /// last one's coroutines) and time enough for every cooldown to pass.
    /// </summary>
    public abstract class Host : IDisposable
    {
        public static readonly string StartOutput;
        private static readonly Dictionary<FieldInfo, object> startValues;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        protected Player player;

        static Host()
        {
            Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
            File.WriteAllText(Path.Combine("BepInEx", "config", "com.norsavan.hornofheimdall.cfg"),
                "[General]\nDebugLogging = true\n");
            var start = new StringWriter();
            var console = Console.Out;
            Console.SetOut(start);
            GameStartup.Start(Path.Combine(AppContext.BaseDirectory, "MyCoolMod.dll"), "English");
            GameStartup.LoadWorld();
            EngineLoop.Frame(0.05f);
            Console.SetOut(console);
            StartOutput = start.ToString();
            startValues = typeof(MyMod).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(ConfigEntry<>))
                .ToDictionary(f => f, f => Entry(f).GetValue(f.GetValue(null)));
        }

        private static PropertyInfo Entry(FieldInfo f) => f.FieldType.GetProperty("Value");

        protected Host()
        {
            foreach (var v in startValues) Entry(v.Key).SetValue(v.Key.GetValue(null), v.Value);
            PlayerPrefs.SetString("language", "English");
            Console.SetOut(output);
            player = GameStartup.LoadWorld();
            EngineLoop.Frame(1000f);
            Output();
        }

        public void Dispose() => Console.SetOut(console);

        /// <summary>Everything printed since the last call.</summary>
        protected string Output()
        {
            string text = output.ToString();
            output.GetStringBuilder().Clear();
            return text;
        }

        protected void NewWorld() => player = GameStartup.LoadWorld();

        protected static void Press(params KeyCode[] keys) => EngineLoop.Frame(0.05f, keys);

        protected static void Wait(float seconds) => EngineLoop.Wait(seconds);

        /// <summary>Another player's horn call, from a position, as it arrives from their peer.</summary>
        protected static void Heard(Vector3 position, Vector3 forward, HornSignalType type, bool reply = false) =>
            GameStartup.OtherPlayerHorn(position, forward, (int)type, reply);

        protected ItemDrop.ItemData Horn => player.GetCurrentWeapon();

        protected SE_HornBuff Buff => player.GetSEMan().GetStatusEffects().OfType<SE_HornBuff>().SingleOrDefault();

        /// <summary>The sound lines of an output, by object name (HeimdallHornSound, ...Echo, ...Shadow).</summary>
        protected static string[] Sounds(string text, string source = "HeimdallHornSound") =>
            text.Split('\n').Where(l => l.StartsWith("[Sound] " + source)).ToArray();

        protected static float Field(string soundLine, string name)
        {
            string value = soundLine.Split(' ').Single(w => w.StartsWith(name + "=")).Substring(name.Length + 1);
            return value == "none" ? -1f : float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
