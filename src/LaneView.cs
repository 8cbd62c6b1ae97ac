/*
 * Draws one lane on screen and mirrors its state: managers call the Set methods with state
 * strings, which swap sprites and colors and turn child objects on or off. A reversible lane holds
 * two IDs, and SetReverse swaps which of them is shown as the main one. RegisterLane runs once
 * after Start and registers the view with LaneViewManager and UIManager under both IDs, so updates
 * sent to either ID reach it. Pointer events toggle the hover highlight and open the lane passport
 * in UIManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LaneView : MonoBehaviour, ILaneView, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// These are the IDs currently shown. _originalID and _originalReverseID keep the pair captured
    /// at registration, so that SetReverse can swap back.
    /// </summary>
    public string _Id;
    public string _ReverseId;
    public bool _isReversible;
    public string _LaneMode;
	public string _LaneState;
    public string _originalID;
    public string _originalReverseID;

    public Text LaneIdText;
    public Text ReverseIdText;
    public SpriteRenderer Request;
    public Sprite Clock;
    public Sprite Man;
    public Sprite Broom;
    public GameObject Lock;
    public SpriteRenderer TrafficLightTop;
    public Sprite TrafficLightTopRED;
    public Sprite TrafficLightTopGREEN;
    public SpriteRenderer LaneModePic;
    public Sprite LaneModeAUTO;
    public Sprite LaneModeFAST;
    public Sprite LaneModeMANUAL;
	public Sprite LaneModeCLOSED;
	public Sprite LaneModeCLEANUP;
    public SpriteRenderer TopLoop;
    public SpriteRenderer MidLoop;
    public SpriteRenderer BotLoop;
    public SpriteRenderer PostLoop;
    public Sprite LoopOFF;
    public Sprite LoopON;
    public SpriteRenderer TrafficLightBot;
    public Sprite TrafficLightBotGREEN;
    public Sprite TrafficLightBotRED;
    public GameObject TopBarrier;
    public GameObject BotBarrier;
    public Text countOfIncident;
    #region UI elements
    public GameObject alertElements;
    public GameObject cleanUpElements;
    public GameObject PassThruElements;
    public GameObject OverSizeElements;
    public GameObject laneElements;
    public GameObject laneBack;
    #endregion
    public GameObject Hover;

    void Start()
    {
        // Registration runs only while _Id equals _originalID as set on the object. It is deferred
        // through Invoke with zero delay instead of running inside Start.
        if (_Id == _originalID)
            Invoke("RegisterLane", 0);
    }

    public void RegisterLane()
    {
        // The IDs are captured first because SetReverse reads these originals to decide what to
        // swap.
        _originalID = _Id;
        _originalReverseID = _ReverseId;

        LaneViewManager.Instance.RegisterLaneRef(this);
        UIManager.Instance.RegisterLaneObject(Id);

        // Flipping to the reverse side and back registers this same view under its reverse ID as
        // well. For a non-reversible lane SetReverse changes nothing, so the second call adds the
        // view under Id again.
        SetReverse(true);
        LaneViewManager.Instance.RegisterLaneRef(this);
        SetReverse(false);

        // After the flip back, ReverseId again holds the original reverse ID.
        UIManager.Instance.RegisterLaneObject(ReverseId);

        // The reverse label is visible only for reversible lanes.
        ReverseIdText.gameObject.SetActive(isReversible);
    }

    #region ILaneView
    public string Id
    {
        get
        {
            return _Id;
        }
        set
        {
            _Id = value;
            // Only the last dot-separated part is shown, so an Id of A.B.7 displays 7.
            var fields = _Id.Split('.');
            LaneIdText.text = fields[fields.Length - 1];
        }
    }
    public string ReverseId
    {
        get
        {
            return _ReverseId;
        }
        set
        {
            // Writes are ignored unless the lane is reversible.
            if (isReversible)
            {
                _ReverseId = value;
                var fields = _ReverseId.Split('.');
                ReverseIdText.text = fields[fields.Length - 1];
            }
        }
    }
    public bool isReversible
    {
        get
        {
            return _isReversible;
        }
        set
        {
            _isReversible = value;
        }
    }
    public string QueueSize
    {
        get;
        set;
    }
    public string PvpName
    {
        get;
        set;
    }
    public bool IsLineSelected
    {
        get;
        set;
    }
    public string LaneMode
    {
        get
        {
            return _LaneMode;
        }
        set
        {
            _LaneMode = value;
        }
    }
    public string LaneState
    {

        get
        {
            return _LaneState;
        }
        set
        {
            _LaneState = value;
        }
    }
    public void SetLaneSelected(bool state)
    {
        IsLineSelected = state;
        Hover.SetActive(state);
    }

    public void SetRequest(string state)
    {
        // SET_PIC_OFF hides the icon. Any other string shows it, and a string not listed below
        // keeps the previous sprite.
        if (state == "SET_PIC_OFF")
        {
            Request.gameObject.SetActive(false);
            return;
        }
        Request.gameObject.SetActive(true);
        switch (state)
        {
            case "SET_BROOM_ON":
                Request.sprite = Broom;
                break;
            case "SET_CLOCK_ON":
                Request.sprite = Clock;
                break;
            case "SET_MAN_ON":
                Request.sprite = Man;
                break;
        }
    }

    public void SetLockState(string state)
    {
        Lock.SetActive(state == "ON");
    }

    public void SetLaneMode(string state)
    {
        // An unrecognised mode leaves the color as it was, but LaneMode still stores it. The
        // cleanup elements show only for MODE_CLEANUP.
        switch (state)
        {
            case State.MODE_AUTO:
                LaneModePic.color = State.COLOR_MOD_AUTO;
                break;
            case State.MODE_FAST:
                LaneModePic.color = State.COLOR_MOD_FAST;
                break;
            case State.MODE_MANUAL:
                LaneModePic.color = State.COLOR_MOD_MANUAL;
                break;
			case State.MODE_CLEANUP:
				LaneModePic.color = State.COLOR_MOD_CLEAN_UP;
			break;
        }
        SetCLeanUpMode(state == State.MODE_CLEANUP);
        LaneMode = state;
    }

	public void SetLaneState(string state)
	{
		// Only CLOSED hides the lane background.
		laneBack.SetActive (state != "CLOSED");
		LaneState = state;
	}

	public void SetLanePassThru(string state)
	{
		PassThruElements.SetActive (state == "PASS_THRU");
	}

	public void SetLaneOverSized(bool state)
	{
		OverSizeElements.SetActive (state != false);
    }

    public void SetCLeanUpMode(bool isCleanUpMode)
    {
        cleanUpElements.SetActive(isCleanUpMode);
    }

    public void SetTrafficLightTop(string state)
    {
        // Strings other than RED and GREEN leave the sprite unchanged.
        switch (state)
        {
            case "RED":
                TrafficLightTop.sprite = TrafficLightTopRED;
                break;
            case "GREEN":
                TrafficLightTop.sprite = TrafficLightTopGREEN;
                break;
        }
    }

    public void SetTopLoop(string state)
    {
        // Any value other than ON shows the loop as off.
        TopLoop.sprite = state == "ON" ? LoopON : LoopOFF;
    }

    public void SetMidLoop(string state)
    {
        MidLoop.sprite = state == "ON" ? LoopON : LoopOFF;
    }

    public void SetBotLoop(string state)
    {
        BotLoop.sprite = state == "ON" ? LoopON : LoopOFF;
    }

    public void SetPostLoop(string state)
    {
        PostLoop.sprite = state == "ON" ? LoopON : LoopOFF;
    }

    public void SetTrafficLightBot(string state)
    {
        switch (state)
        {
            case "RED":
                TrafficLightBot.sprite = TrafficLightBotRED;
                break;
            case "GREEN":
                TrafficLightBot.sprite = TrafficLightBotGREEN;
                break;
        }
    }

    public void SetTopBr(string state)
    {
        // The barrier object is shown when closed and hidden when open; any other string changes
        // nothing.
        switch (state)
        {
            case "OPEN":
                TopBarrier.SetActive(false);
                break;
            case "CLOSE":
                TopBarrier.SetActive(true);
                break;
        }
    }

    public void SetBotBr(string state)
    {
        switch (state)
        {
            case "OPEN":
                BotBarrier.SetActive(false);
                break;
            case "CLOSE":
                BotBarrier.SetActive(true);
                break;
        }
    }

    public void SetLaneActivity(string state)
    {
        // A reversible lane marked INACTIVE keeps its elements visible and only records INACTIVE
        // as its mode. For other lanes INACTIVE hides laneElements. Any other state shows them,
        // including on reversible lanes.
        if (_isReversible && state == "INACTIVE")
        {
            LaneMode = "INACTIVE";
        }
        else
            laneElements.SetActive(state != "INACTIVE");
    }

    public void UpdateIncidentCounter(int count)
    { 
        // A count of zero or less hides the alert; a count of 3 shows the alert with the text 3.
        if (count > 0)
        {
            alertElements.SetActive(true);
            countOfIncident.text = count.ToString();
        }
        else
        {
           alertElements.SetActive(false);
        }
    }
    #endregion

    #region EventSystems implementation
    public void OnPointerClick(PointerEventData eventData)
    {
        UIManager.Instance.ShowLanePassport(this);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        Hover.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        // The highlight stays on while the lane is selected, so a selection made through
        // SetLaneSelected outlasts the pointer leaving.
        if(!IsLineSelected)
            Hover.SetActive(false);
    }
    #endregion
    public void SetNumberOfLane()
    {
        // Refreshes both labels from the current IDs without checking whether the lane is
        // reversible.
        var fields = _Id.Split('.');
        LaneIdText.text = fields[fields.Length - 1];
        fields = _ReverseId.Split('.');
        ReverseIdText.text = fields[fields.Length - 1];
    }
    public void SetReverse(bool isReverce)
    {

        // Does nothing for a non-reversible lane. Each branch is guarded, so asking for the side
        // already shown is a no-op.
        if (isReversible)
        {
            if (isReverce)
            {

                if (_Id != _originalReverseID)
                {
                    _Id = _originalReverseID;
                    _ReverseId = _originalID;
                    var fields = _Id.Split('.');
                    LaneIdText.text = fields[fields.Length - 1];
                    fields = _ReverseId.Split('.');
                    ReverseIdText.text = fields[fields.Length - 1];

                    Logger.LogInfo("reverse " + _originalID + " to " + _originalReverseID);

                    // If the passport is open on the ID being swapped away, it is reopened on the
                    // other ID, so it follows this view.
                    if (UIManager.Instance.CurrentLane == _originalID)
                    {
                        UIManager.Instance.ShowLanePassport(_originalReverseID);
                    }
                } 
            }
            else
            {
                if (_Id != _originalID)
                {
                    _Id = _originalID;
                    _ReverseId = _originalReverseID;
                    var fields = _Id.Split('.');
                    LaneIdText.text = fields[fields.Length - 1];
                    fields = _ReverseId.Split('.');
                    ReverseIdText.text = fields[fields.Length - 1];

                    Logger.LogInfo("reverse " + _originalReverseID + " to " + _originalID);

                    if (UIManager.Instance.CurrentLane == _originalReverseID)
                    {
                        UIManager.Instance.ShowLanePassport(_originalID);
                    }
                }
            }
        }
    }
}
