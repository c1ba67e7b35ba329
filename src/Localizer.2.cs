using System;
using System.Collections.Generic;

namespace Competitive
{
  public static class Localizer
  {
    /// <summary>
    /// Stays at -1 until Initialize is called, and every other method throws while it is unset.
    /// </summary>
    public static int Language = -1;

    // Key / Value
    private static Dictionary<string, string[]> Localizations = new Dictionary<string, string[]>();

    internal static bool Ranked = false;

    public static void Initialize(int Language)
    {
      Localizer.Language = Language;
    }

    public static void Localize()
    {
      if (Language < 0) throw new IndexOutOfRangeException("The language for the localizer was not properly set.");
      foreach (KeyValuePair<string, string[]> Localized in Localizations)
      {
        // Writes straight into the game's shared localization table, so Unlocalize is the only way
        // the originals come back.
        Localization.dictionary[Localized.Key][Language] = Localized.Value[1];
      }
      Ranked = true;
    }

    /// <summary>
    /// Must be called before Localize. If a key is replaced again after Localize has run, the
    /// ranked text gets saved as the "original" and the real one is lost.
    /// </summary>
    public static void Replace(string original, string replacement)
    {
      if (Language < 0) throw new IndexOutOfRangeException("The language for the localizer was not properly set.");
      Localizations[original] = new string[] { "", "" };
      Localizations[original][0] = Localization.dictionary[original][Language];
      Localizations[original][1] = replacement;
    }

    public static void Unlocalize()
    {
      if (Language < 0) throw new IndexOutOfRangeException("The language for the localizer was not properly set.");
      foreach (KeyValuePair<string, string[]> Localized in Localizations)
      {
        Localization.dictionary[Localized.Key][Language] = Localized.Value[0];
      }
      Ranked = false;
    }
  }
}
