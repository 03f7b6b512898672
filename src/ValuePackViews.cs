using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Shows the discounted pack while its GameObject is active.
/// </summary>
public class ValuePackButton : MonoBehaviour
{
    public UnityEvent<ValuePackData> onClick = new UnityEvent<ValuePackData>();

    ValuePackData pack;

    public void UpdateContent(ValuePackData pack)
    {
        if (pack != this.pack)
        {
            Debug.Log("Value pack button: " + (pack == null ? "hidden" : pack.BundleName));
        }
        this.pack = pack;
        gameObject.SetActive(pack != null);
    }

    public void Click()
    {
        onClick.Invoke(pack);
    }
}

/// <summary>
/// The value pack popup. It is open while its GameObject is active.
/// </summary>
public class ValuePackView : MonoBehaviour
{
    public UnityEvent<ValuePackData> onBuy = new UnityEvent<ValuePackData>();

    ValuePackData pack;
    ValuePackContent content;

    public void Show(ValuePackContent content, ValuePackData pack)
    {
        if (this.content != null)
        {
            DestroyImmediate(this.content.gameObject);
        }
        content.transform.SetParent(transform, false);
        this.content = content;
        this.pack = pack;
        Debug.Log("Value pack popup: " + pack.BundleName);
        gameObject.SetActive(true);
    }

    public void StartBuyAnimation(Person person)
    {
        Debug.Log("Value pack popup: bought by " + person.Id);
    }

    public void Buy()
    {
        pack.UseType = ValuePackUseType.BUY_FROM_VIEW;
        onBuy.Invoke(pack);
    }
}

/// <summary>
/// A pack's entry in the shop.
/// </summary>
public class ValuePackShopItem : MonoBehaviour
{
    public UnityEvent<ValuePackData> onBuy = new UnityEvent<ValuePackData>();
    public UnityEvent<ValuePackData> onMore = new UnityEvent<ValuePackData>();

    ValuePackData pack;
    string shown;

    public void UpdateContent(ValuePackData pack)
    {
        this.pack = pack;
        var text = "Shop item: " + pack.BundleName + (pack.settings.isDiscount ? " discounted" : "");
        if (text != shown)
        {
            Debug.Log(text);
            shown = text;
        }
    }

    public void StartBuyAnimation(Person person)
    {
        Debug.Log("Shop item: " + pack.BundleName + " bought by " + person.Id);
    }

    public void Buy()
    {
        pack.UseType = ValuePackUseType.BUY_FROM_SHOP_ITEM;
        onBuy.Invoke(pack);
    }

    public void More()
    {
        onMore.Invoke(pack);
    }
}

public class ValuePackContent : MonoBehaviour
{
}
