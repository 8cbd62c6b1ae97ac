/*
 * Sends clicks of the Button on this object to DispatcherListManager.Instance.SwitchDispatcher,
 * with the listener attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SwitchDispatcherButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickSwitchDispatcherButton);
    }

    //Mouse Down
    void OnClickSwitchDispatcherButton()
    {
        DispatcherListManager.Instance.SwitchDispatcher();
    }
}
