/*
 * Backs one colour-family button: it holds a family value and a colour, shows the colour and text
 * on its child sprite and label, and raises onSelected with itself when clicked.
 */
using UnityEngine;

public class ColorPalette_ColorFamily : MonoBehaviour 
{
	#region Delegates and Events

	public delegate void ColorFamilyDelegate(ColorPalette_ColorFamily colorFamily);

	public ColorFamilyDelegate onSelected;

	#endregion

	#region Private Instance Fields

	UISprite sprite;
	UILabel label;

	StudioColor.ColorFamilyT colorFamilyT;
	Color m_color = Color.clear;
	#endregion

	#region Properties

	public string Text
	{
		get
		{
			// These accessors may run before Start, so each one fetches the child components on
			// first use.
			if(label == null)
			{
				getComponents();
			}
			return label.text;
		}

		set
		{
			if(label == null)
			{
				getComponents ();
			}

			label.text = value;
		}
	}

	public StudioColor.ColorFamilyT LDrawColorFamily
	{
		get
		{
			return colorFamilyT;
		}

		set
		{
			if(colorFamilyT == value)
			{
				return;
			}

			colorFamilyT = value;
		}
	}

	public Color Color
	{
		get
		{
			return m_color;
		}

		set
		{
			// m_color starts as Color.clear, so assigning clear first returns here without
			// touching the sprite.
			if(m_color == value)
			{
				return;
			}
			
			m_color = value;
			if(sprite == null)
			{
				getComponents();
			}
			sprite.color = m_color;
		}
	}

	public string SpriteName
	{
		set
		{
			if(sprite == null)
			{
				getComponents();
			}
		
			sprite.spriteName = value;
		}
	}

	public bool IsSelect
	{
		set
		{
			// Only a true value raises onSelected; assigning false does nothing.
			if(value && onSelected != null) 
			{
				onSelected(this);
			}
		}
	}

	#endregion

	#region Methods

	public void OnClick()
	{
		IsSelect = true;
	}

	void getComponents()
	{
		sprite = transform.Find ("Sprite").GetComponent<UISprite> ();
		label = transform.Find ("Label").GetComponent<UILabel> ();
	}
	#endregion

	#region MonoBehaviour Methods

	void Start () 
	{
		getComponents ();
	}

	#endregion
}
