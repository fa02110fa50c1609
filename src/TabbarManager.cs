/*
 * Keeps a single process-wide store of per-tab state for opened LDraw files: step-list collapsing
 * history per file, hidden parts per model, POV export folders per file, and the list of tabbed
 * files. Most members act on currentOpeningLDrawFile, which callers assign; while it is null,
 * queries return null, 0 or an empty list and registrations do nothing. A hidden part is recorded
 * under the model of the step that contains it, then recursively under the parent model of each
 * part in that model's AssignedParts. Removal walks the same chain.
 */
using System.Collections.Generic;

public class TabbarManager
{
	private static object syncRoot = new object();
	private static TabbarManager _instance;

	private BelleMex belleMex;
	public LDrawFile currentOpeningLDrawFile;

	public Dictionary<LDrawFile, CollapsingInfoSet> tabbedLDrawFileStepListCollapsingHistory = new Dictionary<LDrawFile, CollapsingInfoSet>();
	public Dictionary<LDrawModel, HashSet<LDrawPart>> tabbedHiddenSet = new Dictionary<LDrawModel, HashSet<LDrawPart>> ();
	public Dictionary<LDrawFile, string> tabbedLdrawFileToPovExportDir = new Dictionary<LDrawFile, string>();

	public List<LDrawFile> tabbedLDrawFileList = new List<LDrawFile>();
	
	private TabbarManager()
	{
	}

	/// <summary>
	/// Double-checked locking: the lock is taken only while no instance exists, and the second
	/// check stops two threads from each creating one.
	/// </summary>
	public static TabbarManager Instance
	{
		get
		{
			if (_instance == null)
			{
				lock (syncRoot)
				{
					if (_instance == null)
					{
						_instance = new TabbarManager();
					}
				}
			}

			return _instance;
		}
	}
	
	/// <summary>
	/// Returns null both when no file is current and when the current file has no stored history.
	/// </summary>
	public CollapsingInfoSet StepListCollapsingHistory
	{
		get
		{
			if (currentOpeningLDrawFile == null) { return null; }

			if (tabbedLDrawFileStepListCollapsingHistory.ContainsKey(currentOpeningLDrawFile))
			{
				return tabbedLDrawFileStepListCollapsingHistory[currentOpeningLDrawFile];
			}
			return null;
		}
	}

	public List<LDrawFile> OpenedLDrawFileList
	{
		get
		{
			return tabbedLDrawFileList;
		}
	}

	/// <summary>
	/// On a miss TryGetValue sets dir to null, replacing the empty string assigned first, and the
	/// method returns false.
	/// </summary>
	public bool GetPovExportDir(LDrawFile ldrawFile, out string dir)
	{
		dir = string.Empty;
		if (tabbedLdrawFileToPovExportDir.TryGetValue(ldrawFile, out dir))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public void SetPovExportDir(LDrawFile ldrawFile, string dir)
	{
		tabbedLdrawFileToPovExportDir[ldrawFile] = dir;
	}

	/// <summary>
	/// Stores the step list's collapsing history the first time a file is seen; an existing entry
	/// is never replaced here.
	/// </summary>
	public void saveBelleMexState()
	{
		if (currentOpeningLDrawFile == null) { return; }
		if (StepList.current == null) { return; }
		
		CollapsingInfoSet collapsingInfoSetInHistory;
		if (!tabbedLDrawFileStepListCollapsingHistory.TryGetValue(currentOpeningLDrawFile, out collapsingInfoSetInHistory))
		{
			// 履歴に積まれていない時は、新規作成時なのでそこで履歴を作る
			if (StepList.current != null)
			{
				collapsingInfoSetInHistory = StepList.current.CollapsingHistoryForFile;
			}

			tabbedLDrawFileStepListCollapsingHistory.Add(currentOpeningLDrawFile, collapsingInfoSetInHistory);
		}
	}

	/// <summary>
	/// Counts the hidden parts recorded under the current file's active model, or 0 when there is
	/// none.
	/// </summary>
	public int getNumberOfHiddenParts()
	{
		HashSet<LDrawPart> hiddenParts;
		if (currentOpeningLDrawFile != null
			&& currentOpeningLDrawFile.ActiveModel != null
			&& tabbedHiddenSet.TryGetValue(currentOpeningLDrawFile.ActiveModel, out hiddenParts))
		{
			return hiddenParts.Count;
		}

		return 0;
	}

	/// <summary>
	/// Looks up the first submodel rather than the active model, and on a hit returns the stored
	/// set itself, so changes made through it alter the stored state; on a miss it returns a new
	/// empty list.
	/// </summary>
	public System.Collections.Generic.ICollection<LDrawPart> getHiddenListOfCurrentLDrawFile()
	{
		HashSet<LDrawPart> result;
		if (currentOpeningLDrawFile != null
			&& currentOpeningLDrawFile.SubModels[0] != null
			&& tabbedHiddenSet.TryGetValue(currentOpeningLDrawFile.SubModels[0], out result))
		{
			return result;
		}

		return new List<LDrawPart>();
	}

	public void registerHiddePartOnCurrentLDrawFile(LDrawPart part)
	{
		if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null) { return; }

		if (part.ParentStep != null)
		{
			registerHiddePartTo(part.ParentStep.ParentModel, part);
		}
	}

	/// <summary>
	/// Recurses from the model to the parent model of each part in its AssignedParts, adding the
	/// same part at every level.
	/// </summary>
	private void registerHiddePartTo(LDrawModel model, LDrawPart part)
	{
		if (model == null) { return; }

		HashSet<LDrawPart> partSet;
		if (!tabbedHiddenSet.TryGetValue(model, out partSet))
		{
			partSet = new HashSet<LDrawPart>();
			tabbedHiddenSet.Add(model, partSet);
		}
		partSet.Add(part);
		
		foreach (LDrawPart childPart in model.AssignedParts)
		{
			if (childPart.ParentStep != null)
			{
				registerHiddePartTo(childPart.ParentStep.ParentModel, part);
			}
		}
	}

	public void unregisterHiddenPartOnCurrentLDrawFile(LDrawPart part)
	{
		if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null) { return; }

		if (part.ParentStep != null)
		{
			unregisterHiddenPartFromModel(part.ParentStep.ParentModel, part);
		}
	}

	/// <summary>
	/// Mirrors registerHiddePartTo: removes the part from this model's set if one exists, then
	/// follows the same AssignedParts chain.
	/// </summary>
	private void unregisterHiddenPartFromModel(LDrawModel targetModel, LDrawPart part)
	{
		if (targetModel == null) { return; }

		HashSet<LDrawPart> parts;
		if (tabbedHiddenSet.TryGetValue(targetModel, out parts))
		{
			parts.Remove(part);
		}

		foreach (LDrawPart targetModelPart in targetModel.AssignedParts)
		{
			if (targetModelPart.ParentStep != null)
			{
				unregisterHiddenPartFromModel(targetModelPart.ParentStep.ParentModel, part);
			}
		}
	}
	
	private void unregisterHiddenPartFromModel(LDrawPart part)
	{
		if (part.ParentStep != null)
		{
			unregisterHiddenPartFromModel(part.ParentStep.ParentModel, part);
		}
	}

	public void registerHiddePartOnCurrentLDrawFile(ICollection<LDrawPart> parts)
	{
		if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null) { return; }

		foreach (var part in parts)
		{
			registerHiddePartOnCurrentLDrawFile(part);
		}
	}
	
	/// <summary>
	/// Unlike the registration overload, each part is passed to the private helper, which does not
	/// check the active model again per part.
	/// </summary>
	public void unregisterHiddenPartOnCurrentLDrawFile(ICollection<LDrawPart> parts)
	{
		if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null) { return; }

		foreach (var part in parts)
		{
			unregisterHiddenPartFromModel(part);
		}
	}
	
	/// <summary>
	/// Drops the hidden-part sets for every submodel of the file, for use when its tab goes away.
	/// </summary>
	public void unregisterHiddenParts(LDrawFile file)
	{
		foreach (LDrawModel model in file.SubModels)
		{
			tabbedHiddenSet.Remove(model);
		}
	}
}
