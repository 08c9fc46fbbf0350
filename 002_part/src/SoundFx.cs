/*
 * Plays one clip on a given sound source with the inherited volume and pitch, forwards the loop
 * and fade-in settings, then runs the base pulse; editor gizmos show an icon and name.
 */
using Boo.Lang.Runtime;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class SoundFx : SoundDef
{
    public AudioClip clip;
    protected virtual void OnDrawGizmos()
    {
        GizmoUtils2.DrawIcon("SoundFx", base.transform.position);
        GizmoUtils2.DrawText(base.name, base.transform.position, new Vector3(0f, -24f, -1f));
    }

    public override void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime)
    {
        kSoundSource.Play(this.clip, base.GetVolume(), base.GetPitch(), bLoop, nFadeInTime);
        base.Pulse(kSoundSource, bLoop, nFadeInTime);
    }
}
