/// <summary>
/// Plain data holder for a lane transaction: each text field is a public string that starts empty,
/// isEmpty starts true, and two separate fields carry error messages.
/// </summary>
public class Transaction
{
    public string vehicle_uuid = "";
    public string start_payment_dt = "";
    public string time_on_lane = "";
    public string pre_class = "";
    public string v_class = "";
    public string timestamp = "";
    public string fare = "";
    public string fare_name = "";
    public string device = "";
    public string mop_type= "";
    public string grnz = "";
    public string pan = "";
    public string receipt = "";
    public string bk = "";
    public string csc = "";
    public bool isEmpty = true;
    public string errorMsg = "";
    public string errorMsgScenario = "";
}
