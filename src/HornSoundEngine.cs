/*
 * Decides, for the local player only, whether a horn blown at a given position and facing is
 * heard, and turns the answer into positioned one-shot audio, a visual ping and, when the signal's
 * config allows, creature alerts. Play works out every per-listener factor (range, direction, head
 * turn, obstruction, echo openness, weather) and packs them into a SoundContext that SpawnSound
 * and the acoustic-shadow coroutine read. MyMod's mode flags gate the stages: Arcade drops height,
 * weather, direction, obstruction, filtering and echo, while Simulation adds head turn, space
 * openness and the shadow copy. Delayed sounds run as coroutines started on GameCamera.instance,
 * and each spawned object is destroyed a fixed time after its clip length.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MyCoolMod
{
    public static class HornSoundEngine
    {
        public static void Play(Vector3 hornPos, Vector3 hornForward,
            HornSignalType signalType, bool isReply)
        {
            // Without a local player there is no listener, so nothing is played, shown or alerted.
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null) return;

            var config = HornSignalRegistry.GetConfig(signalType);
            Vector3 playerPos = localPlayer.transform.position;
            float distance = Vector3.Distance(hornPos, playerPos);

            // Within 3 m the listener counts as the one blowing the horn, so the range check,
            // direction and obstruction penalties, head turn, echo and shadow are all bypassed,
            // and the low-pass filter is left wide open.
            bool isSelf = distance < 3f;

            float effectiveRadius = config.Radius;
            // Arcade: без вертикального и погодного модификаторов.
            if (!MyMod.IsArcade)
            {
                // Вертикальный модификатор (+-40%)
                float heightDiff = hornPos.y - playerPos.y;
                // Higher horns carry farther: 20 m above the listener gives 20/40 = 0.5, clamped
                // to 0.4, so a 300 m radius becomes 420 m, while 10 m below gives -0.25 and 225 m.
                float heightModifier = Mathf.Clamp(heightDiff / 40f, -0.4f, 0.4f);
                effectiveRadius *= (1f + heightModifier);

                // Погода
                effectiveRadius *= GetWeatherMultiplier();
            }

            // The listener's own position is the only gate: beyond the adjusted radius this client
            // plays nothing and spawns nothing.
            if (!isSelf && distance > effectiveRadius) return;

            Vector3 toPlayer = (playerPos - hornPos).normalized;
            float dot = Vector3.Dot(hornForward.normalized, toPlayer);
            // Arcade: без учёта направления рога.
            float directionMul = MyMod.IsArcade ? 1f : Mathf.Lerp(0.3f, 1f, (dot + 1f) / 2f);
            if (isSelf) directionMul = 1f;

            // В Arcade препятствия не проверяются.
            bool obstructed = false;
            if (!isSelf && !MyMod.IsArcade)
            {
                LayerMask mask = LayerMask.GetMask("Default", "terrain");
                // Any Default or terrain collider on the straight line from horn to listener marks
                // the path as obstructed, and that later cuts volume and caps the low-pass cutoff.
                obstructed = Physics.Raycast(hornPos, toPlayer, distance, mask);
            }

            float headMul = 1f;
            if (MyMod.IsSimulation && !isSelf)
            {
                Vector3 toHorn = (hornPos - playerPos).normalized;
                float headDot = Vector3.Dot(localPlayer.transform.forward, toHorn);
                // Facing the horn gives 1.1, side-on 0.975 and facing away 0.85, so turning toward
                // the sound can raise the volume slightly.
                headMul = Mathf.Lerp(0.85f, 1.1f, (headDot + 1f) / 2f);
            }

            // Simulation: открытость пространства вокруг рога определяет силу эха.
            float echoStrength = 0.5f;
            if (MyMod.IsSimulation && !isSelf)
                echoStrength = CalculateSpaceOpenness(hornPos, hornForward);

            float weatherCutoffMul = 1f;
            if (!MyMod.IsArcade)
            {
                // Погода дополнительно приглушает высокие частоты
                float weatherMul = GetWeatherMultiplier();
                // Worse weather lowers the cutoff factor: a storm alone (0.8) gives Lerp(1, 0.7,
                // 0.2) = 0.94, and the weakest possible weather value, 0.68, gives about 0.904.
                weatherCutoffMul = Mathf.Lerp(1f, 0.7f, 1f - weatherMul);
            }

            // Share of the adjusted radius already covered, 0 for self; the echo coroutine uses it
            // to darken its filter.
            float dist01 = isSelf ? 0f : Mathf.Clamp01(distance / effectiveRadius);

            var ctx = new SoundContext
            {
                hornPos = hornPos,
                listenerPos = playerPos,
                hornForward = hornForward,
                distance = distance,
                dist01 = dist01,
                directionMul = directionMul,
                headMul = headMul,
                isSelf = isSelf,
                isReply = isReply,
                obstructed = obstructed,
                echoStrength = echoStrength,
                weatherCutoffMul = weatherCutoffMul,
                signalType = signalType
            };

            SpawnSound(ctx);
            SpawnVFX(hornPos);

            // Акустическая тень: только в Simulation, при перекрытой линии видимости и дистанции > 30м.
            if (MyMod.IsSimulation && obstructed && !isSelf && distance > 30f && GameCamera.instance != null)
            {
                // The shadow copy starts 0.5 to 0.8 s after the main sound, chosen at random on
                // each call.
                float delay = UnityEngine.Random.Range(0.5f, 0.8f);
                // A static class cannot host coroutines itself, so it borrows the camera's
                // MonoBehaviour; ctx is a struct, so the coroutine keeps its own copy.
                GameCamera.instance.StartCoroutine(PlayAcousticShadow(ctx, delay));
            }

            // Creatures are alerted only by clients whose listener is in range, because farther
            // listeners returned above.
            if (config.AffectsEnemies && config.EnemyScareRadius > 0f)
                AffectNearbyCreatures(hornPos, config.EnemyScareRadius);
        }

        // ─── Воспроизведение ─────────────────────────────────────────────────

        private static void SpawnSound(SoundContext ctx)
        {
            // No clip for this signal and reply flag means no main sound and no echo, though Play
            // still spawns the VFX.
            AudioClip clip = HornSignalRegistry.GetClip(ctx.signalType, ctx.isReply);
            if (clip == null) return;

            GameObject soundGO = new GameObject("HeimdallHornSound");
            soundGO.transform.position = ctx.hornPos;

            AudioSource source = soundGO.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = ctx.isSelf ? 0.4f : 1.0f;  // свой рог звучит частично 2D
            source.minDistance = 5f;
            // Audible range uses the base config radius, not the height- and weather-adjusted one,
            // fading linearly from 5 m.
            source.maxDistance = HornSignalRegistry.GetConfig(ctx.signalType).Radius * 1.2f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.spread = ctx.isSelf ? 120f : 30f;
            source.dopplerLevel = 0f;

            // Worked example: a listener 100 m away, side-on (0.65), head factor 1, clear path:
            // the distance penalty (100 − 50)/100 = 0.5 gives Lerp(1, 0.15, 0.5) = 0.575, so 0.65
            // × 0.575 ≈ 0.374, and ×0.5 master volume ≈ 0.187.
            float volumeMul = ctx.directionMul * ctx.headMul;
            if (ctx.obstructed)
                volumeMul *= MyMod.IsSimulation ? 0.3f : 0.5f;

            // До 50м громкость не штрафуется
            if (!ctx.isSelf && ctx.distance > 50f)
            {
                // From 150 m on, the penalty stays at its floor of 0.15.
                float distPenalty = Mathf.Clamp01((ctx.distance - 50f) / 100f);
                volumeMul *= Mathf.Lerp(1f, 0.15f, distPenalty);
            }

            volumeMul *= MyMod.MasterVolume.Value;
            // Clamped because the head factor can reach 1.1 and the master volume setting is bound
            // without a range.
            source.volume = Mathf.Clamp01(volumeMul);

            if (!MyMod.IsArcade)
            {
                // ── Фильтр низких частот по расстоянию ────────────────────────
                AudioLowPassFilter lpf = soundGO.AddComponent<AudioLowPassFilter>();

                if (ctx.isSelf)
                {
                    // Свой рог - без фильтрации
                    lpf.cutoffFrequency = 22000f;
                }
                else
                {
                    // Первые 50м сигнал не глушится, к 150м - максимально.
                    float fStart = 50f, fEnd = 150f;
                    float t = Mathf.Clamp01((ctx.distance - fStart) / (fEnd - fStart));
                    // Squaring t keeps the sound bright longer: at 100 m t = 0.5, t² = 0.25 and
                    // cutoff = 14000 − 13200 × 0.25 = 10700 Hz, while at 150 m and beyond it is
                    // 800 Hz.
                    float cutoff = Mathf.Lerp(14000f, 800f, t * t);

                    if (ctx.obstructed)
                        cutoff = Mathf.Min(cutoff, MyMod.IsSimulation ? 1200f : 1800f);

                    cutoff *= ctx.weatherCutoffMul;
                    // 500 Hz is the floor after weather: 800 × 0.904 ≈ 723 Hz stays as it is, but
                    // nothing drops below 500.
                    lpf.cutoffFrequency = Mathf.Max(cutoff, 500f);
                }
                lpf.lowpassResonanceQ = 1f;
            }

            // ── Запуск ────────────────────────────────────────────────
            source.Play();

            // ── Вторичное эхо ──
            if (!MyMod.IsArcade && !ctx.isSelf && ctx.distance > 50f)
            {
                // The delay is the travel time at 343 m/s, the speed of sound in air, so 200 m
                // gives about 0.58 s.
                float echoDelay = ctx.distance / 343f;
                // Scales the already-clamped main volume: 0.187 × 0.3 × 0.5 ≈ 0.028, just above
                // the 0.02 threshold below which no echo is started.
                float echoVol   = source.volume * 0.3f * ctx.echoStrength;
                if (echoVol > 0.02f && GameCamera.instance != null)
                    GameCamera.instance.StartCoroutine(PlayEcho(ctx.hornPos, clip, echoDelay, echoVol, ctx.dist01, HornSignalRegistry.GetConfig(ctx.signalType).Radius));
            }

            // Lifetime is the clip length plus 3 s; the echo owns a separate object, so destroying
            // this one does not cut it off.
            UnityEngine.Object.Destroy(soundGO, clip.length + 3f);
        }

        /// <summary>
        /// Replays the same clip from the horn position after the delay, with wider spread than the
        /// main sound, audible out to the base radius, and a filter that darkens with dist01: 0.5
        /// gives 2000 Hz and the full radius 1000 Hz.
        /// </summary>
        private static IEnumerator PlayEcho(Vector3 pos, AudioClip clip, float delay, float vol, float dist01, float maxDist)
        {
            yield return new WaitForSeconds(delay);
            GameObject go = new GameObject("HeimdallHornEcho");
            go.transform.position = pos;
            AudioSource src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.spatialBlend = 1.0f;
            src.minDistance = 5f;
            src.maxDistance = maxDist;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.spread = 80f;
            src.dopplerLevel = 0f;
            src.volume = vol;
            src.pitch = 0.95f; // эхо чуть ниже по тону
            AudioLowPassFilter lp = go.AddComponent<AudioLowPassFilter>();
            lp.cutoffFrequency = Mathf.Lerp(3000f, 1000f, dist01);
            lp.lowpassResonanceQ = 1f;
            src.Play();
            UnityEngine.Object.Destroy(go, clip.length + 1f);
        }

        /// <summary>
        /// Plays a quieter, duller copy of the clip from a random point 15 to 25 m off the horn
        /// once the delay has passed.
        /// </summary>
        private static IEnumerator PlayAcousticShadow(SoundContext ctx, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The clip is fetched again after the wait instead of being carried in the context.
            AudioClip clip = HornSignalRegistry.GetClip(ctx.signalType, ctx.isReply);
            if (clip == null) yield break;

            // The vertical part is 0.2 to 0.5 before normalising, so the point always lies above
            // the horn, while the horizontal direction is random.
            Vector3 offset = new Vector3(
                UnityEngine.Random.Range(-1f, 1f),
                UnityEngine.Random.Range(0.2f, 0.5f),
                UnityEngine.Random.Range(-1f, 1f)
            ).normalized * UnityEngine.Random.Range(15f, 25f);

            GameObject go = new GameObject("HeimdallHornShadow");
            go.transform.position = ctx.hornPos + offset;
            AudioSource src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.spatialBlend = 1.0f;
            src.minDistance = 5f;
            src.maxDistance = HornSignalRegistry.GetConfig(ctx.signalType).Radius * 0.6f;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.spread = 120f;
            src.dopplerLevel = 0f;
            // Volume keeps only the direction factor and master volume, so head turn, obstruction
            // and distance penalties are not applied here.
            src.volume = ctx.directionMul * 0.4f * MyMod.MasterVolume.Value;
            src.pitch = 0.92f;
            AudioLowPassFilter lp = go.AddComponent<AudioLowPassFilter>();
            lp.cutoffFrequency = 1500f;
            lp.lowpassResonanceQ = 1.2f;
            src.Play();
            UnityEngine.Object.Destroy(go, clip.length + 1f);
        }

        // ─── Влияние на мир ──────────────────────────────────────────────────

        private static void AffectNearbyCreatures(Vector3 pos, float enemyRadius)
        {
            // Животные реагируют в пределах AlarmScareRadius, враги - в пределах enemyRadius.
            float animalCap = MyMod.AlarmScareRadius.Value;
            // Searching out to the larger radius lets one pass serve both rules, and each creature
            // is then tested against its own limit below.
            float searchRadius = Mathf.Max(enemyRadius, animalCap);

            int animalsScared = 0, enemiesAlerted = 0;
            foreach (BaseAI ai in BaseAI.GetAllInstances())
            {
                if (ai == null) continue;
                float dist = Vector3.Distance(pos, ai.transform.position);
                if (dist > searchRadius) continue;

                try
                {
                    Character character = ai.GetComponent<Character>();
                    // Creatures without a Character, or already dead, are skipped and not counted.
                    if (character == null || character.IsDead()) continue;

                    // Приручённых существ сигнал не трогает.
                    if (!character.IsTamed())
                    {
                        AnimalAI animal = ai as AnimalAI;
                        // Example with an enemy radius of 30 and an animal cap of 40: an animal at
                        // 35 m is alerted, a non-animal at 35 m is left alone, and a non-animal at
                        // 20 m is alerted and made aggravated.
                        if (animal != null && dist <= animalCap)
                        {
                            // Дикие животные только настораживаются.
                            ai.Alert();
                            animalsScared++;
                        }
                        else if (animal == null && dist <= enemyRadius)
                        {
                            // Враги настораживаются и становятся агрессивными.
                            ai.Alert();
                            ai.SetAggravated(true, BaseAI.AggravatedReason.Damage);
                            enemiesAlerted++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one creature is logged, and the loop goes on with the rest.
                    Debug.LogWarning($"[Рог Хеймдалля] Ошибка: {ex.Message}");
                }
            }
            // Logged on every call, even when both counts are zero.
            Debug.Log($"[Рог Хеймдалля] Боевой сигнал: {enemiesAlerted} врагов встревожено, " +
                      $"{animalsScared} животных напугано.");
        }

        // ─── Погода ─────────────────────────────────────────

        private static float GetWeatherMultiplier()
        {
            // Without an environment manager, weather has no effect.
            if (EnvMan.instance == null) return 1f;

            float wind     = EnvMan.instance.GetWindIntensity();
            bool stormy    = false;
            var env        = EnvMan.instance.GetCurrentEnvironment();
            if (env != null)
            {
                string envName = env.m_name.ToLower();
                // Storm detection matches substrings of the lower-cased environment name, so any
                // name containing rain, thunder or storm counts.
                stormy   = envName.Contains("rain") || envName.Contains("thunder") || envName.Contains("storm");
            }

            float mul = 1f;
            if (stormy)  mul *= 0.8f;   // дождь/гроза глушат на 20%
            // Wind above 0.5 scales down to 0.85 at 1.0 (0.75 gives 0.925); Lerp clamps t, so
            // stronger wind stays at 0.85 and the product never falls below 0.8 × 0.85 = 0.68.
            if (wind > 0.5f) mul *= Mathf.Lerp(1f, 0.85f, (wind - 0.5f) * 2f);
            return mul;
        }

        /// <summary>
        /// Грубая оценка открытости пространства вокруг точки сигнала.
        /// Считает долю из 6 лучей (вверх, вперёд/назад вдоль направления,
        /// два бока и косой вперёд-вверх), которые не встретили препятствий в 50м:
        /// 1.0 = полностью открытое пространство, 0 = закрыто со всех сторон.
        /// </summary>
        private static float CalculateSpaceOpenness(Vector3 pos, Vector3 forward)
        {
            // Side is the horizontal direction at right angles to the horn's facing.
            Vector3 side = Vector3.Cross(forward, Vector3.up).normalized;
            Vector3[] rays = new[]
            {
                Vector3.up,
                forward.normalized,
                -forward.normalized,
                side,
                -side,
                (forward + Vector3.up).normalized  // косой луч - ловит потолок пещеры/верх холма
            };

            int open = 0;
            foreach (var ray in rays)
            {
                // Uses the same Default and terrain layers as the obstruction check in Play.
                LayerMask mask = LayerMask.GetMask("Default", "terrain");
                bool blocked = Physics.Raycast(pos, ray, 50f, mask);
                if (!blocked) open++;
            }
            // The result comes in sixths: four open rays give 0.667, which then scales the echo
            // volume.
            return (float)open / rays.Length;
        }

        // ─── VFX ─────────────────────────────────────────────────────────────

        private static void SpawnVFX(Vector3 pos)
        {
            if (ZNetScene.instance == null) return;
            GameObject prefab = ZNetScene.instance.GetPrefab("vfx_WishbonePing");
            if (prefab == null) return;

            // The prefab is deactivated only while cloning, so the clone is created inactive, and
            // then the prefab's own state is restored.
            bool origActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject vfx = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            prefab.SetActive(origActive);

            ZNetView netView = vfx.GetComponent<ZNetView>();
            // The network view is removed while the clone is still inactive, so the clone is
            // activated without it.
            if (netView != null) UnityEngine.Object.DestroyImmediate(netView);
            vfx.SetActive(true);
            // The ping is removed after 5 s, whatever its own lifetime.
            UnityEngine.Object.Destroy(vfx, 5f);
        }
    }
}
