using UnityEngine;
using UnityEngine.UI;
public class CreateIncidentScenarioButton : MonoBehaviour {

    public Button btn;
    [SerializeField]
    private InputField innerText;
	// Use this for initialization
	void Start () {
        btn.onClick.AddListener(OnClickBtn);
	}
    private void OnClickBtn()
    {
        if (string.IsNullOrEmpty(innerText.text))
            return;
    }
    public void OnScenarioTextChanged()
    {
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
