/*
 * Holds serialized label references for a dispatcher's login and position, and registers a click
 * handler on this object's Button in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectDispatcherButton : MonoBehaviour
{
    [SerializeField]
    private Text LoginName;
    [SerializeField]
    private Text LoginDispatcherPosition;

    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(SelectDispatcherBtn);
    }

    void SelectDispatcherBtn()
    {
    }
}
