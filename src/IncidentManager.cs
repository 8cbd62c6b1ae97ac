/*
 * Keeps a per-lane journal of incident UI elements and shows only the selected lane's. Incoming
 * IncidentData is added, or handed to the existing element when its uuid is already in that lane's
 * list. Deleting destroys the object and refreshes LaneViewManager's counter for the lane. Setting
 * CurrentLane switches element visibility and the empty-list placeholder, and a coroutine started
 * in Start rewrites the current lane's elapsed-time labels every second. Adding and updating log
 * an error and stop for a lane that is not a journal key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// JsonUtility writes these public fields, so the JSON for a control click carries lane_id,
/// operationId, uuid and control.
/// </summary>
[Serializable]
public class ControlIncidentInfo
{
    public string lane_id = "";
    public string operationId = "";
    public string uuid = "";
    public int control = 0;

    public ControlIncidentInfo(int _control, string _uuid, string _lane_id, string _operationId)
    {
        this.control = _control;
        this.uuid = _uuid;
        this.lane_id = _lane_id;
        this.operationId = _operationId;
    }
}

public class IncidentManager : MonoBehaviour
{
    #region Active
    string _CurrentLane = "";
    public string CurrentLane
    {
        get => _CurrentLane;
        // Every element of every lane is switched, so only those filed under the new lane stay
        // active. UpdateNoIncidentsText runs first and indexes the journal with the new value, so
        // a non-empty lane must already be a key.
        set
        {
            _CurrentLane = value;
            UpdateNoIncidentsText();
            foreach (var pair in IncidentJournal)
            {
                foreach (var incident in pair.Value)
                {
                    incident.obj.SetActive(pair.Key == value);
                }
            }
        }
    }
    #endregion

    #region UIVAR
    [SerializeField]
    GameObject NoIncidentsText = null;
    [SerializeField]
    GameObject BacisIncidentPrefab = null;
    [SerializeField]
    GameObject IncidentsField = null;
    [SerializeField]
    RectTransform PageIncidentRect = null;
    #endregion

    public static IncidentManager Instance { get; private set; }

    /// <summary>
    /// Maps a lane id to that lane's elements. Awake creates it empty, and the shown code only
    /// appends to lists under keys that already exist.
    /// </summary>
    public Dictionary<string, List<IncidentElement>> IncidentJournal;

    void Awake()
    {
        Instance = this;
        IncidentJournal = new Dictionary<string, List<IncidentElement>>();
    }

    /// <summary>
    /// Reads the whole file from a Config folder next to the parent of Application.dataPath and
    /// passes the text unchanged to MessageController.SendIncident. A missing file sends nothing
    /// and logs nothing.
    /// </summary>
    private void SendIncidentsMsg(string filename, string opcode)
    {
        var dataPath = Directory.GetParent(Application.dataPath).ToString();
        var path = Path.Combine(dataPath, "Config");
        path = Path.Combine(path, filename);
        if (File.Exists(path))
        {
            var IncidentsFileText = File.ReadAllText(path);
            MessageController.Instance.SendIncident(IncidentsFileText, opcode);
        }
    }

    void Start()
    {
        StartCoroutine(TimeOnLaneUpdater());
    }

    IEnumerator SengMsg(string path, float time, string opcode)
    {
        yield return new WaitForSeconds(time);
        SendIncidentsMsg(path, opcode);
        yield return null;
    }

    /// <summary>
    /// An incident whose lane and uuid already exist is updated. Every other one goes to
    /// AddIncident, which logs and skips an unknown lane.
    /// </summary>
    public void AddListofIncidents(IncidentData[] incidents)
    {
        foreach (var incident in incidents)
        {
            var inc = IncidentJournal.ContainsKey(incident.lane_id)
                ? IncidentJournal[incident.lane_id].Find(x => x.incidentData.uuid == incident.uuid)
                : null;
            if (inc != null)
            {
                UpdateIncident(incident);
                continue;
            }
            AddIncident(incident);
        }
    }

    public void AddIncident(IncidentData incident)
    {
        if (!IncidentJournal.ContainsKey(incident.lane_id))
        {
            NLog.Logger.Error($"There is no lane with ID {incident.lane_id} in Model. Failed to Add Incident.");
            return;
        }

        if (IncidentJournal[incident.lane_id].Find(x => x.incidentData.uuid == incident.uuid) != null)
        {
            UpdateIncident(incident);
            return;
        }

        // The new element goes under IncidentsField and into the lane's list, and stays visible
        // only when its lane is the current one.
        GameObject new_incident = Instantiate(BacisIncidentPrefab, IncidentsField.transform);
        IncidentJournal[incident.lane_id].Add(new IncidentElement(new_incident, incident));

        if (incident.lane_id != CurrentLane)
            new_incident.SetActive(false);
        
        LaneViewManager.Instance.UpdateIncidentCounterOnLane(incident.lane_id, IncidentJournal[incident.lane_id].Count);
        UpdateNoIncidentsText();
    }

    /// <summary>
    /// The element is looked up by uuid only within incident.lane_id, so an incident filed under
    /// another lane is not found and an error is logged.
    /// </summary>
    public void UpdateIncident(IncidentData incident)
    {
        if (!IncidentJournal.ContainsKey(incident.lane_id))
        {
            NLog.Logger.Error($"There is no lane with ID {incident.lane_id} in Model. Failed to update incident.");
            return;
        }
        if (IncidentJournal[incident.lane_id].Find(x => x.incidentData.uuid == incident.uuid) == null)
        {
            NLog.Logger.Error($"There is no incident with ID {incident.uuid}. Failed to update incident.");
            return;
        }

        IncidentJournal[incident.lane_id].Find(x => x.incidentData.uuid == incident.uuid).SetIncidentData(incident);
    }

    /// <summary>
    /// The list entry is removed at once, but the GameObject is destroyed 0.5 s later. Any
    /// exception, such as a missing lane key, is logged instead of thrown.
    /// </summary>
    void IncidentDelete(IncidentElement incident, string laneID)
    {
        try
        {
            Destroy(incident.obj, 0.5f);
            IncidentJournal[laneID].Remove(incident);
            LaneViewManager.Instance.UpdateIncidentCounterOnLane(laneID, IncidentJournal[laneID].Count);
            UpdateNoIncidentsText();
        }
        catch (Exception e)
        {
            NLog.Logger.Error("Unable to delete incident", e);
        }
    }

    public void DeleteIncidentElement(string uuID)
    {
        foreach (var pair in IncidentJournal)
        {
            foreach (var incident in pair.Value)
            {
                if (incident.incidentData.uuid == uuID)
                {
                    IncidentDelete(IncidentJournal[pair.Key].Find(x => x.incidentData.uuid == uuID), pair.Key);
                    // Returning right away matters: the element was just removed from the list
                    // being enumerated, and continuing the foreach would throw.
                    return;
                }
            }
        }
    }

    public void OnClickControlIncidentBtn(int controlNumber, string uuID, string laneID)
    {
        string jsonMessage = JsonUtility.ToJson(new ControlIncidentInfo(controlNumber, uuID, laneID, "MSG_INCIDENT_CONTROL"));
        MessageController.Instance.ControlIncident(jsonMessage);
    }

    /// <summary>
    /// With a lane selected, a non-empty list hides the placeholder. Otherwise PageIncidentRect is
    /// resized to a height of 476 before the placeholder is shown. Nothing happens while no lane is
    /// selected.
    /// </summary>
    void UpdateNoIncidentsText()
    {
        if (_CurrentLane != "")
        {
            if (IncidentJournal[_CurrentLane].Count > 0)
                NoIncidentsText.SetActive(false);
            else
            {
                PageIncidentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 476);
                NoIncidentsText.SetActive(true);
            }
        }        
    }

    IEnumerator TimeOnLaneUpdater()
    {
        while (true)
        {
            if (_CurrentLane != "")
            {
                foreach (IncidentElement element in IncidentJournal[CurrentLane])
                {
                    // dt must be a string that DateTime.Parse accepts.
                    TimeSpan temp = DateTime.Now.Subtract(DateTime.Parse(element.incidentData.dt));

                    // Non-zero days, hours and minutes are appended with their unit, and seconds
                    // only when days are zero. For example, 1 day 2 h 0 min 5 s gives "1 д 2 ч ",
                    // while 0 days 0 h 3 min 7 s gives "3 мин 7 сек".
                    string time = "";
                    if (temp.Days != 0)
                        time = temp.Days.ToString() + " д ";
                    if (temp.Hours != 0)
                        time += temp.Hours.ToString() + " ч ";
                    if (temp.Minutes != 0)
                        time += temp.Minutes.ToString() + " мин ";
                    if (temp.Days == 0)
                        time += temp.Seconds.ToString() + " сек";

                    element.UI.UpdateTimeOnLane(time);
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
