// Stand-in for the app store: every purchase answers unpaid. Only a test sets Paid.
using System;

namespace UnityEngine.Purchasing
{
    public static class Store
    {
        public static bool Paid;

        public static void Purchase(string sku, Action<bool> onResult)
        {
            Debug.Log(string.Format("Store: {0} {1}", sku, Paid ? "paid" : "unpaid"));
            onResult(Paid);
        }
    }
}
