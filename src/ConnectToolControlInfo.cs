/*
 * Draws the connect tool's snap candidates as flat 2D boxes over the current viewport, and writes
 * the candidate nearest the last hit point into ToolBar_SnapTool.Current. Start builds two
 * solid-colour box styles. OnGUI does its work only in connect tool mode. On the first click it
 * offers the selected pointed brick's connections as sources. On the second click it shows the
 * chosen source and offers the connections of an unselected pointed brick that can connect to it
 * as targets. World positions go through the submodel parent matrix when a submodel or assembly is
 * being edited, and are then flipped from screen space into GUI space.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectToolControlInfo : MonoBehaviour {
	/// <summary>
	/// Style for ordinary candidate boxes; its background texture is assigned in Start.
	/// </summary>
	GUIStyle guiStyle = new GUIStyle();
	/// <summary>
	/// Highlight style, used for the nearest candidate and for the chosen source during the second
	/// click.
	/// </summary>
	GUIStyle guiStyle_highlight = new GUIStyle();

	/// <summary>
	/// Box edge in pixels and half of it. Every position is shifted by the half size so each box is
	/// centred on its point, so changing one value means changing the other.
	/// </summary>
	int boxSize = 10, boxHalfSize = 5;
	
	// Use this for initialization
	void Start() {
		// Tiny 2x2 textures are enough because GUI.Box stretches the style background over the
		// whole rect; each texture is filled with a single colour.
		Texture2D texture = new Texture2D(2, 2);
		Texture2D texture2 = new Texture2D(2, 2);
		Color c = ColorLibrary.Instance.VeryLightCyan;
		Color c2 = ColorLibrary.Instance.Cyan;

		for (int y = 0; y < texture.height; y++) {
			for (int x = 0; x < texture.width; x++) {
				texture.SetPixel(x, y, c);
				texture2.SetPixel(x, y, c2);
			}
		}
		// Apply uploads the SetPixel changes; without it the backgrounds would not show the
		// colours.
		texture.Apply();
		texture2.Apply();

		guiStyle.normal.background = texture;
		guiStyle_highlight.normal.background = texture2;
	}

	void OnGUI() {
		// Camera and hit point are read again on every GUI call, so the boxes always follow the
		// current viewport.
		Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>();
		// The last hit point in screen space; the box nearest to it becomes the chosen candidate.
		Vector2 hittedPos = cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);
		// WorldToScreenPoint puts the origin at the bottom left while GUI puts it at the top left,
		// so y is flipped here and in every box position before distances are compared.
		hittedPos = new Vector2(hittedPos.x, Screen.height - hittedPos.y);
		bool isEditingSubmodelOrAssembly = SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly;
		// Maps submodel-local connection positions into the world while a submodel or assembly is
		// being edited.
		Matrix4x4 parentCombinedTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

		if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.ConnectTool) {
			// bestPos and bestDist track the closest drawn box; if bestDist is still
			// float.MaxValue, no box was drawn and no highlight is added.
			Vector2 bestPos = Vector2.zero;
			float bestDist = float.MaxValue;
			
			// The first click picks the source connection on the selected pointed brick; the else
			// branch picks the target on another brick.
			if (!ToolBar_SnapTool.Current.IsSecondClick) {
			    if (SelectionManager.Instance.PointingBrick != null && SelectionManager.Instance.PointingBrick.IsSelected)
			    {
			        var pointingPart = SelectionManager.Instance.PointingBrick;
			        var pointingPartInSubModel = SelectionManager.Instance.PointingBrickInSubModel;
			        var pointingPartConns = new List<IConnectivity>();

			        foreach (Connectivity conn in pointingPart.ConnectivityList) {
			            // Unless the part is a modified flexible or assembly brick, only
			            // connections whose OriginalParentPart is the pointed submodel part are
			            // offered. Entries with Length 0 are dropped, so every kept
			            // ConnectivityList entry is drawn as a row of boxes.
			            if (conn.OriginalParentPart != pointingPartInSubModel && !pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick)
			                continue;
			            if (conn.Length == 0.0f)
			                continue;
			            pointingPartConns.Add(conn);
			        }

			        foreach (MatrixItem matrixItem in pointingPart.StudMatrixItemList) {
			            if (matrixItem.OriginalParentPart != pointingPartInSubModel && !pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick)
			                continue;
			            // Only stud matrix items whose column and row indices are both odd are
			            // kept: (1,3) passes, while (2,3) or (1,0) is skipped. Hole items have no
			            // such filter.
			            if (matrixItem.ColumnIndex % 2 != 1 || matrixItem.RowIndex % 2 != 1)
			                continue;
			            pointingPartConns.Add(matrixItem);
			        }
			        
			        foreach (MatrixItem matrixItem in pointingPart.HoleMatrixItemList) {
			            if (matrixItem.OriginalParentPart != pointingPartInSubModel && !pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick)
			                continue;
			            pointingPartConns.Add(matrixItem);
			        }

			        foreach (IConnectivity conn in pointingPartConns) {
			            // Orientation info is refreshed before Position and DirectionVector are
			            // read.
			            conn.updateConnectivityOrientationInfo();

			            // Box
			            if (conn.Length != 0) {
			                Vector3 startPos, endPos;
			                if (!isEditingSubmodelOrAssembly) {
			                    startPos = cam.WorldToScreenPoint(conn.Position);
			                    // The connection runs from Position backwards along
			                    // DirectionVector for Length units; endPos is the far end of it,
			                    // projected to screen.
			                    endPos = cam.WorldToScreenPoint(conn.Position + conn.DirectionVector * conn.Length * -1);
			                }
			                else {
			                    startPos = cam.WorldToScreenPoint(parentCombinedTransformMatrix.MultiplyPoint3x4(conn.Position));
			                    endPos = cam.WorldToScreenPoint(parentCombinedTransformMatrix.MultiplyPoint3x4(conn.Position + conn.DirectionVector * conn.Length * -1));
			                }

							Vector3 diffVec = endPos - startPos;
			                float length = Vector2.Distance(startPos, endPos);

			                // Walks the projected segment in screen pixels, using the step from
			                // UnitValueXZ(GridType.Medium). At i = 0 the box sits on the start
			                // point, and the last box lands at or before the far end: a 25-pixel
			                // segment with a step of 10 gives boxes at 0, 10 and 20.
			                for (int i = 0 ; i <= length ; i += Extenstions.UnitValueXZ(GridType.Medium)) {
			                    Vector2 pos = startPos + i * diffVec / length;

			                    // Points outside the camera's pixel rectangle are neither drawn
			                    // nor eligible as the best candidate.
			                    if (!cam.pixelRect.Contains(pos))
									continue;

			                    // Flip y into GUI space and move to the box's top-left corner so
			                    // the box is centred on the point.
			                    pos = new Vector2(pos.x - boxHalfSize, Screen.height - pos.y - boxHalfSize);				

                                GUI.Box(new Rect(pos, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
			                    // The distance is measured to this shifted position. Each nearer
			                    // box overwrites the snap tool's source at once, so after all
			                    // loops the tool holds the closest candidate.
			                    if ((hittedPos - pos).magnitude < bestDist) {
			                        bestPos = pos;
			                        bestDist = (hittedPos - pos).magnitude;
			                        ToolBar_SnapTool.Current.FromConnectivity = conn;
			                        // The offset is the world point under this box minus Position,
			                        // which records where along the connection the chosen box
			                        // lies; ScreenToWorldPoint uses the z depth carried in
			                        // startPos and diffVec.
			                        ToolBar_SnapTool.Current.FromOffset = cam.ScreenToWorldPoint(startPos + i * diffVec / length) - conn.Position;
			                    }
			                }
			            }
			            else {
			                Vector2 pos;
			                if (!isEditingSubmodelOrAssembly)
			                    pos = cam.WorldToScreenPoint(conn.Position);
			                else
			                    pos = cam.WorldToScreenPoint(parentCombinedTransformMatrix.MultiplyPoint3x4(conn.Position));
							
							if (!cam.pixelRect.Contains(pos))
								continue;
							
							pos = new Vector2(pos.x - boxHalfSize, Screen.height - pos.y - boxHalfSize);
			                GUI.Box(new Rect(pos, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
			                if ((hittedPos - pos).magnitude < bestDist) {
			                    bestPos = pos;
			                    bestDist = (hittedPos - pos).magnitude;
			                    ToolBar_SnapTool.Current.FromConnectivity = conn;
			                    // A single-point connection has no position along it, so its
			                    // offset is zero.
			                    ToolBar_SnapTool.Current.FromOffset = Vector3.zero;
			                }
			            }
			        }

			        // Drawn last so the highlight sits on top of the ordinary box at the same
			        // place.
			        if (bestDist != float.MaxValue)
			            GUI.Box(new Rect(bestPos, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle_highlight);
			    }
            }
			else {
                // Rebuilds the source world point from the stored connection and offset; only a
                // zero-length source is mapped through the parent matrix here.
                Vector3 fromWorldPos = ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset;
                if (isEditingSubmodelOrAssembly && ToolBar_SnapTool.Current.FromConnectivity.Length == 0)
                    fromWorldPos = parentCombinedTransformMatrix.MultiplyPoint3x4(fromWorldPos);
                Vector2 fromPos = cam.WorldToScreenPoint(fromWorldPos);
				fromPos = new Vector2(fromPos.x - boxHalfSize, Screen.height - fromPos.y - boxHalfSize);
			    // Within this branch the chosen source is drawn highlighted while the target is
			    // being picked.
			    GUI.Box(new Rect(fromPos, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle_highlight);
			
			    // Targets come only from a pointed brick that is not selected, the opposite of the
			    // first-click condition.
			    if (SelectionManager.Instance.PointingBrick != null && !SelectionManager.Instance.PointingBrick.IsSelected) {
			        var pointingPart = SelectionManager.Instance.PointingBrick;
			        var pointingPartInSubModel = SelectionManager.Instance.PointingBrickInSubModel;
			        var pointingPartConns = new List<IConnectivity>();

			        foreach (Connectivity conn in pointingPart.ConnectivityList) {
			            if (conn.OriginalParentPart != pointingPartInSubModel && !pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick)
			                continue;
			            // Only connections that isConnectable accepts against the chosen source
			            // are offered; unlike the first click, no length or odd-index filter
			            // applies.
			            if (!conn.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
			                continue;
			            pointingPartConns.Add(conn);
			        }

			        foreach (MatrixItem matrixItem in pointingPart.StudMatrixItemList) {
			            if (matrixItem.OriginalParentPart != pointingPartInSubModel && !pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick)
			                continue;
			            if (!matrixItem.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
			                continue;
			            pointingPartConns.Add(matrixItem);
			        }

			        foreach (MatrixItem matrixItem in pointingPart.HoleMatrixItemList) {
			            if (matrixItem.OriginalParentPart != pointingPartInSubModel && !pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick)
			                continue;
			            if (!matrixItem.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
			                continue;
			            pointingPartConns.Add(matrixItem);
			        }

			        foreach (IConnectivity conn in pointingPartConns) {
			            conn.updateConnectivityOrientationInfo();

			            // Box
			            if (conn.Length != 0) {
			                Vector3 startPos, endPos;
			                if (!isEditingSubmodelOrAssembly) {
			                    startPos = cam.WorldToScreenPoint(conn.Position);
			                    endPos = cam.WorldToScreenPoint(conn.Position + conn.DirectionVector * conn.Length * -1);
			                }
			                else {
			                    startPos = cam.WorldToScreenPoint(parentCombinedTransformMatrix.MultiplyPoint3x4(conn.Position));
			                    endPos = cam.WorldToScreenPoint(parentCombinedTransformMatrix.MultiplyPoint3x4(conn.Position + conn.DirectionVector * conn.Length * -1));
			                }
							
							Vector3 diffVec = endPos - startPos;
							float length = Vector2.Distance(startPos, endPos);

			                // Same pixel walk as for the source, but here the nearest box sets
			                // ToConnectivity and ToOffset.
			                for (int i = 0 ; i <= length ; i += Extenstions.UnitValueXZ(GridType.Medium)) {
			                	Vector2 pos = startPos + i * diffVec / length;
			               
			               		if (!cam.pixelRect.Contains(pos))
									continue;
			               
			                    pos = new Vector2(pos.x - boxHalfSize, Screen.height - pos.y - boxHalfSize);
			                    GUI.Box(new Rect(pos, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
			                    if ((hittedPos - pos).magnitude < bestDist) {
			                        bestPos = pos;
			                        bestDist = (hittedPos - pos).magnitude;
			                        ToolBar_SnapTool.Current.ToConnectivity = conn;
			                        ToolBar_SnapTool.Current.ToOffset = cam.ScreenToWorldPoint(startPos + i * diffVec / length) - conn.Position;
			                    }
			                }
			            }
			            else {
			                Vector2 pos;
			                if (!isEditingSubmodelOrAssembly)
			                    pos = cam.WorldToScreenPoint(conn.Position);
			                else
			                    pos = cam.WorldToScreenPoint(parentCombinedTransformMatrix.MultiplyPoint3x4(conn.Position));
							
							if (!cam.pixelRect.Contains(pos))
								continue;
							
							pos = new Vector2(pos.x - boxHalfSize, Screen.height - pos.y - boxHalfSize);
							GUI.Box(new Rect(pos, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
			                if ((hittedPos - pos).magnitude < bestDist) {
			                    bestPos = pos;
			                    bestDist = (hittedPos - pos).magnitude;
			                    ToolBar_SnapTool.Current.ToConnectivity = conn;
			                    ToolBar_SnapTool.Current.ToOffset = Vector3.zero;
			                }
			            }
			        }
			        
					if (bestDist != float.MaxValue)
			            GUI.Box(new Rect(bestPos, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle_highlight);
			    }
			}
		}
	}
}
