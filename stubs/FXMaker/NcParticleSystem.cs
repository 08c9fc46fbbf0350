// Stand-in for FXMaker's particle component (NcParticleSystem): nothing is emitted; the component keeps whether emitting was turned off.
using UnityEngine;

public class NcParticleSystem : MonoBehaviour
{
    protected bool m_bDisableEmit;

    /// <summary>Stops emitting; live particles would finish on their own.</summary>
    public void SetDisableEmit() { m_bDisableEmit = true; }
}
