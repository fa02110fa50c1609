/*
 * Provides a collapsible category box that holds color tiles in an inner flow layout under a
 * title. Children are resolved lazily, so tiles and a title can be set before Start.
 * UpdateFlowLayout sets the collapsible height to the content height plus 30, then calls
 * onResizeWidget so the owning panel can reposition. Collapsing swaps the arrow icon and notifies
 * through the same callback.
 */
using System.Collections.Generic;
using UnityEngine;
public class ColorTileContainerWidget : MonoBehaviour
{
	public delegate void VoidDelegator();
	public ColorTileContainerWidget.VoidDelegator onResizeWidget;
	private UISprite uiSprite_CollapseIcon;
	private UILabel titleLabel;
	private UIFlow flowLayout;
	private CollapsableWidget collapsableWidget;
	/// <summary>
	/// Runs both at tween end and directly after a click, so the icon and parent layout follow the
	/// new collapsed state without waiting for the tween.
	/// </summary>
	private void OnFinishTweenCollapsableWidget(bool state)
	{
		if (this.collapsableWidget.isCollapsed)
		{
			this.uiSprite_CollapseIcon.spriteName = "steps-right";
		}
		else
		{
			this.uiSprite_CollapseIcon.spriteName = "steps-down";
		}
		if (this.onResizeWidget != null)
		{
			this.onResizeWidget();
		}
	}
	public void addTileGO(GameObject tileGO)
	{
		if (this.flowLayout == null)
		{
			this.getComponents();
		}
		this.flowLayout.AddChild(tileGO.transform);
		tileGO.transform.localScale = Vector3.one;
	}
	public List<Transform> getChildList()
	{
		if (this.flowLayout == null)
		{
			this.getComponents();
		}
		return this.flowLayout.GetChildList();
	}
	public void setArrangement(UIFlow.Arrangement arrangement)
	{
		if (this.flowLayout == null)
		{
			this.getComponents();
		}
		this.flowLayout.arrangement = arrangement;
	}
	/// <summary>
	/// Has no lazy guard, so getComponents must already have run through addTileGO, setTitle or
	/// Start. Start also hooks this method to the widget's dimension changes.
	/// </summary>
	public void UpdateFlowLayout()
	{
		this.flowLayout.Reposition();
		this.collapsableWidget.ChangeOriginalHeight(this.flowLayout.height + 30);
		if (this.onResizeWidget != null)
		{
			this.onResizeWidget();
		}
	}
	public void setTitle(string newTitle)
	{
		if (this.titleLabel == null)
		{
			this.getComponents();
		}
		this.titleLabel.text = newTitle;
	}
	private void OnClickCollapseIcon(GameObject obj)
	{
		// Toggles first, so the icon update that follows reads the new state.
		this.collapsableWidget.CollapseNExpansion();
		this.OnFinishTweenCollapsableWidget(false);
	}
	private void getComponents()
	{
		this.titleLabel = this.transform.Find("Title").GetComponentInChildren<UILabel>();
		this.flowLayout = this.transform.Find("Container").GetComponent<UIFlow>();
		this.collapsableWidget = this.transform.GetComponent<CollapsableWidget>();
		this.uiSprite_CollapseIcon = this.transform.Find("Title").Find("CollapseIcon").GetComponent<UISprite>();
	}
	private void Start()
	{
		if (this.titleLabel == null)
		{
			this.getComponents();
		}
		this.collapsableWidget.onFinishTween = new CollapsableWidget.VoidDelegator(this.OnFinishTweenCollapsableWidget);
		base.GetComponent<UIWidget>().onChange += new UIWidget.OnDimensionsChanged(this.UpdateFlowLayout);
		this.uiSprite_CollapseIcon.GetComponent<UIEventListener>().onClick += new UIEventListener.VoidDelegate(this.OnClickCollapseIcon);
	}
}
