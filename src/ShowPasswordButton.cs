/*
 * Sends clicks of the Button on this object to
 * DispatcherListManager.Instance.OnClickShowPasswordBtn, with the listener attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowPasswordButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickShowPasswordButton);
    }

    //Mouse Down
    void OnClickShowPasswordButton()
    {
        DispatcherListManager.Instance.OnClickShowPasswordBtn();
    }
}
