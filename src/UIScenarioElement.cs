/*
 * Drives one scenario row: it shows the scenario's texts, places the row at its order among its
 * siblings and runs the scenario by name when its button is clicked. SetScenarioAnim plays status
 * animations. RemoveObj collapses the row and destroys it half a second later.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIScenarioElement : MonoBehaviour
{
    #region Variables
    [SerializeField] private JournalElement je;
    [SerializeField] private Text upperText;
    [SerializeField] private Text lowerText;
    [SerializeField] private Image picture;
    [SerializeField] private Image Icon;
    [SerializeField] private Sprite IconImage;
    [SerializeField] private Button runScenarioButton;
    
    public Animator anim;
    public AnimationClip pending;
    public AnimationClip succeed;
    public AnimationClip denied;
    
    private string uuid;
    private string laneID;

    public string scenarioName;
    #endregion
    

    #region UnityMethods
    private void Awake()
    {
        je = GetComponent<JournalElement>();
        
        runScenarioButton.onClick.AddListener(OnClickRunScenarioButton);
        
        // The animator stays off, with the idle icon, until a status arrives through
        // SetScenarioAnim.
        anim.enabled = false;
        anim.StopPlayback();
        Icon.sprite = IconImage;
    }
    #endregion


    #region Methods
    public void SetScenarioData(string _uuID, string _laneID, string _scenarioName, string _imageColor, string _upperText,
        string _lowerText, int order)
    {
        upperText.text = _upperText;
        lowerText.text = _lowerText;
        uuid = _uuID;
        laneID = _laneID;
        scenarioName = _scenarioName;
        anim.enabled = false;
        anim.StopPlayback();
        Icon.sprite = IconImage;

        try
        {
            // order is the row's sibling index within its parent. An exception is logged and does
            // not stop the rest of the setup.
            transform.SetSiblingIndex(order);
        }
        catch (Exception err)
        {
            Debug.Log(err);
        }
    }
    
    private void OnClickRunScenarioButton()
    {
        // An expandable row does not run the scenario from this button.
        if (!je.isExpandable)
            ScenarioManager.Instance.RunScenario(scenarioName);
    }

    public void SetScenarioAnim(string state, string errMessage)
    {
        // pending, succeed and denied enable the animator and play the Running, Succeed or Denied
        // state, and denied also shows errMessage. "default" stops the animator, restores the icon
        // and hides the lower text, which SetScenarioData does not show again. Any other string
        // changes nothing.
        switch (state)
        {
            case "pending":
                anim.enabled = true;
                anim.Play("Running");
                break;
            case "succeed":
                anim.enabled = true;
                anim.Play("Succeed");
                break;
            case "denied":
                anim.enabled = true;
                anim.Play("Denied");
                this.lowerText.text = errMessage;
                break;
            case "default":
                anim.enabled = false;
                Icon.sprite = IconImage;
                this.lowerText.gameObject.SetActive(false);
                break;
        }
    }

    public void RemoveObj()
    {
        StartCoroutine(JournalCoroutines.Instance.DeleteJournalElement(je, je.begin));
        StartCoroutine(DestroyOnTime());
    }

    private IEnumerator DestroyOnTime()
    {
        // The 0.5 s wait gives DeleteJournalElement frames to collapse the row before the object
        // is destroyed.
        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }
    #endregion
}
