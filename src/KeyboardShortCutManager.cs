/*
 * Maps keyboard combinations to editor commands and runs them when UICamera reports a key. Start
 * builds the tables and then subscribes OnKey: first the family groupings of commands, then the
 * key-string map taken from the keyboard preferences, seeded with platform defaults when empty and
 * stripped of duplicate bindings. OnKey lets static onKey listeners claim the key first. It then
 * encodes the held modifiers plus the key as a lowercase string such as "shift+ctrl+s" and
 * dispatches the mapped command. Move and rotate commands take world axes from the camera's
 * orientation and fold consecutive presses into one TransformBricksAction until the selection
 * changes or undo/redo runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class KeyboardShortCutManager : MonoBehaviour
{
    public delegate void OverwriteNotoficationDelegate(KeyboardShortcutItemT command, string shortcut , KeyboardShortcutItemT oldCommand);
    /// <summary>
    /// Static, so listeners subscribe without holding a reference to the manager; its parameters
    /// carry a command, a key string and a second command.
    /// </summary>
    public static OverwriteNotoficationDelegate onShortcutOverwrited;

    /// <summary>
    /// Set to the running instance at the end of Start and cleared in OnDestroy. IsTutorialModeOn
    /// compares against it before re-subscribing OnKey, so only the registered instance touches the
    /// UICamera key event.
    /// </summary>
    public static KeyboardShortCutManager current = null;
    /// <summary>
    /// Recomputed on every OnKey call from IsFocusInTextBox and read right after to choose between
    /// handleKey and the text-box handlers; it carries no meaning between key presses.
    /// </summary>
    private bool isLastSelectedItemTextBox = false;

    public delegate void KeyCodeDelegate(KeyCode key);
    /// <summary>
    /// Invoked first in OnKey with the raw KeyCode, before any shortcut lookup. A listener claims
    /// the key by setting IsKeyHandled to true, which makes OnKey return at once. HandleEscape also
    /// reads it: while any listener is attached, Escape only cancels a drag-drop brick and
    /// collapses the building palette.
    /// </summary>
    public  static KeyCodeDelegate onKey;

    /// <summary>
    /// Reset to false at the start of each OnKey call, so a claim by an onKey listener lasts for
    /// one key press only.
    /// </summary>
    public bool IsKeyHandled = false;
    /// <summary>
    /// Undo step shared by consecutive move and rotate presses. It is created on the first press
    /// when none exists and nothing is being dragged, and its end transform is updated after each
    /// later press, so a run of arrow presses undoes together. HandleSelectionStateChanged sets it
    /// back to null on a selection change or undo/redo, which starts a new step on the next press.
    /// </summary>
    private TransformBricksAction transformBricksAction = null;

    /// <summary>
    /// When true, OnKey returns before anything else, including the onKey listeners, so no key
    /// reaches any handler.
    /// </summary>
    public bool IgnoreEvent { get; set; }
    private bool m_isTutorialModeOn;
    /// <summary>
    /// Turning the mode on changes only the flag; the unsubscription happens later in
    /// HandleUnSupportedShortcut, when a mapped key is typed in a text box.
    /// </summary>
    public bool IsTutorialModeOn
    {
        get { return m_isTutorialModeOn; }
        set
        {
            m_isTutorialModeOn = value;
            // The key handler that a shortcut during the tutorial detached comes back when it ends.
            if (!value && current == this)
            {
                // Removing first keeps exactly one subscription. Removing a handler that is not
                // attached does nothing, while a plain += would attach OnKey a second time if it
                // had never been detached, and every shortcut would then run twice.
                UICamera.onKey -= OnKey;
                UICamera.onKey += OnKey;
            }
        }
    }

    /// <summary>
    /// These four read Input.GetKey at the moment of the call, with either side of the keyboard
    /// counting. Key strings therefore reflect the modifiers held when the key event is handled.
    /// </summary>
    public static bool IsCommand
    {
        get { return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand); }
    }
    public static bool IsCtrl
    {
        get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
    }
    public static bool IsShift
    {
        get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
    }
    public static bool IsAlt
    {
        get { return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); }
    }

    /// <summary>
    /// Family name to the commands in that family, filled once by initDictionary in a fixed order;
    /// this class only writes and exposes it. The property returns the live dictionary, so edits
    /// made by callers change it for every user.
    /// </summary>
    private Dictionary<string,List<KeyboardShortcutItemT>> m_familyNameToCustomShortcutItemListDic = new Dictionary<string, List<KeyboardShortcutItemT>>();
    public Dictionary<string, List<KeyboardShortcutItemT>> FamilyNameToCustomShortcutItemListDic { get { return m_familyNameToCustomShortcutItemListDic;}}

    /// <summary>
    /// The active binding table, mapping a lowercase key string to a command. It starts as an empty
    /// private dictionary and is replaced in initDictionary by the one held by the keyboard
    /// preferences, so every lookup before Start finds nothing. Keys must follow the modifier order
    /// Shift, Cmd, Ctrl, Alt that GetShortcutItem builds; an entry such as "ctrl+shift+s" would
    /// never match.
    /// </summary>
    private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
    public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic {
        get { return m_keyStringToShortcutItemDic; }
    }

    private Dictionary<string, KeyboardShortcutItemT> m_DefaultKeyStringToShortcutItemDic;
    /// <summary>
    /// Built lazily on first read and then cached: a separate dictionary holding the platform's
    /// static and customisable defaults, deduplicated, and never the active map. The arrow and
    /// A/D/W/S bindings depend on the keyset preferences at first access, so later preference
    /// changes are not reflected in it while this instance lives.
    /// </summary>
    public Dictionary<string, KeyboardShortcutItemT> DefaultKeyStringToShortcutItemDic
    {
        get {
            if (m_DefaultKeyStringToShortcutItemDic == null)
            {
                m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    initStaticShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);
                    resetCustomShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);
                }
                else
                {
                    initStaticShortcut_Window(m_DefaultKeyStringToShortcutItemDic);
                    resetCustomShortcut_Win(m_DefaultKeyStringToShortcutItemDic);
                }
                // Running the same three steps as a fresh initDictionary (static, reset,
                // deduplicate) makes this table match what a brand-new active map would contain.
                removeDuplicatedKeyMap(m_DefaultKeyStringToShortcutItemDic);
            }
            return m_DefaultKeyStringToShortcutItemDic;
        }    
    }

    
    /// <summary>
    /// Called once from Start. Dictionary.Add on the family map throws on a repeated family name,
    /// so a second call on the same instance would throw at the first block. After filling the
    /// families it adopts the preference key map, seeds or upgrades it for the platform, and then
    /// removes duplicate bindings.
    /// </summary>
    private void initDictionary()
    {
        {
            // Each block creates a list, registers it under its family name and then fills it.
            // Filling after registering works because the dictionary holds that same list object.
            // The order of the Add calls is the order the list keeps.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("BrickControl", shortcutItemLst);
            {
                shortcutItemLst.Add(KeyboardShortcutItemT.ForceReleaseBrick);
                shortcutItemLst.Add(KeyboardShortcutItemT.Escape);
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectAllBricks);
                shortcutItemLst.Add(KeyboardShortcutItemT.Move_Left);
                shortcutItemLst.Add(KeyboardShortcutItemT.Move_Right);
                shortcutItemLst.Add(KeyboardShortcutItemT.Move_Forward);
                shortcutItemLst.Add(KeyboardShortcutItemT.Move_Backward);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Forward);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Backward);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Left);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Right);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Forward_45);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Backward_45);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Left_45);
                shortcutItemLst.Add(KeyboardShortcutItemT.Rotate_Right_45);
                shortcutItemLst.Add(KeyboardShortcutItemT.ActionPalette_Translation);
                shortcutItemLst.Add(KeyboardShortcutItemT.ActionPalette_Rotation);
                shortcutItemLst.Add(KeyboardShortcutItemT.ActionPalette_Assembly);
                shortcutItemLst.Add(KeyboardShortcutItemT.Align_Left);
                shortcutItemLst.Add(KeyboardShortcutItemT.Align_Right);
                shortcutItemLst.Add(KeyboardShortcutItemT.Align_Top);
                shortcutItemLst.Add(KeyboardShortcutItemT.Align_Bottom);
                shortcutItemLst.Add(KeyboardShortcutItemT.Align_Near);
                shortcutItemLst.Add(KeyboardShortcutItemT.Align_Far);
            }
        }

        {
            // File commands; in handleKey every one of these dispatches through
            // MenuHandler.Current.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("File", shortcutItemLst);
            {
                shortcutItemLst.Add(KeyboardShortcutItemT.New);
                shortcutItemLst.Add(KeyboardShortcutItemT.Open);
                shortcutItemLst.Add(KeyboardShortcutItemT.Save);
                shortcutItemLst.Add(KeyboardShortcutItemT.SaveAs);
                shortcutItemLst.Add(KeyboardShortcutItemT.Quit);
                shortcutItemLst.Add(KeyboardShortcutItemT.ImportModel);
                shortcutItemLst.Add(KeyboardShortcutItemT.ImportLegoSet);
                shortcutItemLst.Add(KeyboardShortcutItemT.Import3DModel);
                shortcutItemLst.Add(KeyboardShortcutItemT.ImportMosaic);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportAsMosick);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportAsLDraw);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportAsLxf);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportAsCollada);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportToSketchfab);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportAsPovRay);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportPartsListAsCSV);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExportPartsListAsWantedListXML);
            }
        }
        {
            // Edit commands. In handleKey, CopyNMirror goes to CopyNPasteManager and the rest go
            // through MenuHandler.Current.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Edit", shortcutItemLst);
            {
                shortcutItemLst.Add(KeyboardShortcutItemT.Undo);
                shortcutItemLst.Add(KeyboardShortcutItemT.Redo);
                shortcutItemLst.Add(KeyboardShortcutItemT.Cut);
                shortcutItemLst.Add(KeyboardShortcutItemT.Copy);
                shortcutItemLst.Add(KeyboardShortcutItemT.Delete);
                shortcutItemLst.Add(KeyboardShortcutItemT.Paste);
                shortcutItemLst.Add(KeyboardShortcutItemT.CopyNMirror);

            }
        }

        {
            // Model commands. FlexModel toggles a flexible brick; the rest call
            // MenuHandler.Current.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Model", shortcutItemLst);
            {
                shortcutItemLst.Add(KeyboardShortcutItemT.AddStep);
                shortcutItemLst.Add(KeyboardShortcutItemT.CreateIntoSubModel);
                shortcutItemLst.Add(KeyboardShortcutItemT.EditSubModel);
                shortcutItemLst.Add(KeyboardShortcutItemT.ReleaseSubModel);
                shortcutItemLst.Add(KeyboardShortcutItemT.ReleaseSubModelRecursively);
                shortcutItemLst.Add(KeyboardShortcutItemT.ReturnToMainModel);
                shortcutItemLst.Add(KeyboardShortcutItemT.ReturnToUpperModel);
                shortcutItemLst.Add(KeyboardShortcutItemT.Hide);
                shortcutItemLst.Add(KeyboardShortcutItemT.ShowAll);
                shortcutItemLst.Add(KeyboardShortcutItemT.ShowOnlySelectedBricks);
                shortcutItemLst.Add(KeyboardShortcutItemT.ModelInfo);
                shortcutItemLst.Add(KeyboardShortcutItemT.FlexModel);
            }
        }

        {
            // View commands, including the camera presets that handleKey maps to HandlePerspective
            // or to named HandleSetCameraOrientation calls.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("View", shortcutItemLst);
            {
                shortcutItemLst.Add(KeyboardShortcutItemT.ZoomIn);
                shortcutItemLst.Add(KeyboardShortcutItemT.ZoomOut);
                shortcutItemLst.Add(KeyboardShortcutItemT.ZoomToFit);
                shortcutItemLst.Add(KeyboardShortcutItemT.SetAsOrigin);
                shortcutItemLst.Add(KeyboardShortcutItemT.ShowRecentWidget);
                shortcutItemLst.Add(KeyboardShortcutItemT.ExpandBuildingPalette);
                shortcutItemLst.Add(KeyboardShortcutItemT.CollapseSidePanel);
                shortcutItemLst.Add(KeyboardShortcutItemT.EnterFullScreen);
                shortcutItemLst.Add(KeyboardShortcutItemT.HideAllPanels);
                shortcutItemLst.Add(KeyboardShortcutItemT.HideGround);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Free);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Front);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Back);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Left);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Right);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Top);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Bottom);
                shortcutItemLst.Add(KeyboardShortcutItemT.CameraRotation_Ortho);
            }
        }

        {
            // Account commands. LogIn toggles between logging in and out depending on
            // PriviNexManager.Instance.IsLoggedIn.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("PriviNex", shortcutItemLst);
            {
                shortcutItemLst.Add(KeyboardShortcutItemT.LogIn);
                shortcutItemLst.Add(KeyboardShortcutItemT.UploadToMyBaseplate);
                shortcutItemLst.Add(KeyboardShortcutItemT.GotoMyBaseplate);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildTogether);
                shortcutItemLst.Add(KeyboardShortcutItemT.AddToWantedList);
            }
        }

        {
            // Toolbar commands: selection modes, tool modes, snap and collision toggles, grid
            // sizes, rendering and preferences.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Toolbar", shortcutItemLst);
            {
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectMode_Default);
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectMode_Color);
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectMode_Type);
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectMode_Color_Type);
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectMode_Connected);
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectMode_CycleMode);
                shortcutItemLst.Add(KeyboardShortcutItemT.SelectMode_InvertSelection);
                shortcutItemLst.Add(KeyboardShortcutItemT.HingeTool);
                shortcutItemLst.Add(KeyboardShortcutItemT.CloneTool);
                shortcutItemLst.Add(KeyboardShortcutItemT.HideTool);
                shortcutItemLst.Add(KeyboardShortcutItemT.ConnectTool);
                shortcutItemLst.Add(KeyboardShortcutItemT.PaintTool);
                shortcutItemLst.Add(KeyboardShortcutItemT.EyeDropperTool);
                shortcutItemLst.Add(KeyboardShortcutItemT.ToggleSnap);
                shortcutItemLst.Add(KeyboardShortcutItemT.ToggleCollision);
                shortcutItemLst.Add(KeyboardShortcutItemT.GridControl_Coarse);
                shortcutItemLst.Add(KeyboardShortcutItemT.GridControl_Medium);
                shortcutItemLst.Add(KeyboardShortcutItemT.GridControl_Medium_Plate);
                shortcutItemLst.Add(KeyboardShortcutItemT.GridControl_Fine);
                shortcutItemLst.Add(KeyboardShortcutItemT.SnapToGrid);
                shortcutItemLst.Add(KeyboardShortcutItemT.Render);
                shortcutItemLst.Add(KeyboardShortcutItemT.AddToRenderQueue);
                shortcutItemLst.Add(KeyboardShortcutItemT.Preferences);

            }
        }
        
        {
            // Colour commands. handleKey derives an index from each numbered item's distance to
            // its _1 member, so each run of nine must stay contiguous and in order in the enum.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("ColorPalette", shortcutItemLst);
            {

                shortcutItemLst.Add(KeyboardShortcutItemT.OpenColorPalette);
                shortcutItemLst.Add(KeyboardShortcutItemT.OpenBuildingPaletteColorPalette);

                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_1);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_2);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_3);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_4);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_5);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_6);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_7);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_8);
                shortcutItemLst.Add(KeyboardShortcutItemT.FavoriteColor_9);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_1);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_2);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_3);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_4);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_5);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_6);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_7);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_8);
                shortcutItemLst.Add(KeyboardShortcutItemT.ContentsColor_9);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_1);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_2);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_3);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_4);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_5);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_6);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_7);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_8);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_9);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_1);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_2);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_3);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_4);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_5);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_6);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_7);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_8);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_9);

            }
        }


        {
            // Remaining commands, including tab closing, step navigation and the developer
            // commands.
            List<KeyboardShortcutItemT> shortcutItemLst = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Etc", shortcutItemLst);
            {

                shortcutItemLst.Add(KeyboardShortcutItemT.CloseCurrentTab);
                shortcutItemLst.Add(KeyboardShortcutItemT.ToggleStepMode);
                shortcutItemLst.Add(KeyboardShortcutItemT.MoveToPrevStepInShowByStepMode);
                shortcutItemLst.Add(KeyboardShortcutItemT.MoveToNextStepInShowByStepMode);
                shortcutItemLst.Add(KeyboardShortcutItemT.BuildingPalette_Search);
                shortcutItemLst.Add(KeyboardShortcutItemT.Developer_Command_1);
                shortcutItemLst.Add(KeyboardShortcutItemT.Developer_Command_3);
                shortcutItemLst.Add(KeyboardShortcutItemT.Developer_Command_4);
                shortcutItemLst.Add(KeyboardShortcutItemT.RulerTool);
            }
        }
        
        // From here on the manager edits whatever dictionary this property returned. Bindings
        // added below therefore land in the preferences' table rather than in a private copy, as
        // long as the property hands back its stored dictionary.
        m_keyStringToShortcutItemDic = Preferences.Instance.KeyboardShortcutPref.KeyStringToShortcutItemDic;


        bool isNew = false;
        // An empty table means no bindings were stored, so the platform defaults are seeded below;
        // a non-empty one is kept and at most upgraded.
        isNew = m_keyStringToShortcutItemDic.Count== 0;


        // The macOS editor and player both use Cmd-based bindings; every other platform uses
        // Ctrl-based ones.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
             // Runs for stored maps too. If the map lacks the escape entry, the static bindings
             // are added to it; if the entry is there, nothing happens.
             initStaticShortcut_Mac();



            if (isNew == true)
            {
                // Seeds the customisable defaults. That method uses Add, so it only works on a
                // table without those keys; isNew guarantees this, apart from the static entries
                // added just above, which use different keys.
                resetCustomShortcut_Mac();

                Preferences.Instance.KeyboardShortcutPref.UpdateDate = 1;
            }
            else if (Preferences.Instance.KeyboardShortcutPref.UpdateDate < 1)
            {
                Preferences.Instance.KeyboardShortcutPref.UpdateDate = 1;

                // Upgrade path for stored maps with UpdateDate below 1. These seven keys are
                // written with the indexer, which replaces an existing binding instead of throwing
                // as Add would. The date was set to 1 just above, so later starts skip this branch
                // as long as that value persists.
                m_keyStringToShortcutItemDic[(string.Empty + KeyCode.Space).ToLower()] = KeyboardShortcutItemT.ForceReleaseBrick;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.A).ToLower()] = KeyboardShortcutItemT.SelectAllBricks;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.F).ToLower()] = KeyboardShortcutItemT.BuildingPalette_Search;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Equals).ToLower()] = KeyboardShortcutItemT.ZoomIn;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Minus).ToLower()] = KeyboardShortcutItemT.ZoomOut;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Alpha0).ToLower()] = KeyboardShortcutItemT.ZoomToFit;
                m_keyStringToShortcutItemDic[(string.Empty + KeyCode.Tab).ToLower()] = KeyboardShortcutItemT.ExpandBuildingPalette;
            }
            
        }
        else
        {
            // Same sequence as the macOS branch, with Ctrl-based bindings.
            initStaticShortcut_Window();

            if(isNew == true)
            {
                resetCustomShortcut_Win();

                Preferences.Instance.KeyboardShortcutPref.UpdateDate = 1;
            }

            // Written as a separate if rather than an else. After a fresh reset UpdateDate is
            // already 1, so only older stored maps reach these seven overwrites.
            if (Preferences.Instance.KeyboardShortcutPref.UpdateDate < 1)
            {
                Preferences.Instance.KeyboardShortcutPref.UpdateDate = 1;

                m_keyStringToShortcutItemDic[(string.Empty + KeyCode.Space).ToLower()] = KeyboardShortcutItemT.ForceReleaseBrick;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.A).ToLower()] = KeyboardShortcutItemT.SelectAllBricks;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.F).ToLower()] = KeyboardShortcutItemT.BuildingPalette_Search;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Equals).ToLower()] = KeyboardShortcutItemT.ZoomIn;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Minus).ToLower()] = KeyboardShortcutItemT.ZoomOut;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Alpha0).ToLower()] = KeyboardShortcutItemT.ZoomToFit;
                m_keyStringToShortcutItemDic[(string.Empty + KeyCode.Tab).ToLower()] = KeyboardShortcutItemT.ExpandBuildingPalette;
            }
        }

        // Runs on every start, so duplicates from stored data or from the upgrade writes are
        // pruned before the first key press. Example: if a stored map had SelectAllBricks on
        // another key, the upgrade leaves two keys for it and one is dropped here.
        removeDuplicatedKeyMap();
      
    }

    /// <summary>
    /// Adds the fixed Windows bindings to the given table, or to the active map when none is given.
    /// The escape entry doubles as a marker: if it exists, the whole set is assumed present and
    /// nothing is added.
    /// </summary>
    private void initStaticShortcut_Window(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        if (keyStringToShortcutItemDic.ContainsKey((string.Empty + KeyCode.Escape).ToLower()))
            return;
        // Add throws on a key already in the table. The catch logs the exception; every binding
        // after the failing one is skipped, while those added before it stay.
        try
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Escape).ToLower(), KeyboardShortcutItemT.Escape);
            keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.N).ToLower(), KeyboardShortcutItemT.New);
            keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.O).ToLower(), KeyboardShortcutItemT.Open);
            keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.Save);
            keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.SaveAs);
            keyStringToShortcutItemDic.Add(("Alt+" + KeyCode.F4).ToLower(), KeyboardShortcutItemT.Quit);
            keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Z).ToLower(), KeyboardShortcutItemT.Undo);
            keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.Z).ToLower(), KeyboardShortcutItemT.Redo);
            keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.X).ToLower(), KeyboardShortcutItemT.Cut);
            keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.C).ToLower(), KeyboardShortcutItemT.Copy);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Delete).ToLower(), KeyboardShortcutItemT.Delete);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Backspace).ToLower(), KeyboardShortcutItemT.Delete);
            keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.Paste);
            keyStringToShortcutItemDic.Add(("Alt+" + KeyCode.Return).ToLower(), KeyboardShortcutItemT.EnterFullScreen);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }
    /// <summary>
    /// The macOS counterpart: Cmd replaces Ctrl, Quit is Cmd+Q, full screen is Shift+Cmd+F, and
    /// Developer_Command_1 on Cmd+Ctrl+F12 is part of this fixed set instead of the customisable
    /// one.
    /// </summary>
    private void initStaticShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        if (keyStringToShortcutItemDic.ContainsKey((string.Empty + KeyCode.Escape).ToLower()))
            return;
        try
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Escape).ToLower(), KeyboardShortcutItemT.Escape);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.N).ToLower(), KeyboardShortcutItemT.New);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.O).ToLower(), KeyboardShortcutItemT.Open);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.Save);
            keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.SaveAs);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Q).ToLower(), KeyboardShortcutItemT.Quit);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Z).ToLower(), KeyboardShortcutItemT.Undo);
            keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.Z).ToLower(), KeyboardShortcutItemT.Redo);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.X).ToLower(), KeyboardShortcutItemT.Cut);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.C).ToLower(), KeyboardShortcutItemT.Copy);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Delete).ToLower(), KeyboardShortcutItemT.Delete);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Backspace).ToLower(), KeyboardShortcutItemT.Delete);
            keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.Paste);
            keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.F).ToLower(), KeyboardShortcutItemT.EnterFullScreen);
            // The lookup string puts Cmd before Ctrl, so this lowercases to "cmd+ctrl+f12" and
            // matches what GetShortcutItem builds when both modifiers are held with F12.
            keyStringToShortcutItemDic.Add(("Cmd+Ctrl+" + KeyCode.F12).ToLower(), KeyboardShortcutItemT.Developer_Command_1);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Adds the customisable macOS defaults to the given table, or to the active map. It uses Add
    /// without a guard, so the table must not already contain any of these keys; a duplicate throws
    /// an ArgumentException to the caller and leaves the later bindings unadded.
    /// </summary>
    private void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Space).ToLower(), KeyboardShortcutItemT.ForceReleaseBrick);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.A).ToLower(), KeyboardShortcutItemT.SelectAllBricks);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.F).ToLower(), KeyboardShortcutItemT.BuildingPalette_Search);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Plus).ToLower(), KeyboardShortcutItemT.ZoomIn);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Minus).ToLower(), KeyboardShortcutItemT.ZoomOut);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Alpha0).ToLower(), KeyboardShortcutItemT.ZoomToFit);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Tab).ToLower(), KeyboardShortcutItemT.ExpandBuildingPalette);

        // Arrow keys get the move set when KeysetForArrow is Move. For any other keyset value they
        // get the rotate set, plus 45-degree variants on Shift.
        if (Preferences.Instance.BelleMexConfig.KeysetForArrow == KeySetT.Move) 
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.LeftArrow).ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.RightArrow).ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.UpArrow).ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.DownArrow).ToLower(), KeyboardShortcutItemT.Move_Backward);

        }
        else
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.LeftArrow).ToLower(), KeyboardShortcutItemT.Rotate_Left);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.RightArrow).ToLower(), KeyboardShortcutItemT.Rotate_Right);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.UpArrow).ToLower(), KeyboardShortcutItemT.Rotate_Forward);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.DownArrow).ToLower(), KeyboardShortcutItemT.Rotate_Backward);

            // After lowering, Shift with an arrow becomes "shift+leftarrow", the same string the
            // lookup builds when only Shift is held.
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
        }

        // A/D/W/S get the set the arrows did not take only when the two keysets differ. When they
        // match, this block adds nothing and the fallback below binds A/D/W/S to movement.
        if (Preferences.Instance.BelleMexConfig.KeysetForAWSD != Preferences.Instance.BelleMexConfig.KeysetForArrow)
        {
            if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == KeySetT.Move)
            {
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.A).ToLower(), KeyboardShortcutItemT.Move_Left);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.D).ToLower(), KeyboardShortcutItemT.Move_Right);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.W).ToLower(), KeyboardShortcutItemT.Move_Forward);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.S).ToLower(), KeyboardShortcutItemT.Move_Backward);

            }
            else
            {
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.A).ToLower(), KeyboardShortcutItemT.Rotate_Left);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.D).ToLower(), KeyboardShortcutItemT.Rotate_Right);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.W).ToLower(), KeyboardShortcutItemT.Rotate_Forward);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.S).ToLower(), KeyboardShortcutItemT.Rotate_Backward);

                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
            }
        }
        // Fallback for equal keysets. Example: with arrows Rotate and A/D/W/S Rotate, "a" is still
        // unbound here, so A/D/W/S become Move_*. With both set to Move, arrows and A/D/W/S both
        // move, and removeDuplicatedKeyMap later keeps one key per Move item unless those items
        // are static.
        if (!keyStringToShortcutItemDic.ContainsKey((string.Empty + KeyCode.A).ToLower())) 
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.A).ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.D).ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.W).ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.S).ToLower(), KeyboardShortcutItemT.Move_Backward);
        }

        // Single letters are bound without modifiers, so they fire only when no modifier is held;
        // "t" and "ctrl+t" are distinct keys and do not collide.
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.T).ToLower(), KeyboardShortcutItemT.ActionPalette_Translation);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.R).ToLower(), KeyboardShortcutItemT.ActionPalette_Rotation);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.T).ToLower(), KeyboardShortcutItemT.AddStep);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.G).ToLower(), KeyboardShortcutItemT.CreateIntoSubModel);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseSubModel);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseSubModelRecursively);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.Hide);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.ShowAll);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Slash).ToLower(), KeyboardShortcutItemT.HideAllPanels);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.B).ToLower(), KeyboardShortcutItemT.HideGround);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.BackQuote).ToLower(), KeyboardShortcutItemT.CameraRotation_Free);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad1).ToLower(), KeyboardShortcutItemT.CameraRotation_Front);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad2).ToLower(), KeyboardShortcutItemT.CameraRotation_Back);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad3).ToLower(), KeyboardShortcutItemT.CameraRotation_Left);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad4).ToLower(), KeyboardShortcutItemT.CameraRotation_Right);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad5).ToLower(), KeyboardShortcutItemT.CameraRotation_Top);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad6).ToLower(), KeyboardShortcutItemT.CameraRotation_Bottom);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad7).ToLower(), KeyboardShortcutItemT.CameraRotation_Ortho);

        // V, Shift+V and Shift+Cmd+V give three separate strings, so the three selection commands
        // coexist.
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_Default);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_CycleMode);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_InvertSelection);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.H).ToLower(), KeyboardShortcutItemT.HingeTool);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.C).ToLower(), KeyboardShortcutItemT.CloneTool);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.L).ToLower(), KeyboardShortcutItemT.HideTool);

        // Written "Cmd+alt+" to match the lookup order, Cmd before Alt; ToLower makes the mixed
        // case irrelevant.
        keyStringToShortcutItemDic.Add(("Cmd+alt+" + KeyCode.C).ToLower(), KeyboardShortcutItemT.ToggleCollision);

    }
    /// <summary>
    /// Windows counterpart of resetCustomShortcut_Mac, with the same Add-only rule that every key
    /// here must be absent from the table. Here ZoomIn uses Ctrl+Equals, and Developer_Command_1 on
    /// Ctrl+Alt+F12 belongs to this customisable set.
    /// </summary>
    private void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Space).ToLower(), KeyboardShortcutItemT.ForceReleaseBrick);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.A).ToLower(), KeyboardShortcutItemT.SelectAllBricks);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.F).ToLower(), KeyboardShortcutItemT.BuildingPalette_Search);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Equals).ToLower(), KeyboardShortcutItemT.ZoomIn);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Minus).ToLower(), KeyboardShortcutItemT.ZoomOut);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Alpha0).ToLower(), KeyboardShortcutItemT.ZoomToFit);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Tab).ToLower(), KeyboardShortcutItemT.ExpandBuildingPalette);

        if (Preferences.Instance.BelleMexConfig.KeysetForArrow == KeySetT.Move)
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.LeftArrow).ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.RightArrow).ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.UpArrow).ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.DownArrow).ToLower(), KeyboardShortcutItemT.Move_Backward);

        }
        else
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.LeftArrow).ToLower(), KeyboardShortcutItemT.Rotate_Left);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.RightArrow).ToLower(), KeyboardShortcutItemT.Rotate_Right);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.UpArrow).ToLower(), KeyboardShortcutItemT.Rotate_Forward);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.DownArrow).ToLower(), KeyboardShortcutItemT.Rotate_Backward);

            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
        }

        if (Preferences.Instance.BelleMexConfig.KeysetForAWSD != Preferences.Instance.BelleMexConfig.KeysetForArrow)
        {
            if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == KeySetT.Move)
            {
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.A).ToLower(), KeyboardShortcutItemT.Move_Left);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.D).ToLower(), KeyboardShortcutItemT.Move_Right);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.W).ToLower(), KeyboardShortcutItemT.Move_Forward);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.S).ToLower(), KeyboardShortcutItemT.Move_Backward);

            }
            else
            {
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.A).ToLower(), KeyboardShortcutItemT.Rotate_Left);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.D).ToLower(), KeyboardShortcutItemT.Rotate_Right);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.W).ToLower(), KeyboardShortcutItemT.Rotate_Forward);
                keyStringToShortcutItemDic.Add((string.Empty + KeyCode.S).ToLower(), KeyboardShortcutItemT.Rotate_Backward);

                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
            }
        }
        if (!keyStringToShortcutItemDic.ContainsKey((string.Empty + KeyCode.A).ToLower())) 
        {
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.A).ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.D).ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.W).ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add((string.Empty + KeyCode.S).ToLower(), KeyboardShortcutItemT.Move_Backward);
        }


        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.T).ToLower(), KeyboardShortcutItemT.ActionPalette_Translation);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.R).ToLower(), KeyboardShortcutItemT.ActionPalette_Rotation);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.T).ToLower(), KeyboardShortcutItemT.AddStep);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.G).ToLower(), KeyboardShortcutItemT.CreateIntoSubModel);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseSubModel);
        // The capital "Shift+" is harmless: the string lowers to "shift+ctrl+u", the same form the
        // lookup produces.
        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseSubModelRecursively);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.Hide);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.ShowAll);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Slash).ToLower(), KeyboardShortcutItemT.HideAllPanels);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.B).ToLower(), KeyboardShortcutItemT.HideGround);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.BackQuote).ToLower(), KeyboardShortcutItemT.CameraRotation_Free);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad1).ToLower(), KeyboardShortcutItemT.CameraRotation_Front);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad2).ToLower(), KeyboardShortcutItemT.CameraRotation_Back);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad3).ToLower(), KeyboardShortcutItemT.CameraRotation_Left);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad4).ToLower(), KeyboardShortcutItemT.CameraRotation_Right);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad5).ToLower(), KeyboardShortcutItemT.CameraRotation_Top);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad6).ToLower(), KeyboardShortcutItemT.CameraRotation_Bottom);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.Keypad7).ToLower(), KeyboardShortcutItemT.CameraRotation_Ortho);

        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_Default);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_CycleMode);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectMode_InvertSelection);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.H).ToLower(), KeyboardShortcutItemT.HingeTool);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.C).ToLower(), KeyboardShortcutItemT.CloneTool);
        keyStringToShortcutItemDic.Add((string.Empty + KeyCode.L).ToLower(), KeyboardShortcutItemT.HideTool);

        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.C).ToLower(), KeyboardShortcutItemT.ToggleCollision);
        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.F12).ToLower(), KeyboardShortcutItemT.Developer_Command_1);
    }

    /// <summary>
    /// Keeps one key for each command that is not static. Static commands are skipped and may keep
    /// several keys; for example, Delete on both delete and backspace survives when
    /// IsStaticShortcut reports Delete. For other commands the surviving key is the first one met
    /// while enumerating, and Dictionary does not promise an order.
    /// </summary>
    private void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }
        // Records the first key seen for each command; any later key bound to the same command
        // counts as a duplicate.
        Dictionary<KeyboardShortcutItemT, string> itemTypeToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
        List<string> removeKeys = new List<string>();

        // Keys are only collected here and removed afterwards, because removing from a Dictionary
        // while enumerating it throws InvalidOperationException.
        foreach (KeyValuePair<string, KeyboardShortcutItemT> keyValue in keyStringToShortcutItemDic)
        {
            if (KeyboardShortCutExtenstions.IsStaticShortcut(keyValue.Value)) continue;

            if (!itemTypeToKeyStringDic.ContainsKey(keyValue.Value))
            {
                itemTypeToKeyStringDic[keyValue.Value] = keyValue.Key;
            }
            else
            {
                removeKeys.Add(keyValue.Key);
            }
        }

        foreach (string key in removeKeys)
        {
            keyStringToShortcutItemDic.Remove(key);
        }
    }

    /// <summary>
    /// Returns false only when newKeyString is already bound to a different command. Examples: with
    /// "ctrl+s" bound to Save, the result is true for Save and false for Open; an unbound string
    /// gives true. Lookup is an exact match, so the string must already be lowercase with modifiers
    /// in Shift, Cmd, Ctrl, Alt order.
    /// </summary>
    public bool CheckIsValid(KeyboardShortcutItemT item , string newKeyString)
    {
        KeyboardShortcutItemT oldItem;

        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out oldItem))
        {
            if (oldItem != item)
            {
                return false;
            }
        }

        return true; 


        
    }


    /// <summary>
    /// Replaces the active bindings with a copy of the given table, keeping the same dictionary
    /// object so that anything holding it sees the change. The argument must be a different
    /// dictionary: passing the active map itself clears it before the copy, leaving it empty. No
    /// deduplication runs here.
    /// </summary>
    public void UpdateShortcut(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic)
    {
        m_keyStringToShortcutItemDic.Clear();
        foreach (KeyValuePair<string, KeyboardShortcutItemT> kv in keyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(kv.Key, kv.Value);
        }
    }
    /// <summary>
    /// Entry point for every key UICamera reports; Start subscribes it. The order is IgnoreEvent,
    /// then onKey listeners, then UICamera's tag filter, then the text-box check that picks the
    /// dispatcher.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key)
    {
        if (IgnoreEvent)
            return;

        IsKeyHandled = false;
        if (onKey != null)
        {
            onKey(key);
        }
        if (IsKeyHandled)
            return;

        // Any entry in UICamera.filterEventNotifyByTag stops shortcut handling, but only after the
        // onKey listeners have had the key.
        if (UICamera.filterEventNotifyByTag.Count > 0)
        {
            return;
        }

        // Focus is checked on every key press, so clicking out of an input switches back to full
        // shortcut handling with the next key.
        isLastSelectedItemTextBox = IsFocusInTextBox();
        // The two branches differ only in which text-box handler runs; outside a text box both use
        // handleKey.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (!isLastSelectedItemTextBox)
            {
                handleKey(key);
            }
            else
            {
                handleKey_inTextBox_Mac(key);
            }
        }
        else
        {
            if (!isLastSelectedItemTextBox)
            {
                handleKey(key);
            }
            else
            {
                handleKey_inTextBox_Window(key);
            }
        }
    }

    /// <summary>
    /// True when UICamera's selected object carries a UIInput component on itself; children are not
    /// searched.
    /// </summary>
    public static bool IsFocusInTextBox()
    {
        if (UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Inside a macOS text box only Escape acts, and every other key is left to the input. Unlike
    /// the Windows handler, no tutorial check runs here.
    /// </summary>
    public void handleKey_inTextBox_Mac(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.Escape:
                // Moving the selection to the first child of the object named Viewports takes
                // focus off the input, provided that child has no UIInput, so the next key goes
                // through handleKey. This needs such an active object with at least one child,
                // since GameObject.Find returns null otherwise.
                UICamera.selectedObject = GameObject.Find("Viewports").transform.GetChild(0).gameObject;
                break;
        }
    }
    
    /// <summary>
    /// Turns an arrow key into a world-axis step for moving bricks, choosing the axis from the
    /// current viewport camera. Up/Down map to a horizontal axis when the camera is tilted, or to
    /// the vertical axis when it looks nearly level. Left/Right always map to a horizontal axis. E,
    /// Q and any other key return Vector3.zero.
    /// </summary>
    public static Vector3 getRelativeAxisForTranslation(KeyCode keycode)
    {
        Vector3 axis = Vector3.zero;
        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                // Each dot product with a unit world axis gives the share of the camera's forward
                // vector along that axis; dotY measures the tilt.
                float dotY = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.forward, Vector3.up);
                float dotX = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.forward, Vector3.left);
                float dotZ = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.forward, Vector3.forward);

                axis = Vector3.down;
                // A tilt with |dotY| above 0.3 picks the horizontal axis closest to where the
                // camera faces. Example: forward (0, -0.707, 0.707) gives dotY -0.707, dotX 0 and
                // dotZ 0.707, so the axis is forward (+Z), and Down flips it to back.
                if (Math.Abs(dotY) > 0.3f)
                {
                    // Ties go to the X branch because the test is strictly greater. dotX is
                    // measured against Vector3.left, so a negative dotX means the camera faces +X
                    // and right is chosen.
                    if (Math.Abs(dotZ) > Math.Abs(dotX))
                    {
                        if (dotZ < 0.0f)
                        {
                            axis = Vector3.back;
                        }
                        else
                        {
                            axis = Vector3.forward;
                        }
                    }                   
                    else
                    {
                        if (dotX < 0.0f)
                        {
                            axis = Vector3.right;
                        }
                        else
                        {
                            axis = Vector3.left;
                        }
                    }
                }
                else
                {
                    // Nearly level camera: Up yields Vector3.down and Down yields Vector3.up, and
                    // both are flipped again when the orbit control reports m_isInverted. Example:
                    // forward (0, 0, 1) gives dotY 0, so Up returns (0, -1, 0).
                    if (ViewportsManager.Instance.CurrentViewport.OrbitControl.m_isInverted)
                    {
                        axis *= -1.0f;
                    }
                }
                // Down always negates the axis chosen for Up, whichever branch chose it.
                if (keycode == KeyCode.DownArrow)
                {
                    axis *= -1.0f;
                }
                break;
            case KeyCode.LeftArrow:
            case KeyCode.RightArrow:
                // Works on the camera's left, its right vector negated. Example: an unrotated
                // camera has right (1, 0, 0), so left is (-1, 0, 0), dotX1 is 1 and dotZ1 is 0,
                // which gives Vector3.left; RightArrow then flips it to Vector3.right.
                float dotX1 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right * -1, Vector3.left);
                float dotZ1 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right * -1, Vector3.forward);
                if (Math.Abs(dotZ1) > Math.Abs(dotX1))
                {
                    if (dotZ1 < 0.0f)
                    {
                        axis = Vector3.back;
                    }
                    else
                    {
                        axis = Vector3.forward;
                    }
                }
                else
                {
                    if (dotX1 < 0.0f)
                    {
                        axis = Vector3.right;
                    }
                    else
                    {
                        axis = Vector3.left;
                    }
                }

                // Left keeps the axis closest to the camera's left and Right negates it, so this
                // pair never resolves to a vertical axis.
                if (keycode == KeyCode.RightArrow)
                {
                    axis *= -1.0f;
                }
                break;
            // E and Q are listed but leave the axis at zero; HandleMove only passes arrow keys.
            case KeyCode.E:
            case KeyCode.Q:
                break;
        }
        return axis;
    }

    /// <summary>
    /// Picks the world axis that rotations spin around. The camera is the step editor's viewport
    /// camera when Ins_StepEditor.Current exists, otherwise the current main viewport's. Each case
    /// compares one camera basis vector against candidate world axes and keeps the best match, so
    /// the result is always a unit world axis or zero.
    /// </summary>
    public static Vector3 getRelativeAxisForRotation(KeyCode keycode)
    {

        Transform cameraTransform = null;
        if (Ins_StepEditor.Current == null)
        {
            cameraTransform = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform;
        }
        else
        {
            cameraTransform = Ins_StepEditor_Viewport.Current.ViewportCamera_go.transform;
        }
        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                {
                    // Finds which of right, back, left and forward the camera's right vector
                    // points most along, and stores the opposite of that axis. Example: an upright
                    // camera facing +Z has right (1, 0, 0); the dot with right is 1 and nothing
                    // beats it, so result is left, and UpArrow's -1 turns it into (1, 0, 0).
                    Vector3 result = Vector3.left;

                    float dotY = Vector3.Dot(cameraTransform.right, Vector3.right);
                    float asixDotY = Vector3.Dot(cameraTransform.right, Vector3.back);
                    // Each test replaces the running best only on a strictly larger dot, so on a
                    // tie the earlier candidate wins.
                    if (asixDotY > dotY)
                    {
                        dotY = asixDotY;
                        result = Vector3.forward;
                    }
                    asixDotY = Vector3.Dot(cameraTransform.right, Vector3.left);
                    if (asixDotY > dotY)
                    {
                        dotY = asixDotY;
                        result = Vector3.right;
                    }
                    asixDotY = Vector3.Dot(cameraTransform.right, Vector3.forward);
                    if (asixDotY > dotY)
                    {
                        dotY = asixDotY;
                        result = Vector3.back;
                    }
                    // Up and Down give opposite signs of the same axis, so the two keys rotate the
                    // selection in opposite directions about it.
                    return result * ((keycode == KeyCode.UpArrow) ? -1 : 1);
                }
            case KeyCode.E:
            case KeyCode.Q:
                {
                    // Same search over the camera's right vector, but each match maps to the axis
                    // a quarter turn away around Y, which gives the horizontal axis along the
                    // camera's view. Example: right (1, 0, 0) gives forward, and Q negates it.
                    float dotZ = Vector3.Dot(cameraTransform.right, Vector3.right);
                    Vector3 result = Vector3.forward;
                    float asixY = Vector3.Dot(cameraTransform.right, Vector3.back);
                    if (asixY > dotZ)
                    {
                        dotZ = asixY;
                        result = Vector3.right;
                    }
                    asixY = Vector3.Dot(cameraTransform.right, Vector3.left);
                    if (asixY > dotZ)
                    {
                        dotZ = asixY;
                        result = Vector3.back;
                    }
                    asixY = Vector3.Dot(cameraTransform.right, Vector3.forward);
                    if (asixY > dotZ)
                    {
                        dotZ = asixY;
                        result = Vector3.left;
                    }

                    return result * ((keycode == KeyCode.Q) ? -1 : 1);
                }
            case KeyCode.LeftArrow:
            case KeyCode.RightArrow:
                {
                    // Vertical axis only: up when the camera's up vector has a positive Y
                    // component, down otherwise, with a tie at zero keeping down. For an upright
                    // camera this is up, and LeftArrow turns it into down.
                    Vector3 result = Vector3.down;

                    float dotX = Vector3.Dot(cameraTransform.up, Vector3.down);
                    float asixDotX = Vector3.Dot(cameraTransform.up, Vector3.up);
                    if (asixDotX > dotX)
                    {
                        dotX = asixDotX;
                        result = Vector3.up;
                    }
                    return result * ((keycode == KeyCode.LeftArrow) ? -1 : 1);
                }
        }
        // Keys other than the six handled above return zero.
        return Vector3.zero;
    }

    /// <summary>
    /// Pans the current viewport by 30 units when nothing is selected; with a selection, or without
    /// a current viewport, it does nothing. HandleMove calls it only with an empty selection, so
    /// the outer check repeats that condition.
    /// </summary>
    private void HandleViewportPanning(KeyCode keyCode)
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            if (ViewportsManager.Instance.CurrentViewport != null)
            {
                switch (keyCode)
                {
                    case KeyCode.LeftArrow:
                        // Each arrow passes the direction opposite to its name: LeftArrow sends
                        // Vector2.right * 30 and UpArrow sends Vector2.down * 30.
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.right * 30f);
                        break;
                    case KeyCode.RightArrow:
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.left * 30f);
                        break;
                    case KeyCode.UpArrow:
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.down * 30f);
                        break;
                    case KeyCode.DownArrow:
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.up * 30f);
                        break;
                }
            }
            return;
        }
    }


    /// <summary>
    /// Dispatcher used on non-macOS platforms while a text box has focus. It builds the same key
    /// string as GetShortcutItem but acts only on New, Save, SaveAs and Open. Other mapped
    /// commands, including plain letters, do nothing while typing, apart from the tutorial case
    /// below.
    /// </summary>
    public void handleKey_inTextBox_Window(KeyCode keycode)
    {
        bool isCommand = IsCommand;
        bool IsShift = KeyboardShortCutManager.IsShift;
        bool isAlt = KeyboardShortCutManager.IsAlt;
        bool isCtrl = KeyboardShortCutManager.IsCtrl;

        // The modifier order Shift, Cmd, Ctrl, Alt is fixed and must match the order used in the
        // stored bindings. Example: Shift and Ctrl held with S gives "Shift+Ctrl+S", lowered to
        // "shift+ctrl+s", which maps to SaveAs.
        string keystring = (IsShift ? "Shift+" : string.Empty) + (isCommand ? "Cmd+" : string.Empty) + (isCtrl ? "Ctrl+" : string.Empty) + (isAlt ? "Alt+" : string.Empty) + keycode.ToString();
		keystring = keystring.ToLower();
        KeyboardShortcutItemT item;
        if (!m_keyStringToShortcutItemDic.TryGetValue(keystring, out item))
        {
            return;
        }
        // In tutorial mode any mapped key in a text box unsubscribes OnKey from UICamera, so all
        // shortcuts stop until the tutorial ends.
        if (this.IsTutorialModeOn)
        {
            HandleUnSupportedShortcut(keycode);
            return;
        }

        // Each case checks MenuHandler.Current first, so with no menu handler the key is dropped
        // without effect.
        switch (item)
        {
            case KeyboardShortcutItemT.New:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleNew();
                }
                break;
            case KeyboardShortcutItemT.Save:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveModel();
                }
                break;
            case KeyboardShortcutItemT.SaveAs:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveAsModel();
                }
                break;
            case KeyboardShortcutItemT.Open:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleOpen();
                }
                break;
        }
    }

    /// <summary>
    /// Returns the command bound to the key plus the modifiers held right now, or None when nothing
    /// matches. An extra modifier changes the string, so Ctrl+Shift+A does not fall back to the
    /// Ctrl+A binding.
    /// </summary>
    public KeyboardShortcutItemT GetShortcutItem(KeyCode keycode)
    {
        bool isCommand = IsCommand;
        bool IsShift = KeyboardShortCutManager.IsShift;
        bool isAlt = KeyboardShortCutManager.IsAlt;
        bool isCtrl = KeyboardShortCutManager.IsCtrl;

        string keystring = (IsShift ? "Shift+" : string.Empty) + (isCommand ? "Cmd+" : string.Empty) + (isCtrl ? "Ctrl+" : string.Empty) + (isAlt ? "Alt+" : string.Empty) + keycode.ToString();
		keystring = keystring.ToLower().Trim();
        KeyboardShortcutItemT item;
        if (!m_keyStringToShortcutItemDic.TryGetValue(keystring, out item))
        {
           return KeyboardShortcutItemT.None;
        }
        return item;
    }


    /// <summary>
    /// Runs the command bound to the key outside text boxes. The lookup comes first; on macOS,
    /// commands the extension reports as handled by the system menu bar are then dropped; finally
    /// the switch runs one handler. Items without a case in the switch do nothing.
    /// </summary>
    public void handleKey(KeyCode keycode)
    {

        KeyboardShortcutItemT item = GetShortcutItem(keycode);
       
        if (item == KeyboardShortcutItemT.None)
           return;

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // This early return applies on macOS only; on other platforms the same items still go
            // through the switch.
            if (item.IsHandledBySystemMenubar())
                return;
        }
        
        switch (item)
        {
            case KeyboardShortcutItemT.ForceReleaseBrick:
                HandleForceReleaseBrick();
                break;
            case KeyboardShortcutItemT.Escape:
                HandleEscape();
                break;
            case KeyboardShortcutItemT.SelectAllBricks:
                HandleSelectAllParts();
                break;
            case KeyboardShortcutItemT.Move_Left:
                HandleMove(KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.Move_Right:
                HandleMove(KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Move_Forward:
                HandleMove(KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Move_Backward:
                HandleMove(KeyCode.DownArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Left:
                // The first argument is the rotation in degrees. The KeyCode only names the
                // direction for getRelativeAxisForRotation, so Rotate_* bindings behave the same
                // whichever physical key triggered them.
                HandleRotateSelectingBricks(90, KeyCode.LeftArrow );
                break;
            case KeyboardShortcutItemT.Rotate_Right:
                HandleRotateSelectingBricks(90, KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Forward:
                HandleRotateSelectingBricks(90, KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Backward:
                HandleRotateSelectingBricks(90, KeyCode.DownArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Left_45:
                HandleRotateSelectingBricks(45, KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Right_45:
                HandleRotateSelectingBricks(45, KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Forward_45:
                HandleRotateSelectingBricks(45, KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Backward_45:
                HandleRotateSelectingBricks(45, KeyCode.DownArrow);
                break;
            case KeyboardShortcutItemT.ActionPalette_Rotation:
                HandleShowActionPalette_Rotation();
                break;
            case KeyboardShortcutItemT.ActionPalette_Assembly:
                // Only the first selected brick is passed to EditAssemblyBrick; with nothing
                // selected the key does nothing.
                if (SelectionManager.Instance.SelectingCount > 0)
                {
                    BelleMexWrapper.Instance.EditAssemblyBrick(SelectionManager.Instance.SelectingList[0], true);
                }
                break;
            case KeyboardShortcutItemT.Align_Left:
            case KeyboardShortcutItemT.Align_Right:
            case KeyboardShortcutItemT.Align_Top:
            case KeyboardShortcutItemT.Align_Bottom:
            case KeyboardShortcutItemT.Align_Near:
            case KeyboardShortcutItemT.Align_Far:
                // All six alignment items share one handler, which works out the direction from
                // the item.
                HandleAlignSelectingBricks( item );
                break;
            case KeyboardShortcutItemT.ActionPalette_Translation:
                HandleShowActionPalette_Translation();
                break;
            case KeyboardShortcutItemT.New:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleNew();
                }
                break;
            case KeyboardShortcutItemT.Open:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleOpen();
                }
                break;
            case KeyboardShortcutItemT.CloseCurrentTab:
                // Closes the tab of the file that TabbarManager marks as currently open; without
                // open tabs or a Tabbar nothing happens.
                if (TabbarManager.Instance.tabbedLDrawFileList.Count > 0)
                {
                    if (Tabbar.Current != null)
                    {
                        Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close();
                    }
                }
                break;
            case KeyboardShortcutItemT.Save:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveModel();
                }
                break;
            case KeyboardShortcutItemT.SaveAs:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveAsModel();
                }
                break;
            case KeyboardShortcutItemT.Quit:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExit();
                }
                break;
            case KeyboardShortcutItemT.ImportModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportModel();
                }
                break;
            case KeyboardShortcutItemT.ImportLegoSet:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportLegoSet();
                }
                break;
            case KeyboardShortcutItemT.Import3DModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImport3DModel();
                }
                break;
            case KeyboardShortcutItemT.ImportMosaic:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportMosaic();
                }
                break;
            case KeyboardShortcutItemT.ExportAsMosick:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsMosick();
                }
                break;
            case KeyboardShortcutItemT.ExportAsLDraw:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsLDraw();
                }
                break;
            case KeyboardShortcutItemT.ExportAsLxf:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsLxf();
                }
                break;
            case KeyboardShortcutItemT.ExportAsCollada:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsCollada();
                }
                break;
            case KeyboardShortcutItemT.ExportToSketchfab:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportToSketchFab();
                }
                break;
            case KeyboardShortcutItemT.ExportAsPovRay:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsPovRay();
                }
                break;
            case KeyboardShortcutItemT.ExportPartsListAsCSV:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsCSV();
                }
                break;
            case KeyboardShortcutItemT.ExportPartsListAsWantedListXML:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsWantedListXML();
                }
                break;
            case KeyboardShortcutItemT.BuildingPalette_Search:
                SearchBox.Current.setFocus(true);
                break;
            case KeyboardShortcutItemT.Undo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleUndo();
                }
                break;
            case KeyboardShortcutItemT.Redo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleRedo();
                }
                break;
            case KeyboardShortcutItemT.Cut:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCut();
                }
                break;
            case KeyboardShortcutItemT.Copy:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCopy();
                }
                break;
            case KeyboardShortcutItemT.Delete:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleDelete();
                }
                break;
            case KeyboardShortcutItemT.Paste:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePaste();
                }
                break;
            case KeyboardShortcutItemT.CopyNMirror:
                CopyNPasteManager.Instance.mirroredPaste();
                break;
            case KeyboardShortcutItemT.AddStep:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleAddStep();
                }
                break;
            case KeyboardShortcutItemT.CreateIntoSubModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCreateIntoSubmodel();
                }
                break;
            case KeyboardShortcutItemT.EditSubModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleEditSubmodel();
                }
                break;
            case KeyboardShortcutItemT.ReleaseSubModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReleaseSubmodel(false);
                }
                break;
            case KeyboardShortcutItemT.ReleaseSubModelRecursively:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReleaseSubmodel(true);
                }
                break;
            case KeyboardShortcutItemT.ReturnToMainModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReturnToMainModel();
                }
                break;
            case KeyboardShortcutItemT.ReturnToUpperModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReturnToUpperModel();
                }
                break;
            case KeyboardShortcutItemT.Hide:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleHideOrShow();
                }
                break;
            case KeyboardShortcutItemT.ShowAll:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowAll();
                }
                break;
            case KeyboardShortcutItemT.ShowOnlySelectedBricks:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowOnlySelectedBricks();
                }
                break;
            case KeyboardShortcutItemT.ModelInfo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleModelInfo();
                }
                break;
            case KeyboardShortcutItemT.ZoomIn:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomIn();
                }
                break;
            case KeyboardShortcutItemT.ZoomOut:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomOut();
                }
                break;
            case KeyboardShortcutItemT.ZoomToFit:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomToFit();
                }
                break;
            case KeyboardShortcutItemT.SetAsOrigin:
                if (MenuHandler.Current != null)
                {
                    if (ViewportsManager.Instance.IsHoverViewport)
                    {
                        // Acts only while the pointer is over a viewport. That viewport's last
                        // brick hit position is passed through ParentCombinedTransformMatrix and
                        // then handed, with the hover viewport's orbit control, to
                        // HandleSetAsOrigin.
                        MenuHandler.Current.HandleSetAsOrigin(ViewportsManager.Instance.HoverViewport.OrbitControl, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(ViewportsManager.Instance.HoverViewport.ViewportBrickControl.LastHittedPos));
                    }
                }

                break;
            case KeyboardShortcutItemT.EnterFullScreen:
                if (MenuHandler.Current != null)
                {
                    // One binding toggles full screen: the current Screen.fullScreen state picks
                    // enter or exit.
                    if (!Screen.fullScreen)
                    {
                        MenuHandler.Current.HandleEnterFullScreen();
                    }
                    else
                    {
                        MenuHandler.Current.HandleExitFullScreen();
                    }
                }
                break;
            case KeyboardShortcutItemT.ShowRecentWidget:
                if (MenuHandler.Current != null)
                {
                    // The stored IsHide flag is passed as the argument, so the same key acts
                    // according to the current widget state.
                    MenuHandler.Current.HandleSetRecentWidget(Preferences.Instance.RecentWidgetConfig.IsHide);
                }
                break;
            case KeyboardShortcutItemT.CollapseSidePanel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowHideSidePanelPanels(Preferences.Instance.LayoutInfo.IsRightPanelMinimized);
                }
                break;
            case KeyboardShortcutItemT.HideAllPanels:
                if (MenuHandler.Current != null)
                {
                    // Hides everything while either panel is still expanded, and shows everything
                    // only once both are minimised. Example: with the palette expanded and the
                    // right panel minimised, the key calls HandleHideAllPanels; a second press,
                    // now with both minimised, calls HandleShowAllPanels.
                    if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized == false || Preferences.Instance.LayoutInfo.IsRightPanelMinimized == false)
                    {
                        MenuHandler.Current.HandleHideAllPanels();
                    }
                    else
                    {
                        MenuHandler.Current.HandleShowAllPanels();
                    }
                }
                break;
            case KeyboardShortcutItemT.HideGround:
                if (MenuHandler.Current != null)
                {
                    // Toggles the ground according to GameWorld.Current.IsHidedGround.
                    if (GameWorld.Current.IsHidedGround == false)
                    {
                        MenuHandler.Current.HandleHideGround();
                    }
                    else
                    {
                        MenuHandler.Current.HandleShowGround();
                    }
                }
                break;


            case KeyboardShortcutItemT.CameraRotation_Free:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePerspective();
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Front:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Front");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Back:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Back");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Left:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Left");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Right:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Right");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Top:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Top");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Bottom:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Bottom");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Ortho:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Orthogonal");
                }
                break;
            case KeyboardShortcutItemT.LogIn:
                if (MenuHandler.Current != null)
                {
                    // One key logs in or out depending on PriviNexManager.Instance.IsLoggedIn.
                    if (PriviNexManager.Instance.IsLoggedIn)
                    {
                        MenuHandler.Current.HandleLogOut();
                    }
                    else
                    {
                        MenuHandler.Current.HandleLogIn();
                    }
                }
                break;
            case KeyboardShortcutItemT.UploadToMyBaseplate:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleUploadToMyBaseplate();
                }
                break;
            case KeyboardShortcutItemT.GotoMyBaseplate:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleGotoMyBaseplate();
                }
                break;
            case KeyboardShortcutItemT.BuildTogether:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleBuildTogether();
                }
                break;
            case KeyboardShortcutItemT.AddToWantedList:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleAddToWantedList();
                }
                break;

       
            case KeyboardShortcutItemT.SelectMode_Default:
                // These selection-mode keys write the preference directly and leave ToolMode
                // unchanged, unlike the cycle key, which also forces Select.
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
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.InvertSelection();
                }
                break;
            case KeyboardShortcutItemT.HingeTool:
                // Each tool switch is refused while a brick is being dragged, so the tool cannot
                // change mid-drag.
                if (!SelectionManager.Instance.IsOnDraggingBrick)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hinge;
                }
                break;
            case KeyboardShortcutItemT.CloneTool:
                if (!SelectionManager.Instance.IsOnDraggingBrick)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Clone;
                }
                break;
            case KeyboardShortcutItemT.HideTool:
                if (!SelectionManager.Instance.IsOnDraggingBrick)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hide;
                }
                break;
            case KeyboardShortcutItemT.ConnectTool:
                if (!SelectionManager.Instance.IsOnDraggingBrick)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.ConnectTool;
                }
                break;
            case KeyboardShortcutItemT.PaintTool:
                if (!SelectionManager.Instance.IsOnDraggingBrick)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.PaintBucket;
                }
                break;
            case KeyboardShortcutItemT.EyeDropperTool:
                if (!SelectionManager.Instance.IsOnDraggingBrick)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.EyeDropper;
                }
                break;
            case KeyboardShortcutItemT.ToggleCollision:
                // These toggles write back to the preference object, and each press flips the
                // current value.
                Preferences.Instance.BelleMexConfig.UseCollisionCheck = !Preferences.Instance.BelleMexConfig.UseCollisionCheck;
                break;
            case KeyboardShortcutItemT.ToggleSnap:
                Preferences.Instance.BelleMexConfig.UseSnapIn = !Preferences.Instance.BelleMexConfig.UseSnapIn;
                break;
            case KeyboardShortcutItemT.GridControl_Coarse:
                Preferences.Instance.BelleMexConfig.GridType = GridType.Coarse;
                break;
            case KeyboardShortcutItemT.GridControl_Medium:
                Preferences.Instance.BelleMexConfig.GridType = GridType.Medium;
                break;
            case KeyboardShortcutItemT.GridControl_Medium_Plate:
                Preferences.Instance.BelleMexConfig.GridType = GridType.Medium_Plate;
                break;
            case KeyboardShortcutItemT.GridControl_Fine:
                Preferences.Instance.BelleMexConfig.GridType = GridType.Fine;
                break;
            case KeyboardShortcutItemT.SnapToGrid:
                BelleMexWrapper.Instance.snapInSelectedBricks();
                break;
            case KeyboardShortcutItemT.RulerTool:
                if (!SelectionManager.Instance.IsOnDraggingBrick)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Ruler;
                }
                break;

            case KeyboardShortcutItemT.Render:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleRenderImage_Eyesight();
                }
                break;
            case KeyboardShortcutItemT.AddToRenderQueue:
                RenderImageWindow.AddToQueue();
                break;
            case KeyboardShortcutItemT.Render_TELBEVEX:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleRenderImage_TELBEVEX();
                }
                break;
            case KeyboardShortcutItemT.Preferences:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePreferences();
                }
                break;
            case KeyboardShortcutItemT.MoveToPrevStepInShowByStepMode:
                // Step navigation moves one step back or forward and needs a StepList; without one
                // the key does nothing.
                if (StepList.current != null)
                {
                    StepList.current.MoveCurrentStep(-1);
                }
                break;
            case KeyboardShortcutItemT.MoveToNextStepInShowByStepMode:
                if (StepList.current != null)
                {
                    StepList.current.MoveCurrentStep(1);
                }
                break;
            case KeyboardShortcutItemT.ToggleStepMode:
                Preferences.Instance.BelleMexConfig.IsShowByStep = !Preferences.Instance.BelleMexConfig.IsShowByStep;
                break;
            case KeyboardShortcutItemT.Developer_Command_1:
                // Flips a static flag on BrickTexture.
                BrickTexture.ShowPartId = !(BrickTexture.ShowPartId);
                break;
            case KeyboardShortcutItemT.Developer_Command_3:
                MenuHandler.Current.HandleStablityTest(0);
                break;
            case KeyboardShortcutItemT.Developer_Command_4:
                PartIdInfoManager.Instance.loadRenderRotationInfo();
                GalleryPanel.current.ReDraw();
                break;

            case KeyboardShortcutItemT.FlexModel:
                
                // Activates when exactly one brick is selected, it is flexible and none is active;
                // otherwise it deactivates the active one, if any. The count test comes first, so
                // SelectingList[0] is read only when one brick is selected. Example: with a
                // flexible brick active, the key deactivates it whatever is selected.
                if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.SelectingList[0].Model.IsFlexibleBrick && FlexibleBrickManager.Instance.ActiveFlexibleBrick==null)
                {
                    BelleMexWrapper.Instance.ActivateFlexibleBrick(SelectionManager.Instance.SelectingList[0]);
                }
                else if (FlexibleBrickManager.Instance.ActiveFlexibleBrick!=null)
                {
                    FlexibleBrickManager.Instance.DeactiveFlexibleBrick();
                }
                break;

            case KeyboardShortcutItemT.OpenColorPalette:
                // Opens the right panel's current-colour picker only when that panel is expanded.
                if    (CP_CurrentColor.Current != null && !Preferences.Instance.LayoutInfo.IsRightPanelMinimized)    
                {
                    CP_CurrentColor.Current.OnClickCurrentColor();
                }
                break;

            case KeyboardShortcutItemT.OpenBuildingPaletteColorPalette:
                // Opens the building palette's colour tile only when no building-palette colour
                // finder is open yet and the palette is expanded.
                if (ColorFinderForBuildingPalette.Current == null && ColorTileForBuildingPalette.Current != null && !Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
                {
                    ColorTileForBuildingPalette.Current.OnClick();
                }
                break;


            case KeyboardShortcutItemT.FavoriteColor_1:
            case KeyboardShortcutItemT.FavoriteColor_2:
            case KeyboardShortcutItemT.FavoriteColor_3:
            case KeyboardShortcutItemT.FavoriteColor_4:
            case KeyboardShortcutItemT.FavoriteColor_5:
            case KeyboardShortcutItemT.FavoriteColor_6:
            case KeyboardShortcutItemT.FavoriteColor_7:
            case KeyboardShortcutItemT.FavoriteColor_8:
            case KeyboardShortcutItemT.FavoriteColor_9:
                // The index is the distance from FavoriteColor_1, which relies on FavoriteColor_1
                // to _9 being consecutive enum values. Example: FavoriteColor_3 gives idx 2; with
                // only two favourites stored, Count 2 <= 2 and the key does nothing.
                int idx = (int) item - (int) KeyboardShortcutItemT.FavoriteColor_1;
                if (Preferences.Instance.ColorPalette.MyFavoriteColors.Count <= idx)
                    break;

                int favoriteColor = Preferences.Instance.ColorPalette.MyFavoriteColors[idx];

                // With the building-palette colour finder open and the palette expanded, the
                // colour goes to the building palette tile; otherwise BelleMexWrapper makes it the
                // current colour.
                if (ColorFinderForBuildingPalette.Current != null && ColorTileForBuildingPalette.Current != null && !Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
                {
                    ColorTileForBuildingPalette.Current.HandleColorSelected(favoriteColor);
                }
                else
                {
                    BelleMexWrapper.Instance.setCurrentColor(favoriteColor);
                }    
                break;

            case KeyboardShortcutItemT.ContentsColor_1:
            case KeyboardShortcutItemT.ContentsColor_2:
            case KeyboardShortcutItemT.ContentsColor_3:
            case KeyboardShortcutItemT.ContentsColor_4:
            case KeyboardShortcutItemT.ContentsColor_5:
            case KeyboardShortcutItemT.ContentsColor_6:
            case KeyboardShortcutItemT.ContentsColor_7:
            case KeyboardShortcutItemT.ContentsColor_8:
            case KeyboardShortcutItemT.ContentsColor_9:
                // Content colours come from the live ColorPalette_ContentColors instance, so the
                // key does nothing when that palette does not exist.
                if (ColorPalette_ContentColors.Current == null)
                    break;

                int idx2 = (int)item - (int)KeyboardShortcutItemT.ContentsColor_1;
                // This return ends handleKey rather than the case, but nothing follows the switch,
                // so the effect is the same as break.
                if (ColorPalette_ContentColors.Current.contentColors.Count <= idx2)
                    return;

                int contentColor = ColorPalette_ContentColors.Current.contentColors[idx2];

                if (ColorFinderForBuildingPalette.Current != null && ColorTileForBuildingPalette.Current != null && !Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
                {
                    ColorTileForBuildingPalette.Current.HandleColorSelected(contentColor);
                }
                else
                {
                    BelleMexWrapper.Instance.setCurrentColor(contentColor);
                }

                break;

            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_1:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_2:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_3:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_4:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_5:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_6:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_7:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_8:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_9:


                // Same index rule as FavoriteColor_*, but the colour only goes to the building
                // palette tile, with no fallback to the current colour.
                int idx3 = (int)item - (int)KeyboardShortcutItemT.BuildingPalette_FavoriteColor_1;
                if (Preferences.Instance.ColorPalette.MyFavoriteColors.Count <= idx3)
                    break;

                int favoriteColor3 = Preferences.Instance.ColorPalette.MyFavoriteColors[idx3];

                if (ColorTileForBuildingPalette.Current != null && !Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
                {
                    ColorTileForBuildingPalette.Current.HandleColorSelected(favoriteColor3);
                }
                
                break;

            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_1:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_2:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_3:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_4:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_5:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_6:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_7:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_8:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_9:
                // Same as ContentsColor_*, but the colour is applied only to the building palette
                // tile, and only when it exists and the palette is expanded.
                if (ColorPalette_ContentColors.Current == null)
                    break;

                int idx4 = (int)item - (int)KeyboardShortcutItemT.BuildingPalette_ContentsColor_1;
                if (ColorPalette_ContentColors.Current.contentColors.Count <= idx4)
                    return;

                int contentColor4 = ColorPalette_ContentColors.Current.contentColors[idx4];

                if (ColorTileForBuildingPalette.Current != null && !Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
                {
                    ColorTileForBuildingPalette.Current.HandleColorSelected(contentColor4);
                }

                break;
        }
    }
    /// <summary>
    /// Advances the selection mode by one with wraparound, then forces the Select tool.
    /// </summary>
    private void HandleSeletionTool_Cycle()
    {
        int selMode = (int)Preferences.Instance.BelleMexConfig.SelectionMode;
        selMode++;
        // The modulo assumes SelectionModeType's first five values are 0 to 4, matching the five
        // modes handleKey sets directly. Example: value 4 becomes 5 and then 0.
        selMode = selMode % 5;
        Preferences.Instance.BelleMexConfig.SelectionMode = (SelectionModeType)selMode;
        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
    }

    /// <summary>
    /// Adds to the existing selection rather than replacing it. The scope follows the editing
    /// context: the assembly being edited, else the submodel being edited, else every brick from
    /// BelleMex.Instance.getAllBricks(true).
    /// </summary>
    private void HandleSelectAllParts()
    {
        if (AssemblyManager.Instance.EditingPart != null)
        {
            SelectionManager.Instance.addToSelection(AssemblyManager.Instance.EditingPart.AllSubBricks);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            SelectionManager.Instance.addToSelection(SubModelEditingManager.Instance.AllSubBricks);
        }
        else
        {
            SelectionManager.Instance.addToSelection(BelleMex.Instance.getAllBricks(true));
        }
    }

    /// <summary>
    /// Always cancels a drag-drop brick first. Then, if the building palette is expanded, it only
    /// collapses it. Otherwise, and only with no onKey listeners attached, it unwinds the most
    /// specific state in this order: a flexible mass drag, a brick drag, the connect or ruler tool,
    /// and finally the selection. BuildingPalettePanel.Current is read without a check, so it must
    /// exist.
    /// </summary>
    public void HandleEscape()
    {
        if (DragDropBrick.draggingDragDropBrick != null)
        {
            DragDropBrick.draggingDragDropBrick.handleCancel();
        }

        if (!BuildingPalettePanel.Current.IsCollapsed)
        {
            BuildingPalettePanel.Current.collapse();
        }
        else if (onKey == null)
        {
            // Clearing the dragged mass and both dragging fields ends a flexible-brick drag
            // without any undo.
            if (FlexibleBrickManager.Instance.DraggingMass != null)
            {
                FlexibleBrickManager.Instance.DraggingMass = null;
                SelectionManager.Instance.IsOnDraggingBrick = false;
                SelectionManager.Instance.DraggingBrick = null;
            }
            else if (SelectionManager.Instance.IsOnDraggingBrick)
            {
                // An ordinary brick drag is cancelled by undoing the last action on the stack,
                // then returning to the Select tool and clearing the dragging flag.
                UndoRedoManager.Instance.Undo();
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
                SelectionManager.Instance.IsOnDraggingBrick = false;
            }
            else if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.ConnectTool )
            {
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
            else if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Ruler )
            {  
                RulerTool.Destroy();
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
            else if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select)
            {
                // In the Select tool, Escape only clears the selection and the step list's
                // selection; with nothing selected it does nothing.
                if (SelectionManager.Instance.SelectingCount != 0)
                {
                    SelectionManager.Instance.clearSelection();
                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }
                }
            }
            else
            {
                // Any other tool: clear the selection if there is one, then return to Select, so a
                // second Escape finds Select with nothing selected and does nothing.
                if (SelectionManager.Instance.SelectingCount != 0)
                {
                    SelectionManager.Instance.clearSelection();
                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }
                }

                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
        }
    }

    /// <summary>
    /// Ends the current brick drag at once as a completed drop; outside a drag it returns
    /// immediately.
    /// </summary>
    public void HandleForceReleaseBrick( KeyCode keyCode = KeyCode.None)
    {
        if (!SelectionManager.Instance.IsOnDraggingBrick)
            return;

        // A drag-drop brick is placed first and then the viewport's drag is ended; for an ordinary
        // drag only the second step runs. DragEndBrickAction receives true on both paths.
        if (DragDropBrick.draggingDragDropBrick != null)
        {
            DragDropBrick.draggingDragDropBrick.HandlePlaceBrick(null, true);
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);    
        }
        else
        {
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);    
        }
    }

    /// <summary>
    /// Always removes any existing rotation tool and action palette, so pressing the key with
    /// nothing selected just closes them. With a selection it opens a fresh palette and, unless a
    /// flexible brick is active, sets ForceManualModeOnStart to Rotation.
    /// </summary>
    private void HandleShowActionPalette_Rotation()
    {
        if (RotationTool.isInstantiated())
        {
            RotationTool.DestroyInstances();
        }
        if (ActionPalette.IsInstantiated)
        {
            ActionPalette.Destroy();
        }
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.ActivateActionPalette();

        // Setting ForceManualModeOnStart after ActivateActionPalette relies on
        // ActionPalette.Instace existing once activation returns.
        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            ActionPalette.Instace.ForceManualModeOnStart = ActionPalette.ActionPaletteStateT.Rotation;
    }

    /// <summary>
    /// Same as the rotation variant, but sets the Translation state.
    /// </summary>
    private void HandleShowActionPalette_Translation()
    {
        if (RotationTool.isInstantiated())
        {
            RotationTool.DestroyInstances();
        }
        if (ActionPalette.IsInstantiated)
        {
            ActionPalette.Destroy();
        }
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.ActivateActionPalette();
        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            ActionPalette.Instace.ForceManualModeOnStart = ActionPalette.ActionPaletteStateT.Translation;
    }

    /// <summary>
    /// Rotates either the whole selection or a selected end node of the active flexible brick by
    /// degree around a camera-derived axis. Consecutive presses share transformBricksAction, so
    /// they undo as one step.
    /// </summary>
    private void HandleRotateSelectingBricks (float degree, KeyCode keyCode)
    {
        // Nothing to rotate: no bricks and no sub brick are selected.
        if (SelectionManager.Instance.SelectingCount == 0 && SelectionManager.Instance.SelectingSubBrick==null)
        {
            return;
        }

        if (SelectionManager.Instance.SelectingSubBrick == null)
        {
            // Whole-brick rotation is blocked while a flexible brick is active.
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                return;

            // Only the first press of a run creates the undo step, and none is created while
            // dragging.
            if (transformBricksAction == null && !SelectionManager.Instance.IsOnDraggingBrick)
            {
                transformBricksAction = new TransformBricksAction(SelectionManager.Instance.SelectingList);
                UndoRedoManager.Instance.addAction(transformBricksAction);    
            }

            // The world-space axis is converted into the edited submodel's local space with the
            // inverse of ParentCombinedTransformMatrix. MultiplyVector ignores translation, so
            // only the direction changes. The pivot is SelectionManager's PointingPosInWorld.
            BelleMexWrapper.Instance.rotateBricks(SelectionManager.Instance.SelectingList, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForRotation(keyCode)), degree, SelectionManager.Instance.PointingPosInWorld, false);

            // Refreshing the dragging transform and resetting both start positions to the brick's
            // new world position lets a drag in progress continue from the rotated pose.
            SelectionManager.Instance.updateDraggingTransform();
            if (SelectionManager.Instance.DraggingBrick != null)
            {
                SelectionManager.Instance.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.DraggingBrick.Position);
                SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.StartBrickPosInWorld;
            }
            // The undo step's end state is updated after every press, so one undo returns to the
            // pose from before the first press of the run.
            if (transformBricksAction != null)
            {
                transformBricksAction.UpdateToTransform(SelectionManager.Instance.SelectingList);
            }
        }
        else
        {
            // Only end nodes of the flexible brick rotate; any other selected sub brick makes the
            // key do nothing. This path reads ActiveFlexibleBrick without a check, so it relies on
            // one being active whenever a sub brick is selected.
            if (FlexibleBrickManager.Instance.IsEndNode(SelectionManager.Instance.SelectingSubBrick))
            {
                List <LDrawPart> subBrickList = new List<LDrawPart>();
                subBrickList.Add(SelectionManager.Instance.SelectingSubBrick);

                if (transformBricksAction == null && !SelectionManager.Instance.IsOnDraggingBrick)
                {
                    subBrickList.Add(SelectionManager.Instance.SelectingSubBrick);
                    transformBricksAction = new TransformBricksAction(subBrickList);
                    UndoRedoManager.Instance.addAction(transformBricksAction);

                }
                // The axis is taken into the flexible brick's local space by inverting the product
                // of the parent and flexible-brick matrices, parent first.
                Matrix4x4 transMat = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix).inverse;

                Vector3 rotAxis = transMat.MultiplyVector(getRelativeAxisForRotation(keyCode));

                // The pivot is the position getMegaRopeMass returns for the selected sub brick,
                // used in the same local space as the axis.
                var pairA = FlexibleBrickManager.Instance.getMegaRopeMass(SelectionManager.Instance.SelectingSubBrick, Vector3.zero);

                Vector3 rotPivot = pairA.pos;

                BelleMexWrapper.Instance.rotateBricks(subBrickList, rotAxis, degree, rotPivot, false);


                SelectionManager.Instance.updateDraggingTransform();
                if (SelectionManager.Instance.DraggingBrick != null)
                {
                    // The start brick position is the dragging mass mapped back to world space
                    // with the same combined matrix; the start hit position is the current
                    // pointing position.
                    SelectionManager.Instance.StartBrickPosInWorld = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix).MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.pos);
                    SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.PointingPosInWorld;
                }
                if (transformBricksAction != null)
                {
                    transformBricksAction.UpdateToTransform(subBrickList);
                }


            }
        }

        // Stores the dragged brick's new matrix as RepeatRotationMatrix, so the drag-drop brick
        // keeps the rotation; this runs after either path.
        if (DragDropBrick.draggingDragDropBrick != null && SelectionManager.Instance.DraggingBrick != null)
        {
            DragDropBrick.draggingDragDropBrick.RepeatRotationMatrix = SelectionManager.Instance.DraggingBrick.TransformMatrix;
        }
    }

    /// <summary>
    /// With nothing selected the arrows pan the viewport. Otherwise the first selected brick is
    /// moved one grid unit along a camera-derived world axis, converted into submodel space, and
    /// consecutive presses share one undo step.
    /// </summary>
    private void HandleMove(KeyCode keyCode)
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            HandleViewportPanning(keyCode);
        }
        else
        {
            // Same undo-step rule as rotation: created once per run and skipped while dragging.
            if (transformBricksAction == null && !SelectionManager.Instance.IsOnDraggingBrick)
            {
                transformBricksAction = new TransformBricksAction(SelectionManager.Instance.SelectingList);
                UndoRedoManager.Instance.addAction(transformBricksAction);
            }
            Vector3 axis = getRelativeAxisForTranslation(keyCode);
            // Vertical steps use the grid's Y unit and horizontal steps its XZ unit, read from
            // separate calls on the grid type. Example: UpArrow with a nearly level camera gives
            // Vector3.down, so the brick drops by UnitValueY.
            if (axis == Vector3.up || axis == Vector3.down)
            {
                // The target is the first selected brick's position plus the local axis times the
                // unit; only that brick and its target are passed to translateSelectingBricks.
                BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.SelectingList[0], SelectionManager.Instance.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(axis) * (float)Preferences.Instance.BelleMexConfig.GridType.UnitValueY());

            }
            else
            {
                BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.SelectingList[0], SelectionManager.Instance.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(axis) * (float)Preferences.Instance.BelleMexConfig.GridType.UnitValueXZ());

            }
            if (transformBricksAction != null)
            {
                transformBricksAction.UpdateToTransform(SelectionManager.Instance.SelectingList);
            }
        }
    }

    /// <summary>
    /// Hooked in Start to selection changes and undo/redo. Dropping the shared action makes the
    /// next move or rotate press start a new undo step instead of amending the old one.
    /// </summary>
    private void HandleSelectionStateChanged()
    {
        transformBricksAction = null;
    }

    /// <summary>
    /// Detaches OnKey from UICamera, so no shortcut runs until OnKey is added again.
    /// </summary>
    private void HandleUnSupportedShortcut(KeyCode keycode)
    {
        UICamera.onKey -= OnKey;
    }
    /// <summary>
    /// Undoes what Start attached and clears current. SelectionManager.Instance and
    /// UndoRedoManager.Instance are read here, so they must still exist when this object is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        UICamera.onKey -= OnKey;
        EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectionStateChanged);
        UndoRedoManager.Instance.onUndoRedo -= HandleSelectionStateChanged;
        current = null;
    }
    /// <summary>
    /// initDictionary runs before OnKey is subscribed, so the first key event already sees the full
    /// map; current is set last.
    /// </summary>
    void Start()
    {
        initDictionary();

        UICamera.onKey += OnKey;
        EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectionStateChanged);
        UndoRedoManager.Instance.onUndoRedo += HandleSelectionStateChanged;
        current = this;
    }

    /// <summary>
    /// Lays out one test block per cube shape from the two CubePart list builders. addBrick builds
    /// each block from six face parts. The first batch uses colour code 2 in rows at z = i * 40;
    /// the second uses colour code 3, with rows starting at z = -100.
    /// </summary>
    void testScript()
    {
        FaceTypeT[] normalDirArr = new FaceTypeT[6];

        // The outer index picks a row and the inner index a column, 30 units apart along X.
        List<CubePart>[] uniqList = CubePart.CreateUniqueCubePartListByPlainCount();

        for (int i = 0; i < uniqList.Length; i++)
        {
            for (int j = 0; j < uniqList[i].Count; j++)
            {
                for (int ii = 0; ii < 6; ii++)
                {
                    // Side values are cast straight to FaceTypeT, so they must match its numeric
                    // order: 0 plane, 1 stud, 2 hole. normalDirArr is reused, and all six slots
                    // are overwritten on each pass.
                    normalDirArr[ii] = (FaceTypeT)uniqList[i][j].m_sides[ii];                    
                }
                addBrick(normalDirArr, new Vector3(j * 30, 0, i * 40), 2);
            }
        }

        uniqList = CubePart.CreateUniqueCubePartListByRefCubes();

        for (int i = 0; i < uniqList.Length; i++)
        {
            for (int j = 0; j < uniqList[i].Count; j++)
            {
                for (int ii = 0; ii < 6; ii++)
                {
                    normalDirArr[ii] = (FaceTypeT)uniqList[i][j].m_sides[ii];
                }
                // Example: i = 1, j = 2 places the block at (60, 0, -140).
                addBrick(normalDirArr, new Vector3(j * 30, 0, -100-i * 40), 3);
            }
        }
    }
    /// <summary>
    /// Face kinds for addBrick, each selecting a face part file by name.
    /// </summary>
    enum FaceTypeT
    {
        plane,
        stud, 
        hole
    }

    /// <summary>
    /// Adds one part per entry in shape. Index 0 to 5 places a face of a 20-unit cube whose centre
    /// lies 10 units below pos on Y: two faces at Y offsets -20 and 0, and four at ±10 on X and on
    /// Z.
    /// </summary>
    void addBrick(FaceTypeT[] shape , Vector3 pos, int colorCode)
    {
        
        for (int i = 0; i < shape.Length; i++)
        {
            LDrawPart part = new LDrawPart();

            switch (shape[i])
            {
                case FaceTypeT.hole:
                    part.PartName = "holeface.dat";
                    break;
                case FaceTypeT.stud:
                    part.PartName = "studface.dat";
                    break;
                case FaceTypeT.plane:
                    part.PartName = "planeface.dat";
                    break;
            }

            // The model is looked up by the file name chosen just above.
            part.Model = ModelLibrary.Instance.getModelForFileName(part.PartName);

            // Index 0 sets only Position. Indexes 1 to 5 also build TransformMatrix from that
            // position, rotated 180 degrees about Z, ±90 about Z or ±90 about X.
            switch (i)
            {
                case 0:
                    part.Position = pos + new Vector3(0, -20, 0);
                    break;
                case 1:
                    part.Position = pos + new Vector3(0, 0, 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0f, 0f, 180f), Vector3.one);
                    break;
                case 2:
                    part.Position = pos + new Vector3(-10 , -10 , 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0,0,-90), Vector3.one);
                    break;
                case 3:
                    part.Position = pos + new Vector3(10 , -10 , 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0, 0, 90), Vector3.one);
                    break;
                case 4:
                    part.Position = pos + new Vector3(0 , -10 , -10 );
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(90, 0, 0), Vector3.one);
                    break;
                case 5:
                    part.Position = pos + new Vector3(0 , -10, 10 );
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(-90, 0, 0), Vector3.one);
                    break;
            }

            // All faces of one block share the same colour code.
            part.ColorCode = colorCode;

            BelleMex.Instance.addBrick(part);

        }
    }
   

    /// <summary>
    /// Maps an alignment command to a BelleMex direction. Top and Bottom go straight through. Left,
    /// Right, Near and Far first pass through getRelativeAxisForTranslation, so the world direction
    /// follows the camera and the resulting world axis picks the enum value.
    /// </summary>
    public void HandleAlignSelectingBricks(KeyboardShortcutItemT itemType)
    {
        Vector3 axis = Vector3.zero;
        if (itemType == KeyboardShortcutItemT.Align_Left)
        {
            axis = getRelativeAxisForTranslation(KeyCode.LeftArrow);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Right)
        {
            axis = getRelativeAxisForTranslation(KeyCode.RightArrow);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Near)
        {
            // Near uses the Down-arrow axis and Far the Up-arrow axis. Example: a tilted camera
            // facing +Z gives back for Near, which selects AlignDirectionT.Far below.
            axis = getRelativeAxisForTranslation(KeyCode.DownArrow);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Far)
        {
            axis = getRelativeAxisForTranslation(KeyCode.UpArrow);
        }
        // Top and Bottom ignore the axis computed above.
        if (itemType == KeyboardShortcutItemT.Align_Top)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Top);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Bottom)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Bottom);
        }
        else if (axis == Vector3.left)
        {
            // World left maps to Left, right to Right, forward to Near and back to Far. With a
            // nearly level camera, Near and Far resolve to a vertical axis that matches none of
            // these, so nothing is aligned.
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Left);
        }
        else if (axis == Vector3.right)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Right);
        }
        else if (axis == Vector3.forward)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Near);
        }
        else if (axis == Vector3.back)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Far);
        }
    }

    /// <summary>
    /// Builds stud-out plate geometry from a voxel grid of WorldInfo cells. An optional first pass
    /// adjusts each surface cell's Depth flags where it meets neighbours facing another way. A
    /// second pass adds one part for each transform Import3DModel.GetTransformFor returns for each
    /// surface cell.
    /// </summary>
    private void HandleImportObjToGameWorld_StudOut(WorldInfo[,,] world, bool eleminateOverlappedRegion = true)
    {
        // The first pass changes Depth flags only on the cell being visited and reads neighbours
        // as they stand at that moment.
        if (eleminateOverlappedRegion == true)
        {
            // The loop order is j outer, i middle, k inner. A neighbour at i + 1 (same j, k), at j
            // + 1 or at k + 1 is visited later, so its flags are still unchanged when read.
            for (int j = 0; j < world.GetLength(1); j++)
            {
                for (int i = 0; i < world.GetLength(0); i++)
                {
                    for (int k = 0; k < world.GetLength(2); k++)
                    {
                        WorldInfo info = world[i, j, k];
                        // Null cells and non-surface cells are skipped in both passes.
                        if (info == null || info.state != WorldStateT.Surface)
                            continue;

                        // In each branch, Depth's first index follows the normal's axis: 0 for X,
                        // 2 for Z, 1 for Y. An adjustment clears an outer slot (0 or 2) and sets
                        // the middle slot 1.
                        if (info.NormalDirection == NormalDirectionT.XMinus || info.NormalDirection == NormalDirectionT.XPlus)
                        {
                            if (info.Depth[0, 0])
                            {
                                // Slot 0 is reconsidered only at even i and slot 2 only at odd i.
                                // Each looks at the neighbour on its own side: i - 1 for slot 0
                                // and i + 1 for slot 2.
                                if ((i & 1) == 0)
                                {
                                    if (i - 1 >= 0)
                                    {
                                        WorldInfo otherInfo = world[i - 1, j, k];
                                        // Example: a cell at i = 4 with an X normal and slot 0
                                        // set, whose neighbour at i = 3 is a surface with a Y
                                        // normal, gets slot 0 cleared and slot 1 set.
                                        if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection != NormalDirectionT.XMinus && otherInfo.NormalDirection != NormalDirectionT.XPlus)
                                        {
                                            info.Depth[0, 0] = false;
                                            info.Depth[0, 1] = true;
                                        }
                                        if (j + 1 < world.GetLength(1))
                                        {
                                            otherInfo = world[i - 1, j + 1, k];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.YMinus && otherInfo.NormalDirection == NormalDirectionT.YPlus && otherInfo.Depth[1, 0])
                                            {
                                                info.Depth[0, 0] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                        }
                                        if (k + 1 < world.GetLength(2))
                                        {
                                            otherInfo = world[i - 1, j, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.ZMinus && otherInfo.NormalDirection == NormalDirectionT.ZPlus && otherInfo.Depth[2, 0])
                                            {
                                                info.Depth[0, 0] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (info.Depth[0, 2])
                            {
                                if ((i & 1) == 1)
                                {
                                    if (i + 1 < world.GetLength(0))
                                    {
                                        // For slot 2, the neighbour at i + 1 counts when its
                                        // normal lies on another axis, or when it also faces along
                                        // X and still has slot 0 set; that flag is read before the
                                        // neighbour's own visit.
                                        WorldInfo otherInfo = world[i + 1, j, k];
                                        if (otherInfo != null && otherInfo.state == WorldStateT.Surface)
                                        {
                                            if (otherInfo.NormalDirection != NormalDirectionT.XMinus && otherInfo.NormalDirection != NormalDirectionT.XPlus)
                                            {
                                                info.Depth[0, 2] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                            else if ((i & 1) == 1 && otherInfo.Depth[0, 0])
                                            {
                                                info.Depth[0, 2] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                        }
                                        if (j - 1 >= 0)
                                        {
                                            otherInfo = world[i + 1, j - 1, k];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.YMinus && otherInfo.NormalDirection == NormalDirectionT.YPlus && otherInfo.Depth[1, 2])
                                            {
                                                info.Depth[0, 2] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                        }
                                        if (j + 1 < world.GetLength(1))
                                        {
                                            otherInfo = world[i + 1, j + 1, k];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.YMinus && otherInfo.NormalDirection == NormalDirectionT.YPlus && otherInfo.Depth[1, 0])
                                            {
                                                info.Depth[0, 2] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                        }
                                        if (k - 1 >= 0)
                                        {
                                            otherInfo = world[i + 1, j, k - 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.ZMinus && otherInfo.NormalDirection == NormalDirectionT.ZPlus && otherInfo.Depth[2, 2])
                                            {
                                                info.Depth[0, 2] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                        }
                                        if (k + 1 < world.GetLength(2))
                                        {
                                            otherInfo = world[i + 1, j, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.ZMinus && otherInfo.NormalDirection == NormalDirectionT.ZPlus && otherInfo.Depth[2, 0])
                                            {
                                                info.Depth[0, 2] = false;
                                                info.Depth[0, 1] = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (info.NormalDirection == NormalDirectionT.ZMinus || info.NormalDirection == NormalDirectionT.ZPlus)
                        {
                            // Same rule along Z using k parity: slot 0 at even k against k - 1,
                            // and slot 2 at odd k against k + 1.
                            if (info.Depth[2, 0])
                            {
                                if ((k & 1) == 0)
                                {
                                    if (k - 1 >= 0)
                                    {
                                        WorldInfo otherInfo = world[i, j, k - 1];
                                        if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection != NormalDirectionT.ZMinus && otherInfo.NormalDirection != NormalDirectionT.ZPlus)
                                        {
                                            info.Depth[2, 0] = false;
                                            info.Depth[2, 1] = true;
                                        }
                                        if (i + 1 < world.GetLength(0))
                                        {
                                            otherInfo = world[i + 1, j, k - 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.XMinus && otherInfo.NormalDirection == NormalDirectionT.XPlus && otherInfo.Depth[0, 0])
                                            {
                                                info.Depth[2, 0] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                        }
                                        if (j + 1 < world.GetLength(1))
                                        {
                                            otherInfo = world[i, j + 1, k - 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.YMinus && otherInfo.NormalDirection == NormalDirectionT.YPlus && otherInfo.Depth[1, 0])
                                            {
                                                info.Depth[2, 0] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (info.Depth[2, 2])
                            {
                                if ((k & 1) == 1)
                                {
                                    if (k + 1 < world.GetLength(2))
                                    {
                                        WorldInfo otherInfo = world[i, j, k + 1];
                                        if (otherInfo != null && otherInfo.state == WorldStateT.Surface)
                                        {
                                            if (otherInfo.NormalDirection != NormalDirectionT.ZMinus && otherInfo.NormalDirection != NormalDirectionT.ZPlus)
                                            {
                                                info.Depth[2, 2] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                            else if ((k & 1) == 1 && otherInfo.Depth[2, 0])
                                            {
                                                info.Depth[2, 2] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                        }
                                        if (i - 1 >= 0)
                                        {
                                            otherInfo = world[i - 1, j, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.XMinus && otherInfo.NormalDirection == NormalDirectionT.XPlus && otherInfo.Depth[0, 2])
                                            {
                                                info.Depth[2, 2] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                        }
                                        if (i + 1 < world.GetLength(0))
                                        {
                                            otherInfo = world[i + 1, j, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.XMinus && otherInfo.NormalDirection == NormalDirectionT.XPlus && otherInfo.Depth[0, 0])
                                            {
                                                info.Depth[2, 2] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                        }
                                        if (j - 1 >= 0)
                                        {
                                            otherInfo = world[i, j - 1, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.YMinus && otherInfo.NormalDirection == NormalDirectionT.YPlus && otherInfo.Depth[1, 2])
                                            {
                                                info.Depth[2, 2] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                        }
                                        if (j + 1 < world.GetLength(1))
                                        {
                                            otherInfo = world[i, j + 1, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.YMinus && otherInfo.NormalDirection == NormalDirectionT.YPlus && otherInfo.Depth[1, 0])
                                            {
                                                info.Depth[2, 2] = false;
                                                info.Depth[2, 1] = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (info.NormalDirection == NormalDirectionT.YMinus || info.NormalDirection == NormalDirectionT.YPlus)
                        {
                            // Same rule along Y using j parity: slot 0 at even j against j - 1,
                            // and slot 2 at odd j against j + 1.
                            if (info.Depth[1, 0])
                            {
                                if ((j & 1) == 0)
                                {
                                    if (j - 1 >= 0)
                                    {
                                        WorldInfo otherInfo = world[i, j - 1, k];
                                        if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection != NormalDirectionT.YMinus && otherInfo.NormalDirection != NormalDirectionT.YPlus)
                                        {
                                            info.Depth[1, 0] = false;
                                            info.Depth[1, 1] = true;
                                        }
                                        if (i + 1 < world.GetLength(0))
                                        {
                                            otherInfo = world[i + 1, j - 1, k];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.XMinus && otherInfo.NormalDirection == NormalDirectionT.XPlus && otherInfo.Depth[0, 0])
                                            {
                                                info.Depth[1, 0] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                        }
                                        if (k + 1 < world.GetLength(2))
                                        {
                                            otherInfo = world[i, j - 1, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.ZMinus && otherInfo.NormalDirection == NormalDirectionT.ZPlus && otherInfo.Depth[2, 0])
                                            {
                                                info.Depth[1, 0] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (info.Depth[1, 2])
                            {
                                if ((j & 1) == 1)
                                {
                                    if (j + 1 < world.GetLength(1))
                                    {
                                        WorldInfo otherInfo = world[i, j + 1, k];
                                        if (otherInfo != null && otherInfo.state == WorldStateT.Surface)
                                        {
                                            if (otherInfo.NormalDirection != NormalDirectionT.YMinus && otherInfo.NormalDirection != NormalDirectionT.YPlus)
                                            {
                                                info.Depth[1, 2] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                            else if ((j & 1) == 1 && otherInfo.Depth[1, 0])
                                            {
                                                info.Depth[1, 2] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                        }
                                        if (i - 1 >= 0)
                                        {
                                            otherInfo = world[i - 1, j + 1, k];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.XMinus && otherInfo.NormalDirection == NormalDirectionT.XPlus && otherInfo.Depth[0, 2])
                                            {
                                                info.Depth[1, 2] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                        }
                                        if (i + 1 < world.GetLength(0))
                                        {
                                            otherInfo = world[i + 1, j + 1, k];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.XMinus && otherInfo.NormalDirection == NormalDirectionT.XPlus && otherInfo.Depth[0, 0])
                                            {
                                                info.Depth[1, 2] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                        }
                                        if (k - 1 >= 0)
                                        {
                                            otherInfo = world[i, j + 1, k - 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.ZMinus && otherInfo.NormalDirection == NormalDirectionT.ZPlus && otherInfo.Depth[2, 2])
                                            {
                                                info.Depth[1, 2] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                        }
                                        if (k + 1 < world.GetLength(2))
                                        {
                                            otherInfo = world[i, j + 1, k + 1];
                                            if (otherInfo != null && otherInfo.state == WorldStateT.Surface && otherInfo.NormalDirection == NormalDirectionT.ZMinus && otherInfo.NormalDirection == NormalDirectionT.ZPlus && otherInfo.Depth[2, 0])
                                            {
                                                info.Depth[1, 2] = false;
                                                info.Depth[1, 1] = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        {
            List<Matrix4x4> tmpMatrixList;
            for (int j = 0; j < world.GetLength(1); j++)
            {
                for (int i = 0; i < world.GetLength(0); i++)
                {
                    for (int k = 0; k < world.GetLength(2); k++)
                    {
                        WorldInfo info = world[i, j, k];
                        if (info == null || info.state != WorldStateT.Surface)
                            continue;

                        // Runs whether or not the first pass ran. Each returned matrix becomes one
                        // part, so a cell may yield zero or several parts.
                        tmpMatrixList = Import3DModel.GetTransformFor(info, i, j, k);
                        for (int l = 0; l < tmpMatrixList.Count; l++)
                        {
                            // Every part here uses the same part file and colour code 15.
                            LDrawPart part = new LDrawPart("3024.dat");
                            part.ColorCode = 15;
                            part.TransformMatrix = tmpMatrixList[l];
                            BelleMex.Instance.addBrick(part);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stud-up variant: one unrotated part per surface cell, with no neighbour checks.
    /// </summary>
    private void HandleImportObjToGameWorld_StudUp(WorldInfo[,,] world)
    {
        for (int j = 0; j < world.GetLength(1); j++)
        {
            for (int i = 0; i < world.GetLength(0); i++)
            {
                for (int k = 0; k < world.GetLength(2); k++)
                {
                    WorldInfo info = world[i, j, k];
                    if (info == null || info.state != WorldStateT.Surface)
                        continue;
                    LDrawPart part = new LDrawPart("3005.dat");
                    part.ColorCode = 15;
                    // Cells sit 20 units apart on X and Z and 24 apart on Y, with Y negated as j
                    // grows. Example: cell (2, 3, 1) goes to (40, -72, 20).
                    part.TransformMatrix = Matrix4x4.TRS(new Vector3(i * 20, j * -24, k * 20), Quaternion.identity, Vector3.one);

                    BelleMex.Instance.addBrick(part);
                }
            }
        }
    }
}
