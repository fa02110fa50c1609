/*
 * Renders LDraw models, parts and instruction pages off screen with manually driven cameras, and
 * turns the results into textures, PNG bytes, PNG files or a PDF. Camera placement is held in
 * CameraControlInfo objects. The static generators and getNewCameraInfoForStep build them,
 * getAdjustedCameraInfoForStep enlarges the zoom when a step's new parts fall outside the preview
 * area, and GetCameraControlInfo chains them from step to step. The render methods move the shared
 * preview world, or a temporary part object, so the target sits at the origin, and they enable
 * mCamera only around their own Render calls; large outputs go through divideAndMergeRender, which
 * tiles them. Page export coroutines render pages with the instruction camera in density x density
 * tiles, while RenderInsPage queues single-page renders that one coroutine serves at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single scene component that owns the off-screen cameras and offers both the screen-space
/// camera math and the render passes; the static current field lets static helpers reach the active
/// instance.
/// </summary>
public class RenderTextureWorld : MonoBehaviour {
    /// <summary>
    /// Set to the instance in Start; while it is still null, the static GetCameraControlInfo falls
    /// back to the static generator and skips any fit adjustment.
    /// </summary>
    public static RenderTextureWorld current;
    /// <summary>
    /// Off-screen camera used for model, part and step renders; getChildren finds it by name and
    /// disables it, so it draws only when Render is called explicitly.
    /// </summary>
    public Camera mCamera;
    /// <summary>
    /// Child camera that renders instruction pages; getChildren shifts it by m_diffForInstruction
    /// so it looks at the same distant area the exported page items are moved to.
    /// </summary>
    Camera mCameraForInstruction;
    /// <summary>
    /// Counts the pages finished by the current export coroutine, incremented after each page,
    /// while m_instructionRenderingTotal holds that export's page count.
    /// </summary>
    public int m_instructionRenderingProgress;
    public int m_instructionRenderingTotal;

    /// <summary>
    /// Cloned line materials kept only for their colours, which are copied onto the BorderGenerator
    /// outlines drawn around selected bricks (cyan) and the pointed brick (light cyan).
    /// </summary>
    Material materialForSelectingBricks;
    Material materialForPointingBricks;
    /// <summary>
    /// Disabled during the extra overlay pass for selection outlines and enabled again right after
    /// it.
    /// </summary>
    public ThickEdgeEffect m_ThickEdgeEffect;

    /// <summary>
    /// Switched off for the duration of a render at componentScale 1 and switched back on
    /// afterwards.
    /// </summary>
    public UnityStandardAssets.ImageEffects.Antialiasing m_AntialiasingEffect;

    // 放置対象
    GameObject partGameObject;

    // インスタンス生成可能なPrefab
    GameObject partPrefab;
    /// <summary>
    /// Both prefabs are loaded lazily on the first part render; partPrefabForRender is instantiated
    /// when GameWorld.Current exists, partPrefab otherwise.
    /// </summary>
    GameObject partPrefabForRender;

    /// <summary>
    /// Ins_DrawableElement component of the temporary part object built by the part overload of
    /// RenderGameWorldToRenderTexture.
    /// </summary>
    Ins_DrawableElement de;

    /// <summary>
    /// Offset shared by the instruction camera and the page items being exported, placing both 200
    /// units along negative x, away from the main scene.
    /// </summary>
    Vector3 m_diffForInstruction = new Vector3(-200f, 0, 0);

    /// <summary>
    /// Called from Start and must run before any render, because it resolves mCamera. The line
    /// materials are cloned with Instantiate, so changing their colours leaves the loaded asset
    /// untouched. Both cameras end up disabled and draw only through explicit Render calls.
    /// </summary>
    void getChildren() {
        mCamera = GameObject.Find ("RenderTextureCamera").GetComponent<Camera>();
        if (transform.Find("InsRenderTextureCamera") != null) {
            mCameraForInstruction = transform.Find ("InsRenderTextureCamera").GetComponent<Camera> ();
            mCameraForInstruction.enabled = false;
            mCameraForInstruction.transform.position += m_diffForInstruction;
        }

        materialForSelectingBricks = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForLineRenderer")) as Material;
        materialForSelectingBricks.color = Color.cyan;
        materialForPointingBricks = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForLineRenderer")) as Material;
        materialForPointingBricks.color = ColorLibrary.Instance.LightCyan;

        mCamera.enabled = false;
	}

	/// <summary>
	/// 引数のあるstepをターゲットにカメラのサイズを計算します。回転情報を含みます。
	/// </summary>
	/// <param name="currentStep">Current step.</param>
	public void SetCameraForStep(LDrawStep currentStep, CameraControlInfo cameraInfo, int componentScale) {
        // Resetting the preview world first means the camera is computed from an unmoved,
        // unrotated scene, whatever the previous call left behind.
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        cameraInfo.updateCameraTransform(mCamera.transform, 10000);
        cameraInfo.isChanged = false;
        // orthographicScale is divided by componentScale and clamped to at least 1. For example,
        // 300 at scale 4 gives 75, while 3 at scale 4 gives 0.75, which is raised to 1.
        mCamera.orthographicSize = cameraInfo.orthographicScale / componentScale;
        if (mCamera.orthographicSize < 1) mCamera.orthographicSize = 1;

        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            // Instead of orbiting the camera, the world is moved so the target sits at the origin
            // and turned by the model rotation, which is stored in radians and converted to
            // degrees. It is then turned by the inverse of the camera's rotation. The camera is
            // reset to identity rotation on the negative z axis at its former distance from the
            // origin, which gives the same image with an axis-aligned camera.
            Ins_GameWorldForRenderStepPreview.Current.transform.position = new Vector3(-cameraInfo.targetPos.x, -cameraInfo.targetPos.y, -cameraInfo.targetPos.z);
			float angle;
			Vector3 axis;
			Quaternion.Euler (cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg).ToAngleAxis(out angle, out axis);
            // RotateAround is skipped whenever ToAngleAxis yields a NaN or infinite axis
            // component, so the world transform never receives a non-finite axis.
            if(!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) &&
                !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, angle);

            mCamera.transform.rotation.ToAngleAxis(out angle, out axis);
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) &&
                !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, -angle);

            mCamera.transform.rotation = Quaternion.identity;
            mCamera.transform.position = new Vector3(0, 0, -mCamera.transform.position.magnitude);

        }
	}
    /// <summary>
	/// 引数のあるpartをターゲットにスクリーン座標系矩形を返します。
    /// </summary>
	/// <returns>The screen space rect for step.</returns>
	public Rect GetScreenRectForPart(LDrawPart part, CameraControlInfo cameraInfo, int componentScale) {
        // Projects the corners of the part's bounds through the preview world's current transform
        // into screen space and returns their enclosing box.
        Rect rect = new Rect();
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        SetCameraForStep(null, cameraInfo, componentScale);
        Bounds bounds = new Bounds();
        // A default Bounds is centred on the origin, so the first projected vertex sets the centre
        // instead of being encapsulated; otherwise the screen origin would always fall inside the
        // box.
        bool isFirst = true;

        Vector3[] vertices = part.getBoundsVertices(Matrix4x4.identity);
        for (int j = 0; j < vertices.Length; j++) {
            // Requires Ins_GameWorldForRenderStepPreview.Current, whose localToWorldMatrix carries
            // the move and rotation just set by SetCameraForStep.
            Vector3 boundVertexInScreen = mCamera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(vertices[j]));
            if (isFirst) {
                bounds.center = boundVertexInScreen;
                isFirst = false;
            } else {
                bounds.Encapsulate(boundVertexInScreen);
            }
        }

        // Grows the box by 2 pixels in each axis, 1 on each side, before the rect is built.
        bounds.size += new Vector3(2, 2, 2);

        // Position and size are both divided by Screen.height, so the rect is in units of screen
        // height. On a 1080-pixel screen, min (540, 270) and size (108, 54) become (0.5, 0.25) and
        // (0.1, 0.05).
        rect = new Rect((Vector2)bounds.min / (float)Screen.height, (Vector2)bounds.size / (float)Screen.height);

        return rect;
    }


    /// <summary>
    /// 引数のあるstepをターゲットにスクリーン座標系矩形を返します。
    /// </summary>
    /// <returns>The screen space rect for step.</returns>
    public Rect GetScreenRectForStep(LDrawStep currentStep, CameraControlInfo cameraInfo, int componentScale, out Vector3 newTargetPosToSnapToCenter) {
        // Defaults to the current target, which is what a null step returns alongside an empty
        // rect.
        newTargetPosToSnapToCenter = cameraInfo.targetPos;

		Rect rect = new Rect();
        if (currentStep == null) {
            return rect;
        }
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        SetCameraForStep(currentStep, cameraInfo, componentScale);
        Bounds bounds = new Bounds();
        bool isFirst = true;

        // Walks the parent model's steps in order and stops after currentStep, so the box covers
        // every part placed up to and including this step, not only its new parts.
        foreach (LDrawStep step in currentStep.ParentModel.Steps) {
            foreach (LDrawPrimitive primitive in step.SubPrimitives) {
                if (!(primitive is LDrawPart)) {
                    continue;
                }

                LDrawPart part = primitive as LDrawPart;

                Vector3[] vertices = part.getBoundsVertices();
                for (int j = 0; j < vertices.Length; j++) {
                    Vector3 boundVertexInScreen = mCamera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(vertices[j]));
                    if (isFirst) {
                        bounds.center = boundVertexInScreen;
                        isFirst = false;
                    } else {
                        bounds.Encapsulate(boundVertexInScreen);
                    }
                }
            }

            if (step == currentStep) {
                break;
            }
        }

        // The rect is shifted so the screen centre becomes the origin. On a 1920x1080 screen, a
        // box with min (900, 500) and size (200, 100) has centre (1000, 550) and ends up centred
        // at (40, 10).
        rect = new Rect(bounds.min, bounds.size);
		rect.center -= new Vector2 (Screen.width / 2, Screen.height / 2);
        // The box centre, still carrying its projected depth, is turned back into world space and
        // then into the preview world's local space, giving a target position that would put these
        // parts in the middle of the view.
        newTargetPosToSnapToCenter = Ins_GameWorldForRenderStepPreview.Current.transform.worldToLocalMatrix.MultiplyPoint3x4 (mCamera.ScreenToWorldPoint(bounds.center));
		return rect;
    }

    /// <summary>
    /// Works like GetScreenRectForStep, but measures only the parts added in currentStep, fixes
    /// componentScale at 1, and does not return a snap target. A null or empty step returns a zero
    /// rect, and the result is centred on the screen middle in the same way.
    /// </summary>
    public Rect GetScreenRectForNewPartsInStep(LDrawStep currentStep, CameraControlInfo cameraInfo, int textureWidth, int textureHeight) {
        Rect rect = new Rect();
        if (currentStep == null || currentStep.SubPrimitives.Count == 0) {
            return rect;
        }

        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        SetCameraForStep(currentStep, cameraInfo, 1);
        Bounds bounds = new Bounds();
        bool isFirst = true;

        foreach (LDrawPrimitive primitive in currentStep.SubPrimitives) {
            if (!(primitive is LDrawPart)) {
                continue;
            }

            LDrawPart part = primitive as LDrawPart;

            Vector3[] vertices = part.getBoundsVertices();
            for (int j = 0; j < vertices.Length; j++) {
                Vector3 boundVertexInScreen = mCamera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(vertices[j]));
                if (isFirst) {
                    bounds.center = boundVertexInScreen;
                    isFirst = false;
                } else {
                    bounds.Encapsulate(boundVertexInScreen);
                }
            }
        }

        rect = new Rect(bounds.min, bounds.size);
        rect.center -= new Vector2(Screen.width / 2, Screen.height / 2);
        return rect;
    }

    /// <summary>
    /// ステップ目線を描画する際，パーツ視認性が担保されなくなるケースが発生しないようにズームを調整する．
    /// 注意）ズーム調整した状態で現状の回転状態を維持する
    /// </summary>
    /// <returns>The step camera fit tesxture.</returns>
    public CameraControlInfo getAdjustedCameraInfoForStep(LDrawStep step, CameraControlInfo cameraInfo, int textureWidth, int textureHeight, bool fitCameraToStep = true) {
        // A step with no primitives returns null, the same value as "fits", so callers keep their
        // camera. A null step passes this check and yields an empty rect below, which also fits.
        if(step != null && step.SubPrimitives.Count == 0) {
            return null;
        }

        CameraControlInfo newInfo = null;
        Rect screenSpaceStepRect = GetScreenRectForNewPartsInStep(step, cameraInfo, textureWidth, textureHeight);
        // Half the width of a preview that has the texture's aspect ratio and the screen's height.
        // A 1080 screen height with a 1600x900 texture gives 1080*1600/900 = 1920, halved to 960.
        // The centred rect is then compared against ±960 horizontally and ±540 vertically.
        int textureWidthForPreview = (int)(Screen.height * 1f * textureWidth / textureHeight) / 2;
        // 描画領域にスタッドが収まり切らない場合，カメラのオブジェクナルサイズ(Zoom)を変える．
        if (screenSpaceStepRect.max.x > textureWidthForPreview
            || screenSpaceStepRect.max.y > Screen.height / 2
            || screenSpaceStepRect.min.x < -textureWidthForPreview
            || screenSpaceStepRect.min.y < -Screen.height / 2) {
            // CameraInfoを上書きしないようコピーしておく
            newInfo = new CameraControlInfo(cameraInfo);

            if (fitCameraToStep) {
                // The zoom grows by the largest overshoot ratio. With maxX 1200 and the furthest
                // vertical edge at 400, the ratios are 1200/960 = 1.25 and 400/540 ≈ 0.74, so
                // orthographicScale is multiplied by 1.25. With fitCameraToStep false, the copy is
                // returned unchanged but still non-null, which callers read as "does not fit".
                float scale = Mathf.Max(Mathf.Max(screenSpaceStepRect.max.x, -screenSpaceStepRect.min.x) / textureWidthForPreview, Mathf.Max(screenSpaceStepRect.max.y, -screenSpaceStepRect.min.y) / Screen.height * 2);
                newInfo.orthographicScale *= scale;
            }
        }
        // Null means the new parts already fit. A non-null value is always a separate copy, so
        // zoom changes never touch the caller's object.
        return newInfo;
    }

    /// <summary>
    /// ステップ内のスクリーン画面での矩形を算出
    /// </summary>
    /// <returns>The screen space rect from world bound.</returns>
    /// <param name="cameraInfo">Camera info.</param>
    /// <param name="boundsInWorld">Bounds in world.</param>
    public Rect GetScreenSpaceRectFromWorldBound(CameraControlInfo cameraInfo, Bounds boundsInWorld) {
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // Uses only the camera orbit from updateCameraTransform. Unlike SetCameraForStep, it does
        // not move or rotate the preview world, and the orthographic size is not divided by any
        // scale.
        cameraInfo.updateCameraTransform(mCamera.transform, 10000);
        mCamera.orthographicSize = cameraInfo.orthographicScale;


        Rect rect = new Rect();

        rect.center = mCamera.WorldToScreenPoint(boundsInWorld.center);


        // The corners used for sizing come from a box of the same extents re-centred on
        // cameraInfo.targetPos; the original centre serves only for the projected centre above.
        boundsInWorld.center = cameraInfo.targetPos;


        Vector3[] points = new Vector3[8];
        points = new Vector3[8];
        Vector3 halfSize = boundsInWorld.size / 2.0f;
        points[0] = new Vector3(boundsInWorld.center.x - halfSize.x, boundsInWorld.center.y - halfSize.y, boundsInWorld.center.z - halfSize.z);
        points[1] = new Vector3(boundsInWorld.center.x - halfSize.x, boundsInWorld.center.y - halfSize.y, boundsInWorld.center.z + halfSize.z);
        points[2] = new Vector3(boundsInWorld.center.x + halfSize.x, boundsInWorld.center.y - halfSize.y, boundsInWorld.center.z + halfSize.z);
        points[3] = new Vector3(boundsInWorld.center.x + halfSize.x, boundsInWorld.center.y - halfSize.y, boundsInWorld.center.z - halfSize.z);
        points[4] = new Vector3(boundsInWorld.center.x - halfSize.x, boundsInWorld.center.y + halfSize.y, boundsInWorld.center.z - halfSize.z);
        points[5] = new Vector3(boundsInWorld.center.x - halfSize.x, boundsInWorld.center.y + halfSize.y, boundsInWorld.center.z + halfSize.z);
        points[6] = new Vector3(boundsInWorld.center.x + halfSize.x, boundsInWorld.center.y + halfSize.y, boundsInWorld.center.z + halfSize.z);
        points[7] = new Vector3(boundsInWorld.center.x + halfSize.x, boundsInWorld.center.y + halfSize.y, boundsInWorld.center.z - halfSize.z);
        float maxX = 0;
        float maxY =  0;
        float minX = 0;
        float minY = 0;
        // Finds the extremes of the eight projected corners. The first corner seeds all four
        // values, so the zero initialisers never take part.
        for (int i = 0; i < points.Length; i++) {
            Vector3 pos = mCamera.WorldToScreenPoint(points[i]);
            if (i == 0) {
                minX = maxX = pos.x;
                minY = maxY = pos.y;
            } else {
                minX = Mathf.Min(minX, pos.x);
                minY = Mathf.Min(minY, pos.y);
                maxX = Mathf.Max(maxX, pos.x);
                maxY = Mathf.Max(maxY, pos.y);
            }
        }

        rect.width = maxX - minX;
        rect.height = maxY - minY;

        return rect;
    }

    /// <summary>
    /// ワールド座標に対応するスクリーン座標を算出
    /// </summary>
    /// <returns>The screen space position from world position.</returns>
    /// <param name="cameraInfo">Camera info.</param>
    /// <param name="worldPos">Position in world.</param>
    public Vector2 GetScreenSpacePosFromWorldPos(CameraControlInfo cameraInfo, Vector3 worldPos) {
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        cameraInfo.updateCameraTransform(mCamera.transform, 10000);
        mCamera.orthographicSize = cameraInfo.orthographicScale;


        // Instead of moving the preview world, the point itself is turned about targetPos by the
        // model rotation, matching what the preview world does to its contents. The screen depth
        // is dropped by the conversion to Vector2.
        Quaternion rotation = Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg);
        worldPos = rotation * (worldPos - cameraInfo.targetPos) + cameraInfo.targetPos;

        return mCamera.WorldToScreenPoint(worldPos);
    }

    /// <summary>
    /// Returns the world-space movement between two screen points, expressed in the model's
    /// unrotated frame. Both points are converted to world space with z 0, then the inverse of the
    /// model rotation (rotation only, no translation) is applied to each, so the difference can be
    /// added directly to positions in model coordinates.
    /// </summary>
    public Vector3 GetWorldPosDiffFromScreenPos(CameraControlInfo cameraInfo, Vector2 screenPosFrom, Vector2 screenPosTo) {
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        cameraInfo.updateCameraTransform(mCamera.transform, 10000);
        mCamera.orthographicSize = cameraInfo.orthographicScale;

        Quaternion modelRotation = Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg);

        Matrix4x4 rotMat = Matrix4x4.TRS(Vector3.zero, modelRotation, Vector3.one).inverse;
        return rotMat.MultiplyPoint3x4(mCamera.ScreenToWorldPoint(screenPosTo)) - rotMat.MultiplyPoint3x4(mCamera.ScreenToWorldPoint(screenPosFrom));
    }

	/// <summary>
	/// 現在のカメラの情報を指定したrenderTextureに画像描画します。
	/// </summary>
	/// <param name="renderTexture">Render texture.</param>
    public CameraControlInfo RenderToRenderTexture(LDrawModel model, CameraControlInfo cameraInfo, RenderTexture renderTexture, bool drawEdge, Camera targetCamera = null) {
		// Wraps the model in a temporary LDrawPart with default colour and transform, named after
		// the model file, so the part overload does the drawing.
		LDrawPart part = new LDrawPart ();
		part.Model = model;
		part.PartName = model.FileName;
        return RenderToRenderTexture(part, cameraInfo, renderTexture, drawEdge, targetCamera);
    }

    void DrawMesh(LDrawPart part, Matrix4x4 combinedMatrix, bool drawEdge) {
        // Graphics.DrawMesh only queues a draw for mCamera's next render on layer 0, so this must
        // run before mCamera.Render in the same frame. Faces use the part's colour material, edges
        // are added only when drawEdge is set, and any pre-coloured face mesh uses the shared
        // coloured-face material.
        Graphics.DrawMesh(part.Model.MeshForFace, combinedMatrix, DrawableElement.getMaterialForRenderTexture(part.ColorCode), 0, mCamera);
        if (drawEdge) {
            Graphics.DrawMesh(part.Model.meshForEdge, combinedMatrix, DrawableElement.getMaterialForEdge(part.ColorCode), 0, mCamera);
        }
        if (part.Model.MeshForColoredFace != null) {
            Graphics.DrawMesh(part.Model.MeshForColoredFace, combinedMatrix, DrawableElement.MaterialForColoredFace, 0, mCamera);
        }

        if (part.Model.subPartsForDividingVertex != null) {
            // Sub parts that divide vertices are drawn with the parent's colour code, with their
            // own transform appended to the combined matrix.
            foreach (LDrawPart subPartForDividingVertex in part.Model.subPartsForDividingVertex) {
                Graphics.DrawMesh(subPartForDividingVertex.Model.MeshForFace, combinedMatrix * subPartForDividingVertex.TransformMatrix, DrawableElement.getMaterialForRenderTexture(part.ColorCode), 0, mCamera);
                if (drawEdge) {
                    Graphics.DrawMesh(subPartForDividingVertex.Model.meshForEdge, combinedMatrix * subPartForDividingVertex.TransformMatrix, DrawableElement.getMaterialForEdge(part.ColorCode), 0, mCamera);
                }
                if (subPartForDividingVertex.Model.MeshForColoredFace != null) {
                    Graphics.DrawMesh(subPartForDividingVertex.Model.MeshForColoredFace, combinedMatrix * subPartForDividingVertex.TransformMatrix, DrawableElement.MaterialForColoredFace, 0, mCamera);
                }
            }
        }

        // Sub models are expanded recursively: every LDrawPart in every step is drawn through this
        // method, with its transform chained onto the parent's.
        if (part.Model.IsRenderedAsSubModel) {
            foreach (LDrawStep step in part.Model.Steps) {
                foreach (LDrawPrimitive primitive in step.SubPrimitives) {
                    if (primitive is LDrawPart) {
                        LDrawPart subPart = primitive as LDrawPart;
                        // In the LDraw format, colour 16 means that the part inherits its parent's
                        // colour. The inherited code is written into the sub part only while it
                        // is drawn, and 16 is restored afterwards.
                        bool inheritsColor = subPart.ColorCode == 16;
                        if (inheritsColor) {
                            subPart.ColorCode = part.ColorCode;
                        }
                        DrawMesh(subPart, combinedMatrix * subPart.TransformMatrix, drawEdge);
                        if (inheritsColor) {
                            subPart.ColorCode = 16;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Static lock taken around each render block and shared by every instance of the component.
    /// </summary>
    static object syncRoot = new object ();

    /// <summary>
    /// 現在のカメラの情報を指定したrenderTextureに画像描画します。
    /// </summary>
    /// <param name="renderTexture">Render texture.</param>
    public CameraControlInfo RenderToRenderTexture(LDrawPart part, CameraControlInfo cameraInfo, RenderTexture renderTexture, bool drawEdge, Camera targetCamera = null) {
        // A null part, or a part without a model, returns null before the camera is enabled.
        if (part == null) {
            return null;
        }

        if (part.Model == null) {
            return null;
        }

        mCamera.enabled = true;
		lock(syncRoot) {
            Vector3 diff = new Vector3(-200000f, 0, 0);

            // The mesh is drawn at a large negative x offset and the target is moved by the same
            // offset, so the camera looks at the mesh while it stays far from the scene content.
            DrawMesh(part, Matrix4x4.TRS(diff, Quaternion.identity, Vector3.one), drawEdge);

            Vector3 bounds;
			Vector3 center;
			bounds = part.Model.Bounds.size;
			center = part.Model.Bounds.center;

			if (cameraInfo == null) {
                cameraInfo = new CameraControlInfo();
				// Only a freshly created camera gets a zoom from the bounds: 1.2 times the size
				// magnitude with a floor of 0.6, so a magnitude of 30 gives 36. A provided
				// cameraInfo keeps its zoom, but its targetPos is overwritten, which changes the
				// caller's object.
				cameraInfo.zoomDistance = Mathf.Max (0.6f, bounds.magnitude * 1.2f);
			}
			cameraInfo.targetPos = center + diff;
			cameraInfo.updateCameraTransform(mCamera.transform, 10000);
			cameraInfo.isChanged = false;
			mCamera.targetTexture = renderTexture;
			// Renders immediately into renderTexture, consuming the queued DrawMesh calls, then
			// detaches the texture.
			mCamera.Render();

			mCamera.targetTexture = null;
		}
		mCamera.enabled = false;

        return cameraInfo;
    }
    /// <summary>
    /// 現在のカメラの情報を指定したrenderTextureに画像描画します。
    /// </summary>
    /// <param name="renderTexture">Render texture.</param>
    public byte[] RenderToByte(LDrawModel model, RenderTexture renderTexture, bool drawEdge, CameraControlInfo cameraInfo = null, Camera targetCamera = null) {
        // Without a targetCamera, the model is rendered as in RenderToRenderTexture and the whole
        // texture is read. With a targetCamera, mCamera copies that camera and renders the scene
        // layers instead, and the output is cropped or padded to a fixed width-to-height ratio.
        mCamera.enabled = true;
        Texture2D texture = null;
        int x = 0, y = 0;
        if (targetCamera == null) {
            this.RenderToRenderTexture(model, cameraInfo, renderTexture, drawEdge, targetCamera);
            texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        } else {
            // mCamera のパラメータをコピー
            Color bgColor = mCamera.backgroundColor;
            mCamera.CopyFrom(targetCamera);
            // Only the Default, Ignore Raycast and GameWorldForStepPreview_Edge layers are drawn,
            // on a transparent background.
            mCamera.cullingMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast") | 1 << LayerMask.NameToLayer("GameWorldForStepPreview_Edge");
            mCamera.backgroundColor = Color.clear;
            RenderTexture targetTexture = targetCamera.targetTexture;
            mCamera.targetTexture = renderTexture;
            mCamera.Render();
            mCamera.targetTexture = null;
            mCamera.rect = new Rect(0, 0, 1, 1);
            mCamera.backgroundColor = bgColor;

            int width = 0, height = 0;

            // 投影図作成画面より，横長の場合
            if (targetCamera.pixelHeight * 1.37f < targetCamera.pixelWidth) {
                height = targetCamera.pixelHeight;
                width = (int)(targetCamera.pixelHeight * 1.37f);
                x = (width - targetCamera.pixelWidth) / 2;
            } else {
                width = (int)(targetCamera.pixelHeight * 1.37f);
                height = targetCamera.pixelHeight;
                x = (width - targetCamera.pixelWidth) / 2;
            }

            texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            // Pixels are cleared to transparent, so the side margins stay empty when the rendered
            // area is narrower than the texture.
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    // 透明で初期化
                    texture.SetPixel(i, j, Color.clear);
                }
            }
        }
       
        // ReadPixels reads from RenderTexture.active, so the render texture is made active and the
        // previous one is restored afterwards.
        RenderTexture active = RenderTexture.active;
        RenderTexture.active = renderTexture;
        if (targetCamera == null) {
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        } else {
            // A negative x means the render is wider than the output, so reading starts -x pixels
            // further right, cutting equal amounts from both sides (115 in the 1600 example).
            // Otherwise the camera's pixel rect is written at offset x, centring it in the wider
            // texture (85 in the 1200 example).
            if (x < 0) {
                texture.ReadPixels(new Rect(targetCamera.pixelRect.x - x, targetCamera.pixelRect.y, texture.width, texture.height), 0, 0);
            } else {
                texture.ReadPixels(targetCamera.pixelRect, x, y);
            }
        }
        texture.Apply();
        RenderTexture.active = active;
        mCamera.enabled = false;

        // The pixels are returned as PNG bytes; the Texture2D itself is not returned.
        return texture.EncodeToPNG();
    }

    /// <summary>
    /// 現在のカメラの情報を指定したrenderTextureに画像描画します。
    /// </summary>
    /// <param name="renderTexture">Render texture.</param>
    public Texture2D RenderToTexture(Color bgColor, RenderTexture renderTexture, CameraControlInfo cameraInfo = null, Camera targetCamera = null) {
        // targetCamera is required. Its settings, including its viewport, are copied into mCamera;
        // the viewport is then reset to full and bgColor is used for the background. The image is
        // read at renderTexture's full size, and the new Texture2D belongs to the caller.
        mCamera.enabled = true;
        
        // mCamera のパラメータをコピー
        Texture2D resultTexture;
        Color tmpBgColor = mCamera.backgroundColor;
        mCamera.CopyFrom(targetCamera);
        mCamera.rect = new Rect(0, 0, 1, 1);
        mCamera.cullingMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast") | 1 << LayerMask.NameToLayer("GameWorldForStepPreview_Edge");
        mCamera.backgroundColor = bgColor;
        RenderTexture targetTexture = targetCamera.targetTexture;
        mCamera.targetTexture = renderTexture;
        mCamera.Render();

        mCamera.targetTexture = null;
        mCamera.rect = new Rect(0, 0, 1, 1);
        mCamera.backgroundColor = tmpBgColor;

        resultTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);

        // mCameraのtargetTextureからユーザー要求の大きさのresultTextureへ加工
        RenderTexture active = RenderTexture.active;
        RenderTexture.active = renderTexture;
        resultTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        resultTexture.Apply();
        RenderTexture.active = active;
        mCamera.enabled = false;

        return resultTexture;
    }

    /// <summary>
    /// カメラのZoomスケールから、スクリーン座標に対応するワールド座標での光線を出力する
    /// </summary>
    /// <param name="mousePos">Mouse position.</param>
    public Ray GetRayForCameraInfo(CameraControlInfo cameraInfo, Vector3 mousePos) {
        // Unlike the render paths, this leaves the preview world in place and orbits the camera
        // about targetPos by the inverse model rotation, giving the same relative view. Without a
        // preview world, a default Ray is returned.
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            cameraInfo.updateCameraTransform(mCamera.transform, 10000);
            mCamera.orthographicSize = cameraInfo.orthographicScale;
            float angle;
            Vector3 axis;
            Quaternion.Euler (cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg).ToAngleAxis(out angle, out axis);
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) &&
                !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                mCamera.transform.RotateAround(cameraInfo.targetPos, axis, -angle);

            return mCamera.ScreenPointToRay(mousePos);
        }
        return new Ray();
    }

    /// <summary>
    /// 引数のあるmodelを対象にCameraControlInfoクラスの設定値を決定して返します。
    /// </summary>
    /// <returns>The camera control info.</returns>
    /// <param name="step">Step.</param>
    public static CameraControlInfo GetCameraControlInfo(Ins_SerializedLDrawStep serializedStep, int canvasWidth, int canvasHeight, int componentScale,  bool adjustCameraToShowAllNewBricks, bool useCrop = true) {
        // A camera saved as used for this step takes priority over anything computed.
        Ins_StepItemData stepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStep);
        if (stepItemData != null) {
            CameraControlInfo usedInfo = stepItemData.GetUsedCameraControlInfo();
            if (usedInfo != null) return usedInfo;
        }

        // Before Start has set current, only the static generator is available, so no fit
        // adjustment happens.
        if (current == null) {
            return GenerateCameraControlInfoForStep(serializedStep.LDrawStep);
        }

        CameraControlInfo cameraInfo = null;
        // The first step, or an index beyond the serialized list, gets a fresh camera fitted to
        // its new parts.
        if (serializedStep.Index == 0 || Ins_StepItemDataManager.Instance.SerializedStepList.Count <= serializedStep.Index) {
            cameraInfo = current.getNewCameraInfoForStep(serializedStep.LDrawStep, null, canvasWidth, canvasHeight, true, componentScale, adjustCameraToShowAllNewBricks);
        } else {
            // Otherwise the previous step's camera is computed first, recursively: step 3 resolves
            // step 2, which resolves step 1, then step 0, unless one of them has a saved used
            // camera that ends the chain.
            CameraControlInfo prevCameraInfo = GetCameraControlInfo(Ins_StepItemDataManager.Instance.SerializedStepList[serializedStep.Index - 1], canvasWidth, canvasHeight, componentScale, adjustCameraToShowAllNewBricks, useCrop);
            
            // A new camera is generated when this step is first in its own model, or when its new
            // parts don't fit the previous camera. Otherwise the previous object is reused as is,
            // so consecutive steps can share one instance and changing it affects both.
            if (serializedStep.LDrawStep.ParentModel.Steps.IndexOf(serializedStep.LDrawStep) == 0 || current.getAdjustedCameraInfoForStep(serializedStep.LDrawStep, prevCameraInfo, canvasWidth, canvasHeight, true) != null) {
                cameraInfo = current.getNewCameraInfoForStep(serializedStep.LDrawStep, prevCameraInfo, canvasWidth, canvasHeight, true, componentScale, adjustCameraToShowAllNewBricks);
            } else {
                cameraInfo = prevCameraInfo;
            }
        }

        if (stepItemData != null) {
            // The result is stored as the step's default camera, at every level of the recursion.
            stepItemData.DefaultCameraControlInfo = cameraInfo;
        }
        return cameraInfo;
    }

	/// <summary>
	/// 引数のあるmodelを対象にCameraControlInfoクラスの設定値を決定して返します。
	/// </summary>
	/// <returns>The camera control info.</returns>
	/// <param name="model">Model.</param>
    public static CameraControlInfo GenerateCameraControlInfoForModel(LDrawModel model, CameraControlInfo old = null) {
        // A fresh camera starts at fai -π/6 and theta π/6; an old camera is copied, not changed.
        // Zoom is 4.2 times the bounds' size magnitude with a floor of 100 (a magnitude of 50
        // gives 210, and 20 gives 100), and the target is the bounds centre.
        CameraControlInfo cameraInfo = null;
        if (old == null) {
            cameraInfo = new CameraControlInfo();
            cameraInfo.fai = -1f * Mathf.PI / 6;
            cameraInfo.theta = 1f * Mathf.PI / 6;
        } else {
            cameraInfo = new CameraControlInfo(old);
        }
        cameraInfo.zoomDistance = Mathf.Max(100, model.Bounds.size.magnitude * 4.2f);
        cameraInfo.targetPos = model.Bounds.center;
        return cameraInfo;
    }

    /// <summary>
    /// 引数のあるstepを対象にCameraControlInfoクラスの設定値を決定して返します。
    /// </summary>
    /// <returns>The camera control info.</returns>
    /// <param name="step">Step.</param>
    public static CameraControlInfo GenerateCameraControlInfoForStep(LDrawStep step, CameraControlInfo old = null, bool lookAtParentModelCenter = false) {
        // Same as the model version, except that a fresh camera gets theta π/4. A step without a
        // parent model returns the new or copied camera with neither zoom nor target set.
        CameraControlInfo cameraInfo = null;
        if (old == null) {
            cameraInfo = new CameraControlInfo();
            cameraInfo.fai = -1f * Mathf.PI / 6;
            cameraInfo.theta = 1f * Mathf.PI / 4;
        } else {
			cameraInfo = new CameraControlInfo (old);
        }
		if (step.ParentModel == null) {
			return cameraInfo;
		}
        cameraInfo.zoomDistance = Mathf.Max(100, step.ParentModel.Bounds.size.magnitude * 4.2f);

        // The target is either the whole parent model's centre or the centre of the bounds of the
        // parts added in this step, as computed by SelectionManager.getBoundsBricks.
        if (lookAtParentModelCenter) {
            cameraInfo.targetPos = step.ParentModel.Bounds.center;
        } else {
            List<LDrawPart> parts = new List<LDrawPart>();
            foreach(LDrawPrimitive primitive in step.SubPrimitives) {
                if(primitive is LDrawPart) {
                    parts.Add(primitive as LDrawPart);
                }
            }

            cameraInfo.targetPos = SelectionManager.getBoundsBricks(parts).center;
        }
        return cameraInfo;
    }

    /// <summary>
    /// 引数cameraInfoを対象にコピーした新しいCameraControlInfo(コピー）を返します。
    /// 引数がnullの場合は、新規でCameraControlInfo(引数step: 支点,ズーム)を生成します。（回転情報は新規で不正値に設定される）
    /// </summary>
    /// <returns>The camera control info.</returns>
    /// <param name="step">Step.</param>
    /// <param name="cameraInfo">Camera info.</param>
    public CameraControlInfo getNewCameraInfoForStep(LDrawStep step, CameraControlInfo old, int maxWidth, int maxHeight, bool fitCameraToStep = true, int componentScale = 1, bool adjustCameraToShowAllNewBricks = true) {
        // Builds a camera for the step from old, then, if requested, replaces it with the enlarged
        // copy returned when the step's new parts overflow the preview. old itself is only copied.
        CameraControlInfo newInfo = GenerateCameraControlInfoForStep(step, old);

        // 描画領域にステップが収まり切らない場合，カメラの視野角を広げる
        if (adjustCameraToShowAllNewBricks) {
            CameraControlInfo adjustedInfo = getAdjustedCameraInfoForStep(step, newInfo, maxWidth, maxHeight, fitCameraToStep);
            if (adjustedInfo != null) {
                return adjustedInfo;
            }
        }

        return newInfo;
    }

    /// <summary>
    /// 引数のあるモデルを回転したものに対し、テクスチャを生成して、指定座標が中心になるようテクスチャに描画します。
    /// </summary>
    /// <param name="model">Model.</param>
    public Texture2D RenderGameWorldToRenderTexture(LDrawModel model, int maxWidth, int maxHeight, CameraControlInfo cameraInfo, out CameraControlInfo newCameraInfo, bool drawEdge, bool highlightBricksInStep = false, LDrawStep currentStep = null, bool fitCameraToStep = true, bool useCrop = true, int componentScale = 1, bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true) {
        // newCameraInfo stays null unless a camera had to be made, either because none was given
        // or because the step's new parts overflow the given one. A null step then gets the model
        // camera, any other step the step camera.
        newCameraInfo = null;
        if (cameraInfo == null || (currentStep != null && adjustCameraToShowAllNewBricks && getAdjustedCameraInfoForStep(currentStep, cameraInfo, maxWidth, maxHeight, fitCameraToStep) != null)) {
            // カメラの中心をstep全体のbounds center座標とする
            if (currentStep == null)
                cameraInfo = RenderTextureWorld.GenerateCameraControlInfoForModel(model);
            else {
                cameraInfo = getNewCameraInfoForStep(currentStep, cameraInfo, maxWidth, maxHeight, fitCameraToStep, componentScale, adjustCameraToShowAllNewBricks);
            }
            newCameraInfo = cameraInfo;
        }

        // The output texture is allocated at maxWidth x maxHeight and filled by one of the two
        // renderers; the caller owns it.
        Texture2D resultTexture = new Texture2D(maxWidth, maxHeight, TextureFormat.ARGB32, false);
        if (highlightBricksInStep) {
            // Both renderers receive cameraInfo.targetPos as the point to centre on.
            this.RenderGameWorldToRenderTextureWithHighlightBricks(model, cameraInfo, resultTexture, drawEdge, cameraInfo.targetPos, currentStep, useCrop, componentScale, highlightSelectingBrick);
        } else {
            this.RenderGameWorldToRenderTexture(model, cameraInfo, resultTexture, drawEdge, cameraInfo.targetPos, currentStep, useCrop, componentScale, highlightSelectingBrick);
        }
        return resultTexture;
    }

    /// <summary>
    /// 引数のあるモデルを回転したものに対し、テクスチャに描画します。
    /// </summary>
    /// <param name="model">Model.</param>
    public CameraControlInfo RenderGameWorldToRenderTextureWithHighlightBricks(LDrawModel model, CameraControlInfo cameraInfo, Texture2D resultTexture, bool drawEdge, Vector3 renderTargetPos, LDrawStep currentStep = null, bool userCrop = false, int componentScale = 1, bool highlightSelectingBrick = false) {
        // Outline settings come from the document style only when there is a step and style data.
        // Otherwise isHighlightNewPart stays false and the outline effect is simply switched off.
        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        bool isHighlightNewPart = false;
        if (currentStep != null && Ins_InsData.Current != null) {
            isHighlightNewPart = Ins_InsData.Current.StyleData.IsHighlightNewPart;
            if (cakeslice.OutlineEffect.Instance != null) {
                cakeslice.OutlineEffect.Instance.lineColor0 = Ins_InsData.Current.StyleData.HighlightNewPartColor;
                // Thickness scales with componentScale, and corner outlines turn on from 3 upward:
                // a thickness of 2 at scale 2 gives 4, which enables corners.
                cakeslice.OutlineEffect.Instance.lineThickness = Ins_InsData.Current.StyleData.HighlightNewPartThickness * componentScale;
                cakeslice.OutlineEffect.Instance.cornerOutlines = cakeslice.OutlineEffect.Instance.lineThickness >= 3;
            }
        }

        if (cakeslice.OutlineEffect.Instance != null) {
            cakeslice.OutlineEffect.Instance.IsActivated = isHighlightNewPart;
        }

        List<GameObject> childGameObjectList = new List<GameObject>();

        foreach (LDrawStep step in model.Steps) {
            foreach (LDrawPrimitive primitive in step.SubPrimitives) {
                if (!(primitive is LDrawPart)) {
                    continue;
                }

                LDrawPart part = primitive as LDrawPart;
                if (part.IsHided) {
                    continue;
                }

                // Each visible part is marked highlighted when it belongs to currentStep and
                // unmarked otherwise. The lookup requires every visible part to be in the preview
                // world's dictionary.
                if (part.ParentStep == currentStep) {
                    if (isHighlightNewPart) {
                        Ins_GameWorldForRenderStepPreview.Current.LDrawPartToDrawableElementDic[part].SetHighlight(true);
                    }
                } else {
                    if (isHighlightNewPart) {
                        Ins_GameWorldForRenderStepPreview.Current.LDrawPartToDrawableElementDic[part].SetHighlight(false);
                    }
                }
            }
        }

        CameraControlInfo newCameraInfo = RenderGameWorldToRenderTexture(model, cameraInfo, resultTexture, drawEdge, renderTargetPos, currentStep, userCrop, componentScale, highlightSelectingBrick);

        foreach (GameObject childGameObject in childGameObjectList) {
            GameObject.DestroyImmediate(childGameObject);
        }
        childGameObjectList.Clear();

        // The outline effect is switched off again after the render.
        if (cakeslice.OutlineEffect.Instance != null) {
            cakeslice.OutlineEffect.Instance.IsActivated = false;
        }

        return newCameraInfo;
    }

    /// <summary>
    /// 引数のあるモデルを回転したものに対し、テクスチャに描画します。
    /// </summary>
    /// <param name="model">Model.</param>
    public CameraControlInfo RenderGameWorldToRenderTexture(LDrawModel model, CameraControlInfo cameraInfo, Texture2D resultTexture, bool drawEdge, Vector3 center, LDrawStep currentStep = null, bool useCrop = false, int componentScale = 1, bool highlightSelectingBrick = false) {
        // Returns null for a null model. The camera's zoom and target are overwritten from the
        // model bounds and the given centre, and the returned object is the cameraInfo passed in,
        // unless that was null.
        if (model == null) {
            return null;
        }

        if (Ins_GameWorldForRenderStepPreview.Current != null) {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        mCamera.enabled = true;
        List<GameObject> childGameObjectList = new List<GameObject>();

        // Selection outlines are built as BorderGenerator objects under the preview world, one per
        // selected part plus one for the pointed brick, and are destroyed after rendering.
        if (highlightSelectingBrick) {
            // 選択中のパーツ
            foreach (LDrawPart preSelectedPart in SelectionManager.Instance.SelectingList) {
                BorderGenerator bg = BorderGenerator.Instantiate();
                bg.transform.SetParent(Ins_GameWorldForRenderStepPreview.Current.transform);
                childGameObjectList.Add(bg.gameObject);
                bg.bounds = preSelectedPart.Model.Bounds;
                bg.transform.localRotation = preSelectedPart.Rotation;
                bg.transform.position = preSelectedPart.getCenter();
                bg.thickness = 1;
                bg.color = materialForSelectingBricks.color;
                bg.Generate();
            }

            if (SelectionManager.Instance.PointingBrick != null) {
                LDrawPart preSelectedPart = SelectionManager.Instance.PointingBrick;
                BorderGenerator bg = BorderGenerator.Instantiate();
                bg.transform.SetParent(Ins_GameWorldForRenderStepPreview.Current.transform);
                childGameObjectList.Add(bg.gameObject);
                bg.bounds = preSelectedPart.Model.Bounds;
                bg.transform.localRotation = preSelectedPart.Rotation;
                bg.transform.position = preSelectedPart.getCenter();
                bg.thickness = 1;
                bg.color = materialForPointingBricks.color;
                bg.Generate();
            }
        }

        lock (syncRoot) {
            Vector3 bounds;
            bounds = model.Bounds.size;
            if (cameraInfo == null) {
                cameraInfo = new CameraControlInfo();
                cameraInfo.zoomDistance = Mathf.Max(100, bounds.magnitude * 4.2f);
				cameraInfo.fai = -1f * Mathf.PI / 6;
				cameraInfo.theta = 1f * Mathf.PI / 4;
            }
            cameraInfo.zoomDistance = Mathf.Max(100, bounds.magnitude * 4.2f);
            cameraInfo.targetPos = center;
            cameraInfo.updateCameraTransform(mCamera.transform, 10000);
            cameraInfo.isChanged = false;

            Vector2 resultWidthAndHeight;     // 画像化するスクリーンの1/1倍の描画領域のスクリーンスペース座標
            // The orthographic size is set in one of three ways: useCrop scales orthographicScale
            // by the texture-to-screen height ratio, a null step sizes from CalculateTextureSize
            // of the model bounds, and otherwise orthographicScale is used. Each is divided by
            // componentScale.
            if (useCrop) {
                Debug.Log("Who use this param?");
                mCamera.orthographicSize = cameraInfo.orthographicScale * resultTexture.height / Screen.height / componentScale;
            }else if (currentStep == null) {
                // currentStep が nullなのは，主にモデルの全体図を描画するときなど．
                resultWidthAndHeight = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(model.Bounds.size, 1f);
                float initWidth = resultWidthAndHeight.x / resultTexture.width;
                float initHeight = resultWidthAndHeight.y / resultTexture.height;
                // The larger ratio of measured size to texture size decides which measured
                // dimension becomes the orthographic size. A measured size of (800, 600) for a
                // 1000x500 texture gives ratios of 0.8 and 1.2, so the size is 600.
                float scale = Mathf.Max(initWidth, initHeight);

                if (scale == initWidth) {
                    scale = resultWidthAndHeight.x;
                } else {
                    scale = resultWidthAndHeight.y;
                }

                mCamera.orthographicSize = scale / componentScale;
            } else { 
                mCamera.orthographicSize = cameraInfo.orthographicScale / componentScale;
            }

            // Clamped to at least 1 in every branch.
            if (mCamera.orthographicSize < 1) mCamera.orthographicSize = 1;

            // Applies the same world move and rotation as SetCameraForStep, leaving the camera
            // axis-aligned.
            if (Ins_GameWorldForRenderStepPreview.Current != null) {
                Ins_GameWorldForRenderStepPreview.Current.transform.position = new Vector3(-center.x, -center.y, -center.z);
                float angle;
                Vector3 axis;
                Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg).ToAngleAxis(out angle, out axis);
                if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) &&
                    !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                    Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, angle);

                mCamera.transform.rotation.ToAngleAxis(out angle, out axis);
                if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) &&
                    !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                    Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, -angle);

                mCamera.transform.rotation = Quaternion.identity;
                mCamera.transform.position = new Vector3(0, 0, -mCamera.transform.position.magnitude);
            }

            // Antialiasing is turned off only for renders at componentScale 1 and turned back on
            // afterwards.
            if (componentScale == 1) {
                m_AntialiasingEffect.enabled = false;
            }
            // The delegate runs once per tile. With highlightSelectingBrick it also renders a
            // second pass that clears only depth and draws only the ActionPalette layer over the
            // first image, with the thick edge and outline effects off. The culling mask, clear
            // flags and effect states are restored after that pass.
            this.divideAndMergeRender(mCamera, resultTexture, () => {
                mCamera.Render();

                if (highlightSelectingBrick) {
                    bool bg = false;
                    if (cakeslice.OutlineEffect.Instance != null) bg = cakeslice.OutlineEffect.Instance.IsActivated;
                    m_ThickEdgeEffect.enabled = false;
                    if (cakeslice.OutlineEffect.Instance != null) cakeslice.OutlineEffect.Instance.IsActivated = false;

                    int orgCullingMask = mCamera.cullingMask;

                    mCamera.clearFlags = CameraClearFlags.Depth;
                    mCamera.cullingMask = 1 << LayerMask.NameToLayer("ActionPalette");

                    mCamera.Render();

                    mCamera.clearFlags = CameraClearFlags.SolidColor;
                    mCamera.cullingMask = orgCullingMask;
                    m_ThickEdgeEffect.enabled = true;
                    if (cakeslice.OutlineEffect.Instance != null) cakeslice.OutlineEffect.Instance.IsActivated = bg;
                }
            }, componentScale);
            if (componentScale == 1) {
                m_AntialiasingEffect.enabled = true;
            }

            // Borders are destroyed and the preview world is reset to identity before the camera
            // is disabled.
            foreach (GameObject childGameObject in childGameObjectList) {
                GameObject.DestroyImmediate(childGameObject);
            }
            childGameObjectList.Clear();

            if (Ins_GameWorldForRenderStepPreview.Current != null) {
                Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
                Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
            }

            mCamera.enabled = false;
        }

        return cameraInfo;
    }

	/// <summary>
	/// 引数のあるパーツを回転したものに対し、テクスチャに描画します。
	/// </summary>
	/// <param name="part">Part.</param>
    public CameraControlInfo RenderGameWorldToRenderTexture(LDrawPart part, CameraControlInfo cameraInfo, Texture2D resultTexture, bool drawEdge, Camera targetCamera = null, bool useSameScale = false, float partScale = 1.5f) {
        // A hidden part is unhidden here and stays unhidden after the call.
        if (part == null) {
            return null;
        }

        if (part.IsHided) {
            part.IsHided = false;
        }

        if (part.Model == null) {
            return null;
        }

        // 比率を保ったままステップを描画する
        bool temoOrthographic = mCamera.orthographic;
        mCamera.orthographic = true;
        mCamera.enabled = true;
        lock (syncRoot) {
            Vector3 diff = new Vector3(-200000f, 0, 0);

            if (partPrefab == null) {
                partPrefab = Resources.Load("InstructionMaker/PartForRenderStepPreview") as GameObject;
            }

            if (partPrefabForRender == null) {
                partPrefabForRender = Resources.Load("PartForRender") as GameObject;
            }
            // A new part object is instantiated on every call and destroyed at the end; which
            // prefab is used depends on whether GameWorld.Current exists.
            if (GameWorld.Current == null) {
                partGameObject = Instantiate(partPrefab);
            } else {
                partGameObject = Instantiate(partPrefabForRender);
            }
            partGameObject.name = "Part for texture for part";
            partGameObject.transform.SetParent(this.transform);
            partGameObject.transform.localScale = Vector3.one;

            // 選ばれた状態が適応されるのを防ぐため
            partGameObject.tag = "RenderTextureWorld";

            // パーツを画面中央から遠く離れた位置へ置いて，描画過程がユーザーに影響されないようにする．
            partGameObject.transform.localPosition = diff;

            de = (Ins_DrawableElement)partGameObject.GetComponent(typeof(Ins_DrawableElement));
            // Edges are drawn only when requested; otherwise the edge transform is passed as null.
            if (drawEdge) {
                de.draw(part, part.ColorCode, partGameObject.transform.Find("face"), partGameObject.transform.Find("coloredFace"), partGameObject.transform.Find("edge"), false, false);
            } else {
                de.draw(part, part.ColorCode, partGameObject.transform.Find("face"), partGameObject.transform.Find("coloredFace"), null, false, false);
            }

            Vector3 bounds;
            Vector3 center;
            bounds = part.Model.Bounds.size;
            center = part.Model.Bounds.center;

            // A fresh camera gets the part's render angle offset, converted from degrees to
            // radians. Its zoom is 4.2 times the bounds' magnitude, further multiplied by 1.5 /
            // partScale unless useSameScale is set, with a floor of 100. With the default
            // partScale of 1.5, both branches give the same value.
            if (cameraInfo == null) {
                cameraInfo = new CameraControlInfo();
                if (part.Model.PartInfo != null) {
                    cameraInfo.rotationForModel_x += part.Model.PartInfo.renderAngleOffset.x * Mathf.PI / 180;
                    cameraInfo.rotationForModel_y += part.Model.PartInfo.renderAngleOffset.y * Mathf.PI / 180;
                    cameraInfo.rotationForModel_z += part.Model.PartInfo.renderAngleOffset.z * Mathf.PI / 180;
                }

                if(useSameScale) {
                    cameraInfo.zoomDistance = Mathf.Max(100, bounds.magnitude * 4.2f);

                } else {
                    cameraInfo.zoomDistance = Mathf.Max(100, bounds.magnitude * 4.2f * 1.5f / partScale);
                }
            }

            // Without useSameScale, the orthographic size follows the part's size: a magnitude of
            // 45.7 is truncated to 45, giving 30 at partScale 1.5. With useSameScale, it depends
            // only on partScale and the ratio of texture height to document height, so all parts
            // share one scale; this path needs Ins_InsData.Current.
            if (useSameScale == false) {
                mCamera.orthographicSize = ((int)bounds.magnitude) / partScale;
            } else {
                // 部品図を投影図にフィットすると
                // 550cmくらいになるのでそれを基準にScaleを決める
                mCamera.orthographicSize = 550 / partScale * resultTexture.height * 1f / Ins_InsData.Current.DocumentHeight;
            }
            

			cameraInfo.targetPos = center + diff;
            // The target follows the offset part object; the second argument is the orthographic
            // size times 10, rounded up.
            cameraInfo.updateCameraTransform(mCamera.transform, Mathf.CeilToInt(mCamera.orthographicSize * 10));

            float angle;
            Vector3 axis;
            // The model rotation is applied to the part object about the target point, not to the
            // camera.
            Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg).ToAngleAxis(out angle, out axis);
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) &&
                !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                partGameObject.transform.RotateAround(cameraInfo.targetPos, axis, angle);

            cameraInfo.isChanged = false;

            // Always rendered at componentScale 1.
            this.divideAndMergeRender(mCamera, resultTexture, () => {
                mCamera.Render();
            }, 1);

            // Meshes are detached from their filters before the object is destroyed.
            foreach(MeshFilter mf in de.GetComponentsInChildren<MeshFilter>()) {
                mf.mesh = null;
            }

            GameObject.DestroyImmediate(partGameObject);

            if (Ins_GameWorldForRenderStepPreview.Current != null) {
                Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
                Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
            }
        }

        mCamera.enabled = false;
        mCamera.orthographic = temoOrthographic;
        return cameraInfo;
    }

    delegate void VoidDelegate();

    public delegate void VoidCallback();

    /// <summary>
    /// Fills resultTexture by calling renderDelegate once per tile. Tiling is used when the output
    /// exceeds the screen size (capped at 2048) in either axis, or when componentScale isn't 1. It
    /// reads whatever the camera sees, so the camera must be placed before the call.
    /// </summary>
    void divideAndMergeRender(Camera camera, Texture2D resultTexture, VoidDelegate renderDelegate, int componentScale=1) {
        int maxRenderTextureWidth = Mathf.Min(Screen.width, 2048);
        int maxRenderTextureHeight = Mathf.Min(Screen.height, 2048);

        // （異常に）小さい解像度で出力しようとしている場合，普通に描画する
        if (resultTexture.width <= maxRenderTextureWidth && resultTexture.height <= maxRenderTextureHeight && componentScale == 1) {
            RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture(resultTexture.width, resultTexture.height, 8, 24);
            mCamera.targetTexture = renderTexture;
            renderDelegate();

            // mCameraのtargetTextureからユーザー要求の大きさのresultTextureへ加工
            RenderTexture active = RenderTexture.active;
            RenderTexture.active = renderTexture;
            resultTexture.ReadPixels(new Rect(0, 0, resultTexture.width, resultTexture.height), 0, 0);
            resultTexture.Apply();
            RenderTexture.active = active;
            mCamera.targetTexture = null;
            renderTexture.Release();
        } else {
            // Each tile carries a 20-pixel border on every side that is rendered but discarded;
            // halfPadding, 40, is the total border per axis.
            int padding = 20;
            int halfPadding = padding * 2;

            int width = 1;
            int height = 1;
            int actualRenderWidth = resultTexture.width;
            int actualRenderHeight = resultTexture.height;
            int mergeWidth = actualRenderWidth - halfPadding;
            int mergeHeight = actualRenderHeight - halfPadding;

            RenderTexture renderTexture = null;

            // Worked example on a 1920x1080 screen with a 4000x1000 output at scale 1: scale =
            // 4000/1880 ≈ 2.128, so width starts at 3. actualRenderWidth = ceil(1880*2.128/3) + 40
            // = 1334 + 40 = 1374, already even, and width = ceil(4000/1334) = 3 tiles. The height
            // fits, so height stays 1 and actualRenderHeight stays 1000.
            if (resultTexture.width > maxRenderTextureWidth) {
                float scale = resultTexture.width * 1.0f / (maxRenderTextureWidth - halfPadding);
                width = Mathf.CeilToInt(scale);

                actualRenderWidth = Mathf.CeilToInt((maxRenderTextureWidth - halfPadding) * scale / width) + halfPadding;
                // Tile dimensions are kept even.
                if (actualRenderWidth % 2 == 1) {
                    actualRenderWidth += 1;
                }
                width = Mathf.CeilToInt(resultTexture.width * 1.0f / (actualRenderWidth - halfPadding));
            }
            if (resultTexture.height > maxRenderTextureHeight) {
                float scale = resultTexture.height * 1.0f / (maxRenderTextureHeight - halfPadding);
                height = Mathf.CeilToInt(scale);

                actualRenderHeight = Mathf.CeilToInt((maxRenderTextureHeight - halfPadding) * scale / height) + halfPadding;
                if (actualRenderHeight % 2 == 1) {
                    actualRenderHeight += 1;
                }
                height = Mathf.CeilToInt(resultTexture.height * 1.0f / (actualRenderHeight - halfPadding));
            }
            mergeWidth = actualRenderWidth - halfPadding;
            mergeHeight = actualRenderHeight - halfPadding;

            // The orthographic size is rescaled so one tile covers actualRenderHeight output
            // pixels, then multiplied by componentScale; in the example, 1000/1000*1 leaves it
            // unchanged.
            mCamera.orthographicSize = mCamera.orthographicSize * actualRenderHeight / resultTexture.height * componentScale;
            //for non divided ver.
            if (width == 1) {
                mergeWidth = actualRenderWidth;
            }

            if (height == 1) {
                mergeHeight = actualRenderHeight;
            }
            renderTexture = RenderTextureGenerator.generateRenderTexture(actualRenderWidth, actualRenderHeight, 1, 24);
            Vector3 originalPos = mCamera.transform.position;
            RenderTexture originalRenderTexture = RenderTexture.active;

            float shiftX = 0;
            float shiftY = 0;
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {

                    // スクリーンスペースでの移動を行い、
                    // スクリーンスペースからワールドへ変換し、
                    // ワールドでのカメラ移動を行う
                    shiftX = -resultTexture.width / 2f + (mergeWidth / 2) + (mergeWidth * i);
                    shiftY = -resultTexture.height / 2f + (mergeHeight / 2) + (mergeHeight * j);

                    mCamera.targetTexture = renderTexture;
                    mCamera.transform.position = originalPos;
                    mCamera.transform.position = mCamera.ScreenToWorldPoint(new Vector3(mCamera.pixelRect.center.x + shiftX, mCamera.pixelRect.center.y + shiftY, 0));
                    renderDelegate();

                    // mCameraのtargetTextureからユーザー要求の大きさのresultTextureへ加工
                    RenderTexture.active = renderTexture;
                    // The inner part of the tile, skipping the border on split axes, is copied to
                    // (i*mergeWidth, j*mergeHeight), and the last tile takes what remains. The
                    // example copies 1334, 1334 and 1332 columns to x = 0, 1334 and 2668.
                    resultTexture.ReadPixels(
                        new Rect(width == 1 ? 0 : padding, height == 1 ? 0 : padding, (i == width - 1) ? (resultTexture.width - mergeWidth * i) : mergeWidth, (j == height - 1) ? (resultTexture.height - mergeHeight * j) : mergeHeight),
                        i * mergeWidth, j * mergeHeight,
                        false);
                    RenderTexture.active = originalRenderTexture;
                    mCamera.targetTexture = null;
                }
            }
            resultTexture.Apply();
            
            // The camera position, active texture and target are restored, and the tile texture is
            // released.
            mCamera.transform.position = originalPos;
            RenderTexture.active = originalRenderTexture;
            mCamera.targetTexture = null;
            renderTexture.Release();
        }
    }

    /// <summary>
    /// True while a page export coroutine runs.
    /// </summary>
    public static bool IsOnRendering { get; set; }

    /// <summary>
    /// Renders each page meta through the shared pageItem at density = 2 x sizeMultiplier and adds
    /// it as a JPEG page to a PDF written to path. Edge thickness is multiplied by density for the
    /// export and divided back at the end, which also happens after an abort.
    /// </summary>
    public IEnumerator RenderInsPagesAsPdf_CO(string path, int sizeMultiplier, Ins_PageDesign_PageItem pageItem, List<Ins_PageDesign_PageItemMeta> pageMetas) {
        IsOnRendering = true;
		// 書き出しサイズによらずアンチエイリアスをかけたい
        int density = sizeMultiplier * 2;

        ThickEdgeEffect.lineThickness *= density;
        Ins_PageSetupData pageSetup = Ins_InsData.Current.PageSetupData;
        Vector2 originalSize = pageSetup.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
		Vector2 size = originalSize * (float)density;
        Vector4 margins = pageSetup.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * (float)density;

        // The render texture is one paper size; each page of density x density paper sizes is
        // assembled from tiles of it.
        RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture((int)originalSize.x, (int)originalSize.y, 8, 24);

        pageItem.gameObject.SetActive(true);
        pageItem.AdjustPageSize(size, margins, 1f);
        pageItem.SetComponentScale(density);

        // drawingHandler.PageItemも基本画面に無い領域に置く。
        pageItem.transform.position = m_diffForInstruction;

        if (ProgressBox.current == null) {
            ProgressBox.Instance(true, true);
            ProgressBox.current.Text = "Export the instruction...";
            ProgressBox.current.setProgressInfo(0, pageMetas.Count);
        }
        bool isAborted = false;
        // Abort is checked before each page. After an abort, the pages already rendered are
        // dropped and no PDF is written.
        ProgressBox.current.onAbort += () => {
            isAborted = true;
        };

        int total = pageMetas.Count;
        m_instructionRenderingProgress = 0;
        m_instructionRenderingTotal = total;

        // The document title is the file name without extension, or Untitled for an empty path.
        string title = "Untitled";
        if (!String.IsNullOrEmpty(path)) {
            title = System.IO.Path.GetFileNameWithoutExtension(path);
        }
        sharpPDF.pdfDocument myDoc = new sharpPDF.pdfDocument(title, PriviNexManager.Instance.UserName, false);

        for (int index = 0; index < total; index++) {
            if (isAborted) {
                break;
            }
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            
            pageItem.ItemMeta = pageMetas[index];
            // The page is redrawn, and two frames are yielded before rendering so the new content
            // is in place.
            pageItem.ForceToDraw();

            // 色が反映されないので…
            yield return null;
            yield return null;

            // カメラも基本画面とは別の領域におく。
            Vector3 originalPos = mCameraForInstruction.transform.position;
            // The instruction camera's orthographic size is the paper height over its pixel
            // height, and each tile offset is divided by it to get screen pixels.
            mCameraForInstruction.orthographicSize = (originalSize.y) / mCameraForInstruction.pixelHeight;
            Texture2D texture = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);

            RenderTexture rt = RenderTexture.active;
            // With originalSize (800, 600) and density 2, the texture is 1600x1200 and tile (i, j)
            // is written at (800i, 600j). The screen offsets are -400 and +400 divided by the
            // orthographic size horizontally, and -300 and +300 vertically; each tile moves the
            // camera from its original spot.
            for (int i = 0; i < density; i++) {
                for (int j = 0; j < density; j++) {
                    mCameraForInstruction.transform.position = originalPos;
                    mCameraForInstruction.transform.position = mCameraForInstruction.ScreenToWorldPoint(new Vector3(Screen.width / 2 + ((-size.x / 2 + originalSize.x / 2) + originalSize.x * i) / mCameraForInstruction.orthographicSize,
                                                                                                                    Screen.height / 2 + ((-size.y / 2 + originalSize.y / 2) + originalSize.y * j) / mCameraForInstruction.orthographicSize, 0));

                    mCameraForInstruction.targetTexture = renderTexture;
                    mCameraForInstruction.Render();

                    RenderTexture.active = renderTexture;

                    texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), (int)(originalSize.x * i), (int)(originalSize.y * j), false);

                    mCameraForInstruction.targetTexture = null;
                }
            }
            mCameraForInstruction.transform.position = originalPos;

            texture.Apply();
            RenderTexture.active = rt;
            m_instructionRenderingProgress++;

            // Each page is encoded as JPEG and placed on a PDF page of the unscaled paper size,
            // rounded up.
            byte[] ret = texture.EncodeToJPG();

            sharpPDF.pdfPage myFirstPage = myDoc.addPage((int)Mathf.Ceil(originalSize.y), (int)Mathf.Ceil(originalSize.x));
            myFirstPage.addImage(ret, 0, 0, texture.height, texture.width, (int)Mathf.Ceil(originalSize.y), (int)Mathf.Ceil(originalSize.x));
        }

        renderTexture.Release();

        if (!isAborted) {
            myDoc.createPDF(path);
        }

        // 吊るしておかない
        pageItem.gameObject.SetActive(false);
        ThickEdgeEffect.lineThickness /= density;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        IsOnRendering = false;

        yield break;
    }



    /// <summary>
    /// Uses the same tiling as the PDF export, with an optional transparent background, and writes
    /// one PNG per page to directory. The name is the page's 1-based position in the page card list
    /// plus the size multiplier, so page 3 at sizeMultiplier 2 (density 4) becomes 3_2x.png; a page
    /// missing from that list gets 0.
    /// </summary>
    public IEnumerator RenderInsPagesAsPng_CO(string directory, int sizeMultiplier, bool isTransBg, Ins_PageDesign_PageItem pageItem, List<Ins_PageDesign_PageItemMeta> pageMetas) {
        IsOnRendering = true;
		// 書き出しサイズによらずアンチエイリアスをかけたい
		int density = sizeMultiplier * 2;

        ThickEdgeEffect.lineThickness *= density;
		Ins_PageSetupData pageSetup = Ins_InsData.Current.PageSetupData;
		 Vector2 originalSize = pageSetup.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
		Vector2 actualSize = originalSize * (float)density;
        Vector4 margins = pageSetup.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * (float)density;

        RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture((int)originalSize.x, (int)originalSize.y, 8, 24);

        pageItem.gameObject.SetActive(true);
        pageItem.IsTransBgForExport = isTransBg;
        pageItem.AdjustPageSize(actualSize, margins, 1f);
        pageItem.SetComponentScale(density);

        // drawingHandler.PageItemも基本画面に無い領域に置く。
        pageItem.transform.position = m_diffForInstruction;

        if (ProgressBox.current == null) {
            ProgressBox.Instance(true, true);
            ProgressBox.current.Text = "Export the instruction...";
            ProgressBox.current.setProgressInfo(0, pageMetas.Count);
        }
        bool isAborted = false;
        ProgressBox.current.onAbort += () => {
            isAborted = true;
        };

        int total = pageMetas.Count;
        m_instructionRenderingProgress = 0;
        m_instructionRenderingTotal = total;

        for (int index = 0; index < total; index++) {
            if(isAborted) {
                break;
            }
            Resources.UnloadUnusedAssets();
            System.GC.Collect();

            pageItem.ItemMeta = pageMetas [index];
            pageItem.ForceToDraw();

            // 色が反映されないので…
            yield return null;
            yield return null;

            // カメラも基本画面とは別の領域におく。
            Vector3 originalPos = mCameraForInstruction.transform.position;
            mCameraForInstruction.orthographicSize = (originalSize.y) / mCameraForInstruction.pixelHeight;

            // 解像度拡大：書き出しサイズを density x density の区画に分けて描画する
            Texture2D texture = new Texture2D((int)actualSize.x, (int)actualSize.y, TextureFormat.ARGB32, false);

            RenderTexture rt = RenderTexture.active;
            for (int i = 0; i < density; i++) {
                for (int j = 0; j < density; j++) {
                    mCameraForInstruction.transform.position = originalPos;
                    mCameraForInstruction.transform.position = mCameraForInstruction.ScreenToWorldPoint(new Vector3(Screen.width / 2 + ((-actualSize.x / 2 + originalSize.x / 2) + originalSize.x * i) / mCameraForInstruction.orthographicSize,
                                                                                                                    Screen.height / 2 + ((-actualSize.y / 2 + originalSize.y / 2) + originalSize.y * j) / mCameraForInstruction.orthographicSize, 0));

                    mCameraForInstruction.targetTexture = renderTexture;
                    mCameraForInstruction.Render();

                    RenderTexture.active = renderTexture;

                    // texture は左下からデータを格納して右上まで詰めていく
                    texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), (int)(originalSize.x * i), (int)(originalSize.y * j), false);

                    mCameraForInstruction.targetTexture = null;
                }
            }
            mCameraForInstruction.transform.position = originalPos;


            texture.Apply();
            RenderTexture.active = rt;

            byte[] ret = texture.EncodeToPNG();

            int pageNum = Ins_PageDesign_PageCardList.Current.PageItemMetaList.IndexOf (pageMetas [index]) + 1;
			string imgPath = System.IO.Path.Combine (directory, pageNum.ToString() + "_" + (density / 2) + "x.png");
            // FileMode.Create replaces an existing file of the same name.
            System.IO.FileStream file = new System.IO.FileStream(imgPath, System.IO.FileMode.Create);
            file.Write(ret, 0, ret.Length);
            file.Close();
            m_instructionRenderingProgress++;
        }
        renderTexture.Release();

        // 吊るしておかない
        pageItem.gameObject.SetActive(false);
        // The transparent background flag is cleared once the export ends.
        pageItem.IsTransBgForExport = false;
        ThickEdgeEffect.lineThickness /= density;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        IsOnRendering = false;
    }

    /// <summary>
    /// The two queues are kept in step: the nth page meta pairs with the nth callback, so both are
    /// always enqueued and dequeued together.
    /// </summary>
    Queue<Ins_PageDesign_PageItemMeta> waitingQueue_PageItemMeta = new Queue<Ins_PageDesign_PageItemMeta>();
    Queue<TextureDelegate> waitingQueue_CallBack = new Queue<TextureDelegate>();


    public delegate void TextureDelegate(Ins_PageDesign_PageItemMeta pageItemMeta, Texture texture);
    /// <summary>
    /// Ignores a page meta that is still waiting, though one already being drawn or finished can be
    /// queued again. Starts the worker coroutine only if none is running.
    /// </summary>
    public void RenderInsPage(Ins_PageDesign_PageItemMeta pageItemMeta, TextureDelegate callback) {
        if (waitingQueue_PageItemMeta.Contains(pageItemMeta)) {
            return;
        }
        waitingQueue_PageItemMeta.Enqueue(pageItemMeta);
        waitingQueue_CallBack.Enqueue(callback);

        if (!isAlreadyStarted) {
            isAlreadyStarted = true;
            StartCoroutine(RenderInsPage_CO());
        }
    }
    bool isAlreadyStarted = false;
    GameObject Ins_PageItemForRenderPrefab;

    /// <summary>
    /// Drains both queues with one page item built from a prefab and moved to the instruction area.
    /// Requests added while it runs are served in the same loop, because the count is checked on
    /// each pass. Each callback gets a new Texture2D of the page-card texture size with clamp wrap
    /// and point filtering, and isAlreadyStarted is cleared once the queue is empty.
    /// </summary>
    IEnumerator RenderInsPage_CO() {
        if (Ins_PageItemForRenderPrefab == null) {
            Ins_PageItemForRenderPrefab = Resources.Load<GameObject>("InstructionMaker/Ins_PageItemForRender");
        }

        GameObject go = Instantiate<GameObject>(Ins_PageItemForRenderPrefab);
        GameObject gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null) {
            go.transform.SetParent(gameObjectForOverlay.transform);
        }
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        Ins_PageDesign_PageItem pageItem = go.GetComponent<Ins_PageDesign_PageItem>();
        pageItem.IsForRendering = true;
        // Previews render at density 1, so a single render covers the page.
        int density = 1;

        Ins_PageSetupData pageSetup = Ins_InsData.Current.PageSetupData;
        Vector2 size = pageSetup.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels) * (float)density;
        Vector4 margins = pageSetup.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * (float)density;

        RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture(Ins_PageDesign_PageCardList.s_TextureWidth, Ins_PageDesign_PageCardList.s_TextureHeight, 8, 24);

        pageItem.AdjustPageSize(size, margins, 1f);
        pageItem.SetComponentScale(density);
        pageItem.Start();

        pageItem.transform.position = Vector3.zero;
        // drawingHandler.PageItemも基本画面に無い領域に置く。
        pageItem.transform.position += m_diffForInstruction;

        while (true) {
            if (waitingQueue_PageItemMeta.Count == 0) break;

            pageItem.ItemMeta = waitingQueue_PageItemMeta.Dequeue();
            TextureDelegate callBack = waitingQueue_CallBack.Dequeue();

            pageItem.ForceToDraw();
            // 色が反映されないので…
            yield return null;
            yield return null;

            // The orthographic size is the page height over the camera's pixel height.
            mCameraForInstruction.orthographicSize = pageItem.m_page.height * 1f / mCameraForInstruction.pixelHeight;

            mCameraForInstruction.targetTexture = renderTexture;
            mCameraForInstruction.Render();
            mCameraForInstruction.targetTexture = null;

            Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            
            RenderTexture rt = RenderTexture.active;
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);

            texture.Apply();
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;
            RenderTexture.active = rt;

            callBack(pageItem.ItemMeta, texture);
        }

        renderTexture.Release();
        GameObject.Destroy(go);
        isAlreadyStarted = false;
    }


    /// <summary>
    /// Publishes the instance as current and subscribes to screen size changes before finding the
    /// cameras.
    /// </summary>
    void Start () {
        current = this;
        Preferences.Instance.onScreenSizeChanged += HandleScreenSizeChanged;
        this.getChildren();
    }

    /// <summary>
    /// Unsubscribes so that Preferences keeps no reference to a destroyed object.
    /// </summary>
    void OnDestroy() {
        Preferences.Instance.onScreenSizeChanged -= HandleScreenSizeChanged;
    }

    /// <summary>
    /// ResetAspect lets the instruction camera take the aspect of the new screen size.
    /// </summary>
    void HandleScreenSizeChanged() {
        if (mCameraForInstruction != null) {
            mCameraForInstruction.ResetAspect();
        }
    }

    /// <summary>
    /// Resamples source bilinearly into a new texture of the target size. Pixel index px maps to
    /// column px % targetWidth and row px / targetWidth, sampled at those values over the target
    /// size; with targetWidth 4, px 9 is column 1, row 2, sampled at u 0.25. The result is created
    /// with mipmaps, but only level 0 is filled.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);

        Color[] rpixels = result.GetPixels(0);

        float incX = 1.0f / (float)targetWidth;
        float incY = 1.0f / (float)targetHeight;

        for (int px = 0; px < rpixels.Length; px++) {
            rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth), incY * Mathf.Floor(px / targetWidth));
        }

        result.SetPixels(rpixels, 0);
        result.Apply();

        return result;
    }
}
