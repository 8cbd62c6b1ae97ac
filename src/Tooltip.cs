using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Общая подсказка: TooltipTextUI задаёт текст, он показывается, пока isUI.
/// </summary>
public class Tooltip : MonoBehaviour
{
    public static string text;
    public static bool isUI;

    [SerializeField]
    private Text TooltipText;

    void Update()
    {
        TooltipText.text = text;
        TooltipText.gameObject.SetActive(isUI);
    }
}
