/*
 * Drives one request row: it stores the request's uuid and lane and shows its texts. Clicking the
 * row opens the lane passport. Accepting runs the collapse animation and asks RequestManager to
 * delete the request.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRequestElement : MonoBehaviour
{
    #region Variables
    JournalElement je;

    [SerializeField] Button AcceptRequestButton;
    Button RequestButton;

    [SerializeField] Text visibleID;
    [SerializeField] Text upperText;
    [SerializeField] Text lowerText;
    [SerializeField] Text dateTime;

    string uuid;
    string laneID;
    #endregion

    #region UnityMethods
    void Start()
    {
        je = GetComponent<JournalElement>();
        AcceptRequestButton.onClick.AddListener(OnClickAcceptRequestButton);
        RequestButton = GetComponent<Button>();
        RequestButton.onClick.AddListener(OnClickRequestButton);
    }
    #endregion

    #region Methods
    public void SetRequestData(string _uuid, string _visibleID, string _upperText, string _lowerText, string _dataTime, string _laneID)
    {
        uuid = _uuid;
        visibleID.text = _visibleID;
        upperText.text = _upperText;
        lowerText.text = _lowerText;
        dateTime.text = _dataTime;
        laneID = _laneID;
    }

    public void OnClickRequestButton()
    {
        // An empty lane skips the passport, but the lane card still switches to page 0.
        if (laneID != "")
            UIManager.Instance.ShowLanePassport(laneID);

        UIManager.Instance.LaneCardTabView.SetPage(0);
    }

    public void OnClickAcceptRequestButton()
    {
        // The animation starts before the delete, which destroys this object 0.5 s later and with
        // it the running coroutine.
        StartCoroutine(JournalCoroutines.Instance.DeleteJournalElement(je, je.begin));
        RequestManager.Instance.DeleteRequestElement(uuid);
    }
    #endregion
}
