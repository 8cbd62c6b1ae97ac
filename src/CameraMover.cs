/*
 * Awake stores the component in the static Instanse, so a later Awake on another copy replaces it;
 * Move sets x and y and keeps the current z.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraMover : MonoBehaviour
{

    public static CameraMover Instanse { get; private set; }
    
    void Awake()
    {
        Instanse = this;
    }

    public void Move(Vector2 EndCameraPosition)
    {
        transform.position = new Vector3(EndCameraPosition.x, EndCameraPosition.y, transform.position.z);
    }
}
