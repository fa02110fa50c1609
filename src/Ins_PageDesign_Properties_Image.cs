/*
 * Keeps an image properties panel in step with the image item selected on the page view. Start
 * picks up the current selection, then registers the widget handlers. Each selection change moves
 * the subscription to the new item's onStyleChanged event, which refreshes the widgets through
 * initComponent. While a typed input has focus, each change edits the item directly as a live
 * preview. On deselect the input puts back the value saved on select and submits the edited value
 * through BelleMexWrapper's ChangeImageItem call. The buttons and the slider submit through that
 * call at once.
 */
using System.IO;
using UnityEngine;

public class Ins_PageDesign_Properties_Image : MonoBehaviour
{
    public UIInput m_Input_Width;
    public UIInput m_Input_Height;
    public UIInput m_Input_Rotation;
    public SBButton m_Button_Flip_H;
    public SBButton m_Button_Flip_V;
    public UISlider m_Slider_Opacity;
    public UIInput m_Input_Opacity;
    public SBButton m_Button_ReplaceImage;
    public SBButton m_Button_ResetImage;

    /// <summary>
    /// Saved when the width or height input gains focus and put back on deselect. Both inputs share
    /// it, so it holds the rect from whichever one was selected last.
    /// </summary>
    Rect prevRectValue;
    /// <summary>
    /// Saved rotation or opacity, shared by those two inputs in the same way as prevRectValue.
    /// </summary>
    float prevFloatValue;


    /// <summary>
    /// Item whose values the panel shows and edits; null until an image item is selected. The
    /// onChange handlers absorb a null through their catch blocks, and the slider checks for it.
    /// </summary>
    Ins_ImageItemData CurrentItemData { get; set; }

    void Start()
    {
        // Runs before the handlers are added, so a selection made before this panel started is
        // picked up and shown.
        HandleOnChangedSelectingComponent();
        initEventHandler();
        initComponent();
    }

    void OnDestroy()
    {
        // Drops both subscriptions so the static event and the item no longer call into a
        // destroyed panel.
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;
        if (CurrentItemData != null)
        {
            CurrentItemData.onStyleChanged -= initComponent;
        }
    }

    void initEventHandler()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;
        //Width. Do change right after every key pressed.
        EventDelegate.Add(m_Input_Width.onChange, () =>
        {
            try
            {
                // Width is typed in pixels and stored in millimetres. int.Parse throws on text
                // such as "" or "12.5", and the catch then leaves the rect as it was.
                CurrentItemData.ContentRect = new Rect(
                    CurrentItemData.ContentRect.x,
                    CurrentItemData.ContentRect.y,
                    Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(m_Input_Width.value), -1),
                    CurrentItemData.ContentRect.height);
            }
            catch
            {
                //means input incorrect
            }
        });
        EventDelegate.Add(m_Input_Width.onSelected, () =>
        {
            this.prevRectValue = this.CurrentItemData.ContentRect;
        });
        EventDelegate.Add(m_Input_Width.onDeselected, () =>
        {
            // Puts the pre-edit rect back before submitting, so the change call receives the item
            // as it was on select together with the typed rect as the new value.
            Rect undo = this.CurrentItemData.ContentRect;
            this.CurrentItemData.ContentRect = this.prevRectValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                this.CurrentItemData,
                undo,
                this.CurrentItemData.Rotation,
                this.CurrentItemData.IsFliped_H,
                this.CurrentItemData.IsFliped_V,
                this.CurrentItemData.Opacity,
                this.CurrentItemData.CachedImageData, 
                true
            );
        });

        EventDelegate.Add(m_Input_Height.onChange, () =>
        {
            try
            {
                // Same as width, applied to the height component of the rect.
                CurrentItemData.ContentRect = new Rect(
                    CurrentItemData.ContentRect.x,
                    CurrentItemData.ContentRect.y,
                    CurrentItemData.ContentRect.width,
                    Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(m_Input_Height.value), -1)
                );
            }
            catch
            {
                //means input incorrect
            }
        });
        EventDelegate.Add(m_Input_Height.onSelected, () =>
        {
            this.prevRectValue = this.CurrentItemData.ContentRect;
        });
        EventDelegate.Add(m_Input_Height.onDeselected, () =>
        {
            Rect undo = this.CurrentItemData.ContentRect;
            this.CurrentItemData.ContentRect = this.prevRectValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                this.CurrentItemData,
                undo,
                this.CurrentItemData.Rotation,
                this.CurrentItemData.IsFliped_H,
                this.CurrentItemData.IsFliped_V,
                this.CurrentItemData.Opacity,
                this.CurrentItemData.CachedImageData,
                true
                );
        });

        EventDelegate.Add(m_Input_Rotation.onChange, () =>
        {
            try
            {
                // Parsed as a float, so fractional degrees are accepted; text that fails to parse
                // is ignored.
                CurrentItemData.Rotation = float.Parse(m_Input_Rotation.value);
            }
            catch
            {
                //means input incorrect
            }
        });
        EventDelegate.Add(m_Input_Rotation.onSelected, () =>
        {
            this.prevFloatValue = this.CurrentItemData.Rotation;
        });
        EventDelegate.Add(m_Input_Rotation.onDeselected, () =>
        {
            // Same restore-then-submit order as width, with rotation as the submitted value.
            float undo = this.CurrentItemData.Rotation;
            this.CurrentItemData.Rotation = this.prevFloatValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                this.CurrentItemData,
                this.CurrentItemData.ContentRect,
                undo,
                this.CurrentItemData.IsFliped_H,
                this.CurrentItemData.IsFliped_V,
                this.CurrentItemData.Opacity,
                this.CurrentItemData.CachedImageData,
                true
                );
        });

        EventDelegate.Add(m_Button_Flip_H.onClick, () =>
        {
            // The item is not edited here; the change call gets the current values with only the
            // horizontal flag inverted.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                CurrentItemData,
                CurrentItemData.ContentRect,
                CurrentItemData.Rotation,
                !CurrentItemData.IsFliped_H,
                CurrentItemData.IsFliped_V,
                CurrentItemData.Opacity,
                CurrentItemData.CachedImageData,
                true
            );
        });

        EventDelegate.Add(m_Button_Flip_V.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                CurrentItemData,
                CurrentItemData.ContentRect,
                CurrentItemData.Rotation,
                CurrentItemData.IsFliped_H,
                !CurrentItemData.IsFliped_V,
                CurrentItemData.Opacity,
                CurrentItemData.CachedImageData,
                true
            );
        });

        EventDelegate.Add(m_Slider_Opacity.onChange, () =>
        {
            if (CurrentItemData == null)
            {
                return;
            }
            // Skips the call when the slider already matches the item, for example after
            // initComponent sets it to the stored opacity, so no redundant change is submitted.
            if (CurrentItemData.Opacity != m_Slider_Opacity.value)
            {
                BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                    CurrentItemData,
                    CurrentItemData.ContentRect,
                    CurrentItemData.Rotation,
                    CurrentItemData.IsFliped_H,
                    CurrentItemData.IsFliped_V,
                    m_Slider_Opacity.value,
                    CurrentItemData.CachedImageData,
                    true
                );
            }
        });

        EventDelegate.Add(m_Input_Opacity.onChange, () =>
        {
            // Only typed input counts; the Set call in initComponent fills the field with a
            // trailing "%", which is stripped before parsing typed input.
            if (!m_Input_Opacity.isSelected) {
                return;
            }
            try
            {
                // Opacity is stored as 0 to 1 but shown as a percentage: typing "46%" or "46"
                // gives 0.46.
                CurrentItemData.Opacity = float.Parse(m_Input_Opacity.value.TrimEnd('%')) / 100f;
            }
            catch
            {
            }
        });
        EventDelegate.Add(m_Input_Opacity.onSelected, () =>
        {
            this.prevFloatValue = this.CurrentItemData.Opacity;
        });
        EventDelegate.Add(m_Input_Opacity.onDeselected, () =>
        {
            float undo = this.CurrentItemData.Opacity;
            this.CurrentItemData.Opacity = this.prevFloatValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                this.CurrentItemData,
                this.CurrentItemData.ContentRect,
                this.CurrentItemData.Rotation,
                this.CurrentItemData.IsFliped_H,
                this.CurrentItemData.IsFliped_V,
                undo,
                this.CurrentItemData.CachedImageData,
                true
                );
        });

        EventDelegate.Add(m_Button_ReplaceImage.onClick, () =>
        {
            FileBrowserHelper.ImportImage((string filePath) => {
                // File.Exists returns false for a null, empty or missing path, so nothing is
                // submitted then.
                if (!File.Exists(filePath))
                {
                    return;
                }

                // The file's raw bytes become the new image data, and every other property keeps
                // its current value.
                byte[] imageData = File.ReadAllBytes(filePath);
                BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                    this.CurrentItemData,
                    this.CurrentItemData.ContentRect,
                    this.CurrentItemData.Rotation,
                    this.CurrentItemData.IsFliped_H,
                    this.CurrentItemData.IsFliped_V,
                    this.CurrentItemData.Opacity,
                    imageData,
                    true
                );

            });
        });

        EventDelegate.Add(m_Button_ResetImage.onClick, () =>
        {
            // Resets the item to an all-zero rect, rotation 0, no flips and full opacity, keeping
            // the current image bytes.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeImageItem(
                this.CurrentItemData,
                new Rect(),
                0,
                false,
                false,
                1,
                CurrentItemData.CachedImageData,
                true
            );
        });
    }

    /// <summary>
    /// Copies the item's values into the widgets. It runs on a selection change and whenever the
    /// item raises onStyleChanged.
    /// </summary>
    void initComponent()
    {
        if (CurrentItemData == null)
        {
            return;
        }

        // Inputs that have focus are not overwritten, so a refresh while the user types does not
        // replace their text.
        if (!m_Input_Width.isSelected)
        {
            m_Input_Width.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(CurrentItemData.ContentRect.width) + "");
        }
        if (!m_Input_Height.isSelected)
        {
            m_Input_Height.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(CurrentItemData.ContentRect.height) + "");
        }
        if (!m_Input_Rotation.isSelected)
        {
            m_Input_Rotation.Set(CurrentItemData.Rotation + "");
        }

        m_Button_Flip_H.IsChecked = CurrentItemData.IsFliped_H;
        m_Button_Flip_V.IsChecked = CurrentItemData.IsFliped_V;

        if (!m_Input_Opacity.isSelected)
        {
            // Shown as a whole percentage: opacity 0.456 gives RoundToInt(45.6) = 46, displayed as
            // "46%".
            m_Input_Opacity.Set((int)UnityEngine.Mathf.RoundToInt((CurrentItemData.Opacity * 100)) + "%");
        }
        // The slider takes the raw 0 to 1 value and is updated even while the opacity input has
        // focus.
        m_Slider_Opacity.Set(CurrentItemData.Opacity);
    }

    void HandleOnChangedSelectingComponent()
    {
        // Selections that are not images are ignored, and the panel stays on its last item.
        if(Ins_PageDesign_PageView.Current == null
            || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.Image)
        {
            return;
        }
        // Reselecting the same item does nothing, which also keeps initComponent from being
        // subscribed twice.
        if (Ins_PageDesign_PageView.Current.SelectingImageItemMeta != null && this.CurrentItemData == Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData)
        {
            return;
        }
        if (CurrentItemData != null)
        {
            CurrentItemData.onStyleChanged -= initComponent;
        }
        // With no image meta selected, the panel stops listening to the old item but keeps it as
        // CurrentItemData.
        if (Ins_PageDesign_PageView.Current.SelectingImageItemMeta == null)
        {
            return;
        }
        CurrentItemData = Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData;
        if (CurrentItemData != null)
        {
            CurrentItemData.onStyleChanged += initComponent;
        }
        initComponent();
    }



}
