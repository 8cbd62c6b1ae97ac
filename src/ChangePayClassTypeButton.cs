/*
 * Gets its own Button in Start, and on each click passes the string held in number to
 * TransactionManager.Instance.SetClass.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangePayClassTypeButton : MonoBehaviour {

    public Button btn;
    public string number;
    // Use this for initialization
    void Start()
    {
        btn = GetComponent<Button>();

        btn.onClick.AddListener(OnClickBtn);
    }

    private void OnClickBtn()
    {
        TransactionManager.Instance.SetClass(number);
    }
}
