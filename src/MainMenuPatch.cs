/*
 * Adjusts the main menu. Back acts as the exit button, and Play normalises the stored ranks before
 * checking the installed assembly against a version endpoint and opening the regular or outdated
 * play menu. Rank fields are private and wrapped in an encrypted integer type, so they are read
 * and written through reflection. The outcome of the version check is cached in Global.IsOutdated.
 */
using HarmonyLib;
using MelonLoader;
using System;
using System.IO;
using System.Net;

namespace Competitive
{
	public static partial class Patches
	{
		public static class MainMenuPatch
		{
			public static bool Back(MainMenu __instance)
			{
				__instance.ExitButtonClick();

				return false;
			}

			public static bool PlayButtonClick()
			{
				try
				{
					// Value is read and written through the encrypted type's property accessors,
					// so clamping goes through its setter.
					var encryptedIntType = AccessTools.TypeByName("Logic.EncryptedInt");
					var valueProperty = encryptedIntType.GetProperty("Value");
					var getValue = valueProperty.GetGetMethod();
					var setValue = valueProperty.GetSetMethod();
					var monsterRankField = typeof(PlayerProgressManager).GetField("monsterRank", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
					var survivorRankField = typeof(PlayerProgressManager).GetField("survivorRank", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

					var monsterRank = monsterRankField.GetValue(PlayerProgressManager.Instance);
					var survivorRank = survivorRankField.GetValue(PlayerProgressManager.Instance);

					var monsterVal = (int)getValue.Invoke(monsterRank, null);
					var survivorVal = (int)getValue.Invoke(survivorRank, null);

					// Ranks are clamped into 1000–3000 first and then re-read, so the rounding
					// below works on clamped values.
					if (monsterVal < 1000) { setValue.Invoke(monsterRank, new object[] { 1000 }); }
					if (survivorVal < 1000) { setValue.Invoke(survivorRank, new object[] { 1000 }); }

					if (monsterVal > 3000) { setValue.Invoke(monsterRank, new object[] { 3000 }); }
					if (survivorVal > 3000) { setValue.Invoke(survivorRank, new object[] { 3000 }); }

					monsterVal = (int)getValue.Invoke(monsterRank, null);
					survivorVal = (int)getValue.Invoke(survivorRank, null);

					// Rounds each rank down to a multiple of 25. For example, 1237 becomes 1237 −
					// 12 = 1225.
					if (monsterVal % 25 > 0) { setValue.Invoke(monsterRank, new object[] { monsterVal - monsterVal % 25 }); }
					if (survivorVal % 25 > 0) { setValue.Invoke(survivorRank, new object[] { survivorVal - survivorVal % 25 }); }

					// Developers skip the version check entirely.
					if (Developer.IsDeveloper)
					{
						PanelManager.Instance.Push("UI/Menu/PlayMenu", true);
						return false;
					}

					if (Global.IsOutdated)
					{
						PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
						return false;
					}

					string url = "http://competitive-mod.example";
					var request = (HttpWebRequest)WebRequest.Create(url);
					request.Method = "GET";

					try
					{
						using (var response = (HttpWebResponse)request.GetResponse())
						{
							using (var reader = new StreamReader(response.GetResponseStream()))
							{
								string result = reader.ReadToEnd();

								// An empty response is treated like a match, so a blank reply
								// still opens the normal play menu.
								if (result == Melon<Competitive>.Instance.MelonAssembly.Hash || result == "")
								{
									PanelManager.Instance.Push("UI/Menu/PlayMenu", true);
									return false;
								}
								else
								{
									// Only a non-matching reply sets the flag, which later Play
									// and Ranked clicks read without asking the server again.
									Global.IsOutdated = true;

									PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
									PanelManager.Instance.ShowMessageBox("UNAVAILABLE", "You are not using the latest version of competitive. Please download the latest update from https://competitive-mod.example/wn2/competitive.", true);
									return false;
								}
							}
						}
					}
					catch (Exception err)
					{
						// A failed request logs the error and lets the original Play handler run.
						Melon<Competitive>.Logger.Error(err);
						return true;
					}

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}
		}
	}
}
