/// <summary>
/// Serializable data holder pairing an incident's uuid and lane_id with an operationId.
/// </summary>
[System.Serializable]
public class IncidentInfo
{
	public string lane_id;
	public string operationId;
	public string uuid;
}
