/*
 * A component that only keeps its object alive across scene loads.
 */
using UnityEngine;

namespace CyvoRa
{
  [System.Serializable]
  public class SoundBankGroup : MonoBehaviour
  {
    /////////////////////////////////
    // MonoBehaviour
    /////////////////////////////////
    protected void Awake()
    {
      DontDestroyOnLoad(this);
    }
  }
}
