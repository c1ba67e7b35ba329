/*
 * Changes survivor data rules, most of them only in ranked matches. It counts catches per
 * survivor. In developer sessions, a survivor who has already disabled a totem, or is escaping,
 * can start disabling another, and finishing one raises the event, bumps the count and sets the
 * state. Ranked matches get new formulas for item cooldowns, bandage strength capped at 1, changed
 * perks and no auto-balance boost. The bandage prefix and postfix share one value through
 * Harmony's __state, so the two must stay paired.
 */
using Logic.Items;
using Logic.Configurations;
using HarmonyLib;
using Milkstone.Utils;
using Milkstone.Logic.Buffs;

namespace Competitive.Patches {
    public static class SurvivorData {
        /// <summary>
        /// Gives direct access to the private OnDisableTotem delegate field, so DisabledTotem can
        /// raise it without the game's method.
        /// </summary>
        public static readonly AccessTools.FieldRef<global::SurvivorData, System.Action<Totem>> OnDisableTotem = AccessTools.FieldRefAccess<global::SurvivorData, System.Action<Totem>>("OnDisableTotem");
        [HarmonyPatch(typeof(global::SurvivorData), nameof(global::SurvivorData.Catch))]
        public static void Catch(global::SurvivorData __instance) {
            // The counter at the survivor's list position goes up by one and stops at 2, so a
            // third catch still leaves 2.
            if (__instance.CanBeCaught) {
                for (int i = 0; i < global::StageScript.Instance.Survivors.Count; i++) {
                    if (global::StageScript.Instance.Survivors[i] == __instance.Controller) {
                        Global.Catches[i]++;
                        if (Global.Catches[i] > 2) Global.Catches[i] = 2;
                        break;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(global::SurvivorData), "DisabledTotem")]
        public static bool DisabledTotem(ref int ___disabledTotems, ref Totem ___totemBeingDisabled, global::SurvivorData __instance) {
            if (!Competitive.Instance.IsDeveloper) return true;
            // The event is raised before the field is cleared, so handlers still get the totem
            // that was being disabled.
            OnDisableTotem(__instance)?.Invoke(___totemBeingDisabled);
            ___totemBeingDisabled = null;
            ___disabledTotems++;
            // ChangeState is private and is called through reflection to move the survivor into
            // TOTEM_DISABLED.
            typeof(global::SurvivorData).GetMethod("ChangeState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(__instance, new object[] { global::SurvivorData.SurvivorStates.TOTEM_DISABLED });
            var survivor = global::StageScript.Instance.LocalCharacter as global::SurvivorController;
            if (survivor != null && survivor == __instance.Controller) Fixes.Synchronize();
            return false;
        }
        [HarmonyPatch(typeof(global::SurvivorData), nameof(global::SurvivorData.DisableTotem), new System.Type[] { typeof(Totem) })]
        public static bool DisableTotem(global::SurvivorData.SurvivorStates ___state, object[] __args, global::SurvivorData __instance, ref bool __result) {
            if (!Competitive.Instance.IsDeveloper) return true;
            // Only an escaping survivor, or one who has already disabled a totem, starts
            // disabling. Any other state returns false, and the game's check never runs.
            if (___state == global::SurvivorData.SurvivorStates.ESCAPING || ___state == global::SurvivorData.SurvivorStates.TOTEM_DISABLED) {
                __instance.StartDisableTotem((Totem)__args[0]);
                __result = true;
                return false;
            }
            else {
                __result = false;
                return false;
            }
        }
        [HarmonyPatch(typeof(global::SurvivorData), MethodType.Constructor, new System.Type[] { typeof(IEntityController), typeof(CharacterBuilderConfiguration) })]
        public static void Constructor(global::SurvivorData __instance) {
            if (!Localizer.Competitive) {
            }
        }
        [HarmonyPatch(typeof(global::SurvivorData), $"get_{nameof(global::SurvivorData.CompassUseInterval)}")]
        public static bool get_CompassUseInterval(global::SurvivorData __instance, ref float __result) {
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return true;
            // Scales with how many survivors are alive and falls as Exploration rises. With 4
            // alive and an Exploration of 3, the result is 15 × 4 / 3 = 20.
            __result = 15f * global::StageScript.Instance.AliveSurvivorsCount / __instance.Exploration;
            return false;
        }
        [HarmonyPatch(typeof(global::SurvivorData), $"get_{nameof(global::SurvivorData.GhostLightInterval)}")]
        public static bool get_GhostLightInterval(global::SurvivorData __instance, ref float __result) {
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return true;
            var count = global::StageScript.Instance.Survivors.Count;
            if (!__instance.Controller.IsBot) { foreach (var survivor in global::StageScript.Instance.Survivors) { if (survivor.IsBot) count--; } }
            // In ranked matches the ghost light interval is a flat 30, whatever the survivor
            // count.
            __result = 30f;
            return false;
        }
        [HarmonyPatch(typeof(global::SurvivorData), $"get_{nameof(global::SurvivorData.LightstickInterval)}")]
        public static bool get_LightstickInterval(global::SurvivorData __instance, ref float __result) {
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return true;
            var count = 0;
            // A bot counts every living survivor. A human counts only living humans, so bots do
            // not lengthen a player's cooldown.
            foreach (var survivor in global::StageScript.Instance.Survivors) {
                if (__instance.Controller.IsBot) count += survivor.Data.IsAlive ? 1 : 0;
                else if (survivor.IsBot) continue;
                else count += survivor.Data.IsAlive ? 1 : 0;
            }
            // For example, 3 living humans with a FlashlightBattery of 4 give 3 × 20 / 4 = 15.
            var result = count * 20f / __instance.FlashlightBattery;
            __result = result;
            return false;
        }
        [HarmonyPatch(typeof(global::SurvivorData), $"get_{nameof(global::SurvivorData.ShoutInterval)}")]
        public static bool get_ShoutInterval(ref float __result, bool ___shoutPenalty) {
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return true;
            __result = ___shoutPenalty ? 60f : 10f;
            return false;
        }
        [HarmonyPatch(typeof(global::SurvivorData), nameof(global::SurvivorData.UsedConsumibleItem))]
        [HarmonyPrefix]
        public static bool UsedConsumibleItemPrefix(Milkstone.Utils.LimitedInt ___lives, object[] __args, global::SurvivorData __instance, ref BuffedFloat __state) {
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return true;
            var consumibleItem = (ConsumibleItems)__args[0];
            if (consumibleItem != ConsumibleItems.BANDAGE) return true;
            // Only values above 1 are swapped out, and for this call only. The original object is
            // kept in __state, so the heal uses an effectiveness of 1.
            if (__instance.ConsumibleItemEffectiveness.Value > 1) {
                __state = __instance.ConsumibleItemEffectiveness;
                __instance.ConsumibleItemEffectiveness = new BuffedFloat(1);
            }
            return true;
        }
        [HarmonyPatch(typeof(global::SurvivorData), nameof(global::SurvivorData.UsedConsumibleItem))]
        [HarmonyPostfix]
        public static void UsedConsumibleItemPostfix(global::SurvivorData __instance, BuffedFloat __state) {
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return;
            // __state stays null when the prefix did not swap, and then nothing is restored.
            if (__state == null) return;
            __instance.ConsumibleItemEffectiveness = __state;
        }
        [HarmonyPatch(typeof(global::SurvivorData), "CreatePerks")]
        [HarmonyPrefix]
        public static bool CreatePerks(object[] __args, global::SurvivorData __instance, global::SurvivorDefinition ___characterDefinition, System.Collections.Generic.List<SurvivorPerkInstance> ___perks) {
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return true;
            var classicMode = (bool)__args[0];
            // Replaces perk creation completely: the perks of the character definition are
            // filtered and tuned in place, then instanced into the private perks list.
            foreach (var item in ___characterDefinition.Perks) {
                // BigBoy and Elder are always left out in ranked, as are perks not allowed in
                // classic mode when classic mode is on.
                if (item == null || ((classicMode && !item.AllowInClassicMode)) || item.Id == "BigBoy" || item.Id == "Elder") continue;
                // These assignments write onto the perk objects held by the character definition,
                // not onto the new instance. Every later instance created from them sees the new
                // multiplier.
                if (item is Logic.Perks.Agility) (item as Logic.Perks.Agility).Multiplier = 1.4f;
                var model = AccessTools.TypeByName("Logic.Perks.SurvivorStatModifier");
                var modelId = model.GetField("Id");
                var modelMotifier = model.GetField("Multiplier");
                // The test is an exact type match, so subclasses of SurvivorStatModifier are not
                // touched. Id and Multiplier are read and written by reflection.
                if (item.GetType() == model) { //deaf correction
                    if ((string)modelId.GetValue(item) == "Deaf") {
                        modelMotifier.SetValue(item, 0.5f);
                    }
                }
                ___perks.Add(item.CreateInstance(__instance));
            }
            return false;
        }
        [HarmonyPatch(typeof(global::SurvivorData), "SetAutoBalanceBoost")]
        [HarmonyPrefix]
        public static bool SetAutoBalanceBoost() {
            // In ranked matches the auto-balance boost is never applied.
            if (global::StageScript.Instance.GameMode != GameModes.RANKED) return true;
            return false;
        }
    }
}
