/*
 * Looks up user-facing text by key in one of two built-in tables. The language preference is read
 * again on every lookup, so a change applies to the next string fetched. GetRaw returns the bare
 * template, and Get formats it with any arguments.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyCoolMod
{
    /// <summary>
    /// Простая локализация - язык берётся из PlayerPrefs игры ("language").
    /// Русский, если выбран Russian, иначе английский.
    /// </summary>
    public static class Loc
    {
        private static bool IsRussian()
        {
            // Any failure while reading the preference falls back to English.
            try { return PlayerPrefs.GetString("language", "English") == "Russian"; }
            catch { return false; }
        }

        public static string GetRaw(string key)
        {
            var table = IsRussian() ? Ru : En;
            // A key missing from the chosen table comes back unchanged, so a typo shows the key
            // itself on screen, and a key missing only from Ru does not fall back to English.
            return table.TryGetValue(key, out string v) ? v : key;
        }

        public static string Get(string key, params object[] args)
        {
            string raw = GetRaw(key);
            // Without arguments the template is returned untouched, so its braces are never
            // parsed; with arguments, string.Format fills the placeholders, e.g.
            // Get("cooldown_generic", 12.4f) gives "Catching your breath... (12s)", and a
            // placeholder index beyond the arguments throws FormatException.
            return (args != null && args.Length > 0) ? string.Format(raw, args) : raw;
        }

        /// <summary>
        /// Both tables hold the same keys, and each key's placeholders must use the same indices in
        /// both, because callers pass one argument list whatever the language.
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            ["item_name"] = "Horn of Heimdall",
            ["item_description"] = "An ancient horn of Bifrost's guardian.\nG - navigation call\nShift+G - battle alarm",
            ["signal_navigation_name"] = "Navigation Call",
            ["signal_alarm_name"] = "Battle Alarm",
            ["activate_navigation"] = "Navigation call!",
            ["activate_alarm"] = "BATTLE ALARM!",
            ["activate_reply"] = "Reply signal!",
            ["heard_navigation"] = "A horn call! ({0}m) [Press {1} to reply]",
            ["heard_alarm"] = "Battle alarm! ({0}m)",
            ["reply_navigation"] = "Reply signal!",
            ["cooldown_generic"] = "Catching your breath... ({0:F0}s)",
            ["buff_cooldown_input"] = "Battle spirit hasn't recovered yet... ({0:F0}s)",
            ["buff_cooldown_apply"] = "Battle spirit hasn't recovered yet ({0:F0}s)",
            ["horn_worn_out"] = "The horn is too worn out!",
            ["not_enough_stamina"] = "Not enough stamina!",
            ["buff_name"] = "Battle Horn",
            ["buff_tooltip_header"] = "The spirit of war fills you!\n",
            ["buff_tooltip_stamina_regen"] = "+{0:F0}% stamina regen\n",
            ["buff_tooltip_stamina_drain"] = "-{0:F0}% stamina drain\n",
            ["buff_tooltip_adrenaline_instant"] = "+{0:F0} instant adrenaline\n",
            ["buff_tooltip_adrenaline_gain"] = "+{0:F0}% adrenaline gain",
        };

        private static readonly Dictionary<string, string> Ru = new Dictionary<string, string>
        {
            ["item_name"] = "Рог Хеймдалля",
            ["item_description"] = "Древний рог стража Биврёста.\nG — сигнальный зов\nShift+G — боевой сигнал",
            ["signal_navigation_name"] = "Сигнальный зов",
            ["signal_alarm_name"] = "Боевой сигнал",
            ["activate_navigation"] = "Сигнальный зов!",
            ["activate_alarm"] = "БОЕВОЙ СИГНАЛ!",
            ["activate_reply"] = "Ответный сигнал!",
            ["heard_navigation"] = "Слышен рог! ({0}м) [Нажми {1} чтобы ответить]",
            ["heard_alarm"] = "Боевой сигнал! ({0}м)",
            ["reply_navigation"] = "Ответный сигнал!",
            ["cooldown_generic"] = "Надо перевести дыхание... ({0:F0} сек)",
            ["buff_cooldown_input"] = "Боевой дух ещё не восстановился... ({0:F0} сек)",
            ["buff_cooldown_apply"] = "Боевой дух ещё не восстановился ({0:F0} сек)",
            ["horn_worn_out"] = "Рог слишком изношен!",
            ["not_enough_stamina"] = "Недостаточно выносливости!",
            ["buff_name"] = "Боевой рог",
            ["buff_tooltip_header"] = "Воинский дух наполняет тебя!\n",
            ["buff_tooltip_stamina_regen"] = "+{0:F0}% реген выносливости\n",
            ["buff_tooltip_stamina_drain"] = "-{0:F0}% расход выносливости\n",
            ["buff_tooltip_adrenaline_instant"] = "+{0:F0} адреналин мгновенно\n",
            ["buff_tooltip_adrenaline_gain"] = "+{0:F0}% набор адреналина",
        };

    }
}
