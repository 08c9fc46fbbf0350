/*
 * Gives a body part physics at runtime: Start adds a capsule collider and a 70 kg
 * continuous-collision rigidbody, then sets up the ragdoll, and reads the MortalActor from the
 * parent. When playGroundSound is set, touching an object whose parent's name starts with "Ground"
 * plays the fall sound once.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class VillagerCollision : MonoBehaviour
{
    public bool playGroundSound;
    protected MortalActor mortal;

    public virtual void Awake()
    {
        playGroundSound = false;
    }

    public virtual void Start()
    {
        mortal = this.transform.parent.GetComponent<MortalActor>();
        CapsuleCollider kCapsuleCollider = this.gameObject.AddComponent<CapsuleCollider>();
        kCapsuleCollider.center = new Vector3(0, 0, 0);
        kCapsuleCollider.radius = 0.25f;
        kCapsuleCollider.height = 0.75f;
        // Direction 2 aligns the capsule's height with the local Z axis.
        kCapsuleCollider.direction = 2;
        Rigidbody kRigidbody = this.gameObject.AddComponent<Rigidbody>();
        kRigidbody.mass = 70f;
        kRigidbody.angularDrag = 0.5f;
        kRigidbody.drag = 0.5f;
        kRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        RigUtils.EnableRagdoll(this.gameObject, true, false, false);
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {
        if (playGroundSound && collision.gameObject.transform.parent != null && collision.gameObject.transform.parent.name.StartsWith("Ground"))
            if (Mgr<SoundMgr>.inst.PlayFx(mortal.sndFall)) playGroundSound = false;
    }
}
