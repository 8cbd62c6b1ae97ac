/*
 * Sends the text typed into an InputField as a CREATE_INCIDENT scenario for the lane UIManager
 * currently shows. The text is sent either from the button or as soon as it ends with a line
 * break. Sending passes the lane, the authorized dispatcher and the journal entry's uuID, then
 * clears the field.
 */
using UnityEngine;
using UnityEngine.UI;
public class CreateIncidentScenarioButton : MonoBehaviour {

    public Button btn;
    [SerializeField]
    private InputField innerText;
	// Use this for initialization
	void Start () {
        // btn is not fetched with GetComponent here, so it must already be assigned on the object.
        btn.onClick.AddListener(OnClickBtn);
	}
    private void OnClickBtn()
    {
        if (string.IsNullOrEmpty(innerText.text))
            return;
        string laneID = UIManager.Instance.CurrentLane;
        MessageController.Instance.RunScenario("NULL", laneID, "CREATE_INCIDENT", DispatcherListManager.Instance.authorizedDispatcherID,
            ScenarioManager.Instance.ScenarioJournal[laneID].Find(x => x.scenarioName == "CREATE_INCIDENT").uuID, innerText.text.TrimEnd('\r', '\n'));
        innerText.text = "";
    }
    public void OnScenarioTextChanged()
    {
        // A text that is only a line break is cleared and not sent. A longer text that ends in a
        // line break is sent, with trailing breaks trimmed.
        if(innerText.text.Length == 1)
        {
            if(innerText.text[innerText.text.Length - 1] == '\r' || innerText.text[innerText.text.Length - 1] == '\n')
            {
                innerText.text = "";
            }
        }
        else if(innerText.text.Length > 1)
        {
            if (innerText.text[innerText.text.Length - 1] == '\r' || innerText.text[innerText.text.Length - 1] == '\n')
            {
                OnClickBtn();
            }
        }
    }
}
