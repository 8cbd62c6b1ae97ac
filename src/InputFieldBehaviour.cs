/*
 * Each frame, tints the Image on this object cyan while its InputField has focus and gray
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;


public class InputFieldBehaviour : MonoBehaviour
{
    private Image Rectangle;
    private InputField inputField;
    /// <summary>
    /// Both components are read from this same object, so it must carry an InputField and an Image.
    /// </summary>
    void Start()
    {
        inputField = GetComponent<InputField>();
        Rectangle = GetComponent<Image>();
    }

    void Update()
    {
        if (inputField.isFocused)
        {
            Rectangle.color = State.COLOR_CYAN;
            
        }
        else
        {
            Rectangle.color = State.COLOR_GRAY;
        }
    }
}
