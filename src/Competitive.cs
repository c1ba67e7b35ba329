/*
 * Registers a MelonLoader mod. When the mod is initialized it replaces perk descriptions and the
 * news-panel text, attaches Harmony hooks from the Competitive.Patches classes to dozens of game
 * routines, logs the assembly hash, and sends per-survivor, per-creature and per-flashlight stat
 * changes through Rebalancer. All patches except one share the static Finalizer, which logs any
 * exception a patched call throws. The static Instance must therefore be set before the first
 * Patch call. After initialization, OnLateUpdate does the remaining work once per frame: while a
 * stage is in the Playing state it reapplies a one-life cap to one survivor Id and drives
 * Investigator.Coordinator. The order inside initialization matters: the Harmony instance is
 * captured and localization is prepared before anything uses them.
 */
using System;
using MelonLoader;
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;
using HarmonyLib;
using Milkstone;
using Object = UnityEngine.Object;

// MelonLoader finds the mod through these attributes; MelonGame without a name accepts any game.
[assembly: MelonInfo(typeof(Competitive.Competitive), "Competitive", "2.2.3", "dalrobex")]
[assembly: MelonGame]

namespace Competitive
{
    /// <summary>
    /// MelonLoader finds this class because it subclasses MelonMod and calls its overrides. The
    /// class keeps no match state of its own beyond the fields below; per-match rules are reapplied
    /// from game objects on every frame.
    /// </summary>
    public class Competitive : MelonMod
    {
        private readonly Dictionary<string, string> Original = new Dictionary<string, string>();
        /// <summary>
        /// Holds the Harmony object used for every Patch call below. It is null until
        /// OnInitializeMelon assigns it, so no patching can happen before that method runs.
        /// </summary>
        private HarmonyLib.Harmony Patcher = null;
        /// <summary>
        /// Being const, this value is fixed at build time; changing it needs a rebuild.
        /// </summary>
        const bool developer = false;
        /// <summary>
        /// Gives static code, such as Finalizer, access to the loaded mod. It stays null until
        /// OnInitializeMelon runs, and after that it keeps the first object assigned to it.
        /// </summary>
        public static Competitive Instance;
        internal int Language = -1;

        /// <summary>
        /// Read-only view of the developer constant, so in this build it always returns false.
        /// </summary>
        public bool IsDeveloper { get { return developer; } }

        /// <summary>
        /// Harmony finalizer used by every patch except the ClearGoal one. Harmony passes the
        /// exception thrown by the patched call or its hooks, or null when the call finished
        /// normally. Because this method returns void and never reassigns __exception, Harmony
        /// rethrows the exception after it is logged, so failures are reported rather than
        /// swallowed.
        /// </summary>
        public static void Finalizer(Exception __exception)
        {
            // A null exception means the patched call succeeded and there is nothing to report.
            if (__exception == null) return;
            // Instance is set here, because the patches that route into this method are applied
            // only after OnInitializeMelon has assigned it.
            Instance.LoggerInstance.Error(__exception);
        }

        /// <summary>
        /// Runs every frame after all Update calls. The match rules below are applied again on each
        /// frame rather than once, so a value changed between frames is overwritten on the next
        /// one.
        /// </summary>
        public override void OnLateUpdate()
        {
            // No stage exists in menus or lobbies, so in those screens nothing below touches match
            // objects.
            if (StageScript.Instance != null)
            {
                // Only the Playing state proceeds. Every other stage state skips both the life cap
                // and the coordinator call.
                if (StageScript.Instance.State == StageScript.StageState.Playing)
                {
                    // The as-cast gives null when the local player controls something other than a
                    // SurvivorController, such as the creature, and that skips the cap.
                    SurvivorController Survivor = StageScript.Instance.LocalCharacter as SurvivorController;

                    if (Survivor != null)
                    {
                        // The Id is compared with ==, which is exact and case-sensitive. For a
                        // matching survivor, Lives.MaxValue is forced to 1 on every Playing frame,
                        // so any higher value set elsewhere lasts at most one frame.
                        if (Survivor.Data.CharacterDefinition.Id == "ClassicHannah")
                            Survivor.Data.Lives.MaxValue = 1;
                    }

                    // Called on every Playing frame whatever side the local player is on,
                    // including frames where the cast above gave null.
                    Investigator.Coordinator();
                }
            }

            // Sets the flag the first time it is found false. After that the check fails every
            // frame and the block does nothing, unless other code clears the flag again.
            if (!Anticheat.Evaluations.WasTriggered)
            {
                Anticheat.Evaluations.WasTriggered = true;
            }
        }

        public override void OnLateInitializeMelon()
        {
            
        }

        /// <summary>
        /// MelonLoader calls this once at mod initialization, and everything below runs in
        /// sequence. Nothing here catches exceptions, so a failure at any step stops the remaining
        /// patches, text changes and stat changes from being applied.
        /// </summary>
        public override void OnInitializeMelon()
        {
            // Keeps an Instance that is already set and otherwise uses this object, so Instance is
            // non-null before the first Patch call that wires in Finalizer.
            Instance = Instance != null ? Instance : this;
            // HarmonyInstance is the Harmony object MelonLoader creates for this mod. The calls
            // below reach it through Competitive.Instance.Patcher, which is this same field when
            // Instance is this object.
            Patcher = HarmonyInstance;

            Anticheat.Evaluations.Tampered();
            // Must run before the dictionary writes further down, which index by
            // Localizer.Language.
            Localizer.Initialize();

            // Each Replace call pairs an existing game localization key with new text. In each
            // string, a bracketed hex tag opens a colored run around the number and [-] closes it,
            // so only the figure is highlighted.
            Localizer.Replace("Perk_Adaptation_Description", "Speed, Horror and Light Resistance increase by [FFDD22]1.5[-]% each time you get banished");
            Localizer.Replace("Perk_Agility_Description", "You walk backwards [FFDD22]40[-]% faster");
            Localizer.Replace("Perk_Assimilation_Description", "Each Idol summoned increases your Light Resistance by [FFDD22]4[-]%");
            Localizer.Replace("Perk_Corruption_Description", "Each Idol summoned decreases Investigators' Exploration by [FFDD22]4[-]%");
            // The key must match the game's key exactly, including case, for the new description
            // to be found under it.
            Localizer.Replace("Perk_Deaf_Description", "Your hearing radius is reduced by [FFDD22]50[-]% and you can no longer resist the creature.");
            // The 6% step and the 90% ceiling in this text meet at 15 Idols (15 × 6 = 90).
            Localizer.Replace("Perk_Disturbing_Description", "Each Idol summoned decreases Investigators' Sanity Recovery Rate by [FFDD22]6[-]%, up to a maximum of [FFDD22]90[-]%");
            // The 2% step reaches the 30% ceiling at 15 Idols (15 × 2 = 30), the same count as the
            // Disturbing text above.
            Localizer.Replace("Perk_Maim_Description", "Each Idol summoned decreases Investigators' Endurance by [FFDD22]2[-]%, up to a maximum of [FFDD22]30[-]%");
            // The 5% step reaches the 75% ceiling at 15 Idols (15 × 5 = 75).
            Localizer.Replace("Perk_Minion_Description", "Each Idol summoned decreases Investigators' Battery Usage by [FFDD22]5[-]%, up to a maximum of [FFDD22]75[-]%");
            // The 0.66% step reaches the 9.9% ceiling at 15 Idols (15 × 0.66 = 9.9), so all four
            // capped Idol perks top out at the same Idol count.
            Localizer.Replace("Perk_Prostration_Description", "Each Idol summoned increases your Speed by [FFDD22]0.66[-]%, up to a maximum of [FFDD22]9.9[-]%");
            Localizer.Replace("Perk_Telepathy_Description", "Investigators detected by an Idol will be marked for [FFDD22]12[-]s");
            // Unlike the capped perks above, this text states one fixed reduction inside a radius,
            // with no per-Idol step.
            Localizer.Replace("Perk_Unnerving_Description", "Investigators within [FFDD22]24[-]m of an Idol will have their Vitality reduced by [FFDD22]30[-]%");

            // Writes straight into the game's localization table, for the current language index
            // only; other languages keep their own news text. The dictionary indexer throws if the
            // NewsPCTitle key is missing, and the array access throws if the index is out of
            // range.
            Localization.dictionary["NewsPCTitle"][Localizer.Language] = "RUTHLESS COMPETITION";
            // The \n\n sequence puts a blank line between the two paragraphs of the news body.
            Localization.dictionary["NewsPCContent"][Localizer.Language] = "[FFDD22]Competitive[-] is the place to test your skills and see if you are truly one of the best!\n\nThis new gamemode includes many balancing changes that seek to improve the experience for both Investigators and Creatures alike, maintaining a fun and fair playing field for everyone.";
            // The footer nests a url tag, a color tag and an underline tag, and closes them in
            // reverse order so the markup stays balanced.
            Localization.dictionary["NewsPCFooter"][Localizer.Language] = "Remember to check the [url=https://modhub.example/wn2/competitive][00ffff][u]website[/u][-][/url] if you want to see the changes for any new updates or download the latest binary.";

            // loop all patches for: Gameglobals
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("MonsterBaseEndurance"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("MonsterBaseEndurance")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Patch takes its arguments in the order original, prefix, postfix, transpiler,
            // finalizer, so "null, null" leaves the postfix and transpiler empty. The global::
            // prefix is needed because inside class Competitive the bare name Competitive resolves
            // to this class, not to the namespace that holds the Patches classes.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("MonsterEnduranceGainOnFlashAmount"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("MonsterEnduranceGainOnFlashAmount")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Like the other GameGlobals hooks, this one is a prefix found by name in
            // Competitive.Patches.GameGlobals. If that lookup returns null, the HarmonyMethod
            // built from it cannot be applied, and initialization stops there.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("MonsterSkillCooldownFactor"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("MonsterSkillCooldownFactor")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MilkNetworkManager
            Competitive.Instance.Patcher.Patch(
                typeof(MilkNetworkManager).GetMethod("CheckReadyToBegin"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MilkNetworkManager).GetMethod("CheckReadyToBegin")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MonsterData
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterData).GetMethod("CreatePerks", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterData).GetMethod("CreatePerks")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // The constructor is found by its exact parameter types and gets both a prefix and a
            // postfix. The prefix runs before the original constructor body and the postfix after
            // it, so only the postfix sees the fields the constructor set.
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterData).GetConstructor(new Type[]{ typeof(MonsterController), typeof(MonsterClothingDefinition), typeof(TotemDefinition) }),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterData).GetMethod("MonsterDataPrefix")),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterData).GetMethod("Constructor")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // MonsterData and SurvivorData each get their own SetAutoBalanceBoost prefix: here,
            // and again further down for SurvivorData.
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterData).GetMethod("SetAutoBalanceBoost"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterData).GetMethod("SetAutoBalanceBoost")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: GalleryCharacterHandler
            Competitive.Instance.Patcher.Patch(
                typeof(GalleryCharacterHandler).GetMethod("GetSelectedStats"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GalleryCharacterHandler).GetMethod("GetSelectedStats")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: SurvivorController
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorController).GetMethod("CheckInteractableObject", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorController).GetMethod("CheckInteractableObject")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Interact and CheckInteractableObject are private instance methods. GetMethod with a
            // name alone searches only public members, so without NonPublic | Instance it would
            // return null and the Patch call would fail.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorController).GetMethod("Interact", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorController).GetMethod("Interact")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: SurvivorData
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetMethod("DisabledTotem"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("DisabledTotem")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // DisableTotem and DisabledTotem are two separate SurvivorData methods, and each is
            // given a prefix of the same name.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetMethod("DisableTotem"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("DisableTotem")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Counterpart of the MonsterData SetAutoBalanceBoost prefix registered above.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetMethod("SetAutoBalanceBoost"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("SetAutoBalanceBoost")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MainMenu
            Competitive.Instance.Patcher.Patch(
                typeof(MainMenu).GetMethod("PlayButtonClick"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MainMenu).GetMethod("PlayButtonClick")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: EndGameProgress
            Competitive.Instance.Patcher.Patch(
                typeof(EndGameProgress).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.EndGameProgress).GetMethod("Start")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: LobbyPlayerPreview
            Competitive.Instance.Patcher.Patch(
                HarmonyLib.AccessTools.TypeByName("LobbyPlayerPreview").GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.LobbyPlayerPreview).GetMethod("Update")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: PlayerTag
            Competitive.Instance.Patcher.Patch(
                typeof(PlayerTag).GetMethod("updateLocalLevel", BindingFlags.NonPublic | BindingFlags.Instance),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayerTag).GetMethod("updateLocalLevel")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: PlayerProgressManager
            Competitive.Instance.Patcher.Patch(
                typeof(PlayerProgressManager).GetMethod("IncExperience"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayerProgressManager).GetMethod("IncExperience")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // StartRankedMatch is the second of three PlayerProgressManager hooks, between
            // IncExperience above and the private UpdateRank below.
            Competitive.Instance.Patcher.Patch(
                typeof(PlayerProgressManager).GetMethod("StartRankedMatch"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayerProgressManager).GetMethod("StartRankedMatch")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // UpdateRank is private on PlayerProgressManager, so the lookup needs NonPublic |
            // Instance, just as the same-named method on the next resolved type does.
            Competitive.Instance.Patcher.Patch(
                typeof(PlayerProgressManager).GetMethod("UpdateRank", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayerProgressManager).GetMethod("UpdateRank")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // TypeByName resolves the type from its full name across the loaded assemblies. It
            // returns null if nothing matches, and the GetMethod call below would then throw and
            // end initialization.
            Type WhiteNoiseGameData = HarmonyLib.AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");

            // This second UpdateRank, on the type resolved by name just above, is hooked by its
            // own prefix class rather than the PlayerProgressManager one.
            Competitive.Instance.Patcher.Patch(
                WhiteNoiseGameData.GetMethod("UpdateRank", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.WhiteNoiseGameData).GetMethod("UpdateRank")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: SurvivorData

            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetMethod("CreatePerks", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("CreatePerks")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: LobbyPlayerTag
            Type LobbyPlayerTag = HarmonyLib.AccessTools.TypeByName("LobbyPlayerTag");

            // LobbyPlayerTag is resolved by name at runtime, so a missing or renamed type shows up
            // here as a null reference rather than as a build error. Both updateOnline and Update
            // on it are private instance methods.
            Competitive.Instance.Patcher.Patch(
                LobbyPlayerTag.GetMethod("updateOnline", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Prefixes.LobbyPlayerTag).GetMethod("updateOnline")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // This Update hook is separate from the prefix on LobbyPlayerPreview's private Update
            // registered earlier; each type has its own hook class.
            Competitive.Instance.Patcher.Patch(
                LobbyPlayerTag.GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.LobbyPlayerTag).GetMethod("Update")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: GalleryCharacterSkinHandler
            Competitive.Instance.Patcher.Patch(
                typeof(GalleryCharacterSkinHandler).GetMethod("GetCharacterPerks"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GalleryCharacterSkinHandler).GetMethod("GetCharacterPerks")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: StageScript
            Competitive.Instance.Patcher.Patch(
                typeof(StageScript).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.StageScript).GetMethod("Update")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // StartGame on StageScript gets a postfix, with the prefix slot null, so the hook runs
            // after the game's own start logic. The private Update above is hooked the same way.
            Competitive.Instance.Patcher.Patch(
                typeof(StageScript).GetMethod("StartGame"),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.StageScript).GetMethod("StartGame")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: GameGlobals
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("GoalSpawnCount"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("GoalSpawnCount")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // These spawn-count and goal-count methods are each prefixed one by one. Each lookup
            // is by name only, which throws AmbiguousMatchException if the game ever has more than
            // one public method with that name.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("ConsumibleSpawnCountByType"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("ConsumibleSpawnCountByType")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // FinalePickCount and FinaleSpawnCount are hooked separately, so changing one finale
            // value does not touch the other.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("FinalePickCount"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("FinalePickCount")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Each of these GameGlobals hooks uses the same Competitive.Patches.GameGlobals class
            // as the endurance and cooldown hooks near the top.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("FinaleSpawnCount"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("FinaleSpawnCount")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Book spawn count, ritual items required and ritual item spawn count are three
            // independent hooks; each has its own prefix method.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("Goals_BookSpawnCount"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("Goals_BookSpawnCount")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );
            
            // The ritual-items-required hook sits between the two spawn-count hooks but is
            // registered on its own.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("Goals_RitualItemsRequired"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("Goals_RitualItemsRequired")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Last of the GameGlobals goal hooks in this group; the speed and wounded-speed
            // GameGlobals hooks come later.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("Goals_RitualItemsSpawnCount"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("Goals_RitualItemsSpawnCount")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: PlayMenu
            Competitive.Instance.Patcher.Patch(
                typeof(PlayMenu).GetMethod("RankedButtonClick"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayMenu).GetMethod("RankedButtonClick", BindingFlags.Static | BindingFlags.Public)),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // CustomGameButtonClick, FindGamesButtonClick, QuickPlayButtonClick and
            // StartSoloGameButtonClick all share the one GenericButtonClick prefix, while
            // RankedButtonClick gets its own. The hook is looked up explicitly as public static.
            Competitive.Instance.Patcher.Patch(
                typeof(PlayMenu).GetMethod("CustomGameButtonClick"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayMenu).GetMethod("GenericButtonClick", BindingFlags.Static | BindingFlags.Public)),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // The same GenericButtonClick method is registered again, this time for a different
            // original method.
            Competitive.Instance.Patcher.Patch(
                typeof(PlayMenu).GetMethod("FindGamesButtonClick"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayMenu).GetMethod("GenericButtonClick", BindingFlags.Static | BindingFlags.Public)),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // A third button is routed to the shared GenericButtonClick prefix.
            Competitive.Instance.Patcher.Patch(
                typeof(PlayMenu).GetMethod("QuickPlayButtonClick"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayMenu).GetMethod("GenericButtonClick", BindingFlags.Static | BindingFlags.Public)),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Last of the four buttons that share GenericButtonClick. Giving another play-menu
            // button the same treatment needs one more Patch call of this shape.
            Competitive.Instance.Patcher.Patch(
                typeof(PlayMenu).GetMethod("StartSoloGameButtonClick"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayMenu).GetMethod("GenericButtonClick", BindingFlags.Static | BindingFlags.Public)),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: SurvivorData
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetMethod("UsedConsumibleItem"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("UsedConsumibleItemPrefix")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // UsedConsumibleItem is patched twice: the earlier call adds the prefix and this one
            // adds the postfix. Harmony combines both on the same method, so the prefix runs
            // before the original body and this postfix runs after it.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetMethod("UsedConsumibleItem"),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("UsedConsumibleItemPostfix")),
                null, new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // A property getter is reached through GetProperty(...).GetGetMethod(), which returns
            // only a public getter. The hook is named after the accessor's get_ form.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetProperty("CompassUseInterval").GetGetMethod(),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("get_CompassUseInterval")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Same getter-patching pattern, applied to GhostLightInterval.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetProperty("GhostLightInterval").GetGetMethod(),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("get_GhostLightInterval")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Same getter-patching pattern, applied to LightstickInterval. These three interval
            // getters are prefixed independently.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetProperty("LightstickInterval").GetGetMethod(),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("get_LightstickInterval")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Catch on SurvivorData gets a prefix. As with the other hooks, an exception is logged
            // by Finalizer and then rethrown.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetMethod("Catch"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("Catch")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MonsterData
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterData).GetMethod("Teleported"),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterData).GetMethod("Teleported")),
                null, new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // Teleported, just above, takes a postfix, while StartPlaceTotem here and Teleport
            // further down take prefixes.
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterData).GetMethod("StartPlaceTotem"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterData).GetMethod("StartPlaceTotem")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: Flashbang
            Competitive.Instance.Patcher.Patch(
                typeof(Flashbang).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.Flashbang).GetMethod("Start")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MonsterDefinition
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterDefinition).GetMethod("GetStat"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterDefinition).GetMethod("GetStat")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MainMenu
            Competitive.Instance.Patcher.Patch(
                typeof(MainMenu).GetMethod("Back"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MainMenu).GetMethod("Back")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: GameCompass
            Competitive.Instance.Patcher.Patch(
                typeof(GameCompass).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance),
                null, new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameCompass).GetMethod("Start")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: FlashlightDefinition
            Competitive.Instance.Patcher.Patch(
                typeof(FlashlightDefinition).GetMethod("GetStat"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.FlashlightDefinition).GetMethod("GetStat")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MonsterDefinition
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterDefinition).GetMethod("GetBaseStat"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterDefinition).GetMethod("GetBaseStat")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: SurvivorData
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorData).GetConstructor(new Type[]{ typeof(SurvivorController), typeof(SurvivorClothingDefinition), typeof(FlashlightDefinition) }),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorData).GetMethod("Constructor")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: GameGlobals
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("SurvivorUseConsumibleItemDuration"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("SurvivorUseConsumibleItemDuration")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: EndGameProgress
            Competitive.Instance.Patcher.Patch(
                typeof(EndGameProgress).GetMethod("Continue"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.EndGameProgress).GetMethod("Continue")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: RankedResult
            Type RankedResult = HarmonyLib.AccessTools.TypeByName("RankedResult");

            // RankedResult is resolved by name, and its Continue is private.
            // EndGameProgress.Continue above is found with the public-only lookup instead.
            Competitive.Instance.Patcher.Patch(
                RankedResult.GetMethod("Continue", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.RankedResult).GetMethod("Continue")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: WhiteNoiseNetworkServerBehaviour
            Type WhiteNoiseNetworkServerBehaviour = HarmonyLib.AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour");
            
            // Once any BindingFlags are passed, Instance or Static must be among them, or
            // GetMethod matches nothing; Public | Instance satisfies that here.
            Competitive.Instance.Patcher.Patch(
                WhiteNoiseNetworkServerBehaviour.GetMethod("SetLevel", BindingFlags.Public | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.WhiteNoiseNetworkServerBehaviour).GetMethod("SetLevel")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MatchLobby
            Competitive.Instance.Patcher.Patch(
                typeof(MatchLobby).GetMethod("UpdateHostButtons", BindingFlags.NonPublic | BindingFlags.Instance),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MatchLobby).GetMethod("UpdateHostButtons")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // SelectCharacter is public and found without flags. SetAsReady below is private and
            // needs NonPublic | Instance.
            Competitive.Instance.Patcher.Patch(
                typeof(MatchLobby).GetMethod("SelectCharacter"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MatchLobby).GetMethod("SelectCharacter")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // SetAsReady gets a prefix, while UpdateHostButtons above gets a postfix, so the three
            // MatchLobby hooks differ in when they run.
            Competitive.Instance.Patcher.Patch(
                typeof(MatchLobby).GetMethod("SetAsReady", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MatchLobby).GetMethod("SetAsReady")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: GameGlobals
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("SurvivorWoundedSpeed"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("SurvivorWoundedSpeed")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: SurvivorDefinition
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorDefinition).GetMethod("GetStat"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorDefinition).GetMethod("GetStat")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // SurvivorDefinition gets prefixes on both GetStat and GetBaseStat, as
            // MonsterDefinition does above; FlashlightDefinition has only GetStat hooked.
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorDefinition).GetMethod("GetBaseStat"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorDefinition).GetMethod("GetBaseStat")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MilkNetworkManager
            Competitive.Instance.Patcher.Patch(
                typeof(MilkNetworkManager).GetMethod("StartGame"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MilkNetworkManager).GetMethod("StartGame")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: SurvivorBotEntityMovement
            Competitive.Instance.Patcher.Patch(
                typeof(SurvivorBotEntityMovement).GetMethod("SurvivorPathLogic", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.SurvivorBotEntityMovement).GetMethod("SurvivorPathLogic")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: WhiteNoiseNetworkLogic
            Competitive.Instance.Patcher.Patch(
                typeof(WhiteNoiseNetworkLogic).GetMethod("AddChatEntry", new Type[]{ typeof(WhiteNoiseNetworkLogic.ChatMsgTypes), typeof(MilkNetworkPlayerBehaviour), typeof(string) }),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.WhiteNoiseNetworkLogic).GetMethod("AddChatEntry")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MonsterData
            Competitive.Instance.Patcher.Patch(
                typeof(MonsterData).GetMethod("Teleport"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterData).GetMethod("Teleport")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: PlayerCameraEffects
            Competitive.Instance.Patcher.Patch(
                typeof(PlayerCameraEffects).GetMethod("Update"),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.PlayerCameraEffects).GetMethod("Update")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: MonsterCameraEffects
            Type MonsterCameraEffects = HarmonyLib.AccessTools.TypeByName("MonsterCameraEffects");

            // MonsterCameraEffects is resolved by name, and its private Update gets a postfix.
            // This matches the postfix on the public PlayerCameraEffects.Update above.
            Competitive.Instance.Patcher.Patch(
                MonsterCameraEffects.GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance),
                null,
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.MonsterCameraEffects).GetMethod("Update")),
                null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: GameGlobals
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("MonsterSpeedMultiplier"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("MonsterSpeedMultiplier")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // The survivor and monster global speed multipliers each get a prefix, separate from
            // the per-definition speed stats passed to Rebalancer below.
            Competitive.Instance.Patcher.Patch(
                typeof(GameGlobals).GetMethod("SurvivorSpeedMultiplier"),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.GameGlobals).GetMethod("SurvivorSpeedMultiplier")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // loop all patches for: EntityMovement
            Competitive.Instance.Patcher.Patch(
                typeof(EntityMovement).GetMethod("UpdateMovement", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.EntityMovement).GetMethod("UpdateMovement")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // ClearGoal gets a prefix and a postfix and, unlike every other patch here, no
            // finalizer. An exception thrown during ClearGoal is therefore not logged through
            // Finalizer.
            Competitive.Instance.Patcher.Patch(
                typeof(StageScript).GetMethod("ClearGoal", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.StageScript).GetMethod("ClearGoalPrefix")),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.StageScript).GetMethod("ClearGoalPostfix")),
                null, null
            );

            // InitMovement and UpdateMovement on EntityMovement are both private, and both get
            // prefixes.
            Competitive.Instance.Patcher.Patch(
                typeof(EntityMovement).GetMethod("InitMovement", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyLib.HarmonyMethod(typeof(global::Competitive.Patches.EntityMovement).GetMethod("InitMovement")),
                null, null,
                new HarmonyLib.HarmonyMethod(typeof(Competitive).GetMethod("Finalizer"))
            );

            // notify end-user about the assembly signature
            LoggerInstance.Msg("The current version you are running has the following SHA-256 signature: " + MelonAssembly.Hash + ".");

            // balancing changes - survivors
            Rebalancer.Survivors.Rebalance("Iker", SurvivorStats.BaseImmortalityReactionTime, 0);
            // Each call passes a definition Id, a stat and an integer; how the integer changes the
            // stat is decided inside Rebalancer.Survivors. Ids are plain strings, so a misspelled
            // Id is not caught at build time.
            Rebalancer.Survivors.Rebalance("Anna", SurvivorStats.BaseImmortalityReactionTime, 0);
            Rebalancer.Survivors.Rebalance("Rinko", SurvivorStats.BaseImmortalityReactionTime, -1);
            Rebalancer.Survivors.Rebalance("Phil", SurvivorStats.BaseImmortalityReactionTime, 1);
            Rebalancer.Survivors.Rebalance("Vincent", SurvivorStats.BaseImmortalityReactionTime, 0);
            Rebalancer.Survivors.Rebalance("Maria", SurvivorStats.BaseImmortalityReactionTime, 0);
            Rebalancer.Survivors.Rebalance("Nikolai", SurvivorStats.BaseImmortalityReactionTime, 0);
            Rebalancer.Survivors.Rebalance("Yumi", SurvivorStats.BaseImmortalityReactionTime, -2);
            Rebalancer.Survivors.Rebalance("Jin", SurvivorStats.BaseImmortalityReactionTime, 1);
            // Denali appears again below for SpeedMultiplier. One Id takes several changes through
            // separate calls, one per stat.
            Rebalancer.Survivors.Rebalance("Denali", SurvivorStats.BaseImmortalityReactionTime, -3);
            Rebalancer.Survivors.Rebalance("Corey", SurvivorStats.BaseImmortalityReactionTime, -1);
            Rebalancer.Survivors.Rebalance("Shaira", SurvivorStats.BaseImmortalityReactionTime, 0);
            // The Classic-prefixed Ids are distinct strings from the unprefixed survivor Ids
            // above.
            Rebalancer.Survivors.Rebalance("ClassicKurt", SurvivorStats.BaseImmortalityReactionTime, 0);
            Rebalancer.Survivors.Rebalance("ClassicSarah", SurvivorStats.BaseImmortalityReactionTime, 1);
            Rebalancer.Survivors.Rebalance("ClassicAnneMarie", SurvivorStats.BaseImmortalityReactionTime, 0);
            Rebalancer.Survivors.Rebalance("ClassicJeanLuc", SurvivorStats.BaseImmortalityReactionTime, -1);
            Rebalancer.Survivors.Rebalance("ClassicChuck", SurvivorStats.BaseImmortalityReactionTime, 0);
            // ClassicHannah gets both this stat and SpeedMultiplier on the next line, in addition
            // to the one-life cap that OnLateUpdate applies to the same Id.
            Rebalancer.Survivors.Rebalance("ClassicHannah", SurvivorStats.BaseImmortalityReactionTime, 0);
            // Only these two Ids receive a SpeedMultiplier change in the survivor group.
            Rebalancer.Survivors.Rebalance("ClassicHannah", SurvivorStats.SpeedMultiplier, 2);
            Rebalancer.Survivors.Rebalance("Denali", SurvivorStats.SpeedMultiplier, 2);

            // balancing changes - monsters
            Rebalancer.Monsters.Rebalance("MonsterDoll", MonsterStats.FearBoostCooldown, 3);
            // Rebalancer.Monsters takes creature definition Ids, while
            // Rebalancer.Monsters.Clothing takes clothing Ids such as the Golem and Troglodyte
            // variants. Both are keyed by MonsterStats values.
            Rebalancer.Monsters.Rebalance("MonsterClassic", MonsterStats.SpeedMultiplierWhenChasing, -2);
            Rebalancer.Monsters.Rebalance("MonsterClassic", MonsterStats.BaseSpeedMultiplier, -1);
            Rebalancer.Monsters.Clothing.Rebalance("MonsterClassicGolem", MonsterStats.RespawnDurationMultiplier, -2);
            // A clothing Id can receive several stats, each in its own call, as the Golem lines
            // here show.
            Rebalancer.Monsters.Clothing.Rebalance("MonsterClassicGolem", MonsterStats.SpeedMultiplierWhenChasing, 3);
            Rebalancer.Monsters.Clothing.Rebalance("MonsterClassicGolem", MonsterStats.BaseSpeedMultiplier, -1);
            // The Troglodyte clothing gets a chasing-speed change and a base-speed change in
            // separate calls.
            Rebalancer.Monsters.Clothing.Rebalance("MonsterClassicTroglodyte", MonsterStats.SpeedMultiplierWhenChasing, 2);
            Rebalancer.Monsters.Clothing.Rebalance("MonsterClassicTroglodyte", MonsterStats.BaseSpeedMultiplier, -2);
            Rebalancer.Monsters.Clothing.Rebalance("MonsterClassicGolem", MonsterStats.RespawnDurationMultiplier, -1);
            // Clothing calls use the same stat enum as the creature calls, so a clothing change
            // and its base creature's change can target the same stat.
            Rebalancer.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.RespawnDurationMultiplier, -1);
            // ---
            Rebalancer.Monsters.Rebalance("MonsterBanshee", MonsterStats.SpeedMultiplierWhenChasing, -2);
            // Chasing-speed changes for the base creatures follow, with one clothing Id mixed in
            // at the end of the group.
            Rebalancer.Monsters.Rebalance("MonsterBrute", MonsterStats.SpeedMultiplierWhenChasing, -1);
            Rebalancer.Monsters.Rebalance("MonsterDoll", MonsterStats.SpeedMultiplierWhenChasing, 3);
            // Venous clothing also gets respawn, base-speed and ability-duration changes elsewhere
            // in this method.
            Rebalancer.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.SpeedMultiplierWhenChasing, 1);
            // ---
            Rebalancer.Monsters.Rebalance("Monster", MonsterStats.BaseSpeedMultiplier, -2);
            Rebalancer.Monsters.Rebalance("MonsterBanshee", MonsterStats.BaseSpeedMultiplier, 1);
            Rebalancer.Monsters.Rebalance("MonsterBrute", MonsterStats.BaseSpeedMultiplier, 0);
            Rebalancer.Monsters.Rebalance("MonsterDemon", MonsterStats.BaseSpeedMultiplier, 0);
            // MonsterDoll also gets FearBoostCooldown and chasing-speed changes above; each is a
            // separate call.
            Rebalancer.Monsters.Rebalance("MonsterDoll", MonsterStats.BaseSpeedMultiplier, 1);
            Rebalancer.Monsters.Rebalance("MonsterRusalka", MonsterStats.BaseSpeedMultiplier, -2);
            Rebalancer.Monsters.Rebalance("MonsterSuccubus", MonsterStats.BaseSpeedMultiplier, -3);
            Rebalancer.Monsters.Clothing.Rebalance("MonsterDollSnake", MonsterStats.BaseSpeedMultiplier, -1);
            Rebalancer.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.BaseSpeedMultiplier, -1);
            // AbilityDurationMultiplier is changed only for these two clothing Ids.
            Rebalancer.Monsters.Clothing.Rebalance("MonsterDollSnake", MonsterStats.AbilityDurationMultiplier, 1);
            Rebalancer.Monsters.Clothing.Rebalance("MonsterRusalkaVenous", MonsterStats.AbilityDurationMultiplier, 1);

            // balancing changes - flashlights
            Rebalancer.Flashlights.Rebalance("FlashlightBig", SurvivorStats.ImmortalityIdleDurationMax, 2);
            // Rebalancer.Flashlights keys flashlight Ids by SurvivorStats values, so flashlight
            // changes use the same stat enum as survivors.
            Rebalancer.Flashlights.Rebalance("FlashlightElectricLighter", SurvivorStats.ImmortalityIdleDurationMax, -3);
            Rebalancer.Flashlights.Rebalance("FlashlightStick", SurvivorStats.ImmortalityIdleDurationMax, 1);
            Rebalancer.Flashlights.Rebalance("FlashlightToyTorch", SurvivorStats.ImmortalityIdleDurationMax, -1);
            // ---
            Rebalancer.Flashlights.Rebalance("FlashlightBig", SurvivorStats.SpeedMultiplier, -2);
            // FlashlightBig and FlashlightStick move SpeedMultiplier in opposite directions by
            // their integers.
            Rebalancer.Flashlights.Rebalance("FlashlightStick", SurvivorStats.SpeedMultiplier, 1);
            // ---
            Rebalancer.Flashlights.Rebalance("FlashlightBig", SurvivorStats.BaseImmortalityReactionTime, 1);
            // ---
            Rebalancer.Flashlights.Rebalance("FlashlightBig", SurvivorStats.BurningDamageMaxInterval, -1);
            // FlashlightToyTorch, like FlashlightBig, gets changes to two stats in separate calls.
            // This is the last stat change made during initialization.
            Rebalancer.Flashlights.Rebalance("FlashlightToyTorch", SurvivorStats.BurningDamageMaxInterval, 2);
        }
    }
}
