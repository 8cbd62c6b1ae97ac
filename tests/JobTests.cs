using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Plaza;

/// <summary>One test a job of JOBS.md, through the scene the example builds and the real broker.</summary>
public class JobTests
{
    [Fact]
    public void StartAndConnect()
    {
        using var plaza = new Plaza(wait: false);
        var panel = MessageController.Instance.NoSignalPanel;
        var text = Field<Text>(panel.GetComponent<NoSignalTextScript>(), "NoSignalText");
        Frames(1);
        Assert.True(panel.activeSelf);
        Until(() => text.text == "Подключение к серверу.");
        Until(() => !panel.activeSelf);

        Run("rabbitmqctl", "close_all_connections test");
        Until(() => panel.activeSelf);
        plaza.Connect();
        Until(() => !panel.activeSelf, 15);
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_SIZE", lane_id = "7.1.69.01", size = "5" });
        Until(() => LaneViewManager.Instance.GetLaneView("7.1.69.01").QueueSize == "5");
    }

    [Fact]
    public void PlazaLayout()
    {
        using var plaza = new Plaza();
        var config = plaza.Find<LaneConfig>();
        var main = Field<GameObject>(config, "mainPlace").transform.Cast<Transform>().Select(t => t.GetComponent<LaneView>()).ToArray();
        Assert.Equal(new[] { "7.1.69.01", "7.1.69.02", "7.1.69.04", "7.1.133.01", "7.1.133.02" }, main.Select(v => v.Id));
        Assert.Equal(new[] { "currentLanePrefab", "currentLanePrefabLeft", "currentLanePrefabRight", "mainLanePrefab", "mainLanePrefab" },
            main.Select(v => v.name.Replace("(Clone)", "")));
        Assert.Equal(0.6f, main[1].transform.localPosition.x);
        Assert.Contains(main[1], LaneViewManager.Instance.LaneRefs["7.1.69.03"]);
        Assert.Equal("03", main[1].ReverseIdText.text);

        var mini = Field<GameObject>(config, "miniMapPlace").transform.Cast<Transform>().Select(t => t.GetComponent<LaneMiniView>().Id);
        Assert.Equal(main.Select(v => v.Id), mini);
        var plazaButton = Assert.Single(UIManager.Instance.PlazaDataList);
        Assert.Equal("69", Field<Text>(plazaButton.viewButton, "Name").text);
        Assert.Equal(3, LaneViewManager.Instance.LaneRefs.Values.SelectMany(v => v).OfType<LaneView>().Where(v => v.PvpName == "69" && v.transform.parent.parent == null).Distinct().Count());

        Assert.True(UIManager.Instance.LaneCardVideoPanel.activeSelf && UIManager.Instance.LaneCardShortcutPanel.activeSelf);
        var video = plaza.Find<VideoManager>();
        Assert.True(Field<GameObject>(video, "VideoPanel3ux2").activeSelf);
        Assert.False(Field<GameObject>(video, "VideoPanel3").activeSelf);
        Assert.Equal(new[] { "overview", "entry" }, Field<VideoPlaceholderController>(video, "LaneCardPlayer").Locations);
        Assert.Equal(new[] { "exit" }, Field<VideoPlaceholderController>(video, "RightPlayer3ux2").Locations);
        Assert.Same(Field<RawImage>(video, "APPPanel3ux2"), MessageController.Instance.APPImage);
        Assert.Equal(1, Field<int>(TransactionManager.Instance, "class_model"));
        Assert.Null(Field<RawImage>(config, "backgroundImage").texture);
    }

    [Fact]
    public void LaneState()
    {
        using var plaza = new Plaza();
        var lane = plaza.Lane("7.1.69.01");
        plaza.Open("7.1.69.01");
        var card = Field<Image>(UIManager.Instance, "LaneMode");
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_STATE", lane_id = "7.1.69.01", state = "CLOSED", mode = 3 });
        Until(() => !lane.laneBack.activeSelf);
        Assert.Equal(State.COLOR_MOD_AUTO, lane.LaneModePic.color);
        Assert.Equal(State.COLOR_MOD_AUTO, card.color);
        Assert.True(UIManager.Instance.CloseLaneIndicator.activeSelf);
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_MODE", lane_id = "7.1.69.01", mode = 1 });
        Until(() => lane.LaneModePic.color == State.COLOR_MOD_MANUAL);
        Assert.Equal(State.COLOR_MOD_MANUAL, card.color);
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_EXT", lane_id = "7.1.69.01", extended = false });
        Until(() => !lane.OverSizeElements.activeSelf);
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_SIZE", lane_id = "7.1.69.01", size = "4" });
        Until(() => UIManager.Instance.QueueSize.text == "4");
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_STATE", lane_id = "7.1.69.01", index = "0", op = "deleted", size = "3" });
        Until(() => lane.QueueSize == "3" && UIManager.Instance.QueueSize.text == "3");

        var reversible = plaza.Lane("7.1.69.02");
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_PHASE", lane_id = "7.1.69.02", state = "ACTIVE", direction = "reverse" });
        Until(() => reversible.Id == "7.1.69.03");
        Assert.Equal(("03", "02"), (reversible.LaneIdText.text, reversible.ReverseIdText.text));
    }

    [Fact]
    public void LaneCard()
    {
        using var plaza = new Plaza();
        var ui = UIManager.Instance;
        var card = Field<EasyTween>(ui, "LanePassportTween").gameObject;
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_STATE", lane_id = "7.1.133.02", state = "CLOSED", mode = 4 });
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_SIZE", lane_id = "7.1.133.02", size = "2" });
        Until(() => plaza.Lane("7.1.133.02").QueueSize == "2");
        plaza.Open("7.1.133.02");
        Assert.True(card.activeSelf);
        Assert.Equal(("ПВП - 133", "02", "2"), (Field<Text>(ui, "PvpNum").text, Field<Text>(ui, "LaneNum").text, ui.QueueSize.text));
        Assert.Equal(State.COLOR_MOD_FAST, Field<Image>(ui, "LaneMode").color);
        Assert.True(ui.CloseLaneIndicator.activeSelf);
        Assert.Equal("c.7.n.1.p.133.l.02", Text(plaza.Next("MS_GET_CAM_LIST")["rqtopic"]));
        Assert.Equal("7.1.133.02", Text(plaza.Next("START_GETTING_SCENARIOS")["laneID"]));
        Assert.Equal("7.1.133.02", Text(plaza.Next("MSG_PASSAGE_LIST_RQ")["lane_id"]));
        var scenario = plaza.Scenario("s1", "OPEN_BARRIER", 1);

        var mini = Field<GameObject>(plaza.Find<LaneConfig>(), "miniMapPlace").GetComponentsInChildren<LaneMiniView>();
        Click(mini.First(v => v.Id == "7.1.69.01"));
        Assert.True(card.activeSelf);
        Assert.Equal(("ПВП - 69", "01"), (Field<Text>(ui, "PvpNum").text, Field<Text>(ui, "LaneNum").text));
        Assert.False(scenario.obj);
        Assert.Empty(ScenarioManager.Instance.ScenarioJournal["7.1.133.02"]);
        Click(plaza.Lane("7.1.69.01"));
        Assert.False(card.activeSelf);
        Assert.Null(ui.CurrentLane);
        Assert.Equal("7.1.69.01", Text(plaza.Next("STOP_GETTING_SCENARIOS")["laneID"]));

        // The mini-map: its camera maps the lane at world x to the mouse at 960 + 100 x, y 80.
        Click(plaza.Named("Navigation69").GetComponent<Button>());
        ui.MiniMap.GetComponent<MiniMapManager>().OnPointerEnter(null);
        Input.Click(new Vector3(960 + 100 * mini.First(v => v.Id == "7.1.69.02").transform.position.x, 80, 0));
        Frames(2);
        Assert.Equal("7.1.69.02", ui.CurrentLane);
        Click(plaza.Named("LaneButtonUIButtonObj").GetComponent<Button>());
        Assert.False(card.activeSelf);
    }

    [Fact]
    public void Dispatchers()
    {
        using var plaza = new Plaza();
        var list = DispatcherListManager.Instance;
        var window = Field<EasyTween>(UIManager.Instance, "UserTween").gameObject;
        Click(plaza.Named("UserButtonObj").GetComponent<Button>());
        Assert.True(window.activeSelf);
        plaza.Next("MS_USER_GET_LIST");
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LIST" }, Plaza.Dispatchers);
        Until(() => list.JobListJournal.Count == 2);
        Frames(1);
        var elements = list.JobListJournal.Select(j => j.obj.GetComponent<UIJobListElement>()).ToArray();
        Assert.Equal(("ИИ", "Иван Иванов"), (Field<Text>(elements[0], "imageText").text, Field<Text>(elements[0], "upperText").text));
        Assert.Equal(new[] { false, true }, elements.Select(e => Field<GameObject>(e, "onDutyStatus").activeSelf));

        Click(elements[0].GetComponent<Button>());
        Assert.True(Field<JournalElement>(list, "LoginFieldJE").gameObject.activeSelf);
        Assert.Equal("Иван Иванов", Field<Text>(list, "LoginName").text);
        var password = Field<InputField>(list, "Password");
        Until(() => password.isFocused);
        Click(plaza.Named("ShowPasswordButton").GetComponent<Button>());
        Assert.Equal(InputField.ContentType.Standard, password.contentType);
        password.text = "wrong";
        Input.Press(KeyCode.Return);
        var login = plaza.Next("MS_USER_LOGIN");
        Assert.Equal(("ivanov", "wrong", "u1"), (Text(login["login"]), Text(login["password"]), Text(login["user_id"])));
        plaza.Publish("LoginEngine", new { opcode = "MS_USERLOGIN_FAILED" });
        Until(() => Field<GameObject>(list, "ValidationText").activeSelf);
        password.text = "secret";
        Click(plaza.Named("SwitchDispatcherButton").GetComponent<Button>());
        Assert.Equal("secret", Text(plaza.Next("MS_USER_LOGIN")["password"]));
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LOGIN_OK" }, "[{\"token\":\"t1\",\"lane\":\"\"}]");
        Until(() => list.isAuthorized);
        Assert.Equal("Иван Иванов", Field<Text>(list, "AppBarUserName").text);
        Assert.False(plaza.Lane("7.1.69.01").Lock.activeSelf);

        plaza.Publish("LoginEngine", new { opcode = "JOBLIST_UPDATE", uuID = "u2", imageColor = "", upperText = "Пётр Сидоров", lowerText = "Смена" });
        Until(() => Field<Text>(elements[1], "upperText").text == "Пётр Сидоров");
        plaza.Publish("LoginEngine", new { opcode = "JOBLIST_DELETE", uuID = "u2" });
        Until(() => list.JobListJournal.Count == 1);

        Click(plaza.Named("LogoutButton").GetComponent<Button>());
        var logout = plaza.Next("MS_USER_LOGOUT");
        Assert.Equal(("u1", "t1"), (Text(logout["user_id"]), Text(logout["token"])));
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LOGOUT_OK" });
        Until(() => !list.isAuthorized);
        Assert.True(plaza.Lane("7.1.69.01").Lock.activeSelf);

        Input.Click(new Vector3(10, 10, 0));
        Frames(2);
        Assert.False(window.activeSelf);
        Click(plaza.Named("LogoutButton").GetComponent<Button>());
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void Scenarios()
    {
        using var plaza = new Plaza();
        plaza.Login();
        plaza.Open("7.1.69.01");
        var page = Field<GameObject>(ScenarioManager.Instance, "PageScenario").transform;
        string[] Shown() => page.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => Field<Text>(t.GetComponent<UIScenarioElement>(), "upperText").text).ToArray();
        plaza.Scenario("s3", "C", 1);
        plaza.Scenario("s1", "A", 0);
        var b = plaza.Scenario("s2", "B", 0);
        Assert.Equal(new[] { "A", "B", "C" }, Shown());
        Assert.False(Field<GameObject>(ScenarioManager.Instance, "NoScenariosText").activeSelf);
        plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_UPDATE", uuID = "s1", laneID = "7.1.69.01", scenarioName = "A", upperText = "A2", lowerText = "", order = "5" });
        Until(() => Shown().SequenceEqual(new[] { "B", "C", "A2" }));
        plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_DELETE", uuID = "s3", laneID = "7.1.69.01" });
        Until(() => Shown().SequenceEqual(new[] { "B", "A2" }));

        Click(Field<Button>(b.UI, "runScenarioButton"));
        var run = plaza.Next("SCENARIO_RUN");
        Assert.Equal(("B", "s2", "u1", "7.1.69.01"), (Text(run["scenarioName"]), Text(run["uuID"]), Text(run["dispatcherID"]), Text(run["laneID"])));
        foreach (var (opcode, state) in new[] { ("SCENARIO_PENDING", "Running"), ("SCENARIO_FULFILL", "Succeed"), ("SCENARIO_REJECT", "Denied") })
        {
            plaza.Publish("WorkFlowEngine", new { opcode, uuID = "s2", laneID = "7.1.69.01", errMessage = "Шлагбаум неисправен" });
            Until(() => b.UI.anim.state == state && b.UI.anim.enabled);
        }
        Assert.Equal("Шлагбаум неисправен", Field<Text>(b.UI, "lowerText").text);
        Until(() => !b.UI.anim.enabled, 8);

        var addVehicle = Field<GameObject>(TransactionManager.Instance, "AddVehicleButton");
        Assert.False(addVehicle.activeSelf);
        plaza.Scenario("s4", "ADD_VEHICLE", 4);
        Assert.True(addVehicle.activeSelf);
        plaza.Scenario("s5", "CREATE_INCIDENT", 5);
        var incident = plaza.Named("CreateIncidentScenarioButton").GetComponent<CreateIncidentScenarioButton>();
        Field<InputField>(incident, "innerText").text = "Авария";
        Field<InputField>(incident, "innerText").text = "Авария\n";
        var create = plaza.Next(m => Text(m.Headers["opcode"]) == "SCENARIO_RUN");
        Assert.Equal(("CREATE_INCIDENT", "s5", "Авария"), (Text(create.Headers["scenarioName"]), Text(create.Headers["uuID"]), create.Body));
        Assert.Equal("", Field<InputField>(incident, "innerText").text);
    }

    [Fact]
    public void Video()
    {
        using var plaza = new Plaza();
        var video = plaza.Find<VideoManager>();
        var card = Field<VideoPlaceholderController>(video, "LaneCardPlayer");
        var right = Field<VideoPlaceholderController>(video, "RightPlayer3ux2");
        plaza.Open("7.1.69.01");
        plaza.Publish("VideoSystem", new { opcode = "D_CAM_LIST" }, "[" + string.Join(",", new[] { "overview", "entry", "exit" }.Select(location =>
            $"{{\"url\":\"rtsp://cam-{location}/live\",\"name\":\"{location}\",\"location\":\"{location}\",\"description\":\"Камера {location}\",\"topic\":\"c.7.n.1.p.69.l.01\"}}")) + "]");
        var player = card.GetComponent<UMP.UniversalMediaPlayer>();
        Until(() => player.IsPlaying);
        Assert.Equal("rtsp://cam-overview/live", player.Path);
        Assert.Equal("Камера overview", Field<Text>(card, "CamDescription").text);
        Assert.Equal(("rtsp://cam-exit/live", true), (right.GetComponent<UMP.UniversalMediaPlayer>().Path, right.GetComponent<UMP.UniversalMediaPlayer>().IsPlaying));
        Assert.False(Field<Button>(right, "SwipeRightButton").gameObject.activeSelf);
        Click(Field<Button>(card, "SwipeRightButton"));
        Assert.Equal("rtsp://cam-entry/live", player.Path);

        Click(plaza.Named("OpenInMileStoneButton").GetComponent<Button>());
        Assert.Equal("cam-entry", Text(plaza.Next("MSG_XPROTECT_OPENWINDOW")["fqid"]));

        Click(plaza.Named("VideoPanelButtonObj").GetComponent<Button>());
        Assert.True(Field<EasyTween>(UIManager.Instance, "VideoTween").gameObject.activeSelf && UIManager.Instance.MiniMap.activeSelf);
        var (large, small) = (Field<GameObject>(UIManager.Instance, "VideoL"), Field<GameObject>(UIManager.Instance, "VideoRU"));
        Click(plaza.Named("SwitchVideoRU").GetComponent<Button>());
        Click(plaza.Named("SwitchVideoRU").GetComponent<Button>());
        Frames(20);
        Assert.Equal((new Vector2(0, 0), new Vector2(1280, 720)), (((RectTransform)small.transform).anchoredPosition, ((RectTransform)small.transform).sizeDelta));
        Assert.Equal((new Vector2(1300, 200), new Vector2(400, 225)), (((RectTransform)large.transform).anchoredPosition, ((RectTransform)large.transform).sizeDelta));
        Assert.Equal((small, large), (Field<GameObject>(UIManager.Instance, "VideoL"), Field<GameObject>(UIManager.Instance, "VideoRU")));

        Click(plaza.Named("LaneButtonUIButtonObj").GetComponent<Button>());
        Assert.False(player.IsPlaying);
        Assert.Same(video.NoCamSprite, card.GetComponent<RawImage>().texture);
    }

    [Fact]
    public void Logging()
    {
        using var plaza = new Plaza();
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LIST" }, "[]");
        Until(() => Log().Contains("INFO Get dispatcher list"));

        Click(plaza.Named("UserButtonObj").GetComponent<Button>());
        plaza.Publish("RequestEngine", new { opcode = "REQUEST_DELETE", uuID = "r404" });
        var sent = plaza.Next(m => m.Service == "Log");
        Assert.Equal(("ERROR", "Request with ID r404 doesn't exist. Failed to Delete Request."), (Text(sent.Headers["status"]), sent.Body));
        var file = File.ReadAllText(Path.Combine(Root, "logs", "dispatcher_1.log"));
        Assert.Contains("INFO Application UIManager.cs User button was clicked", file);
        Assert.Contains("ERROR Application Logger Request with ID r404 doesn't exist", file);
    }
}
