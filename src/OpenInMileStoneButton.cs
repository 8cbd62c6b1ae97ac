/*
 * Adds a listener in Start so clicks of this object's Button call
 * VideoManager.Instance.OpenInMileStone.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenInMileStoneButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickMileStroneBtn);
    }

    //Mouse Down
    void OnClickMileStroneBtn()
    {
        VideoManager.Instance.OpenInMileStone();
    }
}
