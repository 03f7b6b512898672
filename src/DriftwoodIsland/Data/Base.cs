using System;
using System.Collections.Generic;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
    [Serializable]
    public class Base
    {
        public string Id;
        public Amount Amount = new Amount();
    }

    [Serializable]
    public class Amount
    {
        public float Current;
        public float Max;

        /// <summary>
        /// Adds change.current, kept within 0..Max.
        /// </summary>
        public void Change(Change change)
        {
            Current = Math.Clamp(Current + change.current, 0, Max);
        }
    }

    [Serializable]
    public class Change
    {
        public float current;
    }

    /// <summary>
    /// In a recipe's Content a negative Current is a cost and a positive one a gain.
    /// </summary>
    [Serializable]
    public class ItemModifier
    {
        public string Id;
        public float Current;

        public Base Item
        {
            get { return Collection.GetObject<Base>(Id); }
            set { Id = value.Id; }
        }
    }

    [Serializable]
    public class Resource : Base
    {
        /// <summary>
        /// The shop weight.
        /// </summary>
        public float Weight = 1;
    }

    [Serializable]
    public class Explore : Base
    {
        public Discover Discover = new Discover();
    }

    [Serializable]
    public class Discover
    {
        public bool Sealed;

        public bool IsSealed()
        {
            return Sealed;
        }
    }

    [Serializable]
    public class Recipe : Base
    {
        public List<ItemModifier> Content = new List<ItemModifier>();
    }

    /// <summary>
    /// Fires when one of its trigger objects changes and its costs are held; Amount counts the times
    /// it may still fire.
    /// </summary>
    [Serializable]
    public class Want : Recipe
    {
        public List<string> Triggers = new List<string>();

        public bool CanRemove()
        {
            return Amount.Current <= 0;
        }
    }

    [Serializable]
    public class Person : Base
    {
    }

    [Serializable]
    public class EnemySpawn
    {
    }

    [Serializable]
    public class CheckInfo
    {
        public bool canTrigger;
        public float progress;
    }

    [Serializable]
    public class TriggeredWant
    {
        public Want want;
        public CheckInfo checkInfo;
        public Base origin;
    }

    public enum DailyRewardType
    {
        NORMAL = 0,
        SPECIAL = 1,
    }
}
