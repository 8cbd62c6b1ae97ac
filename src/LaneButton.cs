/*
 * Sends clicks of the Button on this GameObject to UIManager.Instance.OnClickLaneBtn, with the
 * listener attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LaneButton : MonoBehaviour {
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickLaneBtn);
    }

    //Mouse Down
    void OnClickLaneBtn()
    {
        UIManager.Instance.OnClickLaneBtn();
    }
}
