/*
 * Gives the component four DordaZo.EventAgent instances, for touch down, up, move and click, each
 * created with this component passed in.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class InputHandler : MonoBehaviour
{
	public DordaZo.EventAgent eventTouchDown;
	public DordaZo.EventAgent eventTouchUp;
	public DordaZo.EventAgent eventTouchMove;
	public DordaZo.EventAgent eventTouchClick;

	public InputHandler()
	{
		eventTouchDown = new DordaZo.EventAgent(this);
		eventTouchUp = new DordaZo.EventAgent(this);
		eventTouchMove = new DordaZo.EventAgent(this);
		eventTouchClick = new DordaZo.EventAgent(this);
	}
}
