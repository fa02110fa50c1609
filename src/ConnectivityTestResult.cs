using UnityEngine;

/// <summary>
/// Outcome of trying to join ConnFrom to ConnTo: whether it works and the transform that does it
/// (for the dragging forms, relative to the part's transform when the drag started).
/// </summary>
public class ConnectivityTestResult
{
	public IConnectivity ConnFrom { get; set; }

	public IConnectivity ConnTo { get; set; }

	public bool IsSuccess { get; set; }

	public Matrix4x4 NewTransform { get; set; }

	public ConnectivityTestResult()
	{
		IsSuccess = false;
		NewTransform = Matrix4x4.identity;
	}
}
