/*
 * Runs a version check when the ranked button is pressed and lets the other play buttons undo
 * ranked localisation. An outdated or mismatching version opens the outdated play menu with a
 * message. A matching version, an empty reply or a failed request lets the original handler run.
 */
using MelonLoader;
using System;
using System.Net;

namespace Competitive
{
	public static partial class Patches
	{
		public static class PlayMenuPatch
		{
			public static bool RankedButtonClick()
			{
				// Localize runs before every check, developers included.
				Localizer.Localize();

				if (Developer.IsDeveloper) { return true; }
				// Once a mismatch has been seen, later clicks show the message without contacting
				// the server again.
				if (Global.IsOutdated)
				{
					PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
					PanelManager.Instance.ShowMessageBox("UNAVAILABLE", "You are not using the latest version of competitive. Please download the latest update from https://competitive-mod.example/wn2/competitive.", true);
					return false;
				}

				string url = "http://competitive-mod.example";
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";

				try
				{
					using (var response = (HttpWebResponse)request.GetResponse())
					{
						using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
						{
							string result = reader.ReadToEnd();

							if (result == Melon<Competitive>.Instance.MelonAssembly.Hash || result == "")
							{
								return true;
							}
							else
							{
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
					// A failed request only logs, and control falls through to the original
					// handler.
					Melon<Competitive>.Logger.Error(err);
				}

				return true;
			}

			public static bool GenericButtonClick()
			{
				// Other play buttons undo the ranked localisation before their original handlers
				// run.
				Localizer.Unlocalize();
				return true;
			}
		}
	}
}
