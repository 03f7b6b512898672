using System;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

/// <summary>
/// The daily reward popup. It is open while its GameObject is active.
/// </summary>
public class DailyRewardView : MonoBehaviour
{
    public static DailyRewardView instance;

    public Func<DailyRewardType, ItemModifier> Reward;

    DailyRewardType reward;

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Show(int count, DailyRewardType reward, DailyRewardType next)
    {
        this.reward = reward;
        Debug.Log(string.Format("Daily reward: day {0}, today {1}, tomorrow {2}", count, reward, next));
        gameObject.SetActive(true);
    }

    public void Collect()
    {
        var gained = Reward(reward);
        Gain.Parse(gained);
        Debug.Log(string.Format("Daily reward: collected {0} {1}", gained.Current, gained.Id));
        gameObject.SetActive(false);
    }
}
