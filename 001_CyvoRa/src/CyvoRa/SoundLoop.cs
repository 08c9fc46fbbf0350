/*
 * A sound definition that replays one clip a set number of times, with a random pause between
 * plays. Each source's play count is kept in a SoundLoopInstance stored in the source's data under
 * this definition's name, created in OnInitSoundSource. When a play ends, OnSoundFinished either
 * schedules another Pulse after an intermission and stops the event, or hands it to the base
 * handler.
 */
using UnityEngine;
using System.Collections;
using DordaZo;

namespace CyvoRa
{
  [System.Serializable]
  public class SoundLoopInstance
  {
    public int loopCount = 0;
  }

  [System.Serializable]
  public class SoundLoop : SoundDef
  {
    public AudioClip clip;
    /// <summary>
    /// 0 means repeat without end.
    /// </summary>
    public int loops = 1;
    public float loopIntermissionMin = 0.0f;
    public float loopIntermissionMax = 0.0f;

    /////////////////////////////////
    // MonoBehaviour
    /////////////////////////////////
    protected void OnDrawGizmos()
    {
      GizmoUtils2.DrawIcon("SoundFx", transform.position);
      GizmoUtils2.DrawText(name, transform.position, new Vector3(0.0f, -24.0f, -1.0f));
    }

    public override void OnInitSoundSource(SoundSource kSoundSource)
    {
      kSoundSource.data[name] = new SoundLoopInstance();
    }

    public override void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime)
    {
      SoundLoopInstance kLoopInstance = (SoundLoopInstance)kSoundSource.data[name];

      kLoopInstance.loopCount++;

      // The source loops on its own only when loops is 0 and there is no intermission; otherwise
      // each play ends and OnSoundFinished decides what follows. The caller's bLoop is ignored
      // here.
      kSoundSource.Play(clip, GetVolume(), GetPitch(), loops == 0 && loopIntermissionMin == 0.0f && loopIntermissionMax == 0.0f, nFadeInTime);
      base.Pulse(kSoundSource, bLoop, nFadeInTime);
    }

    protected override void OnSoundFinished(EventData kEvent)
    {
      SoundFinishEvent kSoundFinishEvent = kEvent as SoundFinishEvent;
      SoundSource kSoundSource = (SoundSource)kEvent.target;
      SoundLoopInstance kLoopInstance = (SoundLoopInstance)kSoundSource.data[name];

      // Example: with loops 3, after the third Pulse loopCount is 3, which is not below 3, so the
      // finish goes to the base handler. A forced finish always ends the loop.
      if (!kSoundFinishEvent.force && (loops == 0 || kLoopInstance.loopCount < loops))
      {
        StartCoroutine(Intermission(kSoundSource, OlMathUtils.RandomRangeFloat(loopIntermissionMin, loopIntermissionMax)));
        kEvent.stop = true;
      }
      else
      {
        base.OnSoundFinished(kEvent);
      }
    }

    protected IEnumerator Intermission(SoundSource kSoundSource, float nWait)
    {
      yield return new WaitForSeconds(nWait);
      Pulse(kSoundSource, false, 0.0f);
    }
  }
}
