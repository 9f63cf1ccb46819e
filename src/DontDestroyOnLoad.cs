using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {

    void Awake()
    {
        #if !UNITY_EDITOR && UNITY_IOS
        Debug.Log("<color=red>DontDestroyOnLoad Awake</color>");
        #elif UNITY_EDITOR
        Debug.Log("Awake");
        #endif
        DontDestroyOnLoad(gameObject);
    }
}
