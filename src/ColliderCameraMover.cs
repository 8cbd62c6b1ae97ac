/*
 * Sends clicks of the Button on this object to UIManager's navigation-panel handler, passing the
 * ID set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColliderCameraMover : MonoBehaviour
{


    Button Button;

    [SerializeField]
    public string ID;
    // Use this for initialization
    void Start()
    {
        // A Button must be on the same GameObject, or Start throws when adding the listener.
        Button = GetComponent<Button>();
        Button.onClick.AddListener(MouseDown);
    }

    void MouseDown()
    {
        UIManager.Instance.OnClickNavigationPanel(ID);
    }
}
