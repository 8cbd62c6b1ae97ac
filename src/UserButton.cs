/*
 * Sends Button clicks to UIManager.Instance.OnClickUserBtn; the handler is public and can also be
 * called directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UserButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickUserBtn);
    }

    public void OnClickUserBtn()
    {
        UIManager.Instance.OnClickUserBtn();
    }
}
