/*
 * Holds one sub-menu entry, which the menu item styles read in ShowChild to build child rows. Each
 * entry has its label text, whether it is a separator, whether it opens a window, whether it
 * starts disabled, and a string value that is copied onto the created row.
 */
using UnityEngine;

public class SBMenuItemInfo {
    private bool isSeparator;
    private bool isOpenWindow;
    private bool isDisabled;
    private string text;
    private string strValue;
    private string mValue; //UIPopupList's value is string

    public SBMenuItemInfo(string text, bool isSeparator, bool isOpenWindow){
        this.text = text;
        this.isSeparator = isSeparator;
        this.isOpenWindow = isOpenWindow;
    }
    
    /// <summary>
    /// The three-argument form leaves isDisabled false.
    /// </summary>
    public SBMenuItemInfo(string text, bool isSeparator, bool isOpenWindow, bool isDisabled) : this(text, isSeparator, isOpenWindow) {
        this.isDisabled = isDisabled;
    }
    
    public string Value{
        get {
            return mValue;
        }
        set {
            mValue = value;
        }
    }
    
    public bool IsSeparator {
        get {
            return isSeparator;
        }
    }
    
    public bool IsOpenWindow {
        get {
            return isOpenWindow;
        }
    }
    
    public bool IsDisabled {
        get {
            return isDisabled;
        }
    }
    
    public string Text {
        get {
            return text;
        }
    }
}
