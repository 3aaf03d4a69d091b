/*
 * Runs horn use from key press to effect: a Player.Update postfix picks a signal type, checks
 * cooldowns, durability and stamina, pays the costs and starts a coroutine that plays an emote and
 * after 0.35 s broadcasts a routed RPC. Each receiving peer hands the sound to HornSoundEngine
 * and, for other players' horns within the signal's radius, shows a message, records a reply
 * target and may apply SE_HornBuff. Timing state is static and measured in Time.time; a
 * ZNetScene.Awake postfix resets the type, reply and buff cooldowns, rebuilds the registry and
 * registers the RPC on each world load.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MyCoolMod
{
    [HarmonyPatch]
    public static class HornLogic
    {
        private const string RPC_HORN_SIGNAL = "HornOfHeimdall_Signal";
        /// <summary>
        /// Pressing the key within this many seconds of hearing a signal sends a reply of the heard
        /// type instead of a new signal.
        /// </summary>
        private const float REPLY_WINDOW = 10f;
        private const float REPLY_COOLDOWN = 5f;

        /// <summary>
        /// -999 marks never used: Time.time minus it is at least 999, so any cooldown shorter than
        /// that reads as expired.
        /// </summary>
        static Dictionary<HornSignalType, float> lastUseTime = new Dictionary<HornSignalType, float>();
        private static float globalLastUse = -999f;
        private static float lastReplyTime = -999f;
        /// <summary>
        /// Set together with lastBuffReceivedTime, but this one gates pressing the horn and is
        /// reset on world load, while lastBuffReceivedTime gates applying the buff and is not
        /// reset.
        /// </summary>
        static float lastBuffTime = -999f;
        /// <summary>
        /// Remembers which ZRoutedRpc got the handler, so repeated Awake calls don't register twice
        /// on one instance while a new instance gets it again.
        /// </summary>
        private static ZRoutedRpc registeredOn = null;

        private static float lastHeardTime = -100f;
        private static HornSignalType lastHeardType = HornSignalType.Navigation;
        private static float lastBuffReceivedTime = -999f;

        private static KeyCode cachedActivationKey = KeyCode.G;
        private static string cachedActivationKeyString = null;

        private static void InitCooldowns()
        {
            lastUseTime.Clear();
            foreach (HornSignalType type in System.Enum.GetValues(typeof(HornSignalType)))
                lastUseTime[type] = -999f;
            lastReplyTime = -999f;
            lastBuffTime = -999f;
        }

        /// <summary>
        /// The global cooldown is checked first and wins: with GlobalCooldown 3 and the last use at
        /// t=10, a press at t=11.5 reports 1.5 s left for any type. Past that, a reply checks only
        /// REPLY_COOLDOWN and a normal signal only its own type's cooldown.
        /// </summary>
        private static bool IsOnCooldown(HornSignalType type, bool isReply, out float remaining)
        {
            float elapsed = Time.time - globalLastUse;
            float globalCd = MyMod.GlobalCooldown.Value;
            if (elapsed < globalCd)
            {
                remaining = globalCd - elapsed;
                return true;
            }
            if (isReply)
            {
                float replyElapsed = Time.time - lastReplyTime;
                if (replyElapsed < REPLY_COOLDOWN)
                {
                    remaining = REPLY_COOLDOWN - replyElapsed;
                    return true;
                }
                remaining = 0f;
                return false;
            }
            float last = lastUseTime.ContainsKey(type) ? lastUseTime[type] : -999f;
            float cooldown = HornSignalRegistry.GetConfig(type).Cooldown;
            float typeElapsed = Time.time - last;
            if (typeElapsed < cooldown)
            {
                remaining = cooldown - typeElapsed;
                return true;
            }
            remaining = 0f;
            return false;
        }

        /// <summary>
        /// A reply stamps only the reply time, so it does not start the cooldown of the type it
        /// answered.
        /// </summary>
        private static void StartCooldown(HornSignalType type, bool isReply)
        {
            globalLastUse = Time.time;
            if (isReply)
                lastReplyTime = Time.time;
            else
                lastUseTime[type] = Time.time;
        }

        /// <summary>
        /// lastBuffTime is stamped whenever the buff lands on this player, from their own horn or a
        /// heard one, so a buff received from someone else also blocks sounding an Alarm.
        /// </summary>
        private static bool IsBuffOnCooldown(out float remaining)
        {
            float elapsed = Time.time - lastBuffTime;
            float cooldown = MyMod.AlarmBuffCooldown.Value;
            if (elapsed < cooldown)
            {
                remaining = cooldown - elapsed;
                return true;
            }
            remaining = 0f;
            return false;
        }

        private static string GetSignalName(HornSignalType type)
        {
            switch (type)
            {
                case HornSignalType.Navigation: return "Сигнальный зов";
                case HornSignalType.Alarm: return "Боевой сигнал";
                default: return type.ToString();
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPostfix]
        static void InitOnWorldLoad()
        {
            InitCooldowns();
            HornSignalRegistry.Init();
            RegisterRPC();
        }

        private static void RegisterRPC()
        {
            if (ZRoutedRpc.instance == null) return;
            if (registeredOn == ZRoutedRpc.instance) return;
            // The generic types must match the argument order in ActivateHorn's InvokeRoutedRPC
            // call: position, facing, signal type as int, reply flag.
            ZRoutedRpc.instance.Register<Vector3, Vector3, int, bool>(
                RPC_HORN_SIGNAL, OnSignalReceived);
            registeredOn = ZRoutedRpc.instance;
            Debug.Log("[Рог Хеймдалля] RPC зарегистрирован.");
        }

        private static void OnSignalReceived(
            long sender, Vector3 hornPos, Vector3 hornForward,
            int signalTypeInt, bool isReply)
        {
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null) return;

            HornSignalConfig config = HornSignalRegistry.GetConfig((HornSignalType)signalTypeInt);
            float dist = Vector3.Distance(hornPos, localPlayer.transform.position);
            // A call from this peer is the player's own horn, so the sender gets no "heard" prompt
            // and no second buff attempt.
            bool isOwn = sender == ZNet.GetUID();

            // Every receiver hands the sound to HornSoundEngine, which applies its own range; here
            // only the message and buff are limited to the radius.
            HornSoundEngine.Play(hornPos, hornForward, (HornSignalType)signalTypeInt, isReply);

            // Example: with an Alarm radius of 50, a listener 42 m away gets the buff and the
            // message, while one 60 m away only gets whatever HornSoundEngine plays.
            if (!isOwn && config.ApplyBuff && dist <= config.Radius)
                TryApplyBuffToPlayer(localPlayer);

            if (!isOwn && dist <= config.Radius)
            {
                lastHeardTime = Time.time;
                lastHeardType = (HornSignalType)signalTypeInt;

                // Alarm has no ReplyMessage, so its replies fall back to HeardMessage, formatted
                // with the distance rounded to whole units as {0} (42.6 becomes 43) and the key
                // string as {1}.
                string heardMessage = isReply && config.ReplyMessage != null
                    ? config.ReplyMessage
                    : string.Format(config.HeardMessage, dist.ToString("F0"), MyMod.ActivationKey.Value);

                localPlayer.Message(MessageHud.MessageType.TopLeft, heardMessage);
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        [HarmonyPostfix]
        static void HornInput(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;

            // Re-parsed only when the config string changes, so an invalid value warns once and G
            // is used until it is edited.
            if (cachedActivationKeyString != MyMod.ActivationKey.Value)
            {
                if (!System.Enum.TryParse<KeyCode>(MyMod.ActivationKey.Value, true, out cachedActivationKey))
                {
                    cachedActivationKey = KeyCode.G;
                    Debug.LogWarning($"[Рог Хеймдалля] Неверная клавиша активации в конфиге ('{MyMod.ActivationKey.Value}'), использую G.");
                }
                cachedActivationKeyString = MyMod.ActivationKey.Value;
            }

            if (!Input.GetKeyDown(cachedActivationKey)) return;

            var weapon = __instance.GetCurrentWeapon();
            if (weapon == null || weapon.m_dropPrefab == null) return;
            if (weapon.m_dropPrefab.name != "SuperHorn") return;

            HornSignalType desired = HornSignalType.Navigation;
            if (Input.GetKey(KeyCode.LeftShift))
                desired = HornSignalType.Alarm;

            // A pending reply overrides the Shift choice: answering an Alarm sends Alarm even
            // without Shift.
            bool isReply = (Time.time - lastHeardTime) < REPLY_WINDOW;
            if (isReply)
                desired = lastHeardType;

            HornSignalConfig config = HornSignalRegistry.GetConfig(desired);

            // Checks run as cooldown, buff cooldown, durability, then stamina, and nothing is
            // charged until all pass, so a refused press costs nothing.
            if (IsOnCooldown(desired, isReply, out float remaining))
            {
                __instance.Message(MessageHud.MessageType.Center,
                    Loc.Get("cooldown_generic", remaining));
                return;
            }

            if (desired == HornSignalType.Alarm && config.ApplyBuff)
            {
                if (IsBuffOnCooldown(out float buffRemaining))
                {
                    __instance.Message(MessageHud.MessageType.Center,
                        Loc.Get("buff_cooldown_input", buffRemaining));
                    return;
                }
            }

            // Durability must cover the whole cost; with 3 left and a cost of 5 the horn refuses.
            if (weapon.m_durability < config.DurabilityCost)
            {
                __instance.Message(MessageHud.MessageType.Center, Loc.Get("horn_worn_out"));
                return;
            }

            if (config.StaminaCost > 0f && !__instance.HaveStamina(config.StaminaCost))
            {
                __instance.Message(MessageHud.MessageType.Center, Loc.Get("not_enough_stamina"));
                return;
            }

            // Costs are paid now, before the 0.35 s wait, so if ZRoutedRpc is gone after it the
            // signal isn't sent but the costs stay spent.
            StartCooldown(desired, isReply);
            weapon.m_durability -= config.DurabilityCost;
            if (config.StaminaCost > 0f)
                __instance.UseStamina(config.StaminaCost);
            // Clearing the heard time allows one reply per heard signal; the next press starts a
            // fresh one.
            if (isReply)
                lastHeardTime = -100f;

            __instance.StartCoroutine(ActivateHorn(__instance, desired, isReply));
        }

        private static IEnumerator ActivateHorn(Player player, HornSignalType signalType, bool isReply)
        {
            HornSignalConfig config = HornSignalRegistry.GetConfig(signalType);

            player.StartEmote(config.Emote, true);

            yield return new WaitForSeconds(0.35f);

            if (ZRoutedRpc.instance == null) yield break;

            Vector3 pos = player.transform.position + Vector3.up * 1.8f;
            Vector3 forward = player.transform.forward;

            // Target 0 sends to every peer including this one, which is why the handler skips its
            // own signals and the sender's buff is applied just below instead.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RPC_HORN_SIGNAL,
                pos, forward, (int)signalType, isReply);

            if (config.ApplyBuff)
                TryApplyBuffToPlayer(player);

            player.Message(MessageHud.MessageType.Center, isReply
                ? Loc.GetRaw("activate_reply")
                : config.ActivateMessage);
        }

        /// <summary>
        /// Shared by sender and listeners: an active SE_HornBuff is left as is rather than
        /// refreshed, and a new one waits AlarmBuffCooldown after the last; with 60 s and a buff at
        /// t=100, an Alarm heard at t=130 shows 30 s remaining.
        /// </summary>
        private static void TryApplyBuffToPlayer(Player player)
        {
            if (player == null) return;

            var seMan = player.GetSEMan();
            var existing = seMan.GetStatusEffects().Find(se => se.name == "SE_HornBuff");

            if (existing != null)
            {
                Debug.Log("[Рог Хеймдалля] Баф уже активен — не обновляем.");
                return;
            }

            float timeSinceLastBuff = Time.time - lastBuffReceivedTime;
            float buffCooldown = MyMod.AlarmBuffCooldown.Value;
            if (timeSinceLastBuff < buffCooldown)
            {
                float remaining = buffCooldown - timeSinceLastBuff;
                Debug.Log($"[Рог Хеймдалля] Баф на кулдауне — {remaining:F0} сек.");
                player.Message(MessageHud.MessageType.TopLeft, Loc.Get("buff_cooldown_apply", remaining));
                return;
            }

            var buff = ScriptableObject.CreateInstance<SE_HornBuff>();
            buff.name = "SE_HornBuff";
            seMan.AddStatusEffect(buff);

            lastBuffReceivedTime = Time.time;
            lastBuffTime = Time.time;

            Debug.Log($"[Рог Хеймдалля] Баф наложен на {player.GetHoverName()}.");
        }
    }
}
