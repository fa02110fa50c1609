/*
 * Opens beside an anchor widget and passes each edit straight to the caller's delegates. This
 * covers colour changes from the embedded picker, an image file from the file browser or a cleared
 * image, the display type from a popup, and the scale from an input. m_imageDisplayType and
 * m_imageScale are read only in Start, so values set after Instantiate are the ones shown. Close
 * only destroys the dialog and calls onClosed; nothing is undone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The page background picker: a colour, or an image file with how it is laid out (display type)
/// and its scale. Each change is handed on at once (a preview); closing calls onClosed, where the
/// caller commits.
/// </summary>
public class Ins_ColorPickerWithImageDialog : MonoBehaviour
{
	public delegate void ColorDelegate(Color color);
	public delegate void StringDelegate(string fileName);
	public delegate void DisplayTypeDelegate(Ins_ImageDisplayT type);
	public delegate void FloatDelegate(float scale);
	public delegate void VoidDelegate();

	public ColorDelegate onColorChange;
	public StringDelegate onImageChange;
	public DisplayTypeDelegate onImageDisplayTypeChange;
	public FloatDelegate onImageScaleChange;
	public VoidDelegate onClosed;

	public Ins_ImageDisplayT m_imageDisplayType;
	public float m_imageScale = 1f;

	public ColorPickerWithInputs ColorPicker;
	public UIButton chooseImageButton;
	public UIButton clearImageButton;
	public UILabel imageLabel;
	public SBPopupListRoot displayTypePopup;
	public UIInput scaleInput;
	public UIButton closeButton;

	public static Ins_ColorPickerWithImageDialog Instantiate(UIWidget anchor, Color color, string image)
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/Ins_ColorPickerWithImageDialog");
		// The dialog is placed at the anchor, then moved right by the anchor's width in local
		// units so it does not cover the anchor.
		go.transform.position = anchor.transform.position;
		go.transform.localPosition += new Vector3(anchor.width, 0, 0);

		Ins_ColorPickerWithImageDialog dialog = go.GetComponent<Ins_ColorPickerWithImageDialog>();
		dialog.ColorPicker.Color = color;
		dialog.imageLabel.text = image ?? string.Empty;
		// The popup entries are the enum names, which the selection handler parses back into
		// values.
		foreach (string name in Enum.GetNames(typeof(Ins_ImageDisplayT)))
			dialog.displayTypePopup.subItems.Add(name);
		return dialog;
	}

	void Start()
	{
		displayTypePopup.valueLabel.text = m_imageDisplayType.ToString();
		scaleInput.value = m_imageScale.ToString("0.##");

		// The wrapper reads onColorChange at call time, so the handler can be set or replaced
		// after Start.
		ColorPicker.onColorChange = color =>
		{
			if (onColorChange != null)
				onColorChange(color);
		};
		EventDelegate.Add(chooseImageButton.onClick, OnClickChooseImage);
		// Clearing sends an empty string to onImageChange as the value for no image.
		EventDelegate.Add(clearImageButton.onClick, () => setImage(string.Empty));
		displayTypePopup.onSelectMenuItem += item =>
		{
			// Enum.Parse accepts the item's text because the popup holds only the names added in
			// Instantiate.
			m_imageDisplayType = (Ins_ImageDisplayT)Enum.Parse(typeof(Ins_ImageDisplayT), item.OriginalText);
			displayTypePopup.valueLabel.text = item.OriginalText;
			if (onImageDisplayTypeChange != null)
				onImageDisplayTypeChange(m_imageDisplayType);
		};
		EventDelegate.Add(scaleInput.onSubmit, OnSubmitScale);
		EventDelegate.Add(closeButton.onClick, Close);
	}

	void OnClickChooseImage()
	{
		FileBrowserHelper.SelectInstructionBackgroundImage(setImage);
	}

	void setImage(string fileName)
	{
		imageLabel.text = fileName;
		if (onImageChange != null)
			onImageChange(fileName);
	}

	void OnSubmitScale()
	{
		float scale;
		// An unparsable or non-positive scale restores the last accepted value and sends nothing:
		// typing "0" or "abc" shows "1" again at the default.
		if (!float.TryParse(scaleInput.value, out scale) || scale <= 0f)
		{
			scaleInput.value = m_imageScale.ToString("0.##");
			return;
		}
		m_imageScale = scale;
		if (onImageScaleChange != null)
			onImageScaleChange(scale);
	}

	public void Close()
	{
		// Destroy is deferred to the end of the frame, so onClosed runs while the dialog's objects
		// still exist.
		Destroy(gameObject);
		if (onClosed != null)
			onClosed();
	}
}
