/*
 * Pairs an incident's row object with its data and keeps the row's UIIncidentElement in sync
 * whenever the data is set.
 */
using UnityEngine;

public class IncidentElement
{
    public GameObject obj;
    public IncidentData incidentData;
    public UIIncidentElement UI;

    public IncidentElement(GameObject _obj, IncidentData incident)
    {
        obj = _obj;
        // The row object must carry a UIIncidentElement, because SetIncidentData calls it at once.
        UI = obj.GetComponent<UIIncidentElement>();

        SetIncidentData(incident);
    }

    public void SetIncidentData(IncidentData incident)
    {
        incidentData = incident;

        UI.SetIncidentData(incident);
    }
}
