using UnityEngine;

/// <summary>
/// The instruction designer's colour picker, opened beside the widget that shows the colour. Each
/// change is handed to onColorChange at once (a preview); closing calls onClose, where the caller
/// commits. useAlpha shows the transparency controls.
/// </summary>
public class Ins_ColorPickerDialog : MonoBehaviour
{
	public delegate void ColorDelegate(Color color);
	public delegate void VoidDelegate();

	public ColorDelegate onColorChange;
	public VoidDelegate onClose;

	public ColorPickerWithInputs ColorPicker;
	public UIButton closeButton;

	public static Ins_ColorPickerDialog Instantiate(UIWidget anchor, Color color, bool useAlpha = true)
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/Ins_ColorPickerDialog");
		// Opens just right of the widget.
		go.transform.position = anchor.transform.position;
		go.transform.localPosition += new Vector3(anchor.width, 0, 0);

		Ins_ColorPickerDialog dialog = go.GetComponent<Ins_ColorPickerDialog>();
		dialog.ColorPicker.Color = color;
		dialog.ColorPicker.InputFieldAlpha.gameObject.SetActive(useAlpha);
		dialog.ColorPicker.Alpha_Texture.gameObject.SetActive(useAlpha);
		dialog.ColorPicker.onColorChange = newColor =>
		{
			if (!useAlpha)
				newColor.a = 1f;
			if (dialog.onColorChange != null)
				dialog.onColorChange(newColor);
		};
		EventDelegate.Add(dialog.closeButton.onClick, dialog.Close);
		return dialog;
	}

	public void Close()
	{
		Destroy(gameObject);
		if (onClose != null)
			onClose();
	}
}
