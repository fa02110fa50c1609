/*
 * Wraps an input field used as a filter. Submitting the field raises this object's onSubmit
 * delegate. Each text change, and the delete click after it empties the field, raises the
 * UIEventListener's onSubmit on this GameObject and passes the input's GameObject. Start wires
 * these handlers.
 */
using UnityEngine;

public class CPFilter : MonoBehaviour {

    public delegate void VoidDeleate();
    public VoidDeleate onSubmit;

    public UIInput filterTextInput;


    void OnSubmit()
    {
        if (onSubmit != null) onSubmit();
    }

    void OnChangeFilterText()
    {
        if(GetComponent<UIEventListener>().onSubmit != null)
            GetComponent<UIEventListener>().onSubmit(filterTextInput.gameObject);
    }

    public void SetFocus(bool boolValue)
    {
        filterTextInput.isSelected = boolValue;
    }

    public void ResetText()
    {
        filterTextInput.value = string.Empty;
        filterTextInput.GetComponent<UILabel>().text = string.Empty;
    }

    void OnClickDelete()
    {
        // The label is cleared as well as the value, so the old text is not shown until the label
        // refreshes.
        filterTextInput.value = string.Empty;
        filterTextInput.GetComponent<UILabel>().text = string.Empty;
        OnChangeFilterText();
    }

    void Start()
    {
        EventDelegate.Add(filterTextInput.onChange, OnChangeFilterText);
        filterTextInput.onReturnKey = UIInput.OnReturnKey.Submit;
        EventDelegate.Add(filterTextInput.onSubmit, OnSubmit);
    }
}
