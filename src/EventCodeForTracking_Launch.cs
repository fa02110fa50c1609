/// <summary>
/// Which program reports a launch to the analytics service.
/// </summary>
public enum EventCodeForTracking_Launch
{
	Studio,
	Patcher,
}
