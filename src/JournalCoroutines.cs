/*
 * Runs frame-by-frame UI animations as coroutines from a single scene instance, reached through
 * Instance, which Awake sets. Each loop moves a height, scrollbar value or anchored position by a
 * fixed step per frame. It snaps to the target once within about one step of it, so the exact
 * equality test that ends the loop is reached. Callers start these coroutines on their own
 * MonoBehaviours.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class JournalCoroutines : MonoBehaviour
{
    public static JournalCoroutines Instance
    {
      get;
      private set;
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The direction comes from je.isOpen, not from the current height: a closed element grows
    /// toward end, an open one shrinks toward begin, and isOpen flips only once the target is
    /// reached. With begin 72, end 191 and step 7, the height goes 72, 79 … 184, then snaps to 191
    /// because 184 is not below 183.
    /// </summary>
    public IEnumerator OpenCloseJournalElement(JournalElement je, float begin = State.JOURNAL_ELEMENT_NOT_EXPANDED, float end = State.JOURNAL_ELEMENT_OPENED, int step = 7)
    {
        if (!je.isOpen)
        {
            if (je.dropDownPanel != null)
                je.dropDownPanel.SetActive(je.isOpen);

            while (je.rectTr.sizeDelta.y != end)
            {
                if (je.rectTr.sizeDelta.y < end - step - 1f)
                    je.rectTr.sizeDelta += new Vector2(0, step);
                else
                    je.rectTr.sizeDelta = new Vector2(je.rectTr.sizeDelta.x, end);

                yield return null;
            }
        }
        else
        {
            while (je.rectTr.sizeDelta.y != begin)
            {
                if (je.rectTr.sizeDelta.y > begin + step + 1f)
                    je.rectTr.sizeDelta -= new Vector2(0, step);
                else
                    je.rectTr.sizeDelta = new Vector2(je.rectTr.sizeDelta.x, begin);

                yield return null;
            }

            if (je.dropDownPanel != null)
                je.dropDownPanel.SetActive(je.isOpen);
        }

        // The drop-down's final visibility follows the flipped isOpen, so it shows after opening
        // and hides after closing.
        je.isOpen = !je.isOpen;
        if (je.dropDownPanel != null)
            je.dropDownPanel.SetActive(je.isOpen);
    }

    /// <summary>
    /// Collapses the element to zero height while fillingImage fills in proportion to how much of
    /// begin has gone. With begin 72 and step 5, the first frame leaves 67 and a fill of about
    /// 0.07.
    /// </summary>
    public IEnumerator DeleteJournalElement(JournalElement je, float begin = State.JOURNAL_ELEMENT_NOT_EXPANDED, int step = 5)
    {
        float end = 0f;
        je.fillingImage.gameObject.SetActive(true);

        while (je.rectTr.sizeDelta.y != end)
        {
            if (je.rectTr.sizeDelta.y > end + step + 1f)
            {
                je.rectTr.sizeDelta -= new Vector2(0, step);
                je.fillingImage.fillAmount = 1f - je.rectTr.sizeDelta.y / begin;
            }
            else
                je.rectTr.sizeDelta = new Vector2(je.rectTr.sizeDelta.x, end);

            yield return null;
        }
    }

    /// <summary>
    /// Lowers sb.value by step each frame until it equals end. Called with end 0 and step
    /// sb.value/12, it takes about twelve frames.
    /// </summary>
    public IEnumerator MoveScrollBarCoroutine(Scrollbar sb, float end, float step)
    {
        while (sb.value != end)
        {
            if (sb.value > end - step)
            {
                sb.value -= step;
            }
            else
                sb.value = end;
            yield return null;
        }
    }

    /// <summary>
    /// Grows minHeight toward end, then re-enables btn. When last is true it also scrolls sb to 0,
    /// so sb must be passed in that case.
    /// </summary>
    public IEnumerator ScaleUpJournalElementCoroutine(LayoutElement le, float end, int step, Button btn, bool last = false, Scrollbar sb = null)
    {
        while (le.minHeight != end)
        {
            if (le.minHeight < end - step - 1f)
            {
                le.minHeight += step;
            }
            else
                le.minHeight = end;
            yield return null;
        }

        btn.interactable = true;
        if (last)
        {
            StartCoroutine(MoveScrollBarCoroutine(sb, 0f, sb.value / 12f));
        }
    }

    /// <summary>
    /// Shrinks minHeight toward end, re-enables btn and, if destroy is set, destroys objRef. A null
    /// le ends at once without touching btn.
    /// </summary>
    public IEnumerator ScaleDownJournalElementCoroutine(LayoutElement le, float end, int step, Button btn, bool destroy = false, 
        GameObject objRef = null, byte number = 0)
    {
        if (le != null)
        {
            while (le.minHeight != end)
            {
                if (le.minHeight > end + step - 1f)
                {
                    le.minHeight -= step;
                }
                else
                    le.minHeight = end;
                yield return null;
            }

            btn.interactable = true;

            if (destroy)
            {
                Destroy(objRef);
            }
        }
    }

    /// <summary>
    /// Slides tr down to y = end, while MoveCloseJournalCoroutine slides it up. Both finish with x
    /// set to 0.
    /// </summary>
    public IEnumerator MoveOpenJournalCoroutine(RectTransform tr, float end, int step, bool last = false, byte number = 0)
    {
        while (tr.anchoredPosition != new Vector2(0f, end))
        {
            if (tr.anchoredPosition.y > end + step - 1f)
                tr.anchoredPosition -= new Vector2(0f, step);
            else
                tr.anchoredPosition = new Vector2(0f, end);
            yield return null;
        }
    }

    public IEnumerator MoveCloseJournalCoroutine(RectTransform tr, float end, int step, bool last = false, byte number = 0)
    {
        while (tr.anchoredPosition != new Vector2(0f, end))
        {
            if (tr.anchoredPosition.y < end - step + 1f)
                tr.anchoredPosition += new Vector2(0f, step);
            else
                tr.anchoredPosition = new Vector2(0f, end);
            yield return null;
        }
    }
}
