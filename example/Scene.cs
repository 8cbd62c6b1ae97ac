// The host's part: builds the scene that Unity would load (its GameObjects, components and Inspector
// values), since the engine here is a stand-in.
using System;
using System.Collections;
using System.Reflection;
using CymaticLabs.Unity3D.Amqp;
using MaterialUI;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Builds everything under an inactive root and activates it at the end, so every Awake sees its
    /// fields filled, as when Unity loads a scene.
    /// </summary>
    public static GameObject Build()
    {
        var root = new GameObject("Scene");
        root.SetActive(false);
        var managers = Child(root, "Managers");
        managers.AddComponent<NLog>();
        managers.AddComponent<Logger>();
        managers.AddComponent<AmqpClient>();
        managers.AddComponent<JournalCoroutines>();
        managers.AddComponent<LaneViewManager>();
        var prefabs = Child(root, "Prefabs");
        // This holder keeps activeSelf false even after the root is activated at the end, so the
        // element prefabs under it stay inactive templates.
        prefabs.SetActive(false);

        // Fill gives the GameObject field NoSignalPanel a child of that name, so the next line
        // puts the panel script on that child.
        var messages = Fill(Child(root, "MessageController").AddComponent<MessageController>());
        Fill(messages.NoSignalPanel.AddComponent<NoSignalTextScript>());

        // Fill skips any field that is already set. That is why the prefab fields of UIManager and
        // of the managers further down are assigned before their Fill call; otherwise they would
        // get an empty child instead.
        var ui = Child(root, "UIManager").AddComponent<UIManager>();
        // The camera mover comes first, so the plaza button's own move to its plaza is the last.
        var plazaButton = Script<ColliderCameraMover>(Child(prefabs, "plazaViewButtonPrefab")).gameObject;
        ui.plazaViewButtonPrefab = Script<PlazaViewButton>(plazaButton).gameObject;
        Fill(ui);
        // With the EasyTween stub, inactive means closed, so the first OpenCloseObjectAnimation
        // call on each of these panels opens it.
        foreach (var tween in new[] { "LanePassportTween", "UserTween", "VideoTween" })
            Get<EasyTween>(ui, tween).gameObject.SetActive(false);
        Get<GameObject>(ui, "RequestsButtonObj").SetActive(false);
        // Rect writes x and y to both position and anchoredPosition: here (960, 1050) with a size
        // of 1920 by 60.
        Rect(Get<RectTransform>(ui, "AppBar"), 960, 1050, 1920, 60);
        Rect(Script<UserButton>(Get<GameObject>(ui, "UserButtonObj")).transform, 1700, 700, 400, 600);
        Script<LaneButton>(Get<GameObject>(ui, "LaneButtonUIButtonObj"));
        Script<VideoPanelButton>(Get<GameObject>(ui, "VideoPanelButtonObj"));
        Script<RequestsButton>(Child(root, "RequestsButton"));
        // onClick is [NonSerialized], so Fields and Fill never touch it, and its listeners must be
        // added in code as here.
        Child(root, "MiniMapButton").AddComponent<Button>().onClick.AddListener(ui.OnClickONOFFMiniMap);
        // Each of the six navigation objects gets a Button and a ColliderCameraMover whose ID is
        // the suffix of its name, e.g. "Navigation69" gets ID "69".
        foreach (var id in new[] { "Map", "Central", "69", "133", "177", "Table" })
            Script<ColliderCameraMover>(Child(root, "Navigation" + id)).ID = id;
        Rect(Get<GameObject>(ui, "VideoL").transform, 0, 0, 1280, 720);
        Rect(Get<GameObject>(ui, "VideoRU").transform, 1300, 200, 400, 225);
        Rect(Get<GameObject>(ui, "VideoRD").transform, 1300, -200, 400, 225);
        // Script has already filled the string field position with "", and Set then overwrites it
        // with "RU" or "RD".
        foreach (var position in new[] { "RU", "RD" })
            Set(Script<SwitchVideoButton>(Child(root, "SwitchVideo" + position)), "position", position);

        var camera = Child(root, "MainCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraMover>();
        // The camera's x and y come from State.CAM_POS_MAIN, and its z is set to -10.
        camera.transform.position = new Vector3(State.CAM_POS_MAIN.x, State.CAM_POS_MAIN.y, -10);

        // Set inactive here, the mini-map stays hidden when the root is activated, until other
        // code activates it.
        ui.MiniMap.SetActive(false);
        var miniMap = ui.MiniMap.AddComponent<MiniMapManager>();
        // The texture's 1440 by 160 gives a ratio of 1440 / 160 = 9, the aspect given to the
        // mini-map camera below.
        ui.MiniMap.AddComponent<RawImage>().texture = new Texture2D(1440, 160);
        ui.MiniMap.transform.position = new Vector3(240, 0, 0);
        miniMap.miniMapCam = Child(root, "MiniMapCamera").AddComponent<Camera>();
        miniMap.miniMapCam.transform.position = new Vector3(0, -101.035f, -10);
        (miniMap.miniMapCam.orthographicSize, miniMap.miniMapCam.aspect) = (0.8f, 9f);

        var lanes = Child(root, "LaneConfig").AddComponent<LaneConfig>();
        foreach (var prefab in new[] { "mainLanePrefab", "currentLanePrefab", "currentLanePrefabLeft", "currentLanePrefabRight" })
            Set(lanes, prefab, Fill(Child(prefabs, prefab).AddComponent<LaneView>()).gameObject);
        var miniLane = Fill(Child(prefabs, "miniLanePrefab").AddComponent<LaneMiniView>());
        miniLane.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.16f, 0.5f);
        Set(lanes, "miniLanePrefab", miniLane.gameObject);
        // Fill(lanes) creates the miniMapPlace child, and it is then moved to y = -100, inside the
        // mini-map camera's view.
        Get<GameObject>(Fill(lanes), "miniMapPlace").transform.position = new Vector3(0, -100, 0);

        // Part gives each VideoPlaceholderController field of VideoManager a UniversalMediaPlayer
        // and a RawImage on the same child object.
        var video = Fill(Child(root, "VideoManager").AddComponent<VideoManager>());
        Set(Get<VideoPlaceholderController>(video, "LaneCardPlayer"), "playerID", "lanecard");
        Script<OpenInMileStoneButton>(Child(root, "OpenInMileStoneButton"));

        var transactions = Fill(Child(root, "TransactionManager").AddComponent<TransactionManager>());
        // PayClass_JE was built by Journal, which already added a Button, so Script reuses that
        // Button rather than adding a second one.
        Script<PayClassButton>(Get<JournalElement>(transactions, "PayClass_JE").gameObject);
        Script<PayClassReturnButton>(Get<Button>(transactions, "PayClass_button_return").gameObject);
        for (int i = 1; i <= 4; i++)
            Script<ChangePayClassTypeButton>(Child(Get<GameObject>(transactions, "PayClass_classContainer"), "Class" + i)).number = i.ToString();
        var grnz = Get<JournalElement>(transactions, "GRNZ_JE").gameObject;
        Script<GRNZButton>(grnz);
        Script<ChangeGRNZButton>(Child(grnz, "ChangeGRNZButton"));
        Script<GRNZReturnButton>(Get<Button>(transactions, "GRNZ_button_return").gameObject);
        // The lambda drops the new text. Only the change itself triggers OnGRNZChanged, and the
        // stub InputField raises it only when the text really differs.
        Get<InputField>(transactions, "GRNZ_inputField").onValueChanged.AddListener(text => transactions.OnGRNZChanged());
        var transponder = Get<JournalElement>(transactions, "TransponderNumber_JE").gameObject;
        Script<TransponderNumberButton>(transponder);
        Script<ChangeTransponderNumberButton>(Child(transponder, "ChangeTransponderNumberButton"));
        Script<TransponderNumberReturnButton>(Get<Button>(transactions, "TransponderNumber_button_return").gameObject);
        Get<InputField>(transactions, "TransponderNumber_inputField").onValueChanged.AddListener(text => transactions.OnTransponderNumberChanged());
        var cathegory = Get<JournalElement>(transactions, "Cathegory_JE").gameObject;
        Script<CathegoryButton>(cathegory);
        for (int i = 1; i <= 2; i++)
            Script<ChangeCathegoryButton>(Child(cathegory, "Cathegory" + i)).number = i;
        Script<CathegoryReturnButton>(Get<Button>(transactions, "Cathegory_button_return").gameObject);
        Script<ReleaseTSButton>(Get<GameObject>(transactions, "ReleaseTSButton"));
        Script<DeleteTSButton>(Get<GameObject>(transactions, "DeleteTSButton"));
        Script<FastAccessScenarioButton>(Get<GameObject>(transactions, "AddVehicleButton")).scenarioName = "ADD_VEHICLE";

        var scenarios = Child(root, "ScenarioManager").AddComponent<ScenarioManager>();
        Set(scenarios, "BacisScenarioPrefab", Prefab<UIScenarioElement>(prefabs, "BacisScenarioPrefab").gameObject);
        Fill(scenarios);
        var incidentScenario = Script<CreateIncidentScenarioButton>(Child(root, "CreateIncidentScenarioButton"));
        Get<InputField>(incidentScenario, "innerText").onValueChanged.AddListener(text => incidentScenario.OnScenarioTextChanged());

        var control = Script<IncidentControlBtn>(Child(prefabs, "BacisControlButtonPrefab")).gameObject;
        var incidents = Child(root, "IncidentManager").AddComponent<IncidentManager>();
        // The inspector callback runs after Journal and before Fill(element). Values set in it,
        // such as the shared control-button prefab, therefore survive Fill.
        Set(incidents, "BacisIncidentPrefab", Prefab<UIIncidentElement>(prefabs, "BacisIncidentPrefab", incident =>
        {
            incident.GetComponent<JournalElement>().isExpandable = true;
            Set(incident, "BacisControlButtonPrefab", control);
        }).gameObject);
        Fill(incidents);

        var drives = Child(root, "DrivesManager").AddComponent<DrivesManager>();
        var transponderText = Child(prefabs, "BacisTransponderText");
        transponderText.AddComponent<Text>();
        // Every drive element prefab gets the same BacisTransponderText object as its transponder
        // text.
        Set(drives, "BacisDrivesPrefab", Prefab<UIPassElement>(prefabs, "BacisDrivesPrefab", pass =>
        {
            // Journal already put a MaterialRipple on this object, so ripple is that one and not a
            // new child.
            Set(pass, "ripple", pass.GetComponent<MaterialRipple>());
            Set(pass, "rect", pass.transform);
            Set(pass, "BacisTransponderText", transponderText);
        }).gameObject);
        Fill(drives);
        Script<UpdatePassagesListButton>(Child(root, "UpdatePassagesListButton"));

        var requests = Child(root, "RequestManager").AddComponent<RequestManager>();
        Set(requests, "BacisRequestPrefab", Prefab<UIRequestElement>(prefabs, "BacisRequestPrefab").gameObject);
        Fill(requests);

        var dispatchers = Child(root, "DispatcherListManager").AddComponent<DispatcherListManager>();
        Set(dispatchers, "BacisJobListPrefab", Prefab<UIJobListElement>(prefabs, "BacisJobListPrefab").gameObject);
        Fill(dispatchers);
        Script<LogoutButton>(Get<GameObject>(dispatchers, "LogoutButton"));
        Script<SwitchDispatcherButton>(Get<GameObject>(dispatchers, "SwitchDispatcherButton"));
        Script<ShowPasswordButton>(Child(root, "ShowPasswordButton"));
        Get<GameObject>(dispatchers, "PVPNum").AddComponent<Text>();
        Get<JournalElement>(dispatchers, "LoginFieldJE").isExpandable = true;
        var password = Get<InputField>(dispatchers, "Password");
        password.contentType = InputField.ContentType.Password;
        password.gameObject.AddComponent<Image>();
        password.gameObject.AddComponent<InputFieldBehaviour>();

        Fill(Child(root, "Tooltip").AddComponent<Tooltip>());
        Child(root, "TooltipTextUI").AddComponent<TooltipTextUI>().text = "Подсказка";
        var scroll = Child(root, "ScrollList").AddComponent<WheelScrollInertia>();
        scroll.TransRef = Rect(Child(scroll.gameObject, "Content").transform, 0, 0, 400, 1000);
        Set(scroll, "ScrollRef", scroll.gameObject.AddComponent<ScrollRect>());
        Get<ScrollRect>(scroll, "ScrollRef").content = scroll.TransRef;
        Script<QuitButton>(Child(root, "QuitButton"));

        // Activation reaches every object whose own activeSelf is true. The Prefabs holder and the
        // MiniMap stay inactive.
        root.SetActive(true);
        return root;
    }

    /// <summary>A script on an object with a Button; its Button fields point at that Button.</summary>
    static T Script<T>(GameObject go) where T : Component
    {
        // An existing Button is reused, so two scripts on one object share a single Button.
        var button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
        var script = go.AddComponent<T>();
        // Every serialized Button field, including those declared in base classes, points at this
        // one Button. Fill then sees them as set and leaves them alone.
        foreach (var f in Fields(typeof(T)))
            if (f.FieldType == typeof(Button)) f.SetValue(script, button);
        return Fill(script);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static RectTransform Rect(Transform transform, float x, float y, float width, float height)
    {
        // This throws InvalidCastException if the object's transform is not a RectTransform.
        var rect = (RectTransform)transform;
        rect.position = new Vector3(x, y, 0);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    /// <summary>A journal element with the Button and MaterialRipple its code looks up, and its Inspector sizes.</summary>
    static JournalElement Journal(GameObject go)
    {
        var je = go.AddComponent<JournalElement>();
        (je.btn, je.rectTr) = (go.AddComponent<Button>(), (RectTransform)go.transform);
        go.AddComponent<MaterialRipple>();
        (je.begin, je.end, je.step) = (40f, 100f, 7);
        // The height of 40 equals the begin value set just above.
        je.rectTr.sizeDelta = new Vector2(400, 40);
        // btn and rectTr are already set, so Fill leaves them alone.
        return Fill(je);
    }

    /// <summary>A list element prefab under the inactive holder: its script on a journal element.</summary>
    static T Prefab<T>(GameObject prefabs, string name, Action<T> inspector = null) where T : Component
    {
        var go = Child(prefabs, name);
        var je = Journal(go);
        var element = go.AddComponent<T>();
        // Every serialized JournalElement field of the element points at the same journal element
        // on its own object.
        foreach (var f in Fields(typeof(T)))
            if (f.FieldType == typeof(JournalElement)) f.SetValue(element, je);
        inspector?.Invoke(element);
        return Fill(element);
    }

    static Component Part(GameObject go, Type type)
    {
        // Transform and RectTransform fields get the object's own transform. No component is added
        // for them.
        if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
        // JournalElement fields go through Journal, so they get its Button, ripple and sizes like
        // the list prefabs.
        if (type == typeof(JournalElement)) return Journal(go);
        var part = go.AddComponent(type);
        if (part is VideoPlaceholderController)
        {
            go.AddComponent<UMP.UniversalMediaPlayer>();
            go.AddComponent<RawImage>();
        }
        // Fill recurses only into components from UIManager's assembly. Library components such as
        // Button or Text keep their defaults.
        return part.GetType().Assembly == typeof(UIManager).Assembly ? Fill(part) : part;
    }

    static FieldInfo[] Fields(Type type)
    {
        var fields = new System.Collections.Generic.List<FieldInfo>();
        // The type must derive from MonoBehaviour, or the walk never meets it and fails on a null
        // type. The fields of MonoBehaviour itself are never collected. DeclaredOnly on each level
        // is what lists the private fields of base classes, with no duplicates.
        for (; type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                    fields.Add(f);
        return fields.ToArray();
    }

    /// <summary>
    /// Fills every empty serialized field as the scene file would: an object field with a child named
    /// after it carrying that component, an asset with a blank one, text with "", a list or array empty.
    /// </summary>
    static T Fill<T>(T component) where T : Component
    {
        foreach (var f in Fields(component.GetType()))
        {
            var t = f.FieldType;
            var value = f.GetValue(component);
            // An existing array of Unity objects has every element replaced by a blank asset named
            // after the field and its index, e.g. a three-element field "icons" gives "icons0" to
            // "icons2".
            if (value is Array assets && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType()))
                for (int i = 0; i < assets.Length; i++)
                    assets.SetValue(Asset(t.GetElementType(), f.Name + i), i);
            // Value-type fields always box to non-null, so they keep their values. Any field set
            // before Fill is also kept.
            if (value != null) continue;
            if (t == typeof(string)) value = "";
            else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
            else if (typeof(IList).IsAssignableFrom(t)) value = Activator.CreateInstance(t);
            else if (t == typeof(GameObject)) value = Child(component.gameObject, f.Name);
            else if (typeof(Component).IsAssignableFrom(t)) value = Part(Child(component.gameObject, f.Name), t);
            else if (typeof(UnityEngine.Object).IsAssignableFrom(t)) value = Asset(t, f.Name);
            // A reference type that matches none of the cases above stays null.
            f.SetValue(component, value);
        }
        return component;
    }

    /// <summary>A blank placeholder for missing art.</summary>
    static UnityEngine.Object Asset(Type type, string name)
    {
        // Texture fields get a 16 by 16 Texture2D. Other asset types must have a public
        // parameterless constructor for Activator.
        var asset = type == typeof(Texture) ? new Texture2D(16, 16) : (UnityEngine.Object)Activator.CreateInstance(type);
        asset.name = name;
        return asset;
    }

    /// <summary>
    /// Only serialized fields are found. An unknown name gives null, and Get or Set then throws
    /// NullReferenceException.
    /// </summary>
    static FieldInfo Field(object target, string name) => Array.Find(Fields(target.GetType()), f => f.Name == name);

    /// <summary>
    /// A wrong T throws InvalidCastException.
    /// </summary>
    public static T Get<T>(object target, string name) => (T)Field(target, name).GetValue(target);

    static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);
}
