using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
    public static class Hourglass
    {
        static readonly DateTime started = DateTime.Now;

        public static DateTime ProjectedNow
        {
            get { return started.AddSeconds(Time.realtimeSinceStartup); }
        }
    }

    public static class Check
    {
        /// <summary>
        /// canTrigger when no cost takes its item below 0; progress is the share of the costs held,
        /// 1 with no costs.
        /// </summary>
        public static CheckInfo Parse(List<ItemModifier> content, Base origin)
        {
            float cost = 0;
            float held = 0;
            foreach (var modifier in content)
            {
                if (modifier.Current < 0)
                {
                    cost -= modifier.Current;
                    held += Math.Min(modifier.Item.Amount.Current, -modifier.Current);
                }
            }
            return new CheckInfo()
            {
                canTrigger = held >= cost,
                progress = cost > 0 ? held / cost : 1f,
            };
        }
    }

    public static class Gain
    {
        public static void Parse(TriggeredWant triggered)
        {
            foreach (var modifier in triggered.want.Content)
            {
                Parse(modifier, triggered.origin);
            }
        }

        /// <summary>
        /// Changes the item's amount, then fires the wants that the item triggers.
        /// </summary>
        public static void Parse(ItemModifier modifier, Base origin = null)
        {
            modifier.Item.Amount.Change(new Change() { current = modifier.Current });
            WantManager.Instance.TriggerWants(modifier.Item, origin);
        }
    }

    public static class BuffHelper
    {
        public static Resource GetRandomResource()
        {
            var resources = Collection.GameData.Resources;
            return resources[UnityEngine.Random.Range(0, resources.Count)];
        }
    }
}
