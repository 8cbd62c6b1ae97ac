/*
 * Keeps a journal of scenario UI elements per lane: adding one instantiates the prefab under the
 * scenario page, and deleting one destroys that object. Add, update and delete act only on the
 * lane in CurrentLane, and that lane's key must already be in the public ScenarioJournal.
 * Assigning CurrentLane calls ShowScenariosForLane, which shows only that lane's elements while
 * the dispatcher is authorized, then sorts and renumbers them. The pending, succeed and denied
 * states play an animation and return to default after six seconds. Each change refreshes the "no
 * scenarios" text and the registered fast-access buttons from the current lane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ScenarioManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is unset until this component has woken; if several instances wake,
    /// the last one wins.
    /// </summary>
    public static ScenarioManager Instance { get; private set; }

    string _CurrentLane;
    /// <summary>
    /// The setter redraws at once, and ShowScenariosForLane indexes ScenarioJournal by the new
    /// value, so the lane key must exist before assignment or the dictionary indexer throws.
    /// </summary>
    public string CurrentLane
    {
        get { return _CurrentLane; }
        set { _CurrentLane = value; ShowScenariosForLane(); }
    }

    [SerializeField]
    private GameObject NoScenariosText;



    [SerializeField]
    private GameObject BacisScenarioPrefab;
    [SerializeField]
    private GameObject PageScenario;

    /// <summary>
    /// Lane ID to that lane's elements; after ShowScenariosForLane, the current lane's list is
    /// sorted by order.
    /// </summary>
    public Dictionary<string, List<ScenarioElement>> ScenarioJournal;

    private List<FastAccessScenarioButton> FastAccesButtons;

    void Awake()
    {
        Instance = this;
        ScenarioJournal = new Dictionary<string, List<ScenarioElement>>();
        FastAccesButtons = new List<FastAccessScenarioButton>();
    }

    void Start()
    {
        // Invoke looks the method up by its name string, so renaming AddTestScenarios makes this
        // call find nothing without any compile error.
        Invoke("AddTestScenarios", 3f);
    }

    #region test_scenarios
    public void AddTestScenarios()
    {
        List<string> keys = new List<string>(ScenarioJournal.Keys);
        foreach (string key in keys)
        {
        }
    }
    #endregion

    /// <summary>
    /// A uuID already on the lane is routed to UpdateScenarioElement, so repeated adds never
    /// duplicate an element. A new one is instantiated, recorded, hidden unless authorized, and the
    /// text and buttons are refreshed.
    /// </summary>
    public void AddScenarioElement(string uuID, string laneID, string scenarioName, string imageColor, string upperText, string lowerText, int order)
    {

        // Проверяем заявленно ли местоположение для панели.
        // если нет ничего не делаем.
        if (laneID != this.CurrentLane) return;

        // Проверяем, что на заданном lane уже имеется карта.
        // Если ее нет, то карты на новой lane сюда мы не добавили и сейчас необходимо все актуализировать.
        if (!ScenarioJournal.ContainsKey(laneID))
        {
            Logger.LogError("There is no lane with ID " + laneID + " in Model.Failed to Add Scenario.");
            return;
        }

        //Если в модели существует сценарий с одинаковым ID, выполняем обновление вместо обавления нового
        if (ScenarioJournal[laneID].Find(x => x.uuID == uuID) != null)
        {
            this.UpdateScenarioElement(uuID, laneID, scenarioName, imageColor, upperText, lowerText, order);
            return;
        }

        try
        {
            // Добавляем создание объекта до обновления информации о списке карт. т.к. нам необходима ссылка на созданный объект
            GameObject scenarioObj = Instantiate(this.BacisScenarioPrefab, PageScenario.transform);

            // Добавил созданный объект туда, где хранятся сведения по сценариям для каждой lane
            ScenarioJournal[laneID].Add(new ScenarioElement(
                scenarioObj,
                uuID,
                laneID,
                scenarioName,
                imageColor,
                upperText,
                lowerText,
                order));

            // Раз уже сценарий на этом лайне добавлен - его необходимо сделать не активным
            if (laneID != CurrentLane || !DispatcherListManager.Instance.isAuthorized) scenarioObj.SetActive(false);

            UpdateNoScenariosText();
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }

        // Runs even when instantiation threw and was logged, so the buttons always reflect the
        // journal as it now stands.
        this.SetFastAccessButtons();
    }

    public void UpdateScenarioElement(string uuID, string laneID, string newScenarioName, string newImageColor, string newUpperText, string newLowerText, int neworder)
    {

        // Проверяем заявленно ли местоположение для панели.
        // если нет ничего не делаем.
        if (laneID != this.CurrentLane) return;

        ScenarioElement scenario = ScenarioJournal[laneID].Find(x => x.uuID == uuID);
        scenario.SetScenarioData(
            uuID,
            laneID,
            newScenarioName,
            newImageColor,
            newUpperText,
            newLowerText,
            neworder);
    }

    public void DeleteScenarioElement(string uuID, string laneID)
    {
        // Проверяем заявленно ли местоположение для панели.
        // если нет ничего не делаем.
        if (laneID != this.CurrentLane) return;

        // Проверяем, что на заданном lane уже имеется карта.
        // Если ее нет, то карты на новой lane сюда мы не добавили и сейчас необходимо все актуализировать.
        if (!ScenarioJournal.ContainsKey(laneID)) return;

        ScenarioElement scenarioElement = ScenarioJournal[laneID].Find(x => x.uuID == uuID);
        if (scenarioElement == null) return; // Подстраховка. Если вдруг клиент прислал запрос на удаление карты, которой у него нет.
        try
        {
            // Destroy is deferred to the end of the frame, but the list removal is immediate, so
            // IsScenarioExist stops seeing the element straight away.
            Destroy(scenarioElement.obj);
            ScenarioJournal[laneID].Remove(scenarioElement);
            UpdateNoScenariosText();
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }

        this.SetFastAccessButtons();
    }

    public void ShowScenariosForLane()
    {
        // Every lane's elements are switched, not just the current one, so leaving a lane hides
        // its elements. With lanes "A" and "B", CurrentLane "B" and authorization, only B's
        // elements end up active.
        foreach (KeyValuePair<string, List<ScenarioElement>> kvp in ScenarioJournal)
        {
            foreach (ScenarioElement scenarioItem in (kvp.Value))
            {
                scenarioItem.obj.SetActive(DispatcherListManager.Instance.isAuthorized ? kvp.Key == CurrentLane : false);
                // Elements with these two names stay hidden on every lane, even when authorized.
                if (scenarioItem.scenarioName == "PUSH_TRANSACTION" || scenarioItem.scenarioName == "SET_CLASS")
                    scenarioItem.obj.SetActive(false);
            }
        }


        // Sorting by order and then calling SetOrder(i) renumbers positions contiguously; orders
        // 5, 2, 9 sort to 2, 5, 9 and become 0, 1, 2. Equal orders may come out in either
        // sequence.
        this.ScenarioJournal[CurrentLane].Sort(delegate (ScenarioElement a, ScenarioElement b) { return a.order.CompareTo(b.order); });
        for (int i = 0; i < this.ScenarioJournal[CurrentLane].Count; i++)
            this.ScenarioJournal[CurrentLane][i].SetOrder(i);

        UpdateNoScenariosText();

        this.SetFastAccessButtons();
    }

    public void SetScenarioPending(string uuID, string laneID)
    {
        ScenarioElement scenario = ScenarioJournal[laneID].Find(x => x.uuID == uuID);
        scenario.SetScenarioAnim("pending", "");

        if (scenario.scenarioName == "PUSH_TRANSACTION")
            TransactionManager.Instance.SetReleaseButtonnPending(laneID);

        // Every state change starts its own six-second timer. With pending at t=0 and succeed at
        // t=2, the first timer resets the element at t=6, so succeed shows for only four seconds.
        StartCoroutine(UpdateScenarioState(uuID, laneID));
    }

    public void SetScenarioFulFill(string uuID, string laneID)
    {
        ScenarioElement scenario = ScenarioJournal[laneID].Find(x => x.uuID == uuID);
        scenario.SetScenarioAnim("succeed", "");

        if (scenario.scenarioName == "PUSH_TRANSACTION")
            TransactionManager.Instance.SetReleaseButtonnSuccess(laneID);

        StartCoroutine(UpdateScenarioState(uuID, laneID));

        // After a successful class change, PayClass_IsChanged decides which TransactionManager
        // button handler runs.
        if (scenario.scenarioName == "SET_CLASS")
        {
            Debug.Log("SET_CLASS succeed");
            if (TransactionManager.Instance.PayClass_IsChanged)
                TransactionManager.Instance.OnClickPayClassReturnButton();
            else
                TransactionManager.Instance.OnClickChangePayClassTypeButton();

        }
    }

    public void SetScenarioReject(string uuID, string laneID, string errMessage)
    {
        ScenarioElement scenario = ScenarioJournal[laneID].Find(x => x.uuID == uuID);
        scenario.SetScenarioAnim("denied", errMessage);

        if (scenario.scenarioName == "PUSH_TRANSACTION")
            TransactionManager.Instance.SetReleaseButtonnDenied(laneID, errMessage);

        StartCoroutine(UpdateScenarioState(uuID, laneID));

        if (scenario.scenarioName == "SET_CLASS")
        {
            // A rejected class change is reported on the release button, just as a rejected
            // transaction is.
            TransactionManager.Instance.SetReleaseButtonnDenied(laneID, errMessage);
        }
    }

    public void SetScenarioDefault(string uuID, string laneID)
    {
        ScenarioElement scenario = this.ScenarioJournal[laneID].Find(x => x.uuID == uuID);
        // When the element was deleted before the timer fired, Find returns null, and the
        // resulting exception is caught and logged here.
        try
        {
            scenario.SetScenarioAnim("default", "");
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }

    }
    IEnumerator UpdateScenarioState(string uuID, string laneID)
    {
        yield return new WaitForSeconds(6);
        SetScenarioDefault(uuID, laneID);
    }

    /// <summary>
    /// Lane keys are kept and only their lists are emptied. The text and buttons are not refreshed
    /// here.
    /// </summary>
    public void DeleteAllElements()
    {
        foreach (List<ScenarioElement> scenarios in ScenarioJournal.Values)
        {
            foreach (ScenarioElement scenario in scenarios)
                Destroy(scenario.obj);
            scenarios.Clear();
        }
    }

    public void RunScenario(string name)
    {
        // Find returns the first element on the current lane with this name.
        ScenarioElement scenario = this.ScenarioJournal[CurrentLane].Find(x => x.scenarioName == name);
        MessageController.Instance.RunScenario("NULL", CurrentLane, scenario.scenarioName, DispatcherListManager.Instance.authorizedDispatcherID, scenario.uuID, "NotEmptyPayload");
    }



    #region FastAccessButton_Logic

    /// <summary>
    /// Nothing stops duplicates, so a button registered twice is toggled twice.
    /// </summary>
    public void RegisterFastAccessButton(FastAccessScenarioButton btn)
    {
        this.FastAccesButtons.Add(btn);
    }

    void SetFastAccessButtons()
    {
        foreach (FastAccessScenarioButton b in FastAccesButtons)
        {
            // A button is shown only when authorized and the current lane holds a scenario whose
            // name matches the button's.
            b.gameObject.SetActive(IsScenarioExist(b.scenarioName) && DispatcherListManager.Instance.isAuthorized);
        }
    }


    #endregion

    public bool IsScenarioExist(string name)
    {
        // Matches by scenario name, not uuID, across the current lane only.
        return this.ScenarioJournal[CurrentLane].Exists(x => x.scenarioName == name);
    }

    /// <summary>
    /// Only hides objects; the journal and CurrentLane are left unchanged.
    /// </summary>
    public void ClearScenarioOnLane()
    {
        foreach (KeyValuePair<string, List<ScenarioElement>> kvp in ScenarioJournal)
        {
            foreach (ScenarioElement scenarioItem in (kvp.Value))
            {
                scenarioItem.obj.SetActive(false);
            }
        }
    }

    public void UpdateNoScenariosText()
    {
        // With no lane selected, the text keeps its state. Otherwise it shows whenever the lane is
        // empty or the dispatcher is not authorized.
        if (CurrentLane == null) return;
        if (this.ScenarioJournal[CurrentLane].Count > 0 && DispatcherListManager.Instance.isAuthorized)
        {
            NoScenariosText.SetActive(false);
        }
        else
        {
            NoScenariosText.SetActive(true);
        }
    }

}
