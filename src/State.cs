/*
 * Holds constants shared by the UI: a camera position for each view, the view IDs the navigation
 * panel sends, journal element sizes, colors, category names, and string codes compared against
 * lane data. The strings and floats are const. The Vector2, Color and Dictionary members are
 * static fields, so any code can reassign or modify them at run time.
 */
using UnityEngine;
using System.Collections.Generic;

public static class State
{
    /// <summary>
    /// UIManager.OnClickNavigationPanel passes each of these to CameraMover.Instanse.Move, one
    /// position per view ID below.
    /// </summary>
    public static Vector2 CAM_POS_NAV_MAP = new Vector2(50, 20);
    public static Vector2 CAM_POS_MAIN = new Vector2(50, 50);
    public static Vector2 CAM_POS_TABLE = new Vector2(50, 130);

    public static Vector2 CAM_POS_69 = new Vector2(50, 70);
    public static Vector2 CAM_POS_177 = new Vector2(50, 90);
    public static Vector2 CAM_POS_133 = new Vector2(50, 110);

    #region CameraView

    /// <summary>
    /// These IDs are matched in the OnClickNavigationPanel switch, and any other string makes it
    /// throw.
    /// </summary>
    public const string VIEW_NAV_MAP = "Map";
    public const string VIEW_TABLE = "Table";
    public const string VIEW_CENTRAL = "Central";
    public const string VIEW_69 = "69";
    public const string VIEW_177 = "177";
    public const string VIEW_133 = "133";

    #endregion CameraView

    #region JournalElements

    public const float JOURNAL_ELEMENT_NOT_EXPANDED = 40;

    public const float JOURNAL_ELEMENT_EXPANDED = 60;

    public const float JOURNAL_ELEMENT_OPENED = 100;

    #endregion JournalElements

    #region colors

    /// <summary>
    /// Color32 channels in 0..255 convert to Color channels in 0..1, so 189 becomes about 0.741.
    /// </summary>
    public static Color COLOR_GRAY = new Color32(189, 189, 189, 255);

    public static Color COLOR_BLACK = new Color32(67, 79, 84, 255);


    public static Color COLOR_CYAN = new Color32(32, 196, 217, 255);

    public static Color COLOR_MOD_AUTO = new Color32(255, 235, 59, 255);

    public static Color COLOR_MOD_MANUAL = new Color32(255, 152, 0, 255);

    public static Color COLOR_MOD_FAST = new Color32(67, 160, 71, 255);

    /// <summary>
    /// COLOR_MOD_CLOSED and COLOR_MOD_NONE hold the same values, as do COLOR_MOD_CLEAN_UP and
    /// COLOR_CYAN.
    /// </summary>
    public static Color COLOR_MOD_CLOSED = new Color32(77, 77, 77, 255);

    public static Color COLOR_MOD_CLEAN_UP = new Color32(32, 196, 217, 255);

    public static Color COLOR_MOD_NONE = new Color32(77, 77, 77, 255);

    #endregion colors

    #region Categories

    /// <summary>
    /// Keys are the category numbers 1 to 4.
    /// </summary>
    public static Dictionary<int, string> Categorys = new Dictionary<int, string>()
        {
            {1, "СКОРАЯ"},
            {2, "ПОЖАРНАЯ"},
            {3, "ПОЛИЦИЯ"},
            {4, "ПОЧТА"}
        };

    #endregion Categories

    public const string UP = "up";

    public const string LEFT = "left";

    public const string RIGHT = "right";

    public const string DIRECT = "direct";

    public const string REVERSE = "reverse";

    /// <summary>
    /// UIManager shows the closed-lane indicator when a lane's LaneState equals this value, which
    /// is also the value of MODE_CLOSED.
    /// </summary>
    public const string CLOSED = "CLOSED";

    public const string LOCKED = "Locked";

    public const string UNLOCKED = "UnLocked";

    public const string PIC_BROOM = "SET_BROOM_ON";

    public const string PIC_CLOCK = "SET_CLOCK_ON";

    public const string PIC_MAN = "SET_MAN_ON";

    public const string PIC_OFF = "SET_PIC_OFF";

    /// <summary>
    /// UIManager.SetLaneMode compares a lane's LaneMode with these codes to pick its color.
    /// MODE_MANUAL also decides whether transactions are set up for the lane.
    /// </summary>
    public const string MODE_AUTO = "3";

    public const string MODE_FAST = "4";

    public const string MODE_MANUAL = "1";

    public const string MODE_CLOSED = "CLOSED";

    public const string MODE_CLEANUP = "8";

    public const string MODE_PASS_THRU = "PASS_THRU";

    /// <summary>
    /// INACTIVE is also a case in the SetLaneMode switch, where it gets the same color as an
    /// unknown mode.
    /// </summary>
    public const string INACTIVE = "INACTIVE";

    public const string ACTIVE = "ACTIVE";

    public const string OFF = "OFF";

    public const string ON = "ON";

    public const string MOP_TYPE_CASH = "CASH";
    public const string MOP_TYPE_CARD = "CARD";
    public const string MOP_TYPE_OBU = "OBU";

    public const string LIGHTER_GREEN = "GREEN";
    public const string LIGHTER_RED = "RED";

    public const string BARRIER_OPEN = "OPEN";
    public const string BARRIER_CLOSE = "CLOSE";
}
