/*
 * Turns each mouse-wheel event into a smooth movement of the scroll view's content spread over 24
 * frames. OnScroll reads the content height as the upper limit and starts a coroutine that shifts
 * the content by a fixed amount each frame. It then clamps the content's y position to the range
 * from zero to that height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;

public class WheelScrollInertia : MonoBehaviour, IScrollHandler
{
    public RectTransform TransRef;
    [SerializeField] private ScrollRect ScrollRef;

    [SerializeField] private float ScrollPercents = 10f;
    private float MinScroll = 0f;
    private RectTransform ContentRef;
    public float MaxScroll;

    public static WheelScrollInertia Instance;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        
    }

    public void OnScroll(PointerEventData eventData)
    {
        ContentRef = ScrollRef.content;
        MaxScroll = ContentRef.rect.height;
        // The negated wheel delta gives both direction and size: each frame moves step times that
        // delta.
        StartCoroutine(MoveScrollBarCoroutine(ContentRef, -eventData.scrollDelta.y, CoroutineStep(24), 24));
        if (ContentRef.anchoredPosition.y < MinScroll)
        {
            // When clamping, the x coordinate comes from TransRef rather than from the content.
            ContentRef.anchoredPosition = new Vector2(TransRef.anchoredPosition.x, MinScroll);
        }
        else if (ContentRef.anchoredPosition.y > MaxScroll)
        {
            ContentRef.anchoredPosition = new Vector2(TransRef.anchoredPosition.x, MaxScroll);
        }
    }

    IEnumerator MoveScrollBarCoroutine(RectTransform tr, float sign, float step, int steps)
    {
        while (steps-- != 0)
        {
            tr.anchoredPosition += new Vector2(0f, step * sign);
            yield return null;
        }
    }

    float CoroutineStep(int frames)
    {
        // ScrollPercents percent of the content height, divided over the frames; for example,
        // height 1200 at 10 percent over 24 frames gives 5 units per frame, or 120 in all.
        return MaxScroll / 100f * ScrollPercents / frames;
    }
}
