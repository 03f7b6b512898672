using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Purchasing;

namespace DriftwoodIsland.Logic
{
    public class ShopManager : MonoBehaviour
    {
        public static ShopManager instance;

        void Awake()
        {
            instance = this;
        }

        public float GetResourceWeight(Resource resource)
        {
            return resource.Weight;
        }
    }

    public class LiveEventManager : MonoBehaviour
    {
        public static LiveEventManager instance;

        public XmasLiveEvent xmasLiveEvent = new XmasLiveEvent();

        void Awake()
        {
            instance = this;
        }
    }

    [System.Serializable]
    public class XmasLiveEvent
    {
        public int dailyCounter;
    }

    public class BillingManager : MonoBehaviour
    {
        public static BillingManager instance;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Asks the store and hands its answer to the value packs.
        /// </summary>
        public void Purchase(string sku)
        {
            Store.Purchase(sku, success => ValuePackManager.instance.OnPurchase(success, new BillingProduct { sku = sku }));
        }
    }

    public class BillingProduct
    {
        public string sku;
    }
}
