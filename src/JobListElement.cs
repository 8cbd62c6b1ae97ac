/*
 * Model for one roster row: it keeps the dispatcher's id, initials, name, role and duty flag, and
 * pushes every change to the row's UIJobListElement. DispatcherListManager finds rows by uuID,
 * which SetData can overwrite.
 */
using UnityEngine;
using UnityEngine.UI;

public class JobListElement
{
    private UIJobListElement UI;
    public GameObject obj;
    private Button btn;
    public string imageText;
    public string upperText;
    public string lowerText;
    private bool onDutyStatus;
    public string uuID;
    
    public JobListElement(GameObject _obj, string _uuID, string _imageText, 
        string _upperText, string _lowerText, bool _onDutyStatus = false)
    {
        this.obj = _obj;
        this.UI = obj.GetComponent<UIJobListElement>();
        // Runs right after the prefab is instantiated, before the UI component's Start, so SetData
        // only touches serialized Text fields.
        this.SetData( _uuID,  _imageText,  _upperText, _lowerText, _onDutyStatus);
    }

    public void SetData(string _uuID, string _imageText, string _upperText, string _lowerText, bool isActive = false)
    {
        uuID =_uuID;
        imageText = _imageText;
        upperText = _upperText;
        lowerText = _lowerText;
        onDutyStatus = isActive; 
        UI.SetData(_uuID, _imageText, _upperText, _lowerText, onDutyStatus);
    }
    
    /// <summary>
    /// Changes only the duty mark, leaving the texts as they are.
    /// </summary>
    public void SetOnDuty(bool isOnDuty)
    {
        onDutyStatus = isOnDuty;
        UI.SetOnDuty(isOnDuty);
    }
}
