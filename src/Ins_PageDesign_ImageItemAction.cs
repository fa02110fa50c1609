/*
 * Holds two undo actions for image items: one replays a depth move, and the other replays a change
 * to an image's placement, rotation, flips, opacity and cached image bytes. Both capture their old
 * state in the constructor and call the inherited ApplyCurrentSelectingItemMeta before writing to
 * the item. When the image bytes change, the second action also sets a flag on the loaded file's
 * InsData so that its image resource dictionary is rebuilt.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ImageItem_DepthAction : Ins_PageDesign_UndoAction
{
    private Ins_ImageItemData m_itemData;
    private int m_oldDepth;
    private int m_newDepth;
    public Change_Ins_PageDesign_ImageItem_DepthAction(Ins_ImageItemData imageData, int oldDepth, int newDepth)
    {
        this.m_itemData = imageData;
        this.m_oldDepth = oldDepth;
        this.m_newDepth = newDepth;


        // 當下移的時候 要給data再+1  當上移的時候 要給data再-1
        if (this.m_newDepth > this.m_oldDepth)
        {
            // Moving down, for example old 1 and new 4, stores new 5 and old 0.
            this.m_newDepth += 1;
            this.m_oldDepth -= 1;
        }
        else
        {
            // Moving up, for example old 4 and new 1, stores new 0 and old 5; equal depths also
            // land here, so 2 and 2 store new 1 and old 3.
            this.m_newDepth -= 1;
            this.m_oldDepth += 1;
        }
    }

    public override void undo()
    {
        this.ApplyCurrentSelectingItemMeta();
        this.m_itemData.Depth = this.m_oldDepth;
        this.m_itemData.NotifyComponenetDepthChanged();
    }

    public override void redo()
    {
        this.ApplyCurrentSelectingItemMeta();
        this.m_itemData.Depth = this.m_newDepth;
        this.m_itemData.NotifyComponenetDepthChanged();
    }
}

public class Change_Ins_PageDesign_ImageItemAction : Ins_PageDesign_UndoAction
{
    private Ins_ImageItemData m_itemData;
    /// <summary>
    /// The byte arrays are held as references, so they are compared and restored by identity, not
    /// by content.
    /// </summary>
    private byte[] m_oldCachedImageData;
    private byte[] m_newCachedImageData;
    private Rect m_oldContentRect;
    private Rect m_newContentRect;
    private float m_oldRotation;
    private float m_newRotation;
    private bool m_oldIsFliped_H;
    private bool m_newIsFliped_H;
    private bool m_oldIsFliped_V;
    private bool m_newIsFliped_V;
    /// <summary>
    /// These defaults are overwritten by the constructor.
    /// </summary>
    private float m_oldOpacity = 1;
    private float m_newOpacity = 1;
    public Change_Ins_PageDesign_ImageItemAction(Ins_ImageItemData imageData, Rect newRect, float newRotation, bool newIsFliped_H, bool newIsFliped_V, float newOpacity, byte[] newImageData)
    {
        this.m_itemData = imageData;
        this.m_oldContentRect = imageData.ContentRect;
        this.m_oldRotation = imageData.Rotation;
        this.m_oldIsFliped_H = imageData.IsFliped_H;
        this.m_oldIsFliped_V = imageData.IsFliped_V;
        this.m_oldOpacity = imageData.Opacity;
        this.m_oldCachedImageData = imageData.CachedImageData;

        this.m_newContentRect = newRect;
        this.m_newRotation = newRotation;
        this.m_newIsFliped_H = newIsFliped_H;
        this.m_newIsFliped_V = newIsFliped_V;
        this.m_newOpacity = newOpacity;
        this.m_newCachedImageData = newImageData;
    }

    public override void undo()
    {
        this.ApplyCurrentSelectingItemMeta();
        this.m_itemData.ContentRect = this.m_oldContentRect;
        this.m_itemData.Rotation = this.m_oldRotation;
        this.m_itemData.IsFliped_H = this.m_oldIsFliped_H;
        this.m_itemData.IsFliped_V = this.m_oldIsFliped_V;
        this.m_itemData.Opacity = this.m_oldOpacity;
        //重新加載圖片
        if (this.m_itemData.CachedImageData != this.m_oldCachedImageData)
        {
            //設置圖片發生改變的flag
            if (BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.InsData != null)
            {
                BelleMex.Instance.LoadedFile.InsData.IsNeedBuildUpImageResourceDic = true;
            }
        }
        this.m_itemData.CachedImageData = this.m_oldCachedImageData;
    }

    public override void redo()
    {
        this.ApplyCurrentSelectingItemMeta();
        this.m_itemData.ContentRect = this.m_newContentRect;
        this.m_itemData.Rotation = this.m_newRotation;
        this.m_itemData.IsFliped_H = this.m_newIsFliped_H;
        this.m_itemData.IsFliped_V = this.m_newIsFliped_V;
        this.m_itemData.Opacity = this.m_newOpacity;
        //處理圖片
        if (this.m_itemData.CachedImageData != this.m_newCachedImageData)
        {
            //設置圖片發生改變的flag
            if (BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.InsData != null)
            {
                BelleMex.Instance.LoadedFile.InsData.IsNeedBuildUpImageResourceDic = true;
            }
        }
        this.m_itemData.CachedImageData = this.m_newCachedImageData;
    }
}
