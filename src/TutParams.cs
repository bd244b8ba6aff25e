/*
 * Static registry that maps collector names to functions filling a shared list of string
 * parameters; Collect runs one by name, returns a copy of the list and starts a fresh one.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutParams : MonoBehaviour {
  private static Dictionary<string, System.Action> _collectors;
  private static List<string> _collectedParams;

  public static string[] Collect(string collectorName) {
    if (_collectors.ContainsKey(collectorName)) {
      _collectors[collectorName]();
      var list = _collectedParams.ToArray();
      _collectedParams = new List<string>();

      return list;
    } else {
      Debug.LogError("Param Collector function not found!");

      return new string[] {};
    }
  }
    

  private static void CollectLeagueXP() {
    // LeagueXP yields two entries: the XP needed to level up on the highest unlocked map, then
    // that map's index.
    _collectedParams = new List<string> {
        Game.mainScreen._mapSchedules[Game.userInfo.hiUnlockedMapIdx]._xpNeededToLevelUp.ToString(),
        Game.userInfo.hiUnlockedMapIdx.ToString()
    };
  }

  static TutParams() {
    _collectors = new Dictionary<string, System.Action>() { 
      {"LeagueXP", CollectLeagueXP},
    };

    _collectedParams = new List<string>();
  }
}
