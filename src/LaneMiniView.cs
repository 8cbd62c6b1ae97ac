/*
 * Shows one lane's state, received as strings, as sprites, colors and toggled child objects, and
 * reports clicks and hover to UIManager. At startup the view goes to LaneViewManager before and
 * after SetReverse(true), so a reversible lane is registered once while holding each of its two
 * IDs. SetReverse swaps between the original and reverse ID pair, which RegisterLane captures, and
 * does so only for reversible lanes. Hover stays visible on pointer exit while the lane is
 * selected.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LaneMiniView : MonoBehaviour, ILaneView, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
	public string _Id;
	public string _ReverseId;
	public bool _isReversible;
	public string _LaneMode;
	public string _LaneState;
	public string _originalID;
	public string _originalReverseID;

	public GameObject Request;

	public Text LaneIdText;

	public SpriteRenderer TrafficLightTop;
	public Sprite TrafficLightTopRED;
	public Sprite TrafficLightTopGREEN;

	public SpriteRenderer LaneModePic;
	public Sprite LaneModeAUTO;
	public Sprite LaneModeFAST;
	public Sprite LaneModeMANUAL;
	public Sprite LaneModeCLOSED;
	public Sprite LaneModeCLEANUP;

	public SpriteRenderer TrafficLightBot;
	public Sprite TrafficLightBotGREEN;
	public Sprite TrafficLightBotRED;

	public GameObject TopBarrier;

	public Text countOfIncident;

	public GameObject alertElements;
	public GameObject cleanUpElements;
	public GameObject PassThruElements;
	public GameObject OverSizeElements;
	public GameObject laneElements;
	public GameObject laneBack;

	public GameObject Hover;

	// Use this for initialization
	void Start()
	{
		IsLineSelected = false;
		// Registration runs only while _Id still equals the _originalID set in the Inspector;
		// Invoke with a zero delay runs RegisterLane later rather than inside this Start.
		if( _Id == _originalID )
		{
			Invoke("RegisterLane", 0f);
		}
	}

	/// <summary>
	/// Copies the current IDs into the originals, registers under the forward ID, switches to the
	/// reverse pair and registers again, then switches back; a non-reversible view keeps the same
	/// ID for both RegisterLaneRef calls.
	/// </summary>
	public void RegisterLane()
	{
		_originalID = _Id;
		_originalReverseID = _ReverseId;
		LaneViewManager.Instance.RegisterLaneRef(this);
		UIManager.Instance.RegisterLaneObject(Id);
		SetReverse(true);
		LaneViewManager.Instance.RegisterLaneRef(this);
		SetReverse(false);
		// Runs after SetReverse(false), so ReverseId is the original reverse ID again here.
		UIManager.Instance.RegisterLaneObject(ReverseId);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A click opens the passport without changing IsLineSelected.
		UIManager.Instance.ShowLanePassport(this);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		Hover.SetActive(true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// A selected lane keeps its hover highlight after the pointer leaves.
		if (!IsLineSelected)
		{
			Hover.SetActive(false);
		}
	}

	public void SetHovered(bool state)
	{
		Hover.SetActive(state);
	}


	public string Id
	{
		get
		{
			return _Id;
		}
		set
		{
			_Id = value;

			// The label shows only the last dot-separated segment, e.g. "P.7" shows "7"; an ID
			// without dots is shown whole.
			string[] splitIdByDot = _Id.Split('.');
			LaneIdText.text = splitIdByDot[splitIdByDot.Length - 1];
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
			_ReverseId = value;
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

	/// <summary>
	/// Sets the selection and highlight directly and does not open the passport, unlike the
	/// parameterless overload below.
	/// </summary>
	public void SetLaneSelected(bool state)
	{
		IsLineSelected = state;
		Hover.SetActive( state );
	}

	/// <summary>
	/// Toggles the selection, e.g. false becomes true with the highlight shown, then opens the
	/// passport for this lane.
	/// </summary>
	public void SetLaneSelected()
	{
		IsLineSelected = !IsLineSelected;
		Hover.SetActive( IsLineSelected );
		UIManager.Instance.ShowLanePassport( this );
	}

	public void SetRequest(string state)
	{
		// Any value other than "SET_PIC_OFF", null included, shows the request marker.
		if (state == "SET_PIC_OFF")
		{
			Request.gameObject.SetActive(false);
		}
		else
		{
			Request.gameObject.SetActive(true);
		}
	}

	public void SetLockState(string state)
	{

	}

	public void SetLaneMode(string state)
	{
		LaneMode = state;

		// A mode with no case here leaves the color from the previous mode, though LaneMode is
		// still stored.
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

		// Cleanup elements appear only in MODE_CLEANUP and are hidden for every other mode.
		SetCLeanUpMode(state == State.MODE_CLEANUP);
	}

	public void SetLaneState(string state)
	{
		LaneState = state;
		// The lane background is hidden only for "CLOSED".
		laneBack.SetActive(state != "CLOSED");
	}

	public void SetLanePassThru(string state)
	{
		PassThruElements.SetActive(state == "PASS_THRU");
	}

	public void SetLaneOverSized(bool state)
	{
		OverSizeElements.SetActive( state );
	}

	public void SetCLeanUpMode(bool isCleanUpMode)
	{
		cleanUpElements.SetActive(isCleanUpMode);
	}

	public void SetTrafficLightTop(string state)
	{
		// Values other than "GREEN" and "RED" leave the sprite unchanged.
		switch (state)
		{
			case "GREEN":
				TrafficLightTop.sprite = TrafficLightTopGREEN;
				break;
			case "RED":
				TrafficLightTop.sprite = TrafficLightTopRED;
				break;
		}
	}

	public void SetTopLoop(string state)
	{

	}

	public void SetMidLoop(string state)
	{

	}

	public void SetBotLoop(string state)
	{

	}

	public void SetPostLoop(string state)
	{

	}

	public void SetTrafficLightBot(string state)
	{
		// Values other than "GREEN" and "RED" leave the sprite unchanged.
		switch (state)
		{
			case "GREEN":
				TrafficLightBot.sprite = TrafficLightBotGREEN;
				break;
			case "RED":
				TrafficLightBot.sprite = TrafficLightBotRED;
				break;
		}
	}

	public void SetTopBr(string state)
	{
	   // Values other than "CLOSE" and "OPEN" leave the barrier as it is.
	   switch (state)
		{
			case "CLOSE":

				TopBarrier.SetActive( true );

				break;
			case "OPEN":

				TopBarrier.SetActive( false );

				break;
		}
	}

	public void SetBotBr(string state)
	{
	   
	}

	public void SetLaneActivity(string state)
	{
		// For a reversible lane, "INACTIVE" only overwrites the LaneMode string and leaves
		// laneElements as they are; any other state, or any lane that is not reversible, sets the
		// elements visible unless the state is "INACTIVE".
		if ( _isReversible && state == "INACTIVE")
		{
			LaneMode = "INACTIVE";
		}
		else
		{
			laneElements.SetActive( state != "INACTIVE");
		}
	}

	public void UpdateIncidentCounter(int count)
	{
		// Zero or a negative count hides the alert; the text keeps the last positive count.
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

	public void SetNumberOfLane()
	{
		// Recomputes the label from _Id the same way the Id setter does, without changing the ID.
		string[] splitIdByDot = _Id.Split('.');
		LaneIdText.text = splitIdByDot[splitIdByDot.Length - 1];
	}

	/// <summary>
	/// True selects the reverse pair and false the original; when _Id already matches, nothing
	/// changes. Fields are written directly, bypassing the Id setter. Example: originals "P.1" and
	/// "P.2" with SetReverse(true) give Id "P.2", ReverseId "P.1" and label "2".
	/// </summary>
	public void SetReverse( bool isReverce)
	{
		string[] splitIdByDot;

		if( isReversible )
		{
			if (isReverce)
			{
				if( _Id != _originalReverseID)
				{
					_Id = _originalReverseID;
					_ReverseId = _originalID;

					splitIdByDot = _Id.Split('.');
					LaneIdText.text = splitIdByDot[splitIdByDot.Length - 1];
				}
			}
			else
			{
				if( _Id != _originalID)
				{
					_Id = _originalID;
					_ReverseId = _originalReverseID;

					splitIdByDot = _Id.Split('.');
					LaneIdText.text = splitIdByDot[splitIdByDot.Length - 1];
				}
			}
		}
	}
}
