using UnityEngine;

/// <summary>
/// The share service of the game, present in the scene only where sharing is offered;
/// the logbook's share addon hides itself when there is none.
/// </summary>
public class ShareManager : MonoBehaviour
{
	public static ShareManager instance;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
