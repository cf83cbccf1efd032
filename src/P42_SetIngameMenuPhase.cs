/*
 * Pushes value to a global shader float each frame, including in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class P42_SetIngameMenuPhase : MonoBehaviour {

	[Range(0f,1f)]
	public float value;

	void Update () {
		Shader.SetGlobalFloat ("_GameMenuButtonPhase", value);		
	}

}
