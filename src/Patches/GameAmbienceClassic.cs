/*
 * In ranked mode, stops the jukebox when the game starts and skips every ambience update.
 */
namespace Competitive.Patches
{
    public static class GameAmbienceClassic
    {
        public static void Start()
        {
            if (!Localizer.Competitive)
                return;
            JukeboxScript.Instance.Stop();
        }

        public static bool updateAmbience()
        {
            if (!Localizer.Competitive)
                return true;

            return false;
        }
    }
}
