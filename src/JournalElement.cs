/*
 * Makes a journal row expandable: a click on its Button starts the shared open/close animation
 * between the begin and end heights. CloseHard collapses the row at once, with no animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class JournalElement : MonoBehaviour
{
    #region Variables
    public Button btn;
    public bool isOpen;
    public GameObject dropDownPanel;
    [HideInInspector]
    public RectTransform rectTr;
    public int step;
    public Image fillingImage;
    public bool isExpandable;
    public float begin;
    public float end;
    private Coroutine openClose;
    #endregion

    #region UnityMethods
    void Start()
    {
        btn = GetComponent<Button>();
        rectTr = GetComponent<RectTransform>();
        btn.onClick.AddListener(OnClickBtn);
    }
    #endregion

    #region Methods
    public void OnClickBtn()
    {
        if (isExpandable)
        {
            // A click during the animation restarts it from where it is, so the state is toggled once.
            if (openClose != null)
                StopCoroutine(openClose);
            openClose = StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(this, begin, end, step));
        }
    }

    /// <summary>
    /// Only sets begin, the collapsed height the animation uses. The current size stays until the
    /// next animation or CloseHard.
    /// </summary>
    public void SetExpanded(bool isExpanded)
    {
        if (isExpanded)
            begin = State.JOURNAL_ELEMENT_EXPANDED;
        else
            begin = State.JOURNAL_ELEMENT_NOT_EXPANDED;
    }

    /// <summary>
    /// rectTr is filled in Start, so this needs Start to have run.
    /// </summary>
    public void CloseHard()
    {
        SetExpanded(false);
        rectTr.sizeDelta = new Vector2(rectTr.sizeDelta.x, begin);
        isOpen = false;
        if (dropDownPanel != null)
            dropDownPanel.SetActive(false);
    }
    #endregion
}
