// Stand-in for AiUnity's NLog for Unity (AiUnity.NLog), handing on to the NLog package.
using System;

namespace AiUnity.NLog.Core
{
    public class LogFactory
    {
        readonly global::NLog.LogFactory factory = new global::NLog.LogFactory();

        public Config.XmlLoggingConfiguration Configuration
        {
            set => factory.Configuration = value.Configuration;
        }

        public NLogger GetLogger(string name, object context) => new NLogger(this, factory.GetLogger(name));

        public void EnableLogging()
        {
            if (!factory.IsLoggingEnabled()) factory.ResumeLogging();
        }
    }

    public class NLogger
    {
        readonly global::NLog.Logger logger;

        internal NLogger(LogFactory factory, global::NLog.Logger logger)
        {
            Factory = factory;
            this.logger = logger;
        }

        public LogFactory Factory { get; }

        public void Info(string message) => logger.Info(message);
        /// <summary>
        /// Arguments are not formatted into the message. A single Exception argument is attached as
        /// the exception and anything else is dropped, unlike NLog's Error(string, params
        /// object[]), which formats them.
        /// </summary>
        public void Error(string message, params object[] args) => logger.Error(args.Length == 1 && args[0] is Exception e ? e : null, message);
        public void Error(Exception exception, string message) => logger.Error(exception, message);
        public void Fatal(Exception exception, string message) => logger.Fatal(exception, message);
    }
}

namespace AiUnity.NLog.Core.Config
{
    public class XmlLoggingConfiguration
    {
        internal readonly global::NLog.Config.XmlLoggingConfiguration Configuration;

        /// <summary>The path is relative to the current folder.</summary>
        public XmlLoggingConfiguration(string fileName)
        {
            Configuration = new global::NLog.Config.XmlLoggingConfiguration(fileName);
        }
    }
}
