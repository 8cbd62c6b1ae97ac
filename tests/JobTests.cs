/*
 * Exercises the client end to end through one Plaza per test, created in a using block. Broker
 * messages go in through Publish, what the client sends comes out through Next, and clicks and
 * typing go through the static helpers and the stub's Input. The resulting scene is then checked
 * through members read by name with Field. Effects of a published message are awaited with Until,
 * while effects of a click are asserted at once. Expected texts keep the client's Russian wording
 * and must match its strings exactly.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CymaticLabs.Unity3D.Amqp;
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
        // The no-signal panel is expected to be up after one frame, then to show the connecting
        // text, then to hide once the connection is made.
        Frames(1);
        Assert.True(panel.activeSelf);
        Until(() => text.text == "Подключение к серверу.");
        Until(() => !panel.activeSelf);

        // rabbitmqctl close_all_connections takes a reason text as its last argument; dropping
        // every broker connection must bring the no-signal panel back.
        Run("rabbitmqctl", "close_all_connections test");
        Until(() => panel.activeSelf);
        plaza.Connect();
        Until(() => !panel.activeSelf, 15);
        // A queue-size message that reaches the lane view after Connect shows that messages are
        // delivered again on the new connection, not only that the panel went away.
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_SIZE", lane_id = "7.1.69.01", size = "5" });
        Until(() => LaneViewManager.Instance.GetLaneView("7.1.69.01").QueueSize == "5");
    }

    [Fact]
    public void PlazaLayout()
    {
        using var plaza = new Plaza();
        var config = plaza.Find<LaneConfig>();
        // Main lanes are read in their child order under mainPlace; their names, without the
        // (Clone) suffix that Instantiate adds, show which prefab each lane was built from.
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
        // Counts the distinct LaneViews of PVP 69 whose parent is a root object; the same view can
        // appear under several ids in LaneRefs, hence Distinct.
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
        // Mode 3 is expected to give the auto colour on the lane and on the open card alike; mode
        // 1 below gives the manual one, and in LaneCard mode 4 gives the fast one.
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_STATE", lane_id = "7.1.69.01", state = "CLOSED", mode = 3 });
        Until(() => !lane.laneBack.activeSelf);
        // Colours are compared through Color.Equals, which accepts a summed channel difference
        // under 0.0001.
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
        // A deleted queue entry carries the new size, 3, which must reach both the lane and the
        // open card.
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
        // The lane's state and queue are set before the card opens, so the card must show values
        // that are already known: PVP 133, lane 02, queue 2, fast mode and the closed indicator.
        plaza.Publish("DW", new { opcode = "EV_L2_LANE_STATE", lane_id = "7.1.133.02", state = "CLOSED", mode = 4 });
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_SIZE", lane_id = "7.1.133.02", size = "2" });
        Until(() => plaza.Lane("7.1.133.02").QueueSize == "2");
        plaza.Open("7.1.133.02");
        Assert.True(card.activeSelf);
        Assert.Equal(("ПВП - 133", "02", "2"), (Field<Text>(ui, "PvpNum").text, Field<Text>(ui, "LaneNum").text, ui.QueueSize.text));
        Assert.Equal(State.COLOR_MOD_FAST, Field<Image>(ui, "LaneMode").color);
        Assert.True(ui.CloseLaneIndicator.activeSelf);
        // Opening a lane card sends three requests, for cameras, scenarios and passages, each
        // naming the lane in its own field and format.
        Assert.Equal("c.7.n.1.p.133.l.02", Text(plaza.Next("MS_GET_CAM_LIST")["rqtopic"]));
        Assert.Equal("7.1.133.02", Text(plaza.Next("START_GETTING_SCENARIOS")["laneID"]));
        Assert.Equal("7.1.133.02", Text(plaza.Next("MSG_PASSAGE_LIST_RQ")["lane_id"]));
        var scenario = plaza.Scenario("s1", "OPEN_BARRIER", 1);

        var mini = Field<GameObject>(plaza.Find<LaneConfig>(), "miniMapPlace").GetComponentsInChildren<LaneMiniView>();
        Click(mini.First(v => v.Id == "7.1.69.01"));
        Assert.True(card.activeSelf);
        Assert.Equal(("ПВП - 69", "01"), (Field<Text>(ui, "PvpNum").text, Field<Text>(ui, "LaneNum").text));
        // Through Object's bool conversion, the scenario object tests false once destroyed, and
        // the old lane's scenario journal is empty after another lane's card opens.
        Assert.False(scenario.obj);
        Assert.Empty(ScenarioManager.Instance.ScenarioJournal["7.1.133.02"]);
        // Clicking the lane that is already open closes the card, clears CurrentLane and stops the
        // scenario feed for that lane.
        Click(plaza.Lane("7.1.69.01"));
        Assert.False(card.activeSelf);
        Assert.Null(ui.CurrentLane);
        Assert.Equal("7.1.69.01", Text(plaza.Next("STOP_GETTING_SCENARIOS")["laneID"]));

        // The mini-map: its camera maps the lane at world x to the mouse at 960 + 100 x, y 80.
        Click(plaza.Named("Navigation69").GetComponent<Button>());
        ui.MiniMap.GetComponent<MiniMapManager>().OnPointerEnter(null);
        // For a lane at world x = 2 the click lands at (1160, 80); OnPointerEnter is called
        // directly just before it.
        Input.Click(new Vector3(960 + 100 * mini.First(v => v.Id == "7.1.69.02").transform.position.x, 80, 0));
        // The stub's Input reports the click only during the frame after Input.Click, so frames
        // must run before the current lane can change.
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
        // The Plaza.Dispatchers body is expected to yield two dispatchers, and one more frame runs
        // before their elements are read.
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LIST" }, Plaza.Dispatchers);
        Until(() => list.JobListJournal.Count == 2);
        Frames(1);
        var elements = list.JobListJournal.Select(j => j.obj.GetComponent<UIJobListElement>()).ToArray();
        Assert.Equal(("ИИ", "Иван Иванов"), (Field<Text>(elements[0], "imageText").text, Field<Text>(elements[0], "upperText").text));
        Assert.Equal("ПП", Field<Text>(elements[1], "imageText").text);
        // Only the second dispatcher shows the on-duty mark.
        Assert.Equal(new[] { false, true }, elements.Select(e => Field<GameObject>(e, "onDutyStatus").activeSelf));

        Click(elements[0].GetComponent<Button>());
        Assert.True(Field<JournalElement>(list, "LoginFieldJE").gameObject.activeSelf);
        Assert.Equal("Иван Иванов", Field<Text>(list, "LoginName").text);
        var password = Field<InputField>(list, "Password");
        // The password field takes focus after a dispatcher is chosen, and the show-password
        // button then switches it to plain text.
        Until(() => password.isFocused);
        Click(plaza.Named("ShowPasswordButton").GetComponent<Button>());
        Assert.Equal(InputField.ContentType.Standard, password.contentType);
        password.text = "wrong";
        // Return counts only during the next frame, and it must send the login with the typed
        // password and the dispatcher's login and id.
        Input.Press(KeyCode.Return);
        var login = plaza.Next("MS_USER_LOGIN");
        Assert.Equal(("ivanov", "wrong", "u1"), (Text(login["login"]), Text(login["password"]), Text(login["user_id"])));
        plaza.Publish("LoginEngine", new { opcode = "MS_USERLOGIN_FAILED" });
        Until(() => Field<GameObject>(list, "ValidationText").activeSelf);
        password.text = "secret";
        // After a failed login, the switch button sends the login again with the current password.
        Click(plaza.Named("SwitchDispatcherButton").GetComponent<Button>());
        Assert.Equal("secret", Text(plaza.Next("MS_USER_LOGIN")["password"]));
        // The token t1 from a successful login must come back in the logout request below, and
        // being authorized unlocks the lanes.
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LOGIN_OK" }, "[{\"token\":\"t1\",\"lane\":\"\"}]");
        Until(() => list.isAuthorized);
        Assert.Equal("Иван Иванов", Field<Text>(list, "AppBarUserName").text);
        Assert.False(plaza.Lane("7.1.69.01").Lock.activeSelf);

        // An update with an empty imageColor still changes the text of the existing element, and a
        // delete leaves one of the two elements.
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

        // A click at (10, 10), outside the window, closes it once frames have run; a second logout
        // while logged out then sets the quit flag.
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
        // Shown lists the upper texts of the active scenario elements in page order, so it checks
        // both what is visible and in which order.
        string[] Shown() => page.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => Field<Text>(t.GetComponent<UIScenarioElement>(), "upperText").text).ToArray();
        plaza.Scenario("s3", "C", 1);
        plaza.Scenario("s1", "A", 0);
        var b = plaza.Scenario("s2", "B", 0);
        // C is published first with 1, and A and B with 0, yet C comes last; raising s1's order to
        // 5 then moves A2 to the end.
        Assert.Equal(new[] { "A", "B", "C" }, Shown());
        Assert.False(Field<GameObject>(ScenarioManager.Instance, "NoScenariosText").activeSelf);
        plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_UPDATE", uuID = "s1", laneID = "7.1.69.01", scenarioName = "A", upperText = "A2", lowerText = "", order = "5" });
        Until(() => Shown().SequenceEqual(new[] { "B", "C", "A2" }));
        plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_DELETE", uuID = "s3", laneID = "7.1.69.01" });
        Until(() => Shown().SequenceEqual(new[] { "B", "A2" }));

        Click(Field<Button>(b.UI, "runScenarioButton"));
        var run = plaza.Next("SCENARIO_RUN");
        Assert.Equal(("B", "s2", "u1", "7.1.69.01"), (Text(run["scenarioName"]), Text(run["uuID"]), Text(run["dispatcherID"]), Text(run["laneID"])));
        // Each status message must put the element's animator in the matching state and enable it;
        // the reject's error text stays on the element, and the animator turns itself off later.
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
        // Only the text that ends with a newline is expected to submit: the sent body is the text
        // without the newline, and the field is emptied.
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
        // D_CAM_LIST gives three cameras for lane 69.01, one per location; overview is expected in
        // the card player and exit in the right player.
        plaza.Publish("VideoSystem", new { opcode = "D_CAM_LIST" }, "[" + string.Join(",", new[] { "overview", "entry", "exit" }.Select(location =>
            $"{{\"url\":\"rtsp://cam-{location}/live\",\"name\":\"{location}\",\"location\":\"{location}\",\"description\":\"Камера {location}\",\"topic\":\"c.7.n.1.p.69.l.01\"}}")) + "]");
        var player = card.GetComponent<UMP.UniversalMediaPlayer>();
        Until(() => player.IsPlaying);
        Assert.Equal("rtsp://cam-overview/live", player.Path);
        Assert.Equal("Камера overview", Field<Text>(card, "CamDescription").text);
        Assert.Equal(("rtsp://cam-exit/live", true), (right.GetComponent<UMP.UniversalMediaPlayer>().Path, right.GetComponent<UMP.UniversalMediaPlayer>().IsPlaying));
        Assert.False(Field<Button>(right, "SwipeRightButton").gameObject.activeSelf);
        // The card player's locations are overview and entry, so swiping right moves it to entry;
        // the right player has only exit and hides its swipe button.
        Click(Field<Button>(card, "SwipeRightButton"));
        Assert.Equal("rtsp://cam-entry/live", player.Path);

        Click(plaza.Named("OpenInMileStoneButton").GetComponent<Button>());
        // The fqid is expected to be cam-entry, the host part of the entry stream's url.
        Assert.Equal("cam-entry", Text(plaza.Next("MSG_XPROTECT_OPENWINDOW")["fqid"]));

        Click(plaza.Named("VideoPanelButtonObj").GetComponent<Button>());
        Assert.True(Field<EasyTween>(UIManager.Instance, "VideoTween").gameObject.activeSelf && UIManager.Instance.MiniMap.activeSelf);
        var (large, small) = (Field<GameObject>(UIManager.Instance, "VideoL"), Field<GameObject>(UIManager.Instance, "VideoRU"));
        Click(plaza.Named("SwitchVideoRU").GetComponent<Button>());
        Click(plaza.Named("SwitchVideoRU").GetComponent<Button>());
        Frames(20);
        // After the frames the two video panels have traded places and sizes; Vector2 equality
        // accepts the tiny float error that an animation can leave.
        Assert.Equal((new Vector2(0, 0), new Vector2(1280, 720)), (((RectTransform)small.transform).anchoredPosition, ((RectTransform)small.transform).sizeDelta));
        Assert.Equal((new Vector2(1300, 200), new Vector2(400, 225)), (((RectTransform)large.transform).anchoredPosition, ((RectTransform)large.transform).sizeDelta));
        // The fields themselves are swapped too, so VideoL now refers to the panel that was small.
        Assert.Equal((small, large), (Field<GameObject>(UIManager.Instance, "VideoL"), Field<GameObject>(UIManager.Instance, "VideoRU")));

        Click(plaza.Named("LaneButtonUIButtonObj").GetComponent<Button>());
        // Closing the card stops the player and puts the no-camera image in its place.
        Assert.False(player.IsPlaying);
        Assert.Same(video.NoCamSprite, card.GetComponent<RawImage>().texture);
    }

    [Fact]
    public void Logging()
    {
        using var plaza = new Plaza();
        // An empty dispatcher list is enough for the INFO line that the log must show.
        plaza.Publish("LoginEngine", new { opcode = "MS_USER_LIST" }, "[]");
        Until(() => Log().Contains("INFO Get dispatcher list"));

        Click(plaza.Named("UserButtonObj").GetComponent<Button>());
        plaza.Publish("RequestEngine", new { opcode = "REQUEST_DELETE", uuID = "r404" });
        // Deleting an unknown request is expected to give an ERROR twice, as a message to the Log
        // service and as a line in the dispatcher log file.
        var sent = plaza.Next(m => m.Service == "Log");
        Assert.Equal(("ERROR", "Request with ID r404 doesn't exist. Failed to Delete Request."), (Text(sent.Headers["status"]), sent.Body));
        var file = DispatcherLog();
        Assert.Contains("INFO Application UIManager.cs User button was clicked", file);
        Assert.Contains("ERROR Application Logger Request with ID r404 doesn't exist", file);
    }

    [Fact]
    public void ClockAndVersion()
    {
        using var plaza = new Plaza();
        // The version label must hold the whole file text exactly, with nothing trimmed.
        Assert.Equal(File.ReadAllText(Path.Combine(Root, "src", "Resources", "VERSION.txt")), Field<Text>(UIManager.Instance, "VersionText").text);
        var (time, current) = (UIManager.Instance.TimeText, Field<Text>(DispatcherListManager.Instance, "CurrentTime"));
        (time.text, current.text) = ("", "");
        Until(() => time.text == System.DateTime.Now.ToShortTimeString() && current.text == System.DateTime.Now.ToString("HH:mm"), 3);
    }

    [Fact]
    public void Navigation()
    {
        using var plaza = new Plaza();
        var ui = UIManager.Instance;
        var camera = plaza.Named("MainCamera").transform;
        // Each entry gives the button to press, the image that must show its white sprite, the
        // camera position and whether the mini-map stays visible.
        foreach (var (id, image, white, position, miniMap) in new[] {
            ("Map", "Image_Map", "MapViewWhite", State.CAM_POS_NAV_MAP, false), ("69", "Image_69", "White_69", State.CAM_POS_69, true),
            ("133", "Image_133", "White_133", State.CAM_POS_133, true), ("177", "Image_177", "White_177", State.CAM_POS_177, true),
            ("Table", "Image_Table", "TableViewWhite", State.CAM_POS_TABLE, true), ("Central", "Image_Central", "CentralViewWhite", State.CAM_POS_MAIN, false) })
        {
            Click(plaza.Named("Navigation" + id).GetComponent<Button>());
            // The cast drops z, so only the camera's x and y are compared, within Vector2's small
            // tolerance.
            Assert.Equal(position, (Vector2)camera.position);
            Assert.Same(Field<Sprite>(ui, white), Field<Image>(ui, image).sprite);
            Assert.Equal(miniMap, ui.MiniMap.activeSelf);
        }
        // Central, pressed last, leaves the map button grey again.
        Assert.Same(Field<Sprite>(ui, "MapViewGrey"), Field<Image>(ui, "Image_Map").sprite);

        var miniMapButton = plaza.Named("MiniMapButton").GetComponent<Button>();
        // The mini-map button hides the mini-map; after the map view, which hides it as well, the
        // button shows it again.
        Click(miniMapButton);
        Assert.False(ui.MiniMap.activeSelf);
        Click(plaza.Named("NavigationMap").GetComponent<Button>());
        Click(miniMapButton);
        Assert.True(ui.MiniMap.activeSelf);

        var plazaButton = ui.PlazaDataList[0];
        Click(plazaButton.viewButton);
        Assert.Equal(plazaButton.camPos, (Vector2)camera.position);
        Assert.Same(Field<Sprite>(plazaButton.viewButton, "BtnSpriteWhite"), Field<Image>(plazaButton.viewButton, "BtnImage").sprite);
    }

    [Fact]
    public void LaneDevices()
    {
        using var plaza = new Plaza();
        var refs = LaneViewManager.Instance.LaneRefs["7.1.69.01"];
        // LaneRefs can list a view more than once, so Distinct leaves the two views of lane 69.01.
        var views = refs.OfType<LaneView>().Distinct().ToArray();
        var mini = refs.OfType<LaneMiniView>().First();
        Assert.Equal(2, views.Length);
        // The Entry, POS and Exit loops are drawn as the top, middle and bottom loop sprites of
        // every view.
        foreach (var (zone, loop) in new[] { ("Entry", "TopLoop"), ("POS", "MidLoop"), ("Exit", "BotLoop") })
        {
            plaza.Publish("DW", new { opcode = "EV_L2_DEVS_LOOP", lane_id = "7.1.69.01", zone, state = "ON" });
            Until(() => views.All(v => Field<SpriteRenderer>(v, loop).sprite == v.LoopON));
        }
        plaza.Publish("DW", new { opcode = "EV_L2_DEVS_LIGHTS", lane_id = "7.1.69.01", zone = "Entry", mode = "RED" });
        plaza.Publish("DW", new { opcode = "EV_L2_DEVS_LIGHTS", lane_id = "7.1.69.01", zone = "Exit", mode = "GREEN" });
        // Entry maps to the top light and Exit to the bottom one, on both views and on the
        // mini-map lane.
        Until(() => views.All(v => v.TrafficLightTop.sprite == v.TrafficLightTopRED && v.TrafficLightBot.sprite == v.TrafficLightBotGREEN)
            && mini.TrafficLightTop.sprite == mini.TrafficLightTopRED && mini.TrafficLightBot.sprite == mini.TrafficLightBotGREEN);
        plaza.Publish("DW", new { opcode = "EV_L2_DEVS_BARRIER", lane_id = "7.1.69.01", zone = "Entry", device_state = "OPEN" });
        plaza.Publish("DW", new { opcode = "EV_L2_DEVS_BARRIER", lane_id = "7.1.69.01", zone = "Exit", device_state = "OPEN" });
        Until(() => views.All(v => !v.TopBarrier.activeSelf && !v.BotBarrier.activeSelf) && !mini.TopBarrier.activeSelf);
    }

    [Fact]
    public void TransactionJournal()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        var tm = TransactionManager.Instance;
        // The payment started 65 seconds ago, so the time on the lane is expected to read 1
        // minute.
        var start = System.DateTime.Now.AddSeconds(-65);
        plaza.Publish("WorkFlowEngine", Transaction("OBU", start, "", pan: "1234567"));
        Until(() => Field<GameObject>(tm, "TransactionFields").activeSelf);
        Assert.False(Field<GameObject>(tm, "LineIsEmptyText").activeSelf);
        // M gives month and day and T the long time, both in the current culture, as the client is
        // expected to format them.
        Assert.Equal("Дата и время въезда: " + start.ToString("M") + ", " + start.ToString("T"), Field<Text>(tm, "EntryTime_text").text);
        Assert.Equal(("Класс ТС на въезде: 2", "Класс ТС на оплате: 2", "Тариф: Тариф 2"),
            (Field<Text>(tm, "RecognisedClass_text").text, Field<Text>(tm, "PayClass_upperText").text, Field<Text>(tm, "Tariff_text").text));
        Assert.Equal(("Способ оплаты: OBU", "Номер транспондера: 1234567"), (Field<Text>(tm, "PaymentType_text").text, Field<Text>(tm, "TransponderNumber_upperText").text));
        Assert.False(tm.ErrorMsgField.activeSelf);
        Until(() => Field<Text>(tm, "TimeOnLane_text").text.StartsWith("Время нахождения на полосе: 1 мин"), 3);

        // Sending the same transaction again with a message in mop_msg shows that message in the
        // error field.
        plaza.Publish("WorkFlowEngine", Transaction("OBU", start, "Транспондер в стоп-листе", pan: "1234567"));
        Until(() => tm.ErrorMsgField.activeSelf && tm.ErrorMsgFieldText.text == "Транспондер в стоп-листе");
        plaza.Publish("WorkFlowEngine", new { opcode = "TRANSACTION_CLEAR", laneID = "7.1.69.01" });
        Until(() => Field<GameObject>(tm, "LineIsEmptyText").activeSelf);
        Assert.False(Field<GameObject>(tm, "TransactionFields").activeSelf);
    }

    [Fact]
    public void OperatorOverrides()
    {
        using var plaza = new Plaza();
        plaza.Login();
        plaza.Open("7.1.69.01");
        var tm = TransactionManager.Instance;
        // SET_CLASS, PUSH_TRANSACTION and DELETE_VEHICLE scenarios are registered for the lane
        // before any override is tried.
        foreach (var (uuID, name) in new[] { ("sc", "SET_CLASS"), ("sp", "PUSH_TRANSACTION"), ("sd", "DELETE_VEHICLE") })
            plaza.Scenario(uuID, name, 0);
        plaza.Publish("WorkFlowEngine", Transaction("GRNZ", System.DateTime.Now, "", plate: "А001АА77"));
        Until(() => Field<GameObject>(tm, "TransactionFields").activeSelf);
        Assert.Equal("Гос. регистрационный знак (ГРНЗ): А001АА77", Field<Text>(tm, "GRNZ_upperText").text);
        void Done(string uuID) => plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_FULFILL", uuID, laneID = "7.1.69.01" });

        Click(plaza.Named("Class3").GetComponent<Button>());
        var setClass = plaza.Next(m => Plaza.Text(m.Headers["opcode"]) == "SCENARIO_RUN");
        // Choosing class 3 runs SET_CLASS with claimed_class 3 in the body, and only the
        // SCENARIO_FULFILL for sc marks the class as changed.
        Assert.Equal(("SET_CLASS", "{\"claimed_class\":\"3\"}"), (Text(setClass.Headers["scenarioName"]), setClass.Body));
        Done("sc");
        Until(() => tm.PayClass_IsChanged);
        Assert.Equal("Класс переопределен: 3", Field<Text>(tm, "PayClass_lowerText").text);
        Assert.Same(Field<Sprite>(tm, "CarClassIcon_3"), Field<Image>(tm, "PayClass_icon").sprite);
        Click(Field<Button>(tm, "PayClass_button_return"));
        // Returning the class sends the transaction's own class, 2, through the same scenario.
        Assert.Equal("{\"claimed_class\":\"2\"}", plaza.Next(m => Plaza.Text(m.Headers["opcode"]) == "SCENARIO_RUN").Body);
        Done("sc");
        Until(() => !tm.PayClass_IsChanged);
        Assert.False(Field<Text>(tm, "PayClass_lowerText").gameObject.activeSelf);

        var release = Field<GameObject>(tm, "ReleaseTSButton");
        Click(Field<JournalElement>(tm, "GRNZ_JE").btn);
        var grnz = Field<InputField>(tm, "GRNZ_inputField");
        Until(() => grnz.isFocused);
        // A carriage return ends the plate input just as a newline does; an edited plate shows the
        // release button, and returning the plate hides it.
        grnz.text = "В777ОР99\r";
        Assert.Equal("Гос. регистрационный знак (ГРНЗ): В777ОР99", Field<Text>(tm, "GRNZ_lowerText").text);
        Assert.True(release.activeSelf);
        Click(Field<Button>(tm, "GRNZ_button_return"));
        Assert.False(Field<Text>(tm, "GRNZ_lowerText").gameObject.activeSelf);
        Assert.False(release.activeSelf);

        var transponder = Field<InputField>(tm, "TransponderNumber_inputField");
        var cathegory = Field<JournalElement>(tm, "Cathegory_JE").btn;
        Click(Field<JournalElement>(tm, "TransponderNumber_JE").btn);
        Until(() => transponder.isFocused);
        // An entered transponder disables the category choice until the transponder is returned.
        transponder.text = "998877\n";
        Assert.Equal("Номер транспондера: 998877", Field<Text>(tm, "TransponderNumber_lowerText").text);
        Assert.False(cathegory.enabled);
        Click(Field<Button>(tm, "TransponderNumber_button_return"));
        Assert.True(cathegory.enabled);
        Click(plaza.Named("Cathegory1").GetComponent<Button>());
        Assert.Equal("разрешен", Field<Text>(tm, "Cathegory_upperText").text);
        Click(Field<Button>(tm, "Cathegory_button_return"));
        Assert.Equal("<нет>", Field<Text>(tm, "Cathegory_upperText").text);

        Click(plaza.Named("Cathegory2").GetComponent<Button>());
        transponder.text = "556677\r";
        // Category 2 and transponder 556677 go into PUSH_TRANSACTION; with no class override
        // active, claimed_class is 0.
        Click(release.GetComponent<Button>());
        var push = plaza.Next(m => Plaza.Text(m.Headers["opcode"]) == "SCENARIO_RUN");
        Assert.Equal(("PUSH_TRANSACTION", "sp", "{\"claimed_class\":0,\"exempt_user\":2,\"pan\":\"556677\"}"), (Text(push.Headers["scenarioName"]), Text(push.Headers["uuID"]), push.Body));
        plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_PENDING", uuID = "sp", laneID = "7.1.69.01" });
        // A rejection shows its error until the scenario is fulfilled.
        plaza.Publish("WorkFlowEngine", new { opcode = "SCENARIO_REJECT", uuID = "sp", laneID = "7.1.69.01", errMessage = "Отказ АСУ" });
        Until(() => tm.ErrorMsgScenarioField.activeSelf && tm.ErrorMsgScenarioFieldText.text == "Отказ АСУ");
        Done("sp");
        Until(() => !tm.ErrorMsgScenarioField.activeSelf);
        Assert.Equal("Номер транспондера: 556677", Field<Text>(tm, "TransponderNumber_upperText").text);
        // The plate and the class were not overridden and keep their values; the transponder takes its new one.
        Assert.Equal(("А001АА77", "556677"), (tm.TransactionDict["7.1.69.01"].grnz, tm.TransactionDict["7.1.69.01"].pan));
        Assert.Equal(("Гос. регистрационный знак (ГРНЗ): А001АА77", "Класс ТС на оплате: 2"), (Field<Text>(tm, "GRNZ_upperText").text, Field<Text>(tm, "PayClass_upperText").text));

        Click(Field<GameObject>(tm, "DeleteTSButton").GetComponent<Button>());
        var delete = plaza.Next(m => Plaza.Text(m.Headers["opcode"]) == "SCENARIO_RUN");
        Assert.Equal(("DELETE_VEHICLE", "sd"), (Text(delete.Headers["scenarioName"]), Text(delete.Headers["uuID"])));
    }

    [Fact]
    public void Incidents()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        var dt = System.DateTime.Now.AddMinutes(-2).ToString("yyyy-MM-dd HH:mm:ss");
        // These four bytes are the header that Texture2D.LoadImage checks for PNG, and the test
        // later reads them back from the texture.
        var icon = System.Convert.ToBase64String(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });
        string Incident(string lane, string uuid) => $"{{\"lane_id\":\"{lane}\",\"dt\":\"{dt}\",\"uuid\":\"{uuid}\",\"badge\":\"#FF0000\",\"icon\":\"{icon}\",\"title\":\"Затор\","
            + $"\"source\":\"{new string('и', 50)}\",\"message\":\"{new string('с', 50)}\",\"controls\":[1,2]}}";
        // i1 and i3 go to lane 69.01 and i2 to 69.02, so the counters read 2 and 1, and the 69.02
        // element is inactive while the 69.01 card is open.
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_LIST" }, $"{{\"operationId\":\"o1\",\"incidents\":[{Incident("7.1.69.01", "i1")},{Incident("7.1.69.02", "i2")}]}}");
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_CREATE" }, Incident("7.1.69.01", "i3"));
        var journal = IncidentManager.Instance.IncidentJournal;
        Until(() => journal["7.1.69.01"].Count == 2);
        var lane = plaza.Lane("7.1.69.01");
        Assert.Equal((true, "2"), (lane.alertElements.activeSelf, lane.countOfIncident.text));
        Assert.Equal("1", plaza.Lane("7.1.69.02").countOfIncident.text);
        Assert.False(journal["7.1.69.02"][0].obj.activeSelf);

        var ui = journal["7.1.69.01"][1].UI;
        // A source and a message of 50 characters are cut to 45, followed by three dots.
        Assert.Equal(("Затор", new string('и', 45) + "...", new string('с', 45) + "..."), (Field<Text>(ui, "Title").text, Field<Text>(ui, "upperText").text, Field<Text>(ui, "innerText").text));
        var shortDate = System.DateTime.Parse(dt).ToShortDateString();
        // The expected date drops the last five characters of the culture's short date and appends
        // the short time.
        Assert.Equal(shortDate.Remove(shortDate.Length - 5) + " " + System.DateTime.Parse(dt).ToShortTimeString(), Field<Text>(ui, "dateTime").text);
        // Read as #RRGGBB, #FF0000 is red 1, green 0, blue 0 with full alpha, and Color's alpha
        // defaults to 1, so new Color(1, 0, 0) matches.
        Assert.Equal(new Color(1, 0, 0), Field<Image>(ui, "Badge").color);
        Assert.Equal(System.Convert.FromBase64String(icon), ((Texture2D)Field<RawImage>(ui, "Icon").texture).bytes);
        Until(() => Field<Text>(ui, "TimeOnLane").text.StartsWith("2 мин"), 3);

        // After i1 is deleted, the element read above is still i3's; its controls 1 and 2 give two
        // buttons, and the second sends control 2 for i3.
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_DELETE" }, "{\"lane_id\":\"7.1.69.01\",\"operationId\":\"o2\",\"uuid\":\"i1\"}");
        Until(() => lane.countOfIncident.text == "1");
        var control = ui.ControlPanel.transform.Cast<Transform>().Select(t => t.GetComponent<IncidentControlBtn>()).ToArray();
        Assert.Equal(2, control.Length);
        Click(control[1].Btn);
        var sent = plaza.Next(m => Plaza.Text(m.Headers["opcode"]) == "MSG_INCIDENT_CONTROL");
        Assert.Equal("{\"lane_id\":\"7.1.69.01\",\"operationId\":\"MSG_INCIDENT_CONTROL\",\"uuid\":\"i3\",\"control\":2}", sent.Body);
    }

    [Fact]
    public void Passages()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        // Pass builds one passage: its time is 12:0 followed by n mod 10, its class is n mod 5,
        // and its transaction is t followed by n.
        string Pass(int n, string title, bool anomaly) => $"{{\"lane_id\":\"7.1.69.01\",\"uuid\":\"p{n}\",\"time\":\"12:0{n % 10}\",\"title\":[{title}],"
            + $"\"recognized_plate\":\"А00{n}АА\",\"claimed_class\":\"{n % 5}\",\"class_string\":\"Класс 2/3\",\"acquirer\":\"Банк\",\"payment_mean\":\"Карта\","
            + $"\"anomaly\":{(anomaly ? "true" : "false")},\"anomaly_reason\":\"Несовпадение класса\",\"transaction\":{{\"uuid\":\"t{n}\",\"recognized_plate\":\"А00{n}АА\"}}}}";
        plaza.Publish("DrivesSystem", new { opcode = "MSG_PASSAGE_LIST" }, $"[{Pass(3, "", false)},{Pass(2, "\"OBU 1\",\"OBU 2\",\"OBU 3\"", true)},{Pass(1, "\"Проезд\"", false)}]");
        var journal = DrivesManager.Instance.DrivesJournal["7.1.69.01"];
        // The list arrives as p3, p2, p1 and the journal holds it reversed: p1 with one title uses
        // the two-line view, p2 with three titles and an anomaly the three-line view, and p3 with
        // no title an empty upper text.
        Until(() => journal.Count == 3);
        Assert.Equal("", Field<Text>(journal[2].UI, "upper_text_two_strings").text);
        var (two, three) = (journal[0].UI, journal[1].UI);
        Assert.True(Field<GameObject>(two, "two_strings_view").activeSelf);
        Assert.Equal(("Проезд", "Банк • Карта", "t1"), (Field<Text>(two, "upper_text_two_strings").text, Field<Text>(two, "lower_text_two_strings").text, Field<Text>(two, "uuid_drop_down").text));
        Assert.True(Field<GameObject>(three, "three_strings_view").activeSelf);
        Assert.Equal(("OBU 1", "Несовпадение класса"), (Field<Text>(three, "upper_text_three_strings").text, Field<Text>(three, "anomaly_reason_three_strings").text));
        var je = three.GetComponent<JournalElement>();
        // Titles after the first go to the drop-down panel, which makes the element expandable.
        Assert.Equal(new[] { "OBU 2", "OBU 3" }, je.dropDownPanel.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.True(je.isExpandable);

        plaza.Publish("DrivesSystem", new { opcode = "MSG_PASSAGE_DATA" }, "[" + string.Join(",", Enumerable.Range(1, 55).Select(n => Pass(n, "\"Проезд\"", false))) + "]");
        // Of 55 passages the journal keeps 50, with p50 first.
        Until(() => journal.Count == 50 && journal[0].passData.uuid == "p50");
        Click(plaza.Named("UpdatePassagesListButton").GetComponent<Button>());
        Assert.Equal("7.1.69.01", Text(plaza.Next("MSG_PASSAGE_LIST_RQ")["lane_id"]));
    }

    [Fact]
    public void Requests()
    {
        using var plaza = new Plaza();
        plaza.Listen("RequestEngine", "requestengine.responce");
        var requests = RequestManager.Instance;
        plaza.Publish("RequestEngine", new { opcode = "REQUEST_CREATE", uuID = "r1", visibleID = "17", upperText = "Помощь", lowerText = "Полоса 2", dateTime = "12:00", laneID = "7.1.69.02" });
        Until(() => requests.RequestJournal.Count == 1);
        // A single request shows the counter with 1 and hides the no-requests text.
        Assert.Equal((true, "1"), (Field<GameObject>(requests, "Counter").activeSelf, Field<Text>(requests, "CounterText").text));
        Assert.False(Field<GameObject>(requests, "NoRequestsText").activeSelf);
        var ui = requests.RequestJournal[0].UI;
        plaza.Publish("RequestEngine", new { opcode = "REQUEST_UPDATE", uuID = "r1", visibleID = "17", upperText = "Срочно", lowerText = "Полоса 2", dateTime = "12:01" });
        Until(() => Field<Text>(ui, "upperText").text == "Срочно");
        // Clicking a request opens its lane; accepting it removes it, hides the counter and sends
        // REQUEST_ACCEPT with its uuID.
        Click(ui.GetComponent<Button>());
        Assert.Equal("7.1.69.02", UIManager.Instance.CurrentLane);
        Click(Field<Button>(ui, "AcceptRequestButton"));
        Assert.Empty(requests.RequestJournal);
        Assert.False(Field<GameObject>(requests, "Counter").activeSelf);
        Assert.Equal("r1", Text(plaza.Next("REQUEST_ACCEPT")["uuID"]));

        plaza.Publish("RequestEngine", new { opcode = "SET_PIC", laneID = "7.1.69.01", pic = "SET_CLOCK_ON" });
        var lane = plaza.Lane("7.1.69.01");
        // SET_CLOCK_ON shows the clock picture on the lane, and SET_PIC_OFF hides it.
        Until(() => lane.Request.gameObject.activeSelf && lane.Request.sprite == lane.Clock);
        plaza.Publish("RequestEngine", new { opcode = "SET_PIC", laneID = "7.1.69.01", pic = "SET_PIC_OFF" });
        Until(() => !lane.Request.gameObject.activeSelf);
    }

    [Fact]
    public void Screenshots()
    {
        using var plaza = new Plaza();
        plaza.Open("7.1.69.01");
        // Publishing waits until MessageController holds a screenshot subscription, and closing
        // the card must drop it again.
        Until(() => Field<object>(MessageController.Instance, "Screenshots_Subscription") != null);
        foreach (var key in new[] { "APP", "ARM" })
            plaza.Publish("Screenshots", new { topic = "c.7.n.1.p.69.l.01." + key }, key + " picture", "c.7.n.1.p.69.l.01." + key);
        byte[] Shown(RawImage image) => (image.texture as Texture2D)?.bytes;
        // Each body is 11 bytes, the UTF-8 length of APP picture and of ARM picture, so the wait
        // ends once both images hold their bytes.
        Until(() => Shown(MessageController.Instance.APPImage)?.Length == 11 && Shown(MessageController.Instance.ARMImage)?.Length == 11);
        Assert.Equal("ARM picture", System.Text.Encoding.UTF8.GetString(Shown(MessageController.Instance.ARMImage)));
        Click(plaza.Named("LaneButtonUIButtonObj").GetComponent<Button>());
        var noCam = plaza.Find<VideoManager>().NoCamSprite;
        Until(() => MessageController.Instance.APPImage.texture == noCam && MessageController.Instance.ARMImage.texture == noCam);
        Assert.Null(Field<object>(MessageController.Instance, "Screenshots_Subscription"));
    }

    [Fact]
    public void SmallUiBehaviours()
    {
        using var plaza = new Plaza();
        var tooltip = Field<Text>(plaza.Find<Tooltip>(), "TooltipText");
        var hint = plaza.Find<TooltipTextUI>();
        // The pointer events are called directly; the tooltip shows the hint's text on enter and
        // hides on exit, each after one frame.
        hint.OnPointerEnter(null);
        Frames(1);
        Assert.Equal((true, "Подсказка"), (tooltip.gameObject.activeSelf, tooltip.text));
        hint.OnPointerExit(null);
        Frames(1);
        Assert.False(tooltip.gameObject.activeSelf);

        plaza.Open("7.1.69.01");
        plaza.Publish("IncidentSystem", new { opcode = "MSG_INCIDENT_CREATE" }, "{\"lane_id\":\"7.1.69.01\",\"dt\":\"2026-01-01 10:00:00\",\"uuid\":\"i1\",\"badge\":\"\",\"title\":\"t\",\"source\":\"s\",\"message\":\"m\"}");
        Until(() => IncidentManager.Instance.IncidentJournal["7.1.69.01"].Count == 1);
        Frames(1);
        var je = IncidentManager.Instance.IncidentJournal["7.1.69.01"][0].obj.GetComponent<JournalElement>();
        Click(je.btn);
        // Each click on the incident element toggles its height between 40 and 100 and shows or
        // hides its drop-down panel.
        Until(() => je.isOpen && je.rectTr.sizeDelta.y == 100 && je.dropDownPanel.activeSelf);
        Click(je.btn);
        Until(() => !je.isOpen && je.rectTr.sizeDelta.y == 40 && !je.dropDownPanel.activeSelf);

        var password = Field<InputField>(DispatcherListManager.Instance, "Password");
        password.Select();
        Frames(1);
        // Selecting the password field colours it cyan, and selecting another field turns it gray.
        Assert.Equal(State.COLOR_CYAN, password.GetComponent<Image>().color);
        Field<InputField>(TransactionManager.Instance, "GRNZ_inputField").Select();
        Frames(1);
        Assert.Equal(State.COLOR_GRAY, password.GetComponent<Image>().color);

        var scroll = plaza.Find<WheelScrollInertia>();
        scroll.OnScroll(new UnityEngine.EventSystems.PointerEventData { scrollDelta = new Vector2(0, -1) });
        Frames(30);
        // One notch of downward scroll is expected to have moved the content to y 100 after 30
        // frames, compared to two decimal places.
        Assert.Equal(100f, scroll.TransRef.anchoredPosition.y, 2);
    }

    [Fact]
    public void Quit()
    {
        using var plaza = new Plaza();
        Click(plaza.Named("QuitButton").GetComponent<Button>());
        Assert.True(Host.QuitRequested);
        // The quit flag is already set, so Host.Run runs no frame and goes straight to Shutdown,
        // which sends OnApplicationQuit to each registered MonoBehaviour before forgetting every
        // object; the client must then be disconnected.
        Host.Run();
        Assert.False(AmqpClient.Instance.IsConnected);
    }

    /// <summary>TRANSACTION_DATA as the WorkFlowEngine sends it for the lane 7.1.69.01, class 2.</summary>
    public static object Transaction(string mop, System.DateTime start, string message, string vehicle = "v1", string pan = "", string receipt = "", string bk = "", string csc = "", string plate = "") =>
        new { opcode = "TRANSACTION_DATA", mop, mop_msg = message, laneID = "7.1.69.01", vehicle_uuid = vehicle, startpayment_dt = start.ToString("yyyy-MM-dd HH:mm:ss"),
            pre_class = 2, vclass = 2, fare = 150, fare_name = "Тариф 2", pan, receipt, bk, csc, plate };
}
