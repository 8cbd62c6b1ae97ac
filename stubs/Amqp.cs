// Stand-in for the CymaticLabs AMQP client for Unity (CymaticLabs.Unity3D.Amqp), handing on to
// RabbitMQ.Client against a real broker. Messages arrive on the client's threads and are handed to the
// subscribers' handlers in AmqpClient.Update, on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using UnityEngine;

namespace CymaticLabs.Unity3D.Amqp
{
    public enum AmqpExchangeTypes { Direct, Fanout, Headers, Topic }

    /// <summary>The properties a published message carries over.</summary>
    public interface IAmqpMessageProperties
    {
        IDictionary<string, object> Headers { get; set; }
        string CorrelationId { get; set; }
        byte DeliveryMode { get; set; }
        string Expiration { get; set; }
    }

    public class AmqpReceivedMessage
    {
        public IBasicProperties Properties { get; internal set; }
        public byte[] Body { get; internal set; }
    }

    public class AmqpExchangeReceivedMessage
    {
        public AmqpExchangeSubscription Subscription { get; internal set; }
        public AmqpReceivedMessage Message { get; internal set; }
    }

    public class AmqpQueueReceivedMessage
    {
        public AmqpQueueSubscription Subscription { get; internal set; }
        public AmqpReceivedMessage Message { get; internal set; }
    }

    /// <summary>A server-named queue bound to an exchange with a routing key. The services declare their
    /// exchanges, so the type is not needed to bind.</summary>
    public class AmqpExchangeSubscription
    {
        public string ExchangeName { get; }
        public string RoutingKey { get; }
        public Action<AmqpExchangeReceivedMessage> Handler { get; }

        public AmqpExchangeSubscription(string exchangeName, AmqpExchangeTypes exchangeType, string routingKey, Action<AmqpExchangeReceivedMessage> handler)
        {
            ExchangeName = exchangeName;
            RoutingKey = routingKey;
            Handler = handler;
        }
    }

    /// <summary>A consumer on a named queue; with useAck each message is acknowledged once handled.</summary>
    public class AmqpQueueSubscription
    {
        public string QueueName { get; }
        public bool UseAck { get; }
        public Action<AmqpQueueReceivedMessage> Handler { get; }

        public AmqpQueueSubscription(string queueName, bool useAck, Action<AmqpQueueReceivedMessage> handler)
        {
            QueueName = queueName;
            UseAck = useAck;
            Handler = handler;
        }
    }

    public class AmqpClient : MonoBehaviour
    {
        public string Host = "localhost";
        public int Port = 5672;
        public string Username = "guest";
        public string Password = "guest";
        public string VirtualHost = "/";

        public static AmqpClient Instance { get; private set; }

        IConnection connection;
        IModel channel;
        readonly Dictionary<object, IModel> subscriptions = new Dictionary<object, IModel>();
        readonly ConcurrentQueue<Action> received = new ConcurrentQueue<Action>();

        public bool IsConnected => connection != null && connection.IsOpen;

        void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            while (received.TryDequeue(out var handle))
                UnityEngine.Host.Guard(handle);
        }

        void OnApplicationQuit()
        {
            DisconnectFromHost();
        }

        /// <summary>Connects; a failure is logged and leaves the client disconnected.</summary>
        public void ConnectToHost()
        {
            var factory = new ConnectionFactory
            {
                HostName = Host, Port = Port, UserName = Username, Password = Password, VirtualHost = VirtualHost,
                AutomaticRecoveryEnabled = false, RequestedConnectionTimeout = TimeSpan.FromSeconds(2)
            };
            try { connection = factory.CreateConnection(); }
            catch (Exception e) { Debug.Log("AMQP connection to " + Host + ":" + Port + " failed: " + e.Message); }
        }

        public void DisconnectFromHost()
        {
            try { connection?.Close(); }
            catch (Exception e) { Debug.Log(e.Message); }
            connection = null;
            channel = null;
            subscriptions.Clear();
        }

        /// <summary>RabbitMQ closes a channel on a broker error, so the next call opens a new one.</summary>
        IModel Channel => channel != null && channel.IsOpen ? channel : (channel = connection.CreateModel());

        IModel Listen(IModel model, string queue, bool autoAck, Action<IModel, BasicDeliverEventArgs> handle)
        {
            var consumer = new EventingBasicConsumer(model);
            consumer.Received += (sender, e) => received.Enqueue(() => handle(model, e));
            model.BasicConsume(queue, autoAck, consumer);
            return model;
        }

        static AmqpReceivedMessage Read(BasicDeliverEventArgs e) =>
            new AmqpReceivedMessage { Properties = e.BasicProperties, Body = e.Body.ToArray() };

        public static void Connect() => Instance.ConnectToHost();

        public static void DeclareQueue(string name, bool durable, bool exclusive, bool autoDelete) =>
            Instance.Channel.QueueDeclare(name, durable, exclusive, autoDelete, null);

        public static void DeclareExchange(string name, AmqpExchangeTypes type) =>
            Instance.Channel.ExchangeDeclare(name, type.ToString().ToLowerInvariant());

        public static void DeleteQueue(string name) => Instance.Channel.QueueDelete(name);

        public static void BindExchange(string destination, string source, string routingKey, IDictionary<string, object> args) =>
            Instance.Channel.ExchangeBind(destination, source, routingKey, args);

        public static void BindQueue(string queue, string exchange, string routingKey, IDictionary<string, object> args) =>
            Instance.Channel.QueueBind(queue, exchange, routingKey, args);

        public static void Publish(string exchange, string routingKey, string body, IAmqpMessageProperties properties)
        {
            var channel = Instance.Channel;
            var props = channel.CreateBasicProperties();
            props.Headers = properties.Headers;
            props.CorrelationId = properties.CorrelationId;
            props.DeliveryMode = properties.DeliveryMode;
            props.Expiration = properties.Expiration;
            channel.BasicPublish(exchange, routingKey, props, Encoding.UTF8.GetBytes(body));
        }

        /// <summary>Binds a server-named queue, exclusive to the connection, to the exchange; a broker
        /// error (a missing exchange) is thrown to the caller.</summary>
        public static void Subscribe(AmqpExchangeSubscription subscription)
        {
            var client = Instance;
            var model = client.connection.CreateModel();
            try
            {
                var queue = model.QueueDeclare().QueueName;
                model.QueueBind(queue, subscription.ExchangeName, subscription.RoutingKey);
                client.subscriptions[subscription] = client.Listen(model, queue, true, (m, e) =>
                    subscription.Handler(new AmqpExchangeReceivedMessage { Subscription = subscription, Message = Read(e) }));
            }
            catch
            {
                model.Dispose();
                throw;
            }
        }

        public static void Subscribe(AmqpQueueSubscription subscription)
        {
            var client = Instance;
            client.subscriptions[subscription] = client.Listen(client.connection.CreateModel(), subscription.QueueName, !subscription.UseAck, (model, e) =>
            {
                subscription.Handler(new AmqpQueueReceivedMessage { Subscription = subscription, Message = Read(e) });
                if (subscription.UseAck) model.BasicAck(e.DeliveryTag, false);
            });
        }

        public static void Unsubscribe(AmqpExchangeSubscription subscription)
        {
            if (Instance.subscriptions.Remove(subscription, out var model)) model.Close();
        }
    }
}
