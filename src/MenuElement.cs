/*
 * Moves a UI element between two states. rectValue[0] is the enabled target and rectValue[1] the
 * disabled one, used as anchored position or scale depending on lerpType. Start snaps to the
 * current state's target, then LateUpdate eases toward it each frame. Fade mode eases the image
 * toward white when enabled and sets it to transparent black at once when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuElement : MonoBehaviour
{
    public bool isEnabled;
    RectTransform menuRect = null;

    enum LerpType
    {
        positional,
        scale,
        fade
    }

    [SerializeField] Vector2[] rectValue = new Vector2[2];
    [SerializeField] float lerpSpeed = 0f;
    [SerializeField] Image menuImage = null;
    [SerializeField] LerpType lerpType = MenuElement.LerpType.positional;

    private void Start()
    {
        menuRect = GetComponent<RectTransform>();

        if (lerpType == LerpType.positional)
        {
            if (isEnabled) menuRect.anchoredPosition = rectValue[0];
            else menuRect.anchoredPosition = rectValue[1];
        }

        if(lerpType == LerpType.scale)
        {
            // Assigning a Vector2 to localScale sets z to 0.
            if (isEnabled) menuRect.localScale = rectValue[0];
            else menuRect.localScale = rectValue[1];
        }
    }

    public void EnableElement(bool isTrue)
    {
        isEnabled = isTrue;
    }

    private void LateUpdate()
    {
        switch (lerpType)
        {
            case LerpType.positional:
                // The lerp factor is lerpSpeed × deltaTime, so with the default speed of 0 the
                // element never moves after Start.
                if (isEnabled) menuRect.anchoredPosition = Vector2.Lerp(menuRect.anchoredPosition, rectValue[0], lerpSpeed * Time.deltaTime);
                else menuRect.anchoredPosition = Vector2.Lerp(menuRect.anchoredPosition, rectValue[1], lerpSpeed * Time.deltaTime);
                break;
            case LerpType.scale:
                if (isEnabled) menuRect.localScale = Vector2.Lerp(menuRect.localScale, rectValue[0], lerpSpeed * Time.deltaTime);
                else menuRect.localScale = Vector2.Lerp(menuRect.localScale, rectValue[1], lerpSpeed * Time.deltaTime);
                break;
            case LerpType.fade:
                // Without an image, fade mode returns and leaves the element unchanged.
                if (menuImage == false) return;
                if (isEnabled) menuImage.color = Color.Lerp(menuImage.color, Color.white, lerpSpeed * Time.deltaTime);
                else menuImage.color = new Color(0, 0, 0, 0);
                break;
        }
    }
}
