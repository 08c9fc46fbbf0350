/*
 * A scene component listing sound-definition prefabs. Awake creates the lookup and can keep the
 * bank across scene loads. Start waits for SoundMgr, then registers the bank with BankStart, and
 * OnDestroy unregisters it with BankStop. Activate instantiates each prefab under the bank and
 * indexes its SoundDef by prefab name. Deactivate destroys those instances and empties the index.
 * Lookups, volume updates, active-sound collection and pause are forwarded to every SoundDef held.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DordaZo;

namespace CyvoRa
{
  [System.Serializable]
  public class SoundBank : MonoBehaviour
  {
    /////////////////////////////////
    // Public Members
    /////////////////////////////////
    public bool persistent = false;
    public GameObject[] soundDefArray;

    /////////////////////////////////
    // Protected Members
    /////////////////////////////////
    protected Dictionary<string, SoundDef> soundDefDict;

    /////////////////////////////////
    // MonoBehaviour
    /////////////////////////////////
    protected void OnDrawGizmos()
    {
      GizmoUtils2.DrawIcon("SoundBank", transform.position);
      GizmoUtils2.DrawText(name, transform.position, new Vector3(0.0f, -24.0f, -1.0f));
    }

    protected void Awake()
    {
      soundDefDict = new Dictionary<string, SoundDef>();

      if (persistent)
        DontDestroyOnLoad(this);
    }

    protected void Start()
    {
      StartCoroutine(JobStart());
    }

    protected IEnumerator JobStart()
    {
      // Polls each frame because a bank can start before SoundMgr has been created.
      while (Mgr<SoundMgr>.inst == null)
        yield return null;

      Mgr<SoundMgr>.inst.BankStart(this);
    }

    protected void OnDestroy()
    {
      Mgr<SoundMgr>.inst.BankStop(this);
    }

    /////////////////////////////////
    // Public Functions
    /////////////////////////////////
    public void Activate()
    {
      // create all soundDef objects and associate them to soundDefDict
      foreach (GameObject kPrefab in soundDefArray)
      {
        DebugInternal.Audit(kPrefab != null, "Invalid audio prefab");

        if (kPrefab != null)
        {
          GameObject kGameObject = (GameObject)Instantiate(kPrefab);

          DebugInternal.Audit(kGameObject != null, "Unable to instantiate audio prefab: " + kPrefab.name);

          if (kGameObject != null)
          {
            SoundDef kSoundDef = kGameObject.GetComponent<SoundDef>();

            // Keys are prefab names, so a duplicate name, or a second Activate without Deactivate,
            // makes Dictionary.Add throw.
            soundDefDict.Add(kPrefab.name, kSoundDef);

            // Parenting places the instances under the bank; Deactivate detaches them before
            // destroying them.
            kSoundDef.transform.parent = transform;
          }
        }
      }
    }

    public void Deactivate()
    {
      // release ownership of all sound and destroy all game objects
      foreach (SoundDef kSoundDef in soundDefDict.Values)
      {
        kSoundDef.transform.parent = null;
        Destroy(kSoundDef.gameObject);
      }

      // clear links
      soundDefDict.Clear();
    }

    public SoundDef FindSoundDef(string strSound)
    {
      // Unknown names return null instead of throwing.
      return soundDefDict.ContainsKey(strSound) ? soundDefDict[strSound] : null;
    }

    public void UpdateAllVolume(SoundMgr.Category eCategory)
    {
      foreach (SoundDef kSoundDef in soundDefDict.Values)
      {
        kSoundDef.UpdateAllVolume(eCategory);
      }
    }

    public void GetActiveSounds(List<SoundSource> kSoundList)
    {
      foreach (SoundDef kSoundDef in soundDefDict.Values)
      {
        kSoundDef.GetActiveSounds(kSoundList);
      }
    }

    /// <summary>
    /// Write-only; the value is applied to every SoundDef currently in the bank.
    /// </summary>
    public bool pause
    {
      set
      {
        foreach (SoundDef kSoundDef in soundDefDict.Values)
        {
          kSoundDef.pause = value;
        }
      }
    }
  }
}
