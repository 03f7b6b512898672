using System.Collections.Generic;
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
    /// <summary>
    /// The remote settings. OnUpdate is raised each time the server pushes new values.
    /// </summary>
    public static class GlobalSettings
    {
        public enum Category
        {
            VALUE_PACK_DISCOUNT_DURATION,
            VALUE_PACK_DISCOUNT_DELAY,
            VALUE_PACK_REPEAT_CYCLE_DELAY,
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        static readonly Dictionary<Category, int> defaults = new Dictionary<Category, int>
        {
            { Category.VALUE_PACK_DISCOUNT_DURATION, 86400 },
            { Category.VALUE_PACK_DISCOUNT_DELAY, 0 },
            { Category.VALUE_PACK_REPEAT_CYCLE_DELAY, 172800 },
        };

        public static UnityEvent OnUpdate = new UnityEvent();
        static Dictionary<string, string> values = new Dictionary<string, string>();

        static GlobalSettings()
        {
            RemoteConfig.OnFetched.AddListener(Update);
        }

        static void Update(Dictionary<string, string> fetched)
        {
            values = fetched;
            OnUpdate.Invoke();
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The remote value under the category's name, else its default.
        /// </summary>
        public static int GetValue(Category category)
        {
            int value;
            return int.TryParse(GetString(category.ToString(), null), out value) ? value : defaults[category];
        }
    }
}
