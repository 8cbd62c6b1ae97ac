/// <summary>
/// lane 更新interface
/// </summary>
public interface ILaneView
{
    /// <summary>
    /// Id and ReverseId are separate strings, and the interface leaves any link between them,
    /// isReversible and SetReverse to the implementing class.
    /// </summary>
    string Id { get; set; }
    string ReverseId { get; set; }
    bool isReversible { get; set; } // Laneが反転しているかどうか
    /// <summary>
    /// QueueSize is held as a string, not a number, so any counting on it needs parsing first.
    /// </summary>
    string QueueSize { get; set; }
    string PvpName { get; set; }
    bool IsLineSelected { get; set; }
    string LaneMode { get; set; }
    string LaneState { get; set; }
    void RegisterLane();
    void SetLaneSelected(bool state);
    void SetRequest(string state);
    void SetLockState(string state);
    void SetLaneMode(string state);
    void SetLaneState(string state);
    void SetLanePassThru(string state);
    /// <summary>
    /// Unlike the neighbouring setters, which take state strings, this one takes a bool.
    /// </summary>
    void SetLaneOverSized(bool state);
    void SetTrafficLightTop(string state);
    void SetTopLoop(string state);
    void SetMidLoop(string state);
    void SetBotLoop(string state);
    void SetPostLoop(string state);
    void SetTrafficLightBot(string state);
    void SetTopBr(string state);
    void SetBotBr(string state);
    void SetLaneActivity(string state);
    /// <summary>
    /// Takes the incident count as an int rather than as a state string.
    /// </summary>
    void UpdateIncidentCounter(int count);
    /// <summary>
    /// 編成の数に応じたレーンをUIに表示
    /// </summary>
    void SetNumberOfLane();

    /// <summary>
    /// 反転または反転しないの適用
    /// 
    /// </summary>
    /// <param name="isReverce">反転しているならtrue</param>
    void SetReverse(bool isReverce);
}
