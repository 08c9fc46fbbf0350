using UnityEngine;
using System;

[Serializable]
public class GameRatingMgr : RatingMgr
{
	public GameRatingMgr() : base()
	{
        // Store ids are run through Init in the constructor, before any Unity start-up call.
        Init("YOUR_ANDROID_PACKAGE_ID", "YOUR_APPSTORE_APP_ID");
	}

	/// <summary>
	/// Left empty so the base clean-up never runs and the manager persists.
	/// </summary>
	public override void OnDestroy()
	{
		// Do not destroy, persist across boots
	}
}
