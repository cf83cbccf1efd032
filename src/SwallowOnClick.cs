/*
 * Click handler that only logs a GUI console message and does nothing else.
 */
using UnityEngine;
using DrasaNia;
using Console = DrasaNia.Console;

public class SwallowOnClick : GameBehaviour {
	public void OnClick() {
		//Swallow
		Console.Log (ConsoleMessageType.GUI, "OnClick swallow");
	}
}
