/*
 * Sets up the mod when the plugin loads. Awake applies every prefix and postfix group through one
 * shared Harmony instance, then registers perk description replacements with Localizer and
 * overwrites the news texts in the English language slot. While a stage is in its Playing state,
 * Update calls AI.Coordinator once per frame. The static Instance and its public fields are state
 * shared with other classes: Emblems reads Ranking, Catches and Cleared when scoring a match, and
 * Fetch toggles Checking around a web request.
 */
using System;
using HarmonyLib;
using UnityEngine;
using BepInEx;
using BepInEx.Logging;
using Logic;
using Logic.Mode;
using PlayerInput;
using Competitive.Prefixes;
using Competitive.Postfixes;
using System.Collections.Generic;
using System.Security.Cryptography;
using Steamworks;
using System.Collections;

namespace Competitive
{
    /// <summary>
    /// BepInEx finds the plugin through this attribute; the GUID also names the Harmony instance
    /// made in Awake, and the version is the one Awake logs.
    /// </summary>
    [BepInPlugin("com.dalrobex.competitive", "Competitive", "2.2.3")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Fetch sets this true when a request starts and false when it ends, whether or not the
        /// request failed.
        /// </summary>
        public bool Checking = false;
        /// <summary>
        /// Emblems.Calculate adds this as a flat pip count to an investigator's tally, on top of
        /// the 8 pips for surviving.
        /// </summary>
        public int Cleared = 0;
        /// <summary>
        /// Fetch resets this to false each time a request starts.
        /// </summary>
        public bool Delayed = false;
        public const bool Developer = false;
        /// <summary>
        /// Set in Awake; Finalizer and Fetch read it, so they must not run before the plugin has
        /// woken.
        /// </summary>
        public static Plugin Instance { get; private set; }
        /// <summary>
        /// Copy of the protected BepInEx Logger, exposed so that static code such as Finalizer can
        /// log through this plugin's source.
        /// </summary>
        public ManualLogSource LoggerInstance;
        /// <summary>
        /// Emblems.Calculate adds up every entry to get the creature's catch count.
        /// </summary>
        public List<int> Catches = new List<int>();
        public bool Outdated = false;
        /// <summary>
        /// One Harmony instance, keyed by the plugin GUID, is passed to every Harmonize call, so
        /// all patches share one owner id.
        /// </summary>
        private Harmony Patcher;
        /// <summary>
        /// While this is false, Emblems.Calculate awards nothing for a match.
        /// </summary>
        public bool Ranking = false;
        /// <summary>
        /// Lookup flags for the game's members whatever their visibility, static or instance.
        /// </summary>
        public const System.Reflection.BindingFlags All = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
        private void Awake()
        {
            // Everything runs in one try block, so an exception from any Harmonize call skips
            // every later patch group and all the text changes; the exception is only logged and
            // the plugin stays loaded.
            try
            {
                Instance = this;
                LoggerInstance = Logger;
                Logger.LogMessage($"You are currently running the following version of Competitive: {Info.Metadata.Version}");
                Patcher = new Harmony(Info.Metadata.GUID);
                Logger.LogMessage("Applying postfixes for MatchLobby...");
                Postfixes.MatchLobby.Harmonize(Patcher);
                Logger.LogMessage("Applying postfixes for MonsterData...");
                Postfixes.MonsterData.Harmonize(Patcher);
                Logger.LogMessage("Applying postfixes for RankedButtonInfo...");
                Postfixes.RankedButtonInfo.Harmonize(Patcher);
                Logger.LogMessage("Applying postfixes for StageScript...");
                Postfixes.StageScript.Harmonize(Patcher);
                Logger.LogMessage("Applying postfixes for WhiteNoiseNetworkPlayerBehaviour...");
                Postfixes.WhiteNoiseNetworkPlayerBehaviour.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for CameraEffects...");
                Prefixes.CameraEffects.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for EndGameProgress...");
                Prefixes.EndGameProgress.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for Flashbang...");
                Prefixes.Flashbang.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for GameAmbienceClassic...");
                Prefixes.GameAmbienceClassic.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for GameGlobals...");
                Prefixes.GameGlobals.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for LevelDefinitionManager...");
                Prefixes.LevelDefinitionManager.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for LobbyGalleryHandler...");
                Prefixes.LobbyGalleryHandler.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for LobbyPlayerTag...");
                Prefixes.LobbyPlayerTag.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for LobbySkinGalleryHandler...");
                Prefixes.LobbySkinGalleryHandler.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for LobbyTotemHandler...");
                Prefixes.LobbyTotemHandler.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for Logic.Mode.WhiteNoiseGameData...");
                Prefixes.Logic.Mode.WhiteNoiseGameData.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for MainMenu...");
                Prefixes.MainMenu.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for MilkNetworkManager...");
                Prefixes.MilkNetworkManager.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for MonsterBotEntityMovement...");
                Prefixes.MonsterBotEntityMovement.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for MonsterData...");
                Prefixes.MonsterData.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for PlayerProgressManager...");
                Prefixes.PlayerProgressManager.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for PlayMenu...");
                Prefixes.PlayMenu.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for QuickJoinScript...");
                Prefixes.QuickJoinScript.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for RankedResult...");
                Prefixes.RankedResult.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for StageScript...");
                Prefixes.StageScript.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for SurvivorBotEntityMovement...");
                Prefixes.SurvivorBotEntityMovement.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for SurvivorData...");
                Prefixes.SurvivorData.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for TapeHud...");
                Prefixes.TapeHud.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for WhiteNoiseNetworkLogic...");
                Prefixes.WhiteNoiseNetworkLogic.Harmonize(Patcher);
                Logger.LogMessage("Applying prefixes for WhiteNoiseNetworkServerBehaviour...");
                Prefixes.WhiteNoiseNetworkServerBehaviour.Harmonize(Patcher);
                Logger.LogMessage("Applied all prefixes and postfixes.");
                // Load the strings for the news feed.
                int index = 0;
                // Looks for English in the game's language list; if there is no match, index stays
                // 0 and the texts below go into the first language slot.
                for (int i = 0; i < Localization.knownLanguages.Length; i++)
                    if (Localization.knownLanguages[i] == "English")
                    {
                        index = i;
                        break;
                    }
                // Localizer.Replace throws while no language is set, so Initialize has to run
                // before the Replace calls.
                Localizer.Initialize(index);
                // Each Replace records an original and replacement pair for the chosen slot, and
                // [FFDD22]…[-] colours the numbers in label markup. Keys that already exist keep
                // their current text until Localizer.Localize runs; a missing key gets the new
                // text at once.
                Localizer.Replace("Perk_Assimilation_Description", "Your Light Resistance will increase by [FFDD22]30[-]% within [FFDD22]16[-]m of this Idol.");
                Localizer.Replace("Perk_Corruption_Description", "Each Idol summoned decreases the Investigators' Hearing by [FFDD22]2.5[-]%, up to a maximum of 50%.");
                Localizer.Replace("Perk_Disturbing_Description", "Each Idol summoned decreases the Investigators' Sanity Recovery Rate by [FFDD22]6[-]%, up to a maximum of [FFDD22]90[-]%.");
                Localizer.Replace("Perk_Nightmare_Description", "Each Idol summoned decreases the Investigators' Bravery by [FFDD22]2[-]%.");
                Localizer.Replace("Perk_Maim_Description", "Each Idol summoned decreases the Investigators' Vitality by [FFDD22]2.5[-]%.");
                Localizer.Replace("Perk_Minion_Description", "Each Idol summoned increases your Casting Speed by [FFDD22]10[-]%.");
                Localizer.Replace("Perk_Prostration_Description", "Each Idol summoned reduces the effectiveness of light by [FFDD22]1[-]%, up to a maximum of [FFDD22]20[-]%.");
                Localizer.Replace("Perk_Telepathy_Description", "Each Idol summoned decreases the Investigators' Stealth by [FFDD22]2[-]%.");
                Localizer.Replace("Perk_Unnerving_Description", "Each Idol summoned reduces your Flash Duration by [FFDD22]2[-]%, up to a maximum of [FFDD22]40[-]%.");
                Localizer.Replace("Perk_Withering_Description", "Investigators within [FFDD22]16[-]m of this Idol will have their Endurance reduced by [FFDD22]20[-]%.");
                // The news texts are written straight into the dictionary rather than through
                // Replace, so Localizer.Unlocalize leaves them in place.
                Localization.dictionary["NewsPCTitle"][Localizer.Language] = "RUTHLESS COMPETITION";
                Localization.dictionary["NewsPCContent"][Localizer.Language] = "[FFDD22]Competitive[-] is the place to test your skills and see if you are truly one of the best!\n\nThis new gamemode includes many balancing changes that seek to improve the experience for both Investigators and Creatures alike, maintaining a fun and fair playing field for everyone.";
                Localization.dictionary["NewsPCFooter"][Localizer.Language] = "Remember to visit my [url=https://dalrobex.example/wn2/competitive][00ffff][u]Personal Website[/u][-][/url] to download any new updates for Competitive.";
            }
            catch (Exception exception)
            {
                Logger.LogError(exception);
            }
        }
        /// <summary>
        /// Harmony finalizer: __exception holds whatever the patched method threw, or null if it
        /// finished normally. Only a non-null exception is logged.
        /// </summary>
        public static void Finalizer(Exception __exception)
        {
            if (__exception == null)
                return;
            Instance.LoggerInstance.LogError(__exception);
        }
        /// <summary>
        /// Coroutine that downloads url and hands the response text to callback. Checking stays
        /// true for the whole wait. callback runs only when the request reports no error, so a
        /// failed download makes no call, and the request is disposed after callback returns.
        /// </summary>
        public static IEnumerator Fetch(string url, Action<string> callback)
        {
            Instance.Checking = true;
            Instance.Delayed = false;
            using (WWW request = new WWW(url))
            {
                // Yielding the WWW object suspends the coroutine until the download finishes or
                // fails.
                yield return request;
                if (string.IsNullOrEmpty(request.error))
                {
                    callback(request.text);
                }
            }
            Instance.Checking = false;
            yield break;
        }
        /// <summary>
        /// Runs each frame. The null check comes first so that State is never read when no stage
        /// exists.
        /// </summary>
        private void Update()
        {
            if (StageScript.Instance != null)
                if (StageScript.Instance.State == StageScript.StageState.Playing)
                    AI.Coordinator();
        }
        public static List<HighlighterHelper> Highlighters = new List<HighlighterHelper>();
    }
}
