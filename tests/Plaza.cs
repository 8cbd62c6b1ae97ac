using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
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
    public readonly ConcurrentQueue<(string Service, IDictionary<string, object> Headers, string Body)> Sent = new();
    public readonly GameObject SceneRoot;

    /// <summary>Builds the scene with Application.dataPath at dataPath (the repository's src by default)
    /// and, unless told not to, runs frames until the client has subscribed.</summary>
    public Plaza(string dataPath = null, bool wait = true)
    {
        Directory.SetCurrentDirectory(Root);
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
        backend.Received += (service, headers, body) => Sent.Enqueue((service, headers, body));
    }

    /// <summary>Publishes as a back-end service: string headers arrive as UTF-8 bytes.</summary>
    public void Publish(string service, object headers, string body = "", string routingKey = null) =>
        backend.Publish(service, headers.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(headers)), body, routingKey);

    /// <summary>The headers of the next message the client sends with this opcode.</summary>
    public IDictionary<string, object> Next(string opcode)
    {
        IDictionary<string, object> found = null;
        Until(() => Sent.TryDequeue(out var m) && Text(m.Headers["opcode"]) == opcode && (found = m.Headers) != null);
        return found;
    }

    public T Find<T>() => SceneRoot.GetComponentsInChildren<T>()[0];

    /// <summary>What NLog has written, as Config/NLog.xml says.</summary>
    public static string Log()
    {
        using var file = new FileStream(Path.Combine(AppContext.BaseDirectory, "logs", "client.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(file).ReadToEnd();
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
