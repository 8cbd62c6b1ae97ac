/*
 * Uses the Button assigned in the Inspector rather than one found on the object, and on click
 * passes the serialized position string to UIManager.Instance.SwitchVideo.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchVideoButton : MonoBehaviour {

    [SerializeField]
    private string position;

    [SerializeField]
    Button btn;
    // Use this for initialization
    void Start()
    {
        btn.onClick.AddListener(SwitchVideo);
    }
    
    
    void SwitchVideo()
    {
        UIManager.Instance.SwitchVideo(position);
    }
}
