/*
 * SetData stores a control number, an incident uuid and a lane, and picks the matching icon. A
 * click then hands those three values back to IncidentManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class IncidentControlBtn : MonoBehaviour {

    public Button Btn;
    public Image img;
    public Sprite[] Images = new Sprite[4];
    private int controlNumber;
    private string uuid;
    private string laneId;
	// Use this for initialization
	void Start () {
        Btn.onClick.AddListener(OnClickControlBtn);
	}
    public void SetData(int control, string uuID, string laneID)
    {
        controlNumber = control;
        uuid = uuID;
        laneId = laneID;
        // control counts from 1: a control of 1 shows Images[0], and a value outside 1 to
        // Images.Length throws.
        img.sprite = Images[controlNumber - 1];

    }
    public void OnClickControlBtn()
    {
        IncidentManager.Instance.OnClickControlIncidentBtn(controlNumber, uuid, laneId);
    }
}
