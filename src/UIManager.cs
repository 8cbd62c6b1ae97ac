/*
 * Single UI controller that tracks the selected lane, opens and closes the lane passport, toggles
 * the user and requests panels, switches between camera views and animates swaps of the video
 * panels. ShowLanePassport pushes the lane id into several singleton managers and
 * MessageController, then starts scenario polling and, after a delay, screen filtering.
 * OnClickLaneBtn reverses this and clears CurrentLane. Plaza buttons are created at run time, and
 * each one gets a camera position one deltaCamPos further on. The video swap coroutines share the
 * StartCoordMove and StartSizeMove flags, which block a new swap while either is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MaterialUI;
using UnityEngine.UI;
using System;  // в связке с CultureInfo позволяет строковые представления даты разбирать в дату
using System.Globalization; // предоставляет информацию о культуре, например, языке, календаре, форматах, используемых при форматировании или разборе значений дат и времени или чисел, а также сравнениях строк.

public class UIManager : MonoBehaviour
{
    // стартовая и ленейная позиция камер 
    public Vector2 startCamPos = new Vector2(50, -20);
    /// <summary>
    /// Plaza n gets startCamPos + deltaCamPos * n, so the third plaza (n = 2) sits at (50, -60).
    /// </summary>
    public Vector2 deltaCamPos = new Vector2(0, -20);
    
    public List<PlazaData> PlazaDataList = new List<PlazaData>();
    
    /// <summary>
    /// OnClickONOFFMiniMap reads this to decide whether the minimap may be hidden.
    /// </summary>
    private string CurrentSelectedView = State.VIEW_CENTRAL;

    public string prevLane;

    /// <summary>
    /// Assigned in Awake. Other scripts reach this component through it, so they can use it only
    /// after Awake has run.
    /// </summary>
    public static UIManager Instance { get; private set; }
    /// <summary>
    /// Null means no passport is open. ShowLanePassport relies on this to decide whether the
    /// passport tween has to open.
    /// </summary>
    public string CurrentLane { get; private set; }

    [SerializeField]
    public Text TimeText;
    [SerializeField]
    private EasyTween LanePassportTween;
    [SerializeField]
    private EasyTween UserTween;
    [SerializeField]
    private RectTransform AppBar;
    public GameObject LaneCardVideoPanel;
    public GameObject LaneCardShortcutPanel;

    [SerializeField]
    private EasyTween VideoTween;
    [SerializeField]
    public TabView LaneCardTabView;

    #region IndicatorSprites

    [SerializeField]
    private Sprite MapViewGrey;
    [SerializeField]
    private Sprite MapViewWhite;
    [SerializeField]
    private Sprite CentralViewGrey;
    [SerializeField]
    private Sprite CentralViewWhite;
    [SerializeField]
    private Sprite Grey_69;
    [SerializeField]
    private Sprite White_69;
    [SerializeField]
    private Sprite Grey_133;
    [SerializeField]
    private Sprite White_133;
    [SerializeField]
    private Sprite Grey_177;
    [SerializeField]
    private Sprite White_177;
    [SerializeField]
    private Sprite TableViewGrey;
    [SerializeField]
    private Sprite TableViewWhite;

    #endregion IndicatorSprites

    #region CameraIndicators

    [SerializeField]
    private Image Image_Map;
    [SerializeField]
    private Image Image_Central;
    [SerializeField]
    private Image Image_69;
    [SerializeField]
    private Image Image_133;
    [SerializeField]
    private Image Image_177;
    [SerializeField]
    private Image Image_Table;

    #endregion CameraIndicators

    #region LaneElements

    [SerializeField]
    private Text PvpNum;
    [SerializeField]
    private Text LaneNum;
    [SerializeField]
    private Image LaneMode;
    [SerializeField]
    public Text QueueSize;
    [SerializeField]
    public GameObject CloseLaneIndicator;

    #endregion LaneElements

    #region StartViewElements

    public GameObject MiniMap;
    [SerializeField]
    private GameObject VideoPanel;
    [SerializeField]
    private GameObject VideoL;
    [SerializeField]
    private GameObject VideoRU;
    [SerializeField]
    private GameObject VideoRD;
    public bool VideoPanelOn;

    /// <summary>
    /// Set while the swap coroutines run, and SwitchVideo ignores requests while either is true.
    /// </summary>
    private bool StartCoordMove;
    private bool StartSizeMove;
    private string PreviousLane;

    #endregion StartViewElements

    #region StatusInfoElements



    #endregion StatusInfoElements

    [SerializeField]
    private GameObject LaneButtonUIButtonObj;
    [SerializeField]
    private GameObject VideoPanelButtonObj;
    [SerializeField]
    private GameObject UserButtonObj;
    [SerializeField]
    private GameObject RequestsButtonObj;

    private bool isMenuActive;
    private bool wasCloseMenuButtonPressed;
    public bool isUserWindowActive;
    private bool isRequestsActive;
    private bool isToirActive;
    [SerializeField]
    private Text VersionText;
    public GameObject plazaViewButtonPrefab;

    [SerializeField]
    private GameObject plazaButtonPanel;

    private RectTransform LoginRect;

    void Awake()
    {
        Instance = this;
        // Update checks clicks against this cached rectangle while the user window is open.
        LoginRect = UserButtonObj.GetComponent<RectTransform>(); ;

    }

    void Start()
    {
        LoadVersionText();
        // Runs for the life of the component and refreshes the clock once a second, in the current
        // culture's short time format.
        StartCoroutine(TimeUpdater());
    }

    private IEnumerator TimeUpdater()
    {
        while (true)
        {
            TimeText.text = DateTime.Now.ToShortTimeString();
            yield return new WaitForSeconds(1f);
        }
    }

    // при старте заполняет название плагина из версии
    private void LoadVersionText()
    {
        try
        {
            // If the VERSION asset is missing, Load returns null, and reading .text throws. The
            // catch then leaves the label as it was.
            VersionText.text = Resources.Load<TextAsset>("VERSION").text;
        }
        catch
        {
            return;
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (isUserWindowActive)
            {
                // Only a click outside both the login rectangle and the app bar closes the window.
                // Clicks inside either are left to their own handlers.
                if (!RectTransformUtility.RectangleContainsScreenPoint(LoginRect, Input.mousePosition)
                    && !RectTransformUtility.RectangleContainsScreenPoint(AppBar, Input.mousePosition))
                {
                    // окно логина закрывается при нажатии в любом месте окна Plugin Tins, за опре
                    // деленными исключениями
                    CloseLogin();
                }
            }
        }
    }

    /// <summary>
    /// This method is called by name through Invoke, so renaming it breaks those string-based
    /// calls.
    /// </summary>
    private void StopFIlterScreens()
    {
        MessageController.Instance.StopFilter();
    }

    public PlazaData AddPlazaViewButton(string name)
    {
        // создание префаба кнопки
        var prefab = Instantiate(plazaViewButtonPrefab, plazaButtonPanel.transform);
        var plazaButton = prefab.GetComponent<PlazaViewButton>();
        plazaButton.SetName(name);
        plazaButton.SetActivity(false);

        var colMover = prefab.GetComponent<ColliderCameraMover>();
        colMover.ID = name;

        // создание позиции за кадром
        Vector2 pos;
        // With no plazas yet this gives startCamPos, the same value the formula yields for a count
        // of 0.
        if (PlazaDataList.Count == 0)
        {
            pos = startCamPos;
        }
        else
        {
            pos = startCamPos + deltaCamPos * PlazaDataList.Count;
        }

        PlazaDataList.Add(new PlazaData(name, plazaButton, pos));
        // PlazaData is a struct, so the caller receives a copy of the stored element.
        return PlazaDataList[PlazaDataList.Count - 1];
    }

    public void OnClickPlazaViewBtn(PlazaViewButton view)
    {
        SetPlazaButtonsInactive();
        view.SetActivity(true);
        // The plaza is found by comparing button references, and the camera moves to the camPos
        // stored when the button was created.
        CameraMover.Instanse.Move(PlazaDataList.Find((PlazaData d) => { return d.viewButton == view; }).camPos);
    }

    private void SetPlazaButtonsInactive()
    {
        foreach (PlazaData plaza in PlazaDataList)
        {
            plaza.viewButton.SetActivity(false);
        }

    }


    public void OnClickUserBtn()
    {
        Logger.Log("INFO", DateTime.Now.ToString(new CultureInfo("ru-RU")), "Application", "UIManager.cs", "User button was clicked");
        // The user and requests panels exclude each other. Each one closes the other through that
        // panel's own toggle, and each toggle calls the other only when the other's flag is true,
        // so the calls do not loop.
        if (isRequestsActive)
        {
            OnClickRequestsBtn();
        }

        isUserWindowActive = !isUserWindowActive;
        // The tween toggles on each call, so it stays in step with isUserWindowActive only if
        // every flag change comes with exactly one animation call.
        UserTween.OpenCloseObjectAnimation();

        DispatcherListManager.Instance.NoDispathcerSelected();

        if(isUserWindowActive)
        {
            MessageController.Instance.GetDispatchersList();
        }
    }

    public void CloseLogin()
    {
        if (isRequestsActive)
        {
            OnClickRequestsBtn();
        }

        // Sets the flag to false but still toggles the tween. Update calls this only while the
        // window is active.
        isUserWindowActive = false;
        UserTween.OpenCloseObjectAnimation();
        DispatcherListManager.Instance.NoDispathcerSelected();
    }

    public void OnClickRequestsBtn()
    {
        Logger.Log("INFO", DateTime.Now.ToString(new CultureInfo("ru-RU")), "Application", "UIManager.cs", "Alarm button was clicked");
        if (isUserWindowActive)
        {
            OnClickUserBtn();
        }

        isRequestsActive = !isRequestsActive;
        RequestsButtonObj.SetActive(isRequestsActive);
    }

    public void SetRequestPanelVisibility(bool isVisible)
    {
        // Showing this panel first closes the user and requests panels through their toggles.
        if (isVisible)
        {
            if (isUserWindowActive)
            {
                OnClickUserBtn();
            }
            if (isRequestsActive)
            {
                OnClickRequestsBtn();
            }

            isToirActive = true;
        }
        else
        {
            isToirActive = false;
        }
    }


    public void OnClickLaneBtn()
    {
        // Teardown runs while CurrentLane still holds the lane, because StopGettingScenarios and
        // SetLaneSelected need its id. CurrentLane is cleared last.
        VideoManager.Instance.StopVideo();
        MessageController.Instance.StopGettingScenarios(DispatcherListManager.Instance.authorizedDispatcherID, CurrentLane);
        MessageController.Instance.screenshotsON = false;
        // StopFilter runs 0.2 seconds later through Invoke.
        Invoke("StopFIlterScreens", 0.2f);
        LaneViewManager.Instance.SetLaneSelected(CurrentLane, false);
        LanePassportTween.OpenCloseObjectAnimation();
        // An open video panel is closed together with the passport.
        if (VideoPanelOn)
        {
            OnClickVideoPanelBtn();
        }
        
        PreviousLane = CurrentLane;
        CurrentLane = null;
    }

    public void ShowLanePassport( string laneID)
    {
        ShowLanePassport(LaneViewManager.Instance.GetLaneView(laneID));
    }

    public void ShowLanePassport(ILaneView laneRef)
    {

        // Choosing the lane that is already shown closes the passport instead.
        if (CurrentLane == laneRef.Id)
        {
            OnClickLaneBtn();
            return;
        }

        // The indexer throws if the lane id was never added through RegisterLaneObject. A lane
        // with incidents opens on tab page 1.
        if (IncidentManager.Instance.IncidentJournal[laneRef.Id].Count > 0)
        {
            LaneCardTabView.SetPage(1);
        }

        // When switching from another lane, that lane is deselected and screenshots and the filter
        // are stopped before the new lane is loaded.
        if (CurrentLane != null)
        {
            MessageController.Instance.screenshotsON = false;
            Invoke("StopFIlterScreens", 0f);
            LaneViewManager.Instance.SetLaneSelected(CurrentLane, false);
        }

        string Pvp_id = laneRef.PvpName;
        // The id is dot-separated, and its fourth field is shown as the lane number: "a.b.c.7"
        // shows "7". An id with fewer than four fields throws here.
        string lane_num = laneRef.Id.Split('.')[3];

        PvpNum.text = "ПВП - " + Pvp_id;
        LaneNum.text = lane_num;

        QueueSize.text = laneRef.QueueSize;

        ScenarioManager.Instance.DeleteAllElements();

        VideoManager.Instance.StopVideo();
        
        string newLaneMode = laneRef.LaneMode;
        SetLaneMode(newLaneMode);

        MessageController.Instance.GetCamList(laneRef.Id);


        IncidentManager.Instance.CurrentLane = laneRef.Id;
        ScenarioManager.Instance.CurrentLane = laneRef.Id;

        DrivesManager.Instance.CurrentLane = laneRef.Id;

        // Transactions are enabled only when the lane is not in MODE_MANUAL and a dispatcher is
        // authorized.
        TransactionManager.Instance.SetUpTransactionByLaneId(laneRef.Id, (laneRef.LaneMode != State.MODE_MANUAL) && DispatcherListManager.Instance.isAuthorized);
        SetLaneClosed(laneRef.LaneState == State.CLOSED);

        // The tween toggles, so it is played only when no lane was open. When switching lanes the
        // passport stays open.
        if (CurrentLane == null)
        {
            LanePassportTween.OpenCloseObjectAnimation();
        }
        CurrentLane = laneRef.Id;
        LaneViewManager.Instance.SetLaneSelected(CurrentLane, true);
                
        MessageController.Instance.StartGettingScenarios(DispatcherListManager.Instance.authorizedDispatcherID, CurrentLane);
        MessageController.Instance.RequestPassagesList(CurrentLane);

        ScenarioManager.Instance.UpdateNoScenariosText();

        // The filter starts 0.3 seconds later, after the StopFilter that OnClickLaneBtn or a lane
        // switch may have scheduled.
        StartCoroutine(StartScreenFilter(CurrentLane));
    }

    public IEnumerator StartScreenFilter(string laneID)
    {
        yield return new WaitForSeconds(0.3f);
        MessageController.Instance.StartFilter(laneID);
        yield return null;
    }

    public void SetLaneMode(string lane_mode)
    {
        // INACTIVE and any unknown mode both get COLOR_MOD_NONE.
        switch (lane_mode)
        {
            case State.MODE_AUTO:
                {
                    LaneMode.color = State.COLOR_MOD_AUTO;
                    break;
                }
            case State.MODE_MANUAL:
                {
                    LaneMode.color = State.COLOR_MOD_MANUAL;
                    break;
                }
            case State.MODE_FAST:
                {
                    LaneMode.color = State.COLOR_MOD_FAST;
                    break;
                }
            case State.INACTIVE:
                {
                    LaneMode.color = State.COLOR_MOD_NONE;
                    break;
                }
            case State.MODE_CLEANUP:
                {
                    LaneMode.color = State.COLOR_MOD_CLEAN_UP;
                    break;
                }
            default:
                {
                    LaneMode.color = State.COLOR_MOD_NONE;
                    break;
                }
        }
    }

    public void SetLaneClosed(bool state)
    {
        CloseLaneIndicator.SetActive(state);
    }



    public void OnClickVideoPanelBtn()
    {
        VideoTween.OpenCloseObjectAnimation();

        VideoPanelOn = !VideoPanelOn;

        // The minimap follows the video panel: shown when the panel opens, hidden when it closes.
        SetMiniMap(VideoPanelOn);

        if (VideoPanelOn)
        {
            VideoManager.Instance.PlayVideo();
        }
    }

    public void OnClickVideoPanelElement()
    {
    }

    /// <summary>
    /// Меняет местами малую видеопанель в позиции position ("RU" или "RD") и большую VideoL
    /// </summary>
    public void SwitchVideo(string position)
    {
        // Starts four coroutines that move and resize both panels over about 12 frames. Positions
        // and sizes are truncated to int, so 120.7 becomes 120. Position "RU" selects VideoRU, and
        // any other value selects VideoRD.
        if (StartCoordMove || StartSizeMove)
            return;

        GameObject small = position == "RU" ? VideoRU : VideoRD;
        RectTransform smallRect = small.GetComponent<RectTransform>();
        RectTransform largeRect = VideoL.GetComponent<RectTransform>();
        Vector2 smallPos = smallRect.anchoredPosition;
        Vector2 largePos = largeRect.anchoredPosition;
        Rect smallSize = smallRect.rect;
        Rect largeSize = largeRect.rect;

        StartCoordMove = true;
        StartSizeMove = true;
        StartCoroutine(SwapVideoCoroutineCoord(smallRect, (int)largePos.x, (int)largePos.y));
        StartCoroutine(SwapVideoCoroutineSize(smallRect, (int)largeSize.width, (int)largeSize.height));
        StartCoroutine(SwapVideoCoroutineCoord(largeRect, (int)smallPos.x, (int)smallPos.y));
        StartCoroutine(SwapVideoCoroutineSize(largeRect, (int)smallSize.width, (int)smallSize.height));

        // The references are swapped at once, before the animation ends, so VideoL already names
        // the panel that is growing.
        if (position == "RU")
            VideoRU = VideoL;
        else
            VideoRD = VideoL;
        VideoL = small;
    }

    public void OnClickONOFFMiniMap()
    {
        // With the video panel off, the minimap is shown for every view except central. With it
        // on, the minimap always stays visible.
        if (!VideoPanelOn)
        {
            SetMiniMap(CurrentSelectedView != State.VIEW_CENTRAL);
        }
        else
        {
            MiniMap.SetActive(true);
        }
    }

    public void SetMiniMap(bool state)
    {
        MiniMap.SetActive(state);
    }

    public void OnClickNavigationPanel(string ID)
    {
        // CurrentSelectedView and the grey indicator sprites are set before the switch, so an
        // unknown ID throws after changing them.
        CurrentSelectedView = ID;
        Image_Central.sprite = CentralViewGrey;
        Image_Map.sprite = MapViewGrey;

        Image_69.sprite = Grey_69;
        Image_133.sprite = Grey_133;
        Image_177.sprite = Grey_177;
        Image_Table.sprite = TableViewGrey;

        switch (ID)
        {
            case State.VIEW_NAV_MAP:
                {
                    Image_Map.sprite = MapViewWhite;
                    // The map and central views hide the minimap unless video is on. The other
                    // views always show it.
                    if (!VideoPanelOn)
                        SetMiniMap(false);
                    CameraMover.Instanse.Move(State.CAM_POS_NAV_MAP);
                    break;
                }
            case State.VIEW_CENTRAL:
                {
                    Image_Central.sprite = CentralViewWhite;
                    if (!VideoPanelOn)
                        SetMiniMap(false);
                    CameraMover.Instanse.Move(State.CAM_POS_MAIN);
                    break;
                }
            case State.VIEW_69:
                {
                    Image_69.sprite = White_69;
                    SetMiniMap(true);
                    CameraMover.Instanse.Move(State.CAM_POS_69);
                    break;
                }
            case State.VIEW_133:
                {
                    Image_133.sprite = White_133;
                    SetMiniMap(true);
                    CameraMover.Instanse.Move(State.CAM_POS_133);
                    break;
                }
            case State.VIEW_177:
                {
                    Image_177.sprite = White_177;
                    SetMiniMap(true);
                    CameraMover.Instanse.Move(State.CAM_POS_177);
                    break;
                }
            case State.VIEW_TABLE:
                {
                    Image_Table.sprite = TableViewWhite;
                    SetMiniMap(true);
                    CameraMover.Instanse.Move(State.CAM_POS_TABLE);
                    break;
                }
            default:
                throw new Exception("Incorrect ID in navigation click");
        }
    }
    public void RegisterLaneObject(string id)
    {
        // Null or empty ids are ignored. Existing entries are kept, so calling this again for the
        // same lane changes nothing.
        if (string.IsNullOrEmpty(id))
            return;

        if (!IncidentManager.Instance.IncidentJournal.ContainsKey(id))
            IncidentManager.Instance.IncidentJournal.Add(id, new List<IncidentElement>());
        if (!ScenarioManager.Instance.ScenarioJournal.ContainsKey(id))
            ScenarioManager.Instance.ScenarioJournal.Add(id, new List<ScenarioElement>());
        if (!DrivesManager.Instance.DrivesJournal.ContainsKey(id))
            DrivesManager.Instance.DrivesJournal.Add(id, new List<PassElement>());
        if (!TransactionManager.Instance.TransactionDict.ContainsKey(id))
            TransactionManager.Instance.TransactionDict.Add(id, new Transaction());
    }

    /// <summary>
    /// Moves x left by step each frame until it is within one step of end, then snaps to (end,
    /// anchoredY). With x 300, end 0 and step 50, x goes 300, 250, ... 50, then 0. The start
    /// parameter is not read.
    /// </summary>
    private IEnumerator CloseLanePasportCoroutine(RectTransform tr, int start, int end, int step, float anchoredY)
    {
        while (tr.anchoredPosition != new Vector2(end, anchoredY))
        {
            if (tr.anchoredPosition.x > end + step - 1)
            {
                tr.anchoredPosition -= new Vector2(step, 0);
            }
            else
            {
                tr.anchoredPosition = new Vector2(end, anchoredY);
            }
            yield return null;
        }
    }

    private IEnumerator OpenLanePasportCoroutine(RectTransform tr, int start, int end, int step, float anchoredY)
    {
        while (tr.anchoredPosition != new Vector2(end, anchoredY))
        {
            // Moves right in the same way: with end 300 and step 50, x grows while it is below
            // 249, then snaps to 300.
            if (tr.anchoredPosition.x < end - step - 1)
            {
                tr.anchoredPosition += new Vector2(step, 0);
            }
            else
            {
                tr.anchoredPosition = new Vector2(end, anchoredY);
            }
            yield return null;
        }
    }


    private IEnumerator SwapVideoCoroutineCoord(RectTransform tr, int endX, int endY)
    {
        float startX = tr.anchoredPosition.x;
        // The step is one twelfth of the distance, signed toward the target, so the move takes
        // about 12 frames. A zero distance gives a zero step.
        float stepX = endX < startX ? -Math.Abs((endX - startX) / 12) : Math.Abs((endX - startX) / 12);

        float startY = tr.anchoredPosition.y;
        float stepY = endY < startY ? -Math.Abs((endY - startY) / 12) : Math.Abs((endY - startY) / 12);
        while (tr.anchoredPosition.x != endX || tr.anchoredPosition.y != endY)
        {
            tr.anchoredPosition += new Vector2(stepX, 0);
            tr.anchoredPosition += new Vector2(0, stepY);

            // Float steps can overshoot the int target, so any overshoot on either axis ends the
            // loop, and the assignment after the loop snaps to the exact target.
            if (((stepX >= 0) && (tr.anchoredPosition.x > endX)) ||
                ((stepX <= 0) && (tr.anchoredPosition.x < endX)) ||
                ((stepY >= 0) && (tr.anchoredPosition.y > endY)) ||
                ((stepY <= 0) && (tr.anchoredPosition.y < endY)))
            {
                break;
            }

            yield return null;
        }
        tr.anchoredPosition = new Vector2(endX, endY);

        // Both coordinate coroutines started by SwitchVideo share this flag, so it is cleared by
        // whichever one ends first.
        StartCoordMove = false;
    }

    private IEnumerator SwapVideoCoroutineSize(RectTransform tr, int endWidth, int endHeight)
    {
        float startWidth = tr.rect.width;
        // The same twelfth-of-the-distance step is used for width and height, applied through
        // sizeDelta.
        float stepWidth = endWidth < startWidth ? -Math.Abs((endWidth - startWidth) / 12) : Math.Abs((endWidth - startWidth) / 12);

        float startHeight = tr.rect.height;
        float stepHeight = endHeight < startHeight ? -Math.Abs((endHeight - startHeight) / 12) : Math.Abs((endHeight - startHeight) / 12);
        while (tr.rect.width != endWidth || tr.rect.height != endHeight)
        {
            tr.sizeDelta += new Vector2(stepWidth, 0);
            tr.sizeDelta += new Vector2(0, stepHeight);
            if (((stepWidth > 0) && (tr.rect.width > endWidth)) ||
                ((stepWidth < 0) && (tr.rect.width < endWidth)) ||
                ((stepHeight > 0) && (tr.rect.height > endHeight)) ||
                ((stepHeight < 0) && (tr.rect.height < endHeight)))
            {
                break;
            }
            yield return null;
        }
        // Setting sizeDelta to the target width and height gives that rect size when the anchors
        // meet at one point.
        tr.sizeDelta = new Vector2(endWidth, endHeight);

        StartSizeMove = false;
    }
}

/// <summary>
/// PlazaData is a value type, so an element read from PlazaDataList is a copy, and changing its
/// fields does not update the list.
/// </summary>
public struct PlazaData
{
    public string name;
    public PlazaViewButton viewButton;
    public Vector2 camPos;

    public PlazaData(string _name, PlazaViewButton _viewButton, Vector2 _camPos)
    {
        name = _name;
        viewButton = _viewButton;
        camPos = _camPos;
    }
}
