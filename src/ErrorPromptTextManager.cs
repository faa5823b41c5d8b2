/*
 * Shows one transient error message at a time. Init_ErrorPrompt sets the text, shows the group at
 * full alpha and restarts a timer. After the stay time the timer enables fading, and Update lerps
 * alpha toward zero. The static current is set in Start, so calls made before then find it null.
 * While the network manager is inactive, the prompt is forced invisible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ErrorPromptTextManager : MonoBehaviour
{
    public static ErrorPromptTextManager current;

    // Start is called before the first frame update
    void Start()
    {
        errorPromptGroup.alpha = 0;
        current = this;
    }

    public void Init_ErrorPrompt(string text)
    {
        errorPromptText.text = text;
        errorPromptGroup.alpha = 1;
        isFadingPrompt = false;
        // Stopping the old timer means a new message gets its full stay time, instead of an
        // earlier timer starting the fade early.
        StopAllCoroutines();
        StartCoroutine(TextDisplayTime());
    }

    [Header("Error Prompt UI Params")]
    [SerializeField] CanvasGroup errorPromptGroup = null;
    [SerializeField] Text errorPromptText = null;
    [SerializeField] float errorPromptFadeTime = 0.85f;
    [SerializeField] float _errorPromptStayTime = 1f;

    bool isFadingPrompt = false;

    private void Update()
    {
        if (isFadingPrompt)
        {
            errorPromptGroup.alpha = Mathf.Lerp(errorPromptGroup.alpha, 0f, errorPromptFadeTime * Time.deltaTime);
        }

        if(AtlyssNetworkManager._current.isNetworkActive == false) // When not in networkmode
        {
            errorPromptGroup.alpha = 0;
        }
    }

    IEnumerator TextDisplayTime()
    {
        yield return new WaitForSeconds(_errorPromptStayTime);
        isFadingPrompt = true;
    }
}
