using UnityEngine;

/// <summary>
/// Fixed facts about shortcut commands. Static shortcuts are the fixed keys the shortcut managers
/// add in initStaticShortcut_Window/_Mac; they cannot be rebound and are not saved with the user's
/// map. On the Mac the native menu bar has key equivalents for the file, edit and full-screen
/// commands, so those keys reach the program through the menu and the managers skip them.
/// </summary>
public static class KeyboardShortCutExtenstions
{
	public static bool IsStaticShortcut(this KeyboardShortcutItemT item)
	{
		switch (item)
		{
			case KeyboardShortcutItemT.Escape:
			case KeyboardShortcutItemT.New:
			case KeyboardShortcutItemT.Open:
			case KeyboardShortcutItemT.Save:
			case KeyboardShortcutItemT.SaveAs:
			case KeyboardShortcutItemT.Quit:
			case KeyboardShortcutItemT.Undo:
			case KeyboardShortcutItemT.Redo:
			case KeyboardShortcutItemT.Cut:
			case KeyboardShortcutItemT.Copy:
			case KeyboardShortcutItemT.Delete:
			case KeyboardShortcutItemT.Paste:
			case KeyboardShortcutItemT.EnterFullScreen:
				return true;
			case KeyboardShortcutItemT.Developer_Command_1:
				// fixed on the Mac only; on Windows it is one of the rebindable commands
				return Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;
			default:
				return false;
		}
	}

	public static bool IsHandledBySystemMenubar(this KeyboardShortcutItemT item)
	{
		switch (item)
		{
			case KeyboardShortcutItemT.New:
			case KeyboardShortcutItemT.Open:
			case KeyboardShortcutItemT.Save:
			case KeyboardShortcutItemT.SaveAs:
			case KeyboardShortcutItemT.Quit:
			case KeyboardShortcutItemT.Undo:
			case KeyboardShortcutItemT.Redo:
			case KeyboardShortcutItemT.Cut:
			case KeyboardShortcutItemT.Copy:
			case KeyboardShortcutItemT.Paste:
			case KeyboardShortcutItemT.EnterFullScreen:
				return true;
			default:
				return false;
		}
	}
}
