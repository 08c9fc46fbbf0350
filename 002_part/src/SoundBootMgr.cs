/*
 * Boots the game without loading any sound banks and, once booting completes, loads the main menu
 * scene.
 */
using System;
using System.Collections;
using UnityEngine;
[Serializable]
public class SoundBootMgr : GameBootMgr
{
    protected override void OnBootCompleted(EventData kEvent)
    {
        base.OnBootCompleted(kEvent);
        BootMgr.inst.LoadLevel("SceneMainMenu");
    }

    protected override IEnumerator LoadSoundBanks() 
    {
        yield return null;
    }
}
