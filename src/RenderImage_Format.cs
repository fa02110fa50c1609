/*
 * Relays each selection from the SBPopupListRoot on the same object to onChange, which may be left
 * null.
 */
using UnityEngine;

public class RenderImage_Format : MonoBehaviour 
{
    public delegate void VoidDelegate(SBMenuItem menuItem);
    public VoidDelegate onChange;

	// 項目が選択された場合にポップアップリストからコールバックする
	void OnSelectMenuItem(SBMenuItem menuItem)
    {
        if (onChange != null)
        {
            onChange(menuItem);
        }
	}

	// Use this for initialization
	void Start () {
        transform.GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
	}
}
