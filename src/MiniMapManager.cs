/*
 * Turns the cursor position over a minimap RawImage into a point in the world seen by miniMapCam,
 * and drives hover and selection on the LaneMiniView found there. Pointer enter and exit set
 * mouseOver, and Update casts a 2D ray each frame only while it is true. prevLane remembers the
 * last hovered lane, so its highlight can be cleared when the cursor moves on, unless that lane is
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MiniMapManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Camera miniMapCam;
    private RawImage minimapRawImage;
    private bool mouseOver;
    private LaneMiniView prevLane;
    private LaneMiniView currLane;

    private void Awake()
    {
        minimapRawImage = GetComponent<RawImage>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;
        if (currLane != null)
            currLane.SetHovered(false);
    }
    private void Update()
    {
        if (mouseOver)
        {
            Vector3 cursorPosInRawImage = minimapRawImage.rectTransform.InverseTransformPoint(Input.mousePosition);
            // Dividing the local cursor point by the texture's pixel size gives 0..1 viewport
            // coordinates: x 128 over a 256-wide texture gives 0.5. The z of 20 sets how far from
            // the camera ViewportToWorldPoint places the point.
            Vector3 viewportPos = new Vector3(cursorPosInRawImage.x / minimapRawImage.texture.width,
                                       cursorPosInRawImage.y / minimapRawImage.texture.height,
                                       20f);

            // With a zero direction the ray only finds colliders that overlap the point itself.
            RaycastHit2D hit = Physics2D.Raycast(miniMapCam.ViewportToWorldPoint(viewportPos), Vector2.zero, Mathf.Infinity);
            if (hit.collider != null)
            {
                currLane = hit.transform.GetComponent<LaneMiniView>();

                if (prevLane != currLane)
                {
                    currLane.SetHovered(true);
                    // A selected lane keeps its highlight when the cursor leaves it for another
                    // lane.
                    if (prevLane != null && !prevLane.IsLineSelected)
                        prevLane.SetHovered(false);
                    prevLane = currLane;
                }
                else
                {
                    prevLane.SetHovered(true);
                }
                if (Input.GetMouseButtonDown(0))
                {
                    // prevLane equals currLane at this point, so the click selects the lane under
                    // the cursor.
                    prevLane.SetLaneSelected();
                }
            }
            else
            {
                if (prevLane != null && !prevLane.IsLineSelected)
                    prevLane.SetHovered(false);
            }
        }
        else if(prevLane)
        {
            // While the pointer is outside the minimap, a selected lane has its hover state set
            // again every frame.
            if (prevLane.IsLineSelected)
                prevLane.SetHovered(true);
        }
    }
}
