using UnityEngine;

/// <summary>
/// The building palette's search field. What is typed, or passed to Search, becomes the palette's
/// search keyword (BuildingPaletteSearch); the Delete button empties it. The children keep the
/// names "text" and "Delete", by which the tutorials find them to switch their colliders.
/// </summary>
public class SearchBox : MonoBehaviour
{
	public static SearchBox Current = null;

	public UIInput text;
	public UIButton Delete;

	private void Awake()
	{
		Current = this;
		// Both take clicks, and the tutorials switch these colliders on and off.
		if (text.GetComponent<Collider>() == null)
		{
			NGUITools.AddWidgetCollider(text.gameObject);
		}
		if (Delete.GetComponent<Collider>() == null)
		{
			NGUITools.AddWidgetCollider(Delete.gameObject);
		}
	}

	private void Start()
	{
		text.value = BuildingPaletteSearch.Instance.SearchKeyword;
		EventDelegate.Add(text.onChange, OnInputChanged);
		EventDelegate.Add(Delete.onClick, OnClickDelete);
	}

	private void OnDestroy()
	{
		EventDelegate.Remove(text.onChange, OnInputChanged);
		EventDelegate.Remove(Delete.onClick, OnClickDelete);
		if (Current == this)
		{
			Current = null;
		}
	}

	private void OnInputChanged()
	{
		BuildingPaletteSearch.Instance.SearchKeyword = text.value;
	}

	private void OnClickDelete()
	{
		Search(string.Empty);
	}

	/// <summary>
	/// Shows the keyword in the field and filters the palette by it. Besides words it takes the
	/// palette's queries "=compatible(item)" and "=id(item)".
	/// </summary>
	public void Search(string keyword)
	{
		text.value = keyword;
		BuildingPaletteSearch.Instance.SearchKeyword = keyword;
	}

	/// <summary>
	/// Searches the description of the first selected part, which lists the parts described the
	/// same way (other prints, versions and variants of it).
	/// </summary>
	public void SearchAlternatives()
	{
		if (SelectionManager.Instance.SelectingCount == 0)
		{
			return;
		}
		Search(SelectionManager.Instance.SelectingList[0].Model.Description);
	}

	/// <summary>
	/// Puts the typing focus in the field, or takes it away.
	/// </summary>
	public void setFocus(bool isFocus)
	{
		text.isSelected = isFocus;
	}
}
