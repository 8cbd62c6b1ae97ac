/*
 * Finds the Button on this object in Start and routes every click to
 * TransactionManager.Instance.OnClickChangeGRNZButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeGRNZButton : MonoBehaviour {

    public Button btn;
    // Use this for initialization
    void Start()
    {
        btn = GetComponent<Button>();

        btn.onClick.AddListener(OnClickBtn);
    }

    private void OnClickBtn()
    {
        TransactionManager.Instance.OnClickChangeGRNZButton();
    }
}
