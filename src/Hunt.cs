/*
 * Plain serializable records for hunting. One describes an enemy's level, tier, energy, fight
 * skill and chance. The other tracks a hunt's progress and times, with constants bounding level
 * and tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DriftwoodIsland.Data;

[Serializable]
public struct EnemySettings
{
    public int Level;
    public int Tier;
    public float EnergyCurrent;
    public float EnergyMax;
    public float FightSkillCurrent;
    public float FightSkillMax;
    public float Chance;

    public override string ToString()
    {
        // Returns a fixed label without any field values.
        return string.Format("[EnemySettings]");
    }
}

[Serializable]
public class HuntData
{
    public const float SKILL_FACTOR = 0.03f;
    public const int MIN_LEVEL = 1;
    public const int INIT_MAX_LEVEL = 60;
    public const int MIN_TIER = 1;
    public const int MAX_TIER = 3;

    public bool IsComplete;
    /// <summary>
    /// Level and Tier start at their minimum constants.
    /// </summary>
    public int Level = MIN_LEVEL;
    public int Tier = MIN_TIER;
    public EnemySpawn Enemy;
    public bool TriedToFight;
    public List<int> KillCount = new List<int>();
    /// <summary>
    /// Unity serialization skips DateTime fields, so among the hunt times only these string fields
    /// persist through it.
    /// </summary>
    public string _huntStart;
    public string _huntEnd;
    public string _huntCurrent;
    public DateTime HuntStart;
    public DateTime HuntEnd;
    public DateTime HuntCurrent;

    public override string ToString()
    {
        // Reports only level and tier, for example "[HuntData] = Level: 3,Tier: 1".
        var list = new List<string>();
        list.Add(string.Format("Level: {0}", Level));
        list.Add(string.Format("Tier: {0}", Tier));
        var format = "[HuntData] = {0}";
        return string.Format(format, String.Join(",", list.ToArray()));
    }
}
