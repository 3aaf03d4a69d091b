/*
 * Keeps one settings object per signal type and a cache of their sound clips. Init first rebuilds
 * the configs from mod config values and localized strings, then loads each wav file they name
 * into a cache keyed by file name; LoadAllSounds walks Configs, so the order matters. GetConfig
 * and GetClip are the lookups, and both fall back when an entry is missing. Both dictionaries are
 * cleared on every Init, so a world load picks up changed settings and re-reads the files from
 * disk.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyCoolMod
{
    // Регистр всех типов сигналов и их конфигураций
    public static class HornSignalRegistry
    {
        // Все конфигурации сигналов
        public static Dictionary<HornSignalType, HornSignalConfig> Configs
            = new Dictionary<HornSignalType, HornSignalConfig>();

        // Загруженные аудиоклипы, обращаемся по имени файла
        private static Dictionary<string, AudioClip> loadedClips = new Dictionary<string, AudioClip>();

        // Инициализация — вызывается при загрузке мира
        public static void Init()
        {
            RegisterSignals();
            LoadAllSounds();
            Debug.Log($"[Рог Хеймдалля] Зарегистрировано {Configs.Count} типов сигналов.");
        }

        // Регистрируем все сигналы с их параметрами
        private static void RegisterSignals()
        {
            // After clearing, only Navigation and Alarm exist; any other enum value resolves
            // through GetConfig's fallback.
            Configs.Clear();

            // Навигационный — звук рога, зовёт союзников
            Configs[HornSignalType.Navigation] = new HornSignalConfig
            {
                Name = Loc.GetRaw("signal_navigation_name"),
                Radius = MyMod.NavRadius.Value,
                Cooldown = MyMod.NavCooldown.Value,
                DurabilityCost = MyMod.NavDurabilityCost.Value,
                StaminaCost = 0f,       // Без расхода выносливости
                SoundFile = "horn.wav",       // Звук рога
                ReplySoundFile = "horn_reply.wav",  // Звук ответного рога
                ApplyBuff = false,
                AffectsEnemies = false,
                AffectsAllies = true,
                EnemyScareRadius = 0f,
                Emote = "cheer",
                ActivateMessage = Loc.GetRaw("activate_navigation"),
                HeardMessage = Loc.GetRaw("heard_navigation"),
                ReplyMessage = Loc.GetRaw("reply_navigation")
            };

            // Боевой — отдельный звук, накладывает баф, тратит выносливость
            Configs[HornSignalType.Alarm] = new HornSignalConfig
            {
                Name = Loc.GetRaw("signal_alarm_name"),
                Radius = MyMod.AlarmRadius.Value,
                Cooldown = MyMod.AlarmCooldown.Value,
                DurabilityCost = MyMod.AlarmDurabilityCost.Value,
                StaminaCost = MyMod.AlarmStaminaCost.Value,
                SoundFile = "horn_alarm.wav",  // Боевой рог
                ReplySoundFile = null,               // Без отдельного ответного звука
                ApplyBuff = true,
                AffectsEnemies = true,
                AffectsAllies = true,
                EnemyScareRadius = MyMod.AlarmScareRadius.Value,
                Emote = "challenge",
                ActivateMessage = Loc.GetRaw("activate_alarm"),
                HeardMessage = Loc.GetRaw("heard_alarm"),
                ReplyMessage = null
            };
        }

        // Загружаем все wav файлы из папки мода
        private static void LoadAllSounds()
        {
            loadedClips.Clear();
            foreach (var kvp in Configs)
            {
                LoadClipIfNeeded(kvp.Value.SoundFile);
                if (kvp.Value.ReplySoundFile != null)
                    LoadClipIfNeeded(kvp.Value.ReplySoundFile);
            }
        }

        private static void LoadClipIfNeeded(string fileName)
        {
            // Null or empty names and names already cached are skipped, so a file named by several
            // configs is read once; a missing file or failed load leaves no entry, and GetClip
            // then moves to its next option.
            if (string.IsNullOrEmpty(fileName) || loadedClips.ContainsKey(fileName)) return;

            string path = System.IO.Path.Combine(MyMod.ModFolder, fileName);
            if (!System.IO.File.Exists(path))
            {
                Debug.LogWarning($"[Рог Хеймдалля] {fileName} не найден.");
                return;
            }

            // A null result is dropped without a warning.
            AudioClip clip = WavLoader.LoadWav(path);
            if (clip != null)
            {
                loadedClips[fileName] = clip;
                Debug.Log($"[Рог Хеймдалля] {fileName} загружен.");
            }
        }

        // Возвращает аудиоклип для сигнала
        public static AudioClip GetClip(HornSignalType type, bool isReply)
        {
            // Unknown types get no clip at all, unlike GetConfig, which falls back to Navigation.
            if (!Configs.ContainsKey(type)) return null;
            // Fallback trace: an Alarm reply has no reply file, so it gets horn_alarm.wav if
            // loaded, else horn.wav; a Navigation reply gets horn_reply.wav, else horn.wav, and
            // never reaches the last fallback since horn.wav is its main file.
            var config = Configs[type];

            // Ответный клип если есть
            if (isReply && config.ReplySoundFile != null
                && loadedClips.TryGetValue(config.ReplySoundFile, out AudioClip replyClip))
                return replyClip;

            // Основной клип
            if (config.SoundFile != null
                && loadedClips.TryGetValue(config.SoundFile, out AudioClip clip))
                return clip;

            // Запасной вариант — обычный рог
            if (type != HornSignalType.Navigation
                && loadedClips.TryGetValue("horn.wav", out AudioClip fallback))
                return fallback;

            // Null when nothing suitable is cached, so callers must handle a missing clip.
            return null;
        }

        // Возвращает конфигурацию для типа сигнала
        public static HornSignalConfig GetConfig(HornSignalType type)
        {
            // Init must have run first: with Configs empty the fallback lookup throws
            // KeyNotFoundException.
            return Configs.ContainsKey(type) ? Configs[type] : Configs[HornSignalType.Navigation];
        }
    }
}
