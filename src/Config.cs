/*
 * Plain serializable data holders with public fields and no behavior. UIConfigMessage is the root
 * of a tree: one lanecard block, one video panel and an array of plazas, each plaza holding an
 * array of lanes. ChangeTransactionMessage and claimedClass are not referenced by that tree.
 */
using System;

[Serializable]
public class ChangeTransactionMessage
{
    /// <summary>
    /// Here claimed_class is an int, while claimedClass holds a field of the same name as a string.
    /// </summary>
    public int claimed_class;
    public int exempt_user;
    public String pan;
}

[Serializable]
public class claimedClass
{
    public String claimed_class;
}

[Serializable]
public class LaneConfigMessage
{
    public int order;
    public string lane_id;
    public string reverse_to;
    public ViewConfigMessage view;
}

[Serializable]
public class PlazaConfigMessage
{
    public LaneConfigMessage[] lanes;
    public string name;
    public int order;
    public bool need_detailed_view;
    public bool use_small_lane_view;
}

[Serializable]
public class VideoLayout
{
    public int placeholder;
    public string[] content;
}

[Serializable]
public class VideoPanelConfigMessage
{
    public string template;
    public VideoLayout[] layout;
}

[Serializable]
public class LanecardConfigMessage
{
    public bool shortcuts;
    public bool video;
    public int vehicle_classification_model;
}

[Serializable]
public class UIConfigMessage
{
    public LanecardConfigMessage lanecard;
    public VideoPanelConfigMessage video_panel;
    public PlazaConfigMessage[] plaza;
}
