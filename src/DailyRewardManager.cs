/*
 * Runs the daily login reward. On each settings update it reloads the reward table, the claim
 * history and the current day id. If today is unclaimed, the tutorial is off and the woods
 * location is unsealed, it shows the reward view. The view calls Gain back, which records the day,
 * saves the history and rolls the item. Day ids are plain integers, and consecutive claims must
 * differ by one to keep the streak going.
 */
using System;
using System.Linq;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class DailyRewardManager : MonoBehaviour
{
    const string DAILY_XMAS = "dailyXmas";
    const string DAILY_REWARD_KEY = "dailyReward";

    Explore unlockLocation;

    DailyRewardContent content = new DailyRewardContent();
    DailyRewardInfo info = new DailyRewardInfo();

    /// <summary>
    /// Current day id parsed from the "dailyRewardId" setting; TryParse leaves it 0 when the
    /// setting is missing or not a number.
    /// </summary>
    int dailyId;

    private void Awake()
    {
        GlobalSettings.OnUpdate.AddListener(Process);
    }

    void Process() {
        Load();

        if (unlockLocation == null)
        {
            unlockLocation = Collection.GetObject<Explore>("explore_woods");
        }
        if (Collection.Tutorial.Enabled || unlockLocation.Discover.IsSealed())
        {
            return;
        }

        if (!this.CanCollect(dailyId)) {
            return;
        }

        var reset = CanReset(dailyId);
        var reward = CurrentReward(dailyId);
        var next = NextReward(dailyId);

        // Clearing the delegate before adding Gain leaves exactly one handler, however many
        // settings updates arrive.
        DailyRewardView.instance.Reward = null;
        DailyRewardView.instance.Reward += this.Gain;
        // A broken streak shows count 0, matching the reset that Collect will apply on claim.
        DailyRewardView.instance.Show(reset? 0 : info.Count, reward, next);
    }

    private void Load() {
        // FromJsonOverwrite only replaces fields present in the JSON, so omitted fields keep their
        // current values.
        JsonUtility.FromJsonOverwrite(GlobalSettings.GetString("dailyRewardContent", null), content);
        string dailyRewardData;
        if(Collection.TryGetString(DAILY_REWARD_KEY, out dailyRewardData))
        {
            JsonUtility.FromJsonOverwrite(dailyRewardData, info);
        }
        int xmasCount = 0;
        if (LiveEventManager.instance != null && Collection.TryGetInt(DAILY_XMAS, out xmasCount))
        {
            LiveEventManager.instance.xmasLiveEvent.dailyCounter = xmasCount;
        }
        var strId = GlobalSettings.GetString("dailyRewardId", null);
        // Parsed after the history loads, because Process checks this id against Collected right
        // away.
        int.TryParse(strId, out dailyId);
    }

    private void Save(){
        var dailyRewardData = JsonUtility.ToJson(info);
        Collection.TrySetString(DAILY_REWARD_KEY, dailyRewardData);
        if (LiveEventManager.instance != null)
        {
            Collection.TrySetInt(DAILY_XMAS, LiveEventManager.instance.xmasLiveEvent.dailyCounter);
        }
    }

    public ItemModifier Gain(DailyRewardType type){
        // Collect runs before Save so the stored history already includes today's claim.
        Collect(dailyId);
        Save();
        return content.GainReward(type);
    }

    /// <summary>
    /// The index is the number of claims in the current streak plus the offset, clamped to the last
    /// day. For example, three claims give today 3 and next 4, and after a gap they give 0 and 1.
    /// </summary>
    private DailyRewardType Reward(int id, int offset){
        var reset = CanReset(id);
        int rewardIndex = reset ? 0 : info.Collected.Count;
        rewardIndex += offset;
        rewardIndex = Mathf.Min(rewardIndex, content.Count - 1);
        return content.GetReward(rewardIndex);
    }

    public DailyRewardType CurrentReward(int id){
        return Reward(id, 0);
    }

    public DailyRewardType NextReward(int id){
        return Reward(id, 1);
    }

    public bool CanReset(int id){
        var count = info.Collected.Count;
        // Compares with the last added entry. With a last claim of 5, id 7 differs by 2 and
        // restarts the streak, while id 6 continues it.
        return count > 0 && id - info.Collected[count-1] > 1;
    }

    public bool CanCollect(int id){
        // An id lower than the highest claimed one is refused, so a day setting that goes
        // backwards cannot reopen old days.
        var max = MaxId();
        if (max > id)
        {
            return false;
        }
        return !info.Collected.Contains(id);
    }

    public void Collect(int id){
        if(!CanCollect(id))
        {
            return;
        }

        if(CanReset(id))
        {
            info.Collected.Clear();
            info.Count = 0;
        }
        info.Collected.Add(id);
        info.Count++;
        if (LiveEventManager.instance != null)
        {
            LiveEventManager.instance.xmasLiveEvent.dailyCounter++;
        }
        
        // Keeps the history no longer than the reward table, dropping the oldest first; the newest
        // entry, which CanReset reads, always stays.
        while (info.Collected.Count > content.Count) {
            info.Collected.RemoveAt(0);
        }
    }
    
    public int MaxId()
    {
        var count = info.Collected.Count;
        switch(count)
        {
            case 0:
                return 0;
            case 1:
                return info.Collected[0];
            default:
                return info.Collected.Aggregate((i1, i2) => { return (i1 > i2) ? i1 : i2; });
        }
    }

    public int FakeId(int offset = 1)
    {
        // Highest claimed id plus offset; for example, a last claim of 12 gives 13 by default.
        var current = MaxId();
        return current + offset;
    }
}
