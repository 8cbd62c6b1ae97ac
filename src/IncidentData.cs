/// <summary>
/// Serializable data holder for one incident: lane_id, dt, uuid, badge, icon, title, source,
/// message strings and an integer array.
/// </summary>
[System.Serializable]
public class IncidentData
{
    public string lane_id;
    public string dt;
    public string uuid;
    public string badge;
    public string icon;
    public string title;
    public string source;
    public string message;
    public int[] controls;
}
