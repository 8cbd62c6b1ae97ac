/*
 * Adds a listener in Start that sends clicks of this object's Button to
 * UIManager.Instance.OnClickVideoPanelBtn.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VideoPanelButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickVideoPanelBtn);

    }

    //Mouse Down
    void OnClickVideoPanelBtn()
    {
        UIManager.Instance.OnClickVideoPanelBtn();
    }
}
