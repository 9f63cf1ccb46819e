using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Tells the views about the screen: <see cref="DeviceScreenSettings"/> reads it now, and a detector
/// placed in the scene calls <see cref="OnScreenChanged"/> when it changes (e.g. on rotation).
/// A screen at least twice as tall as it is wide is taken as one with a notch.
/// </summary>
public class ScreenDetector : MonoBehaviour
{
	public class ScreenChangedEvent : UnityEvent<DeviceScreenSettings>
	{
	}

	private const float BANG_ASPECT = 2f;

	public static ScreenChangedEvent OnScreenChanged = new ScreenChangedEvent();

	private static DeviceScreenSettings current;

	public static DeviceScreenSettings DeviceScreenSettings
	{
		get
		{
			if (current == null)
			{
				current = Detect();
			}
			return current;
		}
	}

	private static DeviceScreenSettings Detect()
	{
		DeviceScreenSettings settings = new DeviceScreenSettings();
		int width = Mathf.Min(Screen.width, Screen.height);
		int height = Mathf.Max(Screen.width, Screen.height);
		settings.hasBang = width > 0 && (float)height / width >= BANG_ASPECT;
		return settings;
	}

	private void Update()
	{
		DeviceScreenSettings detected = Detect();
		if (current == null || detected.hasBang != current.hasBang)
		{
			current = detected;
			OnScreenChanged.Invoke(current);
		}
	}
}
