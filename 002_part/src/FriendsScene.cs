/*
 * An RBWindow subclass that adds nothing beyond an empty constructor.
 */
using UnityEngine;
[System.SerializableAttribute]
public class FriendsScene : RBWindow {
	public FriendsScene() {
		
	}
}
