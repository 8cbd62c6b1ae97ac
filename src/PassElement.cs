/*
 * Wraps one pass row: it keeps the PassMessage and fills the row's UIPassElement in a two-line
 * layout for normal passes or a three-line one for anomalies.
 */
using UnityEngine;

public class PassElement
{
    public GameObject obj;
    public UIPassElement UI;
    public PassMessage passData;

    public PassElement(GameObject _obj, PassMessage pass)
    {
        obj = _obj;
        UI = obj.GetComponent<UIPassElement>();

        SetDriveData(pass);
    }

    public void SetDriveData(PassMessage pass)
    {

        passData = pass;
        string payment_mean;
        
        // Acquirer "A" and payment mean "B" give "A • B"; an empty acquirer gives "B" alone, and
        // an empty payment mean gives "A" alone.
        if (pass.acquirer == "")
            payment_mean = pass.payment_mean;
        else if (pass.payment_mean == "")
            payment_mean = pass.acquirer;
        else
            payment_mean = pass.acquirer + " • " + pass.payment_mean;

        if (pass.anomaly == false)
            UI.SetTwoStringView(pass.claimed_class, pass.title, payment_mean, pass.time, pass.recognized_plate, false, pass);
        else
            UI.SetThreeStringView(pass.claimed_class, pass.title, payment_mean, pass.time, pass.recognized_plate,
                pass.class_string, pass.anomaly_reason, pass);
    }
    

    /// <summary>
    /// Moves the row within its parent's child order.
    /// </summary>
    public void SetOrder(int _order)
    {
        UI.transform.SetSiblingIndex(_order);
    }
}
