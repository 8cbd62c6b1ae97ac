/*
 * Animates a connecting caption with cycling dots while the object is enabled, restarting the
 * cycle whenever it is enabled again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NoSignalTextScript : MonoBehaviour
{
    [SerializeField] Text NoSignalText;
    private Coroutine textRoutine;

    void OnDisable()
    {
        // Stopping here means re-enabling starts one fresh coroutine rather than a second one
        // writing to the same text.
        if (textRoutine != null)
        {
            StopCoroutine(textRoutine);
            textRoutine = null;
        }
    }

    void OnEnable()
    {
        textRoutine = StartCoroutine(UpdateNoSignalText());
    }

    IEnumerator UpdateNoSignalText()
    {
        NoSignalText.text = "Подключение к серверу";

        yield return new WaitForSeconds(0.5f);

        while (true)
        {
            for (int i = 0; i < 3; i++)
            {
                NoSignalText.text += ".";
                yield return new WaitForSeconds(0.5f);
            }

            // Three dots were appended, so removing three characters restores the base caption:
            // base, base., base.., base..., then base again.
            NoSignalText.text = NoSignalText.text.Remove(NoSignalText.text.Length - 3);
            yield return new WaitForSeconds(0.5f);
        }
    }
}
