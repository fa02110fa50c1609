/*
 * Drives the render dialog's live preview of the active model. Start sets preview mode and creates
 * hidden axis, plate and ground objects at the scene root. It copies the current viewport camera
 * but keeps this camera's culling mask, then restores the orbit from the viewport or a named
 * camera preset. It then hooks orbit events to re-render and raise onChangePreview. The first
 * OnChangeImageSize fits the UITexture to the widget's size and aspect ratio, which triggers the
 * first render. UpdateRenderTexture enables the camera for a single Render into a RenderTexture
 * and copies the pixels into the UITexture's Texture2D. The class also places light-position
 * markers, saves scaled PNG thumbnails for queue items, and on destroy writes the orbit back to
 * the viewport for the default preset.
 */
using Parabox;
using System;
using System.IO;
using UnityEngine;

public class RenderImage_Preview : MonoBehaviour
{
    // === Callback ===

    public delegate void VoidDelegate();

    // === Methods ===

    void Start()
    {
        // Static flag shared by every DrawableElement; it stays true until OnDestroy clears it.
        DrawableElement.IsPreviewMode = true;

        // Instantiate axis
        m_axisGO = Instantiate(Resources.Load("RenderAnimAxis")) as GameObject;
        // Detached to the scene root and hidden; UpdateAnimAxis and UpdateGround decide visibility
        // on each render.
        m_axisGO.transform.SetParent(null);
        m_axisGO.SetActive(false);

        m_axisBottomPlateGO = Instantiate(Resources.Load("RenderAnimAxis")) as GameObject;
        m_axisBottomPlateGO.transform.SetParent(null);
        m_axisBottomPlateGO.SetActive(false);

        // Instantiate ground
        m_groundGO = Instantiate(Resources.Load("RenderGround")) as GameObject;
        m_groundGO.transform.SetParent(null);
        m_groundGO.SetActive(false);

        // 카메라 초기화
        int backupCullingMask = m_camera.cullingMask;
        
        // CopyFrom overwrites every camera setting including the culling mask, which is why the
        // mask is saved just before and restored just after.
        m_camera.CopyFrom(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>());
        
        m_camera.rect = new Rect(Vector3.zero,
                                 new Vector2(m_texture.width, m_texture.height));
        m_camera.cullingMask = backupCullingMask;
     
        // With the default preset the orbit mirrors the viewport's; otherwise it comes from the
        // named preset, and an unknown name leaves the orbit as it is.
        if ( RenderPref.Instance.Eyesight_Camera_PresetName == RenderPref.Eyesight_DefaultPresetName )
        {
			m_orbitControl.apply( ViewportsManager.Instance.CurrentViewport.OrbitControl );
        }
        else
        {
            RenderCameraConfig cameraConfig = null;
            if( RenderManager.Instance.m_RendererConfigDic_Camera.TryGetValue( RenderPref.Instance.Eyesight_Camera_PresetName, out cameraConfig ) )
            {
                // Preset angles are in degrees; for example rotationX 90 gives fai = 90·π/180 ≈
                // 1.5708 radians.
                m_orbitControl.fai = cameraConfig.rotationX * Mathf.PI / 180;
                m_orbitControl.theta = cameraConfig.rotationY * Mathf.PI / 180;
                m_orbitControl.ZoomScale = cameraConfig.zoomScale;

                // Converts back to degrees for Quaternion.Euler with pitch negated; quatY * quatX
                // applies pitch first, then yaw, and the rotated right and downward axes turn the
                // preset's pan into a target position.
                Quaternion quatX = Quaternion.Euler(-m_orbitControl.fai * (180f / Mathf.PI), 0f, 0f);
                Quaternion quatY = Quaternion.Euler(0f, m_orbitControl.theta * (180f / Mathf.PI), 0f);
                Quaternion quat = quatY * quatX;

                m_orbitControl.TargetPos = RenderImage_Contents_Eyesight.CalcTargetPosFromPan(cameraConfig.panX, cameraConfig.panY, quat * Vector3.right, quat * new Vector3(0f, -1f, 0f));
                m_orbitControl.IsNeedToSetTransform = true;
            }
        }

        m_orbitControl.onChangeZoom += ()=>
        {
            if (m_camera.orthographic)
            {
                // Keeps the orthographic view scaled with zoom; for example a zoom distance of 300
                // gives a size of 43.32.
                m_camera.orthographicSize = m_orbitControl.ZoomDistance * 0.1444f;
            }

            UpdateRenderTexture();

            if (onChangePreview != null)
                onChangePreview();
        };
        
        m_orbitControl.onChangePosition += ()=>
        {
            UpdateRenderTexture();

            if (onChangePreview != null)
                onChangePreview();
        };
        
        m_orbitControl.onSetTransform += ()=>
        {
            UpdateRenderTexture();

            if( onChangePreview != null )
                onChangePreview();
        };

        // Any mouse rotation switches the preset combo to Custom.
        m_orbitControl.onChangeRotationByMouse += SetCameraRotationWithCurrentCamera;

        if (RenderPref.Instance.Eyesight_Camera_PresetName == RenderPref.Eyesight_DefaultPresetName)
        {
            SetCameraRotationWithCurrentCamera();
        }

        EventDelegate.Add(m_alignToCenter.onClick, () =>
        {
            // Re-centres the orbit on the active model's bounds centre.
            m_orbitControl.TargetPos = BelleMex.Instance.LoadedFile.ActiveModel.Bounds.center;
        });

        if (RenderPref.Instance.IsCustomSize)
        {
            // forceUpdate bypasses the unchanged-aspect check, so the texture is created and the
            // first render happens here.
            OnChangeImageSize(RenderPref.Instance.CustomWidth, RenderPref.Instance.CustomHeight, true);
        }
        else
        {
            OnChangeImageSize(RenderPref.Instance.ImageWidth, RenderPref.Instance.ImageHeight, true);
        }
    }

    void OnDestroy()
    {
        // The RenderTexture is only created on the first render, so it can still be null.
        if (m_renderTexture != null)
        {
            m_renderTexture.Release();
        }

        Destroy(m_axisGO);
		Destroy(m_axisBottomPlateGO);
        Destroy(m_groundGO);
        
		DrawableElement.IsPreviewMode = false;

        // Only the default preset writes back, so looking through a named preset leaves the main
        // viewport's orbit unchanged.
        if (RenderPref.Instance.Eyesight_Camera_PresetName == RenderPref.Eyesight_DefaultPresetName)
        {
            ViewportsManager.Instance.CurrentViewport.OrbitControl.apply(this.m_orbitControl);
        }
    }

    /// <summary>
    /// Only changes the stored preset; the camera itself is not moved.
    /// </summary>
    public void SetCameraRotationWithCurrentCamera()
    {
        RenderPref renderPref = RenderPref.Instance;

        // 카메라위치 설정콤보박스를 자유 카메라로 설정한다.
        renderPref.Eyesight_CameraPreset = RenderPref.CameraPresetT.Custom;
    }

    public void UpdateRenderTexture()
    {
        // The camera stays disabled between calls (see the end of this method), so it renders only
        // when asked.
        m_camera.enabled = true;

        // Created lazily; OnChangeImageSize releases it and sets it to null so the next call
        // rebuilds it at the new size.
        if (m_renderTexture == null)
        {
            m_renderTexture = RenderTextureGenerator.generateRenderTexture( m_texture.width, m_texture.height, 8, 24 );

            m_camera.targetTexture  = m_renderTexture;            
            m_camera.rect = new Rect(Vector3.zero,
                                     new Vector2(m_texture.width, m_texture.height));
        }

        UpdateAnimAxis();
        UpdateGround();

        UpdateCameraClipRange();

        m_camera.Render();

        // ReadPixels reads from RenderTexture.active, so the preview target is made active briefly
        // and the previous one restored afterwards.
        RenderTexture backup = RenderTexture.active;
        RenderTexture.active = m_renderTexture;

        Texture2D tex = m_texture.mainTexture as Texture2D;
        if (tex == null)
        {
            tex = new Texture2D(m_texture.width, m_texture.height);
            m_texture.mainTexture = tex;
        }

        // Copies the rendered pixels into the CPU texture; Apply uploads them so the UITexture
        // shows the new frame.
        tex.ReadPixels(new Rect(0, 0, m_texture.width, m_texture.height), 0, 0);
        tex.Apply();

        RenderTexture.active = backup;
        m_camera.enabled = false;
    }

    public void OnChangeImageSize(float width, float height, bool forceUpdate = false)
    {
        if (m_texture == null || m_widget == null)
            return;

        // Exact float comparison: resizing with the same width-to-height ratio does nothing unless
        // forceUpdate is set.
        float aspect = width / height;
        if (forceUpdate == false && m_imageAspect == aspect)
        {
            return;
        }

        m_imageAspect = aspect;

        // square
        if (aspect == 1.0f)
        {
            int squareSize = (m_widget.width / 2) * 2; // 짝수면 그대로유지, 홀수면 1을 뺌.
            m_texture.height = m_texture.width = squareSize;
        }
        // landscape
        else if (aspect > 1.0f)
        {
            m_texture.width = m_widget.width;
            // Landscape fills the widget width and scales the height, rounded down to even; for
            // example widget width 801 and image 1920×1080 give 801 × (int)450.56 = 450.
            m_texture.height = (int)(m_widget.width * height / width) / 2 * 2;
        }
        // portrait
        else
        {
            // Portrait fills the widget height; for example height 600 and image 1080×1920 give
            // width (int)337.5 = 337, rounded down to 336.
            m_texture.width = (int)(m_widget.height * width / height) / 2 * 2;
            m_texture.height = m_widget.height;
        }

        m_background.width = m_texture.width;
        m_background.height = m_texture.height;

        // Dropping the old target makes UpdateRenderTexture allocate one that matches the new
        // texture size.
        if (m_renderTexture != null)
        {
            m_renderTexture.Release();
            m_renderTexture = null;
        }

        Texture2D tex = m_texture.mainTexture as Texture2D;
		// A fresh Texture2D at the new size replaces the old one so ReadPixels has a matching
		// destination.
		tex = new Texture2D(m_texture.width, m_texture.height);
		m_texture.mainTexture = tex;
        
        UpdateRenderTexture();
    }

    public void OnChangeBackgroundColor(Color color)
    {
        // Opaque colours: under POVRay the ground plane takes the colour and the camera clears to
        // white; other renderers clear to the colour. Zero alpha clears to transparent and shows
        // the transparency sprite.
        if (color.a > 0)
        {
            if (RenderPref.Instance.RendererType == RenderPref.RendererT.POVRay)
            {
                if (m_groundGO != null)
                {
                    m_groundGO.GetComponent<MeshRenderer>().material.color = color;
                }

                m_camera.backgroundColor = Color.white;
            }
            else
            {
                m_camera.backgroundColor = color;
            }

            m_transparent.gameObject.SetActive(false);
        }
        else
        {
            m_camera.backgroundColor = Color.clear;
            m_transparent.gameObject.SetActive(true);
        }
    }

    public void ShowLightPositionGuide(PovrayPref.LightPositionT lightPosType)
    {
        m_lightPositionGuide.gameObject.SetActive(true);

        const float marginX = 30; // 가로 여백
        const float marginY = 55; // 세로 여백
        const float marginBottom = 30; // 아래쪽 마진
        const float marginTop = 10; // 위쪽 마진

        // For example, a 200×150 guide sprite gives distX 140, distY 110 and leftDown (-70, -45).
        // Front lands at (0, -45), Back at (0, 65), and LeftBack at (-45, 65), since
        // marginYWithoutBottom is 25.
        const float marginYWithoutBottom = marginY - marginBottom;
    
		Vector2 localSize = m_lightPositionGuide.GetComponent<UISprite>().localSize;
		float distX = localSize.x - marginX * 2; // 주좌표의 x 길이
		float distY = localSize.y - (marginBottom + marginTop); // 주좌표의 y 길이

        Vector3 leftDown = new Vector3(-localSize.x / 2 + marginX, -localSize.y / 2 + marginBottom, 0);

        switch( lightPosType )
        {
            case PovrayPref.LightPositionT.LeftFrontWithSub:
                m_mainLight.localPosition = leftDown;
                // The sub-light sits 6 units below the front row on the side opposite the main
                // light.
                m_subLight.localPosition = leftDown + new Vector3(distX, -6, 0);
                m_subLight.gameObject.SetActive( true );
                break;

            case PovrayPref.LightPositionT.LeftFront:
                m_mainLight.localPosition = leftDown;
                m_subLight.gameObject.SetActive( false );
                break;
            
            case PovrayPref.LightPositionT.LeftBack:
                m_mainLight.localPosition = leftDown + new Vector3(marginYWithoutBottom, distY, 0);
                m_subLight.gameObject.SetActive( false );
                break;
            
            case PovrayPref.LightPositionT.Left:
                m_mainLight.localPosition = leftDown + new Vector3(marginYWithoutBottom / 2, distY / 2, 0);
                m_subLight.gameObject.SetActive( false );
                break;

            case PovrayPref.LightPositionT.RightFrontWithSub:
                m_mainLight.localPosition = leftDown + new Vector3(distX, 0, 0);
                m_subLight.localPosition = leftDown + new Vector3(0, -6, 0);
                m_subLight.gameObject.SetActive( true );
                break;

            case PovrayPref.LightPositionT.RightFront:
                m_mainLight.localPosition = leftDown + new Vector3(distX, 0, 0);
                m_subLight.gameObject.SetActive( false );
                break;

            case PovrayPref.LightPositionT.RightBack:
                m_mainLight.localPosition = leftDown + new Vector3(distX - marginYWithoutBottom, distY, 0);
                m_subLight.gameObject.SetActive( false );
                break;

            case PovrayPref.LightPositionT.Right:
                m_mainLight.localPosition = leftDown + new Vector3(distX - marginYWithoutBottom / 2, distY / 2, 0);
                m_subLight.gameObject.SetActive( false );
                break;

            case PovrayPref.LightPositionT.Front:
                m_mainLight.localPosition = leftDown + new Vector3(distX / 2, 0, 0);
                m_subLight.gameObject.SetActive( false );
                break;

            case PovrayPref.LightPositionT.Back:
                m_mainLight.localPosition = leftDown + new Vector3(distX / 2, distY, 0);
                m_subLight.gameObject.SetActive( false );
                break;
        }
    }

    public void HideLightPositionGuide()
    {
        m_lightPositionGuide.gameObject.SetActive( false );
    }

    private void UpdateAnimAxis()
    {
        if ( m_axisGO == null )
        {
            return;
        }

        if ( RenderPref.Instance.IsAnim
            && RenderPrefAnim.Instance.Anim_IsShowRotation )
        {
            Bounds bounds = BelleMex.Instance.LoadedFile.ActiveModel.Bounds;
            // The axis is at least 60 units tall (40 × 1.5); its thickness grows with zoom
            // distance and equals 0.5 at distance 300.
            float axisHeight = Mathf.Max( bounds.size.y, 40 ) * 1.5f;
            float axisSize = 0.5f;
            float axisSizeZoomed = axisSize * ( m_orbitControl.ZoomDistance / 300f );
            m_axisGO.transform.localScale = new Vector3( axisSizeZoomed, axisSize * axisHeight, axisSizeZoomed );
            // Centred so its top is at bounds.max.y; the plate below sits at the same height, and
            // its width is proportional to the bounds diagonal.
            m_axisGO.transform.position = new Vector3( m_orbitControl.TargetPos.x, bounds.max.y - axisHeight / 2, m_orbitControl.TargetPos.z );

            float longAxisLocalLength = bounds.size.magnitude;
            m_axisBottomPlateGO.transform.localScale = new Vector3( axisSize * longAxisLocalLength / 6, axisSizeZoomed / 4, axisSize * longAxisLocalLength / 6 );
            m_axisBottomPlateGO.transform.position = new Vector3( m_orbitControl.TargetPos.x, bounds.max.y, m_orbitControl.TargetPos.z );

            m_axisGO.SetActive( true );
            m_axisBottomPlateGO.SetActive( true );
        }
        else
        {
            m_axisGO.SetActive( false );
            m_axisBottomPlateGO.SetActive( false );
        }
    }

    private void UpdateGround()
    {
        if (m_groundGO == null)
            return;

        Bounds bounds = BelleMex.Instance.LoadedFile.ActiveModel.Bounds;
        // Equivalent to bounds.max.y < camera y; in that case the ground is hidden whatever the
        // renderer.
        if ( -bounds.max.y > -m_camera.transform.position.y)
        {
			m_groundGO.SetActive(false);return;
		}

        // Only POVRay with a non-transparent floor shows the ground; the Eyesight renderers leave
        // it hidden.
        bool isActive = false;
        switch (RenderPref.Instance.RendererType)
        {
            case RenderPref.RendererT.Eyesight:
                break;

            case RenderPref.RendererT.POVRay:
                {
                    if (Preferences.Instance.PovrayPref.IsFloorTrans == true)
                    {
                        isActive = false;
                    }
                    else
                    {
                        isActive = true;
                    }
                } break;

            case RenderPref.RendererT.EyesightAnim:
                {
                }
                break;
        }

        // The plane is placed at the bounds' max corner.
        m_groundGO.transform.position = bounds.max;
        m_groundGO.SetActive( isActive );
    }

    private void UpdateCameraClipRange()
    {
        if ( RenderPref.Instance.RendererType == RenderPref.RendererT.POVRay )
        {
            // POVRay uses a fixed far plane; otherwise it is four times the bounds diagonal plus
            // camera distance, so a diagonal of 100 at distance 400 gives 2000.
            m_camera.farClipPlane = 100000f;
        }
        else
        {
            Bounds bounds = BelleMex.Instance.LoadedFile.ActiveModel.Bounds;
            float radiusOfSphere = bounds.size.magnitude;
            float distToSphere = Vector3.Distance( bounds.center, m_camera.transform.position ); // 모델을 감싸는 구체의 센터와 카메라 사이의 거리
            m_camera.farClipPlane = ( radiusOfSphere + distToSphere ) * 4;
        }
    }

    /// <summary>
    /// Copies the current preview pixels and scales them to fit maxWidth × maxHeight while keeping
    /// the aspect ratio. The result is saved as a PNG beside the queue item's file and cached on
    /// the item.
    /// </summary>
    public void CreateQueueItemTexture( RenderQueueItem queueItem, int maxWidth, int maxHeight )
    {
        Texture origTexture = m_texture.mainTexture;
        
        Texture2D texture = new Texture2D( origTexture.width, origTexture.height );
        texture.SetPixels( ( origTexture as Texture2D ).GetPixels() );

        float textureWidth = maxWidth;
        float textureHeight = maxHeight;
        float textureWHRatio = m_texture.mainTexture.width / textureWidth;
        float textureHWRatio = m_texture.mainTexture.height / textureHeight;
		
		//큰 비율을 기준으로 축소한다.
		if( textureWHRatio > textureHWRatio )
		{
			int scaledWidth = (int)textureWidth;
			int scaledHeight = (int)Mathf.Max( texture.height * ( (float)scaledWidth / texture.width ), 1 );
			TextureScale.Bilinear( texture, scaledWidth, scaledHeight );
		}
		else
		{
			int scaledHeight = (int)textureHeight;
			int scaledWidth = (int)Mathf.Max( texture.width * (( float )scaledHeight / texture.height ), 1 );
			TextureScale.Bilinear( texture, scaledWidth, scaledHeight );
		}
        
        texture.Apply();

        // The PNG takes the LDraw file's path with its extension replaced.
        string imageFilePath = Path.ChangeExtension( queueItem.LDrawFilePath ,"png");
        try
        {
            byte[] bytes = texture.EncodeToPNG();
            FileStream pngFile = File.OpenWrite( imageFilePath );
            pngFile.Write( bytes, 0, bytes.Length );
            pngFile.Close();
            
            queueItem.CachedTexture = texture;
        }
        catch( Exception e )
        {
            // On failure the error is logged and CachedTexture is left unchanged.
            Debug.LogError( e.Message );
        }
    }

    // === Variables ===

    public VoidDelegate onChangePreview;

    // Inspector
    public UIWidget m_widget;
    public Camera m_camera;
    public UITexture m_texture;
    public OrbitControl m_orbitControl;
    /// <summary>
    /// Null until the first render and after each resize.
    /// </summary>
    private RenderTexture m_renderTexture;
    /// <summary>
    /// Last applied width-to-height ratio; 0 until the first sizing.
    /// </summary>
    private float m_imageAspect;
    public Transform m_lightPositionGuide;
    public Transform m_mainLight;
    public Transform m_subLight;
    public UISprite m_background;
    public UISprite m_transparent;
    public SBButton m_alignToCenter;
    private GameObject m_axisGO;
    private GameObject m_axisBottomPlateGO;
    private GameObject m_groundGO;
}
