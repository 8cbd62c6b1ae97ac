/*
 * Fills one incident row from IncidentData: a title, shortened source and message, a date-time, an
 * optional base64 icon, an optional colour badge, and one control button per entry in controls.
 * Calling it again rebuilds the control buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIIncidentElement : MonoBehaviour
{
    [SerializeField] private GameObject BacisControlButtonPrefab;

    public GameObject ControlPanel;
    
    private JournalElement je;

    [SerializeField] private Text Title;
    [SerializeField] private Text upperText;
    [SerializeField] private Text innerText;
    [SerializeField] private Text dateTime;
    [SerializeField] private Text TimeOnLane;
    [SerializeField] private Image Badge;
    [SerializeField] private RawImage Icon;
    private Texture2D texIcon;

    
    void Start()
    {

        je = GetComponent<JournalElement>();
    }

    public void SetIncidentData(IncidentData incidentData)
    {
        Title.text = incidentData.title;

        // Texts longer than 45 characters keep their first 45 and gain "...": a 60-character
        // source shows as 48 characters.
        if (incidentData.source.Length > 45)
        {
            upperText.text = incidentData.source.Substring(0,45) + "...";
        }
        else
        {
            upperText.text = incidentData.source;
        }
        innerText.text = incidentData.message.Length > 45
            ? incidentData.message.Substring(0, 45) + "..."
            : incidentData.message;
        
        string dateTXT = DateTime.Parse(incidentData.dt).ToShortDateString();
        // The date uses the current culture's short format with its last five characters removed;
        // for a dd.MM.yyyy form this drops ".yyyy" and leaves dd.MM, followed by the short time.
        dateTime.text = dateTXT.Remove(dateTXT.Length - 5) +" " +  DateTime.Parse(incidentData.dt).ToShortTimeString();
        
        if (incidentData.icon != null)
        {
            try
            {
                Icon.gameObject.SetActive(true);
                // The texture is created once and then reused; LoadImage replaces its contents and
                // size with the decoded image.
                if (texIcon == null)
                    texIcon = new Texture2D(24, 24);
                texIcon.LoadImage(Convert.FromBase64String(incidentData.icon));
                Icon.texture = texIcon;
            }
            catch (Exception ex)
            {
                // Bad base64 or image data is only logged, so the rest of the row is still filled.
                Debug.Log(ex);
            }
        }
        
        if (incidentData.badge != "")
        {
            Badge.gameObject.SetActive(true);
            // The badge colour comes from an HTML-style colour string, such as a hex code.
            ColorUtility.TryParseHtmlString(incidentData.badge, out Color myColor);
            Badge.color = myColor;
        }
        else
        {
            Badge.gameObject.SetActive(false);
        }

        // Old buttons are destroyed at the end of the frame, while the new ones are added to the
        // same panel right away.
        foreach (Transform controlPanelChild in ControlPanel.transform)
        {
            Destroy(controlPanelChild.gameObject);
        }
        foreach (var c in incidentData.controls)
        {
            var controlButton = Instantiate(BacisControlButtonPrefab, ControlPanel.transform);
            var controlBtnObj = controlButton.GetComponent<IncidentControlBtn>();
            controlBtnObj.SetData(c, incidentData.uuid, incidentData.lane_id);
        }
    }

    public void UpdateTimeOnLane(string time)
    {
        TimeOnLane.text = time;
    }
}
