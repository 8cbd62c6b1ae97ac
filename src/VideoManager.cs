/*
 * Configures the video placeholders from a panel config message and fills them with cameras from a
 * JSON camera list. SetVideopanelOptions has to run first: it picks the t3 or t5 layout, appends
 * placeholders in order and assigns each one its locations by a 1-based index. RegisterCams then
 * checks the list against UIManager's current lane, gives each placeholder the cameras whose
 * location it covers and starts playback. PlayVideo and StopVideo pass the call to every
 * registered placeholder.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class VideoManager : MonoBehaviour
{
    public CamData[] CamList;
    private VideoPanelConfigMessage videoPanelConfig;
    /// <summary>
    /// The attribute applies to VideoPanel3ux2, because region directives are not declarations.
    /// </summary>
    [SerializeField]

    #region VideoPlayers 3/2
    private GameObject VideoPanel3ux2;
    #endregion

    #region VideoPlayers 3
    [SerializeField]
    private GameObject VideoPanel3;
    #endregion

    #region VideoLogic
    /// <summary>
    /// Layout entries index into this list by position, so the order of the Add calls matters.
    /// </summary>
    private List<VideoPlaceholderController> VideoPlaceholders;
    #endregion VideoLogic

    #region VideoPlaceholders
    [SerializeField]
    private VideoPlaceholderController LaneCardPlayer;

    #region Video3x2
    [SerializeField]
    private VideoPlaceholderController MainPlayer3ux2;
    [SerializeField]
    private VideoPlaceholderController LeftPlayer3ux2;
    [SerializeField]
    private VideoPlaceholderController RightPlayer3ux2;
    #endregion

    #region Video3
    [SerializeField]
    private VideoPlaceholderController MainPlayer3;
    #endregion
    #endregion VideoPlaceholders


    #region APP/ARM
    [SerializeField]
    public GameObject OnAir;
    [SerializeField]
    public GameObject NoSignal;
    #endregion APP/ARM

    #region RawImagePanes/
    [SerializeField]
    private RawImage ARMPanel3ux2;
    [SerializeField]
    private RawImage APPPanel3ux2;
    [SerializeField]
    private RawImage ARMPanel3;
    [SerializeField]
    private RawImage APPPanel3;
    [SerializeField]
    public Texture NoCamSprite;
    [SerializeField]
    private Texture NoTurnpikeSprite;
    [SerializeField]
    private Texture NoAPPSprite;
    #endregion


    public bool APPScreensON;
    public bool ARMScreensON;
    public static VideoManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
        VideoPlaceholders = new List<VideoPlaceholderController>();
    }

    public void SetVideopanelOptions(VideoPanelConfigMessage configMsg)
    {
        videoPanelConfig = configMsg;
        if (UIManager.Instance.LaneCardVideoPanel.activeSelf)
        {
            // When the lane card video panel is active, LaneCardPlayer is added first and becomes
            // placeholder 1. For t3 this puts MainPlayer3ux2 at placeholder 2.
            VideoPlaceholders.Add(LaneCardPlayer);
        }

        // A template other than "t3" or "t5" adds no players and leaves both panels and the ARM
        // and APP images unchanged.
        switch (configMsg.template)
        {
            case "t3":
                {
                    VideoPanel3ux2.SetActive(true);
                    VideoPanel3.SetActive(false);

                    VideoPlaceholders.Add(MainPlayer3ux2);
                    VideoPlaceholders.Add(LeftPlayer3ux2);
                    VideoPlaceholders.Add(RightPlayer3ux2);

                    MessageController.Instance.ARMImage = ARMPanel3ux2;
                    MessageController.Instance.APPImage = APPPanel3ux2;
                    break;
                }
            case "t5":
                {
                    VideoPanel3.SetActive(true);
                    VideoPanel3ux2.SetActive(false);

                    VideoPlaceholders.Add(MainPlayer3);

                    MessageController.Instance.ARMImage = ARMPanel3;
                    MessageController.Instance.APPImage = APPPanel3;
                    break;
                }
        }

        foreach (VideoLayout layout in configMsg.layout)
        {
            // placeholder is 1-based, so placeholder 1 maps to index 0. A number beyond the list
            // throws.
            VideoPlaceholders[layout.placeholder - 1].Locations = layout.content;
        }


    }

    public void RegisterCams(string _CamList)
    {
        // The literal "[]" means no cameras, so video is stopped and nothing is registered.
        if (_CamList == "[]")
        {
            // Панель скрыта

            StopVideo();
            return;
        }


        CamData[] camlist = JsonHelper.FromJson<CamData>(JsonHelper.FixJson(_CamList));

        // Код для защиты: предыдущее сообщение относилось к другой полосе, не РМ
        // Проверка из-за глюка, когда команда запроса камер шлется при переходе на полосу, и при переходе обратно
        // На одной из полос ответ приходит раньше, чем выбрана полоса (на сервер доменных передач) , поэтому видео панель загружается для другой полосы  
        string[] currparam = UIManager.Instance.CurrentLane.Split('.');
        StringBuilder topic = new StringBuilder();
        // The topic is rebuilt from the four dot-separated parts of the current lane id: "a.b.c.d"
        // gives "c.a.n.b.p.c.l.d". CurrentLane has to be set and have at least four parts.
        topic.AppendFormat("c.{0}.n.{1}.p.{2}.l.{3}", currparam);
        // Only the first camera's topic is compared. A list for another lane is dropped, and the
        // current video keeps playing.
        if (camlist[0].topic != topic.ToString())
        {
            return;
        }

        CamList = camlist;

        Debug.Log("Cams registered");
        Debug.Log(_CamList);

        StopVideo();



        foreach (VideoPlaceholderController vpc in VideoPlaceholders)
        {
            // Each placeholder's camera list is rebuilt from scratch. A camera goes to every
            // placeholder whose Locations contain its location.
            vpc.Cams.Clear();
            foreach (CamData cam in CamList)
            {
                if (vpc.Locations.Contains(cam.location))
                {
                    vpc.Cams.Add(cam);
                }
            }
            // The swipe buttons are refreshed after the cameras change, so they match the new
            // count.
            vpc.SetSwipeButtons();
        }

        PlayVideo();
    }

    public void PlayVideo()
    {
        foreach (VideoPlaceholderController vpc in VideoPlaceholders)
        {
            vpc.PlayVideo();
        }
    }

    public void StopVideo()
    {
        foreach (VideoPlaceholderController vpc in VideoPlaceholders)
        {
            vpc.StopVideo();
        }
    }

    public void ClearScreensView()
    {
        // All four panes are reset whichever template is active.
        ARMPanel3.texture = NoCamSprite;
        APPPanel3.texture = NoCamSprite;

        APPPanel3ux2.texture = NoCamSprite;
        ARMPanel3ux2.texture = NoCamSprite;
    }

    public void OpenInMileStone()
    {
        // Адрес камеры, которую сейчас показывает плеер карточки полосы
        string url = LaneCardPlayer.GetComponent<UMP.UniversalMediaPlayer>().Path;
        // Only the host part of the player's current path is passed on. A path that is not an
        // absolute URI makes the Uri constructor throw.
        MessageController.Instance.OpenInMileStoneByIP(new Uri(url).Host);
    }
}
