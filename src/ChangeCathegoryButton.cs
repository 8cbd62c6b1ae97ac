/*
 * Forwards each click of the Button on this object to
 * TransactionManager.Instance.OnClickChangeCathegoryButton, passing the value of its public number
 * field.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeCathegoryButton : MonoBehaviour {

    public Button btn;
    public int number;
	// Use this for initialization
	void Start () {
        btn = GetComponent<Button>();

        btn.onClick.AddListener(OnClickBtn);
	}
	
	private void OnClickBtn()
    {
        TransactionManager.Instance.OnClickChangeCathegoryButton(number);
    }
}
