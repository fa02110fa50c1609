/*
 * Builds and keeps up the Unity scene object for one part (LDrawPart). draw assigns meshes, picks
 * and caches a material per colour code, creates child elements for sub parts, and adds mesh
 * colliders and trigger boxes. Part events for colour, transform, hide, model and selection are
 * subscribed in draw and removed in OnDestroy. Most visual changes go through
 * HandleUpdatePartColorByState, which defers repainting to a throttled coroutine that calls
 * updatePartColorRecursively. Trigger callbacks move an element between Enable, Collision and
 * ExitCollision, and child or divided elements pass their trigger events up to the parent through
 * onTriggerCollision; the material caches and the preview flag are static and shared by every
 * element.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Threading;
using System.Collections.Concurrent;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour on each instance of the Part prefab; draw uses face_Tr, coloredFace_Tr and, in
/// world mode, the low-detail transforms and meshCollider without null checks, so the prefab must
/// supply them.
/// </summary>
public class DrawableElement : MonoBehaviour {
	/*********************************************************************************
	* Static
	**********************************************************************************/
	private static GameObject partPrefab = null;

	private static bool s_isPreviewMode = false;
	public static bool IsPreviewMode {
		get {
			return s_isPreviewMode;
		}
		// Setting the same value does nothing. A change repaints every element in the current
		// world's part map, passing each key's colour code as the parent colour, so elements
		// switch between plain materials and materials chosen by their state.
		set {
			if (s_isPreviewMode == value) {
				return;
			}

			s_isPreviewMode = value;

			var dic = GameWorld.Current.LDrawPartToDrawableElementDic;
			foreach (var kvp in dic) {
				kvp.Value.UpdateWOCollisionEffect(kvp.Key.ColorCode);
			}
		}
	}

	/// <summary>
	/// Keyed by colour code and shared by all elements: the first request for a code creates a
	/// coloured material instance, and every later request returns that same instance, so changing
	/// its colour changes every part of that colour.
	/// </summary>
	private static Dictionary<int, Material> materialMap = new Dictionary<int, Material>();
	/// <summary>
	/// Separate cache for the probe-free path used by GetMaterialForFace; for one code it can hold
	/// the same instance as materialMap.
	/// </summary>
	private static Dictionary<int, Material> extraMaterialMapForRenderTexture = new Dictionary<int, Material>();
	private static Dictionary<int, Material> materialMapForFlexibleString = new Dictionary<int, Material>();

	/// <summary>
	/// When false, the Disable and Collision states leave materials unchanged and
	/// updatePartColorRecursively returns false, so the colour coroutine keeps retrying.
	/// </summary>
	private static bool isCollisionColorChange = true;

    public DrawableElementStateT State
    {
        get
        {
            return m_State;
        }
        set
        {
            m_State = value;
        }

    }

    Renderer[] m_ChildRenderers;
    /// <summary>
    /// Collected on first access and cached; OnModelModified clears the cache so that the next
    /// access includes newly created child elements.
    /// </summary>
    public Renderer[] ChildRenderers
    {
        get
        {
            if (m_ChildRenderers == null)
            {
                m_ChildRenderers = GetComponentsInChildren<Renderer>();
            }
            return m_ChildRenderers;
        }
    }

    /// <summary>
    /// Colour that updateStateForStabilityTest paints with instead of the part's own colour.
    /// </summary>
    public int ColorCodeForStabilityTest { get; set; }
    
    /// <summary>
    /// Starts as Enable, the enum's zero value.
    /// </summary>
    private DrawableElementStateT m_State;
    /// <summary>
    /// Raised with Collision or ExitCollision from the trigger callbacks; drawSubPart subscribes a
    /// parent to each child's event so the state travels upward.
    /// </summary>
    public StateDelegate onTriggerCollision;
	public CollisionDelegate onCollision;

	private LDrawPart part;
	/// <summary>
	/// Keeps the model seen at draw time, so OnDestroy tests the same model when unsubscribing even
	/// if part.Model has changed since.
	/// </summary>
	private LDrawModel model;
	/// <summary>
	/// True for children whose parent owns the collision state; such elements forward trigger
	/// events but never enter Collision themselves.
	/// </summary>
	private bool isDividedPart;
	/// <summary>
	/// One child element per sub part, filled by drawSubPart; OnModelModified compares it with the
	/// model's steps to decide which children to keep, add or destroy.
	/// </summary>
	public Dictionary<LDrawPart, DrawableElement> subPartToDEMap = new Dictionary<LDrawPart, DrawableElement>();

	public static bool IsCollisionColorChange {
		get {
			return isCollisionColorChange;
		}
		set {
			isCollisionColorChange = value;
		}
	}

	/// <summary>
	/// Set from addRigidBody in draw; when false, the trigger callbacks return at once and
	/// collision handling is left to the root element.
	/// </summary>
	private bool HavingRigidBody = true;

	/// <summary>
	/// Unlike the other lazy materials, only the template is cached here and each access returns a
	/// fresh copy, so each colour in the flexible-string cache has its own instance.
	/// </summary>
	public static Material MaterialForString {
		get {
			if (mMaterialString == null) {
				mMaterialString = Resources.Load("Materials/MaterialForFlexibleString") as Material;
			}
			return Instantiate(mMaterialString);
		}
	}

	/// <summary>
	/// The lazy accessors from here on create one instance on first use and share it across all
	/// elements; colours read from ColorLibrary are applied only at that first creation.
	/// </summary>
	public static Material MaterialForColoredFace {
		get {
			if (mMaterialColoredFace == null) {
				mMaterialColoredFace = Instantiate(Resources.Load("Materials/MaterialForColoredVertex")) as Material;
			}
			return mMaterialColoredFace;
		}
	}

	public static Material EdgeMaterial {
		get {
			if (mMaterialEdge == null) {
				mMaterialEdge = Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
				mMaterialEdge.color = ColorLibrary.Instance.DefaultEdgeColor;
			}
			return mMaterialEdge;
		}
	}

	public static Material EdgeMaterialForBlack {
		get {
			if (mMaterialEdgeForBlack == null) {
				mMaterialEdgeForBlack = Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
				mMaterialEdgeForBlack.color = ColorLibrary.Instance.DefaultEdgeColorForBlack;
			}
			return mMaterialEdgeForBlack;
		}
	}

	private static Material DisableEdgeMaterial {
		get {
			if (mMaterialDisableEdge == null) {
				mMaterialDisableEdge = Resources.Load("Materials/MaterialForDisableEdge") as Material;
				mMaterialDisableEdge.color = ColorLibrary.Instance.DefaultDisableEdgeColor;
			}
			return mMaterialDisableEdge;
		}
	}

	public static Material TransparentEdgeMaterial {
		get {
			if (mMaterialTransparentEdge == null) {
				mMaterialTransparentEdge = Instantiate(Resources.Load("Materials/MaterialForTransparentEdge")) as Material;
				mMaterialTransparentEdge.color = ColorLibrary.Instance.DefaultTransparentEdgeColor;
			}
			return mMaterialTransparentEdge;
		}
	}

	private static Material DefaultDisableMaterial {
		get {
			if (mMaterialDisable == null) {
				mMaterialDisable = Instantiate(Resources.Load("Materials/MaterialForTransparent")) as Material;
				mMaterialDisable.color = ColorLibrary.Instance.DefaultDisableColor;
			}
			return mMaterialDisable;
		}
	}

	private static Material DefaultColoredVertexMaterial {
		get {
			if (mMaterialColoredVertex == null) {
				mMaterialColoredVertex = Instantiate(Resources.Load("Materials/MaterialForColoredVertex")) as Material;
			}
			return mMaterialColoredVertex;
		}
	}

	private static Material DefaultCollisionMaterial {
		get {
			if (mMaterialCollision == null) {
				mMaterialCollision = Instantiate(Resources.Load("Materials/MaterialForSolid")) as Material;
				mMaterialCollision.color = ColorLibrary.Instance.ColorForCollision;
			}
			return mMaterialCollision;
		}
	}
		
	private static Material mMaterialString = null;
    private static Material mMaterialColoredFace = null;
    private static Material mMaterialEdge = null;
	private static Material mMaterialEdgeForBlack = null;
    private static Material mMaterialDisableEdge = null;
	private static Material mMaterialTransparentEdge = null;
	private static Material mMaterialDisable = null;
	private static Material mMaterialColoredVertex = null;
	private static Material mMaterialCollision = null;

	/// <summary>
	/// Returns the cached material for a colour code, or on first use builds one from the template
	/// for the colour's category and caches it with the library colour applied. Each call also sets
	/// up this element's reflection probe, and only Chrome and Metallic turn it on. Example: the
	/// first call for a Solid code misses, takes a fresh SolidMaterial, colours it and stores it; a
	/// second call returns that instance and only runs initReflectionProbe(false) again.
	/// </summary>
	public Material getMaterial(int colorCode) {
		Material material = null;
		bool isAdd = false;

		if (!materialMap.TryGetValue(colorCode, out material)) {
			material = null;
			isAdd = true;
		}

		StudioColor studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
		if (studioColor != null) {
			switch (studioColor.CategoryIndex) {
			case (int)ColorCategoryIndex.Solid:
				if (material == null) {
					material = SolidMaterial;
				}

				initReflectionProbe(false);
				break;
			case (int)ColorCategoryIndex.Transparent:
				if (material == null) {
					material = TransparentMaterial;
				}

				initReflectionProbe(false);
				break;
			case (int)ColorCategoryIndex.Chrome:
				if (material == null) {
					material = ChromeMaterial;
				}

				initReflectionProbe(true);
				break;
			case (int)ColorCategoryIndex.Pearl:
				if (material == null) {
					material = PearlMaterial;
				}

				initReflectionProbe(false);
				break;
			case (int)ColorCategoryIndex.Metallic:
				if (material == null) {
					material = MetallicMaterial;
				}
				initReflectionProbe(true);
				break;
			case (int)ColorCategoryIndex.Milky:
				if (material == null) {
					material = MilkyMaterial;
				}

				initReflectionProbe(false);
				break;
			case (int)ColorCategoryIndex.Glitter:
				if (material == null) {
					material = GlitterMaterial;
				}

				initReflectionProbe(false);
				break;
			case (int)ColorCategoryIndex.Speckle:
				// Speckle picks its template by exact code: 0x85 takes the gold template, 0x4b the
				// copper one, and any other speckle code the silver one.
				if (colorCode == 0x85) {
					if (material == null) {
						material = SpeckleMaterialGold;
					}
				} else if (colorCode == 0x4b) {
					if (material == null) {
						material = SpeckleMaterialCopper;
					}
				} else {
					if (material == null) {
						material = SpeckleMaterialSilver;
					}
				}

				initReflectionProbe(false);
				break;
			case (int)ColorCategoryIndex.Rubber:
				if (material == null) {
					material = RubberMaterial;
				}

				initReflectionProbe(false);
				break;
			}
		} else {
			if (material == null) {
				material = SolidMaterial;
			}
			initReflectionProbe(false);
		}
		
		// Only a newly created material is coloured, so a cached instance keeps the colour it was
		// given when it was stored.
		if (isAdd) {
			material.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
			materialMap.Add(colorCode, material);
		}
		return material;
	}

	/// <summary>
	/// Static variant that never touches reflection probes. A hit in its own cache returns at once;
	/// otherwise it starts from the getMaterial cache entry if there is one, so both caches can end
	/// up sharing one instance, which is then recoloured and stored here as well.
	/// </summary>
	public static Material getMaterialForRenderTexture(int colorCode) {
		Material material = null;
		bool isAdd = false;

		if (!extraMaterialMapForRenderTexture.TryGetValue(colorCode, out material)) {
			material = null;
			isAdd = true;

			if (!materialMap.TryGetValue(colorCode, out material)) {
				material = null;
			}
		} else {
			return material;
		}

		StudioColor studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
		if (studioColor != null) {
			switch (studioColor.CategoryIndex) {
			case (int)ColorCategoryIndex.Solid:
				if (material == null) {
					material = SolidMaterial;
				}
				break;
			case (int)ColorCategoryIndex.Transparent:
				if (material == null) {
					material = TransparentMaterial;
				}
				break;
			// Chrome and Metallic always take a fresh solid material on this path, replacing any
			// instance found in materialMap.
			case (int)ColorCategoryIndex.Chrome:
				material = SolidMaterial;
				break;
			case (int)ColorCategoryIndex.Pearl:
				if (material == null) {
					material = PearlMaterial;
				}
				break;
			case (int)ColorCategoryIndex.Metallic:
				material = SolidMaterial;
				break;
			case (int)ColorCategoryIndex.Milky:
				if (material == null) {
					material = MilkyMaterial;
				}
				break;
			case (int)ColorCategoryIndex.Glitter:
				if (material == null) {
					material = GlitterMaterial;
				}
				break;
			case (int)ColorCategoryIndex.Speckle:
				if (colorCode == 0x85) {
					if (material == null) {
						material = SpeckleMaterialGold;
					}
				} else if (colorCode == 0x4b) {
					if (material == null) {
						material = SpeckleMaterialCopper;
					}
				} else {
					if (material == null) {
						material = SpeckleMaterialSilver;
					}
				}
				break;
			case (int)ColorCategoryIndex.Rubber:
				if (material == null) {
					material = RubberMaterial;
				}
				break;
			}
		} else {
			if (material == null) {
				material = SolidMaterial;
			}
		}

		if (isAdd) {
			material.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
			extraMaterialMapForRenderTexture.Add(colorCode, material);
		}
		return material;
	}

	/// <summary>
	/// Strings use one template whatever the colour category; each code gets its own copy from
	/// MaterialForString, which is coloured and cached on the first request.
	/// </summary>
	public static Material getMaterialForFlexibleString(int colorCode) {
		Material material = null;
		bool isAdd = false;

		if (!materialMapForFlexibleString.TryGetValue(colorCode, out material)) {
			material = null;
			isAdd = true;
		} else {
			return material;
		}

		if (material == null) {
			material = MaterialForString;
		}

		if (isAdd) {
			material.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
			materialMapForFlexibleString.Add(colorCode, material);
		}
		return material;
	}

	public Material getMaterialForColoredFace() {
		return DefaultColoredVertexMaterial;
	}

	/// <summary>
	/// Picks one of the shared edge materials by category, with no per-code cache. Opaque
	/// categories use EdgeMaterial, except code 0, which gets EdgeMaterialForBlack; see-through
	/// categories use TransparentEdgeMaterial. A known colour whose category is not listed returns
	/// null, and an unknown code gets EdgeMaterial.
	/// </summary>
	public static Material getMaterialForEdge(int colorCode) {
		Material material = null;

		StudioColor studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
		if (studioColor != null) {
			switch (studioColor.CategoryIndex) {
			case (int)ColorCategoryIndex.Solid:
			case (int)ColorCategoryIndex.Chrome:
			case (int)ColorCategoryIndex.Pearl:
			case (int)ColorCategoryIndex.Metallic:
			case (int)ColorCategoryIndex.Speckle:
			case (int)ColorCategoryIndex.Rubber:
				if (colorCode == 0) {
					material = EdgeMaterialForBlack;
				} else {
					material = EdgeMaterial;
				}
				break;
			case (int)ColorCategoryIndex.Transparent:
			case (int)ColorCategoryIndex.Milky:
			case (int)ColorCategoryIndex.Glitter:
				material = TransparentEdgeMaterial;
				break;
			}
		} else if (material == null) {
			material = EdgeMaterial;
		}

		return material;
	}

	/// <summary>
	/// Each template accessor from here on loads and copies its resource on every call, so callers
	/// get an instance they can recolour; the caches above keep one per code.
	/// </summary>
	public static Material SolidMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForSolid")) as Material;
		}
	}

	public static Material ChromeMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForChrome")) as Material;
		}
	}

	public static Material TransparentMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForTransparent")) as Material;
		}
	}

	public static Material PearlMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForPearl")) as Material;
		}
	}

	public static Material MetallicMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForMetal")) as Material;
		}
	}

	public static Material RubberMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForRubber")) as Material;
		}
	}

	public static Material MilkyMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForTransparent")) as Material;
		}
	}

	public static Material GlitterMaterial {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForGlitter")) as Material;
		}
	}

	public static Material SpeckleMaterialGold {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForSpeckleGold")) as Material;
		}
	}
	public static Material SpeckleMaterialSilver {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForSpeckleSilver")) as Material;
		}
	}
	public static Material SpeckleMaterialCopper {
		get {
			return Instantiate(Resources.Load("Materials/MaterialForSpeckleCopper")) as Material;
		}
	}

	/// <summary>
	/// Points the main renderer, and the low-detail renderer once found, at the probe and turns the
	/// probe on or off. A disable request with no probe returns early, and nothing happens without
	/// mMeshRenderer. The probe is moved to the bottom centre of the face mesh bounds only when the
	/// anchor is first set. When enabled, it switches the renderers to BlendProbes and renders the
	/// probe at once.
	/// </summary>
	private void initReflectionProbe(bool enable) {
		if (!enable && mReflectionProbe == null) {
			return;
		}

		if (mMeshRenderer == null) {
			return;
		}

		if (mReflectionProbe != null) {
			if (mMeshRenderer.probeAnchor == null) {
				if (meshForFace != null) {
		            mMeshRenderer.probeAnchor = mReflectionProbe.transform;
		            mReflectionProbe.transform.position = new Vector3(meshForFace.bounds.center.x, meshForFace.bounds.min.y, meshForFace.bounds.center.z);
		        }
			}
		}

		mReflectionProbe.gameObject.SetActive(enable);
		mReflectionProbe.enabled = enable;

		// The low-detail renderer is looked up once and anchored to the same probe.
		if (mMeshRenderer_LOD1 == null && faceLow_Tr != null) {
			mMeshRenderer_LOD1 = faceLow_Tr.GetComponent<MeshRenderer>();
			mMeshRenderer_LOD1.probeAnchor = mReflectionProbe.transform;
		}

		if (mReflectionProbe.enabled) {
			mMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
			if (mMeshRenderer_LOD1 != null) {
				mMeshRenderer_LOD1.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
			}
			mReflectionProbe.RenderProbe();
		}
	}

    /// <summary>
    /// Child transforms from the prefab; draw fills their meshes and materials and, in world mode,
    /// destroys each face or coloured-face pair whose mesh is null.
    /// </summary>
    public Transform face_Tr;
    public Transform faceLow_Tr;
    public Transform edge_Tr;

    public Transform coloredFace_Tr;
    public Transform coloredFaceLow_Tr;

    /// <summary>
    /// Meshes taken from the part's model in draw; Lock also reads meshForEdge from each child
    /// element.
    /// </summary>
    Mesh meshForFace;
    Mesh meshForColoredFace;
    Mesh meshForEdge;
    /// <summary>
    /// Holds this element's trigger box colliders, or is null when none were added; the
    /// collision-check paths switch it on and off as one unit.
    /// </summary>
    GameObject colliderGO;

    /// <summary>
    /// meshCollider is filled in draw; meshCollider2 is added only when the face and coloured-face
    /// meshes are too large to combine.
    /// </summary>
    public MeshCollider meshCollider;
    public MeshCollider meshCollider2;

    public ReflectionProbe mReflectionProbe;
    public MeshRenderer mMeshRenderer;
    public MeshRenderer mMeshRenderer_LOD1;

	public LDrawPart LDrawPart
	{
		get
		{
			return part;
		}
	}

	/// <summary>
	/// Frame number of the last draw or model rebuild.
	/// </summary>
	public int createdFrame;

	/// <summary>
	/// Creates a child element for one sub part under this transform, registers it in
	/// subPartToDEMap and draws it. Edges are drawn unless both addToGameWorld and drawEdge are
	/// false. In world mode the child's trigger and collision events are relayed through this
	/// element. The child's local transform is taken from the sub part after drawing, and its
	/// enable state is Disable if this element is disabled, otherwise Enable.
	/// </summary>
	public void drawSubPart(LDrawPart subPart, bool isDividedPart, int colorCode, bool addToGameWorld, bool drawEdge, bool addRigidbody = true)
    {
        if (partPrefab == null)
            partPrefab = Resources.Load("Part") as GameObject;
        GameObject subPartGO = GameObject.Instantiate(partPrefab);
        subPartGO.transform.name = subPart.PartName + "_" + colorCode.ToString();
        subPartGO.transform.SetParent(transform);
        subPartGO.layer = gameObject.layer;

        DrawableElement sub_DE = (DrawableElement)subPartGO.GetComponent(typeof(DrawableElement));

        // Indexer assignment, so drawing the same sub part again replaces its map entry.
        subPartToDEMap[subPart] = sub_DE;

        if (addToGameWorld) {
            sub_DE.onTriggerCollision += OnTriggerInSubPartOrDividedPart;
            sub_DE.onCollision += OnCollisionInSubPartOrDividedPart;
        }

        if (!addToGameWorld && !drawEdge) {
            sub_DE.draw(subPart, colorCode, false, addToGameWorld, isDividedPart, addRigidbody);
        } else {
            sub_DE.draw(subPart, colorCode, true, addToGameWorld, isDividedPart, addRigidbody);
        }

        subPartGO.transform.localScale = subPart.Scale;
        subPartGO.transform.localPosition = subPart.Position;
        subPartGO.transform.localRotation = subPart.Rotation;

		if (State == DrawableElementStateT.Disable) {
			sub_DE.UpdateEnableState(DrawableElementStateT.Disable);
		} else {
			sub_DE.UpdateEnableState(DrawableElementStateT.Enable);
		}
    }

    /// <summary>
    /// Copies the part's position, rotation and scale onto the transform; a re-render of an active
    /// probe is queued for the next frame rather than run now.
    /// </summary>
    public void OnUpdatePartTransform() {
        transform.localPosition = part.Position;
        transform.localRotation = part.Rotation;
        transform.localScale = part.Scale;

        if (mReflectionProbe != null && mReflectionProbe.enabled) {
			HandleRenderProve();
        }
    }
    /// <summary>
    /// Shows or hides the whole object by the part's hide flag; a probe refresh is queued only when
    /// it becomes visible.
    /// </summary>
    public void OnUpdatePartHide() {
        if (part.IsHided) {
            gameObject.SetActive(false);
        } else {
            gameObject.SetActive(true);
	        if (mReflectionProbe != null && mReflectionProbe.enabled) {
				HandleRenderProve();
	        }
        }
    }

    /// <summary>
    /// Runs for generated-mesh models when their mesh changes. It reassigns the face mesh on both
    /// detail levels only where it differs, and gives the first MeshCollider the model's collider
    /// mesh, or the face mesh if there is none.
    /// </summary>
    private void OnMeshModified() {
        meshForFace = part.Model.MeshForFace;
        if (face_Tr != null && face_Tr.GetComponent<MeshFilter>().sharedMesh != meshForFace)
            face_Tr.GetComponent<MeshFilter>().sharedMesh = meshForFace;
        if (faceLow_Tr != null && faceLow_Tr.GetComponent<MeshFilter>().sharedMesh != meshForFace)
            faceLow_Tr.GetComponent<MeshFilter>().sharedMesh = meshForFace;
        if (part.Model.meshForCollider != null) 
            GetComponent<MeshCollider>().sharedMesh = part.Model.meshForCollider;
        else
            GetComponent<MeshCollider>().sharedMesh = meshForFace;
    }

    /// <summary>
    /// Rebuilds the children after the sub model changes. Existing box colliders and the renderer
    /// cache are dropped, and a locked (statically batched) element first destroys all its
    /// children, since their meshes were combined. Then each sub part in the model's steps that has
    /// no child yet is drawn, children whose sub part is gone are destroyed, and the element is
    /// locked again if the model asks for it.
    /// </summary>
    public void OnModelModified(LDrawPart part)
    {
        if (part.Model == null)
            return;

        if (colliderGO != null) {
            Destroy(colliderGO);
            colliderGO = null;
        }

        m_ChildRenderers = null;

		createdFrame = Time.frameCount;

        if (m_isLocked && subPartToDEMap != null) {
            foreach (LDrawPart subPart in subPartToDEMap.Keys) {
                DestroyImmediate(subPartToDEMap[subPart].gameObject);
            }
            subPartToDEMap.Clear();
        }
        m_isLocked = false;

        foreach (Transform tr in lockedEdgeList)
            Destroy(tr.gameObject);            
        lockedEdgeList.Clear();

        HashSet<LDrawPart> currParts = new HashSet<LDrawPart>();
        foreach (var step in part.Model.Steps) {
            foreach (var p in step.SubPrimitives) {
                if (p is LDrawPart) {
                    var subPart = p as LDrawPart;
                    currParts.Add(subPart);
                    if (subPartToDEMap.ContainsKey(subPart))
                        continue;
                    if(subPart.Model != null)
                        drawSubPart(subPart, subPart.Model.isDividedModel, (subPart.ColorCode == 16) ? part.ColorCode : subPart.ColorCode, true, Preferences.Instance.Appearance.OutlineEdge,
                             !part.Model.IsFlexibleBrick || (part.Model.PartInfo.flexiblePartType != FlexiblePartType.String && part.Model.PartInfo.flexiblePartType != FlexiblePartType.Hose_3mm && part.Model.PartInfo.flexiblePartType != FlexiblePartType.SoftAxle));
                }
            }
        }

        // Removals are collected first because the map cannot change while its keys are being
        // enumerated.
        var removeList = new HashSet<LDrawPart>();
        foreach (LDrawPart subPart in subPartToDEMap.Keys) {
            if (!currParts.Contains(subPart)) {
                DestroyImmediate(subPartToDEMap[subPart].gameObject);
                removeList.Add(subPart);
            }
        }
        foreach (var removePart in removeList) {
            subPartToDEMap.Remove(removePart);
        }
        
        if (part.Model.IsLocked)
            Lock();
	}

    /// <summary>
    /// Only models saved as sub models are combined. The face and low-detail face objects of every
    /// child are statically batched under this object, and m_isLocked makes OnModelModified
    /// recreate all children instead of patching them. Each child must still have face_Tr and
    /// faceLow_Tr.
    /// </summary>
    public void Lock()
    {
        if (part.Model.IsSavedAsSubModel == true) {
            var gos = new GameObject[subPartToDEMap.Count];
            var gos2 = new GameObject[subPartToDEMap.Count];
            var edgeMaterialToPartIDListMap = new Dictionary<Material, List<int>>();
            var meshes = new Mesh[subPartToDEMap.Count];
            var matrices = new Matrix4x4[subPartToDEMap.Count];
            int i = 0;

            foreach (DrawableElement de in subPartToDEMap.Values) {
                gos[i] = de.face_Tr.gameObject;
                gos2[i] = de.faceLow_Tr.gameObject;
                meshes[i] = de.meshForEdge;
                matrices[i] = de.part.TransformMatrix;

                List<int> partIDList;
                Material mat = DrawableElement.getMaterialForEdge(de.part.ColorCode);

                if (!edgeMaterialToPartIDListMap.TryGetValue(mat, out partIDList)) {
                    partIDList = new List<int>();
                    edgeMaterialToPartIDListMap.Add(mat, partIDList);
                }
                partIDList.Add(i);
                i++;
            }

            StaticBatchingUtility.Combine(gos, gameObject);
            StaticBatchingUtility.Combine(gos2, gameObject);

            m_isLocked = true;
        }
    }

    /// <summary>
    /// User-level sub models and modified assembly bricks push the state down first. With an
    /// editing path, the path decides which children are enabled; without one, parentState goes to
    /// every child. Sub models stop there, while modified assembly bricks go on to recolour
    /// themselves. A plain part maps Enable or ExitCollision to Enable and any other state to
    /// Disable, and returns early when it is already in that state, so repeated calls do not
    /// repaint.
    /// </summary>
    public void UpdateEnableState(DrawableElementStateT parentState = DrawableElementStateT.Enable, List<LDrawPart> editingPartTree = null) {
        if (part == null) {
            return;
        }

        if (part.Model.IsUserLevelSubModel || part.Model.IsModifiedAssemblyBrick) {
            // editingPartTree lists parts from this model down toward the one being edited.
            // Example with no EditingPart: at A with [A, B], the copy becomes [B]; child B gets
            // Enable with [B], the other children and A itself get Disable; at B the list has one
            // entry, so all of B's children are enabled.
            if (editingPartTree != null) {
                if ((AssemblyManager.Instance.EditingPart == null && editingPartTree.Count == 1) ||
                    (AssemblyManager.Instance.EditingPart != null && editingPartTree.Count > 0)) {
                    foreach (DrawableElement de in subPartToDEMap.Values) {
                        de.UpdateEnableState(DrawableElementStateT.Enable);
                    }
                    if (!part.Model.IsModifiedAssemblyBrick) {
                        State = DrawableElementStateT.Enable;
                    }
                } else {
                    var subEditingPartTree = new List<LDrawPart>(editingPartTree);
                    subEditingPartTree.RemoveAt(0);
                    foreach (LDrawPart subPart in subPartToDEMap.Keys) {
                        var de = subPartToDEMap[subPart];
                        if (subPart == subEditingPartTree[0]) {
                            de.UpdateEnableState(DrawableElementStateT.Enable, subEditingPartTree);
                        } else {
                            de.UpdateEnableState(DrawableElementStateT.Disable);
                        }
                    }
                    if (!part.Model.IsModifiedAssemblyBrick) {
                        State = DrawableElementStateT.Disable;
                    }
                }
            } else {
                foreach (DrawableElement de in subPartToDEMap.Values) {
                    de.UpdateEnableState(parentState);
                }
                if (!part.Model.IsModifiedAssemblyBrick) {
                    State = parentState;
                }
            }
            if (!part.Model.IsModifiedAssemblyBrick) {
                return;
            }
        }

		if (parentState == DrawableElementStateT.Enable || parentState == DrawableElementStateT.ExitCollision) {
            if (State == DrawableElementStateT.Enable) {
                return;
            }

			State = DrawableElementStateT.Enable;
			updatePartColorRecursively(State, part.ColorCode, true);
            
            enableColliderRecursively(transform, true);
            
	        if (mReflectionProbe != null && mReflectionProbe.enabled) {
				HandleRenderProve();
	        }
        } else {
            if (State == DrawableElementStateT.Disable) {
                return;
            }

			State = DrawableElementStateT.Disable;
			updatePartColorRecursively(State, part.ColorCode, false);
            
            enableColliderRecursively(transform, false);
        }
    }

    /// <summary>
    /// The walk only follows children that carry a DrawableElement, so prefab pieces such as
    /// face_Tr or the BoxColliders object are not visited as elements.
    /// </summary>
    void enableColliderRecursively(Transform trans, bool enable) {
        var de = trans.GetComponent<DrawableElement>();
        if (de != null && de.colliderGO != null) {
            de.colliderGO.SetActive(enable);
        }
        foreach (Transform child in trans) {
            if (child.GetComponent<DrawableElement>() != null) {
                enableColliderRecursively(child, enable);
            }
        }
    }
    /// <summary>
    /// Called with no argument, it starts at this element. Each element moves from Collision to
    /// ExitCollision with a queued repaint, matches its collider holder to the collision-check
    /// preference and drops its onCleared handler; the walk then continues into child elements.
    /// </summary>
    public void CheckUseCollisionRecursively(Transform trans = null) {
        DrawableElement de;
        if (trans == null) {
            de = this;
            trans = transform;
        } else {
            de = trans.GetComponent<DrawableElement>();
        }
        if (de == null)
            return;
        if (de.State == DrawableElementStateT.Collision) {
            de.State = DrawableElementStateT.ExitCollision;
            de.HandleUpdatePartColorByState();
        }
        if (de.colliderGO != null) {
            de.colliderGO.SetActive(Preferences.Instance.BelleMexConfig.UseCollisionCheck);
        }
        if (de.State != DrawableElementStateT.Collision) {
            EventDelegate.Remove(SelectionManager.Instance.onCleared, de.OnUseCollisionChanged);
        }

        int cnt = trans.childCount;
        for (int i = 0; i < cnt; i++) {
            var subTrans = trans.GetChild(i);
            if (subTrans.GetComponent<DrawableElement>() != null) {
                CheckUseCollisionRecursively(subTrans);
            }
        }
    }

	/// <summary>
	/// Paints this element with the materials for ColorCodeForStabilityTest; once the first
	/// getMaterial call has stored the material, the second returns the same instance. For internal
	/// sub models, every descendant element with a part gets this State and colour and repaints
	/// itself the same way.
	/// </summary>
	public void updateStateForStabilityTest() {
        var mat = getMaterial(ColorCodeForStabilityTest);
        var mat1 = getMaterial(ColorCodeForStabilityTest);
        var edgeMat = getMaterialForEdge(ColorCodeForStabilityTest);

        if (face_Tr != null) {
            face_Tr.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }
        if (faceLow_Tr != null) {
            faceLow_Tr.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }
        if (coloredFace_Tr != null) {
            coloredFace_Tr.GetComponent<MeshRenderer>().sharedMaterial = mat1;
        }
        if (coloredFaceLow_Tr != null) {
            coloredFaceLow_Tr.GetComponent<MeshRenderer>().sharedMaterial = mat1;
        }
        if (edge_Tr != null) {
            edge_Tr.GetComponent<MeshRenderer>().sharedMaterial = edgeMat;
        }

        if (part.Model.IsRenderedAsSubModel && !part.Model.IsUserLevelSubModel) {
            var des = GetComponentsInChildren<DrawableElement>();
            foreach (var subDE in des) {
                if (subDE == this)
                    continue;
                if (subDE.part == null)
                    continue;
                subDE.State = State;
                subDE.ColorCodeForStabilityTest = ColorCodeForStabilityTest;
                subDE.updateStateForStabilityTest();
            }
        }
	}


	/// <summary>
	/// Makes the same probe choice as getMaterial for faces whose material comes from the model's
	/// atlas: only Chrome and Metallic turn the probe on.
	/// </summary>
	private void InitReflectionProbeForAtlasMaterial(int colorCode) {
		StudioColor studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
		if (studioColor != null) {
			switch (studioColor.CategoryIndex) {
			case (int)ColorCategoryIndex.Solid:
			case (int)ColorCategoryIndex.Transparent:
			case (int)ColorCategoryIndex.Pearl:
			case (int)ColorCategoryIndex.Milky:
			case (int)ColorCategoryIndex.Glitter:
			case (int)ColorCategoryIndex.Speckle:
			case (int)ColorCategoryIndex.Rubber:
				initReflectionProbe(false);
				break;
			case (int)ColorCategoryIndex.Chrome:
			case (int)ColorCategoryIndex.Metallic:
				initReflectionProbe(true);
				break;
			}
		} else {
			initReflectionProbe(false);
		}
	}

	/// <summary>
	/// Takes one of three routes. A model with an atlas lets the atlas derive the material from the
	/// cached getMaterial one; world parts at rendering quality above 3 use getMaterial with
	/// probes; everything else uses getMaterialForRenderTexture. Example: a chrome part without an
	/// atlas at quality 3 gets a plain solid material and no probe.
	/// </summary>
	private Material GetMaterialForFace(int colorCode, bool addToGameWorld) {
		Material material;
		if (part != null && part.Model != null && part.Model.Atlas != null) {
			material = part.Model.Atlas.GetMaterial(colorCode, getMaterial(colorCode));

			if (addToGameWorld && Preferences.Instance.Appearance.RenderingQuality > 3) {
				InitReflectionProbeForAtlasMaterial(colorCode);
			}
			return material;
		} else if (addToGameWorld && Preferences.Instance.Appearance.RenderingQuality > 3) {
			material = getMaterial(colorCode);
		} else {
			material = getMaterialForRenderTexture(colorCode);
		}
		return material;
	}

	/// <summary>
	/// Updates the part color recursively
	/// </summary>
	/// <returns>If the part color is not updated, return false; Otherwise, return true.</returns>
	/// <param name="state">State.</param>
	/// <param name="newColorCode">New color code.</param>
	/// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
	private bool updatePartColorRecursively(DrawableElementStateT state, int newColorCode, bool isEnabled) {
		// In preview mode the stored State is left alone, so the real state can be repainted when
		// preview ends.
		if (!IsPreviewMode) {
			State = state;
		}

		bool isDone = true;

		if (part == null) {
			return true;
		}

		// Colliders are switched on first; only the Disable case below turns them off again.
		if (meshCollider != null) {
			meshCollider.enabled = true;
		}
		if (meshCollider2 != null) {
			meshCollider2.enabled = true;
		}

		switch (state) {
		case DrawableElementStateT.Enable:
		case DrawableElementStateT.ExitCollision:
		{
			Material material;

			if (part.Model.IsModelForGeneratedString) {
				material = getMaterialForFlexibleString(newColorCode);
			} else {
				material = GetMaterialForFace(newColorCode, true);
			}
			Material materialForColoredFace = getMaterialForColoredFace();
			Material materialForEdge = getMaterialForEdge(newColorCode);

			if (face_Tr != null) {
				face_Tr.GetComponent<MeshRenderer>().sharedMaterial = material;
			}
			if (faceLow_Tr != null) {
				faceLow_Tr.GetComponent<MeshRenderer>().sharedMaterial = material;
			}
			if (coloredFace_Tr != null) {
				coloredFace_Tr.GetComponent<MeshRenderer>().sharedMaterial = materialForColoredFace;
			}
			if (coloredFaceLow_Tr != null) {
				coloredFaceLow_Tr.GetComponent<MeshRenderer>().sharedMaterial = materialForColoredFace;
			}
			if (edge_Tr != null) {
				edge_Tr.GetComponent<MeshRenderer>().sharedMaterial = materialForEdge;
			}
			break;
		}
		case DrawableElementStateT.Disable:
		case DrawableElementStateT.Collision:
			if (state == DrawableElementStateT.Disable) {
				if (meshCollider != null) {
					meshCollider.enabled = false;
				}
				if (meshCollider2 != null) {
					meshCollider2.enabled = false;
				}
			}
			// Disable and Collision share the ghost materials. With collision colouring off
			// nothing is painted and false is returned, which also skips the children.
			if (isCollisionColorChange) {
				if (face_Tr != null) {
					face_Tr.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
				}
				if (faceLow_Tr != null) {
					faceLow_Tr.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
				}
				if (coloredFace_Tr != null) {
					coloredFace_Tr.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
				}
				if (coloredFaceLow_Tr != null) {
					coloredFaceLow_Tr.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
				}
				if (edge_Tr != null) {
					edge_Tr.GetComponent<MeshRenderer>().sharedMaterial = DisableEdgeMaterial;
				}
			} else {
				isDone = false;
			}
			break;
		// Hide changes no material but still counts as done, so the children are visited.
		case DrawableElementStateT.Hide:
			break;
		}

		if (isDone) {
			// Only sub models and divided-vertex models have child elements to recolour; a child
			// with code 16 takes newColorCode, and any other child keeps its own code.
			if ((part.Model.IsRenderedAsSubModel || part.Model.subPartsForDividingVertex != null)) {
				// go through every child
				foreach (Transform tr in transform) {
					var childDE = tr.GetComponent<DrawableElement>();
					if (childDE != null && childDE.part != null) {
                        if (!IsPreviewMode) {
                            childDE.State = state;
                        }

						if (childDE.part.ColorCode == 16) {
							childDE.updatePartColorRecursively(state, newColorCode, isEnabled);
						} else {
							childDE.updatePartColorRecursively(state, childDE.part.ColorCode, isEnabled);
						}
					}
				}
			}
		}

		return isDone;
	}

	/// <summary>
	/// Colour changes on the part take the deferred path, so several changes in a row are merged
	/// while the coroutine is pending.
	/// </summary>
	private void OnUpdatePartColor() {
        HandleUpdatePartColorByState();
    }

	/// <summary>
	/// While the part is selected, the whole subtree moves to the Ignore Raycast layer, which the
	/// trigger handlers use to recognise the moving brick. Its box colliders are off when collision
	/// checking is on, and a pending Collision is cleared. Deselecting returns the subtree to
	/// Default and turns the colliders back on.
	/// </summary>
	private void OnSelectionStateChanged(LDrawPart part) {
		if (part.IsSelected) {
            changeLayersRecursively(gameObject.transform, "Ignore Raycast");

            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
                enableColliderRecursively(gameObject.transform, false);
            }

			if (State == DrawableElementStateT.Collision) {
				State = DrawableElementStateT.ExitCollision;
	            HandleUpdatePartColorByState();
			}
		} else {
            changeLayersRecursively(gameObject.transform, "Default");

            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
                enableColliderRecursively(gameObject.transform, true);
            }
		}
	}

    /// <summary>
    /// Acts only while a brick is being dragged: Collision becomes ExitCollision, and user-level
    /// sub models repaint even without a collision.
    /// </summary>
    public void HandleDraggingStateChanged() {
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            if (State == DrawableElementStateT.Collision || part.Model.IsUserLevelSubModel) {
                if (State == DrawableElementStateT.Collision) {
                    State = DrawableElementStateT.ExitCollision;
                }

                HandleUpdatePartColorByState();
            }
        }
    }

    /// <summary>
    /// Sets the layer on every descendant, not only on element children.
    /// </summary>
    public void changeLayersRecursively(Transform trans, string name) {
        trans.gameObject.layer = LayerMask.NameToLayer(name);
        foreach(Transform child in trans) {
            changeLayersRecursively(child, name);
        } 
    }

    /// <summary>
    /// Binds this element to a part and builds everything: event subscriptions, child elements,
    /// face and edge meshes and materials, the mesh collider and trigger boxes. Outside the world
    /// only the colour event is subscribed, the LODGroup is removed, the low-detail renderers stay
    /// unfilled and no colliders are set up.
    /// </summary>
    public void draw(LDrawPart part, int colorCode, bool drawEdge = true, bool addToGameWorld = true, bool isDividedPart = false, bool addRigidBody = true) {
        HavingRigidBody = addRigidBody;

		createdFrame = Time.frameCount;

		// Unsubscribing from the previous part first keeps a redraw from leaving a colour handler
		// on the old part.
		if (this.part != null) {
			this.part.onColorChanged -= OnUpdatePartColor;
		}
		this.part = part;
		model = part.Model;
		part.onColorChanged += OnUpdatePartColor;
		this.isDividedPart = isDividedPart;

		// The map is emptied before the children are drawn again.
		subPartToDEMap.Clear();

        if (addToGameWorld) {
            part.onTransformChanged += OnUpdatePartTransform;
            part.onHideChanged += OnUpdatePartHide;
            if (part.Model != null) {
                if (part.Model.IsRenderedAsSubModel)
                    part.onModelModified += OnModelModified;
                if (part.Model.IsModelForGeneratedMesh) 
                    EventDelegate.Add(part.Model.onMeshModified, OnMeshModified);
            }
            part.onSelectionStateChanged += OnSelectionStateChanged;

            if (!addRigidBody) {
                // disable rigidbody
                Destroy(GetComponent<Rigidbody>());
            }
        }

        // m_State starts at Enable, so on a fresh plain part this returns without repainting; the
        // face materials are assigned further down.
        UpdateEnableState();
        OnUpdatePartHide();

        bool addBoxCollider = false;
		// Internal (not user-level) sub models draw their children as divided parts, so those
		// children forward trigger events here instead of keeping their own Collision state.
		if (part.Model.IsRenderedAsSubModel) {
            if (!part.Model.IsUserLevelSubModel) {
                addBoxCollider = true;
            }

            List<LDrawStep> steps = part.Model.Steps;
            foreach (var step in steps) {
                foreach (var p in step.SubPrimitives) {
                    if (p is LDrawPart) {
                        int subColorCode = p.ColorCode;
                        if (subColorCode == 16)
                            subColorCode = colorCode;
                        drawSubPart(p as LDrawPart, addBoxCollider, subColorCode, addToGameWorld, drawEdge, 
                            !part.Model.IsFlexibleBrick || (part.Model.PartInfo.flexiblePartType != FlexiblePartType.String && part.Model.PartInfo.flexiblePartType != FlexiblePartType.Hose_3mm && part.Model.PartInfo.flexiblePartType != FlexiblePartType.SoftAxle));
                    }
                }
            }
		}

        // draw sub parts in divided dat
        if (part.Model.subPartsForDividingVertex != null) {
            foreach (var p in part.Model.subPartsForDividingVertex) {
                int subColorCode = p.ColorCode;
                if (subColorCode == 16)
                    subColorCode = colorCode;
                // Divided-vertex pieces are always marked as divided and keep this part's
                // rigidbody setting.
                drawSubPart(p, true, subColorCode, addToGameWorld, drawEdge, addRigidBody);
            }
        }

        LDrawModel faceLowModel = null;
        if (!addToGameWorld) {
            DestroyImmediate(GetComponent<LODGroup>());
        }
        else {
            // Low-detail model for the LOD level; if the library returns none, the full model is
            // reused.
            faceLowModel = ModelLibrary.Instance.getModelForFileName(part.PartName, true);
        }

        meshForFace = part.Model.MeshForFace;

		// load corresponding model assets for faceLow
		if (faceLowModel == null) {
			faceLowModel = part.Model;
		}

		Material mat;

		if (part.Model.IsModelForGeneratedString) {
			mat = getMaterialForFlexibleString(colorCode);
		} else {
			mat = GetMaterialForFace(colorCode, addToGameWorld);
		}
		
		face_Tr.GetComponent<MeshRenderer>().sharedMaterial = mat;
		face_Tr.GetComponent<MeshFilter>().sharedMesh = meshForFace;

        // Low-detail children are filled only in world mode, where the LODGroup is kept.
        if (addToGameWorld) {
            faceLow_Tr.GetComponent<MeshRenderer>().sharedMaterial = mat;
            faceLow_Tr.GetComponent<MeshFilter>().sharedMesh = faceLowModel.MeshForFace;
        }

		meshForColoredFace = part.Model.MeshForColoredFace;
        coloredFace_Tr.GetComponent<MeshFilter>().sharedMesh = meshForColoredFace;

        if (addToGameWorld) {
			coloredFaceLow_Tr.GetComponent<MeshFilter>().sharedMesh = faceLowModel.MeshForColoredFace;
        }

        // Edges are assigned only when the prefab has an edge transform and the model has an edge
        // mesh.
        if (edge_Tr != null && part.Model.MeshForEdge != null) {
			Material mat1 = getMaterialForEdge(colorCode);

            meshForEdge = part.Model.MeshForEdge;
            edge_Tr.GetComponent<MeshRenderer>().sharedMaterial = mat1;
            edge_Tr.GetComponent<MeshFilter>().sharedMesh = meshForEdge;
        }

        // The mesh collider covers both face meshes. If one is null the other is used alone; if
        // their vertex counts together reach 65000 they get two colliders, otherwise one combined
        // mesh. Example: 40000 + 30000 = 70000 gives two colliders, while 20000 + 30000 gives one
        // combined collider.
        if (addToGameWorld) {
            if (meshForColoredFace == null) {
                meshCollider.sharedMesh = meshForFace;
			} else if(meshForFace == null) {
				meshCollider.sharedMesh = meshForColoredFace;
			} else if ((meshForFace.vertexCount + meshForColoredFace.vertexCount) >= 65000) {
                /// Larger value of vertex triangle will generate error on PriviNex iamge
                meshCollider.sharedMesh = meshForFace;
                meshCollider2 = gameObject.AddComponent<MeshCollider>();
                meshCollider2.sharedMesh = meshForColoredFace;
            } else {
                CombineInstance[] combine1 = new CombineInstance[2];

                combine1[0].mesh = meshForFace;
                combine1[0].transform = Matrix4x4.identity;
                combine1[1].mesh = meshForColoredFace;
                combine1[1].transform = Matrix4x4.identity;

                Mesh combinedMesh = new Mesh();
                combinedMesh.CombineMeshes(combine1);
                meshCollider.sharedMesh = combinedMesh;
            }

            // Divided parts get no trigger boxes; their parent handles collisions.
            if (!isDividedPart) {
                List<ICollider> colliders = null;

                var boxPos = Vector3.zero;
                var boxRot = Quaternion.identity;
                // Trigger boxes come from the model's collider list only when ColliderLibrary has
                // loaded colliders for this part name.
                if (ColliderLibrary.Instance.isColliderForModelLoaded(part.PartName)) {
                    colliders = part.Model.ColliderList;
                }

                if (colliders != null) {
                    // store in folder in order to activate or deactivate them easily
                    var boxCollidersGO = new GameObject();
                    boxCollidersGO.name = "BoxColliders";
                    boxCollidersGO.transform.SetParent(transform);
                    boxCollidersGO.transform.localScale = Vector3.one;
                    boxCollidersGO.transform.localPosition = boxPos;
                    boxCollidersGO.transform.localRotation = boxRot;
                    boxCollidersGO.SetActive(Preferences.Instance.BelleMexConfig.UseCollisionCheck);

                    BoxCollider boxCollider;
                    bool hasCollider = false;
                    foreach (ICollider collider in colliders) {
                        if (collider.ColliderType == PhysicalT.ColliderBox) {
                            var colliderBox = collider as ColliderBox;
                            // Budget weight is eight times the box volume; for example, size (1,
                            // 2, 3) gives 48. A box is added only if ColliderCountManager allows
                            // that weight, and is then registered with it.
                            long totalVertexMost = (long)((float)8 * colliderBox.Size.x * colliderBox.Size.y * colliderBox.Size.z);
                            if (ColliderCountManager.Instance.CanAddCollider(totalVertexMost)) {
                                boxCollider = boxCollidersGO.AddComponent<BoxCollider>();
                                // Size is doubled for BoxCollider.size, so it is used as a half
                                // extent; the centre is the translation column of the collider's
                                // matrix.
                                boxCollider.size = (collider as ColliderBox).Size * 2;
                                boxCollider.center = collider.TransformMatrix.GetColumn(3);
                                boxCollider.isTrigger = true;
                                ColliderCountManager.Instance.AddCollider(totalVertexMost, boxCollider);
                                hasCollider = true;
                            }
                        }
                    }
                    // With at least one box, the holder is kept inactive and stored as colliderGO
                    // for the collision-check paths to switch on; with none, it is destroyed.
                    if (hasCollider) {
                        boxCollidersGO.isStatic = true;
                        boxCollidersGO.SetActive(false);
                        colliderGO = boxCollidersGO;
                    }
                    else {
                        Destroy(boxCollidersGO);
                        boxCollidersGO = null;
                        colliderGO = null;
                    }
                }
            }
        }

        // Empty face pairs are removed only in world mode, after the collider has been built from
        // the meshes.
        if (addToGameWorld) {
            if (meshForFace == null) {
                Destroy(face_Tr.gameObject);
                Destroy(faceLow_Tr.gameObject);
            }

            if (meshForColoredFace == null) {
                Destroy(coloredFace_Tr.gameObject);
                Destroy(coloredFaceLow_Tr.gameObject);
            }

            if (part.Model.IsLocked)
                Lock();
        }
	}

    void OnEnable() {
        // A colour change asked for while the object was inactive is applied once it is active.
        if (s_isNeedUpdatePartColor) {
            HandleUpdatePartColorByState();
        }
    }

    void OnDisable() {
        // Deactivation stops the coroutines, so the next request has to start them again.
        IsStartedUpdatePartColorByState = false;
        IsStartedRenderProveCoRoutine = false;
    }

    /// <summary>
    /// Removes the handlers draw added, testing the stored model rather than part.Model so the same
    /// conditions apply. It returns the trigger boxes' budget to ColliderCountManager and resets
    /// the shared preview flag directly, without the repaint that the IsPreviewMode setter does.
    /// </summary>
    public void OnDestroy() {
        if (part != null) {
		    part.onTransformChanged -= OnUpdatePartTransform;
		    part.onColorChanged -= OnUpdatePartColor;
            part.onHideChanged -= OnUpdatePartHide;
            if (model != null) {
                if (model.IsRenderedAsSubModel)
                    part.onModelModified -= OnModelModified;
                if (model != null && model.IsModelForGeneratedMesh)
                    EventDelegate.Remove(model.onMeshModified, OnMeshModified);
            }
            part.onSelectionStateChanged -= OnSelectionStateChanged;
        }

        if (colliderGO != null) {
            ColliderCountManager.Instance.DestroyCollidersInGameObject(colliderGO);
            Destroy(colliderGO);
        }
            
        s_isPreviewMode = false;
	}

    /// <summary>
    /// Registered on SelectionManager's onCleared while this element is in Collision. Clearing the
    /// selection resets the collision look and matches the trigger boxes to the preference, and the
    /// handler then removes itself.
    /// </summary>
    void OnUseCollisionChanged() {
        if (State == DrawableElementStateT.Collision) {
            State = DrawableElementStateT.ExitCollision;
            HandleUpdatePartColorByState();
        }
        if (colliderGO != null) {
            colliderGO.SetActive(Preferences.Instance.BelleMexConfig.UseCollisionCheck);
        }
        if (State != DrawableElementStateT.Collision) {
            EventDelegate.Remove(SelectionManager.Instance.onCleared, OnUseCollisionChanged);
        }
    }

	/// <summary>
	/// An entered trigger is handled only with collision checking on, only for colliders on the
	/// Default or Ignore Raycast layers, and while dragging only by an element on Ignore Raycast,
	/// the layer OnSelectionStateChanged gives to selected parts.
	/// </summary>
	void OnTriggerEnter(Collider other) {
        if (!Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
            return;
        }
		if (other.gameObject.layer != LayerMask.NameToLayer("Default") &&
            other.gameObject.layer != LayerMask.NameToLayer("Ignore Raycast"))
			return;

		// only the moving brick should handle collision event
        if (SelectionManager.Instance.IsOnDraggingBrick && gameObject.layer != LayerMask.NameToLayer("Ignore Raycast")) {
			return;
        }

        if (HavingRigidBody == false) {
            // only the root object should handle the collision event
            return;
        }
        // Box colliders sit on a BoxColliders object under their element, so
        // other.transform.parent.parent is the parent of the element that owns the box; hits from
        // this element's own children are ignored.
        if (transform == other.transform.parent.parent) {
            // aggressor is parent, ignore it
            return;
        }

        // Events go up before the divided-part return, so divided pieces report to their parent
        // without changing their own state.
        if (onTriggerCollision != null) {
			onTriggerCollision(DrawableElementStateT.Collision);
        }
        if (onCollision != null) {
            onCollision(other);
        }

        if (isDividedPart) {
            return;
        }

        if (State == DrawableElementStateT.Collision || State == DrawableElementStateT.Disable) {
            return;
        }

        // Collision is entered only from Enable or ExitCollision; the onCleared hook lets a
        // cleared selection undo it.
        State = DrawableElementStateT.Collision;

        EventDelegate.Add(SelectionManager.Instance.onCleared, OnUseCollisionChanged);

        HandleUpdatePartColorByState();
	}

	/// <summary>
	/// Uses the same filters as OnTriggerEnter. While the overlap lasts, it puts an element that
	/// has left Collision, for example through OnUseCollisionChanged, back into Collision.
	/// </summary>
	void OnTriggerStay(Collider other) {
        if (!Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
            return;
        }
        if (other.gameObject.layer != LayerMask.NameToLayer("Default") &&
            other.gameObject.layer != LayerMask.NameToLayer("Ignore Raycast"))
			return;

		// only the moving brick should handle collision event
        if (SelectionManager.Instance.IsOnDraggingBrick && gameObject.layer != LayerMask.NameToLayer("Ignore Raycast")) {
			return;
        }

        if (HavingRigidBody == false) {
            // only the root object should handle the collision event
            return;
        }

        if (transform == other.transform.parent.parent) {
            // aggressor is parent, ignore it
            return;
        }

        if (onTriggerCollision != null) {
			onTriggerCollision(DrawableElementStateT.Collision);
        }
        if (isDividedPart) {
            return;
        }

        if (State == DrawableElementStateT.Collision || State == DrawableElementStateT.Disable) {
            return;
        }

        State = DrawableElementStateT.Collision;

        EventDelegate.Add(SelectionManager.Instance.onCleared, OnUseCollisionChanged);

        HandleUpdatePartColorByState();
	}

	void OnTriggerExit(Collider other) {
        if (!Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
            return;
        }
		if (other.gameObject.layer != LayerMask.NameToLayer("Default") &&
            other.gameObject.layer != LayerMask.NameToLayer("Ignore Raycast"))
			return;		

		// only the moving brick should handle collision event
        if (SelectionManager.Instance.IsOnDraggingBrick && gameObject.layer != LayerMask.NameToLayer("Ignore Raycast")) {
			return;
        }

        if (HavingRigidBody == false) {
            // only the root object should handle the collision event
            return;
        }

        if (transform == other.transform.parent.parent) {
            // aggressor is parent, ignore it
            return;
        }

		if (State == DrawableElementStateT.Disable) {
			return;
		}

		// Exit is only processed from Collision. Parts that are Enable, ExitCollision or Disable
		// stay unchanged. Divided pieces do not take the Collision state on entering, so they
		// forward every exit to their parent.
		if (!isDividedPart && (State == DrawableElementStateT.Enable || State == DrawableElementStateT.ExitCollision)) {
			return;	
		}

        if (onTriggerCollision != null) {
			onTriggerCollision(DrawableElementStateT.ExitCollision);
        }
        if (isDividedPart) {
            return;
        }

        // Leaving Collision also drops the onCleared hook added on entry.
        State = DrawableElementStateT.ExitCollision;

        EventDelegate.Remove(SelectionManager.Instance.onCleared, OnUseCollisionChanged);

        HandleUpdatePartColorByState();
	}

    /// <summary>
    /// Relays a child's trigger state upward first, so the event reaches the root. User-level sub
    /// models keep their own state. Other parents take the child's state and repaint, except that a
    /// parent that is not selected ignores Collision while a brick is being dragged.
    /// </summary>
    private void OnTriggerInSubPartOrDividedPart(DrawableElementStateT state) {
        if (onTriggerCollision != null) {
            onTriggerCollision(state);
        }

        if (State != state) {
            if (!part.Model.IsUserLevelSubModel) {
                if (state == DrawableElementStateT.Collision && !part.IsSelected && SelectionManager.Instance.IsOnDraggingBrick) {
                    return;
                }

                State = state;
                HandleUpdatePartColorByState();
            }
        }
    }
    private void OnCollisionInSubPartOrDividedPart(Collider other) {
        if (onCollision != null) {
            onCollision(other);
        }
    }

	/// <summary>
	/// In preview mode recolours with normal materials, ignoring the state; otherwise repaints by
	/// each part's own state (after the preview). User submodels pass this to
	/// their visible children, with colour 16 inheriting parentColorCode. Hidden elements and
	/// divided parts are skipped.
	/// </summary>
	public void UpdateWOCollisionEffect(int parentColorCode) {
		// Nothing happens without a model, and divided parts are skipped.
		if (part.Model == null) {
			return;
		}

		if (!isDividedPart) {
			if (part.Model.IsUserLevelSubModel) {
				foreach (var kvp in subPartToDEMap) {
					var key = kvp.Key;
					var value = kvp.Value;
					if (value.State == DrawableElementStateT.Hide) {
						continue;
					}
					value.UpdateWOCollisionEffect((key.ColorCode == 16) ? parentColorCode : key.ColorCode);
				}
			} else {
				if (State == DrawableElementStateT.Hide) {
					return;
				}
				// Code 16 takes parentColorCode; in preview the Enable materials are used whatever
				// State holds.
				updatePartColorRecursively(IsPreviewMode ? DrawableElementStateT.Enable : State, ((part.ColorCode == 16) ? parentColorCode : part.ColorCode), part.IsEnabled);
			}
		}
    }
    private bool IsStartedRenderProveCoRoutine { get; set; }
    /// <summary>
    /// Requests are merged: the flag is set and at most one coroutine runs, rendering the probe
    /// once on the next frame. An inactive object only sets the flag.
    /// </summary>
    private void HandleRenderProve() {
        s_isNeedRednerProbe = true;
        if (IsStartedRenderProveCoRoutine || !gameObject.activeInHierarchy) {
            return;
        }

        IsStartedRenderProveCoRoutine = true;
        StartCoroutine(HandleRenderProve_CO());
    }
    private IEnumerator HandleRenderProve_CO() {
        yield return null;

        IsStartedRenderProveCoRoutine = false;
        if (s_isNeedRednerProbe) {
            if (mReflectionProbe != null && mReflectionProbe.enabled) {
				mReflectionProbe.RenderProbe();
            }
            s_isNeedRednerProbe = false;
        }
    }
	/// <summary>
	/// An instance field despite its prefix, so requests are merged per element.
	/// </summary>
	bool s_isNeedRednerProbe = false;

    private bool IsStartedUpdatePartColorByState { get; set; }
    /// <summary>
    /// Plain parts with code 16 are not repainted here. Otherwise the pending flag is set, and a
    /// coroutine is started only if none is running.
    /// </summary>
    private void HandleUpdatePartColorByState() {
        if(!part.Model.IsUserLevelSubModel && part.ColorCode == 16) // ignore the paret with color 16
            return;
        
        s_isNeedUpdatePartColor = true;
        if (IsStartedUpdatePartColorByState) {
            return;
        }

        // A coroutine cannot start on an inactive object. In that case only the pending flag is
        // set, and OnEnable starts the coroutine when the object is shown again.
        if (gameObject.activeInHierarchy) {
            IsStartedUpdatePartColorByState = true;
            StartCoroutine(HandleUpdatePartColorByState_CO());
        }
    }
    /// <summary>
    /// An instance field, set by each request and cleared once a repaint succeeds.
    /// </summary>
    bool s_isNeedUpdatePartColor = false;

    /// <summary>
    /// Starting at -1 lets the first check pass once the frame count reaches 10.
    /// </summary>
    int lastUpdateColorFrame = -1;

    private IEnumerator HandleUpdatePartColorByState_CO() {
        yield return null;

        // Divided parts leave the loop at once.
        while (!isDividedPart && s_isNeedUpdatePartColor) {
            // restrict the update frequency
            if (Mathf.Abs(lastUpdateColorFrame - Time.frameCount) > 10) {
                // Preview shows Collision as Enable.
                var state = (IsPreviewMode && State == DrawableElementStateT.Collision) ? DrawableElementStateT.Enable : State;
                if (updatePartColorRecursively(state, part.ColorCode, part.IsEnabled)) {
                    s_isNeedUpdatePartColor = false;
                }

                lastUpdateColorFrame = Time.frameCount;
            }

            yield return null;
        }
        IsStartedUpdatePartColorByState = false;
    }

    /// <summary>
    /// Set by Lock; makes OnModelModified destroy and recreate all children.
    /// </summary>
    bool m_isLocked = false;
    List<Transform> lockedEdgeList = new List<Transform>();

    /// <summary>
    /// Works the reverse way from OnUpdatePartTransform: writes the transform's local position,
    /// rotation and scale back into the part's matrix, then does the same for each child element.
    /// </summary>
    public void ApplyTransformIntoPart() {
        part.TransformMatrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
        foreach (var kvp in subPartToDEMap) {
            var subDE = kvp.Value;
            subDE.ApplyTransformIntoPart();
        }
    }

    /// <summary>
    /// The values are explicit and not in declaration order; Enable is 0, the default state of a
    /// new element.
    /// </summary>
    public enum DrawableElementStateT {
		Enable = 0,
		Disable = 1,
		Collision = 4,
		ExitCollision = 3,
		Hide = 2,
        DisableWOGhost = 5,
        StabilityTest = 6
	}

	/// <summary>
	/// Signatures for onTriggerCollision and onCollision.
	/// </summary>
	public delegate void StateDelegate(DrawableElementStateT state);
    public delegate void CollisionDelegate(Collider other);
}
