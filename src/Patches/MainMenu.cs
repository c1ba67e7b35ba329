/*
 * Main menu patches. Back goes straight to the exit button handler. Play first brings both stored
 * ranks into range, then decides which play menu to open. The ranks live in private encrypted-int
 * fields of PlayerProgressManager, reached by reflection through the Value property of
 * Logic.EncryptedInt. After clamping, developers go straight to the normal play menu, and an
 * earlier outdated result leads to the old menu with a message. Otherwise a web request compares
 * the server's text with this mod assembly's hash.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using HarmonyLib;

namespace Competitive.Patches
{
    public static class MainMenu
    {
        public static bool Back(global::MainMenu __instance)
        {
            __instance.ExitButtonClick();
            return false;
        }

        public static bool PlayButtonClick(global::MainMenu __instance)
        {
            try
            {
                Type encryptedIntType = HarmonyLib.AccessTools.TypeByName("Logic.EncryptedInt");
                PropertyInfo valuePropInfo = encryptedIntType.GetProperty("Value");
                MethodInfo getValueInfo = valuePropInfo.GetGetMethod();
                MethodInfo setValueInfo = valuePropInfo.GetSetMethod();

                FieldInfo monsterRankFieldInfo = typeof(global::PlayerProgressManager).GetField("monsterRank",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo survivorRankFieldInfo = typeof(global::PlayerProgressManager).GetField("survivorRank",
                    BindingFlags.NonPublic | BindingFlags.Instance);

                object monsterRank = monsterRankFieldInfo.GetValue(global::PlayerProgressManager.Instance);
                object survivorRank = survivorRankFieldInfo.GetValue(global::PlayerProgressManager.Instance);

                // Each rank is kept between 1000 and 3000. The bound checks use the values read
                // here, and the values are read again after any write so the rounding step sees
                // the clamped number.
                int monsterRankValue = (int)getValueInfo.Invoke(monsterRank, null);
                int survivorRankValue = (int)getValueInfo.Invoke(survivorRank, null);

                // Clamp values
                if (monsterRankValue < 1000)
                    setValueInfo.Invoke(monsterRank, new object[] { 1000 });

                if (survivorRankValue < 1000)
                    setValueInfo.Invoke(survivorRank, new object[] { 1000 });

                if (monsterRankValue > 3000)
                    setValueInfo.Invoke(monsterRank, new object[] { 3000 });

                if (survivorRankValue > 3000)
                    setValueInfo.Invoke(survivorRank, new object[] { 3000 });

                monsterRankValue = (int)getValueInfo.Invoke(monsterRank, null);
                survivorRankValue = (int)getValueInfo.Invoke(survivorRank, null);

                // Ranks are rounded down to a multiple of 25: 1237 becomes 1225, while 1250 stays
                // as it is.
                if (monsterRankValue % 25 > 0)
                    setValueInfo.Invoke(monsterRank, new object[] { monsterRankValue - (monsterRankValue % 25) });

                if (survivorRankValue % 25 > 0)
                    setValueInfo.Invoke(survivorRank, new object[] { survivorRankValue - (survivorRankValue % 25) });

                if (Competitive.Instance.IsDeveloper)
                {
                    PanelManager.Instance.Push("UI/Menu/PlayMenu");
                    return false;
                }

                // Global.IsOutdated stays set once marked, so later clicks show the message and
                // the old menu without another request.
                if (Global.IsOutdated)
                {
                    PanelManager.Instance.ShowMessageBox("UNAVAILABLE",
                        "You are not using the latest version of competitive. Please download the latest update from https://updates.example/wn2/competitive.",
                        wrapContent: true);

                    PanelManager.Instance.Push("UI/Menu/PlayMenuOld");

                    return false;
                }

                string url = "http://updates.example";

                HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
                req.Method = "GET";

                try
                {
                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {
                        string result = sr.ReadToEnd();

                        // The response body must equal the mod assembly's hash exactly. An empty
                        // body is also accepted, and both lead to the normal play menu.
                        if(result == Competitive.Instance.MelonAssembly.Hash || result == "")
                        {
                            PanelManager.Instance.Push("UI/Menu/PlayMenu");
                            return false;
                        }

                        // Any other body marks the mod outdated and opens the old play menu with
                        // the message on top.
                        Global.IsOutdated = true;

                        PanelManager.Instance.Push("UI/Menu/PlayMenuOld");
                        PanelManager.Instance.ShowMessageBox("UNAVAILABLE",
                            "You are not using the latest version of competitive. Please download the latest update from https://updates.example/wn2/competitive.",
                            wrapContent: true);

                        return false;
                    }
                }
                catch (System.Exception e)
                {
                    // If the request or read fails, the error is logged and the original Play
                    // handler runs instead.
                    Competitive.Instance.LoggerInstance.Error(e);

                    return true;
                }
            }
            catch (System.Exception e)
            {
                // Reflection failures, such as a type or field not being found, are logged and the
                // original Play handler runs instead.
                Competitive.Instance.LoggerInstance.Error(e);

                return true;
            }

            return false;
        }
    }
}
