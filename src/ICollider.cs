using UnityEngine;

/// <summary>
/// A collision shape of a part, placed by TransformMatrix in the part's own space.
/// </summary>
public interface ICollider : IPhysics
{
	PhysicalT ColliderType { get; }

	Matrix4x4 TransformMatrix { get; }
}
