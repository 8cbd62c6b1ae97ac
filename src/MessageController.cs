/*
 * Loads exchange names, routing keys and exchange types from an XML config at startup, starts an
 * AMQP connection, and runs a coroutine that keeps it alive. While the client is disconnected, the
 * coroutine shows a panel and reconnects. Once connected, it runs the subscriptions one time and
 * records that in a flag. Incoming messages are dispatched by their "opcode" header to one handler
 * per source, which decodes header bytes as UTF-8 and passes the values to singleton managers for
 * lanes, transactions, scenarios, incidents, passages and dispatchers. Public methods publish
 * requests whose data travels mostly in headers. The screenshot subscription is made per lane by
 * StartFilter and removed by StopFilter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CymaticLabs.Unity3D.Amqp;
using System.Xml;
using System.Text;
using System.IO;
using System.Linq;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Отвечает за обработку входящих сообщений
/// </summary>
public class MessageController : MonoBehaviour
{
    /// <summary>
    /// Путь к конфигу
    /// </summary>
    private string ConfigPath;

    /// <summary>
    /// Имя точки обмена DW Request Exchange
    /// </summary>
    private string DW_RequestExchangeName;

    /// <summary>
    /// Ключ маршрутизации DW Request Exchange
    /// </summary>
    private string DW_RequestExchangeRoutingKey;


    /// <summary>
    /// Имя точки обмена DW, только для подписок на входящие сообщения
    /// </summary>
    private string DW_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена DW, только для подписок на входящие сообщения
    /// </summary>
    private AmqpExchangeTypes DW_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации точки обмена DW, только для подписок на входящие сообщения
    /// </summary>
    private string DW_ResponceExchangeRoutingKey;


    /// <summary>
    /// Имя точки обмена VideoSystem Request Exchange, для получения параметров видеопотоков
    /// </summary>
    private string VideoSystem_RequestExchangeName;

    /// <summary>
    /// Ключ маршрутизации VideoSystem Request Exchange, для получения параметров видеопотоков
    /// </summary>
    private string VideoSystem_RequestExchangeRoutingKey;


    /// <summary>
    /// Имя точки обмена VideoSystem Responce Exchange, только для подписок на входящие сообщения
    /// </summary>
    private string VideoSystem_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена VideoSystem Responce Exchange, только для подписок на входящие сообщения
    /// </summary>
    private AmqpExchangeTypes VideoSystem_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации VideoSystem Responce Exchange, только для подписок на входящие сообщения
    /// </summary>
    private string VideoSystem_ResponceExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена, через которую обрабатываюся Incident события, только подписка
    /// </summary>
    private String IncidentSystem_RequestExchangeName;

    /// <summary>
    /// Ключ маршрутизации точки обмена INCIDENT_System, только подписка
    /// </summary>
    private String IncidentSystem_RequestExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена INCIDENT_System Responce
    /// </summary>
    private string IncidentSystem_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена INCIDENT_System Responce
    /// </summary>
    private AmqpExchangeTypes IncidentSystem_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации INCIDENT_System Responce
    /// </summary>
    private string IncidentSystem_ResponceExchangeRoutingKey;


    /// <summary>
    /// Имя точки обмена WorkFlowEngine Request 
    /// </summary>
    private string WorkFlowEngine_RequestExchangeName;

    /// <summary>
    /// Ключ маршрутизации WorkFlowEngine Request Exchange 
    /// </summary>
    private string WorkFlowEngine_RequestExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена WorkFlowEngine, только для подписок на входящие сообщения
    /// </summary>
    private string WorkFlowEngine_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена WorkFlowEngine, только для подписок на входящие сообщения
    /// </summary>
    private AmqpExchangeTypes WorkFlowEngine_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации точки обмена  WorkFlowEngine, только для подписок на входящие сообщения
    /// </summary>
    private string WorkFlowEngine_ResponceExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена DrivesSystem Request Exchange
    /// </summary>
    private string DrivesSystem_RequestExchangeName;

    /// <summary>
    /// Ключ маршрутизации DrivesSystem Request 
    /// </summary>
    private string DrivesSystem_RequestExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена DrivesSystem Responce 
    /// </summary>
    private string DrivesSystem_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена DrivesSystem Responce Exchange
    /// </summary>
    private AmqpExchangeTypes DrivesSystem_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации  DrivesSystem Responce Exchange 
    /// </summary>
    private string DrivesSystem_ResponceExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена LoginEngine Request 
    /// </summary>
    private string LoginEngine_RequestExchangeName;

    /// <summary>
    /// Ключ маршрутизации LoginEngine Request Exchange 
    /// </summary>
    private string LoginEngine_RequestExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена LoginEngine, только для подписок на входящие сообщения
    /// </summary>
    private string LoginEngine_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена LoginEngine, только для подписок на входящие сообщения
    /// </summary>
    private AmqpExchangeTypes LoginEngine_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации точки обмена LoginEngine, только для подписок на входящие сообщения
    /// </summary>
    private string LoginEngine_ResponceExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена RequestEngine Request, для входящих сообщений
    /// </summary>
    private string RequestEngine_RequestExchangeName;

    /// <summary>
    /// Ключ маршрутизации RequestEngine Request, для входящих сообщений
    /// </summary>
    private string RequestEngine_RequestExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена RequestEngine, только для подписок на входящие сообщения
    /// </summary>
    private string RequestEngine_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена RequestEngine, только для подписок на входящие сообщения
    /// </summary>
    private AmqpExchangeTypes RequestEngine_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации точки обмена RequestEngine, только для подписок на входящие сообщения
    /// </summary>
    private string RequestEngine_ResponceExchangeRoutingKey;

    /// <summary>
    /// Имя точки обмена скриншотов
    /// </summary>
    private string Screenshots_ResponceExchangeName;

    /// <summary>
    /// Тип точки обмена Screenshots, только для подписок на входящие сообщения
    /// </summary>
    private AmqpExchangeTypes Screenshots_ResponceExchangeType;

    /// <summary>
    /// Ключ маршрутизации точки обмена Screenshots, только для подписок на входящие сообщения
    /// </summary>
    private string Screenshots_ResponceExchangeRoutingKey;

    /// <summary>
    /// Подписка на очередь скриншотов
    /// </summary>
    private AmqpExchangeSubscription Screenshots_Subscription;

    /// <summary>
    /// Текущий экземпляр контроллера
    /// </summary>
    public static MessageController Instance { get; private set; }

    /// <summary>
    /// Инициализация
    /// </summary>
    private void Awake()
    {
        // Assigned in Awake so other components can reach this object through Instance from their
        // own Start, because Unity runs Awake on scene objects before any Start. If more than one
        // controller exists, the last one to wake is kept.
        Instance = this;
    }

    /// <summary>
    /// Переводит приложение в оконный режим
    /// </summary>
    /// <param name="fullscreen"></param>
    public void ToggleFullscreen(bool fullscreen)
    {
        // Start calls this once, so the application always begins in windowed mode.
        Screen.fullScreenMode = FullScreenMode.Windowed;
    }

    /// <summary>
    /// Считываем config параметры
    /// </summary>
    private void Start()
    {
        // The no-signal panel is visible from the first frame. It stays up until the connection
        // coroutine sees both a live connection and finished subscriptions.
        ToggleFullscreen(true);
        NoSignalPanel.SetActive(true);
        // Both textures are only initial holders. Texture2D.LoadImage in MessageHandlerScreenshots
        // replaces their size with the size of each decoded image, so 1024x768 is not a limit on
        // incoming frames.
        texAPP = new Texture2D(1024, 768);
        texARM = new Texture2D(1024, 768);
        // The config folder is a sibling of the data folder: the parent of Application.dataPath
        // joined with "Config". In the editor, dataPath is the Assets folder, so the config is
        // looked up in the project root.
        var dataRoot = Directory.GetParent(Application.dataPath).ToString();
        ConfigPath = Path.Combine(dataRoot, "Config");
        XmlDocument doc = new XmlDocument();
        try
        {
            // Each value is read by absolute XPath. A missing node makes SelectSingleNode return
            // null, and the .InnerText access then throws NullReferenceException. Every config
            // failure therefore ends in the single catch below, whichever entry is wrong.
            doc.Load(Path.Combine(ConfigPath, "MicroserviceExchangeConfig.xml"));

            // Request name and routing key are the publish target for this service's requests. The
            // Responce fields are the subscription source used in ConnectToRMQ.
            DW_RequestExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DW/RequestExchangeName").InnerText;
            DW_RequestExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DW/RequestExchangeRoutingKey").InnerText;

            DW_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DW/ResponceExchangeName").InnerText;
            // Enum.Parse without ignoreCase matches member names exactly. For example, the text
            // "Headers" yields AmqpExchangeTypes.Headers, while "headers" throws ArgumentException
            // and stops the config read.
            DW_ResponceExchangeType = (AmqpExchangeTypes) Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DW/ResponceExchangeType").InnerText);
            DW_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DW/ResponceExchangeRoutingKey").InnerText;

            VideoSystem_RequestExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/VideoSystem/RequestExchangeName").InnerText;
            VideoSystem_RequestExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/VideoSystem/RequestExchangeRoutingKey").InnerText;

            VideoSystem_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/VideoSystem/ResponceExchangeName").InnerText;
            VideoSystem_ResponceExchangeType = (AmqpExchangeTypes)Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/VideoSystem/ResponceExchangeType").InnerText);
            VideoSystem_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/VideoSystem/ResponceExchangeRoutingKey").InnerText;

            // The incident request exchange is only a publish target, used by ControlIncident.
            // Incoming incident messages arrive through the Responce exchange below.
            IncidentSystem_RequestExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/IncidentSystem/RequestExchangeName").InnerText;
            IncidentSystem_RequestExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/IncidentSystem/RequestExchangeRoutingKey").InnerText;

            IncidentSystem_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/IncidentSystem/ResponceExchangeName").InnerText;
            IncidentSystem_ResponceExchangeType = (AmqpExchangeTypes)Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/IncidentSystem/ResponceExchangeType").InnerText);
            IncidentSystem_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/IncidentSystem/ResponceExchangeRoutingKey").InnerText;

            DrivesSystem_RequestExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DrivesSystem/RequestExchangeName").InnerText;
            DrivesSystem_RequestExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DrivesSystem/RequestExchangeRoutingKey").InnerText;

            DrivesSystem_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DrivesSystem/ResponceExchangeName").InnerText;
            DrivesSystem_ResponceExchangeType = (AmqpExchangeTypes)Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DrivesSystem/ResponceExchangeType").InnerText);
            DrivesSystem_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/DrivesSystem/ResponceExchangeRoutingKey").InnerText;

            WorkFlowEngine_RequestExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/WorkFlowEngine/RequestExchangeName").InnerText;
            WorkFlowEngine_RequestExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/WorkFlowEngine/RequestExchangeRoutingKey").InnerText;

            WorkFlowEngine_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/WorkFlowEngine/ResponceExchangeName").InnerText;
            WorkFlowEngine_ResponceExchangeType = (AmqpExchangeTypes)Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/WorkFlowEngine/ResponceExchangeType").InnerText);
            WorkFlowEngine_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/WorkFlowEngine/ResponceExchangeRoutingKey").InnerText;

            LoginEngine_RequestExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/LoginEngine/RequestExchangeName").InnerText;
            LoginEngine_RequestExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/LoginEngine/RequestExchangeRoutingKey").InnerText;

            LoginEngine_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/LoginEngine/ResponceExchangeName").InnerText;
            LoginEngine_ResponceExchangeType = (AmqpExchangeTypes)Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/LoginEngine/ResponceExchangeType").InnerText);
            LoginEngine_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/LoginEngine/ResponceExchangeRoutingKey").InnerText;

            RequestEngine_RequestExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/RequestEngine/RequestExchangeName").InnerText;
            RequestEngine_RequestExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/RequestEngine/RequestExchangeRoutingKey").InnerText;

            RequestEngine_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/RequestEngine/ResponceExchangeName").InnerText;
            RequestEngine_ResponceExchangeType = (AmqpExchangeTypes)Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/RequestEngine/ResponceExchangeType").InnerText);
            RequestEngine_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/RequestEngine/ResponceExchangeRoutingKey").InnerText;

            // Screenshots has no request pair. Its exchange is subscribed later by StartFilter
            // with a lane-specific topic, not by ConnectToRMQ.
            Screenshots_ResponceExchangeName = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/Screenshots/ResponceExchangeName").InnerText;
            Screenshots_ResponceExchangeType = (AmqpExchangeTypes)Enum.Parse(typeof(AmqpExchangeTypes), doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/Screenshots/ResponceExchangeType").InnerText);
            Screenshots_ResponceExchangeRoutingKey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/Screenshots/ResponceExchangeRoutingKey").InnerText;
            // APPkey and ARMkey are compared with the last dot-separated segment of the "topic"
            // header in MessageHandlerScreenshots. They decide which of the two images a frame
            // goes to.
            APPkey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/Screenshots/APPkey").InnerText;
            ARMkey = doc.DocumentElement.SelectSingleNode("/MicroserviceExchangeConfig/Screenshots/ARMkey").InnerText;
        }
        catch (Exception e)
        {
            // Any load or parse failure is treated as fatal. Application.Quit does not end this
            // method, and it is ignored in the editor, so the Connect call below still runs in
            // this frame.
            NLog.Logger.Fatal(e, "Unable to parse MicroserviceExchangeConfig.xml");
            Application.Quit();
        }

        // Connect only begins the connection. Subscriptions are made later by ConnectToRMQ, which
        // the coroutine calls once IsConnected turns true.
        AmqpClient.Connect();

        // The watchdog coroutine owns every later reconnect and resubscribe, so nothing else in
        // this class calls Connect after startup.
        StartCoroutine(UpdateConnectionCoroutine());
    }

    /// <summary>
    /// Подключаемся к RMQ
    /// </summary>
    private void ConnectToRMQ() {
        // The local variables shadow the fields of the same name. this. reads the field's base
        // name, and DateTime.Now.ToBinary() appends a 64-bit number, so each attempt declares a
        // queue and an exchange under names not used by earlier attempts.
        try {
            String In_Tmp_Queue_Name = this.In_Tmp_Queue_Name + System.DateTime.Now.ToBinary();
            String In_Tmp_Headers_Exch_Name = this.In_Tmp_Headers_Exch_Name + System.DateTime.Now.ToBinary();

            // These arguments are attached to the exchange-to-exchange binding below, not to the
            // queue declaration.
            Dictionary<string, object> queue_args = new Dictionary<string, object>() { { "x-expires", 5000 } };

            AmqpClient.DeclareQueue(In_Tmp_Queue_Name, false, true, true);
            // A headers exchange routes by comparing message headers with binding arguments and
            // ignores the routing key. The "#" keys used below therefore play no part in matching.
            // Each binding holds a single opcode pair, so it matches messages whose opcode header
            // equals that value.
            AmqpClient.DeclareExchange(In_Tmp_Headers_Exch_Name, AmqpExchangeTypes.Headers);
            // Links the temporary headers exchange to the DW response exchange under the
            // configured routing key. The opcode bindings that follow then decide which DW
            // messages reach the temporary queue.
            AmqpClient.BindExchange(In_Tmp_Headers_Exch_Name, DW_ResponceExchangeName, DW_ResponceExchangeRoutingKey, queue_args);
            // Ten opcode bindings go on the same queue, and DW messages with any other opcode are
            // not delivered to it. A new case in MessageHandlerDW receives nothing unless a
            // binding for its opcode is added here.
            Dictionary<string, object> headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_DEVS_LOOP" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_DEVS_LIGHTS" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_DEVS_BARRIER" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_QUEUE_STATE" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_QUEUE_SIZE" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_LANE_STATE" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_LANE_MODE" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);
            
            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_LANE_PHASE" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);
            
            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_L2_LANE_EXT" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            headerArgs = new Dictionary<string, object>() { { "opcode", "EV_TRANSACTION" } };
            AmqpClient.BindQueue(In_Tmp_Queue_Name, In_Tmp_Headers_Exch_Name, "#", headerArgs);

            try {
                // The DW stream is the only queue subscription, and the only handler that takes
                // AmqpQueueReceivedMessage. Every other source subscribes straight to an exchange.
                AmqpClient.Subscribe(new AmqpQueueSubscription(In_Tmp_Queue_Name, false, MessageHandlerDW));
            }
            catch (Exception e) { OnConnectToRMQFailed(e); return; }
        }
        catch (Exception e) { OnConnectToRMQFailed(e); return; }
        // Each subscription has its own try. On the first failure OnConnectToRMQFailed disconnects
        // and the return skips every later subscription, leaving isRMQConnected false. The
        // coroutine then reconnects, and all seven subscriptions are repeated on the new
        // connection.
        try
        {
            AmqpClient.Subscribe(new AmqpExchangeSubscription(VideoSystem_ResponceExchangeName, VideoSystem_ResponceExchangeType, VideoSystem_ResponceExchangeRoutingKey, MessageHandlerVideoSystem));
        }
        catch (Exception e)
        {
            OnConnectToRMQFailed(e);
            return;
        }

        try
        {
            AmqpClient.Subscribe(new AmqpExchangeSubscription(IncidentSystem_ResponceExchangeName, IncidentSystem_ResponceExchangeType, IncidentSystem_ResponceExchangeRoutingKey, MessageHandlerIncidentSystem));
        }
        catch (Exception e)
        {
            OnConnectToRMQFailed(e);
            return;
        }
         
        try
        {
            AmqpClient.Subscribe(new AmqpExchangeSubscription(DrivesSystem_ResponceExchangeName, DrivesSystem_ResponceExchangeType, DrivesSystem_ResponceExchangeRoutingKey, MessageHandlerDrivesSystem));
        }
        catch (Exception e)
        {
            OnConnectToRMQFailed(e);
            return;
        }

        try
        {
            AmqpClient.Subscribe(new AmqpExchangeSubscription(RequestEngine_ResponceExchangeName, RequestEngine_ResponceExchangeType, RequestEngine_ResponceExchangeRoutingKey, MessageHandlerRequestEngine));
        }
        catch (Exception e)
        {
            OnConnectToRMQFailed(e);
            return;
        }

        try
        {
            AmqpClient.Subscribe(new AmqpExchangeSubscription(WorkFlowEngine_ResponceExchangeName, WorkFlowEngine_ResponceExchangeType, WorkFlowEngine_ResponceExchangeRoutingKey, MessageHandlerWorkFlowEngine));
        }
        catch (Exception e) { OnConnectToRMQFailed(e); return; }
        try
        {
            AmqpClient.Subscribe(new AmqpExchangeSubscription(LoginEngine_ResponceExchangeName, LoginEngine_ResponceExchangeType, LoginEngine_ResponceExchangeRoutingKey, MessageHandlerLoginEngine));
        }
        catch (Exception e) { OnConnectToRMQFailed(e); return; }
        // Set only after all seven subscriptions succeed. The coroutine checks this flag, so
        // ConnectToRMQ is not called again on a healthy connection, which would register every
        // handler a second time.
        isRMQConnected = true;

    }

    /// <summary>
    /// Подписки не выполнены: пишем ошибку и разрываем соединение, чтобы следующая попытка
    /// подписалась заново на новом соединении, без повторных подписок
    /// </summary>
    private void OnConnectToRMQFailed(Exception e)
    {
        NLog.Logger.Error(e, "Unable to subscribe to RMQ");
        // After this call the coroutine's next check sees a dropped client, clears isRMQConnected
        // and starts a new Connect.
        AmqpClient.Instance.DisconnectFromHost();
    }


    /// <summary>
    /// Следит за подключением клиента к RMQ
    /// При отсутсвии подключения отображает NoSignalPanel, переподключается к RMQ
    /// </summary>
    private IEnumerator UpdateConnectionCoroutine()
    {
        // The one-second wait gives the Connect from Start time to finish before the first check.
        // Later checks come every three seconds.
        yield return new WaitForSeconds(1);
        while (true)
        {
            // Each tick handles exactly one of three states. Disconnected: show the panel, clear
            // the flag and reconnect. Connected but not subscribed: subscribe. Connected and
            // subscribed: hide the panel. Trace after a drop: tick A reconnects, tick A+3 s
            // subscribes, tick A+6 s hides the panel. The panel therefore stays visible for at
            // least two ticks after the link returns.
            if (!AmqpClient.Instance.IsConnected)
            {
                NoSignalPanel.SetActive(true);
                // Clearing the flag here forces a full resubscription on the new connection.
                // Subscriptions from the old connection are not assumed to carry over.
                isRMQConnected = false;
                // Disconnecting before Connect makes each attempt start from a closed client, even
                // when the previous attempt left it half open.
                AmqpClient.Instance.DisconnectFromHost();
                AmqpClient.Connect();
            }
            else if (!isRMQConnected)
            {
                ConnectToRMQ();
            }
            else
            {
                NoSignalPanel.SetActive(false);
            }
            // The loop has no exit. It runs until Unity stops the coroutine, which happens when
            // this object is disabled or destroyed.
            yield return new WaitForSeconds(3);
        }
    }

    /// <summary>
    /// Обработчик входящих сообщений от DW
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerDW(AmqpQueueReceivedMessage received)
    {
        // Header values are expected as byte arrays. A missing key throws from the indexer, and a
        // value that is not byte[] throws InvalidCastException inside ToUTF8. Both end in the
        // catch at the bottom, so one bad message drops only itself.
        var headers = received.Message.Properties.Headers;
        try
        {
            string opcode = ToUTF8(headers["opcode"]);
            switch (opcode)
            {
                case "EV_L2_DEVS_LOOP":
                    // zone selects which of the three loop indicators changes. A zone other than
                    // Entry, POS or Exit is ignored without logging.
                    switch (ToUTF8(headers["zone"]))
                    {
                        case "Entry":
                            LaneViewManager.Instance.SetTopLoop(ToUTF8(headers["lane_id"]), ToUTF8(headers["state"]));
                            break;
                        case "POS":
                            LaneViewManager.Instance.SetMidLoop(ToUTF8(headers["lane_id"]), ToUTF8(headers["state"]));
                            break;
                        case "Exit":
                            LaneViewManager.Instance.SetBotLoop(ToUTF8(headers["lane_id"]), ToUTF8(headers["state"]));
                            break;
                    }
                    break;
                case "EV_L2_DEVS_LIGHTS":
                    // Lights and barriers have only Entry and Exit. POS is handled only for loops.
                    switch (ToUTF8(headers["zone"]))
                    {
                        case "Entry":
                            LaneViewManager.Instance.SetTrafficLightTop(ToUTF8(headers["lane_id"]), ToUTF8(headers["mode"]));
                            break;
                        case "Exit":
                            LaneViewManager.Instance.SetTrafficLightBot(ToUTF8(headers["lane_id"]), ToUTF8(headers["mode"]));
                            break;
                    }
                    break;
                case "EV_L2_DEVS_BARRIER":
                    switch (ToUTF8(headers["zone"]))
                    {
                        case "Entry":
                            // The barrier value is read from device_state, while loops use state
                            // and lights use mode.
                            LaneViewManager.Instance.SetTopBr(ToUTF8(headers["lane_id"]), ToUTF8(headers["device_state"]));
                            break;
                        case "Exit":
                            LaneViewManager.Instance.SetBotBr(ToUTF8(headers["lane_id"]), ToUTF8(headers["device_state"]));
                            break;
                    }
                    break;
                case "EV_L2_LANE_STATE":
                    // One LANE_STATE message updates four aspects of the same lane view. Three are
                    // driven by state and one by mode. mode is converted with ToString rather than
                    // ToUTF8, so this header is taken as a non-byte value such as an integer.
                    LaneViewManager.Instance.SetLaneState(ToUTF8(headers["lane_id"]), ToUTF8(headers["state"]));
                    LaneViewManager.Instance.SetLaneActivity(ToUTF8(headers["lane_id"]), ToUTF8(headers["state"]));
                    LaneViewManager.Instance.SetLaneMode(ToUTF8(headers["lane_id"]), headers["mode"].ToString());
                    LaneViewManager.Instance.SetLanePassThru(ToUTF8(headers["lane_id"]), ToUTF8(headers["state"]));
                    // The side panel mirrors only the lane currently selected in UIManager. Other
                    // lanes are updated in the lane view alone.
                    if (UIManager.Instance.CurrentLane == ToUTF8(headers["lane_id"]))
                    {
                        UIManager.Instance.SetLaneMode(headers["mode"].ToString());
                        // The closed flag is true only for the exact, case-sensitive text
                        // "CLOSED". Any other state value opens the lane in the panel.
                        UIManager.Instance.SetLaneClosed(ToUTF8(headers["state"]) == "CLOSED");
                    }
                    break;
                case "EV_L2_LANE_MODE":
                    LaneViewManager.Instance.SetLaneMode(ToUTF8(headers["lane_id"]), headers["mode"].ToString());
                    if (UIManager.Instance.CurrentLane == ToUTF8(headers["lane_id"]))
                    {
                        UIManager.Instance.SetLaneMode(headers["mode"].ToString());
                    }
                    break;
                case "EV_L2_LANE_PHASE":
                    // Phases in state INACTIVE are skipped. For any other state, direction
                    // "reverse" sets reverse and every other direction value sets normal
                    // direction.
                    if(ToUTF8(headers["state"]) != "INACTIVE")
                        LaneViewManager.Instance.SetLaneReverse(ToUTF8(headers["lane_id"]), ToUTF8(headers["direction"]) == "reverse");
                    break;
                case "EV_L2_LANE_EXT":
                    // extended is cast directly to bool, so it must arrive as an AMQP boolean. A
                    // byte-array value throws InvalidCastException, which the outer catch logs.
                    LaneViewManager.Instance.SetLaneOverSized(ToUTF8(headers["lane_id"]), (bool)headers["extended"]);
                    break;
		        case "EV_L2_QUEUE_SIZE":
		            // The size is passed on as decoded text, not parsed as a number, so any text
		            // is shown as sent.
		            LaneViewManager.Instance.SetQueueSize(ToUTF8(headers["lane_id"]), ToUTF8(headers["size"]));
		            if (UIManager.Instance.CurrentLane == ToUTF8(headers["lane_id"]))
		            {
		                UIManager.Instance.QueueSize.text = ToUTF8(headers["size"]);

                    }
                    break;
                case "EV_L2_QUEUE_STATE":
                    // Only a deletion at index "0" changes the displayed size here. Additions and
                    // deletions at other positions leave it to EV_L2_QUEUE_SIZE messages.
                    if (ToUTF8(headers["index"]) == "0" && ToUTF8(headers["op"]) == "deleted")
                    {
                        LaneViewManager.Instance.SetQueueSize(ToUTF8(headers["lane_id"]), ToUTF8(headers["size"]));
                        if (UIManager.Instance.CurrentLane == ToUTF8(headers["lane_id"]))
                        {
                            UIManager.Instance.QueueSize.text = ToUTF8(headers["size"]);

                        }

                    }
                    break;
            }
        }
        catch (Exception e)
        {
            // HeaderText is used instead of ToUTF8, so a missing opcode or lane_id cannot throw a
            // second exception inside this catch.
            NLog.Logger.Error(e, "Problem occured while parsing message from DW with opcode " + HeaderText(headers, "opcode") + " lane id = " + HeaderText(headers, "lane_id"));
        }
    }

    /// <summary>
    /// Обработчик входящих сообщений VideoSystem
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerVideoSystem(AmqpExchangeReceivedMessage received)
    {
        var headers = received.Message.Properties.Headers;
        try
        {
            string opcode = ToUTF8(headers["opcode"]);
            switch (opcode)
            {
                case "D_CAM_LIST":
                    // The body is decoded once for the log line and again for RegisterCams. The
                    // cam list is parsed inside VideoManager, not here.
                    NLog.Logger.Info("Got message cam list " + ToUTF8(received.Message.Body));
                    VideoManager.Instance.RegisterCams(ToUTF8(received.Message.Body));
                    break;
                // Unknown opcodes are logged as errors here. MessageHandlerDW, by contrast,
                // ignores them silently.
                default:
                    NLog.Logger.Error("Unknown opcode in recieved message from VideoSystem: " + ToUTF8(headers["opcode"]));
                    break;
            }
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Problem occured while parsing message from VideoSystem with opcode " + HeaderText(headers, "opcode"));
        }
    }

    /// <summary>
    /// Обработчик входящих сообщений TC от INCIDENT Engine
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerIncidentSystem(AmqpExchangeReceivedMessage received)
    {
        var headers = received.Message.Properties.Headers;
        try
        {
            string opcode = ToUTF8(headers["opcode"]);
            switch (opcode)
            {
                case "MSG_INCIDENT_LIST":
                    // JsonUtility fills only fields whose names match the JSON keys. Missing keys
                    // keep their default values, and malformed JSON throws ArgumentException into
                    // the catch below.
                    IncidentListMsg incidentListMsg = JsonUtility.FromJson<IncidentListMsg>(ToUTF8(received.Message.Body));
                    IncidentManager.Instance.AddListofIncidents(incidentListMsg.incidents);
                    break;
                case "MSG_INCIDENT_CREATE":
                    IncidentData incidentData = JsonUtility.FromJson<IncidentData>(ToUTF8(received.Message.Body));
                    IncidentManager.Instance.AddIncident(incidentData);
                    NLog.Logger.Info("Incident was created");
                    break;
                case "MSG_INCIDENT_DELETE":
                    IncidentInfo incidentInfo = JsonUtility.FromJson<IncidentInfo>(ToUTF8(received.Message.Body));
                    // Deletion is by uuid alone. The other fields of the body are not used.
                    IncidentManager.Instance.DeleteIncidentElement(incidentInfo.uuid);
                    NLog.Logger.Info("Incident was deleted");
                    break;
                default:
                    NLog.Logger.Error("Unknown opcode in recieved message from Incident System: " + ToUTF8(headers["opcode"]));
                    break;
            }
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Problem occured while parsing message from Incident System with opcode " + HeaderText(headers, "opcode"));
        }
    }

    /// <summary>
    /// Обработчик входящих сообщений TC от Passages Engine
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerDrivesSystem(AmqpExchangeReceivedMessage received)
    {
        var headers = received.Message.Properties.Headers;
        try
        {
            string opcode = ToUTF8(headers["opcode"]);
            switch (opcode)
            {
                // DATA and LIST share one path, so either opcode replaces the whole passage list
                // instead of adding to it.
                case "MSG_PASSAGE_DATA":
                case "MSG_PASSAGE_LIST":
                    // The list is cleared before the body is parsed. If parsing throws, the list
                    // stays empty until the next passage message arrives.
                    DrivesManager.Instance.ClearDrives();
                    PassMessage[] drivesList = JsonHelper.FromJson<PassMessage>(JsonHelper.FixJson(ToUTF8(received.Message.Body)));
                    // Elements are added in reverse of their received order. A body of [A, B, C]
                    // leads to AddDrivesElement calls for C, then B, then A.
                    Array.Reverse(drivesList);
                    foreach (PassMessage data in drivesList)
                    {
                        // The per-element try logs and skips one bad passage while the rest of the
                        // list is still added.
                        try
                        {
                            DrivesManager.Instance.AddDrivesElement(data);
                        }
                        catch (Exception e) { NLog.Logger.Error(e, "Failed to add passage"); continue; }
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Problem occured while parsing message from Passages System with opcode " + HeaderText(headers, "opcode"));
            return;
        }
    }
    
    /// <summary>
    /// Обработчик входящих сообщений TC от Workflow Engine
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerWorkFlowEngine(AmqpExchangeReceivedMessage received)
    {
        var headers = received.Message.Properties.Headers;
        // Every WorkFlowEngine message is written through Logger before dispatch, including ones
        // that later fail to parse. The local time is formatted with ru-RU culture so the log text
        // does not depend on the machine's culture.
        Logger.Log("INFO", DateTime.Now.ToString(new CultureInfo("ru-RU")), "AMQP", "MessageController", received);
        try
        {
            string opcode = ToUTF8(headers["opcode"]);
            switch (opcode)
            {
                case "TRANSACTION_DATA":

                    // The raw body goes only to the Unity console. Transaction data is taken
                    // entirely from headers.
                    Debug.Log(ToUTF8(received.Message.Body));

                    try
                    {
                        // Parsing here only checks the format of startpayment_dt under the current
                        // culture, with "M" for month and day and "T" for long time. A failure is
                        // logged, and the transaction below is still sent with the raw text.
                        string newTime = DateTime.Parse(ToUTF8(headers["startpayment_dt"])).ToString("M") + ", " + DateTime.Parse(ToUTF8(headers["startpayment_dt"])).ToString("T");
                    }
                    catch (Exception error)
                    {
                        string x = ToUTF8(headers["startpayment_dt"]);
                        NLog.Logger.Error(error, "Wrong data format in TRANSACTION_DATA message");
                    }
                    try
                    {
                        // Without a mop header, fare is sent as an empty string along with an
                        // empty method. With mop present, fare is taken from the header through
                        // ToString.
                        if(headers.ContainsKey("mop"))
                        {
                            // Each mop value fills its own slot among the trailing arguments,
                            // counted from the first (mop_msg) as 1. OBU puts pan at 12, GRNZ puts
                            // plate at 13, CASH puts receipt at 14, CARD puts receipt at 14 and bk
                            // at 15, and CSC puts csc at 16. Any other mop value goes to default
                            // with an empty method at 10.
                            switch (ToUTF8(headers["mop"]))
                            {
                                case "OBU":
                                    // pre_class, vclass and fare are converted with ToString, not
                                    // ToUTF8, so they are taken as non-byte header values such as
                                    // numbers.
                                    TransactionManager.Instance.UpdateLaneTransaction(ToUTF8(headers["mop_msg"]), ToUTF8(headers["laneID"]), ToUTF8(headers["vehicle_uuid"]), 
                                        ToUTF8(headers["startpayment_dt"]), headers["pre_class"].ToString(), headers["vclass"].ToString(), headers["fare"].ToString(),
                                        ToUTF8(headers["fare_name"]), "", ToUTF8(headers["mop"]), false, ToUTF8(headers["pan"]), "", "", "", "");
                                    break;
                                case "CASH":
                                    TransactionManager.Instance.UpdateLaneTransaction(ToUTF8(headers["mop_msg"]), ToUTF8(headers["laneID"]), ToUTF8(headers["vehicle_uuid"]), 
                                        ToUTF8(headers["startpayment_dt"]), headers["pre_class"].ToString(), headers["vclass"].ToString(), headers["fare"].ToString(),
                                        ToUTF8(headers["fare_name"]), "", ToUTF8(headers["mop"]), false, "", "", ToUTF8(headers["receipt"]), "", "");
                                    break;
                                case "CARD":
                                    TransactionManager.Instance.UpdateLaneTransaction(ToUTF8(headers["mop_msg"]), ToUTF8(headers["laneID"]), ToUTF8(headers["vehicle_uuid"]), 
                                        ToUTF8(headers["startpayment_dt"]), headers["pre_class"].ToString(), headers["vclass"].ToString(), headers["fare"].ToString(),
                                        ToUTF8(headers["fare_name"]), "", ToUTF8(headers["mop"]), false, "", "", ToUTF8(headers["receipt"]), ToUTF8(headers["bk"]), "");
                                    break;
                                case "CSC":
                                    TransactionManager.Instance.UpdateLaneTransaction(ToUTF8(headers["mop_msg"]), ToUTF8(headers["laneID"]), ToUTF8(headers["vehicle_uuid"]), 
                                        ToUTF8(headers["startpayment_dt"]), headers["pre_class"].ToString(), headers["vclass"].ToString(), headers["fare"].ToString(),
                                        ToUTF8(headers["fare_name"]), "", ToUTF8(headers["mop"]), false, "", "", "", "", ToUTF8(headers["csc"]));
                                    break;
                                case "GRNZ":
                                    TransactionManager.Instance.UpdateLaneTransaction(ToUTF8(headers["mop_msg"]), ToUTF8(headers["laneID"]), ToUTF8(headers["vehicle_uuid"]), 
                                        ToUTF8(headers["startpayment_dt"]), headers["pre_class"].ToString(), headers["vclass"].ToString(), headers["fare"].ToString(),
                                        ToUTF8(headers["fare_name"]), "", ToUTF8(headers["mop"]), false, "", ToUTF8(headers["plate"]), "", "", "");
                                    break;
                                default:
                                    // An unrecognised mop still updates the lane transaction, so
                                    // the lane shows the payment without method-specific detail.
                                    TransactionManager.Instance.UpdateLaneTransaction(ToUTF8(headers["mop_msg"]), ToUTF8(headers["laneID"]), ToUTF8(headers["vehicle_uuid"]), ToUTF8(headers["startpayment_dt"]),
                                        headers["pre_class"].ToString(), headers["vclass"].ToString(), headers["fare"].ToString(), ToUTF8(headers["fare_name"]), "", "", false, "", "", "", "", "");
                                    break;
                            }
                        }
                        else
                        {
                            TransactionManager.Instance.UpdateLaneTransaction(ToUTF8(headers["mop_msg"]), ToUTF8(headers["laneID"]), ToUTF8(headers["vehicle_uuid"]), ToUTF8(headers["startpayment_dt"]),
                                                        headers["pre_class"].ToString(), headers["vclass"].ToString(), "", ToUTF8(headers["fare_name"]), "", "", false, "", "", "", "", "");
                        }
                    }
                    catch (Exception e) { NLog.Logger.Error(e, "Failed to read transaction data"); }
                    break;
                case "TRANSACTION_CLEAR":
                    // The visible panel is cleared only when the message's lane is the one on
                    // screen. The null check covers the state before any lane is selected.
                    if (UIManager.Instance.CurrentLane != null && ToUTF8(headers["laneID"]) == UIManager.Instance.CurrentLane)
                    {
                        TransactionManager.Instance.SetLineEmpty();
                    }
                    // The stored entry is marked empty for every lane, whether or not it is on
                    // screen, so the flag is already set when that lane is selected later.
                    TransactionManager.Instance.TransactionDict[ToUTF8(headers["laneID"])].isEmpty = true;
                    break;
                case "SCENARIO_CREATE":
                    try
                    {
                        // Creation passes an empty string for the lower text and for the fourth
                        // argument. order must be an integer string; otherwise int.Parse throws
                        // FormatException, which is logged here, and ShowScenariosForLane still
                        // runs.
                        ScenarioManager.Instance.AddScenarioElement(ToUTF8(headers["uuID"]), ToUTF8(headers["laneID"]), ToUTF8(headers["scenarioName"]),
                                                                            "", ToUTF8(headers["upperText"]), "", int.Parse(ToUTF8(headers["order"])));
                    }
                    catch (Exception e) { NLog.Logger.Error(e, "Failed to add scenario"); }
                    ScenarioManager.Instance.ShowScenariosForLane();
                    break;
                case "SCENARIO_UPDATE":
                    // Unlike creation, update has no inner try. A bad order value jumps to the
                    // outer catch, and ShowScenariosForLane is skipped for that message.
                    ScenarioManager.Instance.UpdateScenarioElement(ToUTF8(headers["uuID"]), ToUTF8(headers["laneID"]), ToUTF8(headers["scenarioName"]), "",
                                                                        ToUTF8(headers["upperText"]), ToUTF8(headers["lowerText"]), int.Parse(ToUTF8(headers["order"])));
                    ScenarioManager.Instance.ShowScenariosForLane();
                    break;
                case "SCENARIO_DELETE":
                    // Every change to the scenario set is followed by ShowScenariosForLane, so the
                    // displayed list is rebuilt after each create, update or delete.
                    ScenarioManager.Instance.DeleteScenarioElement(ToUTF8(headers["uuID"]), ToUTF8(headers["laneID"]));
                    ScenarioManager.Instance.ShowScenariosForLane();
                    break;
                case "SCENARIO_PENDING":
                    // Pending, fulfill and reject change one scenario's state without rebuilding
                    // the list.
                    ScenarioManager.Instance.SetScenarioPending(ToUTF8(headers["uuID"]), ToUTF8(headers["laneID"]));
                    break;
                case "SCENARIO_FULFILL":
                    ScenarioManager.Instance.SetScenarioFulFill(ToUTF8(headers["uuID"]), ToUTF8(headers["laneID"]));
                    break;
                case "SCENARIO_REJECT":
                    ScenarioManager.Instance.SetScenarioReject(ToUTF8(headers["uuID"]), ToUTF8(headers["laneID"]), ToUTF8(headers["errMessage"]));
                    break;
            }
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Problem occured while parsing message from WorkFlow Engine with opcode " + HeaderText(headers, "opcode"));
        }
    }

    /// <summary>
    /// Обработчик входящих сообщений TC от Login Engine
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerLoginEngine(AmqpExchangeReceivedMessage received)
    {
        var headers = received.Message.Properties.Headers;
        try
        {
            string opcode = ToUTF8(headers["opcode"]);
            switch (opcode)
            {
                case "MS_USER_LIST":
                    NLog.Logger.Info("Get dispatcher list");
                    // The body holds the dispatcher list as text, and DispatcherListManager parses
                    // it.
                    DispatcherListManager.Instance.RegisterDispathcers(ToUTF8(received.Message.Body));
                    break;
                case "MS_USER_LOGIN_OK":
                    // OnLoginOk runs before the log line that reads authorizedDispatcherID, so the
                    // log shows the id stored from this message.
                    DispatcherListManager.Instance.OnLoginOk(ToUTF8(received.Message.Body));
                    // After a successful login every lane known to LaneViewManager is set to lock
                    // state "OFF". A logout locks all of them again through SetAllLanesLocked.
                    foreach (string laneId in LaneViewManager.Instance.LaneRefs.Keys)
                    {
                        LaneViewManager.Instance.SetLockState(laneId, "OFF");
                    }
                    NLog.Logger.Info("Authorization success as " + DispatcherListManager.Instance.authorizedDispatcherID);
                    // Scenarios are shown again after login and after logout only when a lane is
                    // selected, because the list belongs to the current lane.
                    if (UIManager.Instance.CurrentLane != null)
                    {
                        ScenarioManager.Instance.ShowScenariosForLane();
                    }
                    break;
                case "MS_USERLOGIN_FAILED":
                    NLog.Logger.Info("Authorization failed");
                    DispatcherListManager.Instance.OnLoginFailed();
                    break;
                case "MS_USER_LOGOUT_OK":
                    NLog.Logger.Info("Logout success");
                    DispatcherListManager.Instance.OnLogoutOk();
                    LaneViewManager.Instance.SetAllLanesLocked();
                    if (UIManager.Instance.CurrentLane != null)
                    {
                        ScenarioManager.Instance.ShowScenariosForLane();
                    }
                    break;
                case "EV_KILL_SESSION":
                    // Only a console line is written. No lane, dispatcher or UI state changes on
                    // this opcode.
                    Debug.Log("EV_KILL_SESSION");  //Вызывается когда диспетчер залогинился в другом месте
                    break;

                case "JOBLIST_UPDATE":
                    // Job list entries are keyed by uuID for both update and delete.
                    DispatcherListManager.Instance.UpdateJobListElement( ToUTF8(headers["uuID"]), ToUTF8(headers["imageColor"]), ToUTF8(headers["upperText"]), ToUTF8(headers["lowerText"]));
                    break;

                case "JOBLIST_DELETE":
                    DispatcherListManager.Instance.DeleteJobListElement(ToUTF8(headers["uuID"]));
                    break;
            }
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Problem occured while parsing message from Login System with opcode " + HeaderText(headers, "opcode"));
        }
    }

    /// <summary>
    /// Обработчик входящих сообщений TC от Request Engine
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerRequestEngine(AmqpExchangeReceivedMessage received)
    {
        var headers = received.Message.Properties.Headers;
        try
        {
            // The opcode is decoded inline, so a missing opcode header goes straight to the catch
            // below.
            switch (ToUTF8(headers["opcode"]))
            {
                case "REQUEST_CREATE":
                    // CREATE includes laneID. UPDATE sends the same display fields without it.
                    RequestManager.Instance.AddRequestElement(ToUTF8(headers["uuID"]), ToUTF8(headers["visibleID"]), ToUTF8(headers["upperText"]),
                            ToUTF8(headers["lowerText"]), ToUTF8(headers["dateTime"]), ToUTF8(headers["laneID"]));
                    break;
                case "REQUEST_UPDATE":
                    RequestManager.Instance.UpdateRequestElement(ToUTF8(headers["uuID"]), ToUTF8(headers["visibleID"]), ToUTF8(headers["upperText"]),
                            ToUTF8(headers["lowerText"]), ToUTF8(headers["dateTime"]));
                    break;
                case "REQUEST_DELETE":
                    RequestManager.Instance.DeleteRequestElement(ToUTF8(headers["uuID"]));
                    break;
                case "SET_PIC":
                    // SET_PIC arrives on the request stream but updates the lane view, not
                    // RequestManager.
                    LaneViewManager.Instance.SetPic(ToUTF8(headers["laneID"]), ToUTF8(headers["pic"]));
                    break;
            }
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Problem occured while parsing message from Request System with opcode " + HeaderText(headers, "opcode"));
        }
    }

    /// <summary>
    /// Last topic segments that identify the two screenshot sources. Both are read from the
    /// Screenshots config section in Start.
    /// </summary>
    private string APPkey;
    private string ARMkey;
    /// <summary>
    /// One texture per source is reused for every frame. LoadImage overwrites its contents, so no
    /// new texture is created per message.
    /// </summary>
    public RawImage APPImage;
    Texture2D texAPP;
    public RawImage ARMImage;
    Texture2D texARM;
    /// <summary>
    /// Set true by the first screenshot frame after being false. UpdateScreenshotsStatus clears it
    /// once the session counter passes 10.
    /// </summary>
    public bool screenshotsON = false;
    /// <summary>
    /// Incremented once per second by UpdateScreenshotsStatus while screenshots are on.
    /// </summary>
    int screenshotsSessionTime = 0;

    /// <summary>
    /// Панель, отображаемая при отсутствии подключения к RMQ
    /// </summary>
    public GameObject NoSignalPanel;

    /// <summary>
    /// Выполнены ли подписки после подключения к RMQ
    /// </summary>
    private bool isRMQConnected;

    /// <summary>
    /// Обработчик входящих сообщений скриншотов
    /// </summary>
    /// <param name="received"></param>
    private void MessageHandlerScreenshots(AmqpExchangeReceivedMessage received)
    {
        var headers = received.Message.Properties.Headers;

        // Only the last dot-separated segment of the topic is compared. For the topic
        // "c.1.n.2.p.3.l.4.K", the segment "K" is checked against APPkey and ARMkey.
        string[] subs = ToUTF8(headers["topic"]).Split('.');
        if (subs[subs.Length-1] == APPkey)
        {
            try
            {
                // On the first frame of a session, the other source's flag is turned off. Trace:
                // screenshotsON false, an APP frame arrives, ARM is turned off and APP on. A
                // following ARM frame finds screenshotsON already true and leaves APP on, so both
                // flags end up on.
                if (!screenshotsON)
                {
                    VideoManager.Instance.ARMScreensON = false;
                }

                screenshotsON = true;

                VideoManager.Instance.APPScreensON = true;

                // LoadImage decodes PNG or JPG bytes and resizes the texture. On undecodable data
                // it returns false instead of throwing, and the texture is assigned either way.
                texAPP.LoadImage(received.Message.Body);
                APPImage.texture = texAPP;
            }
            catch (System.Exception e)
            {
                Logger.LogInfo(e.ToString());
            }
        }
       
        // A separate if rather than else if: when APPkey and ARMkey are equal, one message fills
        // both images.
        if (subs[subs.Length - 1] == ARMkey)
        {
            try
            {
                if (!screenshotsON)
                {
                    VideoManager.Instance.APPScreensON = false;
                }

                screenshotsON = true;

                VideoManager.Instance.ARMScreensON = true;

                texARM.LoadImage(received.Message.Body);
                ARMImage.texture = texARM;
            }
            catch (System.Exception e)
            {
                Logger.LogInfo(e.ToString());
            }
        }
    }

    /// <summary>
    /// Запрашиваем camList у VideoEngine для определенного laneID
    /// </summary>
    /// <param name="laneID"></param>
    public void GetCamList(string laneID)
    {
        string[] subs = laneID.Split('.');
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("c.{0}.n.{1}.p.{2}.l.{3}", subs);
        var topic = builder.ToString();

        // The constructed topic travels in the rqtopic header. The reply with opcode D_CAM_LIST is
        // what MessageHandlerVideoSystem hands to VideoManager.RegisterCams.
        var headers = new Dictionary<string, object>() {{"type", "CONTROL"}, { "rqtopic", topic }, { "lane_id", laneID },
            { "opcode", "MS_GET_CAM_LIST"}, {"origin", "myOrigin"}, {"version", "1"}, {"timestamp", ""}};
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            // The body is a fixed placeholder text, and all request data is in the headers.
            AmqpClient.Publish(VideoSystem_RequestExchangeName, VideoSystem_RequestExchangeRoutingKey, "NotEmptyPayload", props);
            NLog.Logger.Info("Asked video for lane " + laneID);
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    public void OpenInMileStoneByIP(string fqid)
    {
        // This is the only request with a filled timestamp. It is formatted with invariant culture
        // to millisecond precision, so its text does not depend on the machine's culture.
        var headers = new Dictionary<string, object>()
        {
            {"opcode", "MSG_XPROTECT_OPENWINDOW"},
            {"origin", "myOrigin"},
            {"topic", "myTopic"},
            {"timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)},
            {"type", "CONTROL"},
            {"fqid", fqid},
            {"dt", ""},
        };

        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            // Uses the same VideoSystem request exchange as GetCamList. Only the opcode tells the
            // two requests apart.
            AmqpClient.Publish(VideoSystem_RequestExchangeName, VideoSystem_RequestExchangeRoutingKey, "NotEmptyPayload", props);
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Отправляет сообщение типа IncidentControl
    /// </summary>
    /// <param name="msg"></param>
    public void ControlIncident(string msg)
    {
        // The incident command itself travels in the body, msg. The headers only mark the message
        // as an incident control request.
        var headers = new Dictionary<string, object> { { "type", "CONTROL" }, { "opcode", "MSG_INCIDENT_CONTROL" }, { "topic", "myTopic" }, { "timestamp", "" } };
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            AmqpClient.Publish(IncidentSystem_RequestExchangeName, IncidentSystem_RequestExchangeRoutingKey, msg, props);
            // The operator id is read from DispatcherListManager when the message is sent, so the
            // log names whoever is logged in at that moment.
            NLog.Logger.Info("Control incident message published by operator " + DispatcherListManager.Instance.authorizedDispatcherID);
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Запрос на список проездов по полосе
    /// </summary>
    /// <param name="laneID"></param>
    public void RequestPassagesList(string laneID)
    {
        // The reply, MSG_PASSAGE_LIST, is handled by MessageHandlerDrivesSystem, which clears the
        // passage list and rebuilds it from the body.
        var headers = new Dictionary<string, object> { { "opcode", "MSG_PASSAGE_LIST_RQ" },{ "lane_id", laneID } };
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            AmqpClient.Publish(DrivesSystem_RequestExchangeName, DrivesSystem_RequestExchangeRoutingKey, "NotEmptyPayload", props);
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Сформировать сообщение на запуск сценария
    /// </summary>
    /// <param name="token"></param>
    /// <param name="laneID"></param>
    /// <param name="scenarioName"></param>
    /// <param name="dispatcherID"></param>
    /// <param name="uuID"></param>
    /// <param name="payload"></param>
    public void RunScenario(string token, string laneID, string scenarioName, string dispatcherID, string uuID, string payload)
    {
        // Operator identity goes in the headers (token, dispatcherID), and the scenario's
        // parameters go in the body as payload.
        var headers = new Dictionary<string, object>() {{"type", "CONTROL"}, {"topic", "myTopic"}, { "opcode", "SCENARIO_RUN" },
                {"origin", "myOrigin"}, {"version", "1"}, {"timestamp", ""}, {"token", token}, { "laneID", laneID }, {"scenarioName", scenarioName},
                {"dispatcherID", dispatcherID}, {"uuID", uuID}};
        var props = new AMQPProps(headers, "12456", 1, "10000");

        // Logged before publishing, so the attempt is recorded even when Publish throws.
        Logger.LogInfo("SCENARIO_RUN " + scenarioName + " on lane " + laneID);
        try
        {
            AmqpClient.Publish(WorkFlowEngine_RequestExchangeName, WorkFlowEngine_RequestExchangeRoutingKey, payload, props);
            NLog.Logger.Info("Run scenario " + scenarioName + " message published");
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Запросить информацию о сценариях
    /// </summary>
    /// <param name="dispatcherID"></param>
    public void GetScenarios(string dispatcherID)
    {
        // Results come back as SCENARIO_CREATE messages, which MessageHandlerWorkFlowEngine adds
        // one by one.
        var headers = new Dictionary<string, object>() { {"type", "CONTROL"}, { "topic", "myTopic" }, { "opcode", "GET_SCENARIOS" }, {"origin", "myOrigin"},
            { "version", "1"}, {"timestamp", ""}, {"dispatcherID", dispatcherID}};
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            AmqpClient.Publish(WorkFlowEngine_RequestExchangeName, WorkFlowEngine_RequestExchangeRoutingKey, "NotEmptyPayload", props);
        }
        catch (Exception e) {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Сообщения от WorkFlowEngine по конкретной полосе, нужно для создания исключения от фильтра STOP_GETTING_SCENARIOS
    /// </summary>
    /// <param name="laneID"></param>
    public void StartGettingScenarios(string dispatcherID, string laneID)
    {
        // Start names both the dispatcher and the lane. Stop below sends only the lane.
        var headers = new Dictionary<string, object>() {{"type", "CONTROL"}, { "topic", "myTopic" }, { "opcode", "START_GETTING_SCENARIOS" },
            { "laneID", laneID}, {"dispatcherID", dispatcherID} };
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            AmqpClient.Publish(WorkFlowEngine_RequestExchangeName, WorkFlowEngine_RequestExchangeRoutingKey, "NotEmptyPayload", props);
        }
        catch (Exception e) {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Сообщения от WorkFlowEngine по конкретной полосе перестают поступать, только для текущей полосы
    /// </summary>
    /// <param name="laneID"></param>
    public void StopGettingScenarios(string dispatcherID, string laneID)
    {
        var headers = new Dictionary<string, object>()
        {
            {"type", "CONTROL"},
            { "topic", "myTopic" },
            { "opcode", "STOP_GETTING_SCENARIOS" },
            { "laneID", laneID}
        };
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            AmqpClient.Publish(WorkFlowEngine_RequestExchangeName, WorkFlowEngine_RequestExchangeRoutingKey, "NotEmptyPayload", props);
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Отправляет сообщение REQUEST_ACCEPT, которое берет запрос в работу
    /// </summary>
    /// <param name="uuID"></param>
    public void AcceptRequest(string uuID)
    {
        var headers = new Dictionary<string, object>() { { "opcode", "REQUEST_ACCEPT" }, { "uuID", uuID }};
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            // Published to the RequestEngine response exchange and routing key, the same pair that
            // MessageHandlerRequestEngine subscribes to.
            AmqpClient.Publish(RequestEngine_ResponceExchangeName, RequestEngine_ResponceExchangeRoutingKey, "NotEmptyPayload", props);
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Запрашиваем список диспетчеров, нужно сделать всегда вначале
    /// </summary>
    public void GetDispatchersList()
    {
        // The reply, MS_USER_LIST, goes to DispatcherListManager.RegisterDispathcers through
        // MessageHandlerLoginEngine.
        var headers = new Dictionary<string, object>() { {"type", "CONTROL"}, { "topic", "myTopic" }, { "opcode", "MS_USER_GET_LIST" }, {"origin", "myOrigin"},
            { "version", "1"}, {"timestamp", ""}};
        var props = new AMQPProps(headers, "12456", 1, "60000");

        try
        {
            AmqpClient.Publish(LoginEngine_RequestExchangeName, LoginEngine_RequestExchangeRoutingKey, "NotEmptyPayload", props);
        }
        catch (Exception e) {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }
    
    /// <summary>
    /// Отправляем сообщение о входе диспетчера по id, логину и паролю
    /// </summary>
    public void DispatcherLogin(string login, string password, string user_id)
    {
        // user_id selects the dispatcher entry. The outcome arrives as MS_USER_LOGIN_OK or
        // MS_USERLOGIN_FAILED in MessageHandlerLoginEngine.
        var headers = new Dictionary<string, object>() {{"type", "CONTROL"}, { "topic", "myTopic" }, { "opcode", "MS_USER_LOGIN" }, {"origin", "myOrigin"},
            { "version", "1"}, {"timestamp", ""}, {"user_id", user_id}, {"login", login}, {"password", password}};
        var props = new AMQPProps(headers, "12456", 1, "60000");

        try
        {
            AmqpClient.Publish(LoginEngine_RequestExchangeName, LoginEngine_RequestExchangeRoutingKey, "NotEmptyPayload", props);
            NLog.Logger.Info("Trying to authorise as " + login);
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Сообщение о выходе диспетчера, нужен token, который выдает LoginEngine при MS_USER_LOGIN_OK
    /// </summary>
    /// <param name="uuID"></param>
    public void DispatcherLogout(string uuID)
    {
        Logger.LogInfo("Trying to logout dispatcher " + uuID);
        // The token is read from DispatcherListManager at call time. A successful reply,
        // MS_USER_LOGOUT_OK, locks every lane.
        var headers = new Dictionary<string, object>() {{"type", "CONTROL"}, { "topic", "myTopic" }, { "opcode", "MS_USER_LOGOUT" }, {"origin", "myOrigin"},
            { "version", "1"}, {"timestamp", ""}, {"user_id", uuID}, {"token", DispatcherListManager.Instance.token} };
        var props = new AMQPProps(headers, "12456", 1, "60000");

        try
        {
            AmqpClient.Publish(LoginEngine_RequestExchangeName, LoginEngine_RequestExchangeRoutingKey, "NotEmptyPayload", props);
            NLog.Logger.Info("Dispatcher logout message published");
        }
        catch (Exception e)
        {
            NLog.Logger.Error(e, "Unable to publish AMQP Message");
        }
    }

    /// <summary>
    /// Запуск фильтра видео с ARM и APP
    /// </summary>
    /// <param name="laneID"></param>
    public void StartFilter(string laneID)
    {
        string[] subs = laneID.Split('.');
        StringBuilder builder = new StringBuilder ();
        builder.AppendFormat("c.{0}.n.{1}.p.{2}.l.{3}.#", subs);
        var topic = builder.ToString();

        // The subscription is kept in a field because StopFilter needs the same object to
        // unsubscribe.
        Screenshots_Subscription = new AmqpExchangeSubscription(Screenshots_ResponceExchangeName, Screenshots_ResponceExchangeType, topic, MessageHandlerScreenshots);

        // This call has no try, so a failed subscribe throws to the caller instead of being logged
        // here.
        AmqpClient.Subscribe(Screenshots_Subscription);
    }

    /// <summary>
    /// Остановка фильтра видео с ARM и APP
    /// </summary>
    public void StopFilter()
    {
        // The screens are cleared even when there is no active subscription.
        VideoManager.Instance.ClearScreensView();

        if (Screenshots_Subscription != null)
        {
            try
            {
                AmqpClient.DeleteQueue(Screenshots_Subscription.ExchangeName);
                AmqpClient.Unsubscribe(Screenshots_Subscription);
                // The reference is cleared only after both calls succeed. If either throws, it
                // stays set, so a later StopFilter, including the one on quit, tries again.
                Screenshots_Subscription = null;
            }
            catch (Exception e) {
                NLog.Logger.Error(e, "Unable to delete queue");
            }
        }
    }

    /// <summary>
    /// Ticks once a second while screenshotsON is true. The counter runs 1 through 10 with no
    /// action, and on the eleventh tick it exceeds 10, clears the flag and the screens, and the
    /// loop ends.
    /// </summary>
    private IEnumerator UpdateScreenshotsStatus()
    {
        while(screenshotsON)
        {
            screenshotsSessionTime++;

            if (screenshotsSessionTime > 10)
            {
                screenshotsON = false;
                VideoManager.Instance.ClearScreensView();
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Преобразовать массив byte в string
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    private string ToUTF8(object text)
    {
        // Casts and decodes in one step. A value that is not byte[] throws InvalidCastException,
        // and null throws ArgumentNullException from GetString.
        return Encoding.UTF8.GetString((byte[])text);
    }

    /// <summary>
    /// Значение заголовка строкой, пустая строка если заголовка нет
    /// </summary>
    private string HeaderText(IDictionary<string, object> headers, string key)
    {
        // Used in catch blocks, where a missing header must not raise a second exception. A
        // present value is still decoded by ToUTF8.
        return headers.TryGetValue(key, out object value) ? ToUTF8(value) : "";
    }

    /// <summary>
    /// Base names only. ConnectToRMQ appends a time-based suffix to each of them on every attempt.
    /// </summary>
    private string In_Tmp_Headers_Exch_Name = "in_aurora_headers_exch";
    private string In_Tmp_Queue_Name = "in_aurora_queue";

    private void OnApplicationQuit()
    {
        // Removes the screenshot subscription on exit, the same way closing the filter does.
        StopFilter();
    }

    public void SendPassage(String msg)
    {
        // Published on the DrivesSystem response exchange with opcode MSG_PASSAGE_LIST, the pair
        // MessageHandlerDrivesSystem listens on. A message routed back to this client replaces its
        // passage list with msg.
        var headers = new Dictionary<string, object>() { { "opcode", "MSG_PASSAGE_LIST" } };
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            AmqpClient.Publish(DrivesSystem_ResponceExchangeName, DrivesSystem_ResponceExchangeRoutingKey, msg, props);
        }
        catch (Exception e) {
            // Errors here go only to the Unity console, not to NLog.
            Debug.Log(e);
        }
    }

    public void SendIncident(String msg, String opcode)
    {
        // The caller chooses the opcode. For example, "MSG_INCIDENT_CREATE" with an IncidentData
        // JSON body has the form MessageHandlerIncidentSystem parses.
        var headers = new Dictionary<string, object>() { {"opcode", opcode }};
        var props = new AMQPProps(headers, "12456", 1, "10000");

        try
        {
            AmqpClient.Publish(IncidentSystem_ResponceExchangeName,
                IncidentSystem_ResponceExchangeRoutingKey,
                msg,
                props);
        }
        catch (Exception e)
        {
            // As in SendPassage, failures are written only to the Unity console.
            Debug.Log(e);
        }
    }
}
