/*
 * Declares a MonoBehaviour whose Start and Update methods are empty.
 */
using UnityEngine;

public class FightButton : MonoBehaviour {

	void Start () {
		
	}

	void Update () {

	}
}
