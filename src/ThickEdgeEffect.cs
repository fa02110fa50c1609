using UnityEngine;

/// <summary>
/// Image effect for the camera it sits on. A disabled helper camera draws only the edge layer into
/// private color and depth textures, and the shader combines them with the rendered image.
/// </summary>
public class ThickEdgeEffect : MonoBehaviour
{
    public Camera sourceCamera;
    public Camera edgeCamera;

    private Shader thickEdgeShader;
    private Material thickEdgeShaderMaterial;

    public RenderTexture edgeRenderTexture;
    public RenderTexture edgeDepthRenderTexture;

    /// <summary>
    /// Static, so one thickness applies to every instance.
    /// </summary>
    [Range(0, 2)]
    public static int lineThickness = 1;

    private void Start()
    {
        CreateMaterialsIfNeeded();

        // Get source camera if not set
        if (sourceCamera == null)
        {
            sourceCamera = GetComponent<Camera>();

            // If there is no camera on the object get the main camera
            if (sourceCamera == null)
            {
                // One of these two sources must yield a camera, because the setup below uses it
                // directly.
                sourceCamera = Camera.main;
            }
        }

        // The main camera needs to generate depth and depth-normals textures
        sourceCamera.depthTextureMode = DepthTextureMode.Depth | DepthTextureMode.DepthNormals;

        // Create edge camera if not set
        if (edgeCamera == null)
        {
            // Create a helper object that will render the edges.
            GameObject edgeCameraObj = new GameObject("Outline Camera");

            // Attach it to the source camera
            edgeCameraObj.transform.parent = sourceCamera.transform;

            // Create the edge camera
            edgeCamera = edgeCameraObj.AddComponent<Camera>();

            // The edge camera needs to be disabled
            edgeCamera.enabled = false;
        }

        // Create a render texture that the edge camera will render the edges to
        if (edgeRenderTexture == null)
        {
            // Sized from the camera for now; OnRenderImage recreates both textures whenever the
            // frame size differs.
            edgeRenderTexture = new RenderTexture(sourceCamera.pixelWidth, sourceCamera.pixelHeight, 0, RenderTextureFormat.Default);
        }

        // Create a render texture that the edge camera will use as its depth buffer
        if (edgeDepthRenderTexture == null)
        {
            edgeDepthRenderTexture = new RenderTexture(sourceCamera.pixelWidth, sourceCamera.pixelHeight, 24, RenderTextureFormat.Depth);
        }

        // Set the edge camera from the source camera
        UpdateEdgeCameraFromSource();
    }

    private void OnDestroy()
    {
        // Release edge camera texture if it is present
        if (edgeRenderTexture != null)
        {
            edgeRenderTexture.Release();
        }

        // Release edge camera depth texture if it is present
        if (edgeDepthRenderTexture != null)
        {
            edgeDepthRenderTexture.Release();
        }

        DestroyMaterials();
    }

    // Called after the camera has finished rendering the scene, allowing us to modify the rendered image before it appears on-screen.
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Make sure edge texture is correct size
        if (edgeRenderTexture.width != source.width || edgeRenderTexture.height != source.height)
        {
            // Detach the camera before the textures behind its target are released.
            edgeCamera.targetTexture = null;

            // Textures are wrong size - release and recreate at correct size
            edgeRenderTexture.Release();
            // Only the color texture's size is checked, so the depth texture is always recreated
            // with it to keep both sizes equal.
            edgeDepthRenderTexture.Release();

            edgeRenderTexture = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB32);
            edgeDepthRenderTexture = new RenderTexture(source.width, source.height, 24, RenderTextureFormat.Depth);
        }

        // Runs every frame so the edge camera follows the source camera's movement and binds any
        // recreated textures.
        UpdateEdgeCameraFromSource();

        // Enable the edge camera and render the edges
        edgeCamera.enabled = true;
        edgeCamera.Render();

        edgeCamera.targetTexture = null;

        // Kept disabled so Unity never renders it on its own; Render above draws it once per
        // frame.
        edgeCamera.enabled = false;

        // Create line by using the render textures set before
        // which were filled by the special edge camera

        // Pass along some data to shader
        thickEdgeShaderMaterial.SetFloat("_ClippingDistance", sourceCamera.farClipPlane - sourceCamera.nearClipPlane);
        thickEdgeShaderMaterial.SetTexture("_EdgeSource", edgeRenderTexture);
        thickEdgeShaderMaterial.SetTexture("_EdgeDepthSource", edgeDepthRenderTexture);
        thickEdgeShaderMaterial.SetInt("_LineThickness", lineThickness);

        // Blit (Block Transfer) the image now it contains edges
        Graphics.Blit(source, destination, thickEdgeShaderMaterial);
    }

    private void CreateMaterialsIfNeeded()
    {
        // Check if shader exist and load if needed
        if (thickEdgeShader == null)
        {
            // Needs a shader named ThickEdgeShader in a Resources folder; Load returns null
            // otherwise.
            thickEdgeShader = Resources.Load<Shader>("ThickEdgeShader");
        }

        // Check if material exist and create if needed
        if (thickEdgeShaderMaterial == null)
        {
            thickEdgeShaderMaterial = new Material(thickEdgeShader);

            // Material is not supposed to show up in the scene
            thickEdgeShaderMaterial.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    private void DestroyMaterials()
    {
        // HideAndDontSave objects are not freed on scene unload, so the material is destroyed
        // explicitly.
        DestroyImmediate(thickEdgeShaderMaterial);

        thickEdgeShader = null;
        thickEdgeShaderMaterial = null;
    }

    // Update the edge camera to use the same configuration as the main camera
    private void UpdateEdgeCameraFromSource()
    {
        // CopyFrom overwrites the mask, background, rect, depth and targets, so the settings below
        // must come after it.
        edgeCamera.CopyFrom(sourceCamera);

        // Also copy the fields that CopyFrom doesn't
        edgeCamera.cullingMask = (1 << LayerMask.NameToLayer("GameWorldForStepPreview_Edge"));
        edgeCamera.backgroundColor = new Color(1, 1, 1, 0);
        edgeCamera.clearFlags = CameraClearFlags.SolidColor;
        edgeCamera.rect = new Rect(0, 0, 1, 1);
        edgeCamera.depthTextureMode = DepthTextureMode.Depth;
        edgeCamera.depth = 0;

        edgeCamera.SetTargetBuffers(this.edgeRenderTexture.colorBuffer, this.edgeDepthRenderTexture.depthBuffer);
    }

}
