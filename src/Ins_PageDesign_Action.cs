/*
 * Holds three undoable style edits. The first stores explicit before/after values for one page's
 * own style fields and its global-style flag. The second applies one set of named properties to
 * several pages: it uses reflection to read each page's current values up front and to write
 * values by property name. The third does the same against the shared Ins_StyleData; on undo it
 * moves the listed pages off the global style carrying the new values, and redo switches them
 * back. Undo and redo call ApplyCurrentSelectingItemMeta before writing, except that the third
 * does so only when pages are listed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//--- ページ背景のスタイル変更アクションクラス ---
public class Change_Ins_PageDesign_PageItem_StyleAction : Ins_PageDesign_UndoAction
{
    // 対象のページ
    private Ins_PageItemData m_pageData;

    /// <summary>
    /// Snapshot and target for the page's IsUseGlobalStyle flag. It is written last in both undo
    /// and redo.
    /// </summary>
    private bool m_oldIsUsingGlobalBackground;
    private bool m_newIsUsingGlobalBackground;

    // 古い値を保存
    private bool m_oldIsUsingBackground;
    private bool m_newIsUsingBackground;
    private Color m_oldBgColor;
    private Color m_newBgColor;
    private string m_oldBgImageFileName;
    private string m_newBgImageFileName;
    private Ins_ImageDisplayT m_oldImageDisplayType;
    private Ins_ImageDisplayT m_newImageDisplayType;
    private float m_oldImageScale;
    private float m_newImageScale;

    // 古い値を保存
    private bool m_oldIsUsingBorder;
    private bool m_newIsUsingBorder;
    private Color m_oldBorderColor;
    private Color m_newBorderColor;
    private int m_oldBorderThickness;
    private int m_newBorderThickness;
    private int m_oldBorderRadius;
    private int m_newBorderRadius;

    private bool m_oldUseLineSeparator_Column;
    private bool m_newUseLineSeparator_Column;
    private bool m_oldUseLineSeparator_Row;
    private bool m_newUseLineSeparator_Row;
    private int m_oldLineSeparator_Thickness;
    private int m_newLineSeparator_Thickness;
    private Color m_oldLineSeparator_Color;
    private Color m_newLineSeparator_Color;

    private bool m_oldUseLineSeparator_Columns;
    private bool m_newUseLineSeparator_Columns;
    private bool m_oldUseLineSeparator_Rows;
    private bool m_newUseLineSeparator_Rows;
    /// <summary>
    /// Slot spacing and its unit are read from and written to the page's PageSlotSpacingInMili and
    /// PageSlotSpacingUnit.
    /// </summary>
    private Vector2 m_oldSlotSpacing;
    private Vector2 m_newSlotSpacing;
    private Ins_StyleHelper.LengthUnitT m_oldUnit;
    private Ins_StyleHelper.LengthUnitT m_newUnit;

    /// <summary>
    /// pageData must be non-null because it is read at once. Every field later written is captured
    /// here, including IsUseGlobalStyle, so undo returns the page to its earlier state for all of
    /// these properties.
    /// </summary>
    public Change_Ins_PageDesign_PageItem_StyleAction(
            Ins_PageItemData pageData,
            bool newUseGlobalStyle,
            bool newUseColor, Color newColor,
            string newImage, Ins_ImageDisplayT newDisplayType, float newScale,
            bool newUseBorder, Color newBorderColor, int newBorderThickness, int newBorderRadius,
            bool newUseLineSeparator_Columns, bool newUseLineSeparator_Rows,
            int newLineSeparatorThickness, Color newLineSeparatorColor,
            Vector2 newSlotSpacing,  Ins_StyleHelper.LengthUnitT newUnit
        ) 
    {
        m_pageData = pageData;

        // 現在の値を保存
        m_oldIsUsingGlobalBackground = pageData.IsUseGlobalStyle;

        m_oldIsUsingBackground = pageData.IsPageUseBgColor;
        m_oldBgColor = pageData.PageBgColor;
        m_oldBgImageFileName = pageData.PageBgImage;
        m_oldImageDisplayType = pageData.PageBgImageDisplayType;
        m_oldImageScale = pageData.PageBgImageScale;

        m_oldIsUsingBorder = pageData.IsPageUseBorder;
        m_oldBorderColor = pageData.PageBorderColor;
        m_oldBorderThickness = pageData.PageBorderThickness;
        m_oldBorderRadius = pageData.PageBorderRadius;

        m_oldUseLineSeparator_Columns = pageData.IsPageUseLineSeparator_Columns;
        m_oldUseLineSeparator_Rows = pageData.IsPageUseLineSeparator_Rows;
        m_oldLineSeparator_Thickness = pageData.PageLineSeparatorThickness;
        m_oldLineSeparator_Color = pageData.PageLineSeparatorColor;

        m_oldSlotSpacing = pageData.PageSlotSpacingInMili;
        m_oldUnit = pageData.PageSlotSpacingUnit;

        // 新しい値を保存
        m_newIsUsingGlobalBackground = newUseGlobalStyle;
        m_newIsUsingBackground = newUseColor;
        m_newBgColor = newColor;
        m_newBgImageFileName = newImage;
        m_newImageDisplayType = newDisplayType;
        m_newImageScale = newScale;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBorderColor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newUseLineSeparator_Columns = newUseLineSeparator_Columns;
        m_newUseLineSeparator_Rows = newUseLineSeparator_Rows;
        m_newLineSeparator_Thickness = newLineSeparatorThickness;
        m_newLineSeparator_Color = newLineSeparatorColor;

        m_newSlotSpacing = newSlotSpacing;
        m_newUnit = newUnit;
    }


    // アンドゥ
    public override void undo()
    {
        // Called every time, before the page is changed.
        ApplyCurrentSelectingItemMeta();

        // 古い値に戻す
        m_pageData.IsPageUseBgColor = m_oldIsUsingBackground;
        m_pageData.PageBgColor = m_oldBgColor;
        m_pageData.PageBgImage = m_oldBgImageFileName;
        m_pageData.PageBgImageDisplayType = m_oldImageDisplayType;
        m_pageData.PageBgImageScale = m_oldImageScale;

        m_pageData.IsPageUseBorder = m_oldIsUsingBorder;
        m_pageData.PageBorderColor = m_oldBorderColor;
        m_pageData.PageBorderThickness = m_oldBorderThickness;
        m_pageData.PageBorderRadius = m_oldBorderRadius;

        m_pageData.IsPageUseLineSeparator_Columns = m_oldUseLineSeparator_Columns;
        m_pageData.IsPageUseLineSeparator_Rows = m_oldUseLineSeparator_Rows;
        m_pageData.PageLineSeparatorThickness = m_oldLineSeparator_Thickness;
        m_pageData.PageLineSeparatorColor = m_oldLineSeparator_Color;

        m_pageData.PageSlotSpacingInMili = m_oldSlotSpacing;
        m_pageData.PageSlotSpacingUnit = m_oldUnit;

        // Restores the flag captured in the constructor. The style-level actions instead force
        // this flag to a fixed value.
        m_pageData.IsUseGlobalStyle = m_oldIsUsingGlobalBackground;
    }

    // リドゥ
    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        // 新しい値に戻す
        m_pageData.IsPageUseBgColor = m_newIsUsingBackground;
        m_pageData.PageBgColor = m_newBgColor;
        m_pageData.PageBgImage = m_newBgImageFileName;
        m_pageData.PageBgImageDisplayType = m_newImageDisplayType;
        m_pageData.PageBgImageScale = m_newImageScale;

        m_pageData.IsPageUseBorder = m_newIsUsingBorder;
        m_pageData.PageBorderColor = m_newBorderColor;
        m_pageData.PageBorderThickness = m_newBorderThickness;
        m_pageData.PageBorderRadius = m_newBorderRadius;

        m_pageData.IsPageUseLineSeparator_Columns = m_newUseLineSeparator_Columns;
        m_pageData.IsPageUseLineSeparator_Rows = m_newUseLineSeparator_Rows;
        m_pageData.PageLineSeparatorThickness = m_newLineSeparator_Thickness;
        m_pageData.PageLineSeparatorColor = m_newLineSeparator_Color;

        m_pageData.PageSlotSpacingInMili = m_newSlotSpacing;
        m_pageData.PageSlotSpacingUnit = m_newUnit;

        m_pageData.IsUseGlobalStyle = m_newIsUsingGlobalBackground;
    }

}

//--- 複数Pageで同じ項目を変更する時に使用するアクションクラス ---
public class Change_Ins_PageDesign_PageItems_StyleAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Copied in the constructor, so later edits to the caller's list do not change which pages
    /// undo and redo touch.
    /// </summary>
    private List<Ins_PageItemData> m_pageDataList;  // 複数Pageを操作する時のPageリスト
    /// <summary>
    /// Kept by reference, not copied, so redo applies whatever this dictionary holds when it runs.
    /// Keys are public property names of Ins_PageItemData, and each value must be assignable to its
    /// property or SetValue throws.
    /// </summary>
    private Dictionary<string, System.Object> m_newParamsDic;   // 新しいパラメータリスト
    /// <summary>
    /// One snapshot per page, mapping each key to that page's value at construction time.
    /// </summary>
    private Dictionary<Ins_PageItemData, Dictionary<string, System.Object>> m_oldParamsDic; // 古いパラメータリスト

    // コンストラクタ
    public Change_Ins_PageDesign_PageItems_StyleAction(
            List<Ins_PageItemData> pageDataList,
            Dictionary<string, System.Object> paramsDic
        )
    {
        m_pageDataList = new List<Ins_PageItemData>(pageDataList);
        m_newParamsDic = paramsDic;

        // 古い値を保存
        m_oldParamsDic = new Dictionary<Ins_PageItemData, Dictionary<string, System.Object>>();
        // Iterates the caller's list. A page listed twice makes Dictionary.Add throw
        // ArgumentException.
        foreach(Ins_PageItemData pageData in pageDataList)
        {
            Dictionary<string, System.Object> oldDic = new Dictionary<string, System.Object>();
            m_oldParamsDic.Add(pageData, oldDic);

            // パラメータ値をすべてコピーしておく
            foreach (KeyValuePair<string, System.Object> keyValuePair in paramsDic)
            {
                // An empty argument array reads a non-indexed property. If a key names no public
                // instance property, GetProperty returns null and this line throws
                // NullReferenceException, so the constructor fails. Example: the key
                // "PageBorderThickness" stores each page's current int, boxed as object.
                object[] getArgs = new object[0];
                oldDic[keyValuePair.Key] = pageData.GetType().GetProperty(keyValuePair.Key).GetValue(pageData, getArgs);
            }
        }
    }

    // アンドゥ
    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        // Each page gets back its own snapshot, so pages that differed before the edit differ
        // again after undo.
        foreach (Ins_PageItemData pageData in m_pageDataList)
        {
            foreach (KeyValuePair<string, System.Object> keyValuePair in m_oldParamsDic[pageData])
            {
                //--- 実際に値をセット ---
                pageData.GetType().GetProperty(keyValuePair.Key).SetValue(pageData, keyValuePair.Value, null);
            }
        }
    }

    // リドゥ
    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        foreach (Ins_PageItemData pageData in m_pageDataList)
        {
            // Every page receives the same new values. For example, with {"PageBorderRadius": 4}
            // and three pages, all three end with radius 4.
            foreach (KeyValuePair<string, System.Object> keyValuePair in m_newParamsDic)
            {
                //--- 実際に値をセット ---
                pageData.GetType().GetProperty(keyValuePair.Key).SetValue(pageData, keyValuePair.Value, null);
            }
        }
    }
}



/// <summary>
/// Applies named property changes to the shared Ins_StyleData by reflection. On undo it keeps the
/// listed pages showing the new values by switching them off the global style.
/// </summary>
public class Change_Ins_PageDesign_PagesStyleAction : Ins_PageDesign_UndoAction
{
    // 対象のスタイル
    private Ins_StyleData m_styleData;
    private Dictionary<string, System.Object> m_newParamsDic;   // 新しいパラメータリスト
    /// <summary>
    /// The style's values for the same keys, read in the constructor.
    /// </summary>
    private Dictionary<string, System.Object> m_oldParamsDic;   // 古いパラメータリスト

    // 対象の複数Pageたち（Used Global Style状態を崩さないため）
    private List<Ins_PageItemData> m_pageDataList = new List<Ins_PageItemData>();

    // コンストラクタ
    public Change_Ins_PageDesign_PagesStyleAction(
            Ins_StyleData styleData,
            List<Ins_PageItemData> pageDataList,
            Dictionary<string, System.Object> paramsDic
        )
    {
        // 現在の値を保存
        m_styleData = styleData;
        // Entries are copied into this action's own list. A null list throws
        // ArgumentNullException.
        m_pageDataList.AddRange(pageDataList);

        // Undo, Redo用の値を保存しておく
        m_newParamsDic = paramsDic;

        // 以前の値を保存しておく
        m_oldParamsDic = new Dictionary<string, object>();
        foreach (KeyValuePair<string, System.Object> keyValuePair in paramsDic)
        {
            object[] getArgs = new object[0];
            // Every key must name a public property of Ins_StyleData, or this throws before the
            // action exists.
            m_oldParamsDic[keyValuePair.Key] = styleData.GetType().GetProperty(keyValuePair.Key).GetValue(styleData, getArgs);
        }
    }


    // アンドゥ
    public override void undo()
    {
        // ApplyCurrentSelectingItemMeta runs only when at least one page is listed.
        if (m_pageDataList.Count > 0)
        {
            ApplyCurrentSelectingItemMeta();
        }

        foreach (KeyValuePair<string, System.Object> keyValuePair in m_oldParamsDic)
        {
            //--- 値をセット ---
            m_styleData.GetType().GetProperty(keyValuePair.Key).SetValue(m_styleData, keyValuePair.Value, null);
        }

        // 複数Pageを使用（Used Global Style状態を崩さないため）
        foreach (Ins_PageItemData pageData in m_pageDataList)
        {
            // このグローバルスタイルを使用しないPageに設定
            pageData.IsUseGlobalStyle = false;
            
            // 画面に反映させるためと、リドゥのためにUse Global StyleをOffにしてからパラメータをセットしておく
            foreach (KeyValuePair<string, System.Object> keyValuePair in m_newParamsDic)
            {
                // Sets the same keys on each page, so every key must also be a property of
                // Ins_PageItemData; otherwise this throws after the style has already been
                // restored. Pages receive the new values: after undo, the style has its old look
                // while these pages, now off the global style, keep the new one.
                pageData.GetType().GetProperty(keyValuePair.Key).SetValue(pageData, keyValuePair.Value, null);
            }
        }

    }

    // リドゥ
    public override void redo()
    {
        if (m_pageDataList.Count > 0)
        {
            ApplyCurrentSelectingItemMeta();
        }

        // Redo writes only to the style. Page property values set during undo stay, and the loop
        // below switches every listed page back to the global style, whatever its flag was before
        // the action.
        foreach (KeyValuePair<string, System.Object> keyValuePair in m_newParamsDic)
        {
            //--- 値をセット ---
            m_styleData.GetType().GetProperty(keyValuePair.Key).SetValue(m_styleData, keyValuePair.Value, null);
        }

        // 複数Pageを使用（Used Global Style状態を崩さないため）
        foreach (Ins_PageItemData pageData in m_pageDataList)
        {
            // このグローバルスタイルを使用するPageに設定
            pageData.IsUseGlobalStyle = true;

        }
    }

}
