/*
 * Deactivates its own game object on Awake; the dispatcher and label are inspector references.
 */
using TMPro;
using UnityEngine;

public class EventDebug : MonoBehaviour
{
    [SerializeField]
	private LiveEventDispatcher m_Dispatcher;

	[SerializeField]
	private TextMeshProUGUI text;
	
	private void Awake()
	{
		gameObject.SetActive(false);
	}

	private void Update()
    {
    }
}
