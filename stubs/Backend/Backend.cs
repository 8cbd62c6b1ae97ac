// Stand-in for the plaza's back-end services (DW, VideoSystem, IncidentSystem, DrivesSystem,
// WorkFlowEngine, LoginEngine, RequestEngine, Screenshots): it declares their exchanges, prints what the
// client sends to them and publishes what a person, a test or a script gives it. It decides nothing itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

public class Backend : IDisposable
{
    readonly XElement services;
    readonly IConnection connection;
    readonly IModel channel;

    /// <summary>A message the client sent: the service, its headers, its body.</summary>
    public event Action<string, IDictionary<string, object>, string> Received;

    /// <summary>Reads Config/ under root, declares every exchange there and listens on the request ones
    /// (and on the log exchange of Config/LoggerConfig.xml, when it exists).</summary>
    public Backend(string root)
    {
        services = XElement.Load(Path.Combine(root, "Config", "MicroserviceExchangeConfig.xml"));
        connection = new ConnectionFactory().CreateConnection();
        channel = connection.CreateModel();
        foreach (var service in services.Elements())
        {
            channel.ExchangeDeclare((string)service.Element("ResponceExchangeName"), ((string)service.Element("ResponceExchangeType")).ToLowerInvariant());
            Listen(service.Name.LocalName, (string)service.Element("RequestExchangeName"));
        }
        var logger = Path.Combine(root, "Config", "LoggerConfig.xml");
        if (File.Exists(logger))
            Listen("Log", (string)XElement.Load(logger).Element("NodeExchange"));
    }

    /// <summary>Declares the exchange and reports what is published to it as from service.</summary>
    public void Listen(string service, string exchange)
    {
        if (exchange == null) return;
        channel.ExchangeDeclare(exchange, "topic");
        var queue = channel.QueueDeclare().QueueName;
        channel.QueueBind(queue, exchange, "#");
        var consumer = new EventingBasicConsumer(channel);
        consumer.Received += (sender, e) => Received?.Invoke(service, e.BasicProperties.Headers ?? new Dictionary<string, object>(), Encoding.UTF8.GetString(e.Body.ToArray()));
        channel.BasicConsume(queue, true, consumer);
    }

    /// <summary>Publishes to the service's response exchange with its routing key, unless one is given.</summary>
    public void Publish(string service, IDictionary<string, object> headers, string body, string routingKey = null)
    {
        var node = services.Element(service) ?? throw new ArgumentException("Unknown service " + service);
        var props = channel.CreateBasicProperties();
        props.Headers = headers;
        channel.BasicPublish((string)node.Element("ResponceExchangeName"), routingKey ?? (string)node.Element("ResponceExchangeRoutingKey"), props, Encoding.UTF8.GetBytes(body ?? ""));
    }

    /// <summary>{"service": ..., "headers": {...}, "body": ..., "routingKey": ...}: JSON strings become
    /// string headers, numbers int headers, booleans bool headers.</summary>
    public void Publish(string line)
    {
        var message = JsonDocument.Parse(line).RootElement;
        var headers = new Dictionary<string, object>();
        if (message.TryGetProperty("headers", out var h))
            foreach (var p in h.EnumerateObject())
                headers[p.Name] = p.Value.ValueKind switch
                {
                    JsonValueKind.String => p.Value.GetString(),
                    JsonValueKind.Number => p.Value.GetInt32(),
                    JsonValueKind.True or JsonValueKind.False => p.Value.GetBoolean(),
                    _ => throw new ArgumentException("Header " + p.Name + " is neither a string, a number nor a boolean")
                };
        Publish(message.GetProperty("service").GetString(), headers,
            message.TryGetProperty("body", out var body) ? body.GetString() : "",
            message.TryGetProperty("routingKey", out var key) ? key.GetString() : null);
    }

    public static string Text(object header) => header is byte[] bytes ? Encoding.UTF8.GetString(bytes) : header?.ToString();

    public void Dispose() => connection.Dispose();

    static void Main()
    {
        using var backend = new Backend(Directory.GetCurrentDirectory());
        backend.Received += (service, headers, body) => Console.WriteLine(service + " <- "
            + string.Join(", ", headers.Select(p => p.Key + "=" + Text(p.Value))) + Environment.NewLine + "    " + body);
        Console.WriteLine("Back-end services ready: one JSON message a line, to publish.");
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            try { backend.Publish(line); }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }
    }
}
