/*
 * Hooks the private Start of each monster bot movement component with a prefix. When
 * Localizer.Competitive is set, the prefix forces StageScript's private difficulty to Nightmare
 * before the original Start runs.
 */
using System.Reflection;

using HarmonyLib;

namespace Competitive.Prefixes
{
  public static class MonsterBotEntityMovement
  {
    public static void Harmonize(Harmony Patcher)
    {
      Patcher.Patch(
        typeof(global::MonsterBotEntityMovement).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic),
        new HarmonyMethod(typeof(MonsterBotEntityMovement).GetMethod("Start")), null, null,
        new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
    }

    public static void Start()
    {
      if (Localizer.Competitive)
      {
        typeof(global::StageScript).GetField("difficulty", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(global::StageScript.Instance, AIDifficulties.Nightmare);
      }
    }
  }
}
