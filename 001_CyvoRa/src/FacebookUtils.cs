/*
 * Thin wrappers over the Facebook Unity SDK that adapt plain Action callbacks to the SDK's
 * delegate types for FB.Init and FB.API, forwarding the caller's arguments.
 */
using System;
using UnityEngine;

public class FacebookUtils {

	public FacebookUtils() {
	}
	
	public static void Init(Action fnInitDelegate, Action<bool> fnHideUnityDelegate) {
		Facebook.InitDelegate kInitDelegate = () => {
			fnInitDelegate();
		};
		Facebook.HideUnityDelegate kHideUnityDelegate = (bool bHide) => {
			fnHideUnityDelegate(bHide);
		};
		FB.Init(kInitDelegate, kHideUnityDelegate, null);
	}

	public static void API(string query, Facebook.HttpMethod method, Action<FBResult> fnFacebookDelegate) {
		Facebook.FacebookDelegate kFacebookDelegate = (FBResult kResult) => {
			fnFacebookDelegate(kResult);
		};
		FB.API(query, method, kFacebookDelegate, null);
	}

}
