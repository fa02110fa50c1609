/*
 * Shows a draggable color picker dialog. The embedded picker's changes update a preview sprite and
 * are passed on through onColorChange. Okay reports the last color through onOkay and Cancel calls
 * onCancel; both buttons then destroy the dialog. Callbacks assigned right after Instantiate are
 * in place before Start runs.
 */
using UnityEngine;

public class ColorPickerDialog : MonoBehaviour
{
	public delegate void ColorDelegate(Color color);
	public delegate void VoidDelegate();

	public ColorDelegate onColorChange;
	public ColorDelegate onOkay;
	public VoidDelegate onCancel;

	public ColorPickerWithInputs ColorPicker;

	private UISprite m_colorSprite;

	private Color m_color = Color.white;

	public static ColorPickerDialog Instantiate(Color color)
	{
		// Loads the prefab from Resources and parents it under the scene object named
		// PanelForOverlay.
		GameObject dlgObj = (GameObject)Instantiate(Resources.Load("UI Elements/ColorPickerDialog"));
		dlgObj.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
		dlgObj.transform.localScale = Vector3.one;
		dlgObj.transform.localPosition = Vector3.zero;

		UIDragObject dragObj = dlgObj.transform.GetComponent<UIDragObject>();
		dragObj.restrictWithinPanel = true;
		dragObj.contentRect = dlgObj.GetComponent<UIWidget>();
		// Dragging is restricted to the panel of the first UIRoot.
		dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

		ColorPickerDialog cpDlg = dlgObj.GetComponent<ColorPickerDialog>();
		// Sets both the dialog's stored color and the embedded picker's color to the given color.
		cpDlg.m_color = cpDlg.ColorPicker.Color = color;

		return cpDlg;
	}

	void initComponents()
	{
		m_colorSprite = transform.Find("Panel").Find("Sprite").GetComponent<UISprite>();
		// The preview sprite must be found before SetColor runs. This call also raises
		// onColorChange once with the initial color.
		SetColor(m_color, true);
		
	}

	void initEventHandler()
	{
		ColorPicker.onColorChange = color =>
		{
			SetColor(color);
		};

		EventDelegate.Add(transform.Find("Panel").Find("Cancel").GetComponent<UIButton>().onClick, () =>
		{
			if (onCancel != null)
			{
				onCancel();
			}

			Destroy(gameObject);
		});

		EventDelegate.Add(transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, () =>
		{
			if (onOkay != null)
			{
				onOkay(m_color);
			}

			Destroy(gameObject);
		});
	}

	void SetColor(Color newColor, bool forced = false)
	{       
		m_color = newColor;
		m_colorSprite.color = newColor;

		if (onColorChange != null)
		{
			onColorChange(newColor);
		}
	}

	// Use this for initialization
	void Start ()
	{
		initComponents();
		initEventHandler();
	}

	// Update is called once per frame
	void Update () {
	
	}
}
