/*
 * Plugin entry point for BepInEx: on Awake it binds every setting to a public static ConfigEntry
 * that other classes read directly, loads the buff icon from the plugin folder, applies all
 * Harmony patches in this assembly and then calls HornCreator.Init. The mode properties compare
 * the HornMode string on each access, so the sound engine follows config changes on the next
 * signal. SE_HornBuff copies the battle-alarm settings into its inherited stat fields each time it
 * is set up, and builds its name and tooltip through Loc.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace MyCoolMod
{
    /// <summary>
    /// Declared as a hard dependency on Jotunn, so BepInEx loads this plugin only when Jotunn is
    /// present.
    /// </summary>
    [BepInPlugin("com.norsavan.hornofheimdall", "Рог Хеймдалля", "2.1.0")]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    public class MyMod : BaseUnityPlugin
    {
        // ─── Клавиша и режимы ────────────────────────────────────────────────
        public static ConfigEntry<string> ActivationKey;
        /// <summary>
        /// Compared exactly and case-sensitively: any other value makes all three mode flags false,
        /// which the sound engine treats like Realistic, since it only checks IsArcade and
        /// IsSimulation.
        /// </summary>
        public static ConfigEntry<string> HornMode;         // Arcade / Realistic / Simulation

        // ─── Общее ────────────────────────────────────────────────────────────
        public static ConfigEntry<float> GlobalCooldown;    // глобальный таймер между любыми двумя сигналами
        /// <summary>
        /// Final multiplier on horn volume; the main source clamps the product to the 0 to 1 range.
        /// </summary>
        public static ConfigEntry<float> MasterVolume;

        // ─── Навигация (обычный зов) ─────────────────────────────────────────
        public static ConfigEntry<float> NavRadius;
        public static ConfigEntry<float> NavCooldown;
        public static ConfigEntry<float> NavDurabilityCost;

        // ─── Боевой сигнал и бафф ──────────────────────────────────────────
        public static ConfigEntry<float> AlarmRadius;
        public static ConfigEntry<float> AlarmCooldown;
        public static ConfigEntry<float> AlarmDurabilityCost;
        public static ConfigEntry<float> AlarmStaminaCost;
        public static ConfigEntry<float> AlarmBuffDuration;
        public static ConfigEntry<float> AlarmBuffCooldown;           // время до следующего боевого баффа
        /// <summary>
        /// Bonus settings are fractions: 0.30 becomes a ×1.3 regen multiplier and "+30%" in the
        /// tooltip.
        /// </summary>
        public static ConfigEntry<float> AlarmStaminaRegenBonus;
        public static ConfigEntry<float> AlarmStaminaDrainReduction;
        public static ConfigEntry<float> AlarmAdrenalineInstant;
        public static ConfigEntry<float> AlarmAdrenalineGainBonus;
        public static ConfigEntry<float> AlarmScareRadius;             // радиус реакции диких животных

        // ─── Отладка ─────────────────────────────────────────────
        public static ConfigEntry<bool> DebugLogging;                  // подробные логи - по умолчанию выкл

        /// <summary>
        /// Stays null when the icon file is missing, and the buff then gets no icon.
        /// </summary>
        public static Sprite HornBuffIcon;
        public static string ModFolder;

        /// <summary>
        /// Reads HornMode on every access, so it throws if used before Awake has bound the entry.
        /// </summary>
        public static bool IsArcade => HornMode.Value == "Arcade";

        public static bool IsRealistic => HornMode.Value == "Realistic";

        public static bool IsSimulation => HornMode.Value == "Simulation";

        private void Awake()
        {
            // Set first, because LoadBuffIcon builds its path from it.
            ModFolder = Path.GetDirectoryName(Info.Location);
            Debug.Log($"[Рог Хеймдалля] Папка мода: {ModFolder}");

            ActivationKey = Config.Bind("General", "ActivationKey", "G",
                "Key used to blow the horn");

            HornMode = Config.Bind("General", "HornMode", "Simulation",
                "Sound behaviour: Arcade / Realistic / Simulation");

            GlobalCooldown = Config.Bind("General", "GlobalCooldown", 3.0f,
                "Global cooldown between any two signals (sec)");

            MasterVolume = Config.Bind("Sound", "MasterVolume", 0.5f,
                "Overall horn volume (0.0 - 1.0)");

            NavRadius       = Config.Bind("Navigation Call", "Radius", 300f, "Navigation call radius (m)");
            NavCooldown     = Config.Bind("Navigation Call", "Cooldown", 20f, "Navigation call cooldown (sec)");
            NavDurabilityCost = Config.Bind("Navigation Call", "DurabilityCost", 3f, "Durability cost per navigation call");

            AlarmRadius     = Config.Bind("Battle Alarm", "Radius", 50f, "Battle alarm radius (m)");
            AlarmCooldown   = Config.Bind("Battle Alarm", "Cooldown", 60f, "Battle alarm cooldown (sec)");
            AlarmDurabilityCost = Config.Bind("Battle Alarm", "DurabilityCost", 8f, "Durability cost per battle alarm");
            AlarmStaminaCost    = Config.Bind("Battle Alarm", "StaminaCost", 20f, "Stamina cost per battle alarm");
            AlarmBuffDuration      = Config.Bind("Battle Alarm", "BuffDuration", 60f, "Battle buff duration (sec)");
            AlarmBuffCooldown      = Config.Bind("Battle Alarm", "BuffCooldown", 120f, "Buff cooldown - cannot be refreshed until it passes (sec)");
            AlarmStaminaRegenBonus = Config.Bind("Battle Alarm", "StaminaRegenBonus", 0.30f, "Stamina regen bonus (+30% = 0.30)");
            AlarmStaminaDrainReduction = Config.Bind("Battle Alarm", "StaminaDrainReduction", 0.30f, "Stamina drain reduction (-30% = 0.30)");
            AlarmAdrenalineInstant     = Config.Bind("Battle Alarm", "AdrenalineInstant", 25f, "Instant adrenaline on activation");
            AlarmAdrenalineGainBonus   = Config.Bind("Battle Alarm", "AdrenalineGainBonus", 0.40f, "Adrenaline gain bonus (+40% = 0.40)");
            AlarmScareRadius = Config.Bind("Battle Alarm", "ScareRadius", 40f, "Radius for scaring wild animals (m)");

            DebugLogging = Config.Bind("General", "DebugLogging", false,
                "Verbose debug logging (e.g. hand-position hierarchy)");

            // Loaded after the settings are bound and before patching and HornCreator.Init, so the
            // icon already exists when they run.
            LoadBuffIcon();

            // PatchAll applies every Harmony patch class in this assembly, and the settings are
            // bound before this, so patched methods can read them from the start.
            new Harmony("com.norsavan.hornofheimdall").PatchAll(System.Reflection.Assembly.GetExecutingAssembly());
            HornCreator.Init();

            Logger.LogInfo("Рог Хеймдалля загружен!");
        }

        private void LoadBuffIcon()
        {
            string path = Path.Combine(ModFolder, "horn_buff_icon.png");
            if (!File.Exists(path))
            {
                Debug.LogWarning("[Рог Хеймдалля] horn_buff_icon.png не найден!");
                return;
            }
            byte[] imageBytes = File.ReadAllBytes(path);
            // LoadImage resizes this 2×2 texture to the PNG's own dimensions.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(imageBytes);
            // The sprite covers the whole texture, pivots at its centre and uses 100 pixels per
            // unit.
            HornBuffIcon = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            Debug.Log("[Рог Хеймдалля] Иконка бафа загружена.");
        }
    }

    /// <summary>
    /// Status effect whose stats are filled from the battle-alarm config on every Setup, so edited
    /// settings apply the next time the buff is applied.
    /// </summary>
    public class SE_HornBuff : SE_Stats
    {
        public override void Setup(Character character)
        {
            m_staminaRegenMultiplier = 1f + MyMod.AlarmStaminaRegenBonus.Value;
            // Stored negated, so a configured reduction of 0.30 becomes -0.30.
            m_runStaminaDrainModifier = -MyMod.AlarmStaminaDrainReduction.Value;
            m_adrenalineUpFront = MyMod.AlarmAdrenalineInstant.Value;
            m_adrenalineModifier = MyMod.AlarmAdrenalineGainBonus.Value;
            m_ttl = MyMod.AlarmBuffDuration.Value;

            m_name = Loc.GetRaw("buff_name");
            // Tooltip text is built in the active language at setup time; with the defaults it
            // reads +30% regen, -30% drain, +25 instant adrenaline and +40% adrenaline gain,
            // formatted with no decimals.
            m_tooltip =
                Loc.GetRaw("buff_tooltip_header") +
                Loc.Get("buff_tooltip_stamina_regen", MyMod.AlarmStaminaRegenBonus.Value * 100f) +
                Loc.Get("buff_tooltip_stamina_drain", MyMod.AlarmStaminaDrainReduction.Value * 100f) +
                Loc.Get("buff_tooltip_adrenaline_instant", MyMod.AlarmAdrenalineInstant.Value) +
                Loc.Get("buff_tooltip_adrenaline_gain", MyMod.AlarmAdrenalineGainBonus.Value * 100f);

            m_icon = MyMod.HornBuffIcon;

            // Called after every field is assigned, so the fields are already set when the base
            // setup runs.
            base.Setup(character);
            Debug.Log($"[Рог Хеймдалля] Боевой баф наложен на {character.GetHoverName()}: " +
                      $"стамина ×{m_staminaRegenMultiplier:F2}, адреналин +{m_adrenalineUpFront:F0}");
        }
    }
}
