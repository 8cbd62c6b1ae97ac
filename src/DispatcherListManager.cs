/*
 * Manages the dispatcher roster and the log-in, log-out and hand-over flow, and is reached through
 * the static Instance. RegisterDispathcers turns a JSON roster into one JobListElement per
 * user_id, each backed by a prefab row. Row clicks come back through OnClickJobListJournalBtn,
 * which opens the password panel and records the chosen dispatcher. SwitchDispatcher either logs
 * that dispatcher in through MessageController, or, when someone is already authorized, logs out
 * first and lets OnLogoutOk log the waiting dispatcher in. The OnLoginOk, OnLogoutOk and
 * OnLoginFailed handlers update the shared state fields and widgets, while Update polls the roster
 * every ten seconds whenever the user window is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DispatcherListManager: MonoBehaviour
{
    /// <summary>
    /// ShiftState shows this text after a logout; the next field replaces it while a hand-over is
    /// waiting to log the next dispatcher in.
    /// </summary>
    private string ShiftStateOff = "Смена закрыта";
    private string ShiftStateInSwitch = "Пересменка...";
    [SerializeField] private GameObject NoJobListsText;
    [SerializeField] private GameObject BacisJobListPrefab;
    [SerializeField] private GameObject PageJobList;
    [SerializeField] private Text AppBarUserName;
    [SerializeField] private GameObject LogoutButton;
    [SerializeField] private GameObject SwitchDispatcherButton;
    [SerializeField] private Text LoginName;
    [SerializeField] private Text LoginDispatcherRole;
    [SerializeField] private Text LoginImageText;
    [SerializeField] private InputField Password;
    [SerializeField] private GameObject ValidationText;
    [SerializeField] private Image UserProfilePhoto;
    [SerializeField] private Sprite Locked;
    [SerializeField] private Sprite Unlocked;
    [SerializeField] private Text CurrentChange;
    [SerializeField] private Text TimeLeft;
    [SerializeField] private Text CurrentTime;

    [SerializeField] private Text ShiftState;

    [SerializeField] private Image VeiwPassImg;
    [SerializeField] private Sprite VeiwPassImgOn;
    [SerializeField] private Sprite VeiwPassImgOff;
    [SerializeField] private GameObject CentralDispatcher;
    [SerializeField] private Text DispatcherName;
    [SerializeField] private GameObject PVPNum;
    public String token;
    /// <summary>
    /// Holds the parsed login response; only the token of its first element is read.
    /// </summary>
    private LoginParameters[] loginData = null;

    /// <summary>
    /// True while the password panel is open for a chosen row; it decides which branch
    /// OnClickJobListJournalBtn takes.
    /// </summary>
    private bool SelectDispathcerButtonWasClicked = false;
    /// <summary>
    /// User id of the row currently shown in the password panel, or empty when no row is open;
    /// SwitchDispatcher logs in this id.
    /// </summary>
    public string CurrentOpenedDispatcherID = "";
    private string CurrentOpenedDispatcherName;
    private string CurrentOpenedDispathcerRole;
    /// <summary>
    /// Target of the next login; LoginDispatcher sets it and OnLoginOk copies it into
    /// authorizedDispatcherID.
    /// </summary>
    public string NextTurnDispatcherID;
    /// <summary>
    /// Password kept only between a hand-over's logout request and OnLogoutOk, which uses it and
    /// then clears it.
    /// </summary>
    public string NextTurnDispathcerPassword = "";
    /// <summary>
    /// Empty while nobody is logged in; a click on this row never opens the password panel.
    /// </summary>
    public string authorizedDispatcherID = "";
    /// <summary>
    /// Set by SwitchDispatcher to make OnLogoutOk follow the logout with a login of
    /// NextTurnDispatcherID.
    /// </summary>
    public bool isWaitForLogout = false;
    [SerializeField] private JournalElement LoginFieldJE;
    
    public List<JobListElement> JobListJournal;
    public static DispatcherListManager Instance { get; private set; }

    public bool isAuthorized = false;

    private bool passwordIsFocused = false;

    void Awake()
    {
        // Instance and the journal are set in Awake, so rows and other objects can use them from
        // their own Start.
        Instance = this;
        JobListJournal = new List<JobListElement>();
    }

    void Start()
    {
        StartCoroutine(UpdateTimeCoroutine());
    }

    /// <summary>
    /// Refreshes the clock once a second in 24-hour HH:mm form for as long as this object runs
    /// coroutines.
    /// </summary>
    IEnumerator UpdateTimeCoroutine()
    {
        while (true)
        {
            CurrentTime.text = DateTime.Now.ToString("HH:mm");
            yield return new WaitForSeconds(1.0f);
        }
    }

    private void Update()
    {
        // StartCoroutine runs GettingDispatcherList up to its first yield at once, so
        // coroutineRunning is already true on the next frame and only one polling loop is started.
        if (UIManager.Instance.isUserWindowActive && !coroutineRunning)
        {
            StartCoroutine(GettingDispatcherList());
        }

        // Reads the focus state stored on the previous frame, and stores the new one only after
        // this check, so Enter still counts if the field drops focus in the same frame. An empty
        // password is ignored.
        if (passwordIsFocused && Password.text != "")
        {
            if ((Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
            {
                SwitchDispatcher();
            }
        }
        passwordIsFocused = Password.isFocused;
    }

    private DispatcherData[] dispList;
    public void RegisterDispathcers(String dispatchers)
    {
        // Replaces dispList on every call; LoginDispatcher looks up logins in this latest list.
        dispList = JsonHelper.FromJson<DispatcherData>(JsonHelper.FixJson(dispatchers));
        foreach (var d in dispList)
        {
            string IcoTxt = "";
            if (!string.IsNullOrWhiteSpace(d.name))
            {

                // RemoveEmptyEntries makes each part non-empty, so Substring(0, 1) cannot fail. A
                // name "North Shift Lead" gives "NS"; a one-word name gives one letter; a blank or
                // null name gives no initials.
                string[] Spliter = d.name.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                IcoTxt += Spliter[0].Substring(0, 1);
                if (Spliter.Length >= 2)
                {
                    IcoTxt += Spliter[1].Substring(0, 1);
                }
            }
            // Rows already in the journal are updated in place; rows missing from this roster are
            // left as they are.
            AddJobListElement(d.user_id, IcoTxt, d.name, d.title, d.login, d.active);
        }
    }

    public void AddJobListElement(string uuID, string imageText, string upperText, string lowerText, string login, bool isActive)
    {
        // A user id already in the journal only refreshes that row, so repeated roster polls do
        // not duplicate rows.
        JobListElement je = JobListJournal.Find(x => x.uuID == uuID);
        if (je != null)
        {
            je.SetData(uuID, imageText, upperText, lowerText, isActive);
            return;
        }

        GameObject JobListJournalItem = Instantiate(BacisJobListPrefab, PageJobList.transform);
        JobListJournal.Add(new JobListElement(JobListJournalItem, uuID, imageText, upperText, lowerText, isActive));

        // Only a new row can change the journal from empty to non-empty, so the update path
        // returns before this.
        UpdateNoJobListsText();
    }

    public void UpdateJobListElement(string uuID, string newImageText, string newUpperText, string newLowerText)
    {
        // Resets the on-duty mark to false along with the texts.
        JobListJournal.Find(x => x.uuID == uuID).SetData(uuID, newImageText,
            newUpperText, newLowerText, false);
    }

    public void DeleteJobListElement(string uuID)
    {
        JobListElement je = JobListJournal.Find(x => x.uuID == uuID);
        // The row object is destroyed after half a second, but it leaves the journal at once, so
        // re-adding the same id creates a fresh row.
        Destroy(je.obj, 0.5f);
        JobListJournal.Remove(je);
        UpdateNoJobListsText();
    }

    /// <summary>
    /// When the panel is closed, a click opens it for the row unless the row is the authorized
    /// dispatcher. When the panel is open, clicking the open row or the authorized row closes it;
    /// any other row retargets it. Every path that does not return records the row as the opened
    /// dispatcher.
    /// </summary>
    public void OnClickJobListJournalBtn(string uuID)
    {
        ValidationText.SetActive(false);
        JobListElement ClickedElement = JobListJournal.Find(x => x.uuID == uuID);
        Password.text = "";
        if (!SelectDispathcerButtonWasClicked)
        {
            if (ClickedElement.uuID == authorizedDispatcherID)
                return;
            LoginFieldJE.gameObject.SetActive(true);
            LogoutButton.SetActive(false);
            SwitchDispatcherButton.SetActive(true);
            LoginName.text = ClickedElement.upperText;
            LoginDispatcherRole.text = ClickedElement.lowerText;
            LoginImageText.text = ClickedElement.imageText;
            LoginFieldJE.OnClickBtn();
            SelectDispathcerButtonWasClicked = true;
            // Invoke looks the method up by its name string, so renaming SelectPasswordInputField
            // breaks this delayed focus.
            Invoke("SelectPasswordInputField", 0.2f);
        }
        else
        {
            // Closing resets the panel state and brings back the logout button in place of the
            // switch button.
            if (ClickedElement.uuID == CurrentOpenedDispatcherID || ClickedElement.uuID == authorizedDispatcherID)
            {
                LoginFieldJE.CloseHard();
                LoginFieldJE.gameObject.SetActive(false);
                SelectDispathcerButtonWasClicked = false;
                CurrentOpenedDispatcherID = "";
                LogoutButton.SetActive(true);
                SwitchDispatcherButton.SetActive(false);
                return;
            }
            LoginName.text = ClickedElement.upperText;
            LoginDispatcherRole.text = ClickedElement.lowerText;
            LoginImageText.text = ClickedElement.imageText;
            SelectDispathcerButtonWasClicked = true;
            Invoke("SelectPasswordInputField", 0.2f);
        }
        
        // SwitchDispatcher and OnLoginOk read these three values.
        CurrentOpenedDispatcherID = uuID;
        CurrentOpenedDispatcherName = ClickedElement.upperText;
        CurrentOpenedDispathcerRole = ClickedElement.lowerText;
    }

    public void SelectPasswordInputField()
    {
        // Hiding first makes each new entry start masked, even if the previous one was left
        // visible.
        HidePassword();
        Password.ActivateInputField();
        Password.Select();
    }
    
    public void OnClickShowPasswordBtn()
    {
        // Switches the field between masked and plain text and sets the eye icon to match.
        // ForceLabelUpdate redraws the text already typed in the new mode.
        if (Password.contentType == InputField.ContentType.Password)
        {
            VeiwPassImg.sprite = VeiwPassImgOn;
            Password.contentType = InputField.ContentType.Standard;
        }
        else
        {
            VeiwPassImg.sprite = VeiwPassImgOff;
            Password.contentType = InputField.ContentType.Password;
        }

        Password.ForceLabelUpdate();
    }

    private void HidePassword()
    {
        VeiwPassImg.sprite = VeiwPassImgOff;
        Password.contentType = InputField.ContentType.Password;
        Password.ForceLabelUpdate();
    }

    public void SwitchDispatcher()
    {
        // During a hand-over, the target and password are saved before the logout request, because
        // OnLogoutOk needs them to log in the next dispatcher.
        if (isAuthorized)
        {
            //сперва выходим
            NextTurnDispatcherID = CurrentOpenedDispatcherID;
            NextTurnDispathcerPassword = Password.text;
            isWaitForLogout = true;
            LogoutDispatcher();
        }
        else
        {
            //заходим
            LoginDispatcher(CurrentOpenedDispatcherID, Password.text);
        }

        // The password was already copied or sent, so the field can be cleared here on both paths.
        Password.text = "";
    }

    private void LoginDispatcher(string uuid, string password)
    {
        Debug.Log(uuid);
        // Set before the lookup, so OnLoginOk reads this id even though the response arrives
        // later.
        NextTurnDispatcherID = uuid;
        // If the id is not in the latest roster, no login request is sent and nothing else
        // changes.
        foreach (DispatcherData d in dispList)
        {
            Debug.Log(d.user_id);
            if (d.user_id == uuid)
            {
                MessageController.Instance.DispatcherLogin(d.login, password, d.user_id);
                return;
            }
        }
    }

    public void LogoutDispatcher()
    {
        MessageController.Instance.DispatcherLogout(authorizedDispatcherID);
        Password.text = "";
    }

    /// <summary>
    /// Marks NextTurnDispatcherID as authorized, flags its row on duty, shows the name and role
    /// captured at click time in the app bar, closes the panel and stores the session token.
    /// </summary>
    public void OnLoginOk(String login_data)
    {
        isAuthorized = true;
        authorizedDispatcherID = NextTurnDispatcherID;
        JobListJournal.Find(x => x.uuID == authorizedDispatcherID).SetOnDuty(true);
        Password.text = "";
        ShiftState.gameObject.SetActive(false);
        CentralDispatcher.SetActive(false);
        DispatcherName.text = CurrentOpenedDispatcherName;
        DispatcherName.gameObject.SetActive(true);
        AppBarUserName.gameObject.SetActive(true);
        AppBarUserName.text = CurrentOpenedDispatcherName;
        PVPNum.GetComponent<Text>().text = CurrentOpenedDispathcerRole;
        PVPNum.SetActive(true);
        LogoutButton.SetActive(true);
        SwitchDispatcherButton.SetActive(false);
        LoginFieldJE.CloseHard();
        LoginFieldJE.gameObject.SetActive(false);
        SelectDispathcerButtonWasClicked = false;
        UserProfilePhoto.sprite = Unlocked;
        // The response is parsed as an array and only its first entry's token is kept; an empty
        // array throws at the next line.
        loginData = JsonHelper.FromJson<LoginParameters>(JsonHelper.FixJson(login_data));
        token = loginData[0].token;
        CurrentOpenedDispatcherID = "";
    }
    
    /// <summary>
    /// Returns every widget to the logged-out state and clears the lane scenario. For a hand-over
    /// it then starts the waiting login and shows the shift-change text. Finally it requests a
    /// fresh roster.
    /// </summary>
    public void OnLogoutOk()
    {
        isAuthorized = false;
        authorizedDispatcherID = "";
        Password.text = "";
        UserProfilePhoto.sprite = Locked;
        ShiftState.text = ShiftStateOff;
        ShiftState.gameObject.SetActive(true);
        CentralDispatcher.SetActive(true);
        DispatcherName.gameObject.SetActive(false);
        PVPNum.SetActive(false);
        LogoutButton.SetActive(true);
        SwitchDispatcherButton.SetActive(false);
        LoginFieldJE.CloseHard();
        SelectDispathcerButtonWasClicked = false;
        LoginFieldJE.CloseHard();
        LoginFieldJE.gameObject.SetActive(false);
        
        AppBarUserName.gameObject.SetActive(false);
        ScenarioManager.Instance.ClearScenarioOnLane();

        if (isWaitForLogout)
        {
            // Overwrites the shift-closed text set above while the next login is pending.
            ShiftState.text = ShiftStateInSwitch;
            LoginDispatcher(NextTurnDispatcherID, NextTurnDispathcerPassword);
            // The flag is cleared only after LoginDispatcher has used the saved id and password.
            isWaitForLogout = false;
            NextTurnDispathcerPassword = "";
        }
        
        MessageController.Instance.GetDispatchersList();
    }
    
    /// <summary>
    /// Shows the validation message, empties the field and focuses it again right away, with no
    /// delay.
    /// </summary>
    public void OnLoginFailed()
    {
        ValidationText.SetActive(true);
        Password.text = "";
        SelectPasswordInputField();
    }

    /// <summary>
    /// Closes the password panel and restores the logout button, but leaves
    /// CurrentOpenedDispatcherID unchanged.
    /// </summary>
    public void NoDispathcerSelected()
    {
        // The panel object is shown just before CloseHard and hidden right after it.
        LoginFieldJE.gameObject.SetActive(true);
        LoginFieldJE.CloseHard();
        LoginFieldJE.gameObject.SetActive(false);
        LogoutButton.SetActive(true);
        SwitchDispatcherButton.SetActive(false);
        SelectDispathcerButtonWasClicked = false;
    }

    private bool coroutineRunning = false;

    private IEnumerator GettingDispatcherList()
    {
        coroutineRunning = true;

        // The first request is sent at once, and then one every ten seconds; the loop stops at the
        // first check after the window closes.
        while (UIManager.Instance.isUserWindowActive)
        {
            MessageController.Instance.GetDispatchersList();
            yield return new WaitForSeconds(10f);
        }

        // Clearing the flag lets Update start a new loop the next time the window opens.
        coroutineRunning = false;
        yield return null;
    }

    void UpdateNoJobListsText()
    {
        // The empty-roster text is visible only while the journal holds no rows.
        NoJobListsText.SetActive(JobListJournal.Count == 0);        
    }
}
