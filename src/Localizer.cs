/*
 * Records text replacements for one language slot of the game's localization dictionary, so they
 * can be switched on with Localize and back off with Unlocalize. Initialize must set the slot
 * first; every other method throws IndexOutOfRangeException while Language is still −1.
 * Competitive shows which set of texts is applied.
 */
using System;
using System.Collections.Generic;

namespace Competitive
{
    public static class Localizer
    {
        public static int Language = -1;
        /// <summary>
        /// Maps each key to {original text, replacement text}, both for the chosen language only.
        /// </summary>
        private static Dictionary<string, string[]> Localizations = new Dictionary<string, string[]>();
        internal static bool Competitive = false;
        public static void Initialize(int Language)
        {
            Localizer.Language = Language;
        }
        /// <summary>
        /// Sets the slot to English in the game's language list, or to the first slot if it has no
        /// English.
        /// </summary>
        public static void Initialize() => Initialize(Math.Max(0, Array.IndexOf(Localization.knownLanguages, "English")));
        public static void Localize()
        {
            if (Language < 0)
                throw new IndexOutOfRangeException("The language for the localizer was not properly set.");

            foreach (KeyValuePair<string, string[]> info in Localizations)
                Localization.dictionary[info.Key][Language] = info.Value[1];
            Competitive = true;
        }
        /// <summary>
        /// The original saved is whatever the slot holds at call time. For a new key that is
        /// already the replacement, so Unlocalize keeps it; for an existing key, the dictionary
        /// does not change until Localize runs.
        /// </summary>
        public static void Replace(string original, string replacement)
        {
            if (Language < 0)
                throw new IndexOutOfRangeException("The language for the localizer was not properly set.");
            
            if (!Localization.dictionary.ContainsKey(original))
            {
                Localization.dictionary.Add(original, new string[Localization.knownLanguages.Length]);
                Localization.dictionary[original][Language] = replacement;
            }
            Localizations[original] = new string[] { "", "" };
            Localizations[original][0] = Localization.dictionary[original][Language];
            Localizations[original][1] = replacement;
        }
        public static void Unlocalize()
        {
            if (Language < 0)
                throw new IndexOutOfRangeException("The language for the localizer was not properly set.");

            foreach (KeyValuePair<string, string[]> info in Localizations)
                Localization.dictionary[info.Key][Language] = info.Value[0];
            Competitive = false;
        }
    }
}
