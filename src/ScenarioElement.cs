/*
 * Wraps one scenario row: it stores the id, lane, name and order, and passes data updates, sibling
 * position and animation state to the row's UIScenarioElement.
 */
using UnityEngine;

public class ScenarioElement
{
    public GameObject obj;
    public UIScenarioElement UI;
    public string uuID;
    public string laneID;
    public string scenarioName;
    public int order;
    public bool isOpen;

    public ScenarioElement(GameObject _obj, string _uuID,
        string _laneID, string _scenarioName, string _imageColor,
        string _upperText, string _lowerText, int _order)
    {
        this.obj = _obj;
        // Starts closed; nothing in this class changes isOpen afterwards.
        this.isOpen = false;
        this.UI = obj.GetComponent<UIScenarioElement>();
        this.SetScenarioData(_uuID, _laneID, _scenarioName, _imageColor, _upperText, _lowerText, _order);
    }

    public void SetScenarioData(string _uuID, string _laneID, string _scenarioName, string _imageColor,
        string _upperText, string _lowerText, int _order)
    {
        uuID = _uuID;
        laneID = _laneID;
        scenarioName = _scenarioName;
        order = _order;
        // Image colour and both texts go only to the UI component and are not kept on this object.
        UI.SetScenarioData(_uuID, _laneID, _scenarioName, _imageColor, _upperText, _lowerText, _order);
    }

    /// <summary>
    /// Changes only the row's sibling position; the stored order field keeps its earlier value.
    /// </summary>
    public void SetOrder(int _order)
    {
        UI.transform.SetSiblingIndex(_order);
    }

    /// <summary>
    /// errMessage defaults to empty when the state carries no error.
    /// </summary>
    public void SetScenarioAnim(string state, string errMessage="")
    {
        UI.SetScenarioAnim(state, errMessage);
    }
}
