/*
 * Login form. It fills in the last saved player name, checks the entered name, saves it, and
 * starts the server login while loading the main menu.
 */
using UnityEngine;

[System.Serializable]
public class LoginScene : RBWindow
{
    public UIInput txtName;
    public UIInput txtPass;
    static public string sUserName;

    public override void Start ()
    {
        // Reads the saved name, with the current static name as the default; a stored value of
        // "local" leaves the field as it is.
        string sVal = (string) Mgr<ArchiveMgr>.inst.platform.GetString((int)ArchiveMgr.Slots.Player, "player", sUserName);
        txtName.characterLimit = 16;
        if (sVal != "local" ) {
            txtName.value = sVal;
        }
    }

    public override void OnLogin () {

        // An empty name does nothing.
        if ( txtName.value != string.Empty) {

            sUserName = txtName.value;
            // A name with a comma is refused by writing "no commas" into the field, and nothing is
            // saved.
            if ( sUserName.IndexOf(",") >= 0 ) {
                txtName.value = "no commas";
                return;
            }

            // save the last used name
            Mgr<ArchiveMgr>.inst.platform.SetString ( (int)ArchiveMgr.Slots.Player, "player", sUserName );
            StartCoroutine ( M3Server.inst.Login() );
            // The main menu load starts right after the login coroutine, without waiting for it to
            // finish.
            BootMgr.inst.LoadLevel("SceneMainMenu");
        }
    }
}
