using System.Collections;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
    /// <summary>
    /// The start: loads a new game, then announces it ready once every Start has run.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public static bool IsReady;
        public static bool IsSaving;
        public static UnityEvent<bool> OnGameChanged = new UnityEvent<bool>();

        void Start()
        {
            var data = JsonUtility.FromJson<GameData>(Resources.Load<TextAsset>("GameData").text);
            Collection.Load(data);
            WantManager.CleanUpWants();
            ValuePackManager.ScheduleABTest(data);
            StartCoroutine("Ready");
        }

        IEnumerator Ready()
        {
            yield return null;
            IsReady = true;
            OnGameChanged.Invoke(true);
        }
    }
}
