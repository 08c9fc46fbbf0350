/*
 * Shows the logo scene with a fade in, a hold and a fade out, then loads the main menu. Subclasses
 * can override each step.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class LogosScene : MonoBehaviour
{
    protected LogosScene () {
    }

    virtual protected void Start () {
        StartCoroutine ( JobFade() );
    }

    virtual protected IEnumerator JobFade () {
        // Setting current to 1 and fade to 0 makes the fade run from 1 down to 0. The logo stays
        // up for the fade time plus 1.8 seconds before the fade back to 1.
        Mgr<FadeMgr>.inst.current = 1f;
        Mgr<FadeMgr>.inst.fade = 0;
        yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
        yield return new WaitForSeconds(1.8f);
        Mgr<FadeMgr>.inst.fade = 1f;
        yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
        EndLogoScene ();
    }

    virtual protected void EndLogoScene () {
        BootMgr.inst.LoadLevel ( "SceneMainMenu" );
    }
}
