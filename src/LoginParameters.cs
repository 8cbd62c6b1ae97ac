/*
 * Plain serializable data holders with public fields and no behavior, nesting a TransactionMessage
 * inside a PassMessage.
 */
using System;

[Serializable]
    public class DispatcherData
    {
        public string login;
        public string name;
        public string title;
        public string user_id;
        public bool active;
    };

[Serializable]
public class LoginParameters
{
    public string token;
    public string lane;
}

[Serializable]
public class PassMessage
{
    public string lane_id;
    public string uuid;
    public string time;
    public string timestamp;
    public string[] title;
    public string recognized_plate;
    public string claimed_class;
    public string class_string;
    public string acquirer;
    public string payment_mean;
    public int passage_observ_code;
    public bool anomaly;
    public string anomaly_reason;
    public string subtitle;
    /// <summary>
    /// Nothing here sets this reference, so it stays null unless filled in.
    /// </summary>
    public TransactionMessage transaction;
}

[Serializable]
public class TransactionMessage
{
    /// <summary>
    /// These fields repeat ones on PassMessage, and no code here keeps the two copies equal.
    /// </summary>
    public string recognized_plate;
    public int passage_observ_code;
    public string receipt_number;
    public string uuid;
}
