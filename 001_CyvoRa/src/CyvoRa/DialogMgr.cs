   
/*
 * Routes dialog requests to a platform back end and exposes the button events that callers such as
 * ArchivePlatformVita subscribe to. DialogMgr builds its events, registers for per-frame updates
 * and forwards each update to the registered platform; IDialogPlatform and DialogPlatformDefault
 * do nothing and report ShowMsg as not handled.
 */
namespace CyvoRa {
    public class IDialogPlatform {
        public IDialogPlatform() { }

        public virtual void OnRegister() { }
        public virtual void OnUpdate() { }
        public virtual bool ShowMsg(DialogMgr.Msg eMsg, int nValue) { return false; }
        public virtual void ShowDialog(string strMsg, string strButton1, string strButton2, string strButton3, BootMgr.JobPriority kPriority) { }
        public virtual void ShowDialogYesNo(string strMsg, BootMgr.JobPriority kPriority) { }
    }

    public class DialogMgr : Mgr<DialogMgr> {
        public enum Msg {
            None = 0,
            EmptyStore,
            Total,
        }

        public DialogMgr() {
            eventClose      = new DordaZo.EventAgent(this);
            eventButtonOK   = new DordaZo.EventAgent(this);
            eventButtonYes  = new DordaZo.EventAgent(this);
            eventButtonNo   = new DordaZo.EventAgent(this);
            eventButton1    = new DordaZo.EventAgent(this);
            eventButton2    = new DordaZo.EventAgent(this);
            eventButton3    = new DordaZo.EventAgent(this);
            // BootMgr.inst must exist before this manager is constructed.
            BootMgr.inst.RegisterUpdate(this);
        }

        public DordaZo.EventAgent   eventClose;
        public DordaZo.EventAgent   eventButtonOK;
        public DordaZo.EventAgent   eventButtonYes;
        public DordaZo.EventAgent   eventButtonNo;
        public DordaZo.EventAgent   eventButton1;
        public DordaZo.EventAgent   eventButton2;
        public DordaZo.EventAgent   eventButton3;

        protected IDialogPlatform   dialogPlatformImpl;

        public override void OnAwake() {
            base.OnAwake();
        }
        /// <summary>
        /// Only the first platform is kept and receives OnRegister; later calls are ignored, and
        /// until one registers OnUpdate does nothing.
        /// </summary>
        public void RegisterPlatform(IDialogPlatform impl) {
            if (platform == null) {
                dialogPlatformImpl = impl;
                dialogPlatformImpl.OnRegister();
            }
        }
        public IDialogPlatform platform {
            get { return dialogPlatformImpl; }
        }

        public override void OnUpdate() {
            if (platform != null) {
                platform.OnUpdate();
            }
        }
    }

    public class DialogPlatformDefault : IDialogPlatform {
        public DialogPlatformDefault() {
        }
    }
}
