using UnityEngine;

/// <summary>
/// A connection point of a part (Connectivity and its kinds) or one grid point of a stud or hole
/// field (MatrixItem). Local values are in the part's own space; Position, DirectionVector and
/// FrontDirectionVector are in the world, as of the last updateConnectivityOrientationInfo.
/// </summary>
public interface IConnectivity
{
	PhysicalT ConnType { get; set; }

	int SubType { get; set; }

	float Length { get; }

	/// <summary>
	/// Placement of the connection in its part's space; its y axis is the connection's direction
	/// and its z axis the front direction.
	/// </summary>
	Matrix4x4 TransformMatrix { get; set; }

	Vector3 LocalPosition { get; }

	Vector3 LocalDirectionVector { get; set; }

	Vector3 LocalFrontDirectionVector { get; set; }

	Vector3 Position { get; }

	Vector3 DirectionVector { get; }

	Vector3 FrontDirectionVector { get; }

	/// <summary>
	/// The part in the world that holds this connection.
	/// </summary>
	LDrawPart ParentPart { get; set; }

	/// <summary>
	/// The part the connection came from, inside a submodel when ParentPart is the submodel's part.
	/// </summary>
	LDrawPart OriginalParentPart { get; set; }

	/// <summary>
	/// The connection this one was copied from.
	/// </summary>
	IConnectivity OriginalConn { get; set; }

	void updateConnectivityOrientationInfo();

	void updateConnectivityOrientationInfo(Matrix4x4 newTransform);

	bool isConnectable(IConnectivity conn);

	bool isConnectableWithRotation(IConnectivity toConn);

	bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn);

	bool isConnectableWithTransform(IConnectivity toConn);

	bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn);

	ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn);

	ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset);

	ConnectivityTestResult getTransformMatrixForConnection(
		IConnectivity toConn,
		Vector3 fromOffset,
		Vector3 toOffset,
		IConnectivity fromConn2,
		IConnectivity toConn2,
		Vector3 fromOffset2,
		Vector3 toOffset2);

	ConnectivityTestResult getTransformMatrixForConnection(
		Camera camera,
		float screenDepthDiff,
		Matrix4x4 parentPartInitialTransform,
		IConnectivity toConn);

	Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn);
}
