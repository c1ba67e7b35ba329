/*
 * Provides a Harmonize entry point that registers no patches.
 */
namespace Competitive.Prefixes
{
  public static class MatchLobby
  {
    public static void Harmonize(HarmonyLib.Harmony Patcher)
    {
    }
  }
}
