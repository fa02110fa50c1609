// The start: does the part Unity does for the program. It creates the scene's objects with the
// UnityEngine stand-in (the scenes below: a path of named objects and the components each holds),
// wakes them, and runs the player loop until the program quits. The program's two scenes, the
// builder ("Main", opened first) and the instruction maker ("InstructionMaker"), are given to the
// stand-in's SceneManager, which builds the one SceneManager.LoadScene asks for. The command line
// is left as it is: GameWorld reads the files to open from Environment.GetCommandLineArgs
// (StudioLauncherLib).
// Ctrl+C, or the line "quit" on the standard input, asks the program to quit, as closing the window
// does in a player.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	// The scene: one row an object, "Parent/Child" paths, then its components by
	// class name (looked up in the program, NGUI and UnityEngine); "Field=Path" after a component sets
	// that field to a prefab from src/Resources/Prefabs.txt. Component and GameObject fields a
	// component leaves null get blank children (the stand-in's AddComponent); children that code
	// finds by name are listed here.
	static readonly string[,] Scene =
	{
		{ "Main Camera", "Camera" },
		{ "BasePlatePlane", "MeshFilter MeshRenderer" },
		{ "GameWorld", "GameWorld CollaborationManager KeyboardShortCutManager MouseCursorManager MeshGenerator" },
		{ "RenderTextureWorld", "RenderTextureWorld" },
		{ "RenderTextureWorld/RenderTextureCamera", "Camera" },
		{ "UI Root", "UIRoot UIPanel" },
		{ "UI Root/Camera_UI", "Camera UICamera" },
		{ "UI Root/Viewports", "UIWidget ViewportsPanel" },
		{ "UI Root/Menu", "UIWidget MenubarForWindow MenuHandler" },
		{ "UI Root/Tabbar", "UIWidget Tabbar" },
		{ "UI Root/Tabbar/Navigation", "UIWidget" },
		{ "UI Root/Tabbar/Navigation/PrevTab", "UIWidget BoxCollider SBButtonColor TabBar_PrevTab" },
		{ "UI Root/Tabbar/Navigation/NextTab", "UIWidget BoxCollider SBButtonColor TabBar_NextTab" },
		{ "UI Root/Tabbar/ScrollView", "UIPanel UIScrollView" },
		{ "UI Root/Tabbar/ScrollView/flowlayout", "UIWidget UIFlow" },
		{ "UI Root/Toolbar", "UIWidget ToolBar_SnapTool ToolBar_Hinge ToolBar_Clone ToolBar_Hide ToolBar_Render" },
		{ "UI Root/Toolbar/SearchBox", "UIWidget SearchBox" },
		{ "UI Root/Toolbar/PaintBucket", "UIWidget BoxCollider SBButtonColor PaintBucket" },
		{ "UI Root/Toolbar/EyeDropper", "UIWidget BoxCollider SBButtonColor EyeDropper" },
		{ "UI Root/Toolbar/LogIntoPriviNex", "UIWidget Toolbar_LogIntoPriviNex" },
		{ "UI Root/BuildingPalette", "UIWidget BuildingPalettePanel" },
		{ "UI Root/BuildingPalette/resizeBar", "UIWidget BoxCollider UIDragResize" },
		{ "UI Root/BuildingPalette/StatusBar", "UIWidget" },
		{ "UI Root/BuildingPalette/Title", "UIWidget" },
		{ "UI Root/BuildingPalette/category_Widget", "UIWidget" },
		{ "UI Root/BuildingPalette/category_Widget/Icon_Collapse", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel", "UIWidget UIPanel BuildingPalette_Category" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView", "UIPanel UIScrollView" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/HighlightBox", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/HighlightLineCategory", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/HighlightLineSubCategory", "UISprite" },
		{ "UI Root/BuildingPalette/category_Widget/CategoryPanel/scrollView/flowlayout", "UIWidget UIFlow" },
		{ "UI Root/BuildingPalette/category_Widget/OverlayPanelForScrollBar", "UIPanel" },
		{ "UI Root/BuildingPalette/category_Widget/collapsingCategory_Sprite", "UISprite BoxCollider UIEventListener" },
		{ "UI Root/BuildingPalette/Container", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery", "UIPanel UIScrollView GalleryPanel" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/Grid", "UIWidget UIGrid" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/CategoryTitleContainer", "UIWidget UIGrid" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea/Description", "UILabel" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea/Title", "UILabel" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/DescriptionArea/Icon", "UISprite" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/PartDesigner", "UIWidget" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/Gallery/PartDesigner/Button", "UIWidget BoxCollider SBButton" },
		{ "UI Root/BuildingPalette/Container/galleryView_Widget/OverlayPanelForScrollBar/Scrollbar", "UIScrollBar" },
		{ "UI Root/StepList", "UIWidget StepList StepItemPreFab=StepList/StepItem SubModelItemPreFab=StepList/SubModelItem BrickItemPreFab=StepList/PartItem AddStepItemPreFab=StepList/AddStep EmptyStepItemPreFab=StepList/EmptyStep" },
		{ "UI Root/StepList/Container/ScrollViewArea", "UIWidget" },
		{ "UI Root/StepList/Container/ScrollViewArea/Scroll View", "UIPanel UIScrollView" },
		{ "UI Root/StepList/Container/ScrollViewArea/Scroll View/Flow", "UIWidget UIFlow" },
		{ "UI Root/StepList/Container/ScrollViewArea/Scroll View/HighlightBox", "UISprite" },
		{ "UI Root/StepList/Container/ScrollViewArea/Scroll View/HighlightLineItem", "UISprite" },
		{ "UI Root/StepList/Container/ScrollViewArea/Scroll View/HighlightLineStep", "UISprite" },
		{ "UI Root/StepList/Container/ScrollViewArea/OverlayPanelForScrollBar/Scrollbar", "UIScrollBar" },
		{ "UI Root/ColorPalette(CP)", "UIWidget CollapsableWidget ColorPalette" },
		{ "UI Root/ColorPalette(CP)/Title", "UIWidget" },
		{ "UI Root/ColorPalette(CP)/Container", "UIWidget" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout", "UIWidget UIFlow" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/CurrentColor", "UIWidget CP_CurrentColor" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget", "UIWidget" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor", "UISprite BoxCollider UIEventListener CP_ColorIndicator" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor/ColorTile/Color", "UISprite" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor/ColorTile/Material", "UISprite" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/CurrentColor/DefaultWidget/PrimaryColor/Label", "UILabel" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors", "UIWidget CollapsableWidget ColorPalette_MyFavoriteColors" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Title", "UIWidget" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Title/Icon_Collapse", "UISprite BoxCollider UIEventListener" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Container", "UIWidget" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/My Favorite Colors/Container/Grid", "UIWidget UIGrid" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/Content Colors", "UIWidget CollapsableWidget ColorPalette_ContentColors" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/Content Colors/Title", "UIWidget" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/Content Colors/Title/Icon_Collapse", "UISprite BoxCollider UIEventListener" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/Content Colors/Container", "UIWidget" },
		{ "UI Root/ColorPalette(CP)/Container/FlowLayout/Content Colors/Container/Grid", "UIWidget UIGrid" },
		{ "UI Root/BrickInfoWidget", "UIWidget BrickInfoWidget" },
		{ "UI Root/BrickInfoWidget/biStandbyView", "UIWidget BrickInfo_StandbyView" },
		{ "UI Root/BrickInfoWidget/biStandbyView/Bricks Info", "UILabel" },
		{ "UI Root/BrickInfoWidget/biStandbyView/ReturnToMainModel", "UIWidget BoxCollider UIButton" },
		{ "UI Root/BrickInfoWidget/biStandbyView/ReturnOneLevelUp", "UIWidget BoxCollider UIButton" },
		{ "UI Root/BrickInfoWidget/biAssemblySelectionView", "UIWidget BrickInfo_AssemblySelectionView" },
		{ "UI Root/BrickInfoWidget/biAssemblySelectionView/labelPartNo", "UILabel BoxCollider UIEventListener" },
		{ "UI Root/BrickInfoWidget/biSingleBrickSelectionView", "UIWidget BrickInfo_SingleBrickSelectionView" },
		{ "UI Root/BrickInfoWidget/biSingleBrickSelectionView/labelBrickPartNo", "UILabel BoxCollider UIEventListener" },
		{ "UI Root/BrickInfoWidget/biFlexibleElementSelectionView", "UIWidget BrickInfo_FlexibleElementSelectionView" },
		{ "UI Root/BrickInfoWidget/biFlexibleElementSelectionView/BrickInfo", "UILabel" },
		{ "UI Root/PanelForOverlay", "UIPanel PanelForOverlay" },
		{ "UI Root/PanelForOverlayDepth1", "UIPanel" },
	};

	// The instruction maker's scene, in the same form: its world (Ins_GameWorldForRenderStepPreview,
	// the program's part of the scene: settings, quitting, the step previews' parts) and the step
	// editor's parts (Ins_GameWorldForStepEditor), the main menu and the two modes' panels that
	// InstructionModeUIManager switches (StepEdit, PageDesign).
	static readonly string[,] InstructionMakerScene =
	{
		{ "Main Camera", "Camera" },
		{ "BasePlatePlane", "MeshFilter MeshRenderer" },
		{ "Ins_GameWorld", "Ins_GameWorldForRenderStepPreview partPrefab=InstructionMaker/PartForRenderStepPreview Ins_KeyboardShortCutManager CollaborationManager" },
		{ "Ins_GameWorldForStepEditor", "Ins_GameWorldForStepEditor partPrefab=InstructionMaker/PartForRenderStep" },
		{ "RenderTextureWorld", "RenderTextureWorld" },
		{ "RenderTextureWorld/RenderTextureCamera", "Camera" },
		{ "RenderTextureWorld/InsRenderTextureCamera", "Camera cakeslice.OutlineEffect" },
		{ "UI Root", "UIRoot UIPanel" },
		{ "UI Root/Camera_UI", "Camera UICamera" },
		{ "UI Root/Menu", "UIWidget Ins_MenuHandler Ins_MainMenu" },
		{ "UI Root/Menu/m_TabControlForMode", "UIWidget SBTabControl" },
		{ "UI Root/Menu/m_TabControlForMode/m_tabButtonList0", "UIWidget BoxCollider SBButton" },
		{ "UI Root/Menu/m_TabControlForMode/m_tabButtonList1", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode", "UIWidget InstructionModeUIManager" },
		{ "UI Root/InstructionMode/StepEdit", "UIWidget Ins_StepEditor" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel", "UIWidget Ins_StepEditor_LeftPanel_Menu" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList", "UIWidget Ins_StepEditor_StepCardList StepEditItemPrefab=InstructionMaker/StepCardItem" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View", "UIPanel UIScrollView" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View/Flow", "UIWidget UIFlow" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View/HighlightBox", "UISprite" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/Scroll View/HighlightLinePart", "UISprite" },
		{ "UI Root/InstructionMode/StepEdit/LeftPanel/StepCardList/OverlayPanelForScrollBar/Scrollbar", "UIScrollBar" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea", "UIWidget" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport", "UIWidget SBPopupListRoot Ins_StepEditor_Viewport Ins_StepEditor_Viewport_BrickControl" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/ViewportCamera", "Camera UIViewport OrbitControl" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/AreaSelectionBox", "UISprite" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/BoundingBoxes", "BoundBoxes_drawLines" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI", "UIWidget Ins_StepEditor_Viewport_UI" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/MoveToPrev", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/MoveToNext", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/InsertToPrev", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/InsertToNext", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/CreateSubModel", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/PartsOutASubModel", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/DivideIntoSteps", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/DivideIntoStepsChunk", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/UI/LinkSubmodels", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/SubModelSelection", "UIWidget SBPopupListRoot subPopUpListPreFabName=UI_Elements/PopUpList/SubModelPopUpList Ins_StepEditor_SubModelSelectionDropDown" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/SubModelSelection/name", "UILabel" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator", "UIWidget Ins_StepEditor_Navigator" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator/PrevStep", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator/NextStep", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/StepEdit/ViewportArea/Viewport/Navigator/Edit", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign", "UIWidget" },
		{ "UI Root/InstructionMode/PageDesign/PageDesignTabControl", "UIWidget SBTabControl" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel", "UIWidget Ins_PageDesign_LeftPanel_Menu" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/PageCardList", "UIWidget Ins_PageDesign_PageCardList PageCardItemPrefab=InstructionMaker/PageCardItem" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/PageCardList/info", "UIWidget" },
		{ "UI Root/InstructionMode/PageDesign/LeftPanel/PageCardList/info/Trash", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/PageView", "UIWidget Ins_PageDesign_PageView PageItemPrefab=InstructionMaker/PageItem" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu", "UIWidget Ins_PageDesign_PageView_FloatingMenu" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu/Button_LockPage", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu/Button_ChangeLayout", "UIWidget BoxCollider SBButton" },
		{ "UI Root/InstructionMode/PageDesign/PageView/FloatingMenu/PopUpRoot_Insert", "UIWidget BoxCollider SBPopupListRoot subItems=Image...|Text|Arrow|Flip|Size_Guide|Color_Guide|Bill_of_Materials" },
		{ "UI Root/InstructionMode/PageDesign/Navigator", "UIWidget Ins_PageDesign_Navigator" },
		{ "UI Root/InstructionMode/PageDesign/Properties", "UIWidget Ins_PageDesign_Properties" },
		{ "UI Root/PanelForOverlay", "UIPanel PanelForOverlay" },
		{ "UI Root/PanelForOverlayDepth1", "UIPanel" },
	};

	static int Main(string[] args)
	{
		SceneManager.RegisterScene("Main", delegate() { Build(Scene); });
		SceneManager.RegisterScene("InstructionMaker", delegate() { Build(InstructionMakerScene); });
		SceneManager.LoadScene("Main");
		PlayerLoopHost.LoadRequestedScene();

		Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) {
			e.Cancel = true;
			Application.Quit();
		};
		// Without a terminal (Ctrl+C reaches Mono only through one), the line "quit" on the standard
		// input does the same.
		System.Threading.Thread input = new System.Threading.Thread(delegate() {
			string line;
			while ((line = Console.In.ReadLine()) != null)
				if (line.Trim() == "quit") Application.Quit();
		});
		input.IsBackground = true;
		input.Start();

		// As in a player, a behaviour's OnApplicationQuit may call Application.CancelQuit and quit
		// later itself (GameWorld closes the open files first).
		for (;;)
		{
			while (!PlayerLoopHost.QuitRequested)
			{
				DateTime start = DateTime.UtcNow;
				PlayerLoopHost.RunFrame();
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double wait = 1.0 / fps - (DateTime.UtcNow - start).TotalSeconds;
				if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				MethodInfo m = mb.GetType().GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m == null || m.GetParameters().Length != 0) continue;
				try { m.Invoke(mb, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
			if (PlayerLoopHost.QuitRequested) break;
		}
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
		PlayerLoopHost.Quit();
		// A player's process ends with it, with the program's loader threads.
		Environment.Exit(0);
		return 0;
	}

	// Makes a scene's objects from its rows and wakes them.
	static void Build(string[,] scene)
	{
		// Every named object first, then the components (so that the blank children AddComponent gives
		// to fields left null come after the named ones, which transform.Find then finds).
		List<GameObject> roots = new List<GameObject>();
		Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
		for (int i = 0; i < scene.GetLength(0); i++)
			Make(scene[i, 0], made, roots);
		// Deepest objects first, so that a component finds the named objects under it with theirs.
		List<int> rows = new List<int>();
		for (int i = 0; i < scene.GetLength(0); i++) rows.Add(i);
		rows.Sort((a, b) => Depth(scene[b, 0]) != Depth(scene[a, 0]) ? Depth(scene[b, 0]) - Depth(scene[a, 0]) : a - b);
		Component last = null;
		foreach (int i in rows)
			foreach (string name in scene[i, 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = name.IndexOf('=');
				if (eq > 0)
				{
					SetPrefab(last, name.Substring(0, eq), name.Substring(eq + 1).Replace('_', ' '));
					continue;
				}
				Type type = FindType(name);
				if (type == null)
					Debug.LogError("Start: no component class " + name + " for " + scene[i, 0]);
				else
					UseNamedChildren(last = made[scene[i, 0]].AddComponent(type), made);
			}
		foreach (GameObject root in roots)
			root.SetActive(true);
	}

	// The object at path, made (with blank objects on the way that have no row of their own) when not
	// yet there. Roots start inactive: they are woken together once every object has its components.
	static GameObject Make(string path, Dictionary<string, GameObject> made, List<GameObject> roots)
	{
		GameObject go;
		if (made.TryGetValue(path, out go)) return go;
		int slash = path.LastIndexOf('/');
		go = new GameObject(path.Substring(slash + 1));
		if (slash < 0)
		{
			go.SetActive(false);
			roots.Add(go);
		}
		else
			go.transform.SetParent(Make(path.Substring(0, slash), made, roots).transform, false);
		made[path] = go;
		return go;
	}

	// As the stand-in does for a prefab's named children: a field that AddComponent gave a blank child
	// (named after the field) takes the scene object under the component's object named like the field
	// (case, spaces and a leading "m_" ignored) that holds the field's type; the blank child goes.
	static void UseNamedChildren(Component c, Dictionary<string, GameObject> made)
	{
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
				if (FillList(c, f, made)) continue;
				GameObject blank = f.GetValue(c) is GameObject g ? g : f.GetValue(c) is Component fc ? fc.gameObject : null;
				if (blank == null || blank.name != f.Name || blank.transform.parent != c.transform) continue;
				foreach (GameObject named in made.Values)
				{
					if (named == blank || Plain(named.name) != Plain(f.Name) || !named.transform.IsChildOf(c.transform)) continue;
					object value = f.FieldType == typeof(GameObject) ? (object)named : f.FieldType == typeof(Transform) ? named.transform : (object)named.GetComponent(f.FieldType);
					if (value == null) continue;
					f.SetValue(c, value);
					UnityEngine.Object.DestroyImmediate(blank);
					break;
				}
			}
	}

	// As the stand-in does for a prefab: an empty List<T> field (T GameObject or a component) takes the
	// scene objects under the component's object named like the field plus a number, in the numbers'
	// order (m_tabButtonList0, m_tabButtonList1 ... for m_tabButtonList).
	static bool FillList(Component c, FieldInfo f, Dictionary<string, GameObject> made)
	{
		Type ft = f.FieldType, et = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
		if (et == null || (et != typeof(GameObject) && !typeof(Component).IsAssignableFrom(et))) return false;
		System.Collections.IList list = f.GetValue(c) as System.Collections.IList;
		if (list != null && list.Count > 0) return true;
		SortedDictionary<int, object> items = new SortedDictionary<int, object>();
		string key = Plain(f.Name);
		foreach (GameObject named in made.Values)
		{
			string n = Plain(named.name);
			if (named.transform.parent == null || !named.transform.parent.IsChildOf(c.transform) || !n.StartsWith(key) || !int.TryParse(n.Substring(key.Length), out int index)) continue;
			object item = et == typeof(GameObject) ? (object)named : named.GetComponent(et);
			if (item != null) items[index] = item;
		}
		if (items.Count == 0) return true;
		if (list == null) f.SetValue(c, list = (System.Collections.IList)Activator.CreateInstance(ft));
		foreach (object item in items.Values) list.Add(item);
		return true;
	}

	// A "Field=Path" entry: the field of the component before it refers to the prefab Resources.Load
	// gives for Path (an underscore in Path stands for a space), as a scene refers to a prefab asset;
	// a string field takes the value instead (a popup's list prefab), a List<string> field its parts
	// between '|' (menu entries).
	static void SetPrefab(Component c, string field, string path)
	{
		FieldInfo f = c == null ? null : c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (f != null && (f.FieldType == typeof(List<string>) || f.FieldType == typeof(string)))
		{
			f.SetValue(c, f.FieldType == typeof(string) ? (object)path : new List<string>(path.Split('|')));
			return;
		}
		UnityEngine.Object prefab = Resources.Load(path);
		if (f == null || prefab == null)
		{
			Debug.LogError("Start: cannot set " + field + " to the prefab " + path);
			return;
		}
		GameObject blank = f.GetValue(c) as GameObject;
		f.SetValue(c, prefab);
		if (blank != null && blank.name == f.Name) UnityEngine.Object.DestroyImmediate(blank);
	}

	static int Depth(string path) => path.Split('/').Length;

	static string Plain(string name)
	{
		string s = name.Replace(" ", "").ToLowerInvariant();
		if (s.StartsWith("m_")) s = s.Substring(2);
		return s.TrimStart('_');
	}

	static Type FindType(string name)
	{
		foreach (string assembly in new[] { "Studio", "NGUI", "UnityEngine", "cakeslice" })
		{
			Type t = Type.GetType(name + ", " + assembly) ?? Type.GetType("UnityEngine." + name + ", " + assembly);
			if (t != null) return t;
		}
		return null;
	}
}
