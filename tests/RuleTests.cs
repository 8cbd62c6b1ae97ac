using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Plaza;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void UnreadableExchangeConfigLogsFatalAndQuits()
    {
        using var plaza = new Plaza(Copy(dir => File.WriteAllText(Path.Combine(dir, "MicroserviceExchangeConfig.xml"), "<broken")), wait: false);
        Frames(2);
        Assert.True(Host.QuitRequested);
        Assert.Contains("FATAL Unable to parse MicroserviceExchangeConfig.xml", Log());
    }

    [Fact]
    public void LaneConfigOptions()
    {
        var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10 };
        using (var plaza = new Plaza(Copy(dir =>
        {
            File.WriteAllText(Path.Combine(dir, "lane_config.json"), File.ReadAllText(Path.Combine(dir, "lane_config.json"))
                .Replace("\"vehicle_classification_model\": 1", "\"vehicle_classification_model\": 2"));
            File.WriteAllBytes(Path.Combine(dir, "main_view_back.png"), png);
        }), wait: false))
        {
            Frames(2);
            var background = Field<RawImage>(plaza.Find<LaneConfig>(), "backgroundImage");
            Assert.Equal(png, ((Texture2D)background.texture).bytes);
            Assert.True(Field<JournalElement>(TransactionManager.Instance, "PayClass_JE_2").gameObject.activeSelf);
            Assert.False(Field<GameObject>(TransactionManager.Instance, "RecognisedClass").activeSelf);
        }
        using (new Plaza(Copy(dir => File.Delete(Path.Combine(dir, "lane_config.json"))), wait: false))
        {
            Frames(2);
            Assert.Empty(LaneViewManager.Instance.LaneRefs);
            Assert.Contains("ERROR Config file UIVersion is not found", Log());
        }
    }

    [Fact]
    public void LoggerRotatesFilesAndWritesWhatItCannotSend()
    {
        var dataPath = Copy(dir => File.WriteAllText(Path.Combine(dir, "LoggerConfig.xml"), File.ReadAllText(Path.Combine(dir, "LoggerConfig.xml"))
            .Replace("<MaxLogFiles>5<", "<MaxLogFiles>2<").Replace("<MaxFileSizeInMB>10<", "<MaxFileSizeInMB>0<")));
        using var plaza = new Plaza(dataPath, wait: false);
        string Read(int n) => File.ReadAllText(Path.Combine(Path.GetDirectoryName(dataPath), "logs", "dispatcher_" + n + ".log"));
        Logger.LogError("first");
        Assert.Contains("ERROR Logger Log4AMQP Unable to send log message", Read(1));
        Logger.LogInfo("second");
        Logger.LogInfo("third");
        Assert.EndsWith("INFO Application Logger second" + System.Environment.NewLine, Read(2));
        Assert.DoesNotContain("first", Read(1));
        Assert.EndsWith("INFO Application Logger third" + System.Environment.NewLine, Read(1));
    }
}
