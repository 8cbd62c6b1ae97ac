/*
 * Roster row view: it shows the initials, name, role and duty mark, and sends its user id to
 * DispatcherListManager.Instance when the row's button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIJobListElement : MonoBehaviour
{
    private Button JobElementButton;
    private JournalElement je;
    [SerializeField] private Text imageText;
    [SerializeField] private Text upperText;
    [SerializeField] private Text lowerText;
    
    [SerializeField] private GameObject onDutyStatus;
    private string uuID;

    /// <summary>
    /// The listener is added in Start, so the row must carry a Button component, and a click uses
    /// whatever uuID the last SetData stored.
    /// </summary>
    void Start()
    {
        je = GetComponent<JournalElement>();
        JobElementButton = GetComponent<Button>();
        JobElementButton.onClick.AddListener(OnClickJobElementButton);
    }

    /// <summary>
    /// Often called before Start; it uses only serialized fields, so it works on a row that was
    /// just instantiated.
    /// </summary>
    public void SetData(string _uuID, string _imageText, string _upperText, string _lowerText, bool _onDutyStatus = false)
    {
        uuID = _uuID;
        imageText.text = _imageText;
        upperText.text = _upperText;
        lowerText.text = _lowerText;
        onDutyStatus.SetActive(_onDutyStatus);
    }
    
    private void OnClickJobElementButton()
    {
        DispatcherListManager.Instance.OnClickJobListJournalBtn(uuID);
    }
    
    public void SetOnDuty(bool isOnDuty)
    {
        onDutyStatus.SetActive(isOnDuty);
    }
}
