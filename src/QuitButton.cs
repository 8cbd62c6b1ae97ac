using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class QuitButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickQuitBtn);
    }

	//Mouse Down
    void OnClickQuitBtn()
    {
        // Application.Quit is ignored in the editor; it closes only a built player.
        Application.Quit();
    }
}
