/*
 * Manages timed value packs. It builds a catalog of all pack assets, rolls and stores A/B test
 * choices, picks the active pack list and lays their discount windows out one after another. Once
 * the game is ready and the buyer-pack feature is on, the UpdateTime coroutine does that setup. It
 * then polls each pack every minute or every second, updating shop items, the entry button and a
 * once-a-day automatic popup. Purchases come in through OnPurchase, which marks the pack, restarts
 * the windows and plays a buy animation. Per-pack state lives in each pack's settings, loaded and
 * saved by the data objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System;
using DriftwoodIsland.Data;
using UnityEngine.Purchasing;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace  DriftwoodIsland.Logic
{
    public class ValuePackManager : MonoBehaviour
    {
        /// <summary>
        /// Set only after the first UpdateTime pass has built the list and timers; until then
        /// OnPurchase skips timer and UI work.
        /// </summary>
        bool _isInitialized = false;
        public bool IsInitialized { get { return _isInitialized; } }

        [Header("Shop")]
        [SerializeField]
        private RectTransform shopContainer;
        [Header("Button")]
        [SerializeField]
        private ValuePackButton button;
        [Header("View")]
        [SerializeField]
        private ValuePackView view;
        [Header("Data")]
        [SerializeField]
        private ValuePackOneData valuePackOne;
        [SerializeField]
        private ValuePackOneData valuePackOneWeak;
        [SerializeField]
        private ValuePackTwoData valuePackTwo;
        [SerializeField]
        private ValuePackThreeData valuePackThree;
        [SerializeField]
        private ValuePackFourData valuePackFour;
        [SerializeField]
        private ValuePackFiveData valuePackFive;
        [SerializeField]
        private ValuePackSixData valuePackSix;
        [SerializeField]
        private ValuePackSevenData valuePackSeven;
        [SerializeField]
        private ValuePackEightData valuePackEight;
        [SerializeField]
        private ValuePackNineData valuePackNine;
        [SerializeField]
        private ValuePackNineData valuePackNineWeak;

        /// <summary>
        /// Every pack asset, including weak variants; used for lookups by name and by SKU.
        /// </summary>
        private List<ValuePackData> catalog = new List<ValuePackData>();
        /// <summary>
        /// Discounted pack found by the latest UpdateContent pass; when several qualify, the last
        /// in list order wins.
        /// </summary>
        private ValuePackData discountedPack;
        /// <summary>
        /// Active packs in schedule order, built by InitPackList. It stays null until then, and the
        /// SKU purchase handler relies on that to fall back to the catalog.
        /// </summary>
        private List<ValuePackData> list;
        /// <summary>
        /// Cached yield instructions reused on every loop, so polling does not create a new wait
        /// object each time.
        /// </summary>
        private WaitForSeconds _waitMin = new WaitForSeconds(60f);
        private WaitForSeconds _waitSec = new WaitForSeconds(1f);

        public static ValuePackManager instance;

        void Awake()
        {
            instance = this;
            catalog = new List<ValuePackData>();
            catalog.Add(valuePackOne);
            catalog.Add(valuePackOneWeak);
            catalog.Add(valuePackTwo);
            catalog.Add(valuePackThree);
            catalog.Add(valuePackFour);
            catalog.Add(valuePackFive);
            catalog.Add(valuePackSix);
            catalog.Add(valuePackSeven);
            catalog.Add(valuePackEight);
            catalog.Add(valuePackNine);
            catalog.Add(valuePackNineWeak);

            // A button click opens the pack view, and the view's buy action starts a billing
            // purchase.
            button.onClick.AddListener(View);
            view.onBuy.AddListener(Buy);
        }

        const string AB_TEST_SCHEDULE_KEY = "valuePackABTest";

        /// <summary>
        /// Only sets a flag; the roll itself happens in TryToABTest on the next UpdateTime run. The
        /// data argument is not read.
        /// </summary>
        public static void ScheduleABTest(GameData data)
        {
            Collection.TrySetInt(AB_TEST_SCHEDULE_KEY, 1);
        }

        void TryToABTest(GameData data)
        {
            int value;
            // Without the scheduled flag no roll happens, so earlier stored choices stay in place.
            if(!Collection.TryGetInt(AB_TEST_SCHEDULE_KEY, out value))
            {
                return;
            }

            string json = null;
            try
            {
                json = GlobalSettings.GetString("valuePackTest", JsonUtility.ToJson(ValuePackTestSettings.DefaultSettings));
            }
            catch(Exception ex)
            {
            }
            ValuePackTestSettings valuePackTestSettings = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    valuePackTestSettings = JsonUtility.FromJson<ValuePackTestSettings>(json);
                }
                catch (Exception ex)
                {
                    valuePackTestSettings = ValuePackTestSettings.DefaultSettings;
                }
            }
            else
            {
                valuePackTestSettings = ValuePackTestSettings.DefaultSettings;
            }
            // Each test stores one pack name under its own name as the key. A non-empty
            // selectedPack is stored as is, without rolling.
            foreach(var test in valuePackTestSettings.Tests)
            {
                var selectedPack = test.selectedPack;
                if (string.IsNullOrEmpty(selectedPack))
                {
                    var weightSum = 0;
                    // chances are weights parallel to packs. For example, 100 and 100 give a roll
                    // in 0..199, where 0..99 picks the first pack and 100..199 the second.
                    test.chances.ForEach(x => weightSum += x);

                    var minRange = 0;
                    var maxRange = 0;
                    var diceRoll = UnityEngine.Random.Range(0, weightSum);
                    for (int i = 0; i < test.chances.Count; i++)
                    {
                        minRange = maxRange;
                        maxRange = minRange + test.chances[i];
                        if (minRange <= diceRoll && diceRoll < maxRange)
                        {
                            selectedPack = test.packs[i];
                            break;
                        }
                    }
                }
                // When no bucket matches, such as when all weights are zero so every range is
                // empty, no pack is chosen. InitPackList reads a missing or empty stored value as
                // defaultPack.
                Collection.TrySetString(test.name, selectedPack);
            }
            // Removing the flag makes each scheduling produce exactly one roll.
            Collection.TryRemoveInt(AB_TEST_SCHEDULE_KEY);
        }

        void Start()
        {
            Game.OnGameChanged.AddListener(OnGameReady);
        }

        private void OnGameReady(bool isReady)
        {
            // Stopping first keeps a single polling loop per game change. A coroutine stopped by
            // name must have been started by name, so both calls use the string.
            StopCoroutine("UpdateTime");
            StartCoroutine("UpdateTime");
        }

        /// <summary>
        /// Needs the list from InitPackList. Re-initializes every pack, then recomputes the
        /// windows; force restarts all unbought windows from now.
        /// </summary>
        public void ResetTimers(bool force = false)
        {
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].Init();
                }

                var repeatDelay = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_REPEAT_CYCLE_DELAY);
                // An unforced start is the saved start of the first unbought pack, the head of the
                // current cycle; if all are bought it is now.
                var start = force ? Hourglass.ProjectedNow : FindStart();
                // This unforced pass fills windows only for packs marked new and returns the
                // length of the whole cycle.
                int lastElapsed = Calculate();
                // Take two unbought packs with duration 3600 and delay 600, which give a cycle of
                // 8400 s. With a repeat delay of 3600, a start more than 12000 s ago forces a
                // fresh cycle.
                if (start.AddSeconds(lastElapsed).AddSeconds(repeatDelay) < Hourglass.ProjectedNow) // If lastelapsed time is too long, reset timers
                {
                    force = true;
                }
                Calculate(force);
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        private DateTime FindStart()
        {
            DateTime value = Hourglass.ProjectedNow;
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Load();
                if (list[i].settings.isBought == false)
                {
                    value = list[i].settings.start;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Lays unbought packs back to back. Each new or forced pack starts elapsed seconds from
        /// now and lasts duration, and the next one starts after a further delay. With duration
        /// 3600 and delay 600, starts fall at now, now+4200 and now+8400. Bought packs add no time.
        /// </summary>
        private int Calculate(bool force = false)
        {
            int elapsed = 0;
            int duration = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_DISCOUNT_DURATION);
            int delay = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_DISCOUNT_DELAY);

            for (int i = 0; i < list.Count; i++)
            {
                var valuePack = list[i];
                valuePack.Load();
                // Loading first makes isBought reflect saved state before the pack is skipped or
                // scheduled.
                if (valuePack.settings.isBought) continue;

                if (valuePack.settings.isNew || force)
                {
                    // A new contract
                    valuePack.settings.isNew = false;
                    valuePack.settings.start = Hourglass.ProjectedNow + TimeSpan.FromSeconds(elapsed);
                    valuePack.settings.duration = TimeSpan.FromSeconds(duration);
                    valuePack.settings.end = valuePack.settings.start + valuePack.settings.duration;
                    // isReset marks a window that came from a forced restart; nothing here clears
                    // it.
                    if (force && !valuePack.settings.isReset)
                    {
                        valuePack.settings.isReset = force;
                    }
                    list[i].Save();
                }
                // Packs that already have a window still take their slot, so later new packs are
                // placed after them.
                elapsed += delay + duration;
            }
            return elapsed;
        }

        /// <summary>
        /// Returns the first catalog pack whose SkuList contains the SKU, or null.
        /// </summary>
        public ValuePackData GetValuePackBySku(string sku)
        {
            foreach (var valuePack in catalog)
            {
                foreach (var itemSku in valuePack.SkuList)
                {
                    if (itemSku == sku)
                    {
                        return valuePack;
                    }
                }
            }
            return null;
        }

        public ValuePackData GetValuePackByName(string name)
        {
            foreach (var valuePack in catalog)
            {
                if (valuePack.BundleName == name)
                {
                    return valuePack;
                }
            }
            return null;
        }

        public void View(ValuePackData valuePackData)
        {
            // A fresh content instance is created on every call and passed to the view.
            var content = Instantiate(valuePackData.contentPrefab) as ValuePackContent;
            view.Show(content, valuePackData);
        }

        public void Buy(ValuePackData valuePackData)
        {
            // Uses the pack's main Sku; the purchase result comes back through OnPurchase.
            BillingManager.instance.Purchase(valuePackData.Sku);
        }
        #region ShopItem

        public ValuePackShopItem AddShopItem(ValuePackShopItem prefab)
        {
            if (prefab == null)
            {
                return null;
            }
            var shopItemInstance = Instantiate(prefab.gameObject) as GameObject;
            var valuePackShopItem = shopItemInstance.GetComponent<ValuePackShopItem>();
            valuePackShopItem.transform.SetParent(shopContainer, false);
            // The container is shown once it has children and hidden again by RemoveShopItem when
            // it is empty.
            if (shopContainer.childCount > 0)
            {
                shopContainer.gameObject.SetActive(true);
            }
            return valuePackShopItem;
        }

        public void RemoveShopItem(ValuePackShopItem instance)
        {
            if (instance == null)
            {
                return;
            }
            instance.onBuy.RemoveAllListeners();
            instance.onMore.RemoveAllListeners();
            // Immediate destruction updates childCount at once, so the empty check below sees the
            // item as gone.
            DestroyImmediate(instance.gameObject);
            if (shopContainer.childCount == 0)
            {
                shopContainer.gameObject.SetActive(false);
            }
        }

        public void UpdateShopItem(ValuePackData valuePackData)
        {
            // 아이템 프리팹이 없다면 리턴
            if (valuePackData.shopItemPrefab == null) return;

            // Each pack has at most one shop item: created while unbought, refreshed while
            // unbought, removed once bought.
            if (valuePackData.shopItem == null && !valuePackData.settings.isBought)
            {
                valuePackData.shopItem = AddShopItem(valuePackData.shopItemPrefab);
                if (valuePackData.shopItem != null)
                {
                    // Removing before adding leaves a single Buy and View listener, even if this
                    // runs again for the same item.
                    valuePackData.shopItem.onBuy.RemoveListener(Buy);
                    valuePackData.shopItem.onBuy.AddListener(Buy);
                    valuePackData.shopItem.onMore.RemoveListener(View);
                    valuePackData.shopItem.onMore.AddListener(View);
                }
            }

            if (valuePackData.shopItem != null && !valuePackData.settings.isBought)
            {
                valuePackData.shopItem.UpdateContent(valuePackData);
            }

            if (valuePackData.shopItem != null && valuePackData.settings.isBought)
            {
                RemoveShopItem(valuePackData.shopItem);
                valuePackData.shopItem = null;
            }
        }
        #endregion ShopItem

        private bool CheckConditions()
        {
            // Setup waits until the game is loaded, not saving, and the buyer-pack feature is
            // enabled.
            return Game.IsReady && false == Game.IsSaving && Collection.World.UseNewBuyerPack;
        }

        void InitPackList()
        {
            // Built once for the component's lifetime, so Refresh and later runs reuse the same
            // list.
            if (list != null)
            {
                return;
            }

            list = new List<ValuePackData>();

            // The same built-in defaults as TryToABTest, so both read identical test names.
            var json = GlobalSettings.GetString("valuePackTest", JsonUtility.ToJson(ValuePackTestSettings.DefaultSettings));
            ValuePackTestSettings valuePackTestSettings = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    valuePackTestSettings = JsonUtility.FromJson<ValuePackTestSettings>(json);
                }
                catch (Exception ex)
                {
                    valuePackTestSettings = ValuePackTestSettings.DefaultSettings;
                }
            }
            else
            {
                valuePackTestSettings = ValuePackTestSettings.DefaultSettings;
            }

            // One pack per test: the stored roll unless it is empty, otherwise defaultPack. A
            // non-empty selectedPack overrides both.
            foreach (var test in valuePackTestSettings.Tests)
            {
                string valuePackName = null;
                if (!Collection.TryGetString(test.name, out valuePackName) || string.IsNullOrEmpty(valuePackName))
                {
                    valuePackName = test.defaultPack;
                }
                if (!string.IsNullOrEmpty(test.selectedPack))
                {
                    valuePackName = test.selectedPack;
                }
                list.Add(GetValuePackByName(valuePackName));
            }
            // Fixed packs follow the test picks; Distinct drops repeats while keeping each pack's
            // first position.
            list.Add(valuePackTwo);
            list.Add(valuePackThree);
            list.Add(valuePackFour);
            list.Add(valuePackFive);
            list.Add(valuePackSix);
            list.Add(valuePackSeven);
            list.Add(valuePackEight);
            list = list.Distinct().ToList();
        }

        private IEnumerator UpdateTime()
        {
            // Every restart waits for these conditions again before redoing setup.
            yield return new WaitUntil(CheckConditions);

            TryToABTest(Collection.GameData);

            InitPackList();

            ResetTimers();

            _isInitialized = true;

            while (true)
            {
                var diffToEnd = UpdateContent();
                // Polls every minute while at least a full hour of discount remains, and every
                // second otherwise. For example, 2h30m floors to 2 and waits a minute, while 59
                // minutes floors to 0 and waits a second.
                yield return Mathf.FloorToInt((float)diffToEnd.TotalHours) > 0 ? _waitMin : _waitSec;
            }
        }

        public void Refresh()
        {
            if (instance == null)
            {
                return;
            }
            StopCoroutine("UpdateTime");
            StartCoroutine("UpdateTime");
        }

        private TimeSpan UpdateContent()
        {
            // With no discounted pack, this 3-hour value keeps polling at one-minute intervals.
            TimeSpan diffToEnd = TimeSpan.FromHours(3d);
            discountedPack = null;

            // 1. Check town
            for (int i = 0; i < list.Count; i++)
            {
                var valuePack = list[i];

                // 할인 상품인지 확인
                UpdateSettings(valuePack);

                // UI 갱신
                valuePack.Save();
                UpdateShopItem(valuePack);

                if (valuePack.settings.isDiscount)
                {
                    discountedPack = valuePack;
                    diffToEnd = valuePack.settings.end - Hourglass.ProjectedNow;
                }
            }

            // 2. Check button
            if (discountedPack != null)
            {
                // 뷰 노출, 버튼 UI 갱신
                button.UpdateContent(discountedPack);

                // 자동 팝업인 경우, 하루 1회
                var lastDay = -1;
                // "vpds" holds the day of the month of the last automatic popup, so the popup
                // shows at most once per day-of-month value.
                Collection.TryGetInt("vpds", out lastDay);
                if (lastDay != Hourglass.ProjectedNow.Day &&
                    discountedPack.settings.useDiscount && Collection.World.UseNewBuyerPack)
                {
                    lastDay = Hourglass.ProjectedNow.Day;
                    Collection.TrySetInt("vpds", lastDay);
                    View(discountedPack);
                }
            }
            else
            {
                button.UpdateContent(null);
            }
            return diffToEnd;
        }

        public void UpdateSettings(ValuePackData valuePack)
        {
            // A pack is discounted only when it is unbought and now lies within start..end, both
            // ends inclusive.
            valuePack.settings.isDiscount = true;
            TimeSpan diffToEnd = valuePack.settings.end - Hourglass.ProjectedNow;
            TimeSpan diffToStart = Hourglass.ProjectedNow - valuePack.settings.start;
            valuePack.settings.isDiscount &= valuePack.settings.isBought == false;
            valuePack.settings.isDiscount &= diffToEnd >= TimeSpan.Zero;
            valuePack.settings.isDiscount &= diffToStart >= TimeSpan.Zero;
            valuePack.settings.useDiscount = valuePack.settings.isDiscount;
            // isDiscovered turns true once the start has strictly passed and stays true after the
            // window ends.
            valuePack.settings.isDiscovered = diffToStart > TimeSpan.Zero;
        }

        public void OnPurchase(bool SUCCESS, ValuePackData valuePack)
        {
            if (!SUCCESS)
            {
                return;
            }
            // Before initialization only the pack data records the purchase; timers and UI wait
            // for the first UpdateTime pass.
            if (valuePack == null) return;
            valuePack.OnPurchase();

            if (_isInitialized)
            {
                // Update contract times
                ResetTimers(true);

                if (valuePack.Person != null)
                {
                    // The animation plays on the shop item or the view, depending on where the
                    // purchase began.
                    switch (valuePack.UseType)
                    {
                        case ValuePackUseType.BUY_FROM_SHOP_ITEM:
                            valuePack.shopItem.StartBuyAnimation(valuePack.Person);
                            break;
                        case ValuePackUseType.BUY_FROM_VIEW:
                            view.StartBuyAnimation(valuePack.Person);
                            break;
                    }
                }
                // Refreshes right away, so the bought pack's shop item is removed and the button
                // updates without waiting for the next poll.
                UpdateContent();
            }
        }

        /// <summary>
        /// Matches against the active list, or against the whole catalog before the list is built.
        /// Every matching pack with that SKU is handled.
        /// </summary>
        public void OnPurchase(bool SUCCESS, BillingProduct PRODUCT)
        {
            if (!SUCCESS || PRODUCT == null) return;
            foreach (var valuePack in list ?? catalog)
            {
                if (valuePack.Sku == PRODUCT.sku)
                {
                    OnPurchase(SUCCESS, valuePack);
                }
            }
        }
    }
}
