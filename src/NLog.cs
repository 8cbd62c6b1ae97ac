/*
 * Creates one shared logger from Config/NLog.xml at Start and stores it in a static field for
 * other scripts.
 */
using AiUnity.NLog.Core.Config;
using UnityEngine;

public class NLog : MonoBehaviour
{
    public static AiUnity.NLog.Core.NLogger Logger;

    void Start()
    {
        Logger = new AiUnity.NLog.Core.LogFactory()
        {
            Configuration = new XmlLoggingConfiguration("Config/NLog.xml")
        }.GetLogger("filelog", this);
        Logger.Factory.EnableLogging();
    }
}
