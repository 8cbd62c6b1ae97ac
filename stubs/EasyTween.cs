// Stand-in for the EasyTween asset: no animation, the object simply opens (active) or closes (inactive).
using UnityEngine;

public class EasyTween : MonoBehaviour
{
    public void OpenCloseObjectAnimation() => gameObject.SetActive(!gameObject.activeSelf);
}
