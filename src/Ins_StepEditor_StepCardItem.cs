/*
 * Shows one step of the active model as a card in the step editor: a rendered preview of all parts
 * up to and including that step, its 1-based index, its description and the move, delete and
 * insert buttons. Assigning StepItemMeta subscribes the card to that meta's events. Those handlers
 * and the editor's current-step event only raise dirty flags, and Update redraws the flagged parts
 * once per frame after Start has run. Each edit first copies Ins_StepEditor.Current.ActiveModel
 * into BelleMex.Instance.LoadedFile.ActiveModel and then calls BelleMexWrapper. Preview textures,
 * and the part lists they were built from, are cached on the meta so that unchanged cards reuse
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ins_StepEditor_StepCardItem : MonoBehaviour {

	public UnityEngine.GameObject m_GameObject_PageNumberHighlight;

	#region Controls

	public SBButton m_AddStepToNext;
	public SBButton m_AddStepToBefore;
	public UILabel m_EmptyStepLabel;
	public UnityEngine.GameObject m_SelectionIndicator;

	public SBButton m_Delege;
	public SBButton m_MovePrev;
	public SBButton m_MoveNext;
	public SBButton m_MoveTop;
	public SBButton m_MoveBottom;
	public UIInput m_InputField_Index;
	public UILabel m_Desc;
	public UISprite m_DescBG;

	#endregion

	#region Fields

	bool m_isStarted = false;
	/// <summary>
	/// Set when a new meta is assigned. Update clears it before calling UpdateAll, so one full
	/// redraw happens per assignment.
	/// </summary>
	public bool IsNeedUpdateAll { get; set; }
	bool m_isNeedUpdatePreview = false;
	bool m_isNeedUpdateSelectionState = false;
	bool m_isNeedUpdateStepDesc = false;

	UITexture m_texture;

	Ins_StepEditor_StepItemMeta m_stepItemMeta;

	#endregion

	public Ins_StepEditor_StepItemMeta StepItemMeta
	{
		get
		{
			return m_stepItemMeta;
		}
		set
		{
			// Reassigning the same meta returns early, so its handlers are not added a second
			// time.
			if (m_stepItemMeta == value)
			{
				return;
			}
			// Unsubscribes from the previous meta so it stops raising flags on this card.
			if (m_stepItemMeta != null)
			{
				m_stepItemMeta.onNeedUpdateState -= HandleUpdateSelectionState;
				m_stepItemMeta.onStepContentsChanged -= HandleUpdateTexture;
				m_stepItemMeta.onStepDescChanged -= HandleUpdateDesc;
			}
			m_stepItemMeta = value;
			if (m_stepItemMeta != null)
			{
				m_stepItemMeta.onNeedUpdateState += HandleUpdateSelectionState;
				m_stepItemMeta.onStepContentsChanged += HandleUpdateTexture;
				m_stepItemMeta.onStepDescChanged += HandleUpdateDesc;
				IsNeedUpdateAll = true;
			}
		}
	}

	#region Methods

	/// <summary>
	/// m_isStarted gates Update, UpdateSelectionState and UpdateAll, so nothing redraws before
	/// m_texture is found and the button handlers are wired.
	/// </summary>
	void Start()
	{
		getComponents();
		initEventHandler();
		m_isStarted = true;
	}

	/// <summary>
	/// Flags are consumed here, so several events in one frame cause a single redraw. UpdateAll
	/// normally clears the other flags too, so the later checks usually skip.
	/// </summary>
	void Update()
	{
		if (!m_isStarted)
		{
			return;
		}
		if (StepItemMeta == null) { return; }

		if (IsNeedUpdateAll)
		{
			IsNeedUpdateAll = false;
			UpdateAll();
		}

		if (m_isNeedUpdatePreview)
		{
			UpdateTexture();
		}
		if (m_isNeedUpdateSelectionState)
		{
			UpdateSelectionState();
		}
		if (m_isNeedUpdateStepDesc)
		{
			UpdateDescription();
		}
	}

	void getComponents()
	{
		// Expects a child object named "Texture" that carries a UITexture.
		m_texture = transform.Find("Texture").GetComponent<UITexture>();
	}

	/// <summary>
	/// Selects the step before the deleted one, or step 0 when the first step is deleted. For
	/// example, deleting index 3 makes the step now at index 2 current.
	/// </summary>
	void HandleDeleteStep()
	{
		int expectedStepIndex = StepItemMeta.Index - 1;
		if (expectedStepIndex < 0) { expectedStepIndex = 0; }

		BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
		BelleMexWrapper.Instance.removeStep(StepItemMeta.Step);
		Ins_StepEditor.Current.CurrentStep = BelleMex.Instance.LoadedFile.ActiveModel.Steps[expectedStepIndex];
	}
	void HandleMoveStepToPrev()
	{
		// The first step cannot move earlier.
		if (StepItemMeta.Index == 0) { return; }
		HandleMoveStepTo(StepItemMeta.Step, StepItemMeta.Index - 1);
	}
	/// <summary>
	/// Clamps the target to the range 0 to Count-1. For example, with 5 steps an index of 7 becomes
	/// 4 and -2 becomes 0.
	/// </summary>
	public static void HandleMoveStepTo(LDrawStep step, int index)
	{
		if (index < 0) { index = 0; }
		if (index >= step.ParentModel.Steps.Count) { index = step.ParentModel.Steps.Count - 1; }

		BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
		BelleMexWrapper.Instance.changeStepIndex(step, index);
		Ins_StepEditor.Current.NotifyCurrentStepChanged();
	}
	void HandleMoveStepToNext()
	{
		// The last step cannot move later.
		if (StepItemMeta.Index == StepItemMeta.Step.ParentModel.Steps.Count - 1) { return; }
		HandleMoveStepTo(StepItemMeta.Step, StepItemMeta.Index + 1);
	}
	void HandleMoveStepToTop()
	{
		BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
		BelleMexWrapper.Instance.changeStepIndex(StepItemMeta.Step, 0);
		Ins_StepEditor.Current.NotifyCurrentStepChanged();
	}
	void HandleMoveStepToBottom()
	{
		BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
		BelleMexWrapper.Instance.changeStepIndex(StepItemMeta.Step, StepItemMeta.Step.ParentModel.Steps.Count - 1);
		Ins_StepEditor.Current.NotifyCurrentStepChanged();
	}
	/// <summary>
	/// The field shows a 1-based number. If parsing fails, it falls back to the current number,
	/// which takes the early-return path and restores the text. For example, typing "abc" leaves
	/// the step where it is.
	/// </summary>
	void HandleChangeStepIndex()
	{
		int newIndex = -1;
		try
		{
			newIndex = int.Parse(m_InputField_Index.value);
		}
		catch
		{
			newIndex = StepItemMeta.Index + 1;
		}

		if (newIndex == StepItemMeta.Index + 1)
		{
			// NOTE:
			// When user dragged current step indicator,
			// CurrentStep was changed and m_InputField_Index.text was changed by HandleUpdateSelectionState().
			// But "m_InputField_Index.onDeselected" became true, because m_InputField_Index.UpdateLabel() was called by HandleUpdateSelectionState(), then text field was deselected.
			// So HandleChangeStepIndex() was called and it rolled back current step of to previous one.
			// To block this, just return immediately when Index is equal to existing.

			m_InputField_Index.value = (StepItemMeta.Index + 1).ToString();
			return;
		}

		// Clamps the number to 1..Count, so "0" becomes 1 and, with 5 steps, "9" becomes 5. It is
		// then converted to a 0-based index for changeStepIndex.
		if (newIndex <= 0) { newIndex = 1; }
		if (newIndex > StepItemMeta.Step.ParentModel.Steps.Count) { newIndex = StepItemMeta.Step.ParentModel.Steps.Count; }

		BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
		BelleMexWrapper.Instance.changeStepIndex(StepItemMeta.Step, newIndex - 1);
		Ins_StepEditor.Current.NotifyCurrentStepChanged();
	}

	void initEventHandler()
	{
		EventDelegate.Add(m_Delege.onClick, HandleDeleteStep);
		EventDelegate.Add(m_MovePrev.onClick, HandleMoveStepToPrev);
		EventDelegate.Add(m_MoveNext.onClick, HandleMoveStepToNext);
		EventDelegate.Add(m_MoveTop.onClick, HandleMoveStepToTop);
		EventDelegate.Add(m_MoveBottom.onClick, HandleMoveStepToBottom);
		EventDelegate.Add(m_InputField_Index.onDeselected, HandleChangeStepIndex);
		// Enter only drops focus. The typed index is applied by HandleChangeStepIndex through
		// onDeselected.
		EventDelegate.Add(m_InputField_Index.onSubmit, () => { m_InputField_Index.RemoveFocus(); });
		// A static editor event, so OnDestroy must remove this handler explicitly.
		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleUpdateSelectionState);

		EventDelegate.Add(m_AddStepToNext.onClick, () =>
		{
			BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
			// Inserts an empty step right after this card's step.
			BelleMexWrapper.Instance.insertStep(StepItemMeta.Index + 1, new LDrawStep(), true, true);
		});
		EventDelegate.Add(m_AddStepToBefore.onClick, () =>
		{
			BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
			// Inserts at this step's own index, which places the new step before it.
			BelleMexWrapper.Instance.insertStep(StepItemMeta.Index, new LDrawStep(), true, true);
		});
	}
	void HandleUpdateTexture() { m_isNeedUpdatePreview = true; }
	/// <summary>
	/// The delete and move buttons appear only on the card of the current step.
	/// </summary>
	void UpdateControlButtons()
	{
		if (StepItemMeta.Step == Ins_StepEditor.Current.CurrentStep)
		{
			m_Delege.gameObject.SetActive(true);
			m_MovePrev.gameObject.SetActive(true);
			m_MoveNext.gameObject.SetActive(true);
			m_MoveTop.gameObject.SetActive(true);
			m_MoveBottom.gameObject.SetActive(true);
		}
		else
		{
			m_Delege.gameObject.SetActive(false);
			m_MovePrev.gameObject.SetActive(false);
			m_MoveNext.gameObject.SetActive(false);
			m_MoveTop.gameObject.SetActive(false);
			m_MoveBottom.gameObject.SetActive(false);
		}
	}
	void UpdateSelectionState()
	{
		if (!m_isStarted) { return; }
		
		m_isNeedUpdateSelectionState = false;
		// Shows the 0-based Index as a 1-based number.
		m_InputField_Index.Set((StepItemMeta.Index + 1).ToString(), false);

		if (StepItemMeta != null)
		{
			m_EmptyStepLabel.gameObject.SetActive(StepItemMeta.Step.SubPrimitives.Count == 0);
		}

		UpdateControlButtons();

		m_SelectionIndicator.gameObject.SetActive(Ins_StepEditor.Current.CurrentStep == StepItemMeta.Step);
		m_GameObject_PageNumberHighlight.SetActive(Ins_StepEditor.Current.CurrentStep == StepItemMeta.Step);

		// The current step's description gets a lighter background, and all other cards get a
		// near-black one.
		if (Ins_StepEditor.Current.CurrentStep == StepItemMeta.Step)
		{
			m_DescBG.color = new Color(0.2f, 0.21f, 0.258f);
		}
		else
		{
			m_DescBG.color = new Color(0.07f, 0.07f, 0.07f);
		}
	}
	/// <summary>
	/// A null or empty description hides the label. Otherwise the label's left anchor starts at -20
	/// and moves left by six times CalculateOffsetToFit until that value is 0, the anchor reaches
	/// -266, or 100 passes run. It then moves 10 further, capped at -276. For example, a single
	/// offset of 5 moves it to -50, and the final value becomes -60.
	/// </summary>
	void UpdateDescription()
	{
		m_isNeedUpdateStepDesc = false;
		if (string.IsNullOrEmpty(StepItemMeta.Step.Desc))
		{
			m_Desc.gameObject.SetActive(false);
		}
		else
		{
			m_Desc.leftAnchor.absolute = -20;
			m_Desc.gameObject.SetActive(true);
			m_Desc.text = StepItemMeta.Step.Desc;
			m_Desc.UpdateNGUIText();
			int offset = NGUIText.CalculateOffsetToFit(StepItemMeta.Step.Desc) * 6;
			for (int i = 0; i < 100; i++)
			{
				m_Desc.leftAnchor.absolute -= offset;
				if (m_Desc.leftAnchor.absolute <= -(226 + 40))
				{
					break;
				}
				m_Desc.UpdateAnchors();
				m_Desc.UpdateNGUIText();
				offset = NGUIText.CalculateOffsetToFit(StepItemMeta.Step.Desc) * 6;
				if (offset == 0) { break; }
			}
			m_Desc.leftAnchor.absolute = Mathf.Max(-276, m_Desc.leftAnchor.absolute - 10);
		}
	}

	/// <summary>
	/// Returns false before Start has run, so a caller can tell that nothing was drawn.
	/// </summary>
	public bool UpdateAll()
	{
		if (!m_isStarted) { return false; }
		UpdateTexture();
		UpdateControlButtons();
		UpdateSelectionState();
		UpdateDescription();
		return true;
	}

	void UpdateTexture()
	{
		// Returns before clearing the flag, so the preview is retried every frame until the step
		// has a parent model.
		if (StepItemMeta.Step.ParentModel == null) { return; }
		m_isNeedUpdatePreview = false;

		// Collects a cumulative list: the parts of every step from the first through this one, in
		// model order.
		List<LDrawPart> showList = new List<LDrawPart>();
		foreach (LDrawStep step in BelleMex.Instance.LoadedFile.ActiveModel.Steps)
		{
			foreach (LDrawPrimitive prim in step.SubPrimitives)
			{
				showList.Add(prim as LDrawPart);
			}
			if (step == StepItemMeta.Step) { break; }
		}

		// If part list is not changed -> just keep current texture.
		if (StepItemMeta.CachedPartListToShow != null)
		{
			// The cache is reused only when the counts match and every cached part is still in the
			// new list.
			bool parListChanged = false;
			if (StepItemMeta.CachedPartListToShow.Count != showList.Count)
			{
				parListChanged = true;
			}
			foreach (LDrawPart part in StepItemMeta.CachedPartListToShow)
			{
				if (showList.Contains(part) == false)
				{
					parListChanged = true;
					break;
				}
			}
			if (parListChanged == false)
			{
				m_texture.mainTexture = StepItemMeta.CachedTexture;
				return;
			}
		}

		// Got here -> Part list changed -> Make new texture.
		BelleMexWrapper.Instance.showOnlySelectedBricks(showList, false);
		CameraControlInfo oldCI;
		CameraControlInfo cameraControlInfo = RenderTextureWorld.GenerateCameraControlInfoForStep(StepItemMeta.Step, null, false);
		Vector3 boundsSize = Ins_StepEditor.Current.ActiveModel.Bounds.size;
		// Scale is the largest bounds dimension divided by 1.7. For example, a largest side of 340
		// gives 200.
		cameraControlInfo.orthographicScale = Mathf.Max(boundsSize.x, boundsSize.y, boundsSize.z) / 1.7f;
		// Renders a 400x200 texture after showOnlySelectedBricks limits the visible bricks to
		// showList.
		Texture tex = RenderTextureGenerator.makeTexture(StepItemMeta.Step, 400, 200, cameraControlInfo, out oldCI, false, false, false, 1, false, true);
		m_texture.mainTexture = tex;

		if (m_texture.gameObject.activeSelf == false)
		{
			m_texture.gameObject.SetActive(true);
		}

		// An empty step shows its label and a dimmed (0.7 alpha) preview of the earlier steps'
		// parts.
		if (StepItemMeta != null && StepItemMeta.Step.SubPrimitives.Count == 0)
		{
			if (m_EmptyStepLabel.gameObject.activeSelf == false)
			{
				m_EmptyStepLabel.gameObject.SetActive(true);
			}
			m_texture.alpha = 0.7f;
		}
		else
		{
			if (m_EmptyStepLabel.gameObject.activeSelf)
			{
				m_EmptyStepLabel.gameObject.SetActive(false);
			}
			m_texture.alpha = 1;
		}

		// Caches the texture and part list on the meta so the next check can skip rendering.
		StepItemMeta.CachedTexture = tex;
		StepItemMeta.CachedPartListToShow = showList;
	}

	/// <summary>
	/// Makes this card's step current and clears any part selection.
	/// </summary>
	void OnClick()
	{
		Ins_StepEditor.Current.CurrentStep = StepItemMeta.Step;
		SelectionManager.Instance.clearSelection();
	}
	/// <summary>
	/// Only raises the preview flag. If the part list has not changed, UpdateTexture still reuses
	/// the cached texture.
	/// </summary>
	void OnDoubleClick()
	{
		m_isNeedUpdatePreview = true;
	}
	/// <summary>
	/// Assigning null unsubscribes this card from the meta's events. The static current-step
	/// handler is removed separately.
	/// </summary>
	void OnDestroy()
	{
		StepItemMeta = null;
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleUpdateSelectionState);
	}
	void HandleUpdateSelectionState() { m_isNeedUpdateSelectionState = true; }
	void HandleUpdateDesc() { m_isNeedUpdateStepDesc = true; }

	#endregion
}
