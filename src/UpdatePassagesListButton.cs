/*
 * On click, asks MessageController to request the passages list for UIManager's CurrentLane, which
 * is read at the moment of the click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UpdatePassagesListButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickUpdatePassageList);
    }

    //Mouse Down
    void OnClickUpdatePassageList()
    {
        MessageController.Instance.RequestPassagesList(UIManager.Instance.CurrentLane);
    }
}
