using UnityEngine;

public class DisableInEditor : MonoBehaviour {
#if UNITY_EDITOR
    void OnEnable()
    {
        gameObject.SetActive(false);
    }
#endif
}
