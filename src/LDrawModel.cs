using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// One part file or one (sub)model of a model file: its header (file name, name, description,
/// author), its steps, and the meshes built from its primitives. A library part is one step
/// holding every line of the file.
/// </summary>
public class LDrawModel
{
	public delegate void VoidDelegate();

	public bool useLOD1;

	public bool isOptimized;

	public bool forcedMeshSmooth;

	public bool isNullModel;

	public bool isDividedModel;

	public string ldrawModelName;

	public LDrawModel.VoidDelegate onModified;

	public LDrawModel.VoidDelegate onRenamed;

	public List<EventDelegate> onMeshModified = new List<EventDelegate>();

	public List<EventDelegate> onMetaInfoModified = new List<EventDelegate>();

	public List<EventDelegate> onPriceInfoModified = new List<EventDelegate>();

	public List<EventDelegate> onStepIndexModified = new List<EventDelegate>();

	// Flat mesh data built by optimize; the uv arrays of faces hold vertex normals.
	public Vector3[] m_vertexArray_face;

	public int[] m_indexArray_face;

	public Vector3[] m_uvArray_face;

	public Vector2[] m_textureUVArray_face;

	public Vector3[] m_vertexArray_coloredface;

	public int[] m_indexArray_coloredface;

	public Vector3[] m_uvArray_coloredface;

	public int[] m_colorArray_coloredface;

	public Vector3[] m_vertexArray_edge;

	public int[] m_indexArray_edge;

	public Mesh meshForFace;

	public Mesh meshForColoredFace;

	public Mesh meshForEdge;

	public Mesh meshForCollider;

	/// <summary>
	/// Parts whose vertices are kept apart from the merged mesh; null when there are none.
	/// </summary>
	public List<LDrawPart> subPartsForDividingVertex;

	private List<LDrawStep> steps;

	private List<LDrawPart> assignedParts;

	private string fileName;

	private string modelName;

	private string description;

	private string author;

	private bool isSubModel;

	private bool hasBounds;

	private Bounds bounds;

	private bool isValidStepIndex;

	private List<IConnectivity> connectivityList;

	private List<ICollider> colliderList;

	public LDrawModel()
	{
		this.steps = new List<LDrawStep>();
		this.assignedParts = new List<LDrawPart>();
		this.ModelType = LDrawPathLibrary.PathType.None;
	}

	/// <summary>
	/// A copy of original whose steps hold copies of its parts; the submodels they place are shared.
	/// The copy is not added to targetFile, but takes a name that is free there.
	/// </summary>
	public LDrawModel(LDrawFile targetFile, LDrawModel original) : this()
	{
		this.fileName = original.fileName;
		this.modelName = original.modelName;
		this.description = original.description;
		this.author = original.author;
		this.ldrawModelName = original.ldrawModelName;
		this.isSubModel = original.isSubModel;
		this.useLOD1 = original.useLOD1;
		this.ModelType = original.ModelType;
		this.OriginalFilename = original.OriginalFilename;
		this.IsCustomModelInIO = original.IsCustomModelInIO;
		this.IsModelForGeneratedMesh = original.IsModelForGeneratedMesh;
		this.IsModelForGeneratedString = original.IsModelForGeneratedString;
		this.IsParsed = original.IsParsed;
		if (original.ControlPointPositionForFlexiblePart != null)
		{
			this.ControlPointPositionForFlexiblePart = new List<Vector3>(original.ControlPointPositionForFlexiblePart);
		}
		if (original.connectivityList != null)
		{
			this.connectivityList = new List<IConnectivity>(original.connectivityList);
		}
		if (original.colliderList != null)
		{
			this.colliderList = new List<ICollider>(original.colliderList);
		}
		// A generated mesh exists only as its mesh; other models build theirs from their steps.
		if (this.IsModelForGeneratedMesh || this.IsModelForGeneratedString)
		{
			this.meshForFace = original.meshForFace;
		}
		foreach (LDrawStep step in original.steps)
		{
			LDrawStep copy = new LDrawStep(step);
			copy.ParentModel = this;
			this.steps.Add(copy);
		}
		// In a file that already has the name, the copy is named "<name> Copy" (then "Copy 2", ...).
		if (targetFile != null && this.fileName != null && !targetFile.isNewSubModel(this))
		{
			this.fileName = this.modelName = this.description = targetFile.newSubModelName(this.modelName ?? this.fileName);
		}
	}

	#region Header

	public string FileName
	{
		get
		{
			return this.fileName;
		}
		set
		{
			this.fileName = value;
		}
	}

	public string ModelName
	{
		get
		{
			return this.modelName;
		}
		set
		{
			this.modelName = value;
		}
	}

	/// <summary>
	/// ModelName without its extension: "car.ldr" reads "car". Setting it keeps the old extension.
	/// </summary>
	public string ModelNameWOExt
	{
		get
		{
			if (this.modelName == null)
			{
				return null;
			}
			int dot = this.modelName.LastIndexOf('.');
			return (dot > 0) ? this.modelName.Substring(0, dot) : this.modelName;
		}
		set
		{
			string ext = string.Empty;
			if (this.modelName != null)
			{
				int dot = this.modelName.LastIndexOf('.');
				if (dot > 0)
				{
					ext = this.modelName.Substring(dot);
				}
			}
			this.modelName = value + ext;
		}
	}

	public string Description
	{
		get
		{
			return this.description;
		}
		set
		{
			this.description = value;
		}
	}

	public string DescriptionLowerCase
	{
		get
		{
			return (this.description == null) ? string.Empty : this.description.ToLower();
		}
	}

	public string Author
	{
		get
		{
			return this.author;
		}
		set
		{
			this.author = value;
		}
	}

	/// <summary>
	/// The library part this model was made from, for flexible and assembly copies.
	/// </summary>
	public string OriginalFilename
	{
		get;
		set;
	}

	public LDrawPathLibrary.PathType ModelType
	{
		get;
		set;
	}

	public bool IsCustomModelInIO
	{
		get;
		set;
	}

	public bool IsParsed
	{
		get;
		set;
	}

	public bool IsModelForGeneratedMesh
	{
		get;
		set;
	}

	public bool IsModelForGeneratedString
	{
		get;
		set;
	}

	public bool IsLocked
	{
		get;
		set;
	}

	/// <summary>
	/// Item number shown for the part instead of the model name, when one is set.
	/// </summary>
	public string CustomBLItemNo
	{
		get;
		set;
	}

	/// <summary>
	/// Selection goes on to the part under the pointer inside this model (set for chains).
	/// </summary>
	public bool IsUsingSubBrickControl
	{
		get;
		set;
	}

	/// <summary>
	/// Mark set by walks over nested submodels, so each model is visited once.
	/// </summary>
	public bool IsValidAssignPart
	{
		get;
		set;
	}

	/// <summary>
	/// Control points of a flexible part's path, in the model's space.
	/// </summary>
	public List<Vector3> ControlPointPositionForFlexiblePart
	{
		get;
		set;
	}

	public LDrawTextureAtlas Atlas
	{
		get;
		set;
	}

	/// <summary>
	/// The catalog entry for this model's part, looked up by the original part for copies.
	/// </summary>
	public PartInfo PartInfo
	{
		get
		{
			string name = string.IsNullOrEmpty(this.OriginalFilename) ? this.fileName : this.OriginalFilename;
			if (name == null)
			{
				return null;
			}
			return PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(name);
		}
	}

	#endregion

	#region Kind

	/// <summary>
	/// True for every model read from or made in a model file, as opposed to library parts.
	/// </summary>
	public bool IsSubModel
	{
		get
		{
			return this.isSubModel;
		}
		set
		{
			this.isSubModel = value;
		}
	}

	public bool IsFlexibleBrick
	{
		get
		{
			PartInfo partInfo = this.PartInfo;
			return partInfo != null && partInfo.isFlexible;
		}
	}

	public bool IsModifiedFlexibleOrAssemblyBrick
	{
		get
		{
			if (!this.isSubModel || string.IsNullOrEmpty(this.OriginalFilename))
			{
				return false;
			}
			PartInfo partInfo = this.PartInfo;
			return partInfo != null && (partInfo.isFlexible || partInfo.isAssembly);
		}
	}

	/// <summary>
	/// A flexible part's own copy, bent in the model.
	/// </summary>
	public bool IsFlexedFlexibleBrick
	{
		get
		{
			if (!this.isSubModel || string.IsNullOrEmpty(this.OriginalFilename))
			{
				return false;
			}
			PartInfo partInfo = this.PartInfo;
			return partInfo != null && partInfo.isFlexible;
		}
	}

	public bool IsModifiedAssemblyBrick
	{
		get
		{
			if (!this.isSubModel || string.IsNullOrEmpty(this.OriginalFilename))
			{
				return false;
			}
			PartInfo partInfo = this.PartInfo;
			return partInfo != null && partInfo.isAssembly;
		}
	}

	/// <summary>
	/// A submodel the user made or loaded: not a flexible or assembly copy nor a generated mesh.
	/// </summary>
	public bool IsUserLevelSubModel
	{
		get
		{
			return this.isSubModel && !this.IsModifiedFlexibleOrAssemblyBrick && !this.IsModelForGeneratedMesh && !this.IsModelForGeneratedString;
		}
	}

	public bool IsUserLevelSubModelOrAssembly()
	{
		return this.IsUserLevelSubModel || this.IsModifiedAssemblyBrick;
	}

	/// <summary>
	/// Written into the model file as a model of its own.
	/// </summary>
	public bool IsSavedAsSubModel
	{
		get
		{
			return this.isSubModel;
		}
	}

	/// <summary>
	/// Drawn part by part rather than as one merged mesh.
	/// </summary>
	public bool IsRenderedAsSubModel
	{
		get
		{
			return this.isSubModel && !this.IsModelForGeneratedMesh && !this.IsModelForGeneratedString;
		}
	}

	public bool IsBLItem
	{
		get
		{
			PartInfo partInfo = this.PartInfo;
			return partInfo != null && !string.IsNullOrEmpty(partInfo.blItemNo);
		}
	}

	public bool IsOptimized
	{
		get
		{
			return this.isOptimized;
		}
	}

	/// <summary>
	/// True when every part of the model, nested ones included, has its model.
	/// </summary>
	public bool IsFullyLoaded
	{
		get
		{
			foreach (LDrawPart part in this.SubLDrawPartsList)
			{
				if (part.Model == null)
				{
					return false;
				}
				if (part.Model.IsSubModel && part.Model != this && !part.Model.IsFullyLoaded)
				{
					return false;
				}
			}
			return true;
		}
	}

	public bool IsFullyLoadedWithMetaInfo
	{
		get
		{
			return this.IsFullyLoaded;
		}
	}

	/// <summary>
	/// IsFullyLoaded, and the model's colliders and connectivity read (a part is drawn with them).
	/// </summary>
	public bool IsFullyLoadedWithPhysicalInfo
	{
		get
		{
			return this.IsFullyLoaded && ColliderLibrary.Instance.isColliderForModelLoaded(this.FileName) && ConnectivityLibrary.Instance.isConnectivityForModelLoaded(this.FileName);
		}
	}

	/// <summary>
	/// Counts the parts of the model whose models are loaded against all of them, nested ones
	/// included.
	/// </summary>
	public void GetLoadProgress(out int loadedCount, out int totalCount)
	{
		loadedCount = 0;
		totalCount = 0;
		foreach (LDrawPart part in this.SubLDrawPartsList)
		{
			totalCount++;
			if (part.Model != null)
			{
				loadedCount++;
				if (part.Model.IsSubModel && part.Model != this)
				{
					int subLoaded;
					int subTotal;
					part.Model.GetLoadProgress(out subLoaded, out subTotal);
					loadedCount += subLoaded;
					totalCount += subTotal;
				}
			}
		}
	}

	#endregion

	#region Parts

	public List<LDrawStep> Steps
	{
		get
		{
			return this.steps;
		}
	}

	public LDrawStep LastStep
	{
		get
		{
			if (this.steps.Count == 0)
			{
				return null;
			}
			return this.steps[this.steps.Count - 1];
		}
	}

	/// <summary>
	/// Every part placed directly in this model, in step order.
	/// </summary>
	public List<LDrawPart> SubLDrawPartsList
	{
		get
		{
			List<LDrawPart> list = new List<LDrawPart>();
			foreach (LDrawStep step in this.steps)
			{
				foreach (LDrawPrimitive primitive in step.SubPrimitives)
				{
					LDrawPart part = primitive as LDrawPart;
					if (part != null)
					{
						list.Add(part);
					}
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Every part in this model and in the submodels it places, each once.
	/// </summary>
	public HashSet<LDrawPart> RecursiveSubLDrawPartsSet
	{
		get
		{
			HashSet<LDrawPart> set = new HashSet<LDrawPart>();
			this.collectRecursiveSubParts(set, new HashSet<LDrawModel>());
			return set;
		}
	}

	private void collectRecursiveSubParts(HashSet<LDrawPart> set, HashSet<LDrawModel> visited)
	{
		if (!visited.Add(this))
		{
			return;
		}
		foreach (LDrawPart part in this.SubLDrawPartsList)
		{
			set.Add(part);
			if (part.Model != null && part.Model.IsSubModel)
			{
				part.Model.collectRecursiveSubParts(set, visited);
			}
		}
	}

	/// <summary>
	/// Number of parts, counting the parts inside user-level submodels instead of the submodel.
	/// </summary>
	public int TotalBricks
	{
		get
		{
			int count = 0;
			foreach (LDrawPart part in this.SubLDrawPartsList)
			{
				if (part.Model != null && part.Model.IsUserLevelSubModel && part.Model != this)
				{
					count += part.Model.TotalBricks;
				}
				else
				{
					count++;
				}
			}
			return count;
		}
	}

	public bool HasVisibleParts()
	{
		foreach (LDrawPart part in this.SubLDrawPartsList)
		{
			if (part.IsHided)
			{
				continue;
			}
			if (part.Model != null && part.Model.IsUserLevelSubModel && part.Model != this)
			{
				if (part.Model.HasVisibleParts())
				{
					return true;
				}
				continue;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Parts that place this model: those read from the model file and those added to the world.
	/// Removing a part from the world marks it removed and leaves it here, so undo can put it back.
	/// </summary>
	public List<LDrawPart> AssignedParts
	{
		get
		{
			return this.assignedParts;
		}
	}

	private int countAssignedPartsInWorld()
	{
		int count = 0;
		foreach (LDrawPart part in this.assignedParts)
		{
			if (!part.IsRemoved)
			{
				count++;
			}
		}
		return count;
	}

	public bool IsHaveAssignedPartInWorld
	{
		get
		{
			return this.countAssignedPartsInWorld() > 0;
		}
	}

	public bool IsHaveMoreThanOneAssignedPartInWorld
	{
		get
		{
			return this.countAssignedPartsInWorld() > 1;
		}
	}

	public void assignPart(LDrawPart part)
	{
		if (!this.assignedParts.Contains(part))
		{
			this.assignedParts.Add(part);
		}
	}

	public void deassignePart(LDrawPart part)
	{
		this.assignedParts.Remove(part);
	}

	/// <summary>
	/// The model's connections; empty until the connectivity code fills it from ConnectivityLibrary.
	/// </summary>
	public List<IConnectivity> ConnectivityList
	{
		get
		{
			if (this.connectivityList == null)
			{
				this.connectivityList = new List<IConnectivity>();
			}
			return this.connectivityList;
		}
		set
		{
			this.connectivityList = value;
		}
	}

	/// <summary>
	/// The colliders given to this model, else those ColliderLibrary holds for it (null when it
	/// has none or has not read them yet).
	/// </summary>
	public List<ICollider> ColliderList
	{
		get
		{
			if (this.colliderList != null)
			{
				return this.colliderList;
			}
			return ColliderLibrary.Instance.getColliderForModel(this);
		}
		set
		{
			this.colliderList = value;
		}
	}

	#endregion

	#region Steps

	public bool IsValidStepIndex
	{
		get
		{
			return this.isValidStepIndex;
		}
	}

	public void UpdateStepIndex()
	{
		for (int i = 0; i < this.steps.Count; i++)
		{
			this.steps[i].Index = i;
		}
		this.isValidStepIndex = true;
		EventDelegate.Execute(this.onStepIndexModified);
	}

	public void addStep(LDrawStep step)
	{
		step.ParentModel = this;
		this.steps.Add(step);
		step.Index = this.steps.Count - 1;
		this.notifyStepsChanged();
	}

	public void insertStep(int index, LDrawStep step)
	{
		step.ParentModel = this;
		if (index >= this.steps.Count)
		{
			this.steps.Add(step);
		}
		else
		{
			this.steps.Insert(index, step);
		}
		this.notifyStepsChanged();
	}

	public void removeStep(LDrawStep step)
	{
		this.steps.Remove(step);
		this.notifyStepsChanged();
	}

	private void notifyStepsChanged()
	{
		// Cached step indexes are stale once the list changes, so they are looked up again.
		this.isValidStepIndex = false;
		foreach (LDrawStep step in this.steps)
		{
			step.Index = -1;
		}
		this.hasBounds = false;
		EventDelegate.Execute(this.onStepIndexModified);
	}

	#endregion

	#region Notification

	public void notifyModified()
	{
		this.hasBounds = false;
		if (this.onModified != null)
		{
			this.onModified();
		}
	}

	public void notifyRenamed()
	{
		if (this.onRenamed != null)
		{
			this.onRenamed();
		}
	}

	public void notifyMetaInfoModified()
	{
		EventDelegate.Execute(this.onMetaInfoModified);
	}

	#endregion

	#region Bounds

	/// <summary>
	/// Box around every vertex of the model's primitives and the placed bounds of its parts, in the
	/// model's space. Cached until the model is modified.
	/// </summary>
	public Bounds Bounds
	{
		get
		{
			if (!this.hasBounds)
			{
				this.bounds = this.calculateBounds();
				this.hasBounds = true;
			}
			return this.bounds;
		}
	}

	private Bounds calculateBounds()
	{
		bool started = false;
		Bounds result = new Bounds(Vector3.zero, Vector3.zero);
		foreach (LDrawStep step in this.steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				Vector3[] points = null;
				LDrawPart part = primitive as LDrawPart;
				if (part != null)
				{
					if (part.Model == null || part.Model == this)
					{
						continue;
					}
					points = part.getBoundsVertices();
				}
				else if (!(primitive is LDrawComment))
				{
					points = primitive.Vertices;
				}
				if (points == null)
				{
					continue;
				}
				for (int i = 0; i < points.Length; i++)
				{
					if (!started)
					{
						result = new Bounds(points[i], Vector3.zero);
						started = true;
					}
					else
					{
						result.Encapsulate(points[i]);
					}
				}
			}
		}
		return result;
	}

	#endregion

	#region Parsing

	/// <summary>
	/// The model that starts at range.StartIndex: it runs up to the line before the next "0 FILE"
	/// (or through a "0 NOFILE" and the blank lines after it), or to the end of range.
	/// </summary>
	public static Range getRangeOfModel(string[] lines, Range range)
	{
		int startIndex = range.StartIndex;
		int endIndex = range.EndIndex;
		bool seenContent = false;
		for (int i = startIndex; i <= range.EndIndex; i++)
		{
			string line = lines[i].Trim();
			if (LDrawModel.isFileLine(line))
			{
				if (seenContent)
				{
					endIndex = i - 1;
					break;
				}
			}
			else if (line.StartsWith("0 NOFILE"))
			{
				// Blank lines after the terminator stay with this model, so they do not start one.
				endIndex = i;
				while (endIndex < range.EndIndex && lines[endIndex + 1].Trim().Length == 0)
				{
					endIndex++;
				}
				break;
			}
			if (line.Length > 0)
			{
				seenContent = true;
			}
		}
		return new Range(startIndex, endIndex - startIndex + 1);
	}

	private static bool isFileLine(string line)
	{
		return line.StartsWith("0 FILE ") || line.Equals("0 FILE");
	}

	private static string metaValue(string line, string key)
	{
		return line.Substring(key.Length).Trim();
	}

	public void initHeaderWithLines(string[] lines)
	{
		this.initHeaderWithLines(lines, new Range(0, lines.Length));
	}

	/// <summary>
	/// Reads the header lines before the first drawing line: "0 FILE name", the description (the
	/// first line when it is a plain comment), "0 Name: name" and "0 Author: name". The file name falls back to the
	/// Name: line, and the model name to the file name.
	/// </summary>
	public void initHeaderWithLines(string[] lines, Range range)
	{
		string nameLine = null;
		// The description is the model's first line, after its "0 FILE" line if it has one.
		bool isFirstLine = true;
		for (int i = range.StartIndex; i <= range.EndIndex && i < lines.Length; i++)
		{
			// Text read from an archive entry starts with the byte-order mark that its UTF-8 writer put there.
			string line = lines[i].Trim().TrimStart('\uFEFF').Replace("\t", " ");
			while (line.Contains("  "))
			{
				line = line.Replace("  ", " ");
			}
			if (line.Length == 0)
			{
				continue;
			}
			if (!line.StartsWith("0"))
			{
				break;
			}
			if (LDrawModel.isFileLine(line))
			{
				this.fileName = LDrawModel.metaValue(line, "0 FILE");
			}
			else if (line.StartsWith("0 Name:"))
			{
				nameLine = LDrawModel.metaValue(line, "0 Name:");
			}
			else if (line.StartsWith("0 Author:"))
			{
				this.author = LDrawModel.metaValue(line, "0 Author:");
			}
			else if (line.StartsWith("0 STEP") || line.StartsWith("0 ROTSTEP"))
			{
				break;
			}
			else if (isFirstLine && this.description == null && line.Length > 2 && !line.StartsWith("0 !") && !line.StartsWith("0 //") && !line.StartsWith("0 BFC") && !line.StartsWith("0 STUDIO") && !line.StartsWith("0 PE_"))
			{
				// Taken from the line as written, so runs of spaces ("Brick  2 x  4") stay.
				this.description = lines[i].Trim().Substring(2).Trim();
			}
			if (!LDrawModel.isFileLine(line))
			{
				isFirstLine = false;
			}
		}
		if (nameLine != null)
		{
			this.ldrawModelName = nameLine.Replace("\\", "/");
		}
		if (string.IsNullOrEmpty(this.fileName))
		{
			this.fileName = nameLine;
		}
		if (this.ldrawModelName == null)
		{
			this.ldrawModelName = this.fileName;
		}
		if (string.IsNullOrEmpty(this.modelName))
		{
			this.modelName = this.fileName;
		}
	}

	public bool initWithLines(string[] lines)
	{
		return this.initWithLines(lines, new Range(0, lines.Length));
	}

	/// <summary>
	/// Reads the header, then one step per "0 STEP" or "0 ROTSTEP" section. Trailing lines without a
	/// terminator make a last step only when they draw something. Returns false when a line is not
	/// LDraw.
	/// </summary>
	public bool initWithLines(string[] lines, Range range)
	{
		return this.initWithLines(lines, range, true);
	}

	public bool initWithLines(string[] lines, Range range, bool withCache)
	{
		if (range == null || range.Length <= 0)
		{
			return false;
		}
		this.initHeaderWithLines(lines, range);
		this.steps.Clear();
		bool result = true;
		int pos = range.StartIndex;
		while (pos <= range.EndIndex)
		{
			Range stepRange = LDrawStep.getRangeOfStep(lines, new Range(pos, range.EndIndex - pos + 1));
			if (stepRange == null)
			{
				break;
			}
			LDrawStep step = new LDrawStep();
			step.useLOD1 = this.useLOD1;
			step.ParentModel = this;
			if (!step.initWithLines(lines, stepRange, withCache))
			{
				result = false;
			}
			bool terminated = stepRange.EndIndex < range.EndIndex || LDrawModel.isStepTerminator(lines[stepRange.EndIndex]);
			if (terminated || step.SubPrimitives.Count > 0 || this.steps.Count == 0)
			{
				this.steps.Add(step);
			}
			pos = stepRange.EndIndex + 1;
		}
		this.UpdateStepIndex();
		this.IsParsed = true;
		this.hasBounds = false;
		return result;
	}

	private static bool isStepTerminator(string line)
	{
		string text = line.Trim();
		while (text.Contains("  "))
		{
			text = text.Replace("  ", " ");
		}
		return text.StartsWith("0 STEP") || text.StartsWith("0 ROTSTEP");
	}

	#endregion

	#region Writing

	public string write(bool withBLId)
	{
		return this.write(withBLId, null);
	}

	public string write(bool withBLId, Dictionary<string, string> nameConversionDic)
	{
		StringBuilder stringBuilder = new StringBuilder();
		this.writeToBuilder(withBLId, stringBuilder, true, nameConversionDic);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// The model inside a "0 FILE" section, for files holding more than one model.
	/// </summary>
	public void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
	{
		string name = this.fileName;
		string converted;
		if (nameConversionDic != null && name != null && nameConversionDic.TryGetValue(name.ToLower(), out converted))
		{
			name = converted;
		}
		stringBuilder.AppendFormat("0 FILE {0}\r\n", name);
		this.writeModelToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
	}

	public string writeModel(bool withBLId)
	{
		StringBuilder stringBuilder = new StringBuilder();
		this.writeModelToBuilder(withBLId, stringBuilder, true, null);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Header lines, then every step; each step ends with its STEP or ROTSTEP line.
	/// </summary>
	public void writeModelToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
	{
		string name = (this.ldrawModelName != null && !this.isSubModel) ? this.ldrawModelName : this.fileName;
		string converted;
		if (nameConversionDic != null && name != null && nameConversionDic.TryGetValue(name.ToLower(), out converted))
		{
			name = converted;
		}
		stringBuilder.AppendFormat("0 {0}\r\n", this.description ?? this.modelName ?? name);
		stringBuilder.AppendFormat("0 Name: {0}\r\n", name);
		stringBuilder.AppendFormat("0 Author: {0}\r\n", this.author ?? string.Empty);
		foreach (LDrawStep step in this.steps)
		{
			step.writeWithStepCommand(true, withBLId, stringBuilder, oldVersion, nameConversionDic);
		}
	}

	#endregion

	#region Meshes

	/// <summary>
	/// Builds the flat face, coloured face and edge arrays from the model's primitives and its
	/// parts' arrays, with the decals of its "0 PE_TEX_INFO" lines in one atlas. typeFor3D also
	/// builds the meshes the viewport draws; exporters pass false and read the arrays.
	/// </summary>
	public void optimize(bool useMainPool = true, bool typeFor3D = true)
	{
		LDrawTextureMeshInfo meshInfo = LDrawTextureMeshInfo.CollectModelMeshInfo(this, useMainPool);
		this.Atlas = this.assignTextures(meshInfo, useMainPool);
		meshInfo.ApplyMatrixAndIsInverted(Matrix4x4.identity, false);
		meshInfo.Flatten();
		meshInfo.AssignToModel(this);
		this.meshForFace = null;
		this.meshForColoredFace = null;
		this.meshForEdge = null;
		this.isOptimized = true;
		if (typeFor3D)
		{
			Mesh mesh = this.MeshForFace;
			mesh = this.MeshForColoredFace;
			mesh = this.MeshForEdge;
		}
		EventDelegate.Execute(this.onMeshModified);
	}

	/// <summary>
	/// Reads the decal lines in step order: "0 PE_TEX_PATH" picks the mesh node the next
	/// "0 PE_TEX_INFO" applies to (-1 is the node itself, n its n-th placed part), then the images
	/// go into one atlas and each decal projects its UVs onto its node. Null without decals.
	/// </summary>
	private LDrawTextureAtlas assignTextures(LDrawTextureMeshInfo meshInfo, bool useMainPool)
	{
		List<LDrawTextureInfo> textureInfos = new List<LDrawTextureInfo>();
		List<LDrawTextureMeshInfo> targets = new List<LDrawTextureMeshInfo>();
		List<Matrix4x4> targetMatrices = new List<Matrix4x4>();
		List<bool> targetInversions = new List<bool>();
		int[] path = null;
		foreach (LDrawStep step in this.steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				LDrawComment comment = primitive as LDrawComment;
				if (comment == null)
				{
					continue;
				}
				string line = comment.StrValue;
				if (line.StartsWith(LDrawTextureInfo.PE_TEX_PATH))
				{
					path = LDrawTextureInfo.ParsePath(line);
				}
				else if (line.StartsWith(LDrawTextureInfo.PE_TEX_INFO))
				{
					LDrawTextureMeshInfo target = meshInfo;
					Matrix4x4 matrix = Matrix4x4.identity;
					bool inverted = false;
					if (path != null)
					{
						foreach (int index in path)
						{
							if (index < 0 || target == null)
							{
								continue;
							}
							target = (index < target.childList.Count) ? target.childList[index] : null;
							if (target != null)
							{
								matrix = matrix * target.matrix;
								inverted = inverted != target.isInverted;
							}
						}
					}
					path = null;
					if (target == null)
					{
						continue;
					}
					textureInfos.Add(LDrawTextureInfo.Create(line));
					targets.Add(target);
					targetMatrices.Add(matrix);
					targetInversions.Add(inverted);
				}
			}
		}
		if (textureInfos.Count == 0)
		{
			return null;
		}
		LDrawTextureAtlas atlas = LDrawTextureAtlas.Create(textureInfos);
		if (atlas == null)
		{
			return null;
		}
		HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet = new HashSet<LDrawTextureMeshInfo>();
		for (int i = 0; i < textureInfos.Count; i++)
		{
			textureInfos[i].InitMatrixWithTargetPartMatrix(targetMatrices[i]);
			textureInfos[i].AssignUVToMeshInfo(targets[i], targetInversions[i], textureAssignedUVMappedMeshInfoSet, useMainPool);
		}
		return atlas;
	}

	public Mesh MeshForFace
	{
		get
		{
			if (this.meshForFace == null && this.m_vertexArray_face != null && this.m_vertexArray_face.Length > 0)
			{
				Mesh mesh = new Mesh();
				mesh.vertices = this.m_vertexArray_face;
				if (this.m_uvArray_face != null)
				{
					mesh.normals = this.m_uvArray_face;
				}
				// Decal coordinates into the atlas go in the second UV set.
				if (this.Atlas != null && this.m_textureUVArray_face != null)
				{
					mesh.uv2 = this.m_textureUVArray_face;
				}
				mesh.triangles = this.m_indexArray_face;
				mesh.RecalculateBounds();
				this.meshForFace = mesh;
			}
			return this.meshForFace;
		}
	}

	public Mesh MeshForColoredFace
	{
		get
		{
			if (this.meshForColoredFace == null && this.m_vertexArray_coloredface != null && this.m_vertexArray_coloredface.Length > 0)
			{
				Mesh mesh = new Mesh();
				mesh.vertices = this.m_vertexArray_coloredface;
				if (this.m_uvArray_coloredface != null)
				{
					mesh.normals = this.m_uvArray_coloredface;
				}
				if (this.m_colorArray_coloredface != null)
				{
					Color[] colors = new Color[this.m_colorArray_coloredface.Length];
					for (int i = 0; i < colors.Length; i++)
					{
						colors[i] = ColorLibrary.Instance.GetColorForLDrawCode(this.m_colorArray_coloredface[i]);
					}
					mesh.colors = colors;
				}
				mesh.triangles = this.m_indexArray_coloredface;
				mesh.RecalculateBounds();
				this.meshForColoredFace = mesh;
			}
			return this.meshForColoredFace;
		}
	}

	public Mesh MeshForEdge
	{
		get
		{
			if (this.meshForEdge == null && this.m_vertexArray_edge != null && this.m_vertexArray_edge.Length > 0)
			{
				Mesh mesh = new Mesh();
				mesh.vertices = this.m_vertexArray_edge;
				mesh.SetIndices(this.m_indexArray_edge, MeshTopology.Lines, 0);
				mesh.RecalculateBounds();
				this.meshForEdge = mesh;
			}
			return this.meshForEdge;
		}
	}

	/// <summary>
	/// A generated model (a mesh made in code, such as a string) gets its face mesh as triangle
	/// lines in a step of their own, so writers that read primitives see its geometry. Other
	/// models, and a model that already has the triangles, are left as they are.
	/// </summary>
	public void GenerateTriangleForGeneratedMesh()
	{
		if (!this.IsModelForGeneratedMesh && !this.IsModelForGeneratedString)
		{
			return;
		}
		foreach (LDrawStep existingStep in this.steps)
		{
			foreach (LDrawPrimitive primitive in existingStep.SubPrimitives)
			{
				if (primitive is LDrawTriangle)
				{
					return;
				}
			}
		}
		Mesh mesh = this.MeshForFace;
		if (mesh == null)
		{
			return;
		}
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		LDrawStep step = new LDrawStep();
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i + 2 < triangles.Length; i += 3)
		{
			// The triangle class stores its points in reverse order with z negated, so the line
			// is written that way round.
			Vector3 v0 = vertices[triangles[i + 2]];
			Vector3 v1 = vertices[triangles[i + 1]];
			Vector3 v2 = vertices[triangles[i]];
			stringBuilder.Length = 0;
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "3 16 {0} {1} {2} {3} {4} {5} {6} {7} {8}", v0.x, v0.y, -v0.z, v1.x, v1.y, -v1.z, v2.x, v2.y, -v2.z);
			LDrawTriangle triangle = new LDrawTriangle();
			triangle.initWithLine(stringBuilder.ToString());
			step.addSubPrimitive(triangle, false);
		}
		this.addStep(step);
	}

	/// <summary>
	/// Hook for a placed stud primitive before its arrays are merged into this primitive model;
	/// the parts keep the colour they were given.
	/// </summary>
	public void AdjustStudColor(LDrawPart part)
	{
	}

	#endregion
}
