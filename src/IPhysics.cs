/// <summary>
/// A record of a part's physical description: a connectivity (PhysicalT.Connectivity) or a
/// collider (PhysicalT.Collider).
/// </summary>
public interface IPhysics
{
	PhysicalT PhysicsType { get; }
}
