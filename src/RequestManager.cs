/*
 * Holds the list of request rows, creating one prefab instance per new uuid and destroying it on
 * delete. Adding makes the request panel visible, and deleting the last request hides it again.
 * Each change refreshes the placeholder text and the count badge.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class RequestManager : MonoBehaviour
{
    #region UIVAR
    [SerializeField]
    GameObject NoRequestsText;
    [SerializeField]
    GameObject BacisRequestPrefab;
    [SerializeField]
    GameObject PageRequest;
    #endregion

    public static RequestManager Instance { get; private set; }

    public List<RequestElement> RequestJournal;

    [SerializeField]
    GameObject Counter;
    [SerializeField]
    Text CounterText;

    void Awake()
    {
        Instance = this;
        RequestJournal = new List<RequestElement>();
    }

    public void AddRequestElement(string uuID, string visibleIDText, string upperText, string lowerText, string dateTime, string laneID = "")
    {
        // The panel is shown before the duplicate check, so even a rejected duplicate makes it
        // visible.
        UIManager.Instance.SetRequestPanelVisibility(true);
        if (RequestJournal.Find(x => x.uuID == uuID) != null)
        {
            Logger.LogError("Request with ID " + uuID + " allready exists. Failed to Add Request.");
            return;
        }

        GameObject new_obj = Instantiate(BacisRequestPrefab, PageRequest.transform);
        RequestJournal.Add(new RequestElement(new_obj, uuID, visibleIDText, upperText, lowerText, dateTime, laneID));
        UpdateNoRequestsText();
        UpdateCounterOfRequests();
    }

    public void UpdateRequestElement(string uuID, string newVisibleIDText, string newUpperText, string newLowerText, string newDateTime)
    {
        RequestElement req = RequestJournal.Find(x => x.uuID == uuID);
        if (req == null)
        {
            Logger.LogError("Request with ID " + uuID + " doesn't exist. Failed to Update Request.");
            return;
        }
        // laneID stays as stored; only the texts and date change.
        req.SetRequestData(uuID, newVisibleIDText, newUpperText, newLowerText, newDateTime, req.laneID);
    }

    public void DeleteRequestElement(string uuID)
    {
        RequestElement item = RequestJournal.Find(x => x.uuID == uuID);
        if (item == null)
        {
            Logger.LogError("Request with ID " + uuID + " doesn't exist. Failed to Delete Request.");
            return;
        }

        // The acceptance is sent to MessageController before the row is removed locally.
        MessageController.Instance.AcceptRequest(item.uuID);
        // The object lives 0.5 s longer, time for the collapse coroutine that UIRequestElement
        // starts on it to run.
        Destroy(item.obj, 0.5f);
        RequestJournal.Remove(item);

        UpdateCounterOfRequests();

        UpdateNoRequestsText();
        
        if (RequestJournal.Count == 0) {
            UIManager.Instance.SetRequestPanelVisibility(false);
        }
    }

    void UpdateNoRequestsText()
    {
        NoRequestsText.SetActive(RequestJournal.Count > 0 ? false : true);
    }

    /// <summary>
    /// The badge shows the count, e.g. "2", and is hidden at zero.
    /// </summary>
    void UpdateCounterOfRequests()
    {
        if (RequestJournal.Count > 0)
        {
            Counter.SetActive(true);
            CounterText.text = RequestJournal.Count.ToString();
        }
        else
            Counter.SetActive(false);
    }
}
