using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;


using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


using LitJson;
using Ionic.Zip;
#if UNITY_EDITOR
 using UnityEditor;
#endif

#if UNITY_STANDALONE_OSX
#if !UNITY_EDITOR
#endif
#endif


public class Ins_KeyboardShortCutManager : MonoBehaviour {

	private enum FaceTypeT {
		plane,
		stud,
		hole,
	}

	public delegate void KeyCodeDelegate(KeyCode key);
	public delegate void OverwriteNotoficationDelegate(KeyboardShortcutItemT command, string shortcut, KeyboardShortcutItemT oldCommand);

	public static OverwriteNotoficationDelegate onShortcutOverwrited;

	public static Ins_KeyboardShortCutManager current;

	public static KeyCodeDelegate onKey;

	// RMK:  최근 선택된 아이템이 TextBox 였는지 확인
	bool isLastSelectedItemTextBox = false;


	Dictionary<string, List<KeyboardShortcutItemT>> m_familyNameToCustomShortcutItemListDic = new Dictionary<string, List<KeyboardShortcutItemT>>();
	Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();

	Dictionary<string, KeyboardShortcutItemT> m_DefaultKeyStringToShortcutItemDic;

	// RMK: 커스텀 단축키로 설정가능한 Shortcut (도구, Etc,...)들을 이름에 따라 정리한 Dictionary
	public Dictionary<string, List<KeyboardShortcutItemT>> FamilyNameToCustomShortcutItemListDic {
		get {
			return m_familyNameToCustomShortcutItemListDic;
		}
	}

	public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic {
		get {
			return m_keyStringToShortcutItemDic;
		}
	}


	public Dictionary<string, KeyboardShortcutItemT> DefaultKeyStringToShortcutItemDic {
		get {
			if (m_DefaultKeyStringToShortcutItemDic == null)
			{
				m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
				{
					// 단축키 조합은 : String 변수로 우선 넣어준 다음 그에 해당하는 command를 넣어준다.
					initStaticShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);
					resetCustomShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);
				}
				else
				{
					initStaticShortcut_Window(m_DefaultKeyStringToShortcutItemDic);
					resetCustomShortcut_Win(m_DefaultKeyStringToShortcutItemDic);
				}
				removeDuplicatedKeyMap(m_DefaultKeyStringToShortcutItemDic);
			}
			return m_DefaultKeyStringToShortcutItemDic;
		}
	}

	// 처리중에 이벤트를 무시하도록 한다 (Export, Print)
	public bool IgnoreEvent { get; set; }

	// 튜토리얼이 진행될 때의 예외를 처리하기 위한 flag
	private bool m_isTutorialModeOn;
	public bool IsTutorialModeOn
	{
		get { return m_isTutorialModeOn; }
		set
		{
			m_isTutorialModeOn = value;
			// 튜토리얼이 끝나면 키 입력 처리를 다시 등록한다
			if (!value && current == this)
			{
				UICamera.onKey -= OnKey;
				UICamera.onKey += OnKey;
			}
		}
	}

	public static bool IsCommand
	{
		get
		{
			return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
		}
	}

	public static bool IsCtrl
	{
		get
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		}
	}

	public static bool IsShift
	{
		get
		{
			return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		}
	}

	public static bool IsAlt
	{
		get
		{
			return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		}
	}

	private void initDictionary()
  {
		// RMK:  리스트 기준으로 Dictionary를 작성한다.
		// RMK:  KeyboardShortcutItemT가 커스터마이징 가능한 단축키 리스트이다.
    List<KeyboardShortcutItemT> temp = new List<KeyboardShortcutItemT>();
		temp = new List<KeyboardShortcutItemT>();
    	m_familyNameToCustomShortcutItemListDic.Add("File", temp);
		temp.Add(KeyboardShortcutItemT.Open);
		temp.Add(KeyboardShortcutItemT.Save);
		temp.Add(KeyboardShortcutItemT.SaveAs);
		temp.Add(KeyboardShortcutItemT.Quit);
		temp.Add(KeyboardShortcutItemT.Ins_ExportAs);

		temp = new List<KeyboardShortcutItemT>();
    	m_familyNameToCustomShortcutItemListDic.Add("Edit", temp);
		temp.Add(KeyboardShortcutItemT.Undo);
		temp.Add(KeyboardShortcutItemT.Redo);
		temp.Add(KeyboardShortcutItemT.Delete);
		
		temp = new List<KeyboardShortcutItemT>();
    	m_familyNameToCustomShortcutItemListDic.Add("Arrange", temp);
		temp.Add(KeyboardShortcutItemT.Ins_BringForward);
		temp.Add(KeyboardShortcutItemT.Ins_BringtoFront);
		temp.Add(KeyboardShortcutItemT.Ins_SendBackward);
		temp.Add(KeyboardShortcutItemT.Ins_SendtoBack);

		temp = new List<KeyboardShortcutItemT>();
    	m_familyNameToCustomShortcutItemListDic.Add("View", temp);
		temp.Add(KeyboardShortcutItemT.Ins_ToggleNavigator);
		temp.Add(KeyboardShortcutItemT.Ins_ToggleInspector);


		temp = new List<KeyboardShortcutItemT>();
    	m_familyNameToCustomShortcutItemListDic.Add("Toolbar", temp);
		temp.Add(KeyboardShortcutItemT.SelectMode_Default);	
		temp.Add(KeyboardShortcutItemT.SelectMode_Color);	
		temp.Add(KeyboardShortcutItemT.SelectMode_Type);	
		temp.Add(KeyboardShortcutItemT.SelectMode_Color_Type);
		temp.Add(KeyboardShortcutItemT.SelectMode_Connected);
		temp.Add(KeyboardShortcutItemT.SelectMode_CycleMode);
		temp.Add(KeyboardShortcutItemT.SelectMode_InvertSelection);

		temp = new List<KeyboardShortcutItemT>();
    	m_familyNameToCustomShortcutItemListDic.Add("Etc", temp);
		temp.Add(KeyboardShortcutItemT.MoveToPrev);
		temp.Add(KeyboardShortcutItemT.MoveToNext);
		temp.Add(KeyboardShortcutItemT.MoveStepToPrev);
		temp.Add(KeyboardShortcutItemT.MoveStepToNext);
		temp.Add(KeyboardShortcutItemT.MoveStepToFirst);
		temp.Add(KeyboardShortcutItemT.MoveStepToLast);
		temp.Add(KeyboardShortcutItemT.MoveBricksToPrev);
		temp.Add(KeyboardShortcutItemT.MoveBricksToNext);
		temp.Add(KeyboardShortcutItemT.MoveBricksToPrevWithNewStep);
		temp.Add(KeyboardShortcutItemT.MoveBricksToNextWithNewStep);

		// Load KeyStringToShortcutItemDic - 불러오기 시작
        m_keyStringToShortcutItemDic = Preferences.Instance.Ins_KeyboardShortcutPref.KeyStringToShortcutItemDic;
        
		// Check Prefence
		bool bPrefsHasNoSavedData = false;
		bPrefsHasNoSavedData = (m_keyStringToShortcutItemDic.Count == 0);

		if (!bPrefsHasNoSavedData)
		{
			if (!m_keyStringToShortcutItemDic.ContainsKey("a") && !m_keyStringToShortcutItemDic.ContainsKey("d"))
			{
				// 복사하다가 생겨난 문제 예외처리. 화살표 선택이 안되는 문제
				bool bMoveToPrevExist = false;
				bool bMoveToNextExist = false;
				foreach (KeyValuePair<string, KeyboardShortcutItemT> value in m_keyStringToShortcutItemDic)
				{
					if (value.Value == KeyboardShortcutItemT.MoveToPrev)
					{
						bMoveToPrevExist = true;
						break;
					}
					if (value.Value == KeyboardShortcutItemT.MoveToNext)
					{
						bMoveToNextExist = true;
						break;
					}
				}
				if (!bMoveToPrevExist && !bMoveToNextExist)
				{
					m_keyStringToShortcutItemDic["a"] = KeyboardShortcutItemT.MoveToPrev;
					m_keyStringToShortcutItemDic["d"] = KeyboardShortcutItemT.MoveToNext;
				}

			}
		}

		if (bPrefsHasNoSavedData)
		{
			m_keyStringToShortcutItemDic.Clear();
		}
        // Load KeyStringToShortcutItemDic - 불러오기 끝~~
        
		// RMK:  프로그램 자체로 설정된 부분을 채운다.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			initStaticShortcut_Mac();
			if (bPrefsHasNoSavedData)
			{
				resetCustomShortcut_Mac();
			}
		}
		else
		{
			initStaticShortcut_Window();
			if (bPrefsHasNoSavedData)
			{
				resetCustomShortcut_Win();
			}
		}

		removeDuplicatedKeyMap();
	}

	// RMK:  임의 조정이 가능. dictionary를 입력하면 출력하는 방식
	private void initStaticShortcut_Window(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
	{
		if (keyStringToShortcutItemDic == null)
		{
			keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
		}

		keyStringToShortcutItemDic[(""+KeyCode.Escape).ToLower()] = KeyboardShortcutItemT.Escape;

		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.O).ToLower()] = KeyboardShortcutItemT.Open; // Control+O
		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.S).ToLower()] = KeyboardShortcutItemT.Save; // Control+S
		keyStringToShortcutItemDic[("shift+Ctrl+"+KeyCode.S).ToLower()] = KeyboardShortcutItemT.SaveAs; // Control+Shift+S
		keyStringToShortcutItemDic[("Alt+"+KeyCode.F4).ToLower()] = KeyboardShortcutItemT.Quit; // Alt+F4

		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.Z).ToLower()] = KeyboardShortcutItemT.Undo; // Control+Z
		keyStringToShortcutItemDic[("shift+Ctrl+"+KeyCode.Z).ToLower()] = KeyboardShortcutItemT.Redo; // Control+Shift+Z
		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.X).ToLower()] = KeyboardShortcutItemT.Cut; // Control+X		
		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.C).ToLower()] = KeyboardShortcutItemT.Copy; // Control+C	
		
		keyStringToShortcutItemDic[(""+KeyCode.Delete).ToLower()] = KeyboardShortcutItemT.Delete; // Delete	
		keyStringToShortcutItemDic[(""+KeyCode.Backspace).ToLower()] = KeyboardShortcutItemT.Delete;
		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.V).ToLower()] = KeyboardShortcutItemT.Paste; // Control+V

		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.Equals).ToLower()] =KeyboardShortcutItemT.ZoomIn; // Control+=
		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.Minus).ToLower()] =KeyboardShortcutItemT.ZoomOut; // Control+-
		keyStringToShortcutItemDic[("Ctrl+"+KeyCode.Alpha0).ToLower()] =KeyboardShortcutItemT.ZoomToFit; // Control+0
		keyStringToShortcutItemDic[("Alt+"+KeyCode.Return).ToLower()] = KeyboardShortcutItemT.EnterFullScreen; 

	}

	private void initStaticShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
	{
		if (keyStringToShortcutItemDic == null)
		{
			keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
		}
		keyStringToShortcutItemDic[(""+KeyCode.Escape).ToLower()] = KeyboardShortcutItemT.Escape;

		keyStringToShortcutItemDic[("Cmd+"+KeyCode.O).ToLower()] = KeyboardShortcutItemT.Open; // Command+O
		keyStringToShortcutItemDic[("Cmd+"+KeyCode.S).ToLower()] = KeyboardShortcutItemT.Save; // Command+S
		keyStringToShortcutItemDic[("shift+Cmd+"+KeyCode.S).ToLower()] = KeyboardShortcutItemT.SaveAs; // Command+Shift+S
		keyStringToShortcutItemDic[("Cmd+"+KeyCode.Q).ToLower()] = KeyboardShortcutItemT.Quit; // Command+Q

		keyStringToShortcutItemDic[("Cmd+"+KeyCode.Z).ToLower()] = KeyboardShortcutItemT.Undo; // Command+Z
		keyStringToShortcutItemDic[("shift+Cmd+"+KeyCode.Z).ToLower()] = KeyboardShortcutItemT.Redo; // Command+Shift+Z
		keyStringToShortcutItemDic[("Cmd+"+KeyCode.X).ToLower()] = KeyboardShortcutItemT.Cut; // Command+X		
		keyStringToShortcutItemDic[("Cmd+"+KeyCode.C).ToLower()] = KeyboardShortcutItemT.Copy; // Command+C	
		
		keyStringToShortcutItemDic[(""+KeyCode.Delete).ToLower()] = KeyboardShortcutItemT.Delete; // Delete	
		keyStringToShortcutItemDic[(""+KeyCode.Backspace).ToLower()] = KeyboardShortcutItemT.Delete;
		keyStringToShortcutItemDic[("Cmd+"+KeyCode.V).ToLower()] = KeyboardShortcutItemT.Paste; // Command+V

		keyStringToShortcutItemDic[("Cmd+"+KeyCode.Plus).ToLower()] =KeyboardShortcutItemT.ZoomIn; // Command++
		keyStringToShortcutItemDic[("Cmd+"+KeyCode.Minus).ToLower()] =KeyboardShortcutItemT.ZoomOut; // Command+-
		keyStringToShortcutItemDic[("Cmd+"+KeyCode.Alpha0).ToLower()] =KeyboardShortcutItemT.ZoomToFit; // Command+0
		keyStringToShortcutItemDic[("shift+Cmd+"+KeyCode.F).ToLower()] = KeyboardShortcutItemT.EnterFullScreen; 
	}

	// 사용자가 변형 가능한 단축키 리스트
	private void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
	{
		if (keyStringToShortcutItemDic == null)
		{
			keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
		}
		keyStringToShortcutItemDic.Add((""+KeyCode.A).ToLower(), KeyboardShortcutItemT.MoveToPrev);
		keyStringToShortcutItemDic.Add((""+KeyCode.D).ToLower(), KeyboardShortcutItemT.MoveToNext);
		keyStringToShortcutItemDic.Add(("Cmd+"+KeyCode.A).ToLower(), KeyboardShortcutItemT.MoveStepToPrev);
		keyStringToShortcutItemDic.Add(("Cmd+"+KeyCode.D).ToLower(), KeyboardShortcutItemT.MoveStepToNext);
		keyStringToShortcutItemDic.Add(("Cmd+Alt+"+KeyCode.Alpha1).ToLower(), KeyboardShortcutItemT.Ins_ToggleNavigator);
		keyStringToShortcutItemDic.Add(("Cmd+Alt+"+KeyCode.Alpha2).ToLower(), KeyboardShortcutItemT.Ins_ToggleInspector);
		keyStringToShortcutItemDic.Add((""+KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_Default);
		keyStringToShortcutItemDic.Add(("shift+"+KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_CycleMode);
		keyStringToShortcutItemDic.Add(("shift+Cmd+"+KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_InvertSelection);
	}

	// 사용자가 변형 가능한 단축키 리스트
	private void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
	{
		if (keyStringToShortcutItemDic == null)
		{
			keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
		}

		keyStringToShortcutItemDic.Add((""+KeyCode.A).ToLower(), KeyboardShortcutItemT.MoveToPrev);
		keyStringToShortcutItemDic.Add((""+KeyCode.D).ToLower(), KeyboardShortcutItemT.MoveToNext);
		keyStringToShortcutItemDic.Add(("Ctrl+"+KeyCode.A).ToLower(), KeyboardShortcutItemT.MoveStepToPrev);
		keyStringToShortcutItemDic.Add(("Ctrl+"+KeyCode.D).ToLower(), KeyboardShortcutItemT.MoveStepToNext);
		keyStringToShortcutItemDic.Add(("Ctrl+Alt+"+KeyCode.Alpha1).ToLower(), KeyboardShortcutItemT.Ins_ToggleNavigator);
		keyStringToShortcutItemDic.Add(("Ctrl+Alt+"+KeyCode.Alpha2).ToLower(), KeyboardShortcutItemT.Ins_ToggleInspector);
		keyStringToShortcutItemDic.Add((""+KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_Default);
		keyStringToShortcutItemDic.Add(("shift+"+KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_CycleMode);
		keyStringToShortcutItemDic.Add(("shift+Ctrl+"+KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_InvertSelection);
	}

	// RMK:  정적 단축키는 건너뛰고, 같은 명령에 중복 지정된 단축키를 제거한다.
	private void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
	{	// 배열의 값을 비교하여 중복을 소거
		if (keyStringToShortcutItemDic == null)
		{
			keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
		}

		// RMK:  단축키 리스트를 비교
		Dictionary<KeyboardShortcutItemT, string> keysForItems = new Dictionary<KeyboardShortcutItemT, string>();
		List<string> itemsToBeRemoved = new List<string>();
		foreach (KeyValuePair<string, KeyboardShortcutItemT> value in keyStringToShortcutItemDic)
		{
			if (KeyboardShortCutExtenstions.IsStaticShortcut(value.Value))
				continue;
			if (!keysForItems.ContainsKey(value.Value))
			{
				keysForItems[value.Value] = value.Key;
			}
			else
			{
				itemsToBeRemoved.Add(value.Key);
			}
		}

		foreach (var move in itemsToBeRemoved)
		{
			keyStringToShortcutItemDic.Remove(move);
		}
	}

	// RMK:  주어진 keyStringToShortcutItemDic에 키조합이 중복되었는지 체크
	public bool CheckIsValid(KeyboardShortcutItemT item, string newKeyString)
	{
		KeyboardShortcutItemT valueOfNewKey;
		if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out valueOfNewKey))
		{
			if (valueOfNewKey != item) // 중복되었음
				return false;
		}
		return true;
	}


	// RMK: Preference 가 변경되었을 때(Restore To Default 등) KeyStringToShortcutItemDic 업데이트
	public void UpdateShortcut(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic)
	{
		m_keyStringToShortcutItemDic.Clear();
		foreach (var keyvalue in keyStringToShortcutItemDic)
		{
			m_keyStringToShortcutItemDic.Add(keyvalue.Key, keyvalue.Value);
		}
	}

	public void OnKey(GameObject obj, KeyCode key) {

		if (IgnoreEvent)
			return;

		if (onKey != null)
		{
			onKey(key);
		}
		if (UICamera.filterEventNotifyByTag.Count > 0)
			return;

		isLastSelectedItemTextBox = IsFocusInTextBox();

		// RMK:  맥, 윈도우 switch 처리
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			if (isLastSelectedItemTextBox == false)
				handleKey(key);
			else
				handleKey_inTextBox_Mac(key);
		}
		else
		{
			if (isLastSelectedItemTextBox == false)
				handleKey(key);
			else
				handleKey_inTextBox_Window(key);
		}

	}

	public static bool IsFocusInTextBox()
	{
		if (UICamera.selectedObject != null && 
			UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
		{
			return true;
		}
		return false;
	}

	public void handleKey_inTextBox_Mac(KeyCode key)
	{
	}

	public void handleKey_inTextBox_Window(KeyCode keycode) 
	{
		bool bCommandPressed = IsCommand;
		bool bShiftPressed = IsShift;
		bool bAltPressed = IsAlt;
		bool bCtrlPressed = IsCtrl;

		string eventName = (bShiftPressed ? "Shift+" : string.Empty) + (bCommandPressed ? "Cmd+" : string.Empty) + (bCtrlPressed ? "Ctrl+" : string.Empty)+  (bAltPressed ? "Alt+" : string.Empty) + keycode.ToString();
		eventName = eventName.ToLower();

		KeyboardShortcutItemT item;
		if (!m_keyStringToShortcutItemDic.TryGetValue(eventName, out item))
			return;

		if (IsTutorialModeOn)
		{ // 깡으로 예외처리
			HandleUnSupportedShortcut(keycode);
			return;
		}

		switch (item)
		{
			case KeyboardShortcutItemT.Save:
				if (MenuHandler.Current != null)
					MenuHandler.Current.HandleSaveModel();
			break;
			case KeyboardShortcutItemT.SaveAs:
				if (MenuHandler.Current != null)
					MenuHandler.Current.HandleSaveAsModel();
			break;

			case KeyboardShortcutItemT.Open:
				if (MenuHandler.Current != null)
					MenuHandler.Current.HandleOpen(null);
			break;
			
		}
	}

	public void handleKey(KeyCode keycode) 
	{
		bool bCommandPressed = IsCommand;
		bool bShiftPressed = IsShift;
		bool bAltPressed = IsAlt;
		bool bCtrlPressed = IsCtrl;


		string eventName = (bShiftPressed ? "Shift+" : string.Empty) + (bCommandPressed ? "Cmd+" : string.Empty) + (bCtrlPressed ? "Ctrl+" : string.Empty)+  (bAltPressed ? "Alt+" : string.Empty) + keycode.ToString();
		eventName = eventName.ToLower().Trim();  // RMK:  공백을 지워주지 않으면 Dictionary에서 매칭시 제대로 돌아가지 않는 현상이 생긴다

		KeyboardShortcutItemT item;
		if (!m_keyStringToShortcutItemDic.TryGetValue(eventName, out item))    
			return;
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			if (KeyboardShortCutExtenstions.IsHandledBySystemMenubar(item))
				return;
		}
	
		switch (item)
		{
			// Menu
			case KeyboardShortcutItemT.Escape:
				HandleEscape();			
			break;
			case KeyboardShortcutItemT.SelectAllBricks:
			break;

			case KeyboardShortcutItemT.MoveToPrev:
				if (InstructionModeUIManager.Current != null)
				{
					if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
					{
						LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;
						if (curStep != null)
						{
							int idx = curStep.ParentModel.Steps.IndexOf(curStep);
							if (idx == 0)
							{
								return;
							}
							LDrawStep prevStep = curStep.ParentModel.Steps[idx - 1];
							Ins_StepEditor.Current.CurrentStep = prevStep;
							SelectionManager.Instance.clearSelection();
						}
					}
					else if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
					{
						int idx = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
						if (idx == 0)
						{
							return;
						}
						Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[idx - 1]);
					}
				}
				break;
			case KeyboardShortcutItemT.MoveToNext:
				if (InstructionModeUIManager.Current != null)
				{
					if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
					{
						LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;
						if (curStep != null)
						{
							int idx = curStep.ParentModel.Steps.IndexOf(curStep);
							if (idx == curStep.ParentModel.Steps.Count - 1)
							{
								return;
							}
							LDrawStep nextStep = curStep.ParentModel.Steps[idx + 1];
							Ins_StepEditor.Current.CurrentStep = nextStep;
							SelectionManager.Instance.clearSelection();
						}

					}
					else if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
					{
						int idx = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
						if (idx == Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count - 1)
						{
							return;
						}
						Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[idx + 1]);
					}
				}
				break;
			case KeyboardShortcutItemT.MoveStepToPrev:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) - 1);
				}
				break;
			case KeyboardShortcutItemT.MoveStepToNext:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1);
				}
				break;
			case KeyboardShortcutItemT.MoveStepToFirst:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, 0);
				}
				break;
			case KeyboardShortcutItemT.MoveStepToLast:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.Count);
				}
				break;
			case KeyboardShortcutItemT.MoveBricksToPrev:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(false);
				}
				break;
			case KeyboardShortcutItemT.MoveBricksToNext:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(false);
				}
				break;
			case KeyboardShortcutItemT.MoveBricksToPrevWithNewStep:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(true);
				}
				break;
			case KeyboardShortcutItemT.MoveBricksToNextWithNewStep:
				if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
				{
					Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(true);
				}
				break;

			// File
			case KeyboardShortcutItemT.Open:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleOpen(null);
			break;
			case KeyboardShortcutItemT.Save:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleSaveModel();
			break;
			case KeyboardShortcutItemT.SaveAs:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleSaveAsModel();
			break;
			case KeyboardShortcutItemT.Quit:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleExit(null);
			break;
			case KeyboardShortcutItemT.Ins_ExportAs:
				if (Ins_MainMenu.Current != null)
					Ins_MainMenu.Current.OnClickExport();
			break;

			// Edit
			case KeyboardShortcutItemT.Undo:
			
				if (Ins_MenuHandler.Current != null)
				{
					Ins_MenuHandler.Current.HandleUndo(null);
				}
			break;
			case KeyboardShortcutItemT.Redo:
				if (Ins_MenuHandler.Current != null)
				{
					Ins_MenuHandler.Current.HandleRedo(null);
				}
			break;
			case KeyboardShortcutItemT.Cut:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleCut(null);
			break;
			case KeyboardShortcutItemT.Copy:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleCopy(null);
			break;
			case KeyboardShortcutItemT.Delete:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleDelete(null);
			break;
			case KeyboardShortcutItemT.Paste:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandlePaste(null);
			break;
			// View
			case KeyboardShortcutItemT.ZoomIn:
			break;
			case KeyboardShortcutItemT.ZoomOut:
			break;
			case KeyboardShortcutItemT.ZoomToFit:
				break;
			case KeyboardShortcutItemT.SetAsOrigin:
				break;
			case KeyboardShortcutItemT.EnterFullScreen:
				if (Ins_MenuHandler.Current != null)
				{
					if (!Screen.fullScreen)
					{
						Ins_MenuHandler.Current.HandleEnterFullScreen(null);
					}
					else
					{
						Ins_MenuHandler.Current.HandleExitFullScreen(null);
					}
				}
				break;
			
			case KeyboardShortcutItemT.Ins_ToggleNavigator:
				Ins_MenuHandler.Current.HandleToggleNavigatorPanel();
				break;
			case KeyboardShortcutItemT.Ins_ToggleInspector:
				Ins_MenuHandler.Current.HandleToggleInspectorPanel();
				break;

			// Arrange
			case KeyboardShortcutItemT.Ins_BringForward:
				Ins_MenuHandler.Current.handleMenuSelection("Bring Forward", null, true);
				break;
			case KeyboardShortcutItemT.Ins_BringtoFront:
				Ins_MenuHandler.Current.handleMenuSelection("Bring to Front", null, true);
				break;
			case KeyboardShortcutItemT.Ins_SendBackward:
				Ins_MenuHandler.Current.handleMenuSelection("Send Backward", null, true);
				break;
			case KeyboardShortcutItemT.Ins_SendtoBack:
				Ins_MenuHandler.Current.handleMenuSelection("Send to Back", null, true);
				break;

			case KeyboardShortcutItemT.SelectMode_Default:
				Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
				break;
			case KeyboardShortcutItemT.SelectMode_Color:
				Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Color;
				break;
			case KeyboardShortcutItemT.SelectMode_Type:
				Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Type;
				break;
			case KeyboardShortcutItemT.SelectMode_Color_Type:
				Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.ColorNType;
				break;
			case KeyboardShortcutItemT.SelectMode_Connected:
				Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Connected;
				break;
			case KeyboardShortcutItemT.SelectMode_CycleMode:
				HandleSeletionTool_Cycle();
				break;
			case KeyboardShortcutItemT.SelectMode_InvertSelection:
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.InvertSelection();
				break;
		}
		return;
	}

	void HandleSeletionTool_Cycle()
	{
		int selectionModeType = (int)Preferences.Instance.BelleMexConfig.SelectionMode;
		selectionModeType++;
		selectionModeType = selectionModeType % 5;
		Preferences.Instance.BelleMexConfig.SelectionMode = (SelectionModeType)selectionModeType;
		Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
	}
	public void HandleEscape()
	{
		SelectionManager.Instance.clearSelection();
	}

	private void HandleUnSupportedShortcut(KeyCode keycode)
	{
		UICamera.onKey -= OnKey;
	}

	void OnDestroy()
	{
		UICamera.onKey -= OnKey;
		current = null;
	}	

	void Start () 
	{

		initDictionary();
		
		UICamera.onKey += OnKey;

		current = this;
	}

	private void testScript()
	{
		FaceTypeT[] shape = { FaceTypeT.hole, FaceTypeT.hole, FaceTypeT.hole, FaceTypeT.hole, FaceTypeT.hole, FaceTypeT.hole};
		addBrick(shape, Vector3.zero);
	}

	private void addBrick(FaceTypeT[] shape, Vector3 pos)
	{
		for (int i = 0; i < shape.Length; i++)
		{
			LDrawPart lPart = new LDrawPart();

			switch (shape[i])
			{
				case FaceTypeT.hole:
					lPart.PartName = "holeface.dat";
					break;
				case FaceTypeT.stud:
					lPart.PartName = "studface.dat";
					break;
				case FaceTypeT.plane:
					lPart.PartName = "planeface.dat";
					break;
			}

			lPart.Model = ModelLibrary.Instance.getModelForFileName(lPart.PartName, false);
			switch (i)
			{
				case 0:
					lPart.Position = pos + new Vector3(  0, -20,   0); break;
				case 1:
					lPart.Position = pos + new Vector3(  0, -10,  10);
					lPart.TransformMatrix =Matrix4x4.TRS(lPart.Position, Quaternion.Euler(-90, 0, 0), Vector3.one); break; // back
				case 2:
					lPart.Position = pos + new Vector3(-10, -10,   0); 
					lPart.TransformMatrix = Matrix4x4.TRS(lPart.Position, Quaternion.Euler(0, 0, -90), Vector3.one); break; // right
				case 3:
					lPart.Position = pos + new Vector3(  0, -10, -10); 
					lPart.TransformMatrix =Matrix4x4.TRS(lPart.Position, Quaternion.Euler(90, 0, 0), Vector3.one); break; // front
				case 4:
					lPart.Position = pos + new Vector3( 10, -10,   0);
					lPart.TransformMatrix =Matrix4x4.TRS(lPart.Position, Quaternion.Euler(0, 0, 90), Vector3.one); break; // left
				case 5:
					lPart.Position = pos + new Vector3(  0, 0,   0);
					lPart.TransformMatrix =Matrix4x4.TRS(lPart.Position, Quaternion.Euler(0, 0, 180), Vector3.one); break; // up
			}

			lPart.ColorCode = 2;
			BelleMex.Instance.addBrick(lPart);
		}
	}
}
