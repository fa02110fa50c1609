/// <summary>
/// An item of the step list that can be collapsed or expanded (a step, or a part placing a
/// submodel); CollapsingInfoSet remembers which of them are expanded.
/// </summary>
public interface ICollapsable
{
}
