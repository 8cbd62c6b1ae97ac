/*
 * A button handler that logs the authorized dispatcher out through DispatcherListManager, or quits
 * the application when no dispatcher is authorized.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LogoutButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickLogoutButton);
    }

    //Mouse Down
    void OnClickLogoutButton()
    {
        if (DispatcherListManager.Instance.isAuthorized)
        {
            DispatcherListManager.Instance.LogoutDispatcher();
        }
        else
        {
            // Application.Quit has no effect when running in the Editor.
            Application.Quit();
        }
    }
}
