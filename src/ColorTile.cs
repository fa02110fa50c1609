/*
 * Represents one color swatch. It holds an LDraw color code, tints its Tile/Color sprite, shows a
 * material badge chosen by category, and names an optional mini tile. Setting LDrawColorCode
 * refreshes these at once, finding child objects lazily so it works before Start. Hover and any
 * popup menu choice are passed on as onHover and onClickDelete, and the tooltip joins the label
 * with PriceStr when one is set.
 */
using System;
using UnityEngine;
public class ColorTile : MonoBehaviour
{
	public delegate void BoolIntDelegate(bool isOver, int colorCode);
	public delegate void ColorTileDelegate(ColorTile colorTile);
	public ColorTile.BoolIntDelegate onHover;
	public ColorTile.ColorTileDelegate onClickDelete;
	private int colorCode;
	private GameObject material_GO;
	private UISprite uiSpriteTile;
	public UILabel m_Label_Text;
	public UILabel m_Label_SubText;
	public GameObject m_GO_CustomColor;
	public ColorTile_Mini m_ColorTileMini;
	/// <summary>
	/// Null means no price; when set, the tooltip appends it after the color name.
	/// </summary>
	public string PriceStr;
	public ColorTile(int colorCode)
	{
		this.colorCode = colorCode;
	}
	public int LDrawColorCode
	{
		get
		{
			return this.colorCode;
		}
		set
		{
			this.colorCode = value;
			this.updateTile();
		}
	}
	/// <summary>
	/// Returns null for categories that have no badge. Names must match exactly and
	/// case-sensitively; codes 133 and 75 get their own speckle sprites.
	/// </summary>
	public static string MaterialSpriteName(StudioColor studioColor)
	{
		if (studioColor.CategoryName.Equals("Transparent Colors"))
		{
			return "Material_Trans";
		}
		if (studioColor.CategoryName.Equals("Glitter Colors"))
		{
			return "Material_Glitter";
		}
		if (studioColor.CategoryName.Equals("Chrome Colors"))
		{
			return "Material_Chrome";
		}
		if (studioColor.CategoryName.Equals("Metallic Colors"))
		{
			return "Material_Metallic";
		}
		if (studioColor.CategoryName.Equals("Pearl Colors"))
		{
			return "Material_Pearl";
		}
		if (studioColor.CategoryName.Equals("Rubber Colors"))
		{
			return "Material_Rubber";
		}
		if (studioColor.CategoryName.Equals("Speckle Colors"))
		{
			if (studioColor.LDrawColorCode == 133)
			{
				return "Material_Speckle_Gold";
			}
			if (studioColor.LDrawColorCode == 75)
			{
				return "Material_Speckle_Copper";
			}
			return "Material_Speckle";
		}
		return null;
	}
	/// <summary>
	/// The tint is applied even for a code the library does not know; the badge and mini name
	/// update only when the StudioColor is found.
	/// </summary>
	private void updateTile()
	{
		// With no Material child, material_GO stays null and the lookup repeats on each call. A
		// missing Tile/Color child leaves uiSpriteTile null, so the next line throws.
		if (this.material_GO == null)
		{
			this.getChildComponents();
		}
		StudioColor studioColorForLDrawCode = ColorLibrary.Instance.GetStudioColorForLDrawCode(this.colorCode);
		this.uiSpriteTile.color = ColorLibrary.Instance.GetColorForLDrawCode(this.colorCode);
		if (studioColorForLDrawCode == null)
		{
			return;
		}
		if (this.material_GO != null)
		{
			string text = ColorTile.MaterialSpriteName(studioColorForLDrawCode);
			if (text == null)
			{
				this.material_GO.SetActive(false);
			}
			else
			{
				this.material_GO.SetActive(true);
				this.material_GO.GetComponent<UISprite>().spriteName = text;
			}
		}
		if (this.m_ColorTileMini != null)
		{
			this.m_ColorTileMini.ColorTileName = studioColorForLDrawCode.ColorName;
		}
	}
	/// <summary>
	/// Any menu item raises onClickDelete; the item itself is not inspected.
	/// </summary>
	private void OnSelectMenuItem(SBMenuItem item)
	{
		if (this.onClickDelete != null)
		{
			this.onClickDelete(this);
		}
	}
	private void getChildComponents()
	{
		Transform transform = base.transform.Find("Tile");
		if (transform != null)
		{
			this.uiSpriteTile = transform.Find("Color").GetComponent<UISprite>();
			Transform transform2 = transform.Find("Material");
			if (transform2 != null)
			{
				this.material_GO = transform2.gameObject;
			}
		}
	}
	private void Start()
	{
		SBPopupListRoot component = base.transform.Find("Tile").GetComponent<SBPopupListRoot>();
		if (component != null)
		{
			component.onSelectMenuItem += new SBPopupListRoot.SBMenuItemDelegate(this.OnSelectMenuItem);
		}
	}
	private void OnHover(bool isOver)
	{
		if (this.onHover != null)
		{
			this.onHover(isOver, this.colorCode);
		}
	}
	/// <summary>
	/// Only showing is handled here; a hide call does nothing.
	/// </summary>
	private void OnTooltip(bool isShow)
	{
		if (isShow)
		{
			if (this.PriceStr != null)
			{
				UITooltip.Show(this.m_Label_Text.text + ", " + this.PriceStr);
			}
			else
			{
				UITooltip.Show(this.m_Label_Text.text);
			}
		}
	}
}
