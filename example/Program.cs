// The start: does the host's part. The game starts in the language given as the first argument, the
// loader creates the plugin, a world loads, then the player's typed input is read line by line:
//   G, Shift+G (any key name)          that key is pressed for one frame, with LeftShift held for Shift+
//   wait <seconds>                     frames of 0.05 s pass
//   horn <metres> <Navigation|Alarm> [reply]   another player that far in front blows a horn
//   weather <environment> <wind>       the current weather
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MyCoolMod;
using UnityEngine;

string language = args.Length > 0 ? args[0] : "English";
GameStartup.Start(Path.Combine(AppContext.BaseDirectory, "MyCoolMod.dll"), language);
GameStartup.LoadWorld();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "> {0}   (time {1:F2} s)", line.Trim(), Time.time));
    try
    {
        switch (words[0].ToLowerInvariant())
        {
            case "wait":
                EngineLoop.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "horn":
                var type = Enum.Parse<HornSignalType>(words[2], true);
                GameStartup.OtherPlayerHorn(float.Parse(words[1], CultureInfo.InvariantCulture), (int)type,
                    words.Length > 3 && words[3] == "reply");
                break;
            case "weather":
                EnvMan.instance.SetWeather(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            default:
                var keys = words[0].Split('+').Select(k => k.Equals("Shift", StringComparison.OrdinalIgnoreCase)
                    ? KeyCode.LeftShift : Enum.Parse<KeyCode>(k, true)).ToArray();
                EngineLoop.Frame(0.05f, keys);
                break;
        }
    }
    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
    {
        Console.WriteLine($"? {line.Trim()}: {e.Message}");
    }
}
