/*
 * Builds and maintains the Unity GameObject tree that renders one LDraw part. It fills the part's
 * face, coloured-face and edge meshes into child transforms, and it spawns child instances of
 * itself from prefabs for any sub-parts. Materials are shared through static per-colour-code
 * caches. Step changes flow from HandleCurrentStepChanged, which picks a state from step order, to
 * UpdateEnableState, which activates or deactivates the object, and then to
 * updatePartColorRecursively, which swaps materials down the sub-part tree. The static
 * IsForInsMode and UseCMYKColor flags pick the resource folder and the colour conversion, and
 * changing either empties the caches. After draw subscribes to the part's events, the part's
 * transform, hide flag and sub-part list are mirrored into the scene until OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;

using System;



/// <summary>
/// One instance sits on each spawned part object. Sub-part objects carry their own instance, and
/// those instances are reached through subPartToDEMap, so every recursive operation here walks that
/// map rather than the Unity hierarchy.
/// </summary>
public class Ins_DrawableElement : MonoBehaviour
{
    GameObject colliderGO;

    /// <summary>
    /// Gets face and coloured-face meshes as collision geometry in draw, but only in the step
    /// editor and only when the part is added to the game world; if it is null, draw builds no
    /// collider.
    /// </summary>
    public MeshCollider meshCollider;
    /// <summary>
    /// Current visual state. It is read by UpdateEnableState to skip work when the requested state
    /// is already applied, and drawSubPart copies it into each new child.
    /// </summary>
    DrawableElement.DrawableElementStateT m_State;

    /// <summary>
    /// Set by draw and dereferenced by most later methods, so draw must run first. A null part
    /// makes UpdateEnableState return at once.
    /// </summary>
    private LDrawPart part;

    /// <summary>
    /// These hold the meshes last assigned in draw; the collider setup and the removal of empty
    /// face children test them for null.
    /// </summary>
    Mesh meshForFace;
    Mesh meshForColoredFace;
    Mesh meshForEdge;

    MeshRenderer mMeshRenderer;
    MeshRenderer mMeshRenderer_LOD1;

    /// <summary>
    /// Stamped with the current frame by OnModelModified, and with the following frame by Start.
    /// </summary>
    public int createdFrame = 0;
    MeshRenderer mColoredMeshRenderer;

    /// <summary>
    /// Copied into every child by drawSubPart. Outside the game world it picks the step-editor
    /// prefab over the preview prefab. When false, draw also listens for hide changes and edge
    /// objects are moved between layers.
    /// </summary>
    public bool IsForStepEditor = true;
    /// <summary>
    /// Selects the Materials/Ins resource folder in every material getter. Changing it goes through
    /// the property so that cached materials from the other folder are dropped.
    /// </summary>
    static bool m_IsForInsMode = false;
    static bool m_UseCMYKColor = false;
    /// <summary>
    /// Prefabs are loaded from Resources on first use and then kept for all instances, because each
    /// drawSubPart call would otherwise repeat the load.
    /// </summary>
    static GameObject partPrefabForRender = null;
    static GameObject partPrefabForStepEditor = null;
    static GameObject partPrefabForStepPreview = null;

    /// <summary>
    /// Shared by every instance. A code's entry is created once, already coloured, by
    /// getMaterialByColorCode, and is reused until ClearCachedColorMap runs.
    /// </summary>
    static Dictionary<int, Material> materialMap = new Dictionary<int, Material>(); // Key Color Code, Value Material
    /// <summary>
    /// A separate cache used by getMaterialForRenderTexture. Chrome and metallic codes map here to
    /// a plain solid material, so these entries can differ from materialMap for the same code.
    /// </summary>
    static Dictionary<int, Material> extraMaterialMapForRenderTexture = new Dictionary<int, Material>(); // for chrome color..

    public static bool IsForInsMode
    {
        get
        {
            return m_IsForInsMode;
        }
        set
        {
            // The cache is emptied after the flag changes, so every material built later comes
            // from the folder that matches the new mode.
            m_IsForInsMode = value;
            ClearCachedColorMap();
        }
    }
    public static bool UseCMYKColor
    {
        get
        {
            // Reads as true only when both CMYK and instruction mode are on. Setting it while
            // instruction mode is off stores the value, but the getter keeps returning false.
            return m_UseCMYKColor && m_IsForInsMode;
        }
        set
        {
            // Cached materials hold colours converted with the old setting, so they are discarded
            // first. Already-drawn parts still point at the old instances until the loops below
            // repaint them.
            m_UseCMYKColor = value;
            ClearCachedColorMap();

            // Repainting touches Unity objects, so a call from another thread only updates the
            // flag and the cache.
            if (!GameWorld.IsMainThread)
                return;
            
            if (Ins_GameWorldForStepEditor.Current != null)
            {
                foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> pair in Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic)
                {
                    DrawableElement.DrawableElementStateT previousState = pair.Value.State;
                    // UpdateEnableState returns early when State already equals the requested
                    // state. Parking State on ExitCollision first makes the call repaint. For
                    // example, an Enable part becomes ExitCollision, then
                    // UpdateEnableState(Enable) sets it back to Enable and reapplies materials
                    // with the new colours.
                    pair.Value.State = DrawableElement.DrawableElementStateT.ExitCollision;
                    pair.Value.UpdateEnableState(previousState);
                }
            }

            if (Ins_GameWorldForRenderStepPreview.Current != null)
            {
                foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> pair in Ins_GameWorldForRenderStepPreview.Current.LDrawPartToDrawableElementDic)
                {
                    DrawableElement.DrawableElementStateT previousState = pair.Value.State;
                    pair.Value.State = DrawableElement.DrawableElementStateT.ExitCollision;
                    pair.Value.UpdateEnableState(previousState);
                }
            }
        }
    }
    public DrawableElement.DrawableElementStateT State { get { return m_State; } set { m_State = value; } }
    static Material mMaterialEdgeForSelectingBrick = null;
    static Material mMaterialEdge = null;
    static Material mMaterialEdgeForBlack = null;
    static Material mMaterialDisableEdge = null;
    static Material mMaterialTransparentEdge = null;

    static Material mMaterialDisable = null;
    static Material mMaterialCollision = null;

    static Material mMaterialColoredVertex = null;

    /// <summary>
    /// Dropping these references makes each lazy getter rebuild its material on its next read,
    /// using the current mode and colour settings. The selecting-brick edge material and the
    /// disable edge material are not reset here, so they keep whatever they were first built with.
    /// </summary>
    public static void ClearCachedColorMap()
    {
        materialMap.Clear();
        extraMaterialMapForRenderTexture.Clear();

        mMaterialDisable = null;
        mMaterialCollision = null;
        mMaterialColoredVertex = null;
        mMaterialEdge = null;
        mMaterialEdgeForBlack = null;
        mMaterialTransparentEdge = null;
    }

    static bool isCollisionColorChange = true;
    public static bool IsCollisionColorChange
    {
        get
        {
            return isCollisionColorChange;
        }
        set
        {
            isCollisionColorChange = value;
        }
    }

    /// <summary>
    /// Always loaded from the non-Ins folder and tinted red, whatever the mode. It is built once
    /// and kept for the life of the program.
    /// </summary>
    public static Material EdgeMaterialForSelectingBrick
    {
        get
        {
            if (mMaterialEdgeForSelectingBrick == null)
            {
                mMaterialEdgeForSelectingBrick = Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
                mMaterialEdgeForSelectingBrick.color = ColorLibrary.Instance.Red;
            }

            return mMaterialEdgeForSelectingBrick;
        }
    }
    public static Material EdgeMaterial
    {
        get
        {
            if (mMaterialEdge == null)
            {
                if (IsForInsMode)
                {
                    mMaterialEdge = Instantiate(Resources.Load("Materials/Ins/MaterialForEdge")) as Material;
                }
                else
                {
                    mMaterialEdge = Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
                }
                mMaterialEdge.color = ColorLibrary.Instance.DefaultEdgeColor;
            }

            return mMaterialEdge;
        }
    }
    /// <summary>
    /// Chosen by getMaterialForEdge for colour code 0. Instruction mode uses a fixed mid-grey at
    /// 0.35 alpha instead of the library colour.
    /// </summary>
    public static Material EdgeMaterialForBlack
    {
        get
        {
            if (mMaterialEdgeForBlack == null)
            {
                if (IsForInsMode)
                {
                    mMaterialEdgeForBlack = Instantiate(Resources.Load("Materials/Ins/MaterialForEdge")) as Material;
                    mMaterialEdgeForBlack.color = new Color(0.5f, 0.5f, 0.5f, 0.35f);
                }
                else
                {
                    mMaterialEdgeForBlack = Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
                    mMaterialEdgeForBlack.color = ColorLibrary.Instance.DefaultEdgeColorForBlack;
                }
            }

            return mMaterialEdgeForBlack;
        }
    }
    /// <summary>
    /// Unlike the other getters, this assigns the loaded asset itself without Instantiate, so
    /// setting its colour writes into the resource-loaded material.
    /// </summary>
    static Material DisableEdgeMaterial
    {
        get
        {
            if (mMaterialDisableEdge == null)
            {
                mMaterialDisableEdge = Resources.Load("Materials/MaterialForDisableEdge") as Material;
                mMaterialDisableEdge.color = ColorLibrary.Instance.DefaultDisableEdgeColor;
            }

            return mMaterialDisableEdge;
        }
    }
    public static Material TransparentEdgeMaterial
    {
        get
        {
            if (mMaterialTransparentEdge == null)
            {
                if (IsForInsMode)
                {
                    mMaterialTransparentEdge = Instantiate(Resources.Load("Materials/Ins/MaterialForTransparentEdge")) as Material;
                }
                else
                {
                    mMaterialTransparentEdge = Instantiate(Resources.Load("Materials/MaterialForTransparentEdge")) as Material;
                }
                mMaterialTransparentEdge.color = ColorLibrary.Instance.DefaultInsTransparentEdgeColor;
            }

            return mMaterialTransparentEdge;
        }
    }
    /// <summary>
    /// Shared by every disabled or collided face in updatePartColorRecursively. It is rebuilt after
    /// ClearCachedColorMap, so a mode change is picked up on the next repaint.
    /// </summary>
    static Material DefaultDisableMaterial
    {
        get
        {
            if (mMaterialDisable == null)
            {
                if (IsForInsMode)
                {
                    mMaterialDisable = Instantiate(Resources.Load("Materials/Ins/MaterialForDisable")) as Material;
                }
                else
                {
                    mMaterialDisable = Instantiate(Resources.Load("Materials/MaterialForDisable")) as Material;
                }
                mMaterialDisable.color = ColorLibrary.Instance.DefaultDisableColor;
            }
            return mMaterialDisable;
        }
    }

    static Material DefaultCollisionMaterial
    {
        get
        {
            if (mMaterialCollision == null)
            {
                if (IsForInsMode)
                {
                    mMaterialCollision = Instantiate(Resources.Load("Materials/Ins/MaterialForSolid")) as Material;
                }
                else
                {
                    mMaterialCollision = Instantiate(Resources.Load("Materials/MaterialForSolid")) as Material;
                }
                mMaterialCollision.color = ColorLibrary.Instance.ColorForCollision;
            }

            return mMaterialCollision;
        }
    }

    /// <summary>
    /// Coloured-face meshes take a single material. Unlike face materials, it gets no per-code
    /// colour here.
    /// </summary>
    static Material DefaultColoredVertexMaterial
    {
        get
        {
            if (mMaterialColoredVertex == null)
            {
                if (IsForInsMode)
                {
                    mMaterialColoredVertex = Instantiate(Resources.Load("Materials/Ins/MaterialForColoredVertex")) as Material;
                }
                else
                {
                    mMaterialColoredVertex = Instantiate(Resources.Load("Materials/MaterialForColoredVertex")) as Material;
                }
            }

            return mMaterialColoredVertex;
        }
    }

    /// <summary>
    /// When the part's model has an atlas, the choice is handed to it, and the per-code material is
    /// passed in as an argument. Without an atlas, a rendering-quality preference of 3 or lower
    /// uses the render-texture cache, and higher values use the main cache.
    /// </summary>
    public Material getMaterial(int colorCode)
    {
        if (part != null && part.Model != null && part.Model.Atlas != null)
        {
            Material mat = part.Model.Atlas.GetMaterialForIns(colorCode, getMaterialByColorCode(colorCode));
            return mat;
        }
        else
        {
            if (Preferences.Instance.Appearance.RenderingQuality <= 3)
            {
                return getMaterialForRenderTexture(colorCode);
            }
            return getMaterialByColorCode(colorCode);
        }
    }
    /// <summary>
    /// On a cache miss it picks a fresh instance by colour category, colours it with the
    /// instruction colour for the code (in CMYK when UseCMYKColor is true), and stores it. On a hit
    /// the switch leaves the cached instance alone, so it is returned unchanged. An unknown code
    /// with no library entry falls back to a solid material.
    /// </summary>
    public Material getMaterialByColorCode(int colorCode)
    {
        Material materialInstance = null;
        bool isNeedToColorize = false;
        if (!materialMap.TryGetValue(colorCode, out materialInstance))
        {
            materialInstance = null;
            isNeedToColorize = true;
        }
        StudioColor studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

        if (studioColor != null)
        {
            switch (ColorLibrary.IndexOfCategoryName(studioColor.CategoryName))
            {
                case 0:
                    if (materialInstance == null)
                    {
                        materialInstance = SolidMaterial;
                    }
                    break;
                case 1:
                    if (materialInstance == null)
                    {
                        materialInstance = TransparentMaterial;
                    }
                    break;
                case 2:
                    if (materialInstance == null)
                    {
                        materialInstance = ChromeMaterial;
                    }
                    break;
                case 3:
                    if (materialInstance == null)
                    {
                        materialInstance = PearlMaterial;
                    }
                    break;
                case 4:
                    if (materialInstance == null)
                    {
                        materialInstance = MetallicMaterial;
                    }
                    break;
                case 5:
                    if (materialInstance == null)
                    {
                        materialInstance = MilkyMaterial;
                    }
                    break;
                case 6:
                    if (materialInstance == null)
                    {
                        materialInstance = GlitterMaterial;
                    }
                    break;
                case 7:
                    // Within the speckle category, code 133 takes the gold variant, code 75 the
                    // copper variant, and every other speckle code the silver one.
                    if (colorCode == 133)
                    {
                        if (materialInstance == null)
                        {
                            materialInstance = SpeckleMaterialGold;
                        }
                    }
                    else if (colorCode == 75)
                    {
                        if (materialInstance == null)
                        {
                            materialInstance = SpeckleMaterialCopper;
                        }
                    }
                    else
                    {
                        if (materialInstance == null)
                        {
                            materialInstance = SpeckleMaterialSilver;
                        }
                    }
                    break;
                case 8:
                    if (materialInstance == null)
                    {
                        materialInstance = RubberMaterial;
                    }
                    break;
            }
        }
        else
        {
            if (materialInstance == null)
            {
                materialInstance = SolidMaterial;
            }
        }
        // Only a freshly built material gets coloured and stored. A cached one already holds its
        // colour from when it was first created.
        if (isNeedToColorize)
        {
            materialInstance.color = ColorLibrary.Instance.GetInsColorForLDrawCode(colorCode, UseCMYKColor);
            materialMap.Add(colorCode, materialInstance);
        }
        return materialInstance;
    }
    /// <summary>
    /// The extra cache is checked first and a hit is returned at once. On a miss, an existing
    /// materialMap entry is reused as the starting point, so one Material object can end up in both
    /// dictionaries. Chrome (2) and metallic (4) always get a new solid instance instead. The
    /// result is then coloured and stored in the extra cache.
    /// </summary>
    public Material getMaterialForRenderTexture(int colorCode)
    {
        Material materialInstance = null;
        bool isNeedToColorize = false;


        // for Render preview
        if (!extraMaterialMapForRenderTexture.TryGetValue(colorCode, out materialInstance))
        {
            materialInstance = null;
            isNeedToColorize = true;

            if (!materialMap.TryGetValue(colorCode, out materialInstance))
            {
                materialInstance = null;
            }

            // then, go to switch category case
        }
        else
        {// founded!
            return materialInstance;
        }

        StudioColor studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

        if (studioColor != null)
        {
            switch (ColorLibrary.IndexOfCategoryName(studioColor.CategoryName))
            {
                #region --- No Changes ---
                case 0:
                    if (materialInstance == null)
                    {
                        materialInstance = SolidMaterial;
                    }
                    break;
                case 1:
                    if (materialInstance == null)
                    {
                        materialInstance = TransparentMaterial;
                    }
                    break;
                #endregion
                #region ---  Changed ---
                // This overwrites any instance taken from materialMap above, so a chrome code
                // never shares the main cache's chrome material here.
                case 2:
                    // for chrome, always return the most simple material implementation
                    {
                        materialInstance = SolidMaterial;
                    }
                    break;
                #endregion
                #region --- No Changes ---
                case 3:
                    if (materialInstance == null)
                    {
                        materialInstance = PearlMaterial;
                    }
                    break;
                #endregion
                #region ---  Changed ---
                case 4:
                    // for metallic, always return the most simple material implementation
                    {
                        materialInstance = SolidMaterial;
                    }
                    break;
                #endregion
                #region --- No Changes ---
                case 5:
                    if (materialInstance == null)
                    {
                        materialInstance = MilkyMaterial;
                    }
                    break;
                case 6:
                    if (materialInstance == null)
                    {
                        materialInstance = GlitterMaterial;
                    }
                    break;
                case 7:
                    if (colorCode == 133)
                    {
                        if (materialInstance == null)
                        {
                            materialInstance = SpeckleMaterialGold;
                        }
                    }
                    else if (colorCode == 75)
                    {
                        if (materialInstance == null)
                        {
                            materialInstance = SpeckleMaterialCopper;
                        }
                    }
                    else
                    {
                        if (materialInstance == null)
                        {
                            materialInstance = SpeckleMaterialSilver;
                        }
                    }
                    break;
                case 8:
                    if (materialInstance == null)
                    {
                        materialInstance = RubberMaterial;
                    }
                    break;
                    #endregion
            }
        }
        else
        {
            if (materialInstance == null)
            {
                materialInstance = SolidMaterial;
            }
        }
        // Always true when this point is reached, because a hit in the extra cache returned
        // earlier. A reused materialMap instance is re-coloured with the same code's colour.
        if (isNeedToColorize)
        {
            materialInstance.color = ColorLibrary.Instance.GetInsColorForLDrawCode(colorCode, UseCMYKColor);
            extraMaterialMapForRenderTexture.Add(colorCode, materialInstance);
        }
        return materialInstance;
    }
    public Material getMaterialForColoredFace()
    {
        return DefaultColoredVertexMaterial;
    }
    /// <summary>
    /// Edge materials are shared singletons, not per-code instances. Categories 0, 2, 3, 4, 7 and 8
    /// get the regular edge, or the black-specific edge for code 0, while 1, 5 and 6 get the
    /// transparent edge. A category index outside these cases leaves the result null, and a code
    /// missing from the library gets the regular edge.
    /// </summary>
    public Material getMaterialForEdge(int colorCode)
    {
        Material materialInstance = null;
        StudioColor studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

        if (studioColor != null)
        {
            switch (ColorLibrary.IndexOfCategoryName(studioColor.CategoryName))
            {
                case 0:
                case 2:
                case 3:
                case 4:
                case 7:
                case 8:
                    if (colorCode == 0)
                    {
                        materialInstance = EdgeMaterialForBlack;
                    }
                    else
                    {
                        materialInstance = EdgeMaterial;
                    }
                    break;
                case 1:
                case 5:
                case 6:
                    materialInstance = TransparentEdgeMaterial;
                    break;
            }
        }
        else
        {
            if (materialInstance == null)
            {
                materialInstance = EdgeMaterial;
            }
        }
        return materialInstance;
    }

    #region Update Material Assets
    /// <summary>
    /// Every getter in this region instantiates a new Material on each read. The per-code caches
    /// above are what keep this down to one instance per colour code.
    /// </summary>
    public Material SolidMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForSolid")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForSolid")) as Material;
        }
    }

    public Material ChromeMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForInsChrome")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForInsChrome")) as Material;
        }
    }

    public Material TransparentMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForTransparent")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForTransparent")) as Material;
        }
    }

    public Material PearlMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForPearl")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForPearl")) as Material;
        }
    }

    public Material MetallicMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForInsMetal")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForInsMetal")) as Material;
        }
    }

    public Material RubberMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForRubber")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForRubber")) as Material;
        }
    }

    /// <summary>
    /// Milky colours load the same transparent asset as TransparentMaterial; only the colour
    /// applied later tells them apart.
    /// </summary>
    public Material MilkyMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForTransparent")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForTransparent")) as Material;
        }
    }

    public Material GlitterMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForGlitter")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForGlitter")) as Material;
        }
    }

    public Material SpeckleMaterialGold
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForSpeckleGold")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForSpeckleGold")) as Material;
        }
    }

    public Material SpeckleMaterialSilver
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForSpeckleSilver")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForSpeckleSilver")) as Material;
        }
    }

    public Material SpeckleMaterialCopper
    {
        get
        {
            if (IsForInsMode)
            {
                return Instantiate(Resources.Load("Materials/Ins/MaterialForSpeckleCopper")) as Material;
            }
            return Instantiate(Resources.Load("Materials/MaterialForSpeckleCopper")) as Material;
        }
    }
    #endregion


    public LDrawPart LDrawPart
    {
        get
        {
            return part;
        }
    }

    /// <summary>
    /// Keyed by the sub-part's LDrawPart and holding the spawned child component. It is filled by
    /// drawSubPart, pruned by OnModelModified, and walked by the recursive state, colour and
    /// highlight methods.
    /// </summary>
    public Dictionary<LDrawPart, Ins_DrawableElement> subPartToDEMap = new Dictionary<LDrawPart, Ins_DrawableElement>();

    /// <summary>
    /// Spawns a child object for one sub-part, registers it, draws it, and then places it with the
    /// sub-part's local transform. The edge transform is passed only when the part joins the game
    /// world or edges are wanted, so a preview-only draw without edges leaves the edge child empty.
    /// </summary>
    public void drawSubPart(LDrawPart subPart, bool isDividedPart, int colorCode, bool addToGameWorld, bool drawEdge)
    {
        GameObject partGo = null;
        if (GameWorld.Current != null)
        {
            // Whenever GameWorld.Current exists the render prefab is used, whatever
            // IsForStepEditor says; the two step prefabs are used only when no game world is
            // present.
            if (partPrefabForRender == null)
            {
                partPrefabForRender = Resources.Load("PartForRender") as GameObject;
            }

            partGo = GameObject.Instantiate(partPrefabForRender);
        }
        else
        {
            if (IsForStepEditor)
            {
                if (partPrefabForStepEditor == null)
                {
                    partPrefabForStepEditor = Resources.Load("InstructionMaker/PartForRenderStep") as GameObject;
                }

                partGo = GameObject.Instantiate(partPrefabForStepEditor);
            }
            else
            {
                if (partPrefabForStepPreview == null)
                {
                    partPrefabForStepPreview = Resources.Load("InstructionMaker/PartForRenderStepPreview") as GameObject;
                }

                partGo = GameObject.Instantiate(partPrefabForStepPreview);
            }

        }
        // The object name joins the part name and the resolved colour code. For example, sub-part
        // A drawn with code 4 becomes "A_4".
        partGo.transform.name = subPart.PartName + "_" + colorCode;
        partGo.transform.SetParent(transform);
        partGo.layer = gameObject.layer;

        Ins_DrawableElement de = partGo.GetComponent<Ins_DrawableElement>();
        de.IsForStepEditor = IsForStepEditor;
        // The child starts in the parent's state, so a later UpdateEnableState call with that same
        // state will not repaint it.
        de.State = State;

        // A second call for the same sub-part replaces the map entry with the new child.
        subPartToDEMap[subPart] = de;

        if (!addToGameWorld && !drawEdge)
        {
            de.draw(subPart, colorCode, partGo.transform.Find("face"), partGo.transform.Find("coloredFace"), null, addToGameWorld, isDividedPart);
        }
        else
        {
            de.draw(subPart, colorCode, partGo.transform.Find("face"), partGo.transform.Find("coloredFace"), partGo.transform.Find("edge"), addToGameWorld, isDividedPart);
        }

        // The transform is applied after draw, so placement uses the sub-part's own scale,
        // position and rotation relative to this object.
        partGo.transform.localScale = subPart.Scale;
        partGo.transform.localPosition = subPart.Position;
        partGo.transform.localRotation = subPart.Rotation;
    }
    /// <summary>
    /// Subscribed to the part's onTransformChanged in draw when the part is added to the game
    /// world. It copies position, rotation and scale into the local transform.
    /// </summary>
    public void OnUpdatePartTransform() // This method is called when Matrix got a new value.
    {
        OnUpdatePartTransform_private();
    }
    private void OnUpdatePartTransform_private()
    {

        transform.localPosition = part.Position;
        transform.localRotation = part.Rotation;
        transform.localScale = part.Scale;
    }
    /// <summary>
    /// Subscribed only outside the step editor. It mirrors the part's hidden flag onto the active
    /// state of the object.
    /// </summary>
    public void OnUpdatePartHide()
    {
        if (part.IsHided)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs when a saved sub-model changes. It marks the current frame, draws any LDrawPart
    /// primitive across all steps that has no child yet, and destroys children whose part no longer
    /// appears. The parameter shadows the part field.
    /// </summary>
    public void OnModelModified(LDrawPart part)
    {
        createdFrame = Time.frameCount;
        // Collects every part still present, so that the second pass can tell which existing
        // children are stale.
        HashSet<LDrawPart> foundPartSet = new HashSet<LDrawPart>();
        // Modify step list
        foreach (var step in part.Model.Steps)
        {
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    LDrawPart oldPart = prim as LDrawPart;

                    // Colour code 16 means "inherit the parent colour". It is resolved for drawing
                    // only, so the sub-part keeps the marker.
                    int childColorCode = oldPart.ColorCode;
                    if (childColorCode == 16)
                    {
                        childColorCode = part.ColorCode;
                    }

                    foundPartSet.Add(oldPart);

                    // Existing children are kept untouched; only parts new to the map are drawn,
                    // with edges following the OutlineEdge preference.
                    if (subPartToDEMap.ContainsKey(oldPart))
                        continue;

                    drawSubPart(oldPart, !part.Model.IsRenderedAsSubModel, childColorCode, addToGameWorld: true, drawEdge: Preferences.Instance.Appearance.OutlineEdge);
                }
            }
        }
        // Stale keys are gathered and removed in a separate loop, because removing from
        // subPartToDEMap while enumerating its Keys would throw.
        HashSet<LDrawPart> removedPartSet = new HashSet<LDrawPart>();

        foreach (LDrawPart oldPart in subPartToDEMap.Keys)
        {
            if (!foundPartSet.Contains(oldPart))
            {
                GameObject.DestroyImmediate(subPartToDEMap[oldPart].gameObject);

                removedPartSet.Add(oldPart);
            }
        }

        foreach (LDrawPart oldPart in removedPartSet)
        {
            subPartToDEMap.Remove(oldPart);
        }
    }

    /// <summary>
    /// Applies a state requested from outside. Enable activates the object and repaints it with its
    /// colours; Hide only deactivates it; DisableWOGhost and every other value activate it and
    /// repaint it with disabled treatment. Each branch returns early when already in that state.
    /// Divided models skip the repaint, and afterwards children whose own model is divided receive
    /// the same state.
    /// </summary>
    public void UpdateEnableState(DrawableElement.DrawableElementStateT parentState = DrawableElement.DrawableElementStateT.Enable, List<LDrawPart> editingPartTree = null)
    {
        if (part == null)
        {
            return;
        }

        #region enableGroup8
        if (parentState == DrawableElement.DrawableElementStateT.Enable)
        {
            if (State == DrawableElement.DrawableElementStateT.Enable)
                return;

            State = DrawableElement.DrawableElementStateT.Enable;

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            // The colour walk starts from this part's own code, so sub-parts with inheriting codes
            // resolve against it.
            if (!part.Model.isDividedModel)
                updatePartColorRecursively(transform, State, part.ColorCode, true);

        }
        else if (parentState == DrawableElement.DrawableElementStateT.Hide)
        {
            // Hiding changes no material; the object is simply deactivated, which hides its
            // children with it.
            if (State == DrawableElement.DrawableElementStateT.Hide)
                return;

            State = DrawableElement.DrawableElementStateT.Hide;

            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
        else if (parentState == DrawableElement.DrawableElementStateT.DisableWOGhost)
        {
            if (State == DrawableElement.DrawableElementStateT.DisableWOGhost)
                return;

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            State = DrawableElement.DrawableElementStateT.DisableWOGhost;

            if (!part.Model.isDividedModel)
                updatePartColorRecursively(transform, State, part.ColorCode, false);
        }
        else
        {

            // Any other value, including Disable, Collision and ExitCollision, ends up here and is
            // stored as Disable.
            if (State == DrawableElement.DrawableElementStateT.Disable)
                return;

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            State = DrawableElement.DrawableElementStateT.Disable;

            if (!part.Model.isDividedModel)
                updatePartColorRecursively(transform, State, part.ColorCode, false);
        }
        // foreach 위에서 color를 칠한 후 실행함
        foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> pair in subPartToDEMap)
        {
            // Divided children run their own enable logic. Those already repainted by the
            // recursive walk have State set to the new value, so for them this call returns at
            // once.
            if (pair.Key.Model.isDividedModel)
                pair.Value.UpdateEnableState(parentState, editingPartTree);
        }
        #endregion
    }

    /// <summary>
    /// Callers pass the element's own transform, so the looked-up component is this instance. It
    /// finds the face, coloured-face and edge children along with their _Low twins, resolves an
    /// inheriting colour code against the parent's, sets colliders and materials for the state, and
    /// then recurses into every mapped child with the resolved code. The return value is always
    /// true.
    /// </summary>
    private bool updatePartColorRecursively(Transform trans, DrawableElement.DrawableElementStateT state, int parentColor, bool isEnabled)
    {
        State = state;
        bool gotoChild = true;

        // Preparation ------------------


        #region getAllComponents
        Ins_DrawableElement de = trans.GetComponent<Ins_DrawableElement>();

        Transform face = trans.Find("face");
        Transform face_low = trans.Find("face_Low");
        Transform coloredFace = trans.Find("coloredFace");
        Transform coloredFace_low = trans.Find("coloredFace_Low");
        Transform edge = trans.Find("edge");
        Transform edge_low = trans.Find("edge_Low");

        LDrawPart part = de.part;

        // The resolved code is what the children receive as their parent colour. For example,
        // parent code 4 with child code 16 gives 4, and a grandchild coded 16 also gets 4.
        int colorCode = part.ColorCode;
        if (colorCode == 16)
        {
            colorCode = parentColor;
        }

        MeshCollider[] colliders = trans.GetComponents<MeshCollider>();
        #endregion
        // ------------------ Preparation
        // ------------------ Finished

        #region prepare
        if (part == null)
        {
            return true;
        }
        // Colliders are switched back on first, except on a selected part, where they keep their
        // current setting. The Disable and DisableWOGhost branches below then turn them off, so
        // only the enabled and collision states leave a part clickable.
        if ((colliders != null) && (!part.IsSelected))
        {
            foreach (MeshCollider collider in colliders)
            {
                collider.enabled = true;
            }
        }
        #endregion
        // Preparation

        switch (state)
        {
            case DrawableElement.DrawableElementStateT.Enable:
            case DrawableElement.DrawableElementStateT.ExitCollision:
            case DrawableElement.DrawableElementStateT.DisableWOGhost:
                #region Set Enable Material
                if (state == DrawableElement.DrawableElementStateT.DisableWOGhost)
                {
                    if (colliders != null)
                    {
                        foreach (MeshCollider collider in colliders)
                        {
                            collider.enabled = false;
                        }

                    }
                }
                // Enable, ExitCollision and DisableWOGhost all paint the real colours. The three
                // materials come from the per-code caches and singletons, so renderers share them
                // rather than owning copies.
                Material mat = getMaterial(colorCode);
                Material coloredMat = getMaterialForColoredFace();
                Material faceEdgeMat = getMaterialForEdge(colorCode);

                if (face != null)
                    face.GetComponent<MeshRenderer>().sharedMaterial = mat;
                if (face_low != null)
                    face_low.GetComponent<MeshRenderer>().sharedMaterial = mat;
                if (coloredFace != null)
                    coloredFace.GetComponent<MeshRenderer>().sharedMaterial = coloredMat;
                if (coloredFace_low != null)
                    coloredFace_low.GetComponent<MeshRenderer>().sharedMaterial = coloredMat;

                if (edge != null)
                    edge.GetComponent<MeshRenderer>().sharedMaterial = faceEdgeMat;
                if (edge_low != null)
                    edge_low.GetComponent<MeshRenderer>().sharedMaterial = faceEdgeMat;

                // In the preview, transparent-looking edges go to the Default layer and all other
                // edges go to the dedicated step-preview edge layer.
                if (!IsForStepEditor)
                {
                    if (faceEdgeMat == TransparentEdgeMaterial)
                    {
                        edge.gameObject.layer = LayerMask.NameToLayer("Default");        // Only exists in the part list sample for now, and it always changes with the model.
                        edge_low.gameObject.layer = LayerMask.NameToLayer("Default")       ;        // Only exists in the part list sample for now, and it always changes with the model.
                    }
                    else
                    {
                        edge.gameObject.layer = LayerMask.NameToLayer("GameWorldForStepPreview_Edge");        // Only exists in the part list sample for now, and it always changes with the model.
                        edge_low.gameObject.layer = LayerMask.NameToLayer("GameWorldForStepPreview_Edge");        // Only exists in the part list sample for now, and it always changes with the model.
                    }
                }

                #endregion
                break;
            case DrawableElement.DrawableElementStateT.Disable:
            case DrawableElement.DrawableElementStateT.Collision:
                #region Disable Material
                // Disable and Collision both paint the shared grey disable material. Only Disable
                // also turns off the colliders.
                if (state == DrawableElement.DrawableElementStateT.Disable)
                {
                    if (colliders != null)
                    {
                        foreach (MeshCollider collider in colliders)
                        {
                            collider.enabled = false;
                        }

                    }
                }
                if (face != null)
                    face.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
                if (face_low != null)
                    face_low.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
                if (coloredFace != null)
                    coloredFace.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
                if (coloredFace_low != null)
                    coloredFace_low.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;

                if (edge != null)
                    edge.GetComponent<MeshRenderer>().sharedMaterial = DisableEdgeMaterial;
                if (edge_low != null)
                    edge_low.GetComponent<MeshRenderer>().sharedMaterial = DisableEdgeMaterial;
                #endregion
                break;
            // Hide changes no material, but the recursion below still runs and stamps the state on
            // every child.
            case DrawableElement.DrawableElementStateT.Hide:
                break;
        }
        #region Propagate Color to Child
        // Last, call it recursively ------
        if (gotoChild)
        {
            // Children whose part is not set yet are skipped, which keeps the walk off objects
            // that draw has not filled.
            foreach (Ins_DrawableElement child in de.subPartToDEMap.Values)
            {
                if (child != null)
                {
                    if (child.part != null)
                    {
                        child.updatePartColorRecursively(child.transform, state, colorCode, isEnabled);
                    }
                }
            }
        }
        #endregion

        // -------
        return gotoChild;
    }

    /// <summary>
    /// Shorthand for a draw that joins the game world, using the part's own colour code.
    /// </summary>
    public void draw(LDrawPart part, Transform face, Transform coloredFace, Transform edge)
    {
        this.draw(part, face, coloredFace, edge, true);
    }
    public void draw(LDrawPart part, Transform face, Transform coloredFace, Transform edge, bool addToGameWorld)
    {
        this.draw(part, part.ColorCode, face, coloredFace, edge, addToGameWorld);
    }

    /// <summary>
    /// Binds this element to a part and builds its visuals. It subscribes to part events, draws
    /// sub-parts as children, and fills the face, coloured-face and edge meshes along with their
    /// low-detail twins. It then builds a collider in the step editor and removes face children
    /// that have no mesh. Sub-model assemblies return after drawing their children, since they
    /// carry no geometry of their own.
    /// </summary>
    public void draw(LDrawPart part, int colorCode, Transform face, Transform coloredFace, Transform edge, bool addToGameWorld, bool isDividedPart = false)
    {
        this.part = part;
        // Only the map entries are cleared here; child objects made by an earlier draw stay in the
        // hierarchy.
        subPartToDEMap.Clear();

        // This is for clean up subPart screen when it removed one of the subPart
        if (addToGameWorld)
        {
            // Transform tracking is always wired. Hide tracking is wired only outside the step
            // editor, and model-change tracking only for models saved as sub-models; OnDestroy
            // undoes the same set.
            part.onTransformChanged += OnUpdatePartTransform;
            if (!IsForStepEditor)
            {
                part.onHideChanged += OnUpdatePartHide;
            }
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                part.onModelModified += OnModelModified;
            }
        }

        // Called with no step it returns before changing anything, so the state copied in by
        // drawSubPart stays as it is.
        HandleCurrentStepChanged();

        // A model rendered as a sub-model gets one child per LDrawPart in every step. Otherwise,
        // an optional list of dividing sub-parts is drawn instead, and those children are flagged
        // as divided parts.
        if (part.Model.IsRenderedAsSubModel)
        {
            List<LDrawStep> stepList = part.Model.Steps;
            foreach (LDrawStep step in stepList)
            {
                foreach (LDrawPrimitive prim in step.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        int childColorCode = prim.ColorCode;
                        if (childColorCode == 16)
                        {
                            childColorCode = colorCode;
                        }

                        drawSubPart((LDrawPart)prim, !part.Model.IsRenderedAsSubModel, childColorCode, addToGameWorld, edge != null);

                    }
                }
            }
        }
        else if (part.Model.subPartsForDividingVertex != null)
        {
            foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
            {
                int childColorCode = subPart.ColorCode;
                if (childColorCode == 16)
                {
                    childColorCode = colorCode;
                }

                drawSubPart(subPart, !part.Model.IsRenderedAsSubModel, childColorCode, addToGameWorld, edge != null);
            }
        }

        // An assembly, or a model with neither face mesh, stops here after its children are drawn.
        if (part.Model.IsRenderedAsSubModel || (part.Model.MeshForFace == null && part.Model.MeshForColoredFace == null))
        {
            return;
        }

        Color insColor = ColorLibrary.Instance.GetInsColorForLDrawCode(colorCode, UseCMYKColor);

        if (!addToGameWorld)
        {
            // The LOD group is removed when the part is not being added to the game world.
            DestroyImmediate(GetComponent<LODGroup>());
        }
        // The library copy feeds the _Low renderers, falling back to the part's own model when the
        // library has no entry for the part name.
        LDrawModel loadedModel = ModelLibrary.Instance.getModelForFileName(part.PartName, true);
        if ( loadedModel == null)
            loadedModel = part.Model;
        meshForFace = part.Model.MeshForFace;

        Material mat = getMaterial(colorCode);
        face.GetComponent<MeshRenderer>().sharedMaterial = mat;
        // This writes the colour into the shared material, so every renderer using the same cached
        // material shows the same value.
        face.GetComponent<MeshRenderer>().sharedMaterial.color = insColor;
        face.GetComponent<MeshFilter>().sharedMesh = meshForFace;


        if (addToGameWorld)
        {
            // The low-detail children are looked up under this transform, so the game-world prefab
            // must contain face_Low, coloredFace_Low and edge_Low beside the main children.
            Transform face_low = transform.Find("face_Low");
            face_low.GetComponent<MeshRenderer>().sharedMaterial = mat;
            face_low.GetComponent<MeshRenderer>().sharedMaterial.color = insColor;
            face_low.GetComponent<MeshFilter>().sharedMesh = loadedModel.MeshForFace;
        }

        meshForColoredFace = part.Model.MeshForColoredFace;

        Material coloredMat = getMaterialForColoredFace();

        coloredFace.GetComponent<MeshFilter>().sharedMesh = meshForColoredFace;
        coloredFace.GetComponent<MeshRenderer>().sharedMaterial = coloredMat;
        if (addToGameWorld)
        {
            Transform coloredFace_low = transform.Find("coloredFace_Low");
            coloredFace_low.GetComponent<MeshFilter>().sharedMesh = loadedModel.MeshForColoredFace;
            coloredFace_low.GetComponent<MeshRenderer>().sharedMaterial = coloredMat;
        }

        // Edges are drawn only when an edge transform was passed and the model has edge geometry.
        if (edge != null && part.Model.MeshForEdge != null)
        {
            Material edgeMat = getMaterialForEdge(colorCode);

            meshForEdge = part.Model.MeshForEdge;
            edge.GetComponent<MeshRenderer>().sharedMaterial = edgeMat;
            edge.GetComponent<MeshFilter>().sharedMesh = meshForEdge;

            Transform edge_low = transform.Find("edge_Low");

            if (addToGameWorld)
            {
                edge_low.GetComponent<MeshRenderer>().sharedMaterial = edgeMat;
                edge_low.GetComponent<MeshFilter>().sharedMesh = loadedModel.MeshForEdge;
            }
            if (!IsForStepEditor)
            {
                if (edgeMat == TransparentEdgeMaterial)
                {
                    edge.gameObject.layer = LayerMask.NameToLayer("Default");        // Only exists in the part list sample for now, and it always changes with the model.
                    edge_low.gameObject.layer = LayerMask.NameToLayer("Default");        // Only exists in the part list sample for now, and it always changes with the model.
                }
                else
                {
                    edge.gameObject.layer = LayerMask.NameToLayer("GameWorldForStepPreview_Edge");        // Only exists in the part list sample for now, and it always changes with the model.
                    edge_low.gameObject.layer = LayerMask.NameToLayer("GameWorldForStepPreview_Edge");        // Only exists in the part list sample for now, and it always changes with the model.
                }
            }
        }

        // Collider geometry comes from whichever meshes exist. When both exist they are merged
        // into one new mesh, unless their combined vertex count reaches 65000; in that case the
        // existing collider takes the face mesh and a second MeshCollider is added for the
        // coloured face. For example, 40000 plus 30000 vertices splits them, while 20000 plus
        // 10000 merges them.
        if (addToGameWorld && IsForStepEditor && !part.Model.IsRenderedAsSubModel && meshCollider != null)
        {
            if (meshForColoredFace == null)
            {
                meshCollider.sharedMesh = meshForFace;
            }
            else if (meshForFace == null)
            {
                meshCollider.sharedMesh = meshForColoredFace;
            }
            else
            {
                if ((meshForFace.vertexCount + meshForColoredFace.vertexCount) >= 65000)
                {
                    meshCollider.sharedMesh = meshForFace;
                    gameObject.AddComponent<MeshCollider>().sharedMesh = meshForColoredFace;
                }
                else
                {
                    // Both meshes share the element's space, so identity transforms merge them
                    // without moving any vertex.
                    CombineInstance[] combine = new CombineInstance[2];

                    combine[0].mesh = meshForFace;
                    combine[0].transform = Matrix4x4.identity;

                    combine[1].mesh = meshForColoredFace;
                    combine[1].transform = Matrix4x4.identity;

                    Mesh mesh = new Mesh();
                    mesh.CombineMeshes(combine);
                    meshCollider.sharedMesh = mesh;
                }
            }
        }

        // meshForFace, meshForColoredFace, meshForEdge
        if (addToGameWorld)
        {
            // Children that have no mesh are removed along with their low-detail twins. Unity's
            // Destroy takes effect at the end of the frame, not immediately.
            if (meshForFace == null)
            {
                Destroy(face.gameObject);
                Destroy(transform.Find("face_Low").gameObject);
            }
            if (meshForColoredFace == null)
            {
                Destroy(coloredFace.gameObject);
                Destroy(transform.Find("coloredFace_Low").gameObject);
            }
        }
    }


    /// <summary>
    /// Works out this part's state from where its step falls relative to the current step, then
    /// applies it through UpdateEnableState. Divided models and a null current step leave the state
    /// unchanged, as does a part belonging to a different model than the current step. A part with
    /// no parent step is hidden.
    /// </summary>
    public void HandleCurrentStepChanged( LDrawStep currentStep = null, bool isForRenderPreview = false)
    {
        if (part.Model.isDividedModel)
            return;

        if(currentStep == null)
        {
            return;
        }

        if (part != null)
        {
            DrawableElement.DrawableElementStateT enableState = DrawableElement.DrawableElementStateT.Enable;

            if (part.ParentStep != null)
            {
                if (part.ParentStep.ParentModel != currentStep.ParentModel)
                    return;

                // Positions are indices in the model's step list. For example, a part in step 2
                // with current step 5 gives 2 < 5, an earlier step, and becomes Disable with
                // ghosting on or DisableWOGhost with it off. A part in step 7 is hidden, and a
                // part in step 5 is enabled. Render previews always use DisableWOGhost for earlier
                // steps.
                int prevIndex = part.ParentStep.ParentModel.Steps.IndexOf(part.ParentStep);
                int currentIndex = currentStep.ParentModel.Steps.IndexOf(currentStep);
                enableState = DrawableElement.DrawableElementStateT.Enable;

                if (prevIndex == currentIndex)
                {
                    enableState = DrawableElement.DrawableElementStateT.Enable;
                }
                else if (prevIndex > currentIndex)
                {
                    enableState = DrawableElement.DrawableElementStateT.Hide;
                }
                else if( isForRenderPreview)
                {
                    enableState = DrawableElement.DrawableElementStateT.DisableWOGhost;
                }
                else if (InstructionModeUIManager.Current == null || InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
                {
                    enableState = DrawableElement.DrawableElementStateT.Disable;
                }
                else if (!InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
                {
                    enableState = DrawableElement.DrawableElementStateT.DisableWOGhost;
                }
                else
                {
                    enableState = DrawableElement.DrawableElementStateT.Enable;
                }


            }
            else
            {
                // Parts not attached to any step are hidden.
                enableState = DrawableElement.DrawableElementStateT.Hide;
            }


            UpdateEnableState(enableState);
        }
    }

    public bool IsDestroyed
    {
        get;
        set;
    }

    /// <summary>
    /// Removes the handlers that draw added. If a collider object is held, its colliders are
    /// released through ColliderCountManager before the object is destroyed, and finally the
    /// element is flagged as destroyed.
    /// </summary>
    public void OnDestroy()
    {
        if (part != null)
        {
            part.onTransformChanged -= OnUpdatePartTransform;
            part.onHideChanged -= OnUpdatePartHide;
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                part.onModelModified -= OnModelModified;
            }
        }
        if (colliderGO != null)
        {
            ColliderCountManager.Instance.DestroyCollidersInGameObject(colliderGO);
            Destroy(colliderGO);
        }
        IsDestroyed = true;
    }

    void Start()
    {
        // Prevent executing code for all sub Parts.
        createdFrame = Time.frameCount + 1;
        // By doing this, we can move only part changed in the UpdateVisibility method.
    }

    /// <summary>
    /// Does the reverse of OnUpdatePartTransform: the object's current local position, rotation and
    /// scale are written back into the part as one matrix.
    /// </summary>
    public void ApplyTransformIntoPart()
    {
        part.TransformMatrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
    }

    /// <summary>
    /// Toggles the outline effect on this element's face and coloured-face renderers, caching the
    /// renderers on first use, and then repeats on every mapped child. User-level sub-models skip
    /// their own renderers but still pass the call down. The face objects are expected to carry an
    /// Outline component.
    /// </summary>
    public void SetHighlight(bool boolValue)
    {
        if (!part.Model.IsUserLevelSubModel)
        {
            if (mMeshRenderer == null)
            {
                if (transform.Find("face") != null)
                {
                    mMeshRenderer = transform.Find("face").GetComponent<MeshRenderer>();
                }
            }
            if (mColoredMeshRenderer == null)
            {
                if (transform.Find("coloredFace") != null)
                {
                    mColoredMeshRenderer = transform.Find("coloredFace").GetComponent<MeshRenderer>();
                }
            }

            if (mMeshRenderer != null)
            {
                // The outline is erased when highlighting is off, so true shows the outline and
                // false hides it.
                mMeshRenderer.GetComponent<cakeslice.Outline>().eraseRenderer = !boolValue;
            }
            if (mColoredMeshRenderer != null)
            {
                mColoredMeshRenderer.GetComponent<cakeslice.Outline>().eraseRenderer = !boolValue;
            }
        }
        if (subPartToDEMap != null)
        {
            foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> pair in subPartToDEMap)
            {
                pair.Value.SetHighlight(boolValue);
            }
        }
    }
}
