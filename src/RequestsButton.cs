/*
 * When the Button on this object is clicked, calls UIManager.Instance.OnClickRequestsBtn; the
 * listener is attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RequestsButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickMenuBtn);
    }

    //Mouse Down
    void OnClickMenuBtn()
    {
        UIManager.Instance.OnClickRequestsBtn();
    }
}
