// Stand-in for the Unity engine: the player loop on a simulated clock. Engine is the host's side:
// it builds nothing, it runs Awake, Start and coroutines as frames go by.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator body;
            public int frame;
            public float deadline;
        }

        static int frame;
        static int order;
        static List<MonoBehaviour> starts = new List<MonoBehaviour>();
        static List<Routine> routines = new List<Routine>();

        internal static int NextOrder()
        {
            return order++;
        }

        /// <summary>
        /// Starts a new scene: the behaviours and coroutines of the old one stop. The clock runs on.
        /// </summary>
        public static void Clear()
        {
            starts.Clear();
            routines.Clear();
        }

        /// <summary>
        /// Runs one frame: advances the clock, runs pending Starts in the order the behaviours were
        /// made, then resumes the coroutines whose yield allows it.
        /// </summary>
        public static void Step(float seconds)
        {
            frame++;
            Time.realtimeSinceStartup += seconds;
            while (starts.Count > 0)
            {
                var behaviour = starts.OrderBy(b => b.order).First();
                starts.Remove(behaviour);
                Call(behaviour, "Start");
            }
            foreach (var routine in routines.ToArray())
            {
                if (routines.Contains(routine) && routine.frame < frame && IsDone(routine))
                {
                    Advance(routine);
                }
            }
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            if (behaviour == null || behaviour.awoken)
            {
                return;
            }
            behaviour.awoken = true;
            starts.Add(behaviour);
            Call(behaviour, "Awake");
        }

        internal static void Stop(MonoBehaviour behaviour)
        {
            starts.Remove(behaviour);
            routines.RemoveAll(r => r.owner == behaviour);
        }

        internal static void StartCoroutine(MonoBehaviour owner, string name)
        {
            var routine = new Routine { owner = owner, name = name, body = (IEnumerator)Call(owner, name) };
            routines.Add(routine);
            Advance(routine);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string name)
        {
            routines.RemoveAll(r => r.owner == owner && r.name == name);
        }

        static object Call(MonoBehaviour behaviour, string method)
        {
            var info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return info == null ? null : info.Invoke(behaviour, null);
        }

        static bool IsDone(Routine routine)
        {
            var until = routine.body.Current as WaitUntil;
            if (until != null)
            {
                return until.predicate();
            }
            return Time.realtimeSinceStartup >= routine.deadline;
        }

        /// <summary>
        /// Runs the coroutine to its next yield, or drops it when it ends. A WaitForSeconds is
        /// reused by its callers, so the deadline is kept here.
        /// </summary>
        static void Advance(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.frame = frame;
            var wait = routine.body.Current as WaitForSeconds;
            routine.deadline = wait == null ? 0 : Time.realtimeSinceStartup + wait.seconds;
        }
    }

    public static class Time
    {
        public static float realtimeSinceStartup { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitUntil
    {
        internal Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }
}
