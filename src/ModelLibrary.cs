using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads part models by name and keeps them: a model file's submodels first, then the custom
/// parts of the loaded archive, then the parts library that LDrawPathLibrary indexes. A name that
/// nothing holds gets an empty model marked isNullModel, so callers waiting for a load go on.
/// </summary>
public class ModelLibrary
{
	/// <summary>
	/// Library modes, compared with LDrawPathLibrary.LibraryMode: from DIRECT on, the models read
	/// are the ones drawn.
	/// </summary>
	public static class eLDrawLibraryMode
	{
		public const int DIRECT = 4;
	}

	private static readonly object syncRoot = new object();

	private static ModelLibrary _instance;

	private Dictionary<string, LDrawModel> loadModelMap;

	private Dictionary<string, LDrawModel> loadModelMap_LOD1;

	private Dictionary<string, LDrawModel> loadedSubModels;

	private Dictionary<string, LDrawModel> loadedCustomLDrawModels;

	public static ModelLibrary Instance
	{
		get
		{
			lock (ModelLibrary.syncRoot)
			{
				if (ModelLibrary._instance == null)
				{
					ModelLibrary._instance = new ModelLibrary();
				}
			}
			return ModelLibrary._instance;
		}
	}

	private ModelLibrary()
	{
		this.loadModelMap = new Dictionary<string, LDrawModel>();
		this.loadModelMap_LOD1 = new Dictionary<string, LDrawModel>();
		this.loadedSubModels = new Dictionary<string, LDrawModel>();
		this.loadedCustomLDrawModels = new Dictionary<string, LDrawModel>();
	}

	/// <summary>
	/// Library models by lowercased name.
	/// </summary>
	public Dictionary<string, LDrawModel> LoadModelMap
	{
		get
		{
			return this.loadModelMap;
		}
	}

	/// <summary>
	/// The loaded file's submodels by lowercased file name.
	/// </summary>
	public Dictionary<string, LDrawModel> LoadedSubModels
	{
		get
		{
			return this.loadedSubModels;
		}
	}

	/// <summary>
	/// Custom parts carried in the loaded archive, by lowercased file name.
	/// </summary>
	public Dictionary<string, LDrawModel> LoadedCustomLDrawModels
	{
		get
		{
			return this.loadedCustomLDrawModels;
		}
		set
		{
			this.loadedCustomLDrawModels = (value != null) ? value : new Dictionary<string, LDrawModel>();
		}
	}

	private static string keyForName(string fileName)
	{
		return LDrawPathLibrary.extractFileNameFromPath(fileName.Replace("\\", "/").Trim()).ToLower();
	}

	/// <summary>
	/// replace puts model in place of one of the same name; otherwise the first one stays.
	/// </summary>
	public void addSubModel(LDrawModel model, bool replace)
	{
		if (model == null || model.FileName == null)
		{
			return;
		}
		string key = model.FileName.ToLower();
		if (replace || !this.loadedSubModels.ContainsKey(key))
		{
			this.loadedSubModels[key] = model;
		}
	}

	/// <summary>
	/// A name is new when no submodel and no library part has it.
	/// </summary>
	public bool isNewFileName(string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			return false;
		}
		string key = fileName.ToLower();
		if (this.loadedSubModels.ContainsKey(key))
		{
			return false;
		}
		if (this.loadedCustomLDrawModels.ContainsKey(key))
		{
			return false;
		}
		return LDrawPathLibrary.Instance.getPartPath(fileName, false) == null;
	}

	private LDrawModel findLoadedModel(string fileName, bool isLOD1)
	{
		if (fileName == null)
		{
			return null;
		}
		string lower = fileName.ToLower();
		LDrawModel model;
		if (this.loadedSubModels.TryGetValue(lower, out model))
		{
			return model;
		}
		string key = ModelLibrary.keyForName(fileName);
		if (this.loadedCustomLDrawModels.TryGetValue(key, out model) || this.loadedCustomLDrawModels.TryGetValue(lower, out model))
		{
			return model;
		}
		Dictionary<string, LDrawModel> map = isLOD1 ? this.loadModelMap_LOD1 : this.loadModelMap;
		lock (ModelLibrary.syncRoot)
		{
			if (map.TryGetValue(key, out model))
			{
				return model;
			}
		}
		return null;
	}

	/// <summary>
	/// The cached model for the name, read on first use.
	/// </summary>
	public LDrawModel getModelForFileName(string fileName, bool isLOD1 = false)
	{
		if (fileName == null)
		{
			return null;
		}
		LDrawModel model = this.findLoadedModel(fileName, isLOD1);
		if (model != null)
		{
			return model;
		}
		model = this.readModel(fileName, isLOD1);
		Dictionary<string, LDrawModel> map = isLOD1 ? this.loadModelMap_LOD1 : this.loadModelMap;
		string key = ModelLibrary.keyForName(fileName);
		lock (ModelLibrary.syncRoot)
		{
			LDrawModel existing;
			if (map.TryGetValue(key, out existing))
			{
				return existing;
			}
			map[key] = model;
		}
		return model;
	}

	/// <summary>
	/// A fresh copy of a library part read from its file, not kept in the cache, so the caller may
	/// change it. Submodels and custom parts are not in the library and are returned as they are.
	/// </summary>
	public LDrawModel getModelForFileNameReload(string fileName, bool isLOD1 = false)
	{
		if (fileName == null)
		{
			return null;
		}
		string lower = fileName.ToLower();
		LDrawModel model;
		if (this.loadedSubModels.TryGetValue(lower, out model))
		{
			return model;
		}
		if (this.loadedCustomLDrawModels.TryGetValue(ModelLibrary.keyForName(fileName), out model))
		{
			return model;
		}
		return this.readModel(fileName, isLOD1);
	}

	/// <summary>
	/// Loads the model if needed; true once the name has resolved, to a model or to a null model.
	/// </summary>
	public bool isModelLoaded(string fileName, bool isLOD1 = false)
	{
		return this.getModelForFileName(fileName, isLOD1) != null;
	}

	/// <summary>
	/// Loads and builds the model's meshes if needed; true once they are built. A newly built model
	/// is handed to the MeshGenerator, which drops its arrays once its meshes exist.
	/// </summary>
	public bool isModelOptimized(string fileName)
	{
		LDrawModel model = this.getModelForFileName(fileName, false);
		if (model == null)
		{
			return false;
		}
		if (!model.isOptimized && !model.isNullModel)
		{
			model.optimize(true, true);
			if (MeshGenerator.Current != null)
			{
				MeshGenerator.Current.Add(model);
			}
		}
		return true;
	}

	/// <summary>
	/// Reads a library part: the detail level's path first, then the folder of the opened file,
	/// then the submodel palette's folder.
	/// </summary>
	private LDrawModel readModel(string fileName, bool isLOD1)
	{
		// Files name their subfiles with either slash, as in "s\3001s01.dat".
		fileName = fileName.Replace("\\", "/").Trim();
		string path = LDrawPathLibrary.Instance.getPartPath(fileName, isLOD1);
		if (path == null && isLOD1)
		{
			path = LDrawPathLibrary.Instance.getPartPath(fileName, false);
		}
		if (path == null)
		{
			path = LDrawPathLibrary.Instance.getPartPathInCurrentDirectory(fileName);
		}
		if (path == null)
		{
			path = LDrawPathLibrary.Instance.getPartPathInSubmodelPaletteDataDirectory(fileName);
		}
		LDrawModel model = new LDrawModel();
		model.useLOD1 = isLOD1;
		string[] lines = null;
		if (path != null)
		{
			try
			{
				if (StudioArchiveManager.Instance.Exists(path))
				{
					lines = StudioArchiveManager.Instance.ReadAllLines(path);
				}
				else if (File.Exists(path))
				{
					lines = File.ReadAllLines(path);
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				lines = null;
			}
		}
		if (lines == null || lines.Length == 0)
		{
			model.FileName = fileName;
			model.ModelName = fileName;
			model.isNullModel = true;
			model.addStep(new LDrawStep());
			return model;
		}
		model.initWithLines(lines, new Range(0, lines.Length));
		model.FileName = LDrawPathLibrary.extractFileNameFromPath(fileName.Replace("\\", "/").Trim());
		model.ModelType = LDrawPathLibrary.Instance.getPathType(fileName);
		return model;
	}

	/// <summary>
	/// Forgets every library model, so parts are read again (after a change of library mode).
	/// </summary>
	public void clearModelLibrary()
	{
		lock (ModelLibrary.syncRoot)
		{
			this.loadModelMap.Clear();
			this.loadModelMap_LOD1.Clear();
		}
	}

	public void clearSubModelLibrary()
	{
		this.loadedSubModels.Clear();
	}

	public void terminate()
	{
		this.clearModelLibrary();
		this.clearSubModelLibrary();
		this.loadedCustomLDrawModels = new Dictionary<string, LDrawModel>();
	}
}
