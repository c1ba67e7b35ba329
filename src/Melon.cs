/*
 * Registers the mod with MelonLoader and, on initialization, rewrites game text and reroutes many
 * game methods through Harmony patches defined in the Competitive.Patches classes.
 * OnInitializeMelon first stores the singleton and the Harmony instance. It then resolves the
 * English language index, overrides perk descriptions and news strings, applies the patches, logs
 * the assembly hash, and finally registers stat rebalances for survivors, monsters, monster
 * clothing and flashlights. All but one Patch call attach the static Finalizer, which logs any
 * exception a patched method throws through the shared Instance. The singleton is therefore
 * assigned before any patch is applied.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;
using MelonLoader;
using HarmonyLib;
using UnityEngine.Networking;

using MilkstoneUnityExtensions;

using Competitive.Patches;

namespace Competitive
{
    /// <summary>
    /// MelonLoader entry point; the loader creates it and calls the overridden lifecycle methods,
    /// so its setup work lives in OnInitializeMelon rather than a constructor.
    /// </summary>
    public class Melon : MelonMod
    {
        /// <summary>
        /// Assigned in OnInitializeMelon before any patch exists, so the static Finalizer can reach
        /// the logger of the loaded mod even though Harmony calls it without an instance.
        /// </summary>
        public static Melon Instance;

        /// <summary>
        /// Index into Localization.knownLanguages for English; it stays -1 when no entry matches,
        /// and that value is passed unchanged to Localizer.Initialize.
        /// </summary>
        internal int Language = -1;
        private readonly Dictionary<string, string> Original = new Dictionary<string, string>();
        /// <summary>
        /// Alias for the Harmony instance MelonLoader supplies to the mod; every patch below is
        /// registered through it.
        /// </summary>
        private Harmony Patcher = null;

        /// <summary>
        /// Harmony finalizer attached to the patched methods: Harmony fills the parameter matched
        /// by the exact name __exception with the thrown exception, or null on normal completion.
        /// With a void return it only observes, so the exception still propagates to the game after
        /// being logged.
        /// </summary>
        public static void Finalizer(Exception __exception)
        {
            // A null exception means the original and its patches finished normally, so nothing is
            // logged.
            if (__exception == null) return;

            // Uses LoggerInstance of the stored Instance, so the error lands in this mod's own log
            // output.
            Instance.LoggerInstance.Error(__exception);
        }

        public override void OnLateUpdate()
        {
            if (StageScript.Instance == null) return;
            if (StageScript.Instance.State != StageScript.StageState.GAMEPLAY) return;
            if (StageScript.Instance.Monster == null) return;
            if (!(StageScript.Instance.LocalCharacter is SurvivorController)) return;
        }

        public override void OnLateInitializeMelon()
        {
        }

        public override void OnInitializeMelon()
        {
            // Keeps the first instance if one is already set; this runs before the Patch calls
            // because Finalizer dereferences Instance whenever a patched method throws.
            Instance = Instance ?? this;
            Patcher = HarmonyInstance;

            // Linear scan for the English entry; e.g. with knownLanguages {"English", "Spanish"}
            // the loop stops at i = 0 and Language becomes 0.
            for (int i = 0; i < Localization.knownLanguages.Length; i++)
                if (Localization.knownLanguages[i] == "English")
                {
                    Language = i;
                    // Stops at the first match, so a repeated "English" entry would not move the
                    // index.
                    break;
                }

            // Runs before the Replace calls and before Localizer.Language is read for the news
            // strings below.
            Localizer.Initialize(Language);
            // Each Replace keys on a perk's description id; the bracketed tags are rich-text
            // markup kept as-is around the numbers.
            Localizer.Replace("Perk_Adaptation_Description", "Speed, Horror and Light Resistance increase by [FFDD22]1.5[-]% each time you get banished");
            Localizer.Replace("Perk_Agility_Description", "You walk backwards [FFDD22]20[-]% faster");
            Localizer.Replace("Perk_Assimilation_Description", "Each Idol summoned increases your Light Resistance by [FFDD22]4[-]%");
            Localizer.Replace("Perk_Corruption_Description", "Each Idol summoned decreases Investigators' Exploration by [FFDD22]4[-]%");
            Localizer.Replace("Perk_Deaf_Description", "Your hearing radius decreases by [FFDD22]30[-]%");
            Localizer.Replace("Perk_Disturbing_Description", "Each Idol summoned decreases Investigators' Sanity Recovery Rate by [FFDD22]6[-]%, up to a maximum of [FFDD22]90[-]%");
            Localizer.Replace("Perk_Maim_Description", "Each Idol summoned decreases Investigators' Endurance by [FFDD22]2[-]%, up to a maximum of [FFDD22]30[-]%");
            Localizer.Replace("Perk_Minion_Description", "Each Idol summoned decreases Investigators' Battery Usage by [FFDD22]5[-]%, up to a maximum of [FFDD22]75[-]%");
            Localizer.Replace("Perk_Prostration_Description", "Each Idol summoned increases your Speed by [FFDD22]0.66[-]%, up to a maximum of [FFDD22]9.9[-]%");
            Localizer.Replace("Perk_Telepathy_Description", "Investigators detected by an Idol will be marked for [FFDD22]12[-]s");
            Localizer.Replace("Perk_Unnerving_Description", "Investigators within [FFDD22]24[-]m of an Idol will have their Vitality reduced by [FFDD22]30[-]%");

            // Writes straight into the game's localization table at Localizer.Language, so only
            // that one language column changes; the news title, body and footer are overwritten,
            // not appended to.
            Localization.dictionary["NewsPCTitle"][Localizer.Language] = "RUTHLESS COMPETITION";
            Localization.dictionary["NewsPCContent"][Localizer.Language] = "[FFDD22]Competitive[-] is the place to test your skills and see if you are truly one of the best!\n\nThis new gamemode includes many balancing changes that seek to improve the experience for both Investigators and Creatures alike, maintaining a fun and fair playing field for everyone.";
            Localization.dictionary["NewsPCFooter"][Localizer.Language] = "Remember to check the [url=https://modsite.example/wn2/competitive][00ffff][u]website[/u][-][/url] if you want to see the changes for any new updates or download the latest binary.";

            // Harmony.Patch takes original, prefix, postfix, transpiler and finalizer in that
            // order, so here only the prefix and finalizer slots are filled. A misspelled or
            // renamed method makes GetMethod return null.
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.MonsterBaseEndurance)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.MonsterBaseEndurance))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.MonsterEnduranceGainOnFlashAmount)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.MonsterEnduranceGainOnFlashAmount))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.MonsterSkillCooldownFactor)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.MonsterSkillCooldownFactor))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(MilkNetworkManager).GetMethod(nameof(MilkNetworkManager.CheckReadyToBegin)), new HarmonyMethod(typeof(MilkNetworkManagerPatch).GetMethod(nameof(MilkNetworkManagerPatch.CheckReadyToBegin))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // CreatePerks is private, so it is found by string name with NonPublic | Instance
            // instead of nameof.
            Patcher.Patch(typeof(MonsterData).GetMethod("CreatePerks", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(MonsterDataPatch).GetMethod(nameof(MonsterDataPatch.CreatePerks))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // The constructor is looked up by its exact parameter types; this call fills both the
            // prefix and the postfix slot, so MonsterDataPrefix runs before the constructor body
            // and MonsterData after it.
            Patcher.Patch(typeof(MonsterData).GetConstructor(new Type[] { typeof(MonsterController), typeof(MonsterClothingDefinition), typeof(TotemDefinition) }), new HarmonyMethod(typeof(MonsterDataPatch).GetMethod(nameof(MonsterDataPatch.MonsterDataPrefix))), new HarmonyMethod(typeof(MonsterDataPatch).GetMethod(nameof(MonsterDataPatch.MonsterData))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(MonsterData).GetMethod(nameof(MonsterData.SetAutoBalanceBoost)), new HarmonyMethod(typeof(MonsterDataPatch).GetMethod(nameof(MonsterDataPatch.SetAutoBalanceBoost))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(GalleryCharacterHandler).GetMethod(nameof(GalleryCharacterHandler.GetSelectedStats)), new HarmonyMethod(typeof(GalleryCharacterHandlerPatch).GetMethod(nameof(GalleryCharacterHandlerPatch.GetSelectedStats))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(SurvivorData).GetMethod(nameof(SurvivorData.SetAutoBalanceBoost)), new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod(nameof(SurvivorDataPatch.SetAutoBalanceBoost))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(MainMenu).GetMethod(nameof(MainMenu.PlayButtonClick)), new HarmonyMethod(typeof(MainMenuPatch).GetMethod(nameof(MainMenuPatch.PlayButtonClick))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(EndGameProgress).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(EndGameProgressPatch).GetMethod(nameof(EndGameProgressPatch.Start))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // Postfix only: the prefix slot is null, so PlayerTagPatch.updateLocalLevel runs after
            // the game's updateLocalLevel and can work on its outcome.
            Patcher.Patch(typeof(PlayerTag).GetMethod("updateLocalLevel", BindingFlags.NonPublic | BindingFlags.Instance), null, new HarmonyMethod(typeof(PlayerTagPatch).GetMethod(nameof(PlayerTagPatch.updateLocalLevel))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // IncExperience, StartRankedMatch and the private UpdateRank each get a prefix from
            // PlayerProgressManagerPatch.
            Patcher.Patch(typeof(PlayerProgressManager).GetMethod(nameof(PlayerProgressManager.IncExperience)), new HarmonyMethod(typeof(PlayerProgressManagerPatch).GetMethod(nameof(PlayerProgressManagerPatch.IncExperience))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(PlayerProgressManager).GetMethod(nameof(PlayerProgressManager.StartRankedMatch)), new HarmonyMethod(typeof(PlayerProgressManagerPatch).GetMethod(nameof(PlayerProgressManagerPatch.StartRankedMatch))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(PlayerProgressManager).GetMethod("UpdateRank", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(PlayerProgressManagerPatch).GetMethod(nameof(PlayerProgressManagerPatch.UpdateRank))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // AccessTools.TypeByName resolves a type by its full name at runtime, for types not
            // referenced directly in this code. It returns null when nothing matches, and the
            // GetMethod call that follows would then throw a NullReferenceException and end
            // OnInitializeMelon early.
            Type WhiteNoiseGameData = AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");

            Patcher.Patch(WhiteNoiseGameData.GetMethod("UpdateRank", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(WhiteNoiseGameDataPatch).GetMethod(nameof(WhiteNoiseGameDataPatch.UpdateRank))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(SurvivorData).GetMethod("CreatePerks", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod(nameof(SurvivorDataPatch.CreatePerks))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // Same runtime lookup, by simple name, for LobbyPlayerTag.
            Type LobbyPlayerTag = AccessTools.TypeByName("LobbyPlayerTag");

            Patcher.Patch(LobbyPlayerTag.GetMethod("updateOnline", BindingFlags.NonPublic | BindingFlags.Instance), null, new HarmonyMethod(typeof(LobbyPlayerTagPatch).GetMethod(nameof(LobbyPlayerTagPatch.updateOnline))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // Passing an empty Type[] selects the parameterless Update, so GetMethod does not
            // throw AmbiguousMatchException if overloads with parameters exist.
            Patcher.Patch(LobbyPlayerTag.GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null), new HarmonyMethod(typeof(LobbyPlayerTagPatch).GetMethod(nameof(LobbyPlayerTagPatch.Update))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            // Awake gets a postfix, whereas Update above gets a prefix.
            Patcher.Patch(LobbyPlayerTag.GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null), null, new HarmonyMethod(typeof(LobbyPlayerTagPatch).GetMethod(nameof(LobbyPlayerTagPatch.Awake))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(GalleryCharacterSkinHandler).GetMethod(nameof(GalleryCharacterSkinHandler.GetCharacterPerks)), new HarmonyMethod(typeof(GalleryCharacterSkinHandlerPatch).GetMethod(nameof(GalleryCharacterSkinHandlerPatch.GetCharacterPerks))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // Both StageScript patches are postfixes, so they run after the game's own Update and
            // StartGame logic.
            Patcher.Patch(typeof(StageScript).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance), null, new HarmonyMethod(typeof(StageScriptPatch).GetMethod(nameof(StageScriptPatch.Update))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(StageScript).GetMethod(nameof(StageScript.StartGame)), null, new HarmonyMethod(typeof(StageScriptPatch).GetMethod(nameof(StageScriptPatch.StartGame))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // The spawn-count and ritual-requirement methods on GameGlobals each receive a
            // same-named prefix from GameGlobalsPatch.
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.GoalSpawnCount)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.GoalSpawnCount))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.ConsumibleSpawnCountByType)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.ConsumibleSpawnCountByType))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.FinalePickCount)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.FinalePickCount))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.FinaleSpawnCount)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.FinaleSpawnCount))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.Goals_BookSpawnCount)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.Goals_BookSpawnCount))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.Goals_RitualItemsRequired)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.Goals_RitualItemsRequired))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.Goals_RitualItemsSpawnCount)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.Goals_RitualItemsSpawnCount))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // The patch methods here are looked up with explicit Public | Static flags.
            // RankedButtonClick gets its own prefix, while the four following buttons share
            // GenericButtonClick, so a change to that method affects custom, find-games,
            // quick-play and solo starts together.
            Patcher.Patch(typeof(PlayMenu).GetMethod(nameof(PlayMenu.RankedButtonClick)), new HarmonyMethod(typeof(PlayMenuPatch).GetMethod(nameof(PlayMenuPatch.RankedButtonClick), BindingFlags.Public | BindingFlags.Static)), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(PlayMenu).GetMethod(nameof(PlayMenu.CustomGameButtonClick)), new HarmonyMethod(typeof(PlayMenuPatch).GetMethod(nameof(PlayMenuPatch.GenericButtonClick), BindingFlags.Public | BindingFlags.Static)), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(PlayMenu).GetMethod(nameof(PlayMenu.FindGamesButtonClick)), new HarmonyMethod(typeof(PlayMenuPatch).GetMethod(nameof(PlayMenuPatch.GenericButtonClick), BindingFlags.Public | BindingFlags.Static)), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(PlayMenu).GetMethod(nameof(PlayMenu.QuickPlayButtonClick)), new HarmonyMethod(typeof(PlayMenuPatch).GetMethod(nameof(PlayMenuPatch.GenericButtonClick), BindingFlags.Public | BindingFlags.Static)), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(PlayMenu).GetMethod(nameof(PlayMenu.StartSoloGameButtonClick)), new HarmonyMethod(typeof(PlayMenuPatch).GetMethod(nameof(PlayMenuPatch.GenericButtonClick), BindingFlags.Public | BindingFlags.Static)), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // UsedConsumibleItem is patched in two calls; Harmony adds both to the same original,
            // giving a prefix before the item use and a postfix after it.
            Patcher.Patch(typeof(SurvivorData).GetMethod(nameof(SurvivorData.UsedConsumibleItem)), new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod(nameof(SurvivorDataPatch.UsedConsumibleItemPrefix))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(SurvivorData).GetMethod(nameof(SurvivorData.UsedConsumibleItem)), null, new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod(nameof(SurvivorDataPatch.UsedConsumibleItemPostfix))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // Property getters are reached through GetProperty(...).GetGetMethod(). The patch
            // methods carry the get_ accessor names and are found by string, since nameof cannot
            // name an accessor.
            Patcher.Patch(typeof(SurvivorData).GetProperty(nameof(SurvivorData.CompassUseInterval)).GetGetMethod(), new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod("get_CompassUseInterval")), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(SurvivorData).GetProperty(nameof(SurvivorData.GhostLightInterval)).GetGetMethod(), new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod("get_GhostLightInterval")), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(SurvivorData).GetProperty(nameof(SurvivorData.LightstickInterval)).GetGetMethod(), new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod("get_LightstickInterval")), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // Catch gets a prefix, Teleported a postfix and StartPlaceTotem a prefix; the argument
            // position alone decides which.
            Patcher.Patch(typeof(SurvivorData).GetMethod(nameof(SurvivorData.Catch)), new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod(nameof(SurvivorDataPatch.Catch))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(MonsterData).GetMethod(nameof(MonsterData.Teleported)), null, new HarmonyMethod(typeof(MonsterDataPatch).GetMethod(nameof(MonsterDataPatch.Teleported))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(MonsterData).GetMethod(nameof(MonsterData.StartPlaceTotem)), new HarmonyMethod(typeof(MonsterDataPatch).GetMethod(nameof(MonsterDataPatch.StartPlaceTotem))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // The unqualified Flashbang is the game type being patched, while Patches.Flashbang
            // names the patch class; the qualification keeps the two apart. Start is private and
            // looked up by string.
            Patcher.Patch(typeof(Flashbang).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(Patches.Flashbang).GetMethod(nameof(Patches.Flashbang.Start))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            // GetStat on MonsterDefinition is prefixed here and GetBaseStat further down, both
            // through MonsterDefinitionPatch.
            Patcher.Patch(typeof(MonsterDefinition).GetMethod(nameof(MonsterDefinition.GetStat)), new HarmonyMethod(typeof(MonsterDefinitionPatch).GetMethod(nameof(MonsterDefinitionPatch.GetStat))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(MainMenu).GetMethod(nameof(MainMenu.Back)), new HarmonyMethod(typeof(MainMenuPatch).GetMethod(nameof(MainMenuPatch.Back))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // Postfix on the compass's private Start.
            Patcher.Patch(typeof(GameCompass).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance), null, new HarmonyMethod(typeof(GameCompassPatch).GetMethod(nameof(GameCompassPatch.Start))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(FlashlightDefinition).GetMethod(nameof(FlashlightDefinition.GetStat)), new HarmonyMethod(typeof(FlashlightDefinitionPatch).GetMethod(nameof(FlashlightDefinitionPatch.GetStat))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(MonsterDefinition).GetMethod(nameof(MonsterDefinition.GetBaseStat)), new HarmonyMethod(typeof(MonsterDefinitionPatch).GetMethod(nameof(MonsterDefinitionPatch.GetBaseStat))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // SurvivorData's constructor gets only a postfix, so SurvivorDataPatch.Constructor
            // runs after the constructor body has set up the instance.
            Patcher.Patch(typeof(SurvivorData).GetConstructor(new Type[] { typeof(SurvivorController), typeof(SurvivorClothingDefinition), typeof(FlashlightDefinition) }), null, new HarmonyMethod(typeof(SurvivorDataPatch).GetMethod(nameof(SurvivorDataPatch.Constructor))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.SurvivorUseConsumibleItemDuration)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.SurvivorUseConsumibleItemDuration))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(EndGameProgress).GetMethod(nameof(EndGameProgress.Continue)), new HarmonyMethod(typeof(EndGameProgressPatch).GetMethod(nameof(EndGameProgressPatch.Continue))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // This local variable shadows the patch class name for the rest of the method, which
            // is why the patch below is referenced as Patches.RankedResult.
            Type RankedResult = AccessTools.TypeByName("RankedResult");

            Patcher.Patch(RankedResult.GetMethod("Continue", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(Patches.RankedResult).GetMethod(nameof(Patches.RankedResult.Continue))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Type WhiteNoiseNetworkServerBehaviour = AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour");

            // SetLevel is looked up as a public instance method on the runtime-resolved type and
            // receives a prefix.
            Patcher.Patch(WhiteNoiseNetworkServerBehaviour.GetMethod("SetLevel", BindingFlags.Instance | BindingFlags.Public), new HarmonyMethod(typeof(WhiteNoiseNetworkServerBehaviourPatch).GetMethod(nameof(WhiteNoiseNetworkServerBehaviourPatch.SetLevel))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // UpdateHostButtons gets a postfix and SetAsReady a prefix, both private lobby
            // methods.
            Patcher.Patch(typeof(MatchLobby).GetMethod("UpdateHostButtons", BindingFlags.NonPublic | BindingFlags.Instance), null, new HarmonyMethod(typeof(MatchLobbyPatch).GetMethod(nameof(MatchLobbyPatch.UpdateHostButtons))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(MatchLobby).GetMethod("SetAsReady", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(MatchLobbyPatch).GetMethod(nameof(MatchLobbyPatch.SetAsReady))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(GameGlobals).GetMethod(nameof(GameGlobals.SurvivorWoundedSpeed)), new HarmonyMethod(typeof(GameGlobalsPatch).GetMethod(nameof(GameGlobalsPatch.SurvivorWoundedSpeed))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            // SurvivorDefinition's GetStat and GetBaseStat get prefixes, alongside the
            // MonsterDefinition and FlashlightDefinition stat patches above.
            Patcher.Patch(typeof(SurvivorDefinition).GetMethod(nameof(SurvivorDefinition.GetStat)), new HarmonyMethod(typeof(SurvivorDefinitionPatch).GetMethod(nameof(SurvivorDefinitionPatch.GetStat))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Patcher.Patch(typeof(SurvivorDefinition).GetMethod(nameof(SurvivorDefinition.GetBaseStat)), new HarmonyMethod(typeof(SurvivorDefinitionPatch).GetMethod(nameof(SurvivorDefinitionPatch.GetBaseStat))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(MilkNetworkManager).GetMethod(nameof(MilkNetworkManager.StartGame)), new HarmonyMethod(typeof(MilkNetworkManagerPatch).GetMethod(nameof(MilkNetworkManagerPatch.StartGame))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // AddChatEntry is overloaded, so the parameter type array picks the version taking a
            // message type, a network player and a string.
            Patcher.Patch(typeof(WhiteNoiseNetworkLogic).GetMethod(nameof(WhiteNoiseNetworkLogic.AddChatEntry), new Type[] { typeof(WhiteNoiseNetworkLogic.ChatMsgTypes), typeof(MilkNetworkPlayerBehaviour), typeof(string) }), new HarmonyMethod(typeof(WhiteNoiseNetworkLogicPatch).GetMethod(nameof(WhiteNoiseNetworkLogicPatch.AddChatEntry))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            Patcher.Patch(typeof(MonsterData).GetMethod(nameof(MonsterData.Teleport)), new HarmonyMethod(typeof(MonsterDataPatch).GetMethod(nameof(MonsterDataPatch.Teleport))), null, null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // PlayerCameraEffects.Update is public and patched by nameof; the monster variant
            // below needs its type resolved by name and NonPublic flags.
            Patcher.Patch(typeof(PlayerCameraEffects).GetMethod(nameof(PlayerCameraEffects.Update)), null, new HarmonyMethod(typeof(PlayerCameraEffectsPatch).GetMethod(nameof(PlayerCameraEffectsPatch.Update))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));
            Type MonsterCameraEffects = AccessTools.TypeByName("MonsterCameraEffects");

            // nameof(PlayerCameraEffects.Update) only supplies the string "Update"; the method
            // itself is taken from MonsterCameraEffects.
            Patcher.Patch(MonsterCameraEffects.GetMethod(nameof(PlayerCameraEffects.Update), BindingFlags.NonPublic | BindingFlags.Instance), null, new HarmonyMethod(typeof(MonsterCameraEffectsPatch).GetMethod(nameof(MonsterCameraEffectsPatch.Update))), null, new HarmonyMethod(typeof(Melon).GetMethod(nameof(Finalizer))));

            // The only Patch call without a finalizer. Prefix and postfix are passed positionally
            // and the transpiler and finalizer arguments are omitted, so Finalizer does not log
            // exceptions from ClearGoal.
            Patcher.Patch(typeof(StageScript).GetMethod("ClearGoal", BindingFlags.NonPublic | BindingFlags.Instance), new HarmonyMethod(typeof(StageScriptPatch).GetMethod(nameof(StageScriptPatch.ClearGoalPrefix))), new HarmonyMethod(typeof(StageScriptPatch).GetMethod(nameof(StageScriptPatch.ClearGoalPostfix))));

            // Logs the hash MelonLoader reports for this mod's assembly, so the running build can
            // be identified from the log.
            LoggerInstance.Msg($"The current version you are running has the following SHA-256 signature: {MelonAssembly.Hash}.");

            // Registers per-survivor stat adjustments with the Balance helper: the survivor's
            // identifier, the stat, and a signed integer whose meaning is defined in Balance. Each
            // entry is a separate call, so a survivor can appear once per stat, as ClassicHannah
            // and Denali do below.
            Balance.Survivors.Rebalance("Iker", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("Anna", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("Rinko", SurvivorStats.MaxEndurance, 0);
            Balance.Survivors.Rebalance("Phil", SurvivorStats.MaxEndurance, 2);
            Balance.Survivors.Rebalance("Vincent", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("Maria", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("Nikolai", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("Yumi", SurvivorStats.MaxEndurance, -1);
            Balance.Survivors.Rebalance("Jin", SurvivorStats.MaxEndurance, 2);
            Balance.Survivors.Rebalance("Denali", SurvivorStats.MaxEndurance, -2);
            Balance.Survivors.Rebalance("Corey", SurvivorStats.MaxEndurance, 0);
            Balance.Survivors.Rebalance("Shaira", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("ClassicKurt", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("ClassicSarah", SurvivorStats.MaxEndurance, 2);
            Balance.Survivors.Rebalance("ClassicAnneMarie", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("ClassicJeanLuc", SurvivorStats.MaxEndurance, 0);
            Balance.Survivors.Rebalance("ClassicChuck", SurvivorStats.MaxEndurance, 1);
            Balance.Survivors.Rebalance("ClassicHannah", SurvivorStats.MaxEndurance, -2);
            Balance.Survivors.Rebalance("ClassicHannah", SurvivorStats.MaxVitality, 2);
            Balance.Survivors.Rebalance("Denali", SurvivorStats.MaxVitality, 2);

            // Monster entries go through two helpers. Balance.Monsters.Rebalance takes monster
            // identifiers, while Balance.Monsters.Clothing.Rebalance takes clothing identifiers
            // such as MonsterClassicTroglodyte.
            Balance.Monsters.Rebalance("MonsterDoll", MonsterStats.Horror, 3);
            Balance.Monsters.Clothing.Rebalance("MonsterClassicTroglodyte", MonsterStats.MaxEndurance, 2);
            Balance.Monsters.Clothing.Rebalance("MonsterClassicGolem", MonsterStats.MaxEndurance, -1);
            Balance.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.MaxEndurance, -1);
            Balance.Monsters.Rebalance("MonsterBanshee", MonsterStats.MaxVitality, -2);
            Balance.Monsters.Rebalance("MonsterBrute", MonsterStats.MaxVitality, -1);
            Balance.Monsters.Clothing.Rebalance("MonsterClassicTroglodyte", MonsterStats.MaxVitality, -1);
            Balance.Monsters.Rebalance("MonsterDoll", MonsterStats.MaxVitality, 3);
            Balance.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.MaxVitality, 1);
            // "Monster" is passed as a plain identifier next to the named monsters; what it
            // matches is decided inside Balance.
            Balance.Monsters.Rebalance("Monster", MonsterStats.MoveSpeed, 1);
            Balance.Monsters.Rebalance("MonsterBanshee", MonsterStats.MoveSpeed, 1);
            Balance.Monsters.Rebalance("MonsterBrute", MonsterStats.MoveSpeed, 2);
            Balance.Monsters.Clothing.Rebalance("MonsterClassicGolem", MonsterStats.MoveSpeed, 1);
            Balance.Monsters.Clothing.Rebalance("MonsterClassicTroglodyte", MonsterStats.MoveSpeed, -1);
            Balance.Monsters.Rebalance("MonsterDemon", MonsterStats.MoveSpeed, 2);
            Balance.Monsters.Rebalance("MonsterDoll", MonsterStats.MoveSpeed, 3);
            Balance.Monsters.Clothing.Rebalance("MonsterDollSnake", MonsterStats.MoveSpeed, -1);
            Balance.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.MoveSpeed, -1);
            Balance.Monsters.Clothing.Rebalance("MonsterDollSnake", MonsterStats.TorchEffectFactor, 1);
            Balance.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.TorchEffectFactor, 1);

            // Flashlight entries use SurvivorStats, and one flashlight can carry several entries;
            // e.g. FlashlightBig has four, for battery usage, MaxVitality, MaxEndurance and Light.
            Balance.Flashlights.Rebalance("FlashlightBig", SurvivorStats.FlashlightBatteryUsage, 2);
            Balance.Flashlights.Rebalance("FlashlightElectricLighter", SurvivorStats.FlashlightBatteryUsage, -3);
            Balance.Flashlights.Rebalance("FlashlightStick", SurvivorStats.FlashlightBatteryUsage, 1);
            Balance.Flashlights.Rebalance("FlashlightToyTorch", SurvivorStats.FlashlightBatteryUsage, -1);
            Balance.Flashlights.Rebalance("FlashlightBig", SurvivorStats.MaxVitality, -2);
            Balance.Flashlights.Rebalance("FlashlightStick", SurvivorStats.MaxVitality, 1);
            Balance.Flashlights.Rebalance("FlashlightBig", SurvivorStats.MaxEndurance, 1);
            Balance.Flashlights.Rebalance("FlashlightBig", SurvivorStats.Light, -1);
            Balance.Flashlights.Rebalance("FlashlightToyTorch", SurvivorStats.Light, 2);
        }
    }
}
