/*
 * Runs one test for each job of the horn plugin inside the simulated game that Host starts,
 * driving it with key presses, waits and calls heard from another player's peer. Each test begins
 * with the config's start values in a new world where all cooldowns have passed, so a test may
 * change config values or the language without affecting the next one. Results are read from the
 * captured console text, which Output returns and clears, and from the plugin's registries and the
 * player's, horn's and creatures' fields.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace MyCoolMod.Tests
{
    /// <summary>One test for each job, through the plugin as the host joins it.</summary>
    public class JobTests : Host
    {
        /// <summary>
        /// StartOutput holds what the one-time startup printed, so the load message can be checked
        /// in any test. DebugLogging is true because Host's config file sets it; the other values
        /// come from no line of that file.
        /// </summary>
        [Fact]
        public void StartBindsConfigFromTheFileLoadsTheBuffIconAndPatchesTheGame()
        {
            Assert.Contains("[Info   :Рог Хеймдалля] Рог Хеймдалля загружен!", StartOutput);
            Assert.True(MyMod.DebugLogging.Value);
            Assert.Equal(3f, MyMod.GlobalCooldown.Value);
            Assert.Equal("Simulation", MyMod.HornMode.Value);
            Assert.Equal(64, MyMod.HornBuffIcon.texture.width);
            // Harmony's patch info lists the postfixes applied to each method, so an empty list
            // means that patch was never applied.
            Assert.NotEmpty(Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), "Update")).Postfixes);
            Assert.NotEmpty(Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNetScene), "Awake")).Postfixes);

            // A bare G producing the navigation emote shows the key check runs from the player's
            // update.
            Press(KeyCode.G);
            Assert.Contains("[Emote] Player: cheer", Output());
        }

        [Fact]
        public void HornItemIsAddedWithItsRecipeAndTheTankardModel()
        {
            // The registration line is compared whole, so a change to the name, description,
            // station, level, any ingredient amount or the icon size fails here.
            Assert.Contains("[Jotunn] item SuperHorn \"Horn of Heimdall\" (An ancient horn of Bifrost's guardian. / " +
                            "G - navigation call / Shift+G - battle alarm), piece_workbench level 2: FineWood 2 (+0), " +
                            "TrophyEikthyr 1 (+0), LeatherScraps 2 (+1), Copper 2 (+0), Bronze 0 (+3), icon 64x64", StartOutput);
            GameObject horn = ObjectDB.instance.GetItemPrefab("SuperHorn");
            Assert.Same(horn, horn.GetComponent<ItemDrop>().m_itemData.m_dropPrefab);
            Transform attach = horn.transform.Find("attach");
            // The attach point holds exactly one child, a tankard model clone, while the Club
            // prefab keeps its own model, so building the horn left that prefab unchanged.
            Assert.Equal(1, attach.childCount);
            Assert.Equal("tankard_model(Clone)", attach.GetChild(0).name);
            Assert.Equal("club_model", ObjectDB.instance.GetItemPrefab("Club").transform.Find("attach").GetChild(0).name);
        }

        [Fact]
        public void HandPosePlacesTheHornVisualEveryFrameAndLogsItsHierarchyOnce()
        {
            // The visual hierarchy is logged at load, one line per object with indentation per
            // level; the later check for no pos= line shows the per-frame pose does not log it
            // again.
            Assert.Contains("[Рог Хеймдалля] attach(Clone) pos=", StartOutput);
            Assert.Contains("[Рог Хеймдалля]   tankard_model(Clone) pos=", StartOutput);

            GameObject Visual() => (GameObject)AccessTools.Field(typeof(VisEquipment), "m_rightItemInstance")
                .GetValue(player.GetComponent<VisEquipment>());
            Wait(0.1f);
            var visual = Visual();
            Assert.Equal(0.05f, visual.transform.localPosition.z);
            Assert.Equal(new Vector3(-10f, 0f, -100f), visual.transform.localRotation.eulerAngles);
            Assert.Equal(90f, visual.transform.GetChild(0).localRotation.eulerAngles.z);
            Assert.DoesNotContain("pos=", Output());

            // Visual is read again after equipping a club clone; its zero rotation shows the pose
            // is not applied to the club.
            player.EquipItem(ObjectDB.instance.GetItemPrefab("Club").GetComponent<ItemDrop>().m_itemData.Clone());
            Wait(0.1f);
            Assert.Equal(Vector3.zero, Visual().transform.localRotation.eulerAngles);
        }

        [Fact]
        public void WorldLoadBuildsTheSignalsFromTheConfigLoadsTheirSoundsAndRegistersTheCallOnce()
        {
            // Signals are built from the config at world load, so NewWorld follows the radius
            // change.
            MyMod.NavRadius.Value = 123f;
            NewWorld();
            Assert.Equal(123f, HornSignalRegistry.GetConfig(HornSignalType.Navigation).Radius);
            Assert.Equal("horn_reply", HornSignalRegistry.GetClip(HornSignalType.Navigation, true).name);
            Assert.Equal("horn_alarm", HornSignalRegistry.GetClip(HornSignalType.Alarm, false).name);
            Assert.Equal(0.5f, HornSignalRegistry.GetClip(HornSignalType.Navigation, false).length);

            new GameObject("second scene").AddComponent<ZNetScene>();
            // Output here covers NewWorld's scene and the second scene's Awake yet holds one
            // registration line.
            Assert.Single(Output().Split('\n'), l => l.Contains("RPC зарегистрирован"));

            Press(KeyCode.G);
            Wait(1f);
            // With the global cooldown at zero, G works one second after the last call in a new
            // world, so that world starts without the earlier navigation cooldown.
            MyMod.GlobalCooldown.Value = 0f;
            NewWorld();
            Output();
            Press(KeyCode.G);
            Assert.Contains("[Emote] Player: cheer", Output());
        }

        [Fact]
        public void NavigationCallSpendsDurabilityEmotesThenSoundsForTheBlower()
        {
            // A navigation call leaves durability at 97; exact equality shows only the emote is
            // printed on the press frame, and the sound follows within 0.4 s.
            Press(KeyCode.G);
            Assert.Equal(97f, Horn.m_durability);
            Assert.Equal("[Emote] Player: cheer\n", Output());

            Wait(0.4f);
            string text = Output();
            string sound = Assert.Single(Sounds(text));
            Assert.Contains("clip=horn ", sound);
            Assert.Equal(0.4f, Field(sound, "blend"));
            Assert.Equal(0.5f, Field(sound, "volume"));
            Assert.Contains("[Center] Navigation call!", text);
            Assert.DoesNotContain("[TopLeft]", text);
            Assert.Null(Buff);
        }

        [Fact]
        public void BattleAlarmSpendsStaminaBuffsTheBlowerAndStirsTheCreatures()
        {
            // The alarm leaves 80 stamina and 92 durability, plays its own clip and applies the
            // buff checked below.
            Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal(80f, player.m_stamina);
            Assert.Equal(92f, Horn.m_durability);
            Wait(0.4f);
            string text = Output();
            Assert.Contains("[Emote] Player: challenge", text);
            Assert.Contains("clip=horn_alarm", Sounds(text).Single());
            Assert.Contains("[Center] BATTLE ALARM!", text);

            var buff = Buff;
            Assert.Equal(60f, buff.m_ttl);
            Assert.Equal(1.3f, buff.m_staminaRegenMultiplier, 3);
            Assert.Equal(-0.3f, buff.m_runStaminaDrainModifier, 3);
            Assert.Equal(25f, buff.m_adrenalineUpFront);
            Assert.Equal(0.4f, buff.m_adrenalineModifier, 3);
            Assert.Same(MyMod.HornBuffIcon, buff.m_icon);
            Assert.Equal("Battle Horn", buff.m_name);
            // The tooltip shows the buff values as percentages: 1.3 as +30% regen, -0.3 as -30%
            // drain, 0.4 as +40% adrenaline gain.
            Assert.Equal("The spirit of war fills you!\n+30% stamina regen\n-30% stamina drain\n" +
                         "+25 instant adrenaline\n+40% adrenaline gain", buff.m_tooltip);

            // Names must be unique for the dictionary; Greydwarf is aggravated, Deer only alerted,
            // Boar and Troll untouched.
            var creatures = BaseAI.GetAllInstances().ToDictionary(ai => ai.name);
            Assert.True(creatures["Greydwarf"].m_aggravated);
            Assert.True(creatures["Deer"].m_alerted);
            Assert.False(creatures["Deer"].m_aggravated);
            Assert.False(creatures["Boar"].m_alerted);
            Assert.False(creatures["Troll"].m_alerted);
        }

        [Fact]
        public void HearingAnotherPlayersHornPlaysItsSoundAndShowsTheDistanceAndKey()
        {
            // This overload takes a distance straight ahead: at 400 m nothing is printed even
            // after 2 s, while at 80 m the sound sits at (0, 1.8, 80) with volume and cutoff
            // inside the given ranges.
            GameStartup.OtherPlayerHorn(400f, (int)HornSignalType.Navigation, false);
            Wait(2f);
            Assert.Equal("", Output());

            GameStartup.OtherPlayerHorn(80f, (int)HornSignalType.Navigation, false);
            string text = Output();
            string sound = Sounds(text).Single();
            Assert.Contains("at (0.00, 1.80, 80.00): clip=horn ", sound);
            Assert.InRange(Field(sound, "volume"), 0.3f, 0.45f);
            Assert.InRange(Field(sound, "cutoff"), 10000f, 14000f);
            Assert.Contains("[TopLeft] A horn call! (80m) [Press G to reply]", text);

            // An alarm heard from 20 m gives the listener the buff as well.
            GameStartup.OtherPlayerHorn(20f, (int)HornSignalType.Alarm, false);
            Assert.Contains("[TopLeft] Battle alarm! (20m)", Output());
            Assert.NotNull(Buff);

            // A call 2 m away is shown as 3m.
            GameStartup.OtherPlayerHorn(2f, (int)HornSignalType.Navigation, false);
            Assert.Contains("[TopLeft] A horn call! (3m) [Press G to reply]", Output());
        }

        [Fact]
        public void KeyWithinTenSecondsOfHearingRepliesWithTheSameType()
        {
            // After 9 s, still inside the ten-second window, Shift+G answers with the heard
            // navigation type, so no alarm stamina is spent and stamina stays 100.
            GameStartup.OtherPlayerHorn(30f, (int)HornSignalType.Navigation, false);
            Wait(9f);
            Output();
            Press(KeyCode.LeftShift, KeyCode.G);
            Wait(0.4f);
            string text = Output();
            Assert.Contains("[Emote] Player: cheer", text);
            Assert.Contains("clip=horn_reply", Sounds(text).Single());
            Assert.Contains("[Center] Reply signal!", text);
            Assert.Equal(100f, player.m_stamina);

            GameStartup.OtherPlayerHorn(30f, (int)HornSignalType.Navigation, true);
            Assert.Contains("[TopLeft] Reply signal!", Output());
        }

        [Fact]
        public void RefusedPressesSayWhyAndSpendNothing()
        {
            // Stamina 19 is below the 20 an alarm spends and durability 2 below the 3 a navigation
            // call spends; each refusal prints only its reason and changes neither value.
            player.m_stamina = 19f;
            Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("[Center] Not enough stamina!\n", Output());

            Horn.m_durability = 2f;
            Press(KeyCode.G);
            Assert.Equal("[Center] The horn is too worn out!\n", Output());
            Assert.Equal(2f, Horn.m_durability);
            Assert.Equal(19f, player.m_stamina);

            // An unparsable key logs a warning and falls back to G; the next press prints only the
            // refusal, so the warning is not repeated there.
            MyMod.ActivationKey.Value = "NotAKey";
            Press(KeyCode.G);
            Assert.Contains("[Warning] [Рог Хеймдалля] Неверная клавиша активации в конфиге ('NotAKey'), использую G.", Output());
            Press(KeyCode.G);
            Assert.Equal("[Center] The horn is too worn out!\n", Output());
        }

        [Fact]
        public void MessagesFollowTheGamesLanguage()
        {
            // The language is read from PlayerPrefs, so it is set before NewWorld; the Russian
            // texts then appear in the centre message, tooltip and heard-call line.
            PlayerPrefs.SetString("language", "Russian");
            NewWorld();
            Press(KeyCode.LeftShift, KeyCode.G);
            Wait(0.4f);
            string text = Output();
            Assert.Contains("[Center] БОЕВОЙ СИГНАЛ!", text);
            Assert.StartsWith("Воинский дух наполняет тебя!\n+30% реген выносливости", Buff.m_tooltip);

            GameStartup.OtherPlayerHorn(80f, (int)HornSignalType.Navigation, false);
            Assert.Contains("[TopLeft] Слышен рог! (80м) [Нажми G чтобы ответить]", Output());
            // This G comes about 0.45 s after the alarm, so the 3 s global cooldown has about 2.55
            // s left, shown as 3.
            Press(KeyCode.G);
            Assert.Contains("[Center] Надо перевести дыхание... (3 сек)", Output());
        }
    }
}
