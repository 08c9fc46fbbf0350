/*
 * Finish event whose force flag makes SoundSequencer release a source instead of looping it.
 */
using System;
using UnityEngine;

namespace CyvoRa {
    [Serializable]
    public class SoundFinishEvent : EventData {
        public bool force;

        public SoundFinishEvent(bool bForce) {
            force = bForce;
        }
    }
}
