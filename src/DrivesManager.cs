/*
 * Keeps a per-lane journal of pass rows, stored in DrivesJournal under lane id, and shows only the
 * rows of CurrentLane. Setting CurrentLane requests that lane's passages through MessageController
 * and toggles the visibility of every row. AddDrivesElement accepts passes only for lanes that are
 * already keys; no code here adds a key. Each lane keeps at most fifty rows, and the oldest row
 * goes first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DrivesManager : MonoBehaviour
{
    private string _CurrentLane;
    
    public Dictionary<string, List<PassElement>> DrivesJournal;

    [SerializeField] private GameObject BacisDrivesPrefab;
    [SerializeField] private GameObject PageDrives;
    [SerializeField] private GameObject AddDrivesButton;
    public static DrivesManager Instance { get; private set; }
    private bool isDrivesDownloaded = false;
    /// <summary>
    /// Every assignment sends a passages request, even if the value is unchanged, and then shows
    /// only the rows stored under the new key.
    /// </summary>
    public string CurrentLane {
        get { return _CurrentLane; }
        set
        {
            _CurrentLane = value;
            MessageController.Instance.RequestPassagesList(_CurrentLane);
            foreach (var j in DrivesJournal)
            {
                foreach (var d in j.Value)
                {
                    d.obj.SetActive((j.Key == value));    
                }
            }
        }
    }

    void Awake()
    {
        Instance = this;
        DrivesJournal = new Dictionary<string, List<PassElement>>();
    }

    public void AddDrivesElement(PassMessage pass)
    {
        if (!DrivesJournal.ContainsKey(pass.lane_id))
        {
            Logger.LogError("There is no lane with ID " + pass.lane_id + " in Model. Failed to Add Drive.");
            return;
        }

        // A pass whose uuid is already in the lane is ignored.
        if (DrivesJournal[pass.lane_id].Find(x => x.passData.uuid == pass.uuid) != null)
            return;
        
        // At fifty rows the oldest (index 0) is destroyed before the new one is added, so each
        // lane holds at most fifty.
        if (DrivesJournal[pass.lane_id].Count >= 50)
        {
            Destroy(DrivesJournal[pass.lane_id][0].obj);
            DrivesJournal[pass.lane_id].RemoveAt(0);
        }

        // An empty title array is replaced by one empty string, so row code always sees at least
        // one title element.
        if (pass.title.Length == 0)
            pass.title = new string[] { "" };

        GameObject PassJournalItem = Instantiate(BacisDrivesPrefab, PageDrives.transform);
        // New rows go in at sibling index 2, right after the first two children of PageDrives, so
        // the newest row shows above the older ones.
        PassJournalItem.transform.SetSiblingIndex(2);
        DrivesJournal[pass.lane_id].Add(new PassElement(PassJournalItem, pass));

        if (pass.lane_id != CurrentLane)
        {
            PassJournalItem.SetActive(false);
        }
    }

    public void SortList()
    {
        
    }
    
    private void DriveDelete(PassElement drive, string laneID)
    {
        Destroy(drive.obj);
        DrivesJournal[laneID].Remove(drive);
    }
    
    private void UpdateAddDrivesButton()
    {
        AddDrivesButton.SetActive(false);
    }

    public void ClearDrives()
    {
        foreach (var j in DrivesJournal)
        {
            // Walking backwards keeps indices valid while removing. Only the lists are emptied, so
            // lane keys remain for later adds.
            for (int i = j.Value.Count -1  ; i >= 0; i--)
            {
                Destroy(j.Value[i].obj);
                DrivesJournal[j.Value[i].passData.lane_id].Remove(j.Value[i]);
            }
        }
    }

}
