/*
 * Holds one request row's id, visible id, texts, time and lane, and forwards every update to the
 * row's UIRequestElement.
 */
using UnityEngine;
using UnityEngine.UI;

public class RequestElement
{
    public GameObject obj;
    public UIRequestElement UI;
    public string uuID;
    private string visibleID;
    private string upperText;
    private string lowerText;
    private string dateTime;
    public string laneID;

    /// <summary>
    /// The parameter is named laneID like the field, but it is passed on as an argument, so the
    /// field is set only inside SetRequestData.
    /// </summary>
    public RequestElement(GameObject _obj, string _uuID, string _visibleID, string _upperText, string _lowerText, string _dateTime, string laneID)
    {
        this.obj = _obj;
        this.UI = obj.GetComponent<UIRequestElement>();
        this.SetRequestData(_uuID, _visibleID, _upperText, _lowerText, _dateTime,  laneID);
    }

    public void SetRequestData(string _uuID, string _visibleID, string _upperText, string _lowerText, string _dateTime, string _laneID)
    {
        uuID = _uuID;
        visibleID = _visibleID;
        upperText = _upperText;
        lowerText = _lowerText;
        dateTime = _dateTime;
        laneID = _laneID;
        // Passes the freshly stored values, so the row shows exactly what this object holds.
        UI.SetRequestData(uuID, visibleID, upperText, lowerText, dateTime,  laneID);
    }
}
