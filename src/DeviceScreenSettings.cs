/// <summary>
/// What the views need to know about the device's screen: whether it has a notch ("bang") at the top,
/// so that they leave room for it.
/// </summary>
public class DeviceScreenSettings
{
	public bool hasBang;
}
