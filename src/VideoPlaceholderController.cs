/*
 * Plays a list of camera streams through the media player on the same object, and two swipe
 * buttons cycle through them. PlayVideo loads the current camera's url; for the "lanecard" player
 * it turns on VideoManager's on-air object when Play succeeds, or its no-signal object when Play
 * throws. StopVideo halts playback, shows the placeholder texture, returns to the first camera and
 * hides both buttons. SetSwipeButtons shows the buttons only when there are two or more cameras.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class VideoPlaceholderController : MonoBehaviour
{
    [SerializeField] private string playerID;
    public string[] Locations;

    [SerializeField] private Button SwipeLeftButton;
    [SerializeField] private Button SwipeRightButton;

    public List<CamData> Cams;
    /// <summary>
    /// Index into Cams, kept within 0..Count-1 by SwipeVideo and reset to 0 by StopVideo.
    /// </summary>
    private int currCamNumber = 0;
    private UMP.UniversalMediaPlayer player;
    private RawImage playerImg;
    [SerializeField] private Text CamDescription;

    void Start()
    {
        player = GetComponent<UMP.UniversalMediaPlayer>();
        playerImg = GetComponent<RawImage>();

        SwipeRightButton.onClick.AddListener(() =>
        {
            SwipeVideo("right");
        });
        SwipeLeftButton.onClick.AddListener(() =>
        {
            SwipeVideo("left");
        });
    }

    public void PlayVideo()
    {
        // With no cameras nothing is played, and the overlays and description keep their current
        // state.
        if (Cams.Count == 0) { return; }
        player.Path = Cams[currCamNumber].url;
        try
        {
            player.Play();
        }
        catch (System.Exception e)
        {
            NLog.Logger.Error("Video player error", e);
            if (playerID == "lanecard")
            {
                VideoManager.Instance.OnAir.SetActive(false);
                VideoManager.Instance.NoSignal.SetActive(true);
            }
            return;
        }

        // Reached only when Play did not throw.
        if (playerID == "lanecard")
        {
            VideoManager.Instance.OnAir.SetActive(true);
            VideoManager.Instance.NoSignal.SetActive(false);
        }

        // The description field is optional, so a missing Text component is skipped.
        if (CamDescription)
        {
            CamDescription.text = Cams[currCamNumber].description;
        }

    }

    public void StopVideo()
    {
        player.Stop();
        playerImg.texture = VideoManager.Instance.NoCamSprite;
        if (CamDescription)
        {
            CamDescription.text = "";
        }
        currCamNumber = 0;
        SwipeLeftButton.gameObject.SetActive(false);
        SwipeRightButton.gameObject.SetActive(false);
    }

    public void SetSwipeButtons()
    {
        if (Cams.Count < 2)
        {
            SwipeLeftButton.gameObject.SetActive(false);
            SwipeRightButton.gameObject.SetActive(false);
            return;
        }
        SwipeLeftButton.gameObject.SetActive(true);
        SwipeRightButton.gameObject.SetActive(true);
    }

    private void SwipeVideo(string direction)
    {
        if (direction == "right")
        {
            currCamNumber++;
            // Example with three cameras: index 2 going right becomes 3, which wraps to 0; index 0
            // going left becomes -1, which wraps to 2.
            if (currCamNumber >= Cams.Count())
            {
                currCamNumber = 0;
            }
        }

        if (direction == "left")
        {
            currCamNumber--;
            if (currCamNumber < 0)
            {
                currCamNumber = Cams.Count() - 1;
            }
        }

        // The current stream is stopped before PlayVideo loads the new path.
        player.Stop();
        PlayVideo();
    }
}
