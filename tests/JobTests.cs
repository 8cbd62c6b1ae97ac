using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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
        Frames(1);
        Assert.True(panel.activeSelf);
        Until(() => text.text == "Подключение к серверу.");
        Until(() => !panel.activeSelf);

        Run("rabbitmqctl", "close_all_connections test");
        Until(() => panel.activeSelf);
        plaza.Connect();
        Until(() => !panel.activeSelf, 15);
        plaza.Publish("DW", new { opcode = "EV_L2_QUEUE_SIZE", lane_id = "7.1.69.01", size = "5" });
        Until(() => LaneViewManager.Instance.GetLaneView("7.1.69.01").QueueSize == "5");
    }

    [Fact]
    public void PlazaLayout()
    {
        using var plaza = new Plaza();
        var config = plaza.Find<LaneConfig>();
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
}
