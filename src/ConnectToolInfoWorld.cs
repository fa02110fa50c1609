/*
 * Builds and refreshes 3D marker objects (ControlInfoPoint cubes, cylinders and spheres) that show
 * connect tool candidates and flexible rope masses in the scene, and writes the marker nearest the
 * last hit point into ToolBar_SnapTool.Current. Each frame, LateUpdate runs
 * UpdateConnectToolControlInfo and then UpdateFlexibleModeInfo. In the first-click state, From
 * connections are chosen on the selected pointed brick. In the second-click state, To connections
 * are chosen on another brick, within a distance window in multi-point mode. Candidate markers,
 * the source marker and the flexible markers are each kept separately.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectToolInfoWorld : MonoBehaviour {
    /// <summary>
    /// Set in Start; stays null until then.
    /// </summary>
    public static ConnectToolInfoWorld Current = null;
	/// <summary>
	/// Candidate markers for the current click; clearConnectoToolControlInfo destroys and empties
	/// them.
	/// </summary>
	private List<ControlInfoPoint> controlInfoPointList = new List<ControlInfoPoint>();
    /// <summary>
    /// Rope mass spheres and segment cylinders, rebuilt on every UpdateFlexibleModeInfo call.
    /// </summary>
    private List<ControlInfoPoint> controlInfoPointForFlexList = new List<ControlInfoPoint>();
	/// <summary>
	/// Highlighted marker for the chosen source during the second click. It is created once and
	/// kept until a full clear or a return to the first-click state.
	/// </summary>
	private ControlInfoPoint fromConnInfoPoint;

	private enum ConnectToolInfoT {
			SelectFromConn
	}
	
    /// <summary>
    /// Compared with the current pointing brick and submodel part to decide whether the first-click
    /// markers are rebuilt.
    /// </summary>
    private LDrawPart prevPointingBrick;
    private LDrawPart prevPointingInSubModel;

    /// <summary>
    /// Destroys the candidate markers' GameObjects as well as emptying the list, so they leave the
    /// scene. Passing true also destroys the source marker.
    /// </summary>
    private void clearConnectoToolControlInfo(bool clearAll = false) {
        if (this.controlInfoPointList.Count != 0) {
            foreach (ControlInfoPoint infoPoint in this.controlInfoPointList) {
                GameObject.Destroy(infoPoint.gameObject);
            }
            this.controlInfoPointList.Clear();
        }

        if (clearAll && this.fromConnInfoPoint != null) {
            GameObject.Destroy(this.fromConnInfoPoint.gameObject);
            this.fromConnInfoPoint = null;
        }
    }

    /// <summary>
    /// Destroys every flexible marker and empties the list, even when it is already empty.
    /// </summary>
    private void clearFlexControlInfo() {
        foreach (ControlInfoPoint infoPoint in this.controlInfoPointForFlexList) {
            GameObject.Destroy(infoPoint.gameObject);
        }
        this.controlInfoPointForFlexList.Clear();
    }
	
	private void UpdateConnectToolControlInfo() {
        // Outside connect tool mode every connect marker, including the source marker, is removed.
        if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.ConnectTool) {
            this.clearConnectoToolControlInfo(true);
            return;
        }

        var parentCombinedTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

        Vector3 position;
		// First-click state: markers exist only while the pointed brick is selected.
		if (!ToolBar_SnapTool.Current.IsSecondClick) {
			if (SelectionManager.Instance.PointingBrick != null && SelectionManager.Instance.PointingBrick.IsSelected)	{
                // Rebuild the markers only when the pointed brick or its submodel part differs
                // from the stored pair.
                if (SelectionManager.Instance.PointingBrick != this.prevPointingBrick || SelectionManager.Instance.PointingBrickInSubModel != this.prevPointingInSubModel) {
                    this.clearConnectoToolControlInfo();

                    var pointingPart = SelectionManager.Instance.PointingBrick;
                    var pointingPartInSubModel = SelectionManager.Instance.PointingBrickInSubModel;
                    var pointingPartConns = new List<IConnectivity>();

                    foreach (Connectivity conn in pointingPart.ConnectivityList) {
                        // A connection is skipped only when three things hold together: the model
                        // is not a modified flexible or assembly brick, the connection comes from
                        // another part, and a submodel part is pointed at. When
                        // PointingBrickInSubModel is null, every entry passes. Hole and Stud
                        // entries are left to the matrix lists.
                        if (!pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick && conn.OriginalParentPart != pointingPartInSubModel && SelectionManager.Instance.PointingBrickInSubModel != null)
                            continue;
                        if (conn is Hole || conn is Stud)
                            continue;
                        pointingPartConns.Add(conn);
                    }
                    
					foreach (MatrixItem matrixItem in pointingPart.StudMatrixItemList) {
                        if (!pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick && matrixItem.OriginalParentPart != pointingPartInSubModel && SelectionManager.Instance.PointingBrickInSubModel != null)
                            continue;
						// Only stud items with both indices odd are kept: (1,1) and (3,5) pass,
						// (0,1) and (2,2) do not.
						if (matrixItem.ColumnIndex % 2 != 1 || matrixItem.RowIndex % 2 != 1)
							continue;
						pointingPartConns.Add(matrixItem);
					}

					foreach (MatrixItem matrixItem in pointingPart.HoleMatrixItemList) {
                        // Holes use a different exemption: flexed flexible bricks and modified
                        // assembly bricks keep every hole.
                        if (!pointingPart.Model.IsFlexedFlexibleBrick &&
                            !pointingPart.Model.IsModifiedAssemblyBrick &&
                            matrixItem.OriginalParentPart != pointingPartInSubModel &&
                            SelectionManager.Instance.PointingBrickInSubModel != null) {
                            continue;
                        }
						pointingPartConns.Add(matrixItem);
					}
					
					foreach (IConnectivity conn in pointingPartConns) {
                        conn.updateConnectivityOrientationInfo();
						position = conn.Position;

						ControlInfoPoint cip = null;
						// A zero-length connection becomes a single cube at its mapped position.
						if (conn.Length == 0) {
							cip = ControlInfoPoint.InstantiateCube(parentCombinedTransformMatrix.MultiplyPoint3x4(position), false);
							cip.Conn = conn;
							controlInfoPointList.Add(cip);
						} else {
							// A longer connection is cut into cylinders of at most 4 units,
							// stepping back along DirectionVector. Length 10 gives segments at l =
							// 0, 4 and 8 with lengths 4, 4 and 2. Positions are mapped with
							// MultiplyPoint3x4 and the direction with MultiplyVector, so
							// translation does not alter the axis.
							for (int l = 0 ; l < conn.Length ; l += 4) {
								cip = ControlInfoPoint.InstantiateCylinder(parentCombinedTransformMatrix.MultiplyPoint3x4(position - conn.DirectionVector*l), Mathf.Min(conn.Length - l, 4), parentCombinedTransformMatrix.MultiplyVector(conn.DirectionVector), false);
								cip.Conn = conn;
								controlInfoPointList.Add(cip);
							}
						}
					}
                }

                //// Select which to show
                Vector2 controlInfoPointScrPos;
                Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>();
                // The hit point and the marker positions both come from WorldToScreenPoint, so
                // they are compared in the same screen space without a y flip.
                Vector2 hittedPos = cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);
                float bestDist = float.MaxValue;
                ControlInfoPoint bestConPoint = null;
                foreach (ControlInfoPoint infoPoint in this.controlInfoPointList) {
                    position = infoPoint.Position;

                    controlInfoPointScrPos = cam.WorldToScreenPoint(position);
                    // Each nearer marker overwrites the snap tool's source, so after the loop it
                    // holds the marker closest to the hit point. In multi-point mode the second
                    // source point is written instead of the first.
                    if ((hittedPos - controlInfoPointScrPos).magnitude < bestDist) {
                        bestDist = (hittedPos - controlInfoPointScrPos).magnitude;
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect) {
                            ToolBar_SnapTool.Current.FromConnectivity_SecondPoint = infoPoint.Conn;
                            // The offset is the marker's Position minus the connection's mapped
                            // Position, recording which segment along the connection was picked.
                            ToolBar_SnapTool.Current.FromOffset_SecondPoint = infoPoint.Position - parentCombinedTransformMatrix.MultiplyPoint3x4(infoPoint.Conn.Position);
                        } else {
                            ToolBar_SnapTool.Current.FromConnectivity = infoPoint.Conn;
                            ToolBar_SnapTool.Current.FromOffset = infoPoint.Position - parentCombinedTransformMatrix.MultiplyPoint3x4(infoPoint.Conn.Position);
                        }
                        bestConPoint = infoPoint;
                    }

                }
                // Only the nearest marker is highlighted; an empty list leaves bestConPoint null.
                if (bestConPoint != null)
                    bestConPoint.Highlight();

                // Back in the first-click state the old source marker is dropped, so a fresh one
                // is made on the next second click.
                if (this.fromConnInfoPoint != null) {
                    GameObject.Destroy(this.fromConnInfoPoint.gameObject);
                    this.fromConnInfoPoint = null;
                }
            }
            else {
                // If no selected brick is under the pointer, every marker is cleared, including
                // the source marker.
                this.clearConnectoToolControlInfo(true);
            }
        }
	    else {
            // Candidate markers are destroyed on every frame of this state and rebuilt below,
            // while the source marker is kept.
            this.clearConnectoToolControlInfo();
			
		    // The source marker is made once. In multi-point mode it comes from the second source
		    // point, otherwise from the first: a cube for zero length, otherwise a 2-unit cylinder
		    // at Position plus the offset.
		    if (this.fromConnInfoPoint == null) {
                if (ToolBar_SnapTool.Current.IsMultiPointConnect) {
                    if (ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Length == 0)
                        this.fromConnInfoPoint = ControlInfoPoint.InstantiateCube(parentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position), true);
                    else
                        this.fromConnInfoPoint = ControlInfoPoint.InstantiateCylinder(parentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position + ToolBar_SnapTool.Current.FromOffset_SecondPoint), 2, parentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.DirectionVector), true);
                }
                else {
                    if (ToolBar_SnapTool.Current.FromConnectivity.Length == 0)
                        this.fromConnInfoPoint = ControlInfoPoint.InstantiateCube(parentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position), true);
                    else
                        this.fromConnInfoPoint = ControlInfoPoint.InstantiateCylinder(parentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset), 2, parentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.DirectionVector), true);
                }
            }
			// Targets come from any pointed brick other than FromPart, whether or not it is
			// selected.
			if (SelectionManager.Instance.PointingBrick != null && SelectionManager.Instance.PointingBrick != ToolBar_SnapTool.Current.FromPart) {
				var pointingPart = SelectionManager.Instance.PointingBrick;
				var pointingPartInSubModel = SelectionManager.Instance.PointingBrickInSubModel;
				var pointingPartConns = new List<IConnectivity>();
				
				foreach (Connectivity conn in pointingPart.ConnectivityList) {
                    if (!pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick && conn.OriginalParentPart != pointingPartInSubModel && SelectionManager.Instance.PointingBrickInSubModel != null)
                        continue;
                    // A connection must pass isConnectableWithRotation against the source in use:
                    // FromConnectivity normally, FromConnectivity_SecondPoint in multi-point mode.
                    if (!ToolBar_SnapTool.Current.IsMultiPointConnect && !conn.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity))
						continue;
                    if (ToolBar_SnapTool.Current.IsMultiPointConnect && !conn.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint))
                        continue;
                    pointingPartConns.Add(conn);
				}
	
				foreach (MatrixItem matrixItem in pointingPart.StudMatrixItemList) {
                    if (!pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick && matrixItem.OriginalParentPart != pointingPartInSubModel && SelectionManager.Instance.PointingBrickInSubModel != null)
                        continue;
					if (!ToolBar_SnapTool.Current.IsMultiPointConnect && !matrixItem.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity))
						continue;
					if (ToolBar_SnapTool.Current.IsMultiPointConnect && !matrixItem.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint))
						continue;
					pointingPartConns.Add(matrixItem);
				}

				foreach (MatrixItem matrixItem in pointingPart.HoleMatrixItemList) {
                    if (!pointingPart.Model.IsModifiedFlexibleOrAssemblyBrick && matrixItem.OriginalParentPart != pointingPartInSubModel && SelectionManager.Instance.PointingBrickInSubModel != null)
                        continue;
                    if (!ToolBar_SnapTool.Current.IsMultiPointConnect && !matrixItem.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity))
						continue;
                    if (ToolBar_SnapTool.Current.IsMultiPointConnect && !matrixItem.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint))
                        continue;
                    pointingPartConns.Add(matrixItem);
				}
				
                // distance range
                bool useHingeDist = !ToolBar_SnapTool.Current.IsIgnoreHinge && ToolBar_SnapTool.Current.IsMultiPointConnect;
                float bestLength = 0f, bestMaxLength = int.MaxValue;
                if (useHingeDist) {
                    useHingeDist = ToolBar_SnapTool.Current.IsHingeable;
                    if (useHingeDist && ToolBar_SnapTool.Current.IsMultiPointConnect) {
                        // With a hinge, the two source points lie at length1 and length2 from the
                        // hinge connection. A second target must therefore lie between |length2 -
                        // length1| and length1 + length2 from the first target: length1 = 3 and
                        // length2 = 5 give the range 2 to 8.
                        float length1 = (ToolBar_SnapTool.Current.HingeableConn.Position - ToolBar_SnapTool.Current.FromConnectivity.Position - ToolBar_SnapTool.Current.FromOffset).magnitude;
                        float length2 = (ToolBar_SnapTool.Current.HingeableConn.Position - ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position - ToolBar_SnapTool.Current.FromOffset_SecondPoint).magnitude;
                        bestMaxLength = length1 + length2;
                        bestLength = Mathf.Abs(length2 - length1);
                    }
                }
                if (!useHingeDist) {
                    // Without the hinge, the target must lie within one unit of FromConnDistance:
                    // a distance of 10 allows 9 to 11.
                    bestMaxLength = ToolBar_SnapTool.Current.FromConnDistance + 1;
                    bestLength = ToolBar_SnapTool.Current.FromConnDistance - 1;
                }

				foreach (IConnectivity conn in pointingPartConns) {
                    conn.updateConnectivityOrientationInfo();
					position = conn.Position;

					ControlInfoPoint cip = null;
					if (conn.Length == 0) {
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect) {
                            // Distance from the first chosen target (ToConnectivity plus
                            // ToOffset); a candidate outside the window gets no marker.
                            float length = (position - ToolBar_SnapTool.Current.ToConnectivity.Position - ToolBar_SnapTool.Current.ToOffset).magnitude;
                            if (length < bestLength || length > bestMaxLength)
                                continue;
                        }
						cip = ControlInfoPoint.InstantiateCube(parentCombinedTransformMatrix.MultiplyPoint3x4(position), false);
						cip.Conn = conn;
						controlInfoPointList.Add(cip);
					}
					else {
						// Same 4-unit segmentation as in the first click, but each segment start
						// is tested against the window on its own, so a long connection may keep
						// only some of its segments.
						for (int l = 0 ; l < conn.Length ; l += 4) {
                            var thisPosition = position - conn.DirectionVector*l;
                            if (ToolBar_SnapTool.Current.IsMultiPointConnect) {
                                float length = (thisPosition - ToolBar_SnapTool.Current.ToConnectivity.Position - ToolBar_SnapTool.Current.ToOffset).magnitude;
                                if (length < bestLength || length > bestMaxLength)
                                    continue;
                            }
							cip = ControlInfoPoint.InstantiateCylinder(parentCombinedTransformMatrix.MultiplyPoint3x4(thisPosition), Mathf.Min(conn.Length - l, 4), parentCombinedTransformMatrix.MultiplyVector(conn.DirectionVector), false);
							cip.Conn = conn;
							controlInfoPointList.Add(cip);
						}
					}
				}
			}
                
            //// Select which to show
			Vector2 controlInfoPointScrPos;
			Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>();
			Vector2 hittedPos = cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);
			float bestDist = float.MaxValue;
			ControlInfoPoint bestConPoint = null;
			// The nearest marker sets the target, or the second target in multi-point mode, which
			// leaves ToConnectivity in place as the reference for the distance window.
			foreach (ControlInfoPoint infoPoint in this.controlInfoPointList) {
			    position = infoPoint.Position;

			    controlInfoPointScrPos = cam.WorldToScreenPoint(position);
			    if ((hittedPos - controlInfoPointScrPos).magnitude < bestDist) {
			        bestDist = (hittedPos - controlInfoPointScrPos).magnitude;
			        if (ToolBar_SnapTool.Current.IsMultiPointConnect) {
					    ToolBar_SnapTool.Current.ToConnectivity_SecondPoint = infoPoint.Conn;
					    ToolBar_SnapTool.Current.ToOffset_SecondPoint = infoPoint.Position - parentCombinedTransformMatrix.MultiplyPoint3x4(infoPoint.Conn.Position);
			        }
			        else {
					    ToolBar_SnapTool.Current.ToConnectivity = infoPoint.Conn;
					    ToolBar_SnapTool.Current.ToOffset = infoPoint.Position - parentCombinedTransformMatrix.MultiplyPoint3x4(infoPoint.Conn.Position);
			        }
			        bestConPoint = infoPoint;
			    }
            }
            
			// Only the closest candidate is highlighted; with no candidates nothing is.
			if (bestConPoint != null)
			    bestConPoint.Highlight();    
		}
	}
	
    /// <summary>
    /// Rebuilds the rope markers of the active flexible brick every frame; with no active brick,
    /// the old markers are just removed.
    /// </summary>
    void UpdateFlexibleModeInfo() {
        this.clearFlexControlInfo();
        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null) {
            return;
        }

        // Combines the submodel parent transform with the brick's own transform, so each masspos
        // entry is mapped by both on its way to the world.
        Matrix4x4 parentCombinedTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;
        Vector3[] massPosArray = FlexibleBrickManager.Instance.activeMegaRope.masspos;

        ControlInfoPoint cip;
        Vector2 controlInfoPointScrPos;
        Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>();
        Vector2 hittedPos = cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);
        float bestDist = float.MaxValue;
        ControlInfoPoint bestConPoint = null;
        for (int i = 0; i < massPosArray.Length; i++) {
            Vector3 position = parentCombinedTransformMatrix.MultiplyPoint3x4(massPosArray[i]);
            cip = ControlInfoPoint.InstantiateSphere(position, false);
            this.controlInfoPointForFlexList.Add(cip);

            // While a mass is being dragged, the chosen mass is the one closest to its pos in rope
            // space; otherwise it is the one closest to the hit point on screen.
            if (FlexibleBrickManager.Instance.DraggingMass != null) {
                if ((FlexibleBrickManager.Instance.DraggingMass.pos - massPosArray[i]).magnitude < bestDist) {
                    bestDist = (FlexibleBrickManager.Instance.DraggingMass.pos - massPosArray[i]).magnitude;
                    bestConPoint = cip;
                }
            }
            else {
                controlInfoPointScrPos = cam.WorldToScreenPoint(position);
                if ((hittedPos - controlInfoPointScrPos).magnitude < bestDist) {
                    bestDist = (hittedPos - controlInfoPointScrPos).magnitude;
                    bestConPoint = cip;
                }
            }

        }
        // The highlight is shown only while a brick is pointed at.
        if (SelectionManager.Instance.PointingBrick != null && bestConPoint != null) {
            bestConPoint.Highlight();
        }

        // One thin cylinder per neighbouring pair, so n masses give n - 1 segments; with an empty
        // array nothing is drawn. diff runs from mass i + 1 to mass i, and its magnitude is the
        // segment length.
        for (int i = 0; i < massPosArray.Length - 1; i++) {
            Vector3 position = parentCombinedTransformMatrix.MultiplyPoint3x4(massPosArray[i]);
            Vector3 diff = parentCombinedTransformMatrix.MultiplyPoint3x4(massPosArray[i]) - parentCombinedTransformMatrix.MultiplyPoint3x4(massPosArray[i + 1]);
            float massLength = diff.magnitude;
            cip = ControlInfoPoint.InstantiateThinCylinder(position, massLength, diff, false);
            this.controlInfoPointForFlexList.Add(cip);
        }
    }
	
    void Start() {
        // Registers this instance as Current for other code.
        Current = this;
    }

	void LateUpdate () {
        // LateUpdate runs after every Update of the frame. The connect tool markers are refreshed
        // first, then the flexible ones.
        this.UpdateConnectToolControlInfo();
        this.UpdateFlexibleModeInfo();
    }
}
