/*
 * Loads a lane layout from lane_config.json in a Config folder beside the application's data
 * folder and builds the lane views from it. Start reads the file and sorts each plaza's lanes. It
 * passes lane card, video panel and classification settings to the singleton managers and loads an
 * optional background image. It then creates prefab views for a mini map, for optional per-plaza
 * detailed views and for the main scene, registering each one with its lane id, reverse target and
 * plaza name. WriteConfig, run from the inspector context menu, copies the current positions of
 * main-scene views back into the same file, so it needs Start to have loaded the config first.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class LaneConfig : MonoBehaviour
{
    public string UIVersion;

    private string ConfigPath;
    /// <summary>
    /// Assigned the same array reference as uiConfig.plaza, so lane edits made through Plazas are
    /// what WriteConfig serializes.
    /// </summary>
    private PlazaConfigMessage[] Plazas;
    private UIConfigMessage uiConfig;

    [SerializeField]
    private GameObject mainLanePrefab;

    [SerializeField]
    private GameObject currentLanePrefab;

    [SerializeField]
    private GameObject currentLanePrefabRight;

    [SerializeField]
    private GameObject currentLanePrefabLeft;

    [SerializeField]
    private GameObject miniLanePrefab;

    [SerializeField]
    private GameObject miniMapPlace;

    [SerializeField]
    private GameObject mainPlace;

    [SerializeField]
    private RawImage backgroundImage;

    /// <summary>
    /// Only works after Start has loaded the file; otherwise Plazas and uiConfig are null.
    /// </summary>
    [ContextMenu("DoConfig")]
    void WriteConfig()
    {
        foreach (PlazaConfigMessage plaza in Plazas)
            foreach (LaneConfigMessage lane in plaza.lanes)
            {
                // Views are fetched again for every lane. If several views share an id, the last
                // one wins, and a lane with no matching view keeps its old coordinates.
                LaneView[] views = mainPlace.GetComponentsInChildren<LaneView>();
                foreach (LaneView view in views)
                {
                    if (lane.lane_id == view._Id)
                    {
                        // Main views are parented to mainPlace, so this local position matches
                        // what Start applies through localPosition; z is dropped.
                        Vector2 pos = view.gameObject.GetComponent<Transform>().localPosition;
                        lane.view.x = pos.x;
                        lane.view.y = pos.y;
                    }
                }
            }
        // Sorting again keeps each plaza's lanes in order-field sequence in the written file.
        SortPVPArray();
        string json = JsonUtility.ToJson(uiConfig, true);
        // This is the path Start reads, so the next launch uses the edited positions, and the
        // previous file contents are replaced.
        string uiConfigPath = Path.Combine(Directory.GetParent(Application.dataPath).ToString(), "Config");
        ConfigPath = Path.Combine(uiConfigPath, "lane_config.json");
        File.WriteAllText(ConfigPath, json);
    }

    /// <summary>
    /// Layout constants in local units: the detailed-view centre and lane spacing, then the mini
    /// map start point, lane spacing, total width and single-lane width.
    /// </summary>
    Vector2 centralPosForCurrentView = new Vector2(2.00f, -2.32f);
    float deltaCurrentLaneView = 0.61f;
    Vector2 startPosForMiniView = new Vector2(-7.22f, -1.035f);
    float deltaMiniLaneView = 0.23f;
    float widthOfMiniMap = 14.31f;
    float widthOfMiniLane = 0.16f;

    private void Start()
    {
        ConfigPath = Path.Combine(Directory.GetParent(Application.dataPath).ToString(), "Config");
        ConfigPath = Path.Combine(ConfigPath, "lane_config.json");

        if (File.Exists(ConfigPath))
        {
            string json = File.ReadAllText(ConfigPath);
            uiConfig = JsonUtility.FromJson<UIConfigMessage>(json);

            Plazas = uiConfig.plaza;
            // Sorting in place before building views means index i in the loops below follows the
            // configured order, placing lanes left to right.
            SortPVPArray();

            UIManager.Instance.LaneCardVideoPanel.SetActive(uiConfig.lanecard.video);
            UIManager.Instance.LaneCardShortcutPanel.SetActive(uiConfig.lanecard.shortcuts);

            VideoManager.Instance.SetVideopanelOptions(uiConfig.video_panel);
            TransactionManager.Instance.SetVehicleClassificationModel(uiConfig.lanecard.vehicle_classification_model);

            mainPlace.transform.position = State.CAM_POS_MAIN;

            //Set background image
            string uiConfigPath = Path.Combine(Directory.GetParent(Application.dataPath).ToString(), "Config");
            uiConfigPath = Path.Combine(uiConfigPath, "main_view_back.png");
            if (File.Exists(uiConfigPath))
            {
                var bytes = File.ReadAllBytes(uiConfigPath);
                // LoadImage resizes the texture to the image's own dimensions, so the initial size
                // is only a placeholder.
                var texture = new Texture2D(1920, 1080);
                texture.LoadImage(bytes);
                backgroundImage.texture = texture;
                backgroundImage.gameObject.SetActive(true);
            }      
            
            //Set mini view
            #region Mini view
            int countOfLanes = 0;
            foreach (PlazaConfigMessage plaza in Plazas)
            {
                countOfLanes += plaza.lanes.Length;
            }
            
            // This is the span taken by all lane slots, including the width of the last lane. For
            // example, 10 lanes give 0.23*10+0.16 = 2.46.
            float lengthOfLanes = deltaMiniLaneView * countOfLanes + widthOfMiniLane;

            // The spare width is split between plazas and halved, and Max(...,1) avoids dividing
            // by zero for a single plaza. For example, 3 plazas with 10 lanes give
            // (14.31-2.46)/2/2 = 2.9625.
            float deltaForPlaza = (widthOfMiniMap - lengthOfLanes) / System.Math.Max(Plazas.Length - 1, 1) / 2;

            // The first plaza is offset by half a gap; continuing the example, -7.22+1.48125 =
            // -5.73875.
            float x0 = startPosForMiniView.x + deltaForPlaza / 2;
            foreach (PlazaConfigMessage plaza in Plazas)
            {
                for (int i = 0; i < plaza.lanes.Length; i++)
                {
                    var miniLaneView = Instantiate(miniLanePrefab, miniMapPlace.transform);
                    Vector2 pos = new Vector2(x0 + deltaMiniLaneView * i, startPosForMiniView.y);
                    miniLaneView.transform.localPosition = pos;
                    ILaneView laneScript = miniLaneView.GetComponent<ILaneView>();
                    laneScript.Id = plaza.lanes[i].lane_id;
                    // A null, empty or whitespace reverse_to means the lane is not reversible, and
                    // ReverseId then becomes "0".
                    laneScript.isReversible = string.IsNullOrWhiteSpace(plaza.lanes[i].reverse_to) ? false : true;
                    laneScript.ReverseId = laneScript.isReversible ? plaza.lanes[i].reverse_to : "0";
                    laneScript.PvpName = plaza.name;
                    // Registration runs after every property is set, so it sees the id, reverse
                    // data and plaza name.
                    laneScript.RegisterLane();
                }
                // Moves past this plaza's lane slots plus one plaza gap.
                x0 += deltaMiniLaneView * plaza.lanes.Length + deltaForPlaza;
            }
            #endregion

            //Set panel view
            foreach (PlazaConfigMessage plaza in Plazas)
            {
                if (plaza.need_detailed_view == true)
                {
                    PlazaData pvb = UIManager.Instance.AddPlazaViewButton(plaza.name);
                    // A new root at the plaza button's camera position, so the detailed lanes
                    // below are placed relative to it.
                    Transform plazaPos = new GameObject().transform;
                    plazaPos.position = pvb.camPos;

                    // Centres the row on centralPosForCurrentView.x. For example, 4 lanes give
                    // 2.00-(0.61*4+0.4)/2 = 0.58.
                    float x0cp = centralPosForCurrentView.x - (deltaCurrentLaneView * plaza.lanes.Length + 0.4f) / 2;
                    for (int i = 0; i <= plaza.lanes.Length - 1; i++)
                    {
                        // Detailed views always use the upward prefab, whatever the lane's
                        // orientation.
                        var laneView = Instantiate(currentLanePrefab, plazaPos);
                        Vector2 pos = new Vector2(x0cp + deltaCurrentLaneView * i, centralPosForCurrentView.y);
                        laneView.transform.localPosition = pos;
                        ILaneView laneScript = laneView.GetComponent<ILaneView>();
                        laneScript.Id = plaza.lanes[i].lane_id;
                        laneScript.isReversible = string.IsNullOrWhiteSpace(plaza.lanes[i].reverse_to) ? false : true;
                        laneScript.ReverseId = laneScript.isReversible ? plaza.lanes[i].reverse_to : "0";
                        laneScript.PvpName = plaza.name;
                        laneScript.RegisterLane();
                    }
                }

                // Every lane also gets a main-scene view regardless of need_detailed_view, so one
                // lane can be registered up to three times.
                foreach (LaneConfigMessage lane in plaza.lanes)
                {
                    GameObject laneView;
                    // Small views ignore the orientation field.
                    if (plaza.use_small_lane_view == true)
                    {
                        laneView = Instantiate(mainLanePrefab, mainPlace.transform);
                    }
                    else
                    {
                        // Any unrecognised or null orientation falls through to the default upward
                        // prefab.
                        switch (lane.view.orientation)
                        {
                            case "up":
                                {
                                    laneView = Instantiate(currentLanePrefab, mainPlace.transform);
                                    break;
                                }
                            case "left":
                                {
                                    laneView = Instantiate(currentLanePrefabLeft, mainPlace.transform);
                                    break;
                                }
                            case "right":
                                {
                                    laneView = Instantiate(currentLanePrefabRight, mainPlace.transform);
                                    break;
                                }
                            default: //"up"
                                {
                                    laneView = Instantiate(currentLanePrefab, mainPlace.transform);
                                    break;
                                }
                        }
                    }

                    // These coordinates come from the config and are the ones WriteConfig saves
                    // back.
                    laneView.transform.localPosition = new Vector3((float)lane.view.x, (float)lane.view.y, 0.0f);
                    ILaneView laneScript = laneView.GetComponent<ILaneView>();
                    laneScript.Id = lane.lane_id;
                    laneScript.isReversible = string.IsNullOrWhiteSpace(lane.reverse_to) ? false : true;
                    laneScript.ReverseId = laneScript.isReversible ? lane.reverse_to : "0";
                    laneScript.PvpName = plaza.name;
                    laneScript.RegisterLane();
                }
            }
        }
        else
        {
            // With no file nothing is built, and Plazas and uiConfig stay null.
            NLog.Logger.Error("Config file UIVersion is not found");
        }
    }

    private void SortPVPArray()
    {
        foreach (PlazaConfigMessage plaza in Plazas)
        {
            // Array.Sort is not stable, so lanes with equal order values may end up in any
            // relative order.
            System.Array.Sort(plaza.lanes, (lane_order1, lane_order2) => lane_order1.order.CompareTo(lane_order2.order));
        }

    }
}
