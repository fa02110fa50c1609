/*
 * Drives a color indicator widget that shows a tile tint, a color name label and an optional
 * material badge, either for the current brush color or for the color the selected parts share.
 * Color, selection and primitive-color events only raise mIsNeedToUpdateIndicator. Update then
 * rebuilds the display once from the selection and BelleMex.Instance.CurrentLDrawColor. setColor
 * writes the tile and label directly and raises the flag again. Start must resolve the child
 * widgets before setColor or Update touch them, and it publishes the instance through the static
 * Current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CP_ColorIndicator : MonoBehaviour
{
	public delegate void VoidDelegate();
	public CP_ColorIndicator.VoidDelegate onClicked;
	/// <summary>
	/// Holds whichever indicator ran Start most recently; it is never cleared here.
	/// </summary>
	public static CP_ColorIndicator Current;
	private UISprite sprite_Background;
	private UISprite sprite_Tile;
	private UILabel label;
	private int currentColorCode;
	private GameObject material_GO;
	/// <summary>
	/// Starts true so the first Update fills the indicator. After a successful setColor it is set
	/// again, so the following frame re-evaluates too.
	/// </summary>
	private bool mIsNeedToUpdateIndicator = true;
	/// <summary>
	/// Write-only; a value set before Start resolves the sprite is dropped.
	/// </summary>
	public string BackGroundSpriteName
	{
		set
		{
			if (this.sprite_Background != null)
			{
				this.sprite_Background.spriteName = value;
			}
		}
	}
	public int CurrentColorCode
	{
		get
		{
			return this.currentColorCode;
		}
	}
	private void OnClick()
	{
		if (this.onClicked != null)
		{
			this.onClicked();
		}
	}
	private void Start()
	{
		// Needs the children ColorTile/Color, Label and ColorTile/Material; a missing one makes
		// Find return null and the chained call throw.
		this.sprite_Tile = base.transform.Find("ColorTile").Find("Color").GetComponent<UISprite>();
		this.sprite_Background = this.transform.GetComponent<UISprite>();
		this.label = base.transform.Find("Label").GetComponent<UILabel>();
		this.material_GO = base.transform.Find("ColorTile").Find("Material").gameObject;
		BelleMex.Instance.onChangedCurrentColor += new BelleMex.IntDelegate(this.OnSelectColor);
		EventDelegate.Add(SelectionManager.Instance.onChanged, new EventDelegate.Callback(this.OnSelectionChanged));
		BelleMex.Instance.onChangeColorPrimitive += new BelleMex.LDrawPrimitiveDelegate(this.HandleChangeColorPrimitive);
		CP_ColorIndicator.Current = this;
	}
	private void OnDestroy()
	{
		// Removal matches handlers by target and method, so a newly built delegate for the same
		// method unsubscribes the one added in Start.
		BelleMex.Instance.onChangedCurrentColor -= new BelleMex.IntDelegate(this.OnSelectColor);
		EventDelegate.Remove(SelectionManager.Instance.onChanged, new EventDelegate.Callback(this.OnSelectionChanged));
		BelleMex.Instance.onChangeColorPrimitive -= new BelleMex.LDrawPrimitiveDelegate(this.HandleChangeColorPrimitive);
	}
	public void HandleChangeColorPrimitive(LDrawPrimitive primitive)
	{
		this.mIsNeedToUpdateIndicator = true;
	}
	public void updateColor()
	{
		this.mIsNeedToUpdateIndicator = true;
	}
	private void OnSelectionChanged()
	{
		this.mIsNeedToUpdateIndicator = true;
	}
	private void OnSelectColor(int colorCode)
	{
		this.setColor(colorCode);
	}
	/// <summary>
	/// An unknown code is ignored completely, leaving the previous code, tint and label in place.
	/// </summary>
	public void setColor(int colorCode)
	{
		if (ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode) == null)
		{
			return;
		}
		this.currentColorCode = colorCode;
		this.sprite_Tile.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
		this.label.text = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).ColorName;
		this.mIsNeedToUpdateIndicator = true;
	}
	private void Update()
	{
		if (this.mIsNeedToUpdateIndicator)
		{
			this.mIsNeedToUpdateIndicator = false;
			// With nothing selected, the indicator mirrors the brush color.
			if (SelectionManager.Instance.SelectingCount == 0)
			{
				this.setColor(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
				this.updateMaterial(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
			}
			else
			{
				// The sentinel num is -1 while no eligible part has been seen, -2 once two differ,
				// else the shared code. Example: parts coloured 4, 4 give 4; parts coloured 4, 1
				// give -2 and stop the scan.
				int num = -1;
				using (List<LDrawPart>.Enumerator enumerator = SelectionManager.Instance.SelectingList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						LDrawPart current = enumerator.Current;
						// A part counts when it has no model or its model is not a user-level
						// submodel; a selection made only of submodels leaves num at -1.
						if (!(current.Model != null) || !current.Model.IsUserLevelSubModel)
						{
							if (num == -1)
							{
								num = current.ColorCode;
							}
							else if (num != current.ColorCode)
							{
								num = -2;
								break;
							}
						}
					}
				}
				// No eligible part, so fall back to the brush color.
				if (num == -1)
				{
					this.setColor(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
				}
				else if (num == -2)
				{
					// Mixed colors get the tint of code 0 and a fixed label; currentColorCode
					// keeps its previous value.
					this.sprite_Tile.color = ColorLibrary.Instance.GetColorForLDrawCode(0);
					this.label.text = "Multiple Colors";
				}
				else
				{
					this.setColor(num);
				}
				// Both sentinel values are negative, so the badge is hidden for them, even when -1
				// has just shown the brush color.
				this.updateMaterial(num);
			}
		}
	}
	/// <summary>
	/// Maps the color's category name, by exact case-sensitive match, to a badge sprite. Within the
	/// speckle category, codes 133 and 75 get their own sprites. Any other category hides the
	/// badge.
	/// </summary>
	private void updateMaterial(int colorCode)
	{
		if (this.material_GO == null)
		{
			return;
		}
		if (colorCode < 0)
		{
			this.material_GO.SetActive(false);
			return;
		}
		StudioColor studioColorForLDrawCode = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
		if (studioColorForLDrawCode == null)
		{
			this.material_GO.SetActive(false);
			return;
		}
		if (this.material_GO != null)
		{
			if (studioColorForLDrawCode.CategoryName.Equals("Transparent Colors"))
			{
				this.material_GO.SetActive(true);
				this.material_GO.GetComponent<UISprite>().spriteName = "Material_Trans";
			}
			else if (studioColorForLDrawCode.CategoryName.Equals("Glitter Colors"))
			{
				this.material_GO.SetActive(true);
				this.material_GO.GetComponent<UISprite>().spriteName = "Material_Glitter";
			}
			else if (studioColorForLDrawCode.CategoryName.Equals("Chrome Colors"))
			{
				this.material_GO.SetActive(true);
				this.material_GO.GetComponent<UISprite>().spriteName = "Material_Chrome";
			}
			else if (studioColorForLDrawCode.CategoryName.Equals("Metallic Colors"))
			{
				this.material_GO.SetActive(true);
				this.material_GO.GetComponent<UISprite>().spriteName = "Material_Metallic";
			}
			else if (studioColorForLDrawCode.CategoryName.Equals("Pearl Colors"))
			{
				this.material_GO.SetActive(true);
				this.material_GO.GetComponent<UISprite>().spriteName = "Material_Pearl";
			}
			else if (studioColorForLDrawCode.CategoryName.Equals("Rubber Colors"))
			{
				this.material_GO.SetActive(true);
				this.material_GO.GetComponent<UISprite>().spriteName = "Material_Rubber";
			}
			else if (studioColorForLDrawCode.CategoryName.Equals("Speckle Colors"))
			{
				this.material_GO.SetActive(true);
				if (colorCode == 133)
				{
					this.material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle_Gold";
				}
				else if (colorCode == 75)
				{
					this.material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle_Copper";
				}
				else
				{
					this.material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle";
				}
			}
			else
			{
				this.material_GO.SetActive(false);
			}
		}
	}
}
