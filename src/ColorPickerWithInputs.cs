/*
 * Keeps one color in m_color and mirrors it across an NGUI color wheel, an alpha strip with a
 * draggable knob, and text inputs for RGB (0–255), six-digit hex, CMYK (0–100) and alpha (0–100).
 * Each input path writes its part of m_color, pushes the new value into the other views with
 * Set(text, false) and then raises onColorChange. Start first fills every view from m_color and
 * only then attaches the handlers. The CMYK group (tested through InputFieldC), the alpha strip,
 * its knob and the alpha field are null-checked before their handlers are attached.
 */
using UnityEngine;

public class ColorPickerWithInputs : MonoBehaviour
{
    public delegate void ColorDelegate(Color color);
    public delegate void VoidDelegate();

    /// <summary>
    /// Raised with the full color, alpha included, after changes made through the wheel, the alpha
    /// strip or the input fields.
    /// </summary>
    public ColorDelegate onColorChange;
    public ColorDelegate onOkay;
    public VoidDelegate onCancel;

    public UIColorPicker ColorPicker;       // 色環
    public UITexture Alpha_Texture;         // 透明ボックス

    public UISprite Alpha_Knob;             // 透明つまみ

    public UIInput InputFieldRed;       // Red
    public UIInput InputFieldGreen;     // Green
    public UIInput InputFieldBlue;      // Blue

    public UIInput InputFieldC;       // C
    public UIInput InputFieldM;     // M
    public UIInput InputFieldY;      // Y
    public UIInput InputFieldK;       // K

    public UIInput InputFieldAlpha;       // Alpha

    public UIInput InputFieldHexaCode;     // 16進数値

    /// <summary>
    /// Holds the last hex text written by UpdateHexaInputField. The hex deselect handler restores
    /// the field to it when the typed text is empty or cannot be parsed.
    /// </summary>
    private string m_hexaCodeString;

    /// <summary>
    /// Every view is refreshed from this value. It starts white with full alpha.
    /// </summary>
    Color m_color = Color.white;
    /// <summary>
    /// The setter only stores the value. The views show it only after an update call, such as the
    /// ones Start makes.
    /// </summary>
    public Color Color { get { return m_color; } set { m_color = value; } }

    void Start()
    {
        initComponents();
        initEventHandler();
    }

    /// <summary>
    /// Pushes m_color into the wheel, RGB, hex, CMYK and alpha views, then installs a character
    /// filter on the hex field.
    /// </summary>
    void initComponents()
    {
        UpdateColorPicker();
        UpdateRGBInputField();
        UpdateHexaInputField();
        UpdateCMYKInputField();

        UpdateAlphaPicker();
        UpdateAlphaInputField();

        {
            // Filters each typed character: only 0–9, a–f and A–F pass through, and returning '\0'
            // drops the character, so the field can hold only hex digits.
            InputFieldHexaCode.onValidate += delegate (string text, int charIndex, char ch)
        {
            if (ch >= 'a' && ch <= 'f') return (ch);
            if (ch >= 'A' && ch <= 'F') return (ch);
            if (ch >= '0' && ch <= '9') return (ch);
            return '\0';
        };
        }
    }

    void initEventHandler()
    {
        // Copies the wheel's value into m_color but restores the previous alpha, because alpha is
        // set through the strip and the alpha field. It then refreshes the text fields, tints the
        // selection marker and notifies listeners.
        EventDelegate.Add(ColorPicker.onPoint, delegate ()
        {
            float alpha = m_color.a;
            m_color = ColorPicker.value;
            m_color.a = alpha;

            UpdateRGBInputField();
            UpdateHexaInputField();
            UpdateCMYKInputField();

            if (ColorPicker.selectionWidget != null)
            {
                ColorPicker.selectionWidget.color = ColorPicker.value;
            }

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        );

        // Marker tinting and marker dragging are set up only when the wheel has a selection
        // widget.
        if (ColorPicker.selectionWidget != null)
        {
            // Keeps the marker tinted with the wheel's value whenever the wheel reports a change,
            // whatever caused it.
            EventDelegate.Add(ColorPicker.onChange, delegate ()
            {
                ColorPicker.selectionWidget.color = ColorPicker.value;
            }
            );

            UIEventListener eventListener = ColorPicker.selectionWidget.GetComponent<UIEventListener>();
            if (eventListener != null)
            {
                // Dragging the selection marker samples the wheel at the marker's current position
                // rather than at the raw pointer.
                eventListener.onDrag = delegate (GameObject go, Vector2 delta)
                {
                    UIWidget cpWidget = ColorPicker.GetComponent<UIWidget>();

                    // Converts the marker's world position into the wheel's local space and then
                    // into 0–1 coordinates. For a centered pivot (offset 0.5) and width 200, local
                    // x −100 gives (−100 + 100) / 200 = 0, and local x 100 gives 1.
                    Vector3 pos = cpWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(ColorPicker.selectionWidget.transform.position);
                    pos.x = (pos.x + cpWidget.pivotOffset.x * cpWidget.width) / cpWidget.width;
                    pos.y = (pos.y + cpWidget.pivotOffset.y * cpWidget.height) / cpWidget.height;

                    Color color = UIColorPicker.Sample(pos.x, pos.y);
                    float alpha = m_color.a;
                    m_color = color;
                    m_color.a = alpha;
                    // The sampled color is also written back to the wheel, so the wheel's own
                    // value stays in step with m_color.
                    ColorPicker.value = color;
                    UpdateRGBInputField();
                    UpdateHexaInputField();
                    UpdateCMYKInputField();

                    ColorPicker.selectionWidget.color = ColorPicker.value;

                    if (onColorChange != null)
                    {
                        onColorChange(m_color);
                    }
                };
            }
        }



        // Each numeric field gets two handlers. onChange applies parsable text while typing and
        // ignores empty or unparsable text. onDeselected also applies the text, and puts the field
        // back to m_color's value when it is empty or unparsable.
        EventDelegate.Add(InputFieldRed.onChange, OnInputRed);
        EventDelegate.Add(InputFieldRed.onDeselected, OnDeselectInputRed);

        EventDelegate.Add(InputFieldGreen.onChange, OnInputGreen);
        EventDelegate.Add(InputFieldGreen.onDeselected, OnDeselectInputGreen);

        EventDelegate.Add(InputFieldBlue.onChange, OnInputBlue);
        EventDelegate.Add(InputFieldBlue.onDeselected, OnDeselectInputBlue);

        EventDelegate.Add(InputFieldHexaCode.onChange, OnInputHexaCode);
        EventDelegate.Add(InputFieldHexaCode.onDeselected, OnDeselectInputHexaCode);


        // Only InputFieldC is tested, and the M, Y and K fields are wired alongside it. All four
        // share one handler pair, because a CMYK value needs all four numbers.
        if (InputFieldC != null)
        {
            EventDelegate.Add(InputFieldC.onChange, OnInputCMYK);
            EventDelegate.Add(InputFieldC.onDeselected, OnDeselectInputCMYK);

            EventDelegate.Add(InputFieldM.onChange, OnInputCMYK);
            EventDelegate.Add(InputFieldM.onDeselected, OnDeselectInputCMYK);

            EventDelegate.Add(InputFieldY.onChange, OnInputCMYK);
            EventDelegate.Add(InputFieldY.onDeselected, OnDeselectInputCMYK);

            EventDelegate.Add(InputFieldK.onChange, OnInputCMYK);
            EventDelegate.Add(InputFieldK.onDeselected, OnDeselectInputCMYK);
        }

        // Clicking or dragging on the strip sets alpha from the pointer's horizontal position.
        if (Alpha_Texture != null)
        {
            UIEventListener eventListener = Alpha_Texture.GetComponent<UIEventListener>();

            eventListener.onClick = delegate (GameObject go)
            {
                OnChangeAlpha();
            };

            eventListener.onDrag = delegate (GameObject go, Vector2 delta)
            {
                OnChangeAlpha();
            };

            if (Alpha_Knob != null)
            {
                UIEventListener listener = Alpha_Knob.GetComponent<UIEventListener>();
                if (listener != null)
                {
                    // Dragging the knob sets alpha from the knob's own position in strip space, so
                    // the value follows the knob rather than the raw pointer.
                    listener.onDrag = delegate (GameObject go, Vector2 delta)
                   {
                       Vector3 pos = Alpha_Knob.transform.position;
                       pos = Alpha_Texture.transform.InverseTransformPoint(pos);

                       OnChangeAlpha(pos);
                   };
                }
            }
        }

        if (InputFieldAlpha != null)
        {
            EventDelegate.Add(InputFieldAlpha.onChange, OnInputAlpha);
            EventDelegate.Add(InputFieldAlpha.onDeselected, OnDeselectInputAlpha);
        }

    }

    /// <summary>
    /// Moves the wheel's selection to m_color. The RGB, hex and CMYK handlers call this after
    /// changing channels.
    /// </summary>
    void UpdateColorPicker()
    {
        ColorPicker.Select(m_color);
    }

    /// <summary>
    /// Writes m_color's channels as 0–255 integers; for example, r 0.2 becomes 51.
    /// </summary>
    void UpdateRGBInputField()
    {
        int red = ConvertColorFloatToInt(m_color.r);
        int green = ConvertColorFloatToInt(m_color.g);
        int blue = ConvertColorFloatToInt(m_color.b);

        InputFieldRed.Set(red.ToString(), false);
        InputFieldGreen.Set(green.ToString(), false);
        InputFieldBlue.Set(blue.ToString(), false);
    }

    static UIInput.OnValidate bld;

    void UpdateHexaInputField()
    {
        int red = ConvertColorFloatToInt(m_color.r);
        int green = ConvertColorFloatToInt(m_color.g);
        int blue = ConvertColorFloatToInt(m_color.b);

        // Uses two uppercase hex digits per channel, so r 51, g 255, b 0 gives "33FF00". Alpha is
        // not part of the code.
        m_hexaCodeString = red.ToString("X2") + green.ToString("X2") + blue.ToString("X2");

        InputFieldHexaCode.Set(m_hexaCodeString, false);
    }

    void UpdateCMYKInputField()
    {
        // The whole CMYK group is skipped when the C field is not assigned.
        if (InputFieldC == null) return;

        float fCyanColor = 0;
        float fMagentaColor = 0;
        float fYellowColor = 0;
        float fBlackColor = 0;

        // Each of ColorLibrary's four outputs is scaled by 100 and clamped to 0–100 before
        // display, so 0.4 appears as 40.
        ColorLibrary.ConvertRGBToCMYK(m_color.r, m_color.g, m_color.b, out fCyanColor, out fMagentaColor, out fYellowColor, out fBlackColor);

        int cyan = ConvertColorFloatToInt(fCyanColor, 100);
        int magenta = ConvertColorFloatToInt(fMagentaColor, 100);
        int yellow = ConvertColorFloatToInt(fYellowColor, 100);
        int black = ConvertColorFloatToInt(fBlackColor, 100);

        InputFieldC.Set(cyan.ToString(), false);
        InputFieldM.Set(magenta.ToString(), false);
        InputFieldY.Set(yellow.ToString(), false);
        InputFieldK.Set(black.ToString(), false);
    }

    /// <summary>
    /// Alpha is shown as a percentage, so an alpha of 0.75 shows 75.
    /// </summary>
    void UpdateAlphaInputField()
    {
        int alpha = ConvertColorFloatToInt(m_color.a, 100);

        if (InputFieldAlpha != null)
        {
            InputFieldAlpha.Set(alpha.ToString(), false);
        }
    }

    /// <summary>
    /// Places the knob at the strip's vertical middle, at a horizontal spot interpolated by alpha
    /// between the first and third local corners. With edges at −50 and 50 and alpha 0.25, local x
    /// is −25. This runs only when a knob is assigned.
    /// </summary>
    void UpdateAlphaPicker()
    {
        if (Alpha_Knob != null)
        {
            var corners = Alpha_Texture.localCorners;

            Vector3 localPosition = new Vector3();

            localPosition.y = (corners[0].y + corners[2].y) / 2;
            localPosition.x = Mathf.Lerp(corners[0].x, corners[2].x, m_color.a);

            var position = Alpha_Texture.transform.TransformPoint(localPosition);
            // The local point is turned back into world space, and the knob is overlaid there
            // using the current UI camera.
            NGUIMath.OverlayPosition(Alpha_Knob.transform, position, UICamera.currentCamera);
        }
    }

    // For Input
    void OnInputRed()
    {
        // Empty text leaves m_color unchanged while typing; the deselect handler deals with it
        // later.
        if (InputFieldRed.value.Length == 0)
        {
            return;
        }

        // Out-of-range numbers are clamped, not rejected: 300 sets r to 1 and −5 sets it to 0.
        // Text that is not an integer throws, and the exception is ignored here.
        try
        {
            int value = int.Parse(InputFieldRed.value);

            m_color.r = ConvertColorIntToFloat(value);

            UpdateColorPicker();
            UpdateHexaInputField();
            UpdateCMYKInputField();

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        { }
    }

    // For OnInput
    void OnDeselectInputRed()
    {
        // On leaving the field, empty text is replaced by the current red value before returning.
        if (InputFieldRed.value.Length == 0)
        {
            InputFieldRed.Set(ConvertColorFloatToInt(m_color.r).ToString(), true);
            return;
        }

        try
        {
            int red = int.Parse(InputFieldRed.value);
            m_color.r = ConvertColorIntToFloat(red);

            UpdateColorPicker();
            UpdateHexaInputField();
            UpdateCMYKInputField();

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        {
            // Unparsable text is replaced with the stored red value.
            InputFieldRed.Set(ConvertColorFloatToInt(m_color.r).ToString(), true);
        }
    }

    // For Input
    void OnInputGreen()
    {
        if (InputFieldGreen.value.Length == 0)
        {
            return;
        }

        try
        {
            int value = int.Parse(InputFieldGreen.value);
            m_color.g = ConvertColorIntToFloat(value);

            UpdateColorPicker();
            UpdateHexaInputField();
            UpdateCMYKInputField();
            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        { }

    }

    //For Input
    void OnDeselectInputGreen()
    {
        if (InputFieldGreen.value.Length == 0)
        {
            InputFieldGreen.Set(ConvertColorFloatToInt(m_color.g).ToString(), true);
        }

        try
        {
            int value = int.Parse(InputFieldGreen.value);
            m_color.g = ConvertColorIntToFloat(value);

            UpdateColorPicker();
            UpdateHexaInputField();
            UpdateCMYKInputField();
            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        {
            InputFieldGreen.Set(ConvertColorFloatToInt(m_color.g).ToString(), true);
        }
    }

    // For Input
    void OnInputBlue()
    {
        if (InputFieldBlue.value.Length == 0)
        {
            return;
        }

        try
        {
            int value = int.Parse(InputFieldBlue.value);
            m_color.b = ConvertColorIntToFloat(value);

            UpdateColorPicker();
            UpdateHexaInputField();
            UpdateCMYKInputField();

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        { }
    }


    // For OnInput
    void OnDeselectInputBlue()
    {
        if (InputFieldBlue.value.Length == 0)
        {
            InputFieldBlue.Set(ConvertColorFloatToInt(m_color.b).ToString(), true);
            return;
        }

        try
        {
            int value = int.Parse(InputFieldBlue.value);
            m_color.b = ConvertColorIntToFloat(value);

            UpdateColorPicker();
            UpdateHexaInputField();
            UpdateCMYKInputField();

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        {
            InputFieldBlue.Set(ConvertColorFloatToInt(m_color.b).ToString(), true);
        }
    }

    // For Input
    void OnInputHexaCode()
    {
        // The hex color is applied only once exactly six characters are present, so partial codes
        // typed along the way leave the color alone.
        if (InputFieldHexaCode.value.Length != 6)
        {
            return;
        }

        try
        {
            string text = InputFieldHexaCode.value;
            // Each two-character slice is read as hex, so "3F" gives 63, which is then divided by
            // 255.
            int red = int.Parse(text.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            int green = int.Parse(text.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            int blue = int.Parse(text.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

            m_color.r = ConvertColorIntToFloat(red);
            m_color.g = ConvertColorIntToFloat(green);
            m_color.b = ConvertColorIntToFloat(blue);

            UpdateColorPicker();
            UpdateRGBInputField();
            UpdateCMYKInputField();
            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        { }
    }

    // For OnInput
    void OnDeselectInputHexaCode()
    {
        // Empty or malformed hex on deselect restores m_hexaCodeString, the last code written from
        // m_color.
        if (InputFieldHexaCode.value.Length == 0)
        {
            InputFieldHexaCode.Set(m_hexaCodeString, true);
            return;
        }

        try
        {
            string text = InputFieldHexaCode.value;

            // A wrong length is turned into an exception, so it reaches the same restore path as a
            // parse failure.
            if (text.Length != 6)
            {
                throw (new System.Exception("wrong hex format"));
            }

            int red = int.Parse(text.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            int green = int.Parse(text.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            int blue = int.Parse(text.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

            m_color.r = ConvertColorIntToFloat(red);
            m_color.g = ConvertColorIntToFloat(green);
            m_color.b = ConvertColorIntToFloat(blue);

            UpdateColorPicker();
            UpdateRGBInputField();
            UpdateCMYKInputField();
            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        {
            InputFieldHexaCode.Set(m_hexaCodeString, true);
        }
    }

    /// <summary>
    /// Recomputes RGB from all four CMYK fields whenever any one of them changes. Alpha and the
    /// CMYK texts themselves are left untouched.
    /// </summary>
    void OnInputCMYK()
    {
        try
        {
            // Only the field being edited is checked for emptiness. An empty field that is not
            // selected makes float.Parse throw, and the catch ignores it.
            if (InputFieldC.isSelected && InputFieldC.value.Length == 0)
            {
                return;
            }

            if (InputFieldM.isSelected && InputFieldM.value.Length == 0)
            {
                return;
            }

            if (InputFieldY.isSelected && InputFieldY.value.Length == 0)
            {
                return;
            }

            if (InputFieldK.isSelected && InputFieldK.value.Length == 0)
            {
                return;
            }

            // The fields hold percentages, so "40" becomes 0.4.
            float fCyanColor = (float.Parse(InputFieldC.value) / 100);
            float fMagentaColor = (float.Parse(InputFieldM.value) / 100);
            float fYellowColor = (float.Parse(InputFieldY.value) / 100);
            float fBlackColor = (float.Parse(InputFieldK.value) / 100);

            float fRedColor;
            float fGreenColor;
            float fBlueColor;

            ColorLibrary.ConvertCMYKToRGB(fCyanColor, fMagentaColor, fYellowColor, fBlackColor, out fRedColor, out fGreenColor, out fBlueColor);

            m_color.r = fRedColor;
            m_color.g = fGreenColor;
            m_color.b = fBlueColor;

            UpdateRGBInputField();
            UpdateColorPicker();
            UpdateHexaInputField();

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// On leaving a CMYK field, a parse failure rewrites all four fields from m_color. Either way,
    /// the wheel, hex and RGB views are then refreshed and onColorChange is raised.
    /// </summary>
    void OnDeselectInputCMYK()
    {
        try
        {
            float fCyanColor = (float.Parse(InputFieldC.value) / 100);
            float fMagentaColor = (float.Parse(InputFieldM.value) / 100);
            float fYellowColor = (float.Parse(InputFieldY.value) / 100);
            float fBlackColor = (float.Parse(InputFieldK.value) / 100);

            float fRedColor;
            float fGreenColor;
            float fBlueColor;

            ColorLibrary.ConvertCMYKToRGB(fCyanColor, fMagentaColor, fYellowColor, fBlackColor, out fRedColor, out fGreenColor, out fBlueColor);

            m_color.r = fRedColor;
            m_color.g = fGreenColor;
            m_color.b = fBlueColor;
        }
        catch
        {
            UpdateCMYKInputField();
        }

        UpdateColorPicker();
        UpdateHexaInputField();
        UpdateRGBInputField();

        if (onColorChange != null)
        {
            onColorChange(m_color);
        }
    }

    /// <summary>
    /// Alpha text is a percentage: "75" sets alpha to 0.75 and 150 clamps to 1. Only the knob is
    /// moved to match.
    /// </summary>
    void OnInputAlpha()
    {
        if (InputFieldAlpha == null)
        {
            return;
        }

        if (InputFieldAlpha.value.Length == 0)
        {
            return;
        }

        try
        {
            int value = int.Parse(InputFieldAlpha.value);
            m_color.a = ConvertColorIntToFloat(value, 100);

            UpdateAlphaPicker();

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Empty or non-integer alpha on deselect restores the field to the current alpha percentage.
    /// </summary>
    void OnDeselectInputAlpha()
    {
        if (InputFieldAlpha == null)
        {
            return;
        }

        if (InputFieldAlpha.value.Length == 0)
        {
            InputFieldAlpha.Set(ConvertColorFloatToInt(m_color.a, 100).ToString(), true);
            return;
        }

        try
        {
            int value = int.Parse(InputFieldAlpha.value);
            m_color.a = ConvertColorIntToFloat(value, 100);

            UpdateAlphaPicker();

            if (onColorChange != null)
            {
                onColorChange(m_color);
            }
        }
        catch
        {
            InputFieldAlpha.Set(ConvertColorFloatToInt(m_color.a, 100).ToString(), true);
        }
    }

    /// <summary>
    /// Converts the last pointer position from screen to world with the current UI camera, then
    /// into the strip's local space, and passes it to the overload.
    /// </summary>
    void OnChangeAlpha()
    {
        Vector3 pos = (Vector3)UICamera.lastEventPosition;

        pos = UICamera.currentCamera.ScreenToWorldPoint(pos);
        pos = Alpha_Texture.transform.InverseTransformPoint(pos);

        OnChangeAlpha(pos);
    }

    /// <summary>
    /// Maps a local x on the strip to alpha. With the left edge at −50 and the right edge at 50, x
    /// 25 gives (25 + 50) / 100 = 0.75; points outside the strip clamp to 0 or 1.
    /// </summary>
    void OnChangeAlpha(Vector3 pos)
    {
        var corners = Alpha_Texture.localCorners;

        float alpha = 1.0f;

        alpha = Mathf.Clamp01((pos.x - corners[0].x) / (corners[2].x - corners[0].x));

        // Values just short of the right edge snap to full opacity, so 0.9995 becomes 1.
        if (alpha > 0.999f) alpha = 1.0f;

        m_color.a = alpha;

        // Placing the knob again from the new alpha keeps it on the strip even when the pointer
        // went past an end.
        UpdateAlphaPicker();

        UpdateAlphaInputField();

        if (onColorChange != null)
        {
            onColorChange(m_color);
        }
    }

    /// <summary>
    /// Scales a 0–1 channel to an integer range and clamps it. For example, 0.2 with max 255 gives
    /// 51, and 1.2 with max 100 gives 120, which is clamped to 100.
    /// </summary>
    int ConvertColorFloatToInt(float value, int max = 255)
    {
        int param = UnityEngine.Mathf.RoundToInt(value * max);
        param = UnityEngine.Mathf.Max(0, UnityEngine.Mathf.Min(max, param));

        return param;
    }

    /// <summary>
    /// Does the inverse of the above, clamped to 0–1: 51 of 255 gives 0.2, 300 gives 1 and −5 gives
    /// 0.
    /// </summary>
    float ConvertColorIntToFloat(int value, int max = 255)
    {
        return Mathf.Max(0, Mathf.Min(1, (float)value / (float)max));
    }
}
