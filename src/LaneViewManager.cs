/*
 * Keeps every registered lane view in a dictionary keyed by lane ID, where each key holds a list
 * of views. Each state update for an ID is fanned out to all views in that list. Instance is set
 * in Awake and must exist before any view registers; LaneView registers through a deferred Invoke
 * after its Start. Lookups index the dictionary directly, so an ID that never registered throws
 * KeyNotFoundException.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaneViewManager : MonoBehaviour {

    public static LaneViewManager Instance;
    /// <summary>
    /// One ID can map to several views, and a reversible lane's view is listed under both of its
    /// IDs.
    /// </summary>
    public Dictionary<string, List<ILaneView>> LaneRefs;

    void Awake()
    {
        Instance = this;
        LaneRefs = new Dictionary<string, List<ILaneView>>();
    }

    public ILaneView GetLaneView(string laneID)
    {
        // Returns only the first view registered under laneID.
        return LaneRefs[laneID][0];
    }

    public void RegisterLaneRef(ILaneView objRef)
    {
        // A null view throws, while a view with an empty Id is skipped without error.
        if (objRef == null)
            throw new System.ArgumentNullException("objRef");
        if (string.IsNullOrEmpty(objRef.Id))
            return;
        // The first view for an ID creates its list; later ones are appended, including repeats of
        // the same view.
        if (!LaneRefs.ContainsKey(objRef.Id))
            LaneRefs.Add(objRef.Id, new List<ILaneView>() { objRef });
        else
            LaneRefs[objRef.Id].Add(objRef);
    }

    public void SetLaneSelected(string id, bool state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetLaneSelected(state);
    }

    public void SetPic(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetRequest(state);
    }

    public void SetAllLanesLocked()
    {
        // Locks every view under every ID. A view listed more than once gets the call once per
        // listing.
        foreach (var laneItem in LaneRefs)
        {
            foreach (var laneRef in LaneRefs[laneItem.Key])
            {
                laneRef.SetLockState("ON");
            }
        }
    }

    public void SetLockState(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetLockState(state);
    }

    /// <summary>
    /// Only stores the value on each view's QueueSize property.
    /// </summary>
    public void SetQueueSize(string id, string size)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.QueueSize = size;
    }

    public void SetLaneMode(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetLaneMode(state);
    }

    public void SetLaneState(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetLaneState(state);
    }

	public void SetLanePassThru(string id, string state)
	{
		foreach (var laneRef in LaneRefs[id])
			laneRef.SetLanePassThru(state);
	}

	public void SetLaneOverSized(string id, bool state)
	{
		foreach (var laneRef in LaneRefs[id])
			laneRef.SetLaneOverSized(state);
	}

    public void SetTrafficLightTop(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetTrafficLightTop(state);
    }

    public void SetTopLoop(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetTopLoop(state);
    }

    public void SetMidLoop(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetMidLoop(state);
    }

    public void SetBotLoop(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetBotLoop(state);
    }

    public void SetPostLoop(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetPostLoop(state);
    }

    public void SetTrafficLightBot(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetTrafficLightBot(state);
    }

    public void SetTopBr(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetTopBr(state);
    }

    public void SetBotBr(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetBotBr(state);
    }

    public void SetLaneActivity(string id, string state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetLaneActivity(state);
    }

    public void UpdateIncidentCounterOnLane(string id, int count)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.UpdateIncidentCounter(count);
    }

    /// <summary>
    /// Swaps the shown IDs on each view under id. The dictionary keys stay as they are, since each
    /// view is already registered under both of its IDs.
    /// </summary>
    public void SetLaneReverse(string id, bool state)
    {
        foreach (var laneRef in LaneRefs[id])
            laneRef.SetReverse(state);
    }
}
