using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The scene the example builds, run against the real broker; the back-end services are played from
/// here: their exchanges are declared, their messages published, and what the client sends them kept.
/// </summary>
public class Plaza : IDisposable
{
    public static readonly string Root = FindRoot();
    Backend backend;
    readonly List<(string Service, IDictionary<string, object> Headers, string Body)> sent = new();
    public readonly GameObject SceneRoot;

    /// <summary>Builds the scene with Application.dataPath at dataPath (the repository's src by default)
    /// and, unless told not to, runs frames until the client has subscribed.</summary>
    public Plaza(string dataPath = null, bool wait = true)
    {
        Directory.SetCurrentDirectory(Root);
        // A new start of the program: the Logger begins again with file 1.
        foreach (var (name, value) in new[] { ("isStarted", (object)false), ("counter", 1) })
            typeof(Logger).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        if (Directory.Exists(Path.Combine(Root, "logs")))
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "logs"), "dispatcher_*.log")) File.Delete(file);
        Application.dataPath = dataPath ?? Path.Combine(Root, "src");
        Connect();
        SceneRoot = Scene.Build();
        if (wait) Until(() => Field<bool>(MessageController.Instance, "isRMQConnected"));
    }

    static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "Config"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>Starts the back-end stand-in: it declares the exchanges and keeps what the client sends.</summary>
    public void Connect()
    {
        backend = new Backend(Root);
        backend.Received += (service, headers, body) => { lock (sent) sent.Add((service, headers, body)); };
    }

    /// <summary>Also keeps what the client publishes to this exchange.</summary>
    public void Listen(string service, string exchange) => backend.Listen(service, exchange);

    /// <summary>Publishes as a back-end service: string headers arrive as UTF-8 bytes.</summary>
    public void Publish(string service, object headers, string body = "", string routingKey = null) =>
        backend.Publish(service, headers.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(headers)), body, routingKey);

    /// <summary>The first message the client has sent, and the test not yet taken, that matches.</summary>
    public (string Service, IDictionary<string, object> Headers, string Body) Next(Func<(string Service, IDictionary<string, object> Headers, string Body), bool> match)
    {
        var found = default((string, IDictionary<string, object>, string));
        Until(() =>
        {
            lock (sent)
            {
                int i = sent.FindIndex(m => match(m));
                if (i < 0) return false;
                found = sent[i];
                sent.RemoveAt(i);
                return true;
            }
        });
        return found;
    }

    public IDictionary<string, object> Next(string opcode) => Next(m => m.Headers.TryGetValue("opcode", out var o) && Text(o) == opcode).Headers;

    /// <summary>Messages with this opcode the client has sent and the test not taken.</summary>
    public int Count(string opcode)
    {
        Settle();
        lock (sent) return sent.Count(m => m.Headers.TryGetValue("opcode", out var o) && Text(o) == opcode);
    }

    /// <summary>The scene's object with this name, active or not.</summary>
    public GameObject Named(string name) => Named(SceneRoot.transform, name).gameObject;

    static Transform Named(Transform parent, string name) =>
        parent.name == name ? parent : parent.Cast<Transform>().Select(child => Named(child, name)).FirstOrDefault(found => found != null);

    /// <summary>The lane view of the main place with this id.</summary>
    public LaneView Lane(string id) => Field<GameObject>(Find<LaneConfig>(), "mainPlace").GetComponentsInChildren<LaneView>().First(v => v.Id == id);

    /// <summary>Opens the lane card with a click on the lane's view.</summary>
    public void Open(string id)
    {
        Click(Lane(id));
        Assert.Equal(id, UIManager.Instance.CurrentLane);
    }

    /// <summary>Logs the dispatcher u1 in, as the dispatcher would: the list, a click on the name, the password.</summary>
    public void Login()
    {
        Click(Field<GameObject>(UIManager.Instance, "UserButtonObj").GetComponent<UserButton>());
        Publish("LoginEngine", new { opcode = "MS_USER_LIST" }, Dispatchers);
        Until(() => DispatcherListManager.Instance.JobListJournal.Count == 2);
        Frames(1);
        Click(DispatcherListManager.Instance.JobListJournal[0].obj.GetComponent<Button>());
        Field<InputField>(DispatcherListManager.Instance, "Password").text = "secret";
        Click(Field<GameObject>(DispatcherListManager.Instance, "SwitchDispatcherButton").GetComponent<Button>());
        Next("MS_USER_LOGIN");
        Publish("LoginEngine", new { opcode = "MS_USER_LOGIN_OK" }, "[{\"token\":\"t1\",\"lane\":\"\"}]");
        Until(() => DispatcherListManager.Instance.isAuthorized);
    }

    public const string Dispatchers = "[{\"login\":\"ivanov\",\"name\":\"Иван Иванов\",\"title\":\"Диспетчер\",\"user_id\":\"u1\",\"active\":false},"
        + "{\"login\":\"petrov\",\"name\":\"Пётр  Петров\",\"title\":\"Старший\",\"user_id\":\"u2\",\"active\":true}]";

    /// <summary>A scenario the WorkFlowEngine creates for the open lane.</summary>
    public ScenarioElement Scenario(string uuID, string name, int order)
    {
        var lane = UIManager.Instance.CurrentLane;
        Publish("WorkFlowEngine", new { opcode = "SCENARIO_CREATE", uuID, laneID = lane, scenarioName = name, upperText = name, order = order.ToString() });
        ScenarioElement found = null;
        Until(() => (found = ScenarioManager.Instance.ScenarioJournal[lane].Find(x => x.uuID == uuID)) != null);
        return found;
    }

    public T Find<T>() => SceneRoot.GetComponentsInChildren<T>()[0];

    /// <summary>What NLog has written, as Config/NLog.xml says.</summary>
    public static string Log()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "logs", "client.log");
        if (!File.Exists(path)) return "";
        using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(file).ReadToEnd();
    }

    /// <summary>What the Logger has written to its first file, as Config/LoggerConfig.xml says.</summary>
    public static string DispatcherLog()
    {
        var file = Path.Combine(Root, "logs", "dispatcher_1.log");
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    /// <summary>A copy of the repository's Config, changed by edit, for a scene that reads it; returns its dataPath.</summary>
    public static string Copy(System.Action<string> edit)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "Config"));
        foreach (var file in Directory.GetFiles(Path.Combine(Root, "Config")))
            File.Copy(file, Path.Combine(dir, "Config", Path.GetFileName(file)));
        edit(Path.Combine(dir, "Config"));
        return Path.Combine(dir, "src");
    }

    public static string Text(object header) => Backend.Text(header);

    public static void Until(Func<bool> done, double seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Host.Frame();
            Thread.Sleep(5);
        }
    }

    /// <summary>Gives the broker time to deliver what was published, then runs a few frames.</summary>
    public static void Settle()
    {
        Thread.Sleep(300);
        Frames(5);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Host.Frame();
    }

    /// <summary>A pointer click, as the EventSystem delivers it.</summary>
    public static void Click(Component target)
    {
        foreach (var handler in target.gameObject.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData());
        Host.Frame();
    }

    public static T Field<T>(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(name);
    }

    public static string Run(string file, string args)
    {
        using var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true });
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    public void Dispose()
    {
        Host.Shutdown();
        Application.dataPath = null;
        backend.Dispose();
    }
}
