using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    /// <summary>
    /// The loaded game: its objects by id, its wants by trigger, and the stored values.
    /// </summary>
    public static class Collection
    {
        public static class CookBook
        {
            public static Dictionary<string, Want> Wants = new Dictionary<string, Want>();
        }

        public static GameData GameData;
        static Dictionary<string, Base> objects = new Dictionary<string, Base>();
        static Dictionary<string, List<Want>> triggers = new Dictionary<string, List<Want>>();
        static Dictionary<string, string> values = new Dictionary<string, string>();

        public static World World { get { return GameData.World; } }
        public static Tutorial Tutorial { get { return GameData.Tutorial; } }

        /// <summary>
        /// Registers every object by Id and each want under its triggers, and clears the stored
        /// values.
        /// </summary>
        public static void Load(GameData data)
        {
            GameData = data;
            objects.Clear();
            triggers.Clear();
            values.Clear();
            CookBook.Wants.Clear();
            foreach (var item in data.Resources.Concat(data.Currencies).Concat<Base>(data.Explores).Concat(data.Wants))
            {
                objects[item.Id] = item;
            }
            foreach (var want in data.Wants)
            {
                CookBook.Wants[want.Id] = want;
                foreach (var trigger in want.Triggers)
                {
                    if (!triggers.ContainsKey(trigger))
                    {
                        triggers[trigger] = new List<Want>();
                    }
                    triggers[trigger].Add(want);
                }
            }
        }

        public static T GetObject<T>(string id) where T : Base
        {
            Base item;
            objects.TryGetValue(id, out item);
            return item as T;
        }

        /// <summary>
        /// A copy, so that the caller may remove triggers while it loops; null when none.
        /// </summary>
        public static List<Want> GetWantsFromTrigger(string id)
        {
            List<Want> wants;
            return triggers.TryGetValue(id, out wants) ? new List<Want>(wants) : null;
        }

        public static string GetWantId(Want want)
        {
            return want.Id;
        }

        public static void RemoveTriggers(string wantId)
        {
            foreach (var wants in triggers.Values)
            {
                wants.Remove(CookBook.Wants[wantId]);
            }
        }

        public static bool TryGetString(string key, out string value)
        {
            return values.TryGetValue(key, out value);
        }

        public static void TrySetString(string key, string value)
        {
            values[key] = value;
        }

        public static bool TryGetInt(string key, out int value)
        {
            string text;
            value = 0;
            return values.TryGetValue(key, out text) && int.TryParse(text, out value);
        }

        public static void TrySetInt(string key, int value)
        {
            values[key] = value.ToString();
        }

        public static void TryRemoveInt(string key)
        {
            values.Remove(key);
        }
    }
}
