/*
 * Estimates the size of a part's preview image in one of two ways. One frames the part with a
 * camera setup and asks the render world for its screen rectangle, scaled by document height. The
 * other takes weighted sums of a size's axes.
 */
using Ins_StyleHelper;
using UnityEngine;

namespace Ins_StyleHelper
{
	public class PreviewTexture
	{
		public static Vector2 CalculateTextureSize(LDrawPart part, float scale)
		{
			LDrawModel model = part.Model;
			CameraControlInfo cameraInfo = new CameraControlInfo();

			// Adds a margin of 4 on each axis; only the zoom distance uses the result.
			Vector3 modelSize = model.Bounds.size + new Vector3(4, 4, 4);
			if (model.PartInfo != null && model.PartInfo.renderAngleOffset != Vector3.zero)
			{
				cameraInfo.rotationForModel_x = model.PartInfo.renderAngleOffset.x * Mathf.Deg2Rad;
				cameraInfo.rotationForModel_y = model.PartInfo.renderAngleOffset.y * Mathf.Deg2Rad;
				cameraInfo.rotationForModel_z = model.PartInfo.renderAngleOffset.z * Mathf.Deg2Rad;
			}

			cameraInfo.targetPos = model.Bounds.center;
			// Example: a 20x20x20 part becomes 24 per side, with magnitude about 41.6, so zoom is
			// 416; small parts get at least 100.
			cameraInfo.zoomDistance = Mathf.Max(100f, modelSize.magnitude * 10f);

			cameraInfo.orthographicScale = 550f / scale;

			return RenderTextureWorld.current.GetScreenRectForPart(part, cameraInfo, 1).size * (float)Ins_InsData.Current.DocumentHeight;
		}

		public static Vector2 CalculateTextureSize(Vector3 size, float scale)
		{
			// Each side is at least 2, so a zero size still gives a non-empty texture.
			float textureWidthSize = System.Math.Max((size.x * 0.85f + size.z * 0.4f) * scale, 2f);
			float textureHeightSize = System.Math.Max((size.x * 0.35f + size.z * 0.42f + size.y * 0.6f) * scale, 2f);
			return new Vector2(textureWidthSize, textureHeightSize);
		}

		public static float CalculateCameraOrthographicSize(LDrawPart part, float orthographicScale = 1f)
		{
			Vector3 modelSize = part.Model.Bounds.size;
			float length = (modelSize.x * 0.35f + modelSize.z * 0.35f + modelSize.y * 0.5f) / orthographicScale;
			return length;
		}
	}
}
