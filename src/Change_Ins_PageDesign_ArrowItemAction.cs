/*
 * Captures an arrow item's geometry and style before and after an edit so that either can be
 * reapplied. The constructor reads the old values straight off the arrow data and keeps the new
 * ones passed in. Undo and redo first apply the current selection's meta data, then write
 * rotation, start and end style, thickness, colour and point list back onto the same data object.
 */
using System.Collections.Generic;
using UnityEngine;

// 箭头设置数据和UI变化
public class Change_Ins_PageDesign_ArrowItemAction : Ins_PageDesign_UndoAction
{
    private Ins_ArrowItemData m_itemData = null;

    // 之前的状态
    private Rect m_oldContentRect;
    private float m_oldRotation;
    private Ins_StyleHelper.ArrowStyleT m_oldStartStyle;
    private Ins_StyleHelper.ArrowStyleT m_oldEndStyle;
    private int m_oldThickness;
    private Color m_oldColor;
    private List<Vector2> m_oldPointList;

    // 要更新的状态
    private Rect m_newContentRect;
    private float m_newRotation;
    private Ins_StyleHelper.ArrowStyleT m_newStartStyle;
    private Ins_StyleHelper.ArrowStyleT m_newEndStyle;
    private int m_newThickness;
    private Color m_newColor;
    private List<Vector2> m_newPointList;

    public Change_Ins_PageDesign_ArrowItemAction(Ins_ArrowItemData arrowData,
        Rect newRect, float newRotation, Ins_StyleHelper.ArrowStyleT newStartStyle,
        Ins_StyleHelper.ArrowStyleT newEndStyle, int newThickness, Color newColor, List<Vector2> newPointList)
    {
        // 记住之前的数据
        m_itemData = arrowData;
        m_oldContentRect = arrowData.ContentRect;
        m_oldRotation = arrowData.Rotation;
        m_oldStartStyle = arrowData.StartStyle;
        m_oldEndStyle = arrowData.EndStyle;
        m_oldThickness = arrowData.Thickness;
        m_oldColor = arrowData.Color;
        // The point list is a reference type, so this holds the same list object the arrow holds,
        // not a copy; if that list is later changed in place, undo assigns back the changed
        // contents.
        m_oldPointList = arrowData.PointList;

        // 记住要应用的数据
        m_newContentRect = newRect;
        m_newRotation = newRotation;
        m_newStartStyle = newStartStyle;
        m_newEndStyle = newEndStyle;
        m_newThickness = newThickness;
        m_newColor = newColor;
        // newPointList is also held by reference, and redo assigns that same list object to the
        // arrow.
        m_newPointList = newPointList;
    }

    public override void undo()
    {
        // 应用当前meta数据(epUI控件深度设置需要)
        this.ApplyCurrentSelectingItemMeta();

        m_itemData.Rotation = m_oldRotation;
        m_itemData.StartStyle = m_oldStartStyle;
        m_itemData.EndStyle = m_oldEndStyle;
        m_itemData.Thickness = m_oldThickness;
        m_itemData.Color = m_oldColor;
        m_itemData.PointList = m_oldPointList;
    }

    public override void redo()
    {
        // 应用当前meta数据(epUI控件深度设置需要)
        this.ApplyCurrentSelectingItemMeta();

        m_itemData.Rotation = m_newRotation;
        m_itemData.StartStyle = m_newStartStyle;
        m_itemData.EndStyle = m_newEndStyle;
        m_itemData.Thickness = m_newThickness;
        m_itemData.Color = m_newColor;
        m_itemData.PointList = m_newPointList;
    }
}
