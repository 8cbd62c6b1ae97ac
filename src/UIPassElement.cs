/*
 * Fills a pass row in one of three layouts, activating one of three view objects and setting the
 * row height to 56, 72 or 88. The two- and three-line layouts also fill a drop-down from the
 * PassMessage: time, acquirer, transaction uuid, recognized plate and payment mean. They also set
 * the JournalElement heights that its open/close animation uses. The class digit picks the icon
 * sprite.
 */
using MaterialUI;
using UnityEngine;
using UnityEngine.UI;

public class UIPassElement : MonoBehaviour
{
    #region Variables
    [SerializeField] private JournalElement je;
    [SerializeField] private MaterialRipple ripple;

    [SerializeField] private RectTransform rect;
    [SerializeField] private Sprite class_1, class_2, class_3, class_4, default_class;

    [SerializeField] private GameObject one_string_view;
    [SerializeField] private GameObject two_strings_view;
    [SerializeField] private GameObject three_strings_view;
     
    [SerializeField] private Image recognized_class_one_string;
    [SerializeField] private Image recognized_class_two_strings;
    [SerializeField] private Image recognized_class_three_strings;

    [SerializeField] private Text upper_text_one_string;
    [SerializeField] private Text time_one_string;
    [SerializeField] private Text grnz_one_string;

    [SerializeField] private Text upper_text_two_strings;
    [SerializeField] private Text lower_text_two_strings;
    [SerializeField] private Text time_two_strings;
    [SerializeField] private Text grnz_two_strings;

    [SerializeField] private Text upper_text_three_strings;
    [SerializeField] private Text lower_text_three_strings;
    [SerializeField] private Text time_three_strings;
    [SerializeField] private Text grnz_three_strings;
    [SerializeField] private Text class_string_three_strings;
    [SerializeField] private Text anomaly_reason_three_strings;

    [SerializeField] private Text time_drop_down;
    [SerializeField] private Text place_drop_down;
    [SerializeField] private Text uuid_drop_down;
    [SerializeField] private Text grnz_drop_down;
    [SerializeField] private Text transaction_drop_down;
    [SerializeField] private Text payment_type_drop_down;

    [SerializeField] private GameObject BacisTransponderText;
    [SerializeField] private RectTransform Panel;
    #endregion

    #region UnityMethods
    void Start()
    {
        // Overwrites the inspector reference with the JournalElement on the same object. The
        // setters below use whichever reference is present when they run.
        je = GetComponent<JournalElement>();
    }
    #endregion

    #region Methods
    public void SetOneStringView(string recognized_class, string upper_text, string time, string grnz)
    {
        one_string_view.SetActive(true);
        two_strings_view.SetActive(false);
        three_strings_view.SetActive(false);

        // A one-line row gets no ripple, and je's begin and end are left as they were.
        ripple.enabled = false;
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, 56f);

        SwitchClassIcon(recognized_class_one_string, recognized_class);
        upper_text_one_string.text = upper_text;
        time_one_string.text = time;
        grnz_one_string.text = grnz;
    }

    public void SetTwoStringView(string recognized_class, string[] upper_text, string lower_text, string time, string grnz, bool anomaly, PassMessage pass)
    {
        one_string_view.SetActive(false);
        two_strings_view.SetActive(true);
        three_strings_view.SetActive(false);

        rect.sizeDelta = new Vector2(rect.sizeDelta.x, 72f);


        // These are the collapsed and expanded heights for the animation. isExpandable is not
        // changed here, so whether a click expands the row depends on its existing value.
        je.begin = 72f;
        je.end = 191f;

        SwitchClassIcon(recognized_class_two_strings, recognized_class);
        // Only the first entry of upper_text is used here, and the array must have at least one.
        upper_text_two_strings.text = upper_text[0];
        lower_text_two_strings.text = lower_text;
        time_two_strings.text = time;
        grnz_two_strings.text = grnz;
        if (anomaly)
        {
            // A later call without anomaly leaves this red color in place.
            upper_text_two_strings.color = new Color32(208, 0, 0, 255);
        }

        time_drop_down.text = time;
        place_drop_down.text = pass.acquirer;
        uuid_drop_down.text = pass.transaction.uuid;
        grnz_drop_down.text = pass.transaction.recognized_plate;
        // The transaction field is cleared, not filled from pass.
        transaction_drop_down.text = "";
        payment_type_drop_down.text = pass.payment_mean;

        // Panel gets the same 72 as the collapsed row.
        Panel.sizeDelta = new Vector2(Panel.sizeDelta.x, 72f);
    }

    public void SetThreeStringView(string recognized_class, string[] upper_text, string lower_text, string time, string grnz, string class_string, string anomaly_reason, PassMessage pass)
    {
        one_string_view.SetActive(false);
        two_strings_view.SetActive(false);
        three_strings_view.SetActive(true);

        rect.sizeDelta = new Vector2(rect.sizeDelta.x, 88f);
        je.begin = 88f;
        je.end = 205f;

        SwitchClassIcon(recognized_class_three_strings, recognized_class);
        upper_text_three_strings.text = upper_text[0];

        // Entries beyond the first become separate text lines in the drop-down, so three entries
        // give two lines. Only then does the row become expandable with ripple. The lines are
        // added to whatever the drop-down already holds.
        if (upper_text.Length > 1)
        {
            ripple.enabled = true;
            je.isExpandable = true;
            for (int i = 1; i < upper_text.Length; i++)
            {
                Instantiate<GameObject>(BacisTransponderText, je.dropDownPanel.transform).GetComponent<Text>().text = upper_text[i];
            }
        }
        else
        {
            ripple.enabled = false;
        }

        lower_text_three_strings.text = lower_text;
        time_three_strings.text = time;
        grnz_three_strings.text = grnz;

        class_string_three_strings.text = class_string;
        anomaly_reason_three_strings.text = anomaly_reason;


        time_drop_down.text = time;
        place_drop_down.text = pass.acquirer;
        uuid_drop_down.text = pass.transaction.uuid;
        grnz_drop_down.text = pass.transaction.recognized_plate;
        transaction_drop_down.text = "";
        payment_type_drop_down.text = pass.payment_mean;

        Panel.sizeDelta = new Vector2(Panel.sizeDelta.x, 88f);
    }

    /// <summary>
    /// "1" to "4" select class_1 to class_4; any other value, such as "5", "" or null, shows
    /// default_class.
    /// </summary>
    private void SwitchClassIcon(Image image, string recognized_class)
    {
        switch(recognized_class)
        {
            case "1":
                image.sprite = class_1;
                break;
            case "2":
                image.sprite = class_2;
                break;
            case "3":
                image.sprite = class_3;
                break;
            case "4":
                image.sprite = class_4;
                break;
            default:
                image.sprite = default_class;
                break;
        }
    }
    #endregion
}
