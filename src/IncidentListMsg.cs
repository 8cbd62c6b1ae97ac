/// <summary>
/// Serializable message holding one operationId and an array of IncidentData records.
/// </summary>
[System.Serializable]
public class IncidentListMsg
{
	public string operationId;
	public IncidentData[] incidents;
}
