/*
 * Each test here builds a Plaza, the scene run against the broker, often on a Config copy that
 * Copy has edited first. It then publishes messages as back-end services and runs frames with
 * Until, Settle or Frames. Finally it asserts on the managers' singleton state, on private fields
 * read by reflection through Field, and on the NLog and Logger files. The tests run one at a time,
 * since parallel runs are disabled for the assembly. They share static singletons,
 * Application.dataPath, the working directory and the log folders.
 */
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Plaza;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void UnreadableExchangeConfigLogsFatalAndQuits()
    {
        // The copied exchange config is not valid XML. wait is false because the client can never
        // subscribe, so the constructor's Until would time out.
        using var plaza = new Plaza(Copy(dir => File.WriteAllText(Path.Combine(dir, "MicroserviceExchangeConfig.xml"), "<broken")), wait: false);
        // The test expects the parse failure and the quit request within two frames of the scene
        // starting.
        Frames(2);
        Assert.True(Host.QuitRequested);
        Assert.Contains("FATAL Unable to parse MicroserviceExchangeConfig.xml", Log());
    }

    [Fact]
    public void SubscriptionsLeftHalfMadeAreDroppedAndMadeAgainOnce()
    {
        // The GUID makes the exchange name unique to this run, so nothing is bound to it yet and
        // the first subscription attempt fails, as the next Until waits to see in the log.
        var late = "loginengine." + System.Guid.NewGuid();
        // Only the login engine's response exchange is renamed; every other exchange keeps the
        // repository's name.
        var dataPath = Copy(dir => File.WriteAllText(Path.Combine(dir, "MicroserviceExchangeConfig.xml"), File.ReadAllText(Path.Combine(dir, "MicroserviceExchangeConfig.xml"))
            .Replace(">loginengine.responce</ResponceExchangeName>", ">" + late + "</ResponceExchangeName>")));
        using var plaza = new Plaza(dataPath, wait: false);
        Until(() => Log().Contains("ERROR Unable to subscribe to RMQ") && Log().Contains(late));
        // Once the back-end listens on the new exchange, the client's renewed subscription can
        // complete; the longer 15-second limit leaves room for it.
        plaza.Listen("LoginEngine", late);
        Until(() => Field<bool>(MessageController.Instance, "isRMQConnected"), 15);
        // A single request is published after the reconnect. If subscriptions from the failed
        // attempt had been kept beside the new ones, the message would arrive twice and the Logger
        // would record a duplicate add.
        plaza.Publish("RequestEngine", new { opcode = "REQUEST_CREATE", uuID = "r1", visibleID = "1", upperText = "", lowerText = "", dateTime = "", laneID = "" });
        Until(() => RequestManager.Instance.RequestJournal.Count == 1);
        Settle();
        // The Logger writes to a logs folder beside the dataPath's parent, so with a copied Config
        // its file is read there rather than through DispatcherLog.
        Assert.DoesNotContain("allready exists", File.ReadAllText(Path.Combine(Path.GetDirectoryName(dataPath), "logs", "dispatcher_1.log")));
    }

    [Fact]
    public void LaneConfigOptions()
    {
        // The bytes only need to survive unchanged; the test compares the loaded texture with them
        // byte for byte.
        var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10 };
        var dataPath = Copy(dir =>
        {
            var config = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "lane_config.json")));
            // Sets the lane card to classification model 2 and drops the second plaza entry,
            // leaving the single plaza whose mini-map layout is checked below.
            config["lanecard"]["vehicle_classification_model"] = 2;
            config["plaza"].AsArray().RemoveAt(1);
            File.WriteAllText(Path.Combine(dir, "lane_config.json"), config.ToJsonString());
            File.WriteAllBytes(Path.Combine(dir, "main_view_back.png"), png);
        });
        // The first scene sits in a using block so that it is shut down and its back-end disposed
        // before the second scene starts on another Config copy.
        using (var plaza = new Plaza(dataPath, wait: false))
        {
            Frames(2);
            // Two frames are enough for the scene to have loaded main_view_back.png from the
            // copied Config into the background image.
            var background = Field<RawImage>(plaza.Find<LaneConfig>(), "backgroundImage");
            Assert.Equal(png, ((Texture2D)background.texture).bytes);
            // Model 2 shows its own pay-class element and hides the recognised-class object.
            Assert.True(Field<JournalElement>(TransactionManager.Instance, "PayClass_JE_2").gameObject.activeSelf);
            Assert.False(Field<GameObject>(TransactionManager.Instance, "RecognisedClass").activeSelf);
            // One plaza alone still spreads its lanes over the mini-map.
            Assert.All(Field<GameObject>(plaza.Find<LaneConfig>(), "miniMapPlace").GetComponentsInChildren<LaneMiniView>(), v => Assert.True(float.IsFinite(v.transform.localPosition.x)));
            // The editor's DoConfig writes the whole config back, so the next start reads it.
            typeof(LaneConfig).GetMethod("WriteConfig", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plaza.Find<LaneConfig>(), null);
            // WriteConfig writes into the copy's Config folder, the dataPath's parent plus Config,
            // and the file is read back with JsonUtility as a UIConfigMessage.
            var written = JsonUtility.FromJson<UIConfigMessage>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(dataPath), "Config", "lane_config.json")));
            // Both the model value 2 and the remaining plaza's three lanes must survive the round
            // trip.
            Assert.Equal((2, 3), (written.lanecard.vehicle_classification_model, written.plaza[0].lanes.Length));
            // Model 2 shows its own class icon.
            Until(() => Field<bool>(MessageController.Instance, "isRMQConnected"));
            plaza.Open("7.1.69.01");
            // A CASH transaction with an empty third argument is enough to bring up the
            // transaction fields for the open lane.
            plaza.Publish("WorkFlowEngine", JobTests.Transaction("CASH", System.DateTime.Now, ""));
            Until(() => Field<GameObject>(TransactionManager.Instance, "TransactionFields").activeSelf);
            // Same checks the exact sprite instance held by the manager, not merely an equal
            // image.
            Assert.Same(Field<Sprite>(TransactionManager.Instance, "PayClass_class2_cyan_2"), Field<Image>(TransactionManager.Instance, "PayClass_icon").sprite);
        }
        // Without lane_config.json no lanes are created, and the error goes to the NLog file.
        using (new Plaza(Copy(dir => File.Delete(Path.Combine(dir, "lane_config.json"))), wait: false))
        {
            Frames(2);
            Assert.Empty(LaneViewManager.Instance.LaneRefs);
            Assert.Contains("ERROR Config file UIVersion is not found", Log());
        }
    }

    [Fact]
    public void LoggerRotatesFilesAndWritesWhatItCannotSend()
    {
        // MaxLogFiles 2 and MaxFileSizeInMB 0 make every message start a new file, and the two
        // files are reused in turn. Traced: "first" goes to file 1, "second" to file 2, "third"
        // rewrites file 1 and "fourth" rewrites file 2.
        var dataPath = Copy(dir => File.WriteAllText(Path.Combine(dir, "LoggerConfig.xml"), File.ReadAllText(Path.Combine(dir, "LoggerConfig.xml"))
            .Replace("<MaxLogFiles>5<", "<MaxLogFiles>2<").Replace("<MaxFileSizeInMB>10<", "<MaxFileSizeInMB>0<")));
        using var plaza = new Plaza(dataPath, wait: false);
        string Read(int n) => File.ReadAllText(Path.Combine(Path.GetDirectoryName(dataPath), "logs", "dispatcher_" + n + ".log"));
        // This is logged before any subscription exists, so forwarding it fails, and the Logger
        // writes that failure into file 1 as well.
        Logger.LogError("first");
        Assert.Contains("ERROR Logger Log4AMQP Unable to send log message", Read(1));
        Logger.LogInfo("second");
        Logger.LogInfo("third");
        Assert.EndsWith("INFO Application Logger second" + System.Environment.NewLine, Read(2));
        // Reusing file 1 replaces its contents, so the earlier "first" lines are gone.
        Assert.DoesNotContain("first", Read(1));
        Assert.EndsWith("INFO Application Logger third" + System.Environment.NewLine, Read(1));
        Logger.LogInfo("fourth");
        Assert.Contains("fourth", Read(2));
        Assert.DoesNotContain("second", Read(2));
    }

    [Fact]
    public void LaneWithReverseLane()
    {
        // The default Plaza waits until the client has subscribed.
        using var plaza = new Plaza();
        var (reversible, plain) = (plaza.Lane("7.1.69.02"), plaza.Lane("7.1.69.01"));
        Assert.True(IncidentManager.Instance.IncidentJournal.ContainsKey("7.1.69.03"));
        plaza.Open("7.1.69.02");
        // These four messages set a reverse phase as inactive, delete the queue, and put both
        // lanes into INACTIVE mode 8. The plain lane hides its elements, while the reversible one
        // keeps its lane and clean-up elements.
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_PHASE", lane_id = "7.1.69.02", state = "INACTIVE", direction = "reverse" });
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_STATE", lane_id = "7.1.69.02", index = "1", op = "deleted", size = "9" });
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_STATE", lane_id = "7.1.69.02", state = "INACTIVE", mode = 8 });
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_STATE", lane_id = "7.1.69.01", state = "INACTIVE", mode = 8 });
        Until(() => !plain.laneElements.activeSelf);
        Assert.True(reversible.laneElements.activeSelf && reversible.cleanUpElements.activeSelf);
        // After the deleted queue event, QueueSize is null even though the message carries size 9.
        Assert.Equal(("7.1.69.02", null), (reversible.Id, reversible.QueueSize));

        plaza.Publish("DW", new { opcode = "EV_L2_LANE_PHASE", lane_id = "7.1.69.02", state = "ACTIVE", direction = "reverse" });
        Until(() => UIManager.Instance.CurrentLane == "7.1.69.03");
        Assert.Equal("03", Field<Text>(UIManager.Instance, "LaneNum").text);
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_PHASE", lane_id = "7.1.69.03", state = "ACTIVE", direction = "direct" });
        Until(() => UIManager.Instance.CurrentLane == "7.1.69.02" && reversible.Id == "7.1.69.02");
    }

    [Fact]
    public void TransactionOfEachMeansOfPayment()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        var tm = TransactionManager.Instance;
        var start = System.DateTime.Now;
        var paymentType = Field<GameObject>(tm, "PaymentType");
        // Show waits until the lane's transaction carries the given vehicle uuid, so each group of
        // asserts sees the new transaction rather than the previous one.
        void Show(object transaction, string vehicle)
        {
            plaza.Publish("WorkFlowEngine", transaction);
            Until(() => tm.TransactionDict["7.1.69.01"].vehicle_uuid == vehicle);
        }
        Show(JobTests.Transaction("CASH", start, "", "v2", receipt: "R-1"), "v2");
        // With no pan given, the pan holds the placeholder text.
        Assert.Equal(("CASH", "R-1", "<не определен>"), (tm.TransactionDict["7.1.69.01"].mop_type, tm.TransactionDict["7.1.69.01"].receipt, tm.TransactionDict["7.1.69.01"].pan));
        Assert.Equal("Способ оплаты: CASH", Field<Text>(tm, "PaymentType_text").text);
        Show(JobTests.Transaction("CARD", start, "", "v3", receipt: "R-2", bk: "4276********1234"), "v3");
        Assert.Equal(("R-2", "4276********1234"), (tm.TransactionDict["7.1.69.01"].receipt, tm.TransactionDict["7.1.69.01"].bk));
        Show(JobTests.Transaction("CSC", start, "", "v4", csc: "CSC-7"), "v4");
        // A CSC payment keeps its csc value and leaves the receipt empty.
        Assert.Equal(("CSC-7", ""), (tm.TransactionDict["7.1.69.01"].csc, tm.TransactionDict["7.1.69.01"].receipt));
        Show(JobTests.Transaction("GRNZ", start, "", "v5", plate: "Е555КХ77"), "v5");
        Assert.True(Field<JournalElement>(tm, "GRNZ_JE").gameObject.activeSelf);
        Assert.Equal("Гос. регистрационный знак (ГРНЗ): Е555КХ77", Field<Text>(tm, "GRNZ_upperText").text);
        Show(JobTests.Transaction("TAG", start, "", "v6", pan: "777"), "v6");
        // For TAG the stored mop_type is empty and the pan stays the placeholder although "777"
        // was sent. The payment type and the GRNZ element are hidden.
        Assert.Equal(("", "<не определен>"), (tm.TransactionDict["7.1.69.01"].mop_type, tm.TransactionDict["7.1.69.01"].pan));
        Assert.False(paymentType.activeSelf || Field<JournalElement>(tm, "GRNZ_JE").gameObject.activeSelf);
        // This message has no means-of-payment fields at all. The fare stays empty despite
        // fare_name, and the class line shows vclass.
        Show(new { opcode = "TRANSACTION_DATA", mop_msg = "", laneID = "7.1.69.01", vehicle_uuid = "v7", startpayment_dt = start.ToString("yyyy-MM-dd HH:mm:ss"), pre_class = 1, vclass = 1, fare_name = "Тариф 1" }, "v7");
        Assert.Equal(("", "Класс ТС на оплате: 1"), (tm.TransactionDict["7.1.69.01"].fare, Field<Text>(tm, "PayClass_upperText").text));
    }

    [Fact]
    public void SwitchingDispatcherWhileAuthorized()
    {
        using var plaza = new Plaza();
        // Login leaves the first dispatcher in the list, u1, authorized.
        plaza.Login();
        var list = DispatcherListManager.Instance;
        var loginField = Field<JournalElement>(list, "LoginFieldJE").gameObject;
        // Selecting the dispatcher already logged in keeps the password field hidden; selecting
        // the other one shows it.
        Click(list.JobListJournal[0].obj.GetComponent<Button>());
        Assert.False(loginField.activeSelf);
        Click(list.JobListJournal[1].obj.GetComponent<Button>());
        Assert.True(loginField.activeSelf);
        Field<InputField>(list, "Password").text = "pw2";
        Click(plaza.Named("SwitchDispatcherButton").GetComponent<Button>());
        // The switch first logs out u1 and sends no login until the logout is confirmed; Count
        // settles before counting so that a late login would be caught.
        Assert.Equal("u1", Text(plaza.Next("MS_USER_LOGOUT")["user_id"]));
        Assert.Equal(0, plaza.Count("MS_USER_LOGIN"));
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LOGOUT_OK" });
        // After MS_USER_LOGOUT_OK the login carries the second dispatcher's login and the typed
        // password, while the shift state shows the change-over text.
        var login = plaza.Next("MS_USER_LOGIN");
        Assert.Equal(("petrov", "pw2"), (Text(login["login"]), Text(login["password"])));
        Assert.Equal("Пересменка...", Field<Text>(list, "ShiftState").text);
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LOGIN_OK" }, "[{\"token\":\"t2\",\"lane\":\"\"}]");
        // The token must come from this second login reply.
        Until(() => list.isAuthorized && list.authorizedDispatcherID == "u2" && list.token == "t2");
    }

    [Fact]
    public void ScenariosOfOtherLanesAndForNobody()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        // Before login, OPEN_BARRIER exists but is hidden and the "no scenarios" text is shown.
        var hidden = plaza.Scenario("s1", "OPEN_BARRIER", 1);
        var push = plaza.Scenario("s2", "PUSH_TRANSACTION", 2);
        // A scenario for another lane, published before login, leaves that lane's journal empty.
        // Settle is used because there is no change to wait for.
        plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_CREATE", uuID = "s3", laneID = "7.1.69.02", scenarioName = "X", upperText = "X", order = "1" });
        Settle();
        Assert.False(hidden.obj.activeSelf);
        Assert.True(Field<GameObject>(ScenarioManager.Instance, "NoScenariosText").activeSelf);
        Assert.Empty(ScenarioManager.Instance.ScenarioJournal["7.1.69.02"]);
        // After login OPEN_BARRIER is shown, PUSH_TRANSACTION stays hidden and the "no scenarios"
        // text goes away.
        plaza.Login();
        Assert.True(hidden.obj.activeSelf);
        Assert.False(push.obj.activeSelf);
        Assert.False(Field<GameObject>(ScenarioManager.Instance, "NoScenariosText").activeSelf);
    }

    [Fact]
    public void PassagesWithoutTransactionOrKnownLane()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        const string pass = "{\"lane_id\":\"7.1.69.01\",\"uuid\":\"p1\",\"time\":\"12:00\",\"title\":[\"Проезд\"],\"acquirer\":\"\",\"payment_mean\":\"Наличные\"}";
        // The list holds the same passage p1 twice for the open lane and once for an unknown lane.
        // The journal ends with one entry, and the unknown lane is reported in the Logger's file.
        plaza.Publish("DrivesSystem", new { opcode = "MSG_PASSAGE_LIST" }, "[" + pass + "," + pass.Replace("7.1.69.01", "9.9.9.99") + "," + pass + "]");
        var journal = DrivesManager.Instance.DrivesJournal["7.1.69.01"];
        Until(() => journal.Count == 1);
        // The lower text shows payment_mean, and the uuid drop-down text stays empty.
        Assert.Equal(("Наличные", ""), (Field<Text>(journal[0].UI, "lower_text_two_strings").text, Field<Text>(journal[0].UI, "uuid_drop_down").text));
        Until(() => DispatcherLog().Contains("There is no lane with ID 9.9.9.99 in Model. Failed to Add Drive."));
    }

    [Fact]
    public void IncidentsOfUnknownLaneAndUpdates()
    {
        using var plaza = new Plaza();
        // Every incident built here has uuid i1, so the list below updates the same entry rather
        // than adding one.
        string Incident(string lane, string title) => $"{{\"lane_id\":\"{lane}\",\"dt\":\"2026-01-01 10:00:00\",\"uuid\":\"i1\",\"badge\":\"\",\"title\":\"{title}\",\"source\":\"s\",\"message\":\"m\"}}";
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_CREATE" }, Incident("9.9.9.99", "Чужая"));
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_CREATE" }, Incident("7.1.69.01", "Затор"));
        // The list's entry replaces the created one's title, and an empty badge keeps the badge
        // image hidden.
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_LIST" }, $"{{\"incidents\":[{Incident("7.1.69.01", "Авария")}]}}");
        var journal = IncidentManager.Instance.IncidentJournal["7.1.69.01"];
        Until(() => journal.Count == 1 && Field<Text>(journal[0].UI, "Title").text == "Авария");
        Assert.False(Field<Image>(journal[0].UI, "Badge").gameObject.activeSelf);
        // Unlike the passage case, this unknown-lane error is read from the NLog file.
        Assert.Contains("ERROR There is no lane with ID 9.9.9.99 in Model. Failed to Add Incident.", Log());
        // Deleting an unknown uuid leaves the journal as it was; Settle gives the message time to
        // be handled.
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_DELETE" }, "{\"uuid\":\"i404\"}");
        Settle();
        Assert.Single(journal);
    }

    [Fact]
    public void RequestsCreatedOrDeletedTwice()
    {
        using var plaza = new Plaza();
        var requests = RequestManager.Instance;
        var create = new { opcode = "REQUEST_CREATE", uuID = "r1", visibleID = "1", upperText = "Помощь", lowerText = "", dateTime = "12:00", laneID = "" };
        // Each message is sent twice. The test waits for the failed second delete, then checks
        // that the second create was refused too.
        plaza.Publish("RequestEngine", create);
        plaza.Publish("RequestEngine", create);
        plaza.Publish("RequestEngine", new { opcode = "REQUEST_DELETE", uuID = "r1" });
        plaza.Publish("RequestEngine", new { opcode = "REQUEST_DELETE", uuID = "r1" });
        Until(() => DispatcherLog().Contains("Request with ID r1 doesn't exist. Failed to Delete Request."));
        Assert.Contains("Request with ID r1 allready exists. Failed to Add Request.", DispatcherLog());
        // With no requests left, the placeholder text is shown and the counter hidden.
        Assert.Empty(requests.RequestJournal);
        Assert.True(Field<GameObject>(requests, "NoRequestsText").activeSelf);
        Assert.False(Field<GameObject>(requests, "Counter").activeSelf);
    }

    [Fact]
    public void CameraListsOfAnotherLaneOrNone()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        var player = Field<VideoPlaceholderController>(plaza.Find<VideoManager>(), "LaneCardPlayer").GetComponent<UMP.UniversalMediaPlayer>();
        // The topic names lane 02 while the card shows 01, so the player must not start. The same
        // list with l.01 starts it, and an empty list stops it.
        const string cams = "[{\"url\":\"rtsp://cam-overview/live\",\"location\":\"overview\",\"topic\":\"c.7.n.1.p.69.l.02\"}]";
        plaza.Publish("VideoSystem", new { opcode = "D_CAM_LIST" }, cams);
        Settle();
        Assert.False(player.IsPlaying);
        plaza.Publish("VideoSystem", new { opcode = "D_CAM_LIST" }, cams.Replace("l.02", "l.01"));
        Until(() => player.IsPlaying);
        plaza.Publish("VideoSystem", new { opcode = "D_CAM_LIST" }, "[]");
        Until(() => !player.IsPlaying);
    }
}
