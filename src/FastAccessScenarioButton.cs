/*
 * In Start, registers itself with ScenarioManager and hooks its own Button. Each click then asks
 * ScenarioManager to run the scenario named in scenarioName.
 */
using UnityEngine;
using UnityEngine.UI;

public class FastAccessScenarioButton : MonoBehaviour {
    private Button btn;
    public string scenarioName;
	// Use this for initialization
	void Start () {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(OnClickBtn);
        ScenarioManager.Instance.RegisterFastAccessButton(this);
	}
	private void OnClickBtn()
    {
        ScenarioManager.Instance.RunScenario(scenarioName);
    }
}
