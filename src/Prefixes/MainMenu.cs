/*
 * Takes over the Play button. Unless the plugin is busy checking, it clamps both ranks into
 * 1000–3125, floors them to a multiple of 25, then applies season resets before opening the play
 * menu. Season state is a per-Steam-user file holding the month and year of the last reset, and
 * each 13th of a month passed since then counts as one season end. Each season end drops each rank
 * by one tier. The ranks, the file and a notice are updated only when at least one season end
 * passed. Every path returns false, so the game's own handler never runs.
 */
using System;
using System.IO;
using System.Reflection;

using HarmonyLib;
using Milkstone.Utils;
using Milkstone.Utils.UI;
using Steamworks;

namespace Competitive.Prefixes
{
  public static class MainMenu
  {
    public static void Harmonize(Harmony Patcher)
    {
      Patcher.Patch(
        typeof(global::MainMenu).GetMethod("PlayButtonClick"),
        new HarmonyMethod(typeof(MainMenu).GetMethod("PlayButtonClick")), null, null,
        new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
    }

    public static bool PlayButtonClick(global::MainMenu __instance)
    {
      // While Plugin.Instance.Checking is set, the click does nothing at all, because the original
      // handler is skipped as well.
      if (Plugin.Instance.Checking)
      {
        return false;
      }

      // Ranks live in PlayerProgressManager's private fields as Logic.EncryptedInt objects. They
      // are read and written only through that type's Value property, which is found by
      // reflection.
      Type EncryptedInt = AccessTools.TypeByName("Logic.EncryptedInt");
      PropertyInfo EncryptedIntValue = EncryptedInt.GetProperty("Value");
      MethodInfo EncryptedIntGetValue = EncryptedIntValue.GetGetMethod();
      MethodInfo EncryptedIntSetValue = EncryptedIntValue.GetSetMethod();
      FieldInfo MonsterRank = typeof(global::PlayerProgressManager).GetField("monsterRank", BindingFlags.Instance | BindingFlags.NonPublic);
      FieldInfo SurvivorRank = typeof(global::PlayerProgressManager).GetField("survivorRank", BindingFlags.Instance | BindingFlags.NonPublic);

      object encryptedMonsterRank = MonsterRank.GetValue(global::PlayerProgressManager.Instance);
      object encryptedSurvivorRank = SurvivorRank.GetValue(global::PlayerProgressManager.Instance);
      int MonsterRankVal = (int)EncryptedIntGetValue.Invoke(encryptedMonsterRank, null);
      int SurvivorRankVal = (int)EncryptedIntGetValue.Invoke(encryptedSurvivorRank, null);

      // Clamping tests the values read before any write, so both are read again below. For
      // example, 3140 becomes 3125 and 950 becomes 1000.
      if (MonsterRankVal < 1000)
      {
        EncryptedIntSetValue.Invoke(encryptedMonsterRank, new object[] { 1000 });
      }
      if (SurvivorRankVal < 1000)
      {
        EncryptedIntSetValue.Invoke(encryptedSurvivorRank, new object[] { 1000 });
      }
      if (MonsterRankVal > 3125)
      {
        EncryptedIntSetValue.Invoke(encryptedMonsterRank, new object[] { 3125 });
      }
      if (SurvivorRankVal > 3125)
      {
        EncryptedIntSetValue.Invoke(encryptedSurvivorRank, new object[] { 3125 });
      }

      MonsterRankVal = (int)EncryptedIntGetValue.Invoke(encryptedMonsterRank, null);
      SurvivorRankVal = (int)EncryptedIntGetValue.Invoke(encryptedSurvivorRank, null);

      // Floors to a multiple of 25: 1337 % 25 = 12, so 1325 is stored. The clamp bounds 1000 and
      // 3125 are already multiples and stay unchanged.
      if (MonsterRankVal % 25 > 0)
      {
        MonsterRankVal -= MonsterRankVal % 25;
        EncryptedIntSetValue.Invoke(encryptedMonsterRank, new object[] { MonsterRankVal });
      }
      if (SurvivorRankVal % 25 > 0)
      {
        SurvivorRankVal -= SurvivorRankVal % 25;
        EncryptedIntSetValue.Invoke(encryptedSurvivorRank, new object[] { SurvivorRankVal });
      }

      // The season file sits one folder above the plugin assembly and is named after the local
      // Steam ID. It holds text of the form month/year.
      string binFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), $"../{SteamUser.GetSteamID()}.bin");
      DateTime today = DateTime.Today;
      // The month of the latest 13th on or before today: before the 13th that is last month.
      DateTime lastSeasonEnd = today.AddDays(-12);

      // A first run stamps the month of the latest season end, so no season end can have passed yet.
      if (!File.Exists(binFile))
      {
        File.WriteAllText(binFile, $"{lastSeasonEnd.Month}/{lastSeasonEnd.Year}");
      }
      string[] binDate = File.ReadAllText(binFile).Split('/');
      // The stored month becomes the 13th of that month, and the next season end is the 13th one
      // month later. Text not in month/year form makes int.Parse throw here.
      DateTime pastSeasonEnd = new DateTime(int.Parse(binDate[1]), int.Parse(binDate[0]), 13);
      DateTime nextSeasonEnd = pastSeasonEnd.AddMonths(1);
      Plugin.Instance.LoggerInstance.LogMessage($"Past Date: {pastSeasonEnd.Day}/{pastSeasonEnd.Month}/{pastSeasonEnd.Year}");
      Plugin.Instance.LoggerInstance.LogMessage($"Current Date: {today.Day}/{today.Month}/{today.Year}");
      Plugin.Instance.LoggerInstance.LogMessage($"Next Date: {nextSeasonEnd.Day}/{nextSeasonEnd.Month}/{nextSeasonEnd.Year}");
      bool wentOver = false;
      int monsterDerankTimes = 0;
      int survivorDerankTimes = 0;
      // Counts the boundaries passed, where a boundary counts once today reaches it. For example,
      // with month M stored and today the 20th of M+2, the 13th of M+1 and the 13th of M+2 both
      // pass, giving two deranks.
      while (today >= nextSeasonEnd)
      {
        monsterDerankTimes++;
        survivorDerankTimes++;
        wentOver = true;
        nextSeasonEnd = nextSeasonEnd.AddMonths(1);
      }
      Plugin.Instance.LoggerInstance.LogMessage(wentOver ? $"You have deranked {survivorDerankTimes} time(s)." : $"You have not deranked.");
      // Logs the Rank.Calculate table for 0 to 2125 RP in steps of 25. Element 0 of each result is
      // logged as the rank and element 1 as the skulls.
      for (int i = 0; i <= 2125; i += 25)
      {
        int[] rank = Rank.Calculate(i);
        Plugin.Instance.LoggerInstance.LogMessage($"{i} RP = Rank {rank[0]} w/{rank[1]} Skulls");
      }
      // Rank.Calculate takes points above the 1000 floor, so a stored 1325 is looked up as 325.
      Plugin.Instance.LoggerInstance.LogMessage($"Current Creature Rank: {Rank.Calculate(MonsterRankVal - 1000)[0]} w/{Rank.Calculate(MonsterRankVal - 1000)[1]} Skulls");
      Plugin.Instance.LoggerInstance.LogMessage($"Current Survivor Rank: {Rank.Calculate(SurvivorRankVal - 1000)[0]} w/{Rank.Calculate(SurvivorRankVal - 1000)[1]} Skulls");
      // Each derank drops the rank to the next tier floor below it: 2625, 2125, 1650, 1250, then
      // 1000. A value exactly on a floor falls to the next one, so 2625 with one derank becomes
      // 2125. Reaching or starting at 1000 ends the loop whatever count remains.
      while (monsterDerankTimes > 0)
      {
        if (MonsterRankVal > 2625)
        {
          // The logged targets are the floors minus 1000, matching Rank.Calculate's offset.
          Plugin.Instance.LoggerInstance.LogMessage($"Creature deranked from {Rank.Calculate(MonsterRankVal - 1000)[0]} w/{Rank.Calculate(MonsterRankVal - 1000)[1]} Skulls to {Rank.Calculate(1625)[0]} w/{Rank.Calculate(1625)[1]} Skulls");
          MonsterRankVal = 2625;
          monsterDerankTimes -= 1;
        }
        else
        {
          if (MonsterRankVal > 2125)
          {
            Plugin.Instance.LoggerInstance.LogMessage($"Creature deranked from {Rank.Calculate(MonsterRankVal - 1000)[0]} w/{Rank.Calculate(MonsterRankVal - 1000)[1]} Skulls to {Rank.Calculate(1125)[0]} w/{Rank.Calculate(1125)[1]} Skulls");
            MonsterRankVal = 2125;
            monsterDerankTimes -= 1;
          }
          else
          {
            if (MonsterRankVal > 1650)
            {
              Plugin.Instance.LoggerInstance.LogMessage($"Creature deranked from {Rank.Calculate(MonsterRankVal - 1000)[0]} w/{Rank.Calculate(MonsterRankVal - 1000)[1]} Skulls to {Rank.Calculate(650)[0]} w/{Rank.Calculate(650)[1]} Skulls");
              MonsterRankVal = 1650;
              monsterDerankTimes -= 1;
            }
            else
            {
              if (MonsterRankVal > 1250)
              {
                Plugin.Instance.LoggerInstance.LogMessage($"Creature deranked from {Rank.Calculate(MonsterRankVal - 1000)[0]} w/{Rank.Calculate(MonsterRankVal - 1000)[1]} Skulls to {Rank.Calculate(250)[0]} w/{Rank.Calculate(250)[1]} Skulls");
                MonsterRankVal = 1250;
                monsterDerankTimes -= 1;
              }
              else
              {
                if (MonsterRankVal > 1000)
                {
                  Plugin.Instance.LoggerInstance.LogMessage($"Creature deranked from {Rank.Calculate(MonsterRankVal - 1000)[0]} w/{Rank.Calculate(MonsterRankVal - 1000)[1]} Skulls to {Rank.Calculate(0)[0]} w/{Rank.Calculate(0)[1]} Skulls");
                  MonsterRankVal = 1000;
                  monsterDerankTimes = 0;
                }
                else
                {
                  monsterDerankTimes = 0;
                }
              }
            }
          }
        }
      }
      // Uses the same tier steps as the creature rank, applied to the survivor rank with its own
      // counter.
      while (survivorDerankTimes > 0)
      {
        if (SurvivorRankVal > 2625)
        {
          Plugin.Instance.LoggerInstance.LogMessage($"Survivor deranked from {Rank.Calculate(SurvivorRankVal - 1000)[0]} w/{Rank.Calculate(SurvivorRankVal - 1000)[1]} Skulls to {Rank.Calculate(1625)[0]} w/{Rank.Calculate(1625)[1]} Skulls");
          SurvivorRankVal = 2625;
          survivorDerankTimes -= 1;
        }
        else
        {
          if (SurvivorRankVal > 2125)
          {
            Plugin.Instance.LoggerInstance.LogMessage($"Survivor deranked from {Rank.Calculate(SurvivorRankVal - 1000)[0]} w/{Rank.Calculate(SurvivorRankVal - 1000)[1]} Skulls to {Rank.Calculate(1125)[0]} w/{Rank.Calculate(1125)[1]} Skulls");
            SurvivorRankVal = 2125;
            survivorDerankTimes -= 1;
          }
          else
          {
            if (SurvivorRankVal > 1650)
            {
              Plugin.Instance.LoggerInstance.LogMessage($"Survivor deranked from {Rank.Calculate(SurvivorRankVal - 1000)[0]} w/{Rank.Calculate(SurvivorRankVal - 1000)[1]} Skulls to {Rank.Calculate(650)[0]} w/{Rank.Calculate(650)[1]} Skulls");
              SurvivorRankVal = 1650;
              survivorDerankTimes -= 1;
            }
            else
            {
              if (SurvivorRankVal > 1250)
              {
                Plugin.Instance.LoggerInstance.LogMessage($"Survivor deranked from {Rank.Calculate(SurvivorRankVal - 1000)[0]} w/{Rank.Calculate(SurvivorRankVal - 1000)[1]} Skulls to {Rank.Calculate(250)[0]} w/{Rank.Calculate(250)[1]} Skulls");
                SurvivorRankVal = 1250;
                survivorDerankTimes -= 1;
              }
              else
              {
                if (SurvivorRankVal > 1000)
                {
                  Plugin.Instance.LoggerInstance.LogMessage($"Survivor deranked from {Rank.Calculate(SurvivorRankVal - 1000)[0]} w/{Rank.Calculate(SurvivorRankVal - 1000)[1]} Skulls to {Rank.Calculate(0)[0]} w/{Rank.Calculate(0)[1]} Skulls");
                  SurvivorRankVal = 1000;
                  survivorDerankTimes = 0;
                }
                else
                {
                  survivorDerankTimes = 0;
                }
              }
            }
          }
        }
      }

      // The clamped and floored values were already written above, so only the season deranks wait
      // on this check. Rewriting the file with the latest season end's month moves the next boundary
      // to the 13th after today.
      if (wentOver)
      {
        EncryptedIntSetValue.Invoke(encryptedMonsterRank, new object[] { MonsterRankVal });
        EncryptedIntSetValue.Invoke(encryptedSurvivorRank, new object[] { SurvivorRankVal });
        File.WriteAllText(binFile, $"{lastSeasonEnd.Month}/{lastSeasonEnd.Year}");
      }

      // The play menu is pushed here because the original handler never runs; the season notice is
      // then shown over it.
      PanelManager.Instance.Push("UI/Menu/PlayMenu", true);
      if (wentOver)
      {
        PanelManager.Instance.ShowMessageBox("SEASON END", "A new season is starting.\nYour rank will be reset.", true);
      }
      return false;
    }
  }
}
