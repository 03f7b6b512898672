// The host's part: what Unity and the outside world do for the game. It builds the scene, runs
// frames on the engine stand-in, and plays the remote settings server and the user.
using System;
using System.Linq;
using System.Reflection;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

public static class Program
{
    public static ValuePackButton Button;
    public static ValuePackView View;
    public static RectTransform Shop;

    /// <summary>
    /// Builds the scene, then plays one day for each remote settings file given.
    /// </summary>
    public static void Main(string[] args)
    {
        Build();
        foreach (var path in args)
        {
            Play(path);
        }
    }

    /// <summary>
    /// Builds a new scene, the Game object last, and runs the frames after which the game is ready.
    /// </summary>
    public static void Build()
    {
        Engine.Clear();
        GlobalSettings.OnUpdate.RemoveAllListeners();
        Game.OnGameChanged.RemoveAllListeners();
        Make<DailyRewardManager>(true);
        Make<WantManager>(true);
        Make<ShopManager>(true);
        Make<LiveEventManager>(true);
        Make<BillingManager>(true);
        Make<DailyRewardView>(true);
        Button = Make<ValuePackButton>(false);
        View = Make<ValuePackView>(false);
        Shop = new GameObject("Shop").AddComponent<RectTransform>();
        Shop.gameObject.SetActive(false);
        var shopItem = Make<ValuePackShopItem>(true);
        var content = Make<ValuePackContent>(true);

        var manager = Make<ValuePackManager>(false);
        Set(manager, "shopContainer", Shop);
        Set(manager, "button", Button);
        Set(manager, "view", View);
        var names = new[] { "bp", "bp_weak", "vp2", "vp3", "vp4", "vp5", "vp6", "vp7", "vp8", "vp9", "vp9_weak" };
        var fields = typeof(ValuePackManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(f => f.IsDefined(typeof(SerializeField), false) && typeof(ValuePackData).IsAssignableFrom(f.FieldType)).ToArray();
        for (int i = 0; i < fields.Length; i++)
        {
            var pack = (ValuePackData)Activator.CreateInstance(fields[i].FieldType);
            pack.BundleName = names[i];
            pack.Sku = "sku_" + names[i];
            pack.SkuList.Add(pack.Sku);
            pack.Person = new Person() { Id = "person_trader" };
            pack.shopItemPrefab = shopItem;
            pack.contentPrefab = content;
            fields[i].SetValue(manager, pack);
        }
        manager.gameObject.SetActive(true);

        Make<Game>(true);
        Engine.Step(1);
        Engine.Step(1);
    }

    /// <summary>
    /// One day: the server pushes the file's settings; after a short frame the user collects the
    /// daily reward and buys the value pack where their popups are open.
    /// </summary>
    public static void Play(string path)
    {
        RemoteConfig.Serve(path);
        Engine.Step(1);
        if (DailyRewardView.instance.gameObject.activeSelf)
        {
            DailyRewardView.instance.Collect();
        }
        if (View.gameObject.activeSelf)
        {
            View.Buy();
        }
        Run(86400 - 1);
    }

    /// <summary>
    /// Runs frames of a minute at most.
    /// </summary>
    public static void Run(float seconds)
    {
        for (var left = seconds; left > 0; left -= 60)
        {
            Engine.Step(Math.Min(left, 60));
        }
    }

    static T Make<T>(bool active) where T : MonoBehaviour, new()
    {
        var gameObject = new GameObject(typeof(T).Name);
        gameObject.SetActive(active);
        return gameObject.AddComponent<T>();
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
