/*
 * Checks the rules under the horn's jobs: cooldowns, the buff cooldown, config-driven buff stats,
 * which creatures an alarm reaches, hearing range, the Simulation and Arcade modes, occlusion,
 * reply sounds, the WAV loader and the localizer. Heard places another player's call at a chosen
 * position and facing, and Field reads volume and cutoff from the printed sound lines, giving -1
 * for none. Wav, Chunk and Fmt build small RIFF files byte by byte for the loader test.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MyCoolMod.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests : Host
    {
        /// <summary>
        /// A caller 80 m ahead of the player at head height.
        /// </summary>
        private static readonly Vector3 Ahead80 = new Vector3(0f, 1.8f, 80f);
        /// <summary>
        /// Facing back along -z, toward the player.
        /// </summary>
        private static readonly Vector3 TowardPlayer = new Vector3(0f, 0f, -1f);

        [Fact]
        public void CooldownsGlobalPerTypeAndReplyRefuseWithTheTimeLeftAndSpendNothing()
        {
            // Shift+G one second after G meets the 3 s global cooldown with about 2 s left and
            // spends no stamina.
            Press(KeyCode.G);
            Wait(1f);
            Output();
            Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("[Center] Catching your breath... (2s)\n", Output());
            Assert.Equal(100f, player.m_stamina);

            // Some 4 s after the first call, G meets the navigation cooldown with 16 s left, and
            // durability stays 97.
            Wait(3f);
            Press(KeyCode.G);
            Assert.Equal("[Center] Catching your breath... (16s)\n", Output());
            Assert.Equal(97f, Horn.m_durability);

            // A reply to a heard call passes that cooldown and spends 3 durability (94), but a
            // second reply 3.5 s later meets a cooldown with under a second left.
            Heard(Ahead80, TowardPlayer, HornSignalType.Navigation);
            Press(KeyCode.G);
            Wait(3.5f);
            Heard(Ahead80, TowardPlayer, HornSignalType.Navigation);
            Output();
            Press(KeyCode.G);
            Assert.Equal("[Center] Catching your breath... (1s)\n", Output());
            Assert.Equal(94f, Horn.m_durability);
        }

        [Fact]
        public void BuffCooldownRefusesTheNextAlarmAndBlocksABuffHeardSoon()
        {
            // With global and alarm cooldowns at zero, a second alarm is still refused by the buff
            // cooldown with 119 s left, and stamina stays 80.
            MyMod.GlobalCooldown.Value = 0f;
            MyMod.AlarmCooldown.Value = 0f;
            NewWorld();
            Press(KeyCode.LeftShift, KeyCode.G);
            Wait(1f);
            Output();
            Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("[Center] Battle spirit hasn't recovered yet... (119s)\n", Output());
            Assert.Equal(80f, player.m_stamina);

            // A heard alarm while the buff runs adds no second effect and logs a debug line; once
            // effects are cleared, the buff cooldown still blocks it and says so top-left.
            Heard(new Vector3(0f, 1.8f, 20f), TowardPlayer, HornSignalType.Alarm);
            Assert.Single(player.GetSEMan().GetStatusEffects());
            Assert.Contains("Баф уже активен", Output());

            player.GetSEMan().GetStatusEffects().Clear();
            Heard(new Vector3(0f, 1.8f, 20f), TowardPlayer, HornSignalType.Alarm);
            Assert.Contains("[TopLeft] Battle spirit hasn't recovered yet (119s)", Output());
            Assert.Null(Buff);
        }

        [Fact]
        public void BuffTakesItsStatsTooltipAndDurationFromTheConfig()
        {
            // Regen bonus 0.5 becomes multiplier 1.5 and +50% in the tooltip, instant adrenaline 7
            // becomes +7, and the buff is gone after 10 s.
            MyMod.AlarmBuffDuration.Value = 10f;
            MyMod.AlarmStaminaRegenBonus.Value = 0.5f;
            MyMod.AlarmAdrenalineInstant.Value = 7f;
            Press(KeyCode.LeftShift, KeyCode.G);
            Wait(0.4f);
            Assert.Equal(1.5f, Buff.m_staminaRegenMultiplier);
            Assert.Equal(7f, Buff.m_adrenalineUpFront);
            Assert.Contains("+50% stamina regen\n", Buff.m_tooltip);
            Assert.Contains("+7 instant adrenaline\n", Buff.m_tooltip);
            Wait(10f);
            Assert.Null(Buff);
        }

        [Fact]
        public void CreaturesDeadOnesAndThoseBeyondTheScareRadiusAreLeftAlone()
        {
            // With scare radius 25 the Deer, alerted at the start value, stays calm while the
            // Greydwarf is still aggravated; a dead Skeleton 5 m away is skipped.
            MyMod.AlarmScareRadius.Value = 25f;
            NewWorld();
            var dead = GameStartup.Creature<BaseAI>("Skeleton", 5f, false);
            dead.GetComponent<Character>().m_health = 0f;
            Press(KeyCode.LeftShift, KeyCode.G);
            Wait(0.4f);
            var creatures = BaseAI.GetAllInstances().ToDictionary(ai => ai.name);
            Assert.True(creatures["Greydwarf"].m_aggravated);
            Assert.False(creatures["Deer"].m_alerted);
            Assert.False(dead.m_alerted);

            // After 100 s a navigation call from 200 m alerts no creature and prints no [AI] line
            // after the last alarm message.
            Wait(100f);
            Heard(new Vector3(0f, 1.8f, 200f), TowardPlayer, HornSignalType.Navigation);
            Assert.False(creatures["Troll"].m_alerted);
            Assert.DoesNotContain("[AI]", Output().Split("BATTLE ALARM!").Last());
        }

        [Fact]
        public void HearingRadiusGrowsWithHeightAndShrinksInBadWeather()
        {
            // In Simulation a call from 290 m is heard in clear weather but not in rain, heard
            // again from 40 m up, and not from 40 m down at 200 m, which Arcade does hear.
            Heard(new Vector3(0f, 1.8f, 290f), TowardPlayer, HornSignalType.Navigation);
            Assert.Single(Sounds(Output()));
            EnvMan.instance.SetWeather("Rain", 0f);
            Heard(new Vector3(0f, 1.8f, 290f), TowardPlayer, HornSignalType.Navigation);
            Assert.Empty(Sounds(Output()));
            Heard(new Vector3(0f, 40f, 290f), TowardPlayer, HornSignalType.Navigation);
            Assert.Single(Sounds(Output()));
            Heard(new Vector3(0f, -40f, 200f), TowardPlayer, HornSignalType.Navigation);
            Assert.Empty(Sounds(Output()));

            MyMod.HornMode.Value = "Arcade";
            Heard(new Vector3(0f, -40f, 200f), TowardPlayer, HornSignalType.Navigation);
            Assert.Single(Sounds(Output()));
        }

        [Fact]
        public void ArcadeIgnoresDirectionFilterAndEchoThatSimulationApplies()
        {
            // With the caller facing away, Simulation gives volume 0.123, cutoff 12810 and an
            // echo; Arcade gives 0.372, no cutoff and no echo.
            var away = new Vector3(0f, 0f, 1f);
            Heard(Ahead80, away, HornSignalType.Navigation);
            Wait(1f);
            string simulation = Output();
            string sound = Sounds(simulation).Single();
            Assert.Equal(0.123f, Field(sound, "volume"), 3);
            Assert.Equal(12810f, Field(sound, "cutoff"), 0);
            Assert.Single(Sounds(simulation, "HeimdallHornEcho"));

            MyMod.HornMode.Value = "Arcade";
            Heard(Ahead80, away, HornSignalType.Navigation);
            Wait(1f);
            string arcade = Output();
            sound = Sounds(arcade).Single();
            Assert.Equal(0.372f, Field(sound, "volume"), 3);
            Assert.Equal(-1f, Field(sound, "cutoff"));
            Assert.Empty(Sounds(arcade, "HeimdallHornEcho"));
        }

        [Fact]
        public void ObstacleBetweenHornAndListenerMufflesTheSoundAndCastsAnAcousticShadow()
        {
            // A terrain box midway multiplies the volume by 0.3: about 0.41 unblocked becomes
            // about 0.123, with cutoff 1200 and a shadow source at 1500; a box tagged character
            // keeps 0.41 and adds no shadow.
            Physics.AddBox(new Vector3(0f, 1f, 40f), new Vector3(10f, 10f, 2f), "terrain");
            Heard(Ahead80, TowardPlayer, HornSignalType.Navigation);
            Wait(1f);
            string text = Output();
            string sound = Sounds(text).Single();
            Assert.Equal(0.5f * 1.1f * 0.745f * 0.3f, Field(sound, "volume"), 3);
            Assert.Equal(1200f, Field(sound, "cutoff"));
            Assert.Equal(1500f, Field(Sounds(text, "HeimdallHornShadow").Single(), "cutoff"));

            Physics.ClearBoxes();
            Physics.AddBox(new Vector3(0f, 1f, 40f), new Vector3(10f, 10f, 2f), "character");
            Heard(Ahead80, TowardPlayer, HornSignalType.Navigation);
            Wait(1f);
            text = Output();
            Assert.Equal(0.41f, Field(Sounds(text).Single(), "volume"), 2);
            Assert.Empty(Sounds(text, "HeimdallHornShadow"));
        }

        [Fact]
        public void ReplyOfATypeWithoutItsOwnReplySoundPlaysTheMainSound()
        {
            // Alarm has no reply clip, so its reply plays horn_alarm, while navigation's reply
            // plays horn_reply.
            Heard(new Vector3(0f, 1.8f, 20f), TowardPlayer, HornSignalType.Alarm, true);
            Assert.Contains("clip=horn_alarm", Sounds(Output()).Single());
            Heard(new Vector3(0f, 1.8f, 20f), TowardPlayer, HornSignalType.Navigation, true);
            Assert.Contains("clip=horn_reply", Sounds(Output()).Single());
        }

        /// <summary>
        /// The RIFF size counts the four WAVE bytes plus the body; each call overwrites the same
        /// temp file.
        /// </summary>
        private static AudioClip Wav(params byte[][] chunks)
        {
            string path = Path.Combine(Path.GetTempPath(), "horn_test.wav");
            var body = chunks.SelectMany(c => c).ToArray();
            File.WriteAllBytes(path, "RIFF"u8.ToArray().Concat(System.BitConverter.GetBytes(body.Length + 4))
                .Concat("WAVE"u8.ToArray()).Concat(body).ToArray());
            return WavLoader.LoadWav(path);
        }

        /// <summary>
        /// The size is written as given while contentLength zero bytes follow, so a chunk can claim
        /// more data than it holds.
        /// </summary>
        private static byte[] Chunk(string id, int size, int contentLength) =>
            System.Text.Encoding.ASCII.GetBytes(id).Concat(System.BitConverter.GetBytes(size)).Concat(new byte[contentLength]).ToArray();

        /// <summary>
        /// Offsets count from the chunk start with its 8-byte header: 8 format tag 1 (PCM), 10
        /// channels, 12 rate 8000, 22 bits per sample; byte rate and block align stay zero.
        /// </summary>
        private static byte[] Fmt(short channels, short bits)
        {
            var fmt = Chunk("fmt ", 16, 16);
            System.BitConverter.GetBytes((short)1).CopyTo(fmt, 8);
            System.BitConverter.GetBytes(channels).CopyTo(fmt, 10);
            System.BitConverter.GetBytes(8000).CopyTo(fmt, 12);
            System.BitConverter.GetBytes(bits).CopyTo(fmt, 22);
            return fmt;
        }

        [Fact]
        public void WavLoaderReadsFramesOf16BitPcmAndRefusesEverythingElse()
        {
            // Stereo 16-bit is 4 bytes per frame, so 800 bytes give 200 samples and 200 / 8000 =
            // 0.025 s; the odd-sized LIST chunk is passed over to reach data.
            var stereo = Wav(Fmt(2, 16), Chunk("LIST", 3, 4), Chunk("data", 800, 800));
            Assert.Equal(200, stereo.samples);
            Assert.Equal(2, stereo.channels);
            Assert.Equal(0.025f, stereo.length);

            // The data chunk claims 800 bytes but holds 100, and the loader returns the 50 mono
            // frames present.
            Assert.Equal(50, Wav(Fmt(1, 16), Chunk("data", 800, 100)).samples);

            Output();
            // 8-bit data, a file without a data chunk and a non-RIFF file each return null with a
            // logged reason.
            Assert.Null(Wav(Fmt(1, 8), Chunk("data", 100, 100)));
            Assert.Contains("только 16-bit PCM, а тут 8-bit", Output());
            Assert.Null(Wav(Fmt(1, 16)));
            Assert.Contains("не найден корректный chunk", Output());
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "horn_test.wav"), "ID3 not a wave file at all");
            Assert.Null(WavLoader.LoadWav(Path.Combine(Path.GetTempPath(), "horn_test.wav")));
            Assert.Contains("не RIFF/WAVE файл", Output());
        }

        [Fact]
        public void LocGivesRussianOrEnglishAndTheKeyWhenMissing()
        {
            // 4.6 s is shown as 5, and an unknown key comes back as itself.
            Assert.Equal("Catching your breath... (5s)", Loc.Get("cooldown_generic", 4.6f));
            PlayerPrefs.SetString("language", "Russian");
            Assert.Equal("Надо перевести дыхание... (5 сек)", Loc.Get("cooldown_generic", 4.6f));
            Assert.Equal("no_such_key", Loc.Get("no_such_key", 1));
        }
    }
}
