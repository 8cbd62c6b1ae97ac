/// <summary>
/// Serializable plain record of five string fields, each starting null.
/// </summary>
[System.Serializable]
public class CamData {
    public string url = default;
    public string name = default;
    public string location = default;
    public string description = default;
    public string topic = default;
}
