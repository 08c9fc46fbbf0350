/*
 * A sound definition that plays a single clip. Pulse starts the clip on the given source with this
 * definition's volume and pitch, honours the caller's loop flag and fade-in, then runs the base
 * Pulse.
 */
using UnityEngine;

namespace CyvoRa
{
  [System.Serializable]
  public class SoundFx : SoundDef
  {
    public AudioClip clip;

    /////////////////////////////////
    // MonoBehaviour
    /////////////////////////////////
    protected void OnDrawGizmos()
    {
      GizmoUtils2.DrawIcon("SoundFx", transform.position);
      GizmoUtils2.DrawText(name, transform.position, new Vector3(0.0f, -24.0f, -1.0f));
    }

    public override void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime)
    {
      kSoundSource.Play(clip, GetVolume(), GetPitch(), bLoop, nFadeInTime);
      base.Pulse(kSoundSource, bLoop, nFadeInTime);
    }
  }
}
