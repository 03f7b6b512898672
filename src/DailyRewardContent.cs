/*
 * Holds the daily reward table, filled from JSON by the manager. The Order string gives one digit
 * code per day, and that code selects a DailyRewardType. Each type has a reward set that rolls one
 * item by weighted chance and scales its amount. The manager reads the table through GetReward and
 * GainReward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

[Serializable]
public class DailyRewardItem{
    /// <summary>
    /// Chance is a relative weight inside its set, not a percentage; only its share of the
    /// three-way sum matters.
    /// </summary>
    public int Chance;
    /// <summary>
    /// In the random-resource branch, Amount is a percent of that resource's maximum; for gem and
    /// essence it is the literal count given.
    /// </summary>
    public int Amount;
}

[Serializable]
public class DailyRewardSet{
    public DailyRewardItem Resource = new DailyRewardItem();
    public DailyRewardItem Gem = new DailyRewardItem();
    public DailyRewardItem Essence = new DailyRewardItem();

    /// <summary>
    /// Range(0, weights) returns 0..weights-1. With chances 50/30/20: 0..49 is resource, 50..79 gem
    /// and 80..99 essence. Essence falls back to a resource when UseEssence is off. A zero sum
    /// always rolls 0, which falls through to essence.
    /// </summary>
    public ItemModifier Random(){
        var weights = Resource.Chance + Gem.Chance + Essence.Chance;
        var rollout = UnityEngine.Random.Range(0, weights);
        if(rollout < Resource.Chance){
            return GetResource(Resource);
        }else if(Resource.Chance <= rollout && rollout < Resource.Chance + Gem.Chance){
            return GetResource(Gem, "resource_gem");
        }else if (Collection.World.UseEssence)
        {
            return GetResource(Essence, "resource_essence");
        }else{
            return GetResource(Resource);
        }
    }

    /// <summary>
    /// A null id picks a random resource and scales it by percent and shop weight. For example, Max
    /// 200, Amount 10 and weight 1.5 give 200*10/100*1.5 = 30. The float division keeps fractions,
    /// so Amount 5 of Max 30 gives 1.5 before weighting.
    /// </summary>
    private ItemModifier GetResource(DailyRewardItem item, string id = null){
        var gainer = new ItemModifier();
        Resource res = null;
        if(id == null)
        {
            res = BuffHelper.GetRandomResource();
            gainer.Item = res;
            gainer.Current = gainer.Item.Amount.Max * item.Amount / 100.0f * ShopManager.instance.GetResourceWeight(res);
        }else{
            // A named id takes the resource of that id and grants Amount unscaled.
            res = Collection.GetObject<Resource>(id);
            gainer.Item = res;
            gainer.Current = item.Amount;
        }
        return gainer;
    }
}

[Serializable]
public class DailyRewardContent{
    /// <summary>
    /// Each character is one day's reward type code. A character that is not a digit reads as type
    /// 0.
    /// </summary>
    public string Order = "0000000000";
    /// <summary>
    /// Indexed by the integer value of DailyRewardType, so it needs an entry for every code that
    /// Order uses.
    /// </summary>
    public List<DailyRewardSet> Rewards = new List<DailyRewardSet>();

    public int Count{
        get{
            // Read from Order each time, as a settings update may reload it with another length.
            return Order.Length;
        }
    }

    public DailyRewardType GetReward(int rewardIndex){
        // Indices past the end clamp to the last day, so a streak longer than Order keeps
        // repeating the final reward.
        rewardIndex = Mathf.Min(rewardIndex, Count - 1);
        int value = 0;
        if(!int.TryParse(Order[rewardIndex].ToString(), out value)){
            value = 0;
        }
        return (DailyRewardType)value;
    }

    public ItemModifier GainReward(DailyRewardType type)
    {
        var reward = Rewards[(int)type];
        return reward.Random();
    }
}

[Serializable]
public class DailyRewardInfo{
    /// <summary>
    /// Count is the streak length shown to the player. Collected holds the day ids already claimed,
    /// which the manager trims to at most the table length.
    /// </summary>
    public int Count = 0;
    public List<int> Collected = new List<int>();
}
