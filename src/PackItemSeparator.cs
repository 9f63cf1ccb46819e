using UnityEngine;

public class PackItemSeparator : MonoBehaviour
{
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
