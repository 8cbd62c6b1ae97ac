using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using MaterialUI;

/// <summary>
/// Обработчик интерфейса
/// </summary>
public class TransactionManager : MonoBehaviour
{
    /// <summary>
    /// Стандартный текст для каждого поля информации о транзакции
    /// </summary>
    static string START_PAYMENT_DT_TEXT = "Дата и время въезда: ";
    static string PAYMENT_TIME_TEXT = "Время нахождения на полосе: ";
    static string PRECLASS_TEXT = "Класс ТС на въезде: ";
    static string PAYCLASS_TEXT = "Класс ТС на оплате: ";
    static string FARE_TEXT = "Тариф: ";
    static string GRNZ_TEXT = "Гос. регистрационный знак (ГРНЗ): ";
    static string GRNZ_UNDEFINED_TEXT = "Номер ГРНЗ не определен";
    static string TERMINAL_TEXT = "Терминал оплаты: ";
    static string TERMINAL_UNDEFINED_TEXT = "<не определен>";
    static string MOP_TYPE_TEXT = "Способ оплаты: ";
    static string MOP_TYPE_UNDEFINED_TEXT = "<не определен>";
    static string TRANSPONDER_NUMBER_TEMPLATE_TEXT = "Номер транспондера: ";
    static string TRANSPONDER_NUMBER_UNDEFINED_TEXT = "<не определен>";

    /// <summary>
    /// Хранит текущие транзакции. Каждая транзакция берется по id полосы.
    /// </summary>
    public Dictionary<string, Transaction> TransactionDict;

    /// <summary>
    /// Инстанс TransactionManager
    /// </summary>
    public static TransactionManager Instance { get; private set; }

    /// <summary>
    /// Текст надписи "Нет транзакций для этой полосы", объект надписи
    /// </summary>
    [SerializeField]
    private GameObject LineIsEmptyText;

    /// <summary>
    /// Кнопка "Сдать ТС", объект кнопки
    /// </summary>
    [SerializeField]
    private GameObject ReleaseTSButton;

    /// <summary>
    /// Кнопка "Удалить ТС", объект кнопки
    /// </summary>
    [SerializeField]
    private GameObject DeleteTSButton;

    /// <summary>
    /// Кнопка "Добавить ТС", объект кнопки
    /// </summary>
    [SerializeField]
    private GameObject AddVehicleButton;

    /// <summary>
    /// Класс 1
    /// </summary>
    [SerializeField]
    private Sprite CarClassIcon_1;

    /// <summary>
    /// Класс 2
    /// </summary>
    [SerializeField]
    private Sprite CarClassIcon_2;

    /// <summary>
    /// Класс 3
    /// </summary>
    [SerializeField]
    private Sprite CarClassIcon_3;

    /// <summary>
    /// Класс 4
    /// </summary>
    [SerializeField]
    private Sprite CarClassIcon_4;

    //Элементы журнала

    /// <summary>
    /// Дата и время въезда, текст
    /// </summary>
    [SerializeField]
    private Text EntryTime_text;


    /// <summary>
    /// Время нахождения на полосе, текст
    /// </summary>
    [SerializeField]
    private Text TimeOnLane_text;

    /// <summary>
    /// Рассчитанный предварительный класс, объект строки журнала
    /// </summary>
    [SerializeField]
    private GameObject RecognisedClass;

    /// <summary>
    /// Рассчитанный предварительный класс, текст
    /// </summary>
    [SerializeField]
    private Text RecognisedClass_text;

    /// <summary>
    /// Рассчитанный предварительный класс, объект иконки
    /// </summary>
    [SerializeField]
    private Image RecognisedClass_icon;

    /// <summary>
    /// Класс оплаты ТС, объект строки журнала
    /// </summary>
    [SerializeField]
    private JournalElement PayClass_JE;
    [SerializeField]
    private JournalElement PayClass_JE_2;


    /// <summary>
    /// Класс оплаты ТС, кнопка "Отмена"
    /// </summary>
    [SerializeField]
    private Button PayClass_button_return;
    [SerializeField]
    private Button PayClass_button_return_2;

    /// <summary>
    /// Класс оплаты ТС, текст первой строки строки,
    /// по умолчанию отображает рассчитанный класс и принимает значение переопределенного
    /// </summary>
    [SerializeField]
    private Text PayClass_upperText;
    [SerializeField]
    private Text PayClass_upperText_2;

    /// <summary>
    /// Класс оплаты ТС, текст второй строки строки
    /// </summary>
    [SerializeField]
    private Text PayClass_lowerText;
    [SerializeField]
    private Text PayClass_lowerText_2;

    /// <summary>
    /// Контейнер с кнопками для переопределения классов
    /// </summary>
    [SerializeField]
    private GameObject PayClass_classContainer;

    /// <summary>
    /// Предыдущее значение класса оплаты
    /// </summary>
    public string PayClass_Changed = "";

    /// <summary>
    /// Предыдущее значение переопределенного класса;
    /// для упрощения алгоритма сдачи ТС
    /// </summary>
    public string PayClass_oldNumber = "";

    /// <summary>
    /// Флаг, показывающий, вносились ли изменения в поле с классом
    /// </summary>
    public bool PayClass_IsChanged;

    /// <summary>
    /// Иконки классов, cyan
    /// </summary>
    [SerializeField]
    private Sprite PayClass_class1_cyan;
    [SerializeField]
    private Sprite PayClass_class2_cyan;
    [SerializeField]
    private Sprite PayClass_class3_cyan;
    [SerializeField]
    private Sprite PayClass_class4_cyan;

    /// <summary>
    /// Иконки классов, серый
    /// </summary>
    [SerializeField]
    private Sprite PayClass_class1_gray;
    [SerializeField]
    private Sprite PayClass_class2_gray;
    [SerializeField]
    private Sprite PayClass_class3_gray;
    [SerializeField]
    private Sprite PayClass_class4_gray;

    /// <summary>
    /// Поля с иконками классов
    /// </summary>
    [SerializeField]
    private Image PayClass_class1_image;
    [SerializeField]
    private Image PayClass_class2_image;
    [SerializeField]
    private Image PayClass_class3_image;
    [SerializeField]
    private Image PayClass_class4_image;

    [SerializeField]
    private Sprite PayClass_class1_cyan_2;
    [SerializeField]
    private Sprite PayClass_class2_cyan_2;

    [SerializeField]
    private Sprite PayClass_class1_gray_2;
    [SerializeField]
    private Sprite PayClass_class2_gray_2;

    [SerializeField]
    private Image PayClass_class1_image_2;
    [SerializeField]
    private Image PayClass_class2_image_2;

    /// <summary>
    /// Поле с иконкой класса
    /// </summary>
    [SerializeField]
    private Image PayClass_icon;
    [SerializeField]
    private Image PayClass_icon_2;
    /// <summary>
    /// Сообщение для переопределения класса
    /// </summary>
    private claimedClass msg;

    /// <summary>
    /// Ставка оплаты (тариф и тариф для включения в транзакцию)
    /// </summary>
    [SerializeField]
    private Text Tariff_text;

    /// <summary>
    /// ГРНЗ, объект строки журнала
    /// </summary>
    [SerializeField]
    private JournalElement GRNZ_JE;

    /// <summary>
    /// ГРНЗ, кнопка отмена
    /// </summary>
    [SerializeField]
    private Button GRNZ_button_return;

    /// <summary>
    /// ГРНЗ, текст первой строки строки журнала
    /// </summary>
    [SerializeField]
    private Text GRNZ_upperText;

    /// <summary>
    /// ГРНЗ, текст второй строки строки журнала, отображает предыдущее значение
    /// </summary>
    [SerializeField]
    private Text GRNZ_lowerText;

    /// <summary>
    /// ГРНЗ, поле ввода
    /// </summary>
    [SerializeField]
    private InputField GRNZ_inputField;

    /// <summary>
    /// Флаг, показывающий, вносились ли изменения в поле с переопределением ГРНЗ
    /// </summary>
    private bool GRNZ_IsChanged;

    /// <summary>
    /// Предыдущее значение ГРНЗ 
    /// , чтобы подтверждать только изменения
    /// </summary>
    private string GRNZ_Changed = "";

    /// <summary>
    /// Номер транспондера, объект строки журнала
    /// </summary>
    [SerializeField]
    private JournalElement TransponderNumber_JE;

    /// <summary>
    /// Транспондер, кнопка отмена
    /// </summary>
    [SerializeField]
    private Button TransponderNumber_button_return;

    /// <summary>
    /// Транспондер, текст первой строки строки журнала
    /// </summary>
    [SerializeField]
    private Text TransponderNumber_upperText;

    /// <summary>
    /// Трансондер, текст второй строки строки журнала, отображает предыдущее значение
    /// </summary>
    [SerializeField]
    private Text TransponderNumber_lowerText;

    /// <summary>
    /// Транспондер, поле ввода
    /// </summary>
    [SerializeField]
    private InputField TransponderNumber_inputField;

    /// <summary>
    /// Флаг, показывающий, вносились ли изменения в поле с переопределением транспондера
    /// </summary>
    private bool TransponderNumber_IsChanged;

    /// <summary>
    /// Предыдущее значение транспондера 
    /// , чтобы подтверждать только изменения
    /// </summary>
    private string TransponderNumber_Changed = "";

    /// <summary>
    /// Контейнер для полей с транспондером и ГРНЗ
    /// </summary>
    [SerializeField]
    private GameObject PaymentType;

    /// <summary>
    /// Текст типа оплаты
    /// </summary>
    [SerializeField]
    private Text PaymentType_text;

    /// <summary>
    /// Льгота, объект строки журнала
    /// </summary>
    [SerializeField]
    private JournalElement Cathegory_JE;

    /// <summary>
    /// Льгота, кнопка отмена
    /// </summary>
    [SerializeField]
    private Button Cathegory_button_return;

    /// <summary>
    /// Льгота, текст первой строки строки журнала, отображает предыдущее значение
    /// </summary>
    [SerializeField]
    private Text Cathegory_upperText;

    /// <summary>
    /// Флаг, показывающий, вносились ли изменения в поле со льготой
    /// </summary>
    private bool Cathegory_IsChanged;

    /// <summary>
    /// Предыдущее значение льготы (1 - исключительно, 2 - одновременно с другой льготой), 
    /// чтобы подтверждать только изменения
    /// </summary>
    private int Cathegory_Changed;

    /// <summary>
    /// Поле текста с ошибкой, полученной от СС
    /// </summary>
    public GameObject ErrorMsgScenarioField;

    /// <summary>
    /// Текст с ошибкой, полученной от СС
    /// </summary>
    public Text ErrorMsgScenarioFieldText;

    /// <summary>
    /// Поле текста с ошибкой
    /// </summary>
    public GameObject ErrorMsgField;

    /// <summary>
    /// Текст с ошибкой
    /// </summary>
    public Text ErrorMsgFieldText;

    /// <summary>
    /// Родитель для полей с информацией о транзакции
    /// </summary>
    [SerializeField]
    private GameObject TransactionFields;

    /// <summary>
    /// Указывает модель классификации, которая используется на текущей плазе.
    /// </summary>
    private int class_model;

    /// <summary>
    /// При инициализации устанавливаются значения для переменных,
    /// а также вызывается Coroutine для вывода времени нахождения на полосе в журнал
    /// </summary>
    private void Awake()
    {
        TransactionDict = new Dictionary<string, Transaction>();
        Instance = this;
        msg = new claimedClass();
        StartCoroutine(TimeOnLaneUpdater());
    }

    public void SetVehicleClassificationModel(int model)
    {
        class_model = model;
        if (model == 1) { }
        else if (model == 2)
        {
            PayClass_JE.gameObject.SetActive(false);
            PayClass_JE_2.gameObject.SetActive(true);
            PayClass_JE = PayClass_JE_2;
            PayClass_button_return = PayClass_button_return_2;
            PayClass_upperText = PayClass_upperText_2;
            PayClass_lowerText = PayClass_lowerText_2;
            PayClass_icon = PayClass_icon_2;
            RecognisedClass.SetActive(false);
        }
    }

    /// <summary>
    /// Устанавливается значения по умолчанию для всех элементов интерфейса, связанных с журналом
    /// </summary>
    private void SetTransactionDefault()
    {
        PayClass_JE.CloseHard();
        PayClass_lowerText.gameObject.SetActive(false);
        PayClass_button_return.gameObject.SetActive(false);
        PayClass_upperText.color = State.COLOR_BLACK;
        PayClass_IsChanged = false;
        PayClass_Changed = "";
        PayClass_oldNumber = "";

        GRNZ_JE.CloseHard();
        GRNZ_inputField.text = "";
        GRNZ_lowerText.gameObject.SetActive(false);
        GRNZ_button_return.gameObject.SetActive(false);
        GRNZ_upperText.color = State.COLOR_BLACK;
        GRNZ_IsChanged = false;
        GRNZ_Changed = "";
        GRNZ_JE.gameObject.SetActive(false);

        TransponderNumber_JE.CloseHard();
        SetButtonActiveState(TransponderNumber_JE.btn.gameObject, true);
        TransponderNumber_inputField.text = "";
        TransponderNumber_lowerText.text = "";
        TransponderNumber_lowerText.gameObject.SetActive(false);
        TransponderNumber_button_return.gameObject.SetActive(false);
        TransponderNumber_upperText.color = State.COLOR_BLACK;
        SetTextUncrossed(TransponderNumber_upperText);
        TransponderNumber_IsChanged = false;
        TransponderNumber_Changed = "";
        TransponderNumber_JE.gameObject.SetActive(true);

        Cathegory_JE.CloseHard();
        SetButtonActiveState(Cathegory_JE.btn.gameObject, true);
        Cathegory_button_return.gameObject.SetActive(false);
        Cathegory_upperText.color = State.COLOR_GRAY;
        Cathegory_upperText.text = "<нет>";
        Cathegory_IsChanged = false;
        Cathegory_Changed = 0;

        ErrorMsgScenarioField.SetActive(false);
        ErrorMsgField.SetActive(false);

        UpdateReleaseTSButton();
    }

    /// <summary>
    /// Устанавливается транзакция для текущей полосы
    /// </summary>
    /// <param name="id">id полосы</param>
    /// <param name="isChangable">Можно ли изменить класс ТС на оплате</param>
    public void SetUpTransactionByLaneId(string id, bool isChangable)
    {
        PayClass_oldNumber = "";
        SetLineEmpty();

        if (TransactionDict.ContainsKey(id) && TransactionDict[id].isEmpty == false)
        {
            SetTransactionDefault();
            SetTransaction(TransactionDict[id]);
        }

        SetButtonActiveState(PayClass_JE.gameObject, isChangable);
        SetButtonActiveState(TransponderNumber_JE.gameObject, isChangable);
        SetButtonActiveState(Cathegory_JE.gameObject, isChangable);
    }

    /// <summary>
    /// Обновляется транзакция для определённой полосы (id передается)
    /// </summary>
    /// <param name="_errorMsg">новое значение errorMsg</param>
    /// <param name="lane_id">id полосы</param>
    /// <param name="_vehicle_uuid">новое значение vehicle_uuid</param>
    /// <param name="_start_payment_dt">новое значение start_payment_dt</param>
    /// <param name="_pre_class">новое значение pre_class</param>
    /// <param name="_v_class">новое значение vehicle_class</param>
    /// <param name="_fare">новое значение fare</param>
    /// <param name="_fare_name">новое значение fare_name</param>
    /// <param name="_device">новое значение device</param>
    /// <param name="_pan">новое значение pan</param>
    /// <param name="_mop_type">новое значение mop_type</param>
    /// <param name="_grnz">новое значение grnz</param>
    /// <param name="_receipt">новое значение receipt</param>
    /// <param name="_bk">новое значение bk</param>
    /// <param name="_csc">новое значение csc</param>
    /// <param name="_isEmpty"> новое значение isEmpty</param>
    public void UpdateLaneTransaction(string _errorMsg, string lane_id, string _vehicle_uuid, string _start_payment_dt, string _pre_class, string _v_class, string _fare, string _fare_name, string _device, string _mop_type, bool _isEmpty, string _pan = "", string _grnz = "", string _receipt = "", string _bk = "", string _csc = "")
    {
        if (!TransactionDict.ContainsKey(lane_id))
        {
            TransactionDict.Add(lane_id, new Transaction());
            Logger.Log("INFO", DateTime.Now.ToString(new CultureInfo("ru-RU")), "Application", "UIManager.cs", $"Lane was registered in TransactionManager with LaneID: {lane_id}");
        }

        bool isTSChanged = TransactionDict[lane_id].vehicle_uuid != _vehicle_uuid;

        TransactionDict[lane_id].errorMsg = _errorMsg;
        TransactionDict[lane_id].vehicle_uuid = _vehicle_uuid;
        TransactionDict[lane_id].start_payment_dt = _start_payment_dt;
        TransactionDict[lane_id].pre_class = _pre_class;
        TransactionDict[lane_id].v_class = _v_class;
        TransactionDict[lane_id].fare = _fare;
        TransactionDict[lane_id].fare_name = _fare_name;
        TransactionDict[lane_id].device = _device;
        if (isTSChanged || _mop_type != "")
            TransactionDict[lane_id].mop_type = _mop_type;
        if (isTSChanged && _grnz == string.Empty)
            TransactionDict[lane_id].grnz = TRANSPONDER_NUMBER_UNDEFINED_TEXT;
        else if (_grnz != string.Empty)
            TransactionDict[lane_id].grnz = _grnz;
        if (isTSChanged && _pan == string.Empty)
            TransactionDict[lane_id].pan = TRANSPONDER_NUMBER_UNDEFINED_TEXT;
        else if (_pan != string.Empty)
            TransactionDict[lane_id].pan = _pan;
        if (isTSChanged || _receipt != "")
            TransactionDict[lane_id].receipt = _receipt;
        if (isTSChanged || _bk != "")
            TransactionDict[lane_id].bk = _bk;
        if (isTSChanged || _csc != "")
            TransactionDict[lane_id].csc = _csc;
        TransactionDict[lane_id].isEmpty = _isEmpty;

        if (UIManager.Instance.CurrentLane == lane_id)
        {
            if (isTSChanged)
                SetTransactionDefault();
            SetTransaction(TransactionDict[lane_id]);
        }
    }

    /// <summary>
    /// Показывает журнал с данными транзакции
    /// </summary>
    /// <param name="tr">транзакция</param>
    public void SetTransaction(Transaction tr)
    {
        LineIsEmptyText.SetActive(false);
        TransactionFields.SetActive(true);
        AddVehicleButton.SetActive(false);
        DeleteTSButton.SetActive(true);

        string start_payment_dt_parsrd = DateTime.Parse(tr.start_payment_dt).ToString("M") + ", " + DateTime.Parse(tr.start_payment_dt).ToString("T");
        EntryTime_text.text = START_PAYMENT_DT_TEXT + start_payment_dt_parsrd;
        TimeOnLane_text.text = PAYMENT_TIME_TEXT + tr.time_on_lane;

        UpdateSelectedClass(tr.v_class);
        if (RecognisedClass.activeSelf == true)
            RecognisedClass_text.text = PRECLASS_TEXT + tr.pre_class;
        if (PayClass_IsChanged)
            PayClass_upperText.text = PAYCLASS_TEXT + PayClass_oldNumber;
        else
        {
            PayClass_upperText.text = PAYCLASS_TEXT + tr.v_class;
            PayClass_oldNumber = tr.v_class;
        }
        Tariff_text.text = FARE_TEXT + tr.fare_name;

        //Виджет "Способ оплаты"

        if (tr.mop_type == string.Empty)
        {
            PaymentType.SetActive(false);
            GRNZ_JE.gameObject.SetActive(false);
            TransponderNumber_JE.gameObject.SetActive(true);
        }
        else
        {
            PaymentType.SetActive(true);
            PaymentType_text.text = MOP_TYPE_TEXT + tr.mop_type;
        }

        if(tr.pan == null || tr.pan == string.Empty)
        {
            TransponderNumber_upperText.text = TRANSPONDER_NUMBER_UNDEFINED_TEXT;
        }
        else
        {
            TransponderNumber_upperText.text = TRANSPONDER_NUMBER_TEMPLATE_TEXT + tr.pan;
        }

        switch (tr.mop_type)
        {
            case "OBU":
                {
                    //Родитель для полей с транспондером и ГРНЗ
                    GRNZ_JE.gameObject.SetActive(false);
                    TransponderNumber_JE.gameObject.SetActive(true);

                    // Добавлена проверка на null, т.к. при перезагрузке данные не приходят, 
                    // а сразу создается заполненная переменная список tr.
                    if (tr.pan == null || tr.pan == string.Empty)
                    {
                        TransponderNumber_upperText.text = TRANSPONDER_NUMBER_UNDEFINED_TEXT;
                    }
                    else
                    {
                        TransponderNumber_upperText.text = TRANSPONDER_NUMBER_TEMPLATE_TEXT + tr.pan;
                    }
                    break;
                }
            case "CASH":
                {
                    //Родитель для полей с транспондером и ГРНЗ
                    GRNZ_JE.gameObject.SetActive(false);
                    TransponderNumber_JE.gameObject.SetActive(true);
                    break;
                }
            case "CARD":
                {
                    //Родитель для полей с транспондером и ГРНЗ
                    GRNZ_JE.gameObject.SetActive(false);
                    TransponderNumber_JE.gameObject.SetActive(true);
                    break;
                }
            case "CSC":
                {
                    //Родитель для полей с транспондером и ГРНЗ
                    GRNZ_JE.gameObject.SetActive(false);
                    TransponderNumber_JE.gameObject.SetActive(true);
                    break;
                }
            case "GRNZ":
                {
                    // Родитель для полей с транспондером и ГРНЗ
                    TransponderNumber_JE.gameObject.SetActive(true);
                    GRNZ_JE.gameObject.SetActive(true);

                    // Добавлена проверка на null, т.к. при перезагрузке данные не приходят, 
                    // а сразу создается заполненная переменная список tr.
                    if (tr.grnz == null || tr.grnz == string.Empty)
                    {
                        GRNZ_upperText.text = GRNZ_UNDEFINED_TEXT;
                    }
                    else
                    {
                        GRNZ_upperText.text = GRNZ_TEXT + tr.grnz;
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }

        if (tr.errorMsg != "")
        {
            ErrorMsgField.SetActive(true);
            ErrorMsgFieldText.text = tr.errorMsg;
        }
        else
        {
            ErrorMsgField.SetActive(false);
        }
    }

    /// <summary>
    /// Полоса пустая, журнал неактивен, на экран выводится соотвествующее сообщение
    /// </summary>
    public void SetLineEmpty()
    {
        TransactionFields.SetActive(false);
        LineIsEmptyText.SetActive(true);
        DeleteTSButton.SetActive(false);
        ReleaseTSButton.SetActive(false);
        AddVehicleButton.SetActive(ScenarioManager.Instance.IsScenarioExist("ADD_VEHICLE") && DispatcherListManager.Instance.isAuthorized);
    }

    /// <summary>
    /// Вывод времени нахождения на полосе в журнал
    /// </summary>
    /// <returns></returns>
    private IEnumerator TimeOnLaneUpdater()
    {
        while (true)
        {
            foreach (var item in TransactionDict)
            {
                if (item.Value.start_payment_dt != "")
                {
                    item.Value.time_on_lane = "";
                    TimeSpan ts = DateTime.Now.Subtract(DateTime.Parse(item.Value.start_payment_dt)); 
                    if ((int)ts.TotalHours != 0) item.Value.time_on_lane = ((int)ts.TotalHours).ToString() + " ч ";
                    if (ts.Minutes != 0) item.Value.time_on_lane += ts.Minutes.ToString() + " мин ";
                    item.Value.time_on_lane += ts.Seconds.ToString() + " сек";

                    if (item.Key == UIManager.Instance.CurrentLane)
                    {
                        TimeOnLane_text.text = PAYMENT_TIME_TEXT + item.Value.time_on_lane;
                    }
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// При нажатии на кнопку с полем класса оплаты 
    /// открывается журнал
    /// , закрываются остальные журналы, которые мешают
    /// </summary>
    public void OnClickPayClassButton()
    {
        if (!PayClass_JE.isOpen)
        {
            if (GRNZ_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(GRNZ_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (TransponderNumber_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(TransponderNumber_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (Cathegory_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(Cathegory_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
        }
    }

    /// <summary>
    /// Кнопка, открывающий список с классами (кнопками, с помощью которых можно переопределить класс)
    /// </summary>
    public void OnClickChangePayClassTypeButton()
    {
        PayClass_JE.SetExpanded(true);
        StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(PayClass_JE, State.JOURNAL_ELEMENT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
        PayClass_upperText.color = State.COLOR_GRAY;
        SetTextCrossed(PayClass_upperText);
        PayClass_lowerText.text = "Класс переопределен: " + PayClass_Changed;
        UpdateSelectedClass(PayClass_Changed);
        PayClass_lowerText.gameObject.SetActive(true);
        PayClass_button_return.gameObject.SetActive(true);
        PayClass_IsChanged = true;
        UpdateReleaseTSButton();
    }
    /// <summary>
    /// Сброс переопределения класса оплаты
    /// Значения в полях и журнале устанавливаются в значения по умолчанию
    /// </summary>
    public void OnClickPayClassReturnButton()
    {
        PayClass_JE.CloseHard();
        PayClass_upperText.color = State.COLOR_BLACK;
        SetTextUncrossed(PayClass_upperText);
        PayClass_lowerText.gameObject.SetActive(false);
        PayClass_button_return.gameObject.SetActive(false);
        UpdateSelectedClass(PayClass_oldNumber);
        PayClass_IsChanged = false;
        PayClass_Changed = "0";
        UpdateReleaseTSButton();
    }

    /// <summary>
    /// При нажатии на поле со льготой журнал открывается
    /// , закрываются остальные журналы, которые мешают
    /// </summary>
    public void OnClickCathegoryButton()
    {
        if (!Cathegory_JE.isOpen)
        {
            if (GRNZ_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(GRNZ_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (TransponderNumber_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(TransponderNumber_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (PayClass_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(PayClass_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
        }
    }
    /// <summary>
    /// В соотвествии с выбранной льготой (1 - исключительно, 2 - одновременно с другой льготой), 
    /// вывод необходимой информации
    /// </summary>
    /// <param name="number">льгота</param>
    public void OnClickChangeCathegoryButton(int number)
    {
        StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(Cathegory_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
        Cathegory_upperText.color = State.COLOR_CYAN;
        Cathegory_upperText.text = "разрешен";
        Cathegory_Changed = number;
        Cathegory_button_return.gameObject.SetActive(true);
        Cathegory_IsChanged = true;
        SetButtonActiveState(TransponderNumber_JE.btn.gameObject, false);
        UpdateReleaseTSButton();
    }
    /// <summary>
    /// Сброс переопределения льготы
    /// Значения в полях и журнале устанавливаются в значения по умолчанию
    /// </summary>
    public void OnClickCathegoryReturnButton()
    {
        Cathegory_JE.CloseHard();
        Cathegory_upperText.color = State.COLOR_GRAY;
        Cathegory_upperText.text = "<нет>";
        Cathegory_button_return.gameObject.SetActive(false);
        Cathegory_Changed = 0;
        Cathegory_IsChanged = false;
        SetButtonActiveState(TransponderNumber_JE.btn.gameObject, true);
        UpdateReleaseTSButton();
    }

    /// <summary>
    /// При нажатии на поле с ГРНЗ журнал открывается
    /// , закрываются остальные журналы, которые мешают
    /// </summary>
    public void OnClickGRNZButton()
    {
        if (!GRNZ_JE.isOpen)
        {
            if (PayClass_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(PayClass_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (TransponderNumber_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(TransponderNumber_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (Cathegory_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(Cathegory_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));

            Invoke("SelectGRNZInputField", 0.2f);
        }
    }
    /// <summary>
    /// Подсвечивает поле ввода ГРНЗ
    /// Немного задержано, чтобы сработало, когда поле ввода окажется зажатой клавиатурой
    /// </summary>
    void SelectGRNZInputField()
    {
        GRNZ_inputField.Select();
    }

    /// <summary>
    /// При нажатии на кнопку "Подтвердить ГРНЗ"
    /// изменить значения в строках журнала на введенные,
    /// показать кнопку "Сдать ТС"
    /// </summary>
    public void OnClickChangeGRNZButton()
    {
        GRNZ_upperText.color = State.COLOR_GRAY;
        SetTextCrossed(GRNZ_upperText);
        GRNZ_lowerText.text = GRNZ_TEXT + GRNZ_inputField.text;
        GRNZ_Changed = GRNZ_inputField.text;
        GRNZ_lowerText.gameObject.SetActive(true);
        GRNZ_inputField.text = "";
        GRNZ_button_return.gameObject.SetActive(true);
        GRNZ_JE.SetExpanded(true);
        StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(GRNZ_JE, State.JOURNAL_ELEMENT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
        GRNZ_IsChanged = true;
        UpdateReleaseTSButton();
    }
    /// <summary>
    /// При нажатии на кнопку "Отмена изменения ГРНЗ"
    /// изменить значения в строках журнала на сохраненные/по умолчанию,
    /// скрыть кнопку "Сдать ТС" при условии, что не было сделано переопределение другого элемента с помощью кнопки "Сдать ТС"
    /// </summary>
    public void OnClickGRNZReturnButton()
    {
        GRNZ_upperText.color = State.COLOR_BLACK;
        SetTextUncrossed(GRNZ_upperText);
        GRNZ_lowerText.gameObject.SetActive(false);
        GRNZ_inputField.text = "";
        GRNZ_JE.CloseHard();
        GRNZ_button_return.gameObject.SetActive(false);
        GRNZ_IsChanged = false;
        GRNZ_Changed = "";
        UpdateReleaseTSButton();
    }

    /// <summary>
    /// Реакция на ввод ГРНЗ в поле либо с помощью клавиатуры, либо с помощью сканера штриих-кодов
    /// </summary>
    public void OnGRNZChanged()
    {
        if (GRNZ_inputField.text.Length > 1) // защита от случая, когда значение только с одного символа и после его удаления ничего нет (в массив отправляется [-1])
            if ((GRNZ_inputField.text[GRNZ_inputField.text.Length - 1] == '\r') || (GRNZ_inputField.text[GRNZ_inputField.text.Length - 1] == '\n')) // такой код символа отправляет сканнер после кода штрихкода
            {
                GRNZ_inputField.text = GRNZ_inputField.text.Remove(GRNZ_inputField.text.Length - 1);
                OnClickChangeGRNZButton();
            }
    }

    /// <summary>
    /// При нажатии на поле с транспондером журнал открывается
    /// , закрываются остальные журналы, которые мешают
    /// </summary>
    public void OnClickTransponderNumberButton()
    {
        if (!TransponderNumber_JE.isOpen)
        {
            if (PayClass_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(PayClass_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (GRNZ_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(GRNZ_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            if (Cathegory_JE.isOpen) StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(Cathegory_JE, State.JOURNAL_ELEMENT_NOT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
            Invoke("SelectTransponderInputField", 0.2f);
        }
    }
    /// <summary>
    /// Подсвечивает поле ввода транспондера
    /// Немного задержано, чтобы сработало, когда поле ввода окажется зажатой клавиатурой
    /// </summary>
    void SelectTransponderInputField()
    {
        TransponderNumber_inputField.Select();
    }

    /// <summary>
    /// При нажатии на кнопку "Подтвердить транспондер"
    /// изменить значения в строках журнала на введенные,
    /// показать кнопку "Сдать ТС"
    /// </summary>
    public void OnClickChangeTransponderNumberButton()
    {
        TransponderNumber_upperText.color = State.COLOR_GRAY;
        SetTextCrossed(TransponderNumber_upperText);
        TransponderNumber_lowerText.text = TRANSPONDER_NUMBER_TEMPLATE_TEXT + TransponderNumber_inputField.text;
        TransponderNumber_Changed = TransponderNumber_inputField.text;
        TransponderNumber_lowerText.gameObject.SetActive(true);
        TransponderNumber_inputField.text = "";
        TransponderNumber_button_return.gameObject.SetActive(true);
        TransponderNumber_JE.SetExpanded(true);
        StartCoroutine(JournalCoroutines.Instance.OpenCloseJournalElement(TransponderNumber_JE, State.JOURNAL_ELEMENT_EXPANDED, State.JOURNAL_ELEMENT_OPENED, 7));
        TransponderNumber_IsChanged = true;
        SetButtonActiveState(Cathegory_JE.btn.gameObject, false);
        UpdateReleaseTSButton();
    }
    /// <summary>
    /// При нажатии на кнопку "Отмена изменения транспондера"
    /// изменить значения в строках журнала на сохраненные/по умолчанию,
    /// скрыть кнопку "Сдать ТС" при условии, что не было сделано переопределение другого элемента с помощью кнопки "Сдать ТС"
    /// </summary>
    public void OnClickTransponderNumberReturnButton(bool sendMessage)
    {
        TransponderNumber_upperText.color = State.COLOR_BLACK;
        SetTextUncrossed(TransponderNumber_upperText);
        TransponderNumber_lowerText.gameObject.SetActive(false);
        TransponderNumber_inputField.text = "";
        TransponderNumber_JE.CloseHard();
        TransponderNumber_button_return.gameObject.SetActive(false);
        TransponderNumber_IsChanged = false;
        TransponderNumber_Changed = "";
        SetButtonActiveState(Cathegory_JE.btn.gameObject, true);
        UpdateReleaseTSButton();
    }

    /// <summary>
    /// Реакция на ввод номера транспондера в поле либо с помощью клавиатуры, либо с помощью сканера штриих-кодов
    /// </summary>
    public void OnTransponderNumberChanged()
    {
        if (TransponderNumber_inputField.text.Length > 1) // защита от случая, когда значение только с одного символа и после его удаления ничего нет (в массив отправляется [-1])
            if ((TransponderNumber_inputField.text[TransponderNumber_inputField.text.Length - 1] == '\r') || (TransponderNumber_inputField.text[TransponderNumber_inputField.text.Length - 1] == '\n')) // такой код символа отправляет сканнер после кода штрихкода
            {
                TransponderNumber_inputField.text = TransponderNumber_inputField.text.Remove(TransponderNumber_inputField.text.Length - 1);
                OnClickChangeTransponderNumberButton();
            }
    }

    /// <summary>
    /// При нажатии на кнопку "Сдать ТС" под журналом запускается сценарий с json сообщением
    /// (класс, льгота и номер транспондера)
    /// </summary>
    public void OnClickReleaseTSButton()
    {
        string laneID = UIManager.Instance.CurrentLane;
        ChangeTransactionMessage jsonMessage = new ChangeTransactionMessage();
        jsonMessage.claimed_class = PayClass_Changed == "" ? 0 : int.Parse(PayClass_Changed);
        jsonMessage.exempt_user = Cathegory_Changed == 0 ? 0 : Cathegory_Changed;
        if (TransponderNumber_inputField.text != "")
        {
            jsonMessage.pan = TransponderNumber_inputField.text;
            TransponderNumber_lowerText.text = jsonMessage.pan;
        }
        else
            jsonMessage.pan = TransponderNumber_Changed == string.Empty ? "0" : TransponderNumber_Changed;
        string jsonString = JsonUtility.ToJson(jsonMessage);
        Debug.Log(jsonString);
        MessageController.Instance.RunScenario("NULL", laneID, "PUSH_TRANSACTION", DispatcherListManager.Instance.authorizedDispatcherID, ScenarioManager.Instance.ScenarioJournal[laneID].Find(x => x.scenarioName == "PUSH_TRANSACTION").uuID, jsonString);
    }

    /// <summary>
    /// При нажатии на кнопку "Удалить ТС" под журналом запускается cценарий "Удалить ТС"
    /// </summary>
    public void OnClickDeleteTSButton()
    {
        string lane_id = UIManager.Instance.CurrentLane;
        MessageController.Instance.RunScenario("NULL", lane_id, "DELETE_VEHICLE", DispatcherListManager.Instance.authorizedDispatcherID,
                                                ScenarioManager.Instance.ScenarioJournal[lane_id].Find(x => x.scenarioName == "DELETE_VEHICLE").uuID, "NotEmptyPayload");
    }

    /// <summary>
    /// Обновление выбранной иконки класса в соотвествии с полученными данными
    /// </summary>
    /// <param name="number">номер класса</param>
    private void UpdateSelectedClass(string number)
    {
        switch (number)
        {
            case "1":
                {
                    SetClassIconsGray();
                    if (class_model == 2) // Для Ганновера
                    {
                        PayClass_icon.sprite = PayClass_class1_cyan_2;
                        PayClass_class1_image_2.sprite = PayClass_class1_cyan;
                    }
                    else
                    {
                        // для постклассификатора
                        PayClass_icon.sprite = CarClassIcon_1;
                        PayClass_class1_image.sprite = PayClass_class1_cyan;
                    }
                    break;
                }

            case "2":
                {
                    SetClassIconsGray();
                    if (class_model == 2) // Для Ганновера
                    {
                        PayClass_icon.sprite = PayClass_class2_cyan_2;
                        PayClass_class2_image_2.sprite = PayClass_class2_cyan;
                    }
                    else
                    {
                        // для постклассификатора
                        PayClass_icon.sprite = CarClassIcon_2;
                        PayClass_class2_image.sprite = PayClass_class2_cyan;
                    }
                    break;
                }

            case "3":
                {
                    SetClassIconsGray();
                    PayClass_icon.sprite = CarClassIcon_3;
                    PayClass_class3_image.sprite = PayClass_class3_cyan;
                    break;
                }

            case "4":
                {
                    SetClassIconsGray();
                    PayClass_icon.sprite = CarClassIcon_4;
                    PayClass_class4_image.sprite = PayClass_class4_cyan;
                    break;
                }
        }
    }

    /// <summary>
    /// Обновление всех иконок классов в списке для переопределения
    /// </summary>
    private void SetClassIconsGray()
    {
        // Для постклассификатора
        if (class_model == 1)
        {
            PayClass_class1_image.sprite = PayClass_class1_gray;
            PayClass_class2_image.sprite = PayClass_class2_gray;
            PayClass_class3_image.sprite = PayClass_class3_gray;
            PayClass_class4_image.sprite = PayClass_class4_gray;
        }
        // Для Ганновера
        if (class_model == 2)
        {
            PayClass_class1_image_2.sprite = PayClass_class1_gray_2;
            PayClass_class2_image_2.sprite = PayClass_class2_gray_2;
        }
    }

    /// <summary>
    /// Показать или скрыть кнопку "Сдать ТС" в зависимости от наличия переопределенных значений в любом из полей
    /// </summary>
    void UpdateReleaseTSButton()
    {
        if ((GRNZ_IsChanged) || (TransponderNumber_IsChanged) || (Cathegory_IsChanged))
        {
            ReleaseTSButton.SetActive(true);
        }
        else
        {
            ReleaseTSButton.SetActive(false);
        }
    }


    /// <summary>
    /// Зачеркивает текст по-символьно, ставя после каждого символа 822 код в UTF для зачеркивания
    /// </summary>
    /// <param name="txt">поле с текстом для обработки</param>
    private void SetTextCrossed(Text txt)
    {
        StringBuilder sb = new StringBuilder(txt.text.Length * 2);
        foreach (Char c in txt.text)
        {
            sb.Append('̶');
            sb.Append(c);
        }
        sb.Append('̶');
        txt.text = sb.ToString();
    }
    /// <summary>
    /// Убирает зачеркивания текста
    /// </summary>
    /// <param name="txt">поле с текстом для обработки</param>
    private void SetTextUncrossed(Text txt)
    {
        StringBuilder sb = new StringBuilder(txt.text.Length / 2);
        foreach (Char c in txt.text)
        {
            if (c != 822)
                sb.Append(c);
        }
        txt.text = sb.ToString();
    }

    /// <summary>
    /// Выключает или включает кнопку на объекте, задаваемом в виде аргумента
    /// </summary>
    /// <param name="btn">объект, кнопку которого нужно деактивировать или активировать</param>
    private void SetButtonActiveState(GameObject btn, bool state)
    {
        btn.GetComponent<Button>().enabled = state;
        btn.GetComponent<MaterialRipple>().enabled = state;
    }

    /// <summary>
    /// Установка ожидания результата от СС
    /// </summary>
    /// <param name="laneID">полоса</param>
    public void SetReleaseButtonnPending(string laneID)
    {
        TransactionDict[laneID].errorMsgScenario = "";
    }
    /// <summary>
    /// Установка текста ошибки при неуспешном переопределении
    /// </summary>
    /// <param name="laneID">полоса</param>
    /// <param name="errorMsg">ошибка</param>
    public void SetReleaseButtonnDenied(string laneID, string errorMsg)
    {
        TransactionDict[laneID].errorMsgScenario = errorMsg;
        if (UIManager.Instance.CurrentLane == laneID)
        {
            ErrorMsgScenarioField.SetActive(true);
            ErrorMsgScenarioFieldText.text = errorMsg;
        }
    }
    /// <summary>
    /// Установка успешного результата в случае успешного переопределения
    /// </summary>
    /// <param name="laneID">полоса</param>
    public void SetReleaseButtonnSuccess(string laneID)
    {
        TransactionDict[laneID].errorMsgScenario = "";

        if (UIManager.Instance.CurrentLane == laneID)
        {
            ErrorMsgScenarioField.SetActive(false);
            ErrorMsgField.SetActive(false);

            Transaction tr = TransactionDict[laneID];
            if (PayClass_IsChanged)
            {
                PayClass_upperText.text = PAYCLASS_TEXT + PayClass_Changed;
                tr.v_class = PayClass_Changed;
            }
            if (GRNZ_Changed != string.Empty)
            {
                GRNZ_upperText.text = GRNZ_TEXT + GRNZ_Changed;
                tr.grnz = GRNZ_Changed;
            }
            if (TransponderNumber_Changed != string.Empty)
            {
                TransponderNumber_upperText.text = TRANSPONDER_NUMBER_TEMPLATE_TEXT + TransponderNumber_Changed;
                tr.pan = TransponderNumber_Changed;
            }
            SetTransactionDefault();
        }
    }
    /// <summary>
    /// Отправляет json-сообщение с классом 1..4 класса на сервер 
    /// </summary>
    /// <param name="number">класс для переопределения = {1,2,3,4}</param>
    public void SetClass(string number)
    {
        msg.claimed_class = number;
        string jsonString = JsonUtility.ToJson(msg);
        Debug.Log(jsonString);
        PayClass_Changed = number;
        MessageController.Instance.RunScenario("NULL", UIManager.Instance.CurrentLane, "SET_CLASS", DispatcherListManager.Instance.authorizedDispatcherID, ScenarioManager.Instance.ScenarioJournal[UIManager.Instance.CurrentLane].Find(x => x.scenarioName == "SET_CLASS").uuID, jsonString);
    }
}
