/*
 * A menu button for one plaza. A click passes this component to UIManager, and SetName and
 * SetActivity restyle it, each returning this so calls can be chained.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlazaViewButton : MonoBehaviour
{

    /// <summary>
    /// Hidden in the Inspector; it is not tied to the label text that SetName sets.
    /// </summary>
    [HideInInspector]
    public string plazaName;


    [SerializeField]
    private Text Name;
    [SerializeField]
    private Image BtnImage;
    [SerializeField]
    private Sprite BtnSpriteGray;
    [SerializeField]
    private Sprite BtnSpriteWhite;

    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickMenuBtn);
    }

    //Mouse Down
    void OnClickMenuBtn()
    {
        UIManager.Instance.OnClickPlazaViewBtn(this);
    }

    public PlazaViewButton SetName(string name)
    {
        Name.text = name;
        return this;
    }


    public PlazaViewButton SetActivity(bool isActive)
    {
        // Active shows the white sprite and white text; inactive shows the gray sprite and
        // State.COLOR_GRAY text.
        BtnImage.sprite = isActive ? BtnSpriteWhite : BtnSpriteGray;
        Name.color = isActive ? Color.white : State.COLOR_GRAY;

        return this;
    }
}
