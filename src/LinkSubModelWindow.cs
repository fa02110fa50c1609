/*
 * Collects the distinct models of the selected parts into a popup, in selection order, and
 * preselects the first one. The chosen model is sent to onSubmit when Link or Cancel destroys the
 * window.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The selected submodels differ: asks which one the others are to become. Link answers
/// onSubmit(true, the chosen model), Cancel onSubmit(false, null).
/// </summary>
public class LinkSubModelWindow : MonoBehaviour
{
	public delegate void BoolModelDelegate(bool isYes, LDrawModel mainModel);
	public BoolModelDelegate onSubmit;

	public SBPopupListRoot modelPopup;
	public UIButton linkButton;
	public UIButton cancelButton;

	/// <summary>
	/// Holds each model once, and the popup's entries share its indices.
	/// </summary>
	List<LDrawModel> models = new List<LDrawModel>();
	LDrawModel mainModel;

	public static LinkSubModelWindow Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/LinkSubModelWindow");

		LinkSubModelWindow window = go.GetComponent<LinkSubModelWindow>();
		foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			if (!window.models.Contains(part.Model))
			{
				window.models.Add(part.Model);
				window.modelPopup.subItems.Add(part.Model.ModelName);
				window.modelPopup.subDatas.Add(part.Model);
			}
		}
		// Taking models[0] requires at least one selected part.
		window.select(window.models[0]);
		// The model is found by its display name, so two models with the same name resolve to the
		// first one.
		window.modelPopup.onSelectMenuItem += item => window.select(window.models[window.modelPopup.subItems.IndexOf(item.OriginalText)]);
		EventDelegate.Add(window.linkButton.onClick, () => window.close(true));
		EventDelegate.Add(window.cancelButton.onClick, () => window.close(false));
		return window;
	}

	void select(LDrawModel model)
	{
		mainModel = model;
		modelPopup.valueLabel.text = model.ModelName;
	}

	void close(bool isYes)
	{
		Destroy(gameObject);
		if (onSubmit != null)
			onSubmit(isYes, isYes ? mainModel : null);
	}
}
