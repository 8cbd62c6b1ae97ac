/*
 * Writes log lines to rotating numbered files and forwards entries at or above a configured
 * severity to an AMQP exchange. The first Log call runs init, which reads the config from a Config
 * folder beside the application's data folder and fills the shared static settings and current
 * file name used by every later call. Each Log call resolves the file through GetFileName, which
 * may roll to the next numbered file, then appends the line, then publishes if CompareStatus
 * passes. A publish that fails is written to the current file instead of thrown.
 */
using CymaticLabs.Unity3D.Amqp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

public class Logger : MonoBehaviour
{
	private static XmlDocument doc = new XmlDocument();
	/// <summary>
	/// Number of the file being written, from 1 to MaxLogFiles; GetFileName advances and wraps it.
	/// </summary>
	private static int counter = 1;
	/// <summary>
	/// Set only when init finishes, so configuration is loaded on first use.
	/// </summary>
	private static bool isStarted = false;
		
	private static string logConfigPath;
	private static string PathToLogFile;
	private static string MinStatusToAMQPLog;

	private static ushort MaxLogFiles;
	private static ushort MaxFileSizeInMB;
	private static string NodeExchange;
	private static string NodeRoutingKey;


	/// <summary>
	/// PathToLogFile plus counter plus ".log", e.g. a prefix "Logs/app" and counter 3 give
	/// "Logs/app3.log".
	/// </summary>
	private static string CurrentFileName;

	/// <summary>
	/// Keeps the player running while its window is not focused.
	/// </summary>
	void Start()
	{
		// see https://blogs.unity3d.com/2012/06/25/unity-multithreading-dispelling-the-myth-of-thread-safety/
		Application.runInBackground = true;
	}

	public static void LogInfo(string text)
	{
		// The timestamp uses the ru-RU culture's default pattern, which puts the day before the
		// month.
		Log("INFO", DateTime.Now.ToString(new CultureInfo("ru-RU")), "Application", "Logger", text);
	}
	public static void LogError(string text)
	{
		Log("ERROR", DateTime.Now.ToString(new CultureInfo("ru-RU")), "Application", "Logger", text);
	}

	public static void Log(string status, string timestamp, string type, string origin, string text)
	{
		if (!isStarted)
			init();

		// GetFileName runs before the append and may change CurrentFileName, so the AMQP call
		// below receives the name after any rollover.
		Log4File(status, timestamp, type, origin, text, GetFileName(CurrentFileName));
		if (CompareStatus(status, MinStatusToAMQPLog))
			Log4AMQP(status, timestamp, type, origin, text, NodeExchange, NodeRoutingKey, CurrentFileName);
	}

	public static void Log(string status, string timestamp, string type, string origin, AmqpExchangeReceivedMessage msg)
	{
		if (!isStarted)
			init();

		Log4File(status, timestamp, type, origin, msg, GetFileName(CurrentFileName));
		if (CompareStatus(status, MinStatusToAMQPLog))
			Log4AMQP(status, timestamp, type, origin, msg, NodeExchange, NodeRoutingKey, CurrentFileName);
	}

	static void Log4File(string status, string timestamp, string type, string topic, string text, string logPath)
	{
		// One space-separated line per entry in the order timestamp, status, type, origin, text;
		// AppendAllText creates the file if it is missing.
		File.AppendAllText(logPath, timestamp + " " + status + " " + type + " " + topic + " " + text + Environment.NewLine);
	}

	static void Log4File(string status, string timestamp, string type, string topic, AmqpExchangeReceivedMessage msg, string logPath)
	{
		Log4File(status, timestamp, type, topic, MsgText(status, msg), logPath);
	}

	/// <summary>
	/// Sends the message to the log exchange; a message that can't be sent is written to logPath instead of throwing.
	/// </summary>
	static void Log4AMQP(string status, string timestamp, string type, string topic, string text, string exchange, string routingKey, string logPath)
	{
		// The metadata travels in headers and the message body is just the text.
		var headers = new Dictionary<string, object>() { { "status", status }, { "timestamp", timestamp }, { "type", type }, { "origin", topic } };
		try
		{
			AmqpClient.Publish(exchange, routingKey, text, new AMQPProps(headers, "12456", 1, "10000"));
		}
		catch (Exception e)
		{
			// The failure is only written to the file, never published, so a broken connection
			// cannot cause repeated publish attempts.
			Log4File("ERROR", timestamp, "Logger", "Log4AMQP", "Unable to send log message: " + e.Message, logPath);
		}
	}

	static void Log4AMQP(string status, string timestamp, string type, string topic, AmqpExchangeReceivedMessage msg, string exchange, string routingKey, string logPath)
	{
		Log4AMQP(status, timestamp, type, topic, MsgText(status, msg), exchange, routingKey, logPath);
	}

	/// <summary>
	/// The whole message for ERROR and WARN, only its body otherwise
	/// </summary>
	private static string MsgText(string status, AmqpExchangeReceivedMessage msg)
	{
		// The body is decoded as UTF-8 for every status.
		return status == "ERROR" || status == "WARN" ? PrintMsg(msg) : Encoding.UTF8.GetString(msg.Message.Body);
	}

	/// <summary>
	///  Print AmqpExchangeReceivedMessage 
	///  used for ERROR and WARN only, performance consuming, do not use this method if is not necessary 
	/// </summary>
	/// <param name="msg"> AmqpExchangeReceivedMessage</param>
	/// <returns> AmqpExchangeReceivedMessage as string  </returns>
	private static string PrintMsg(AmqpExchangeReceivedMessage msg )
	{
		string s = Environment.NewLine + "    Headers:" + Environment.NewLine;

		// Values under "role_list" are listed item by item, other byte arrays are decoded as
		// UTF-8, shorts are printed as numbers, and header values of any other type are left out.
		foreach( KeyValuePair<string, System.Object> pair in msg.Message.Properties.Headers )
		{
		
			if ( pair.Key == "role_list")
			{
				if ( pair.Value is System.Collections.IEnumerable )
				{
					List< object > roleList = new List< object>();

				
					// The items are copied into a list before printing, and each one is cast to a
					// byte array.
					IEnumerator itor = ((IEnumerable)pair.Value).GetEnumerator();

					while (itor.MoveNext()) 
					{
						roleList.Add(itor.Current);
					}

					foreach (object load in roleList)
					{

						s += "     " + pair.Key + ": " + Encoding.UTF8.GetString((byte[])load) + " " + Environment.NewLine;
					
					}

				}
			}
			else if ( pair.Value.GetType() == typeof( byte[] ))
			{
				s += "     " + pair.Key + ": " + Encoding.UTF8.GetString((byte[])pair.Value) + " " + Environment.NewLine;
			}
			else if( pair.Value.GetType() == typeof(short))
			{
				s += "     " + pair.Key + ": " + (pair.Value as short?) + " " + Environment.NewLine;
			}
		}

		s += "    CorrelationId: " + msg.Message.Properties.CorrelationId + Environment.NewLine;
		s += "    DeliveryMode: " + msg.Message.Properties.DeliveryMode + Environment.NewLine;
		s += "    Expiration: " + msg.Message.Properties.Expiration + Environment.NewLine;

		s += "Body: " + Encoding.UTF8.GetString(msg.Message.Body) + Environment.NewLine;

		return s;
	}

	/// <summary>
	/// Compares statuses of messages 
	/// </summary>
	/// <param name="status"> status of messages, INFO, WARN, ERROR  </param>
	/// <param name="minStatus"> minimal status, messages greater or equal are logged </param>
	/// <returns></returns>
	private static bool CompareStatus(string status, string minStatus)
	{

		int _status;
		// Ranks INFO as 2, WARN as 1 and anything else, ERROR included, as 0; a lower rank is more
		// severe.
		if( status == "INFO")
		{
			_status = 2;
		}
		else if (status == "WARN")
		{
			_status = 1;
		}
		else
		{
			_status = 0;
		}

		int _minStatus;
		if (minStatus == "INFO")
		{
			_minStatus = 2;
		}
		else if (minStatus == "WARN")
		{
			_minStatus = 1;
		}
		else
		{
			_minStatus = 0;
		}

		// With minStatus WARN, ERROR (0) and WARN (1) pass and INFO (2) does not; an unknown
		// minStatus lets through only statuses other than INFO and WARN.
		return _status <= _minStatus;
	}

    static string GetFileName(String FileName)
    {
        // Creates the file empty so FileInfo can read its length.
        if (!File.Exists(FileName))
        {
            File.Create(FileName).Close();
        }
        
        System.IO.FileInfo info = new System.IO.FileInfo(FileName);

        // The limit is counted in bytes, e.g. 5 gives 5 * 1024 * 1024 = 5242880.
        if (info.Length > MaxFileSizeInMB * 1024 * 1024)
        {
            counter++;
            CurrentFileName = PathToLogFile + counter + ".log";
            // Past the last file, it goes back to file 1; with MaxLogFiles 3 the order is 1, 2, 3, 1.
            // The file it rolls to holds the oldest lines, so it is deleted and starts empty.
            if (counter == MaxLogFiles + 1)
            {
                CurrentFileName = PathToLogFile + 1 + ".log";
                counter = 1;
            }
            File.Delete(CurrentFileName);
            // The recursive call recreates the deleted file empty, which is under the limit, so
            // the recursion ends after one level.
            return GetFileName(CurrentFileName);
        }

        return FileName;
    }

	/// <summary>
	/// Reads Config/LoggerConfig.xml and starts with the log file number counter
	/// </summary>
	private static void init()
	{
		// The root is the parent of Application.dataPath, and both the config path and the log
		// prefix are built from it.
		var dataRoot = Directory.GetParent(Application.dataPath).ToString();
		logConfigPath = Path.Combine(dataRoot, "Config", "LoggerConfig.xml");
		doc.Load(logConfigPath);

		// PathToLogFile is a file-name prefix, not a folder, which is why CreateDirectory below
		// takes its directory part.
		PathToLogFile = Path.Combine(dataRoot, doc.DocumentElement.SelectSingleNode("/LoggerConfig/PathToLogFile").InnerText);
		MinStatusToAMQPLog = doc.DocumentElement.SelectSingleNode("/LoggerConfig/MinStatusToAMQPLog").InnerText;
		// A missing node makes InnerText throw, and text that is not a valid ushort makes Parse
		// throw; isStarted then stays false, so the next Log call runs init again.
		MaxLogFiles = ushort.Parse(doc.DocumentElement.SelectSingleNode("/LoggerConfig/MaxLogFiles").InnerText);
		MaxFileSizeInMB = ushort.Parse(doc.DocumentElement.SelectSingleNode("/LoggerConfig/MaxFileSizeInMB").InnerText);
		NodeExchange = doc.DocumentElement.SelectSingleNode("/LoggerConfig/NodeExchange").InnerText;
		NodeRoutingKey = doc.DocumentElement.SelectSingleNode("/LoggerConfig/NodeRoutingKey").InnerText;

		Directory.CreateDirectory(Path.GetDirectoryName(PathToLogFile));
		// The counter starts at 1 on each run, so writing resumes in file 1 whichever file was
		// written last before.
		CurrentFileName = PathToLogFile + counter + ".log";
		isStarted = true;
	}
}
