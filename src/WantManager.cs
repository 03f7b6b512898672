/*
 * Handles wants fired by a trigger id. It looks up the wants registered for that id and runs each
 * want's check, which uses up one of its amount on success. The wants that pass are then granted
 * through Gain.Parse, lowest progress first. A want that reports CanRemove has its triggers
 * unregistered, either during a trigger or in a bulk cleanup.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WantManager : MonoBehaviour
{
    public static WantManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        
    }

    /// <summary>
    /// Unregisters triggers for every want in the cookbook that reports CanRemove.
    /// </summary>
    public static void CleanUpWants()
    {
        foreach(var kv in Collection.CookBook.Wants)
        {
            if(kv.Value.CanRemove())
            {
                Collection.RemoveTriggers(kv.Key);
            }
        }
    }
    
    public void TriggerWants(string id, Base origin = null)
    {
        var wants = Collection.GetWantsFromTrigger(id);
        var triggeredWants = new List<TriggeredWant>();

        if(wants != null)
        {
            for (int i = 0; i < wants.Count; i++)
            {
                var checkInfo = TriggerWant(wants[i], origin);
                if(checkInfo.canTrigger)
                {
                    triggeredWants.Add(
                    new TriggeredWant()
                    {
                        want = wants[i],
                        checkInfo = checkInfo,
                        origin = origin
                    });
                }
            }
        }
        
        // Sorted ascending by progress, so lower-progress wants are granted first; OrderBy is
        // stable, so ties keep their lookup order.
        triggeredWants = triggeredWants.OrderBy(x => x.checkInfo.progress).ToList();

        foreach (var want in triggeredWants)
        {
            Gain.Parse(want);
        }
    }

    public CheckInfo TriggerWant(Want want, Base origin = null)
    {
        // A finished want reports progress 1 and does not trigger.
        if (want.CanRemove())
        {
            return new CheckInfo()
            {
                canTrigger = false,
                progress = 1f,
            };
        }

        var checkInfo = Check.Parse(want.Content, origin);
        
        if(checkInfo.canTrigger)
        {
            // Each passing check uses up one unit of the amount through a change of -1.
            var change = new Change() { current = -1 };
            want.Amount.Change(change);
        }

        // Trigger
        if (want.CanRemove())
        {
            var wantId = Collection.GetWantId(want);
            Collection.RemoveTriggers(wantId);
        }

        return checkInfo;
    }
    
    public void TriggerWants(Base obj, Base origin = null)
    {
        // Shortcut that triggers by the object's Id.
        TriggerWants(obj.Id, origin);
    }
}
