using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
    public enum ValuePackUseType
    {
        BUY_FROM_SHOP_ITEM,
        BUY_FROM_VIEW,
    }

    /// <summary>
    /// A pack's discount schedule. The engine's serializer skips DateTime and TimeSpan, so the times
    /// are kept as ticks.
    /// </summary>
    [Serializable]
    public class ValuePackSettings
    {
        public bool isNew = true;
        public bool isBought;
        public bool isDiscount;
        public bool useDiscount;
        public bool isDiscovered;
        public bool isReset;
        public long startTicks;
        public long endTicks;
        public long durationTicks;

        public DateTime start
        {
            get { return new DateTime(startTicks); }
            set { startTicks = value.Ticks; }
        }

        public DateTime end
        {
            get { return new DateTime(endTicks); }
            set { endTicks = value.Ticks; }
        }

        public TimeSpan duration
        {
            get { return new TimeSpan(durationTicks); }
            set { durationTicks = value.Ticks; }
        }
    }

    [Serializable]
    public class ValuePackData
    {
        public string BundleName;
        public string Sku;
        public List<string> SkuList = new List<string>();
        public Person Person;
        public ValuePackUseType UseType;
        public ValuePackShopItem shopItemPrefab;
        [NonSerialized]
        public ValuePackShopItem shopItem;
        public ValuePackContent contentPrefab;
        public ValuePackSettings settings = new ValuePackSettings();

        string Key { get { return "valuePack_" + BundleName; } }

        public void Init()
        {
            settings = new ValuePackSettings();
            Load();
        }

        public void Load()
        {
            string json;
            if (Collection.TryGetString(Key, out json))
            {
                JsonUtility.FromJsonOverwrite(json, settings);
            }
        }

        public void Save()
        {
            Collection.TrySetString(Key, JsonUtility.ToJson(settings));
        }

        public void OnPurchase()
        {
            settings.isBought = true;
            Save();
        }
    }

    [Serializable] public class ValuePackOneData : ValuePackData { }
    [Serializable] public class ValuePackTwoData : ValuePackData { }
    [Serializable] public class ValuePackThreeData : ValuePackData { }
    [Serializable] public class ValuePackFourData : ValuePackData { }
    [Serializable] public class ValuePackFiveData : ValuePackData { }
    [Serializable] public class ValuePackSixData : ValuePackData { }
    [Serializable] public class ValuePackSevenData : ValuePackData { }
    [Serializable] public class ValuePackEightData : ValuePackData { }
    [Serializable] public class ValuePackNineData : ValuePackData { }
}
