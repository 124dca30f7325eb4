/*
 * Runs a button whose caption changes by fading out, swapping text, resizing the button and fading
 * back in, then flashes a background once and scrolls a shader highlight across the caption. The
 * setters only record targets, and Update does the work each frame. Text given through CaptionText
 * therefore appears only once the caption's fade reaches zero. The exception is a fully
 * transparent button or a changed width limit, where text and width are applied at once. The
 * caption material is loaded on the first Update, and UpdateCaptionText writes the caption's pixel
 * length into it for the scroll.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Lib;
using Object = UnityEngine.Object;

public class DynamicButton : Button
{
    private const float maxBlinkTime = 1f;
    private const float growBlinkTime = 0.5f;
    
    public SpriteText Caption;
    public Sprite9 BlinkBackground;
    private float currentCenter;
    
    private bool captionMaterialSet;

    private float targetAlpha;
    private float targetWidth;
    private float captionLength;
    private float blinkTimer;
    private string captionString;
    private float _widthLimit;
    private bool _widthLimitUpdated;
    private float targetAlphaCaption = 1f;
    private bool captionReady;
    private float blinkTime;
    private float blinkTimePause = 1f;
    
    public float interfaceAnimationSpeed = 1.0f;

    private void Start()
    {
    }

    private void Update()
    {
        // Nothing visible needs animating here, so the new text is applied and the width snapped;
        // the limit flag is cleared only once a non-empty caption exists.
        if (alpha == 0f || _widthLimitUpdated)
        {
            if (!(captionString == null || captionString == string.Empty))
            {
                UpdateCaptionText();
                DesignSize.x = targetWidth;
                _widthLimitUpdated = false;
            }
        }

        if (Caption.Text != captionString)
        {
            if (Caption.alpha == 0f)
            {
                UpdateCaptionText();
            }
        }
        else
        {
            // Speed is ten times the remaining gap but at least 50 units per second, e.g. a
            // 100-unit gap moves at 1000 per second; once go_to returns true the caption fades
            // back in.
            if (MathEx.go_to(ref DesignSize.x, targetWidth, 10f * Mathf.Max(Mathf.Abs(targetWidth - DesignSize.x), 5f) * Time.deltaTime))
            {
                targetAlphaCaption = 1f;
            }
        }

        var b = MathEx.go_to(ref Caption.alpha, targetAlphaCaption, Time.deltaTime * interfaceAnimationSpeed);
        MathEx.go_to(ref alpha, targetAlpha, Time.deltaTime * interfaceAnimationSpeed);

        if (!captionMaterialSet)
        {
            Caption.TextMaterial = Resources.Load("Materials/TextExperiment") as Material;
            Caption.TextMaterial.SetFloat("_Width", 20f * Caption.PixelScale);
            // A caption taken before this frame wrote its length to the material replaced here.
            Caption.TextMaterial.SetFloat("_Length", captionLength);
            captionMaterialSet = true;
        }

        if (b && targetAlphaCaption == 1f && alpha == 1f && BlinkBackground != null)
        {
            // The first frame with caption and button fully shown starts a one-second pause.
            if (!captionReady)
            {
                blinkTimer = blinkTimePause;
                captionReady = true;
            }

            // True only on the frame the pause crosses zero, so Blink fires once per showing;
            // captionReady stays set until one of the conditions lapses.
            if (blinkTimer > 0f && blinkTimer <= Time.deltaTime)
            {
                Blink();
            }

            blinkTimer -= Time.deltaTime;

            // blinkTime decays from 1 at 2 per second, so the flash lasts half a second: above 0.5
            // the alpha rises and below it falls, e.g. 0.75 and 0.25 both give 0.5.
            if (!MathEx.go_to(ref blinkTime, 0f, Time.deltaTime * 2f))
            {
                if (blinkTime > growBlinkTime)
                {
                    BlinkBackground.alpha = (maxBlinkTime - blinkTime) / growBlinkTime;
                }
                else
                {
                    BlinkBackground.alpha = blinkTime / growBlinkTime;
                }
            }
        }
        else
        {
            captionReady = false;
        }

        // The highlight crosses the longer screen side in four seconds and wraps; _Center is
        // offset by half the space beside the caption, e.g. 1920 and 400 give 760.
        float scrollSpeed = Mathf.Max(Screen.width, Screen.height) / 4;
        float longerSide = Mathf.Max(Screen.width, Screen.height);

        if (captionLength != 0 && Caption.alpha != 0)
        {
            currentCenter += Time.deltaTime * scrollSpeed;
            currentCenter = MathEx.CircleRemainder(currentCenter, longerSide);
            Caption.TextMaterial.SetFloat("_Center", currentCenter - (longerSide - captionLength) / 2f);
        }
        else
        {
            currentCenter = 0f;
        }
    }

    public void SetAlpha(float alphaValue, bool immediately = false)
    {
        targetAlpha = alphaValue;
        // Skips the fade by also setting the current alpha.
        if (immediately)
        {
            alpha = alphaValue;
        }
    }

    public string CaptionText
    {
        set
        {
            // Only a real change hides the caption, which starts the fade-out, swap and fade-in
            // cycle in Update.
            if (captionString != value)
            {
                captionString = value;
                targetAlphaCaption = 0f;
            }
        }
    }

    public float WidthLimit
    {
        set
        {
            if (_widthLimit != value)
            {
                _widthLimit = value;
                _widthLimitUpdated = true;
            }
        }
    }


    public void Blink()
    {
        blinkTime = maxBlinkTime;
    }


    public void UpdateColorTags(string textColorTag, string normalColorTag, string pressedColorTag)
    {
        // Sets colour tags on the Colored components of the normal and pressed state objects and
        // on the caption.
        normal.GetComponent<Colored>().colorTag = normalColorTag;
        pressed.GetComponent<Colored>().colorTag = pressedColorTag;
        Caption.colorTag = textColorTag;
    }

    private void RecalculateWidth()
    {
        // Caption width is the even whole-pixel text width capped by the last WidthLimit, which
        // starts at zero; the button's target width is then taken from the resized caption.
        Caption.DesignSize.x = Mathf.Min(EvenSize(WholePixel(Caption.GetTextWidth(Caption.Text))), _widthLimit);
        targetWidth = get_sufficient_size(false, true).x;
    }

    private void UpdateCaptionText()
    {
        Caption.Text = captionString;
        RecalculateWidth();
        // The length read here depends on the width just recalculated; recolouring then runs over
        // this button's whole transform hierarchy with the Styles lookup.
        captionLength = Caption.DesignSize.x * Caption.PixelScale;
        Caption.TextMaterial.SetFloat("_Length", captionLength);
        Utils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
    }

    public float TargetAlpha
    {
        get { return targetAlpha; }
    }
}
