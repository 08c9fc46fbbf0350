/*
 * Shows the player's support id and the build's version string. When the model has no id and the
 * server is connected, it requests one. Otherwise it shows an offline message, subscribes to the
 * server's connect and error events and starts one connection attempt. A successful connection
 * reruns UpdateScene, and the server callbacks then set the label to the fetched id or the offline
 * text.
 */
using UnityEngine;

[System.Serializable]
public class SupportScene : RBWindow {
	public MasterUIScene	kMasterUIScene;
	public UILabel			kTicketNum;
	public UILabel			m_versionTxt;
	
	/// <summary>
	/// Limits UpdateScene to one connection attempt per StartScene or RestartScene.
	/// </summary>
	protected bool			bAttemptedToConnect;

	public SupportScene() : base() {
		m_sPageName = SceneName.SUPPORT;
	}

	// Use this for initialization
	public override void Start () {

	}
	
	override public void OnNavigation(InputNavigation navigation)
	{
		switch (navigation)
		{
		case InputNavigation.ENTER:
			break;
		case InputNavigation.CANCEL:
			MasterUIScene.inst.SubnavSelected(SceneName.OPTIONS);
			break;
		};
	}
	
	override public void CloseScene()
	{
		// The server handlers added in UpdateScene are removed only here.
		M3Server.inst.eventError -= OnServerError;
		M3Server.inst.eventDone -= OnServerConnected;
		
		base.CloseScene();
	}
	
	override public void StartScene()
	{
		base.StartScene();
		
		m_versionTxt.text = Version.FULL;
		
		bAttemptedToConnect = false;
		
		UpdateScene();
	}
	
	override protected void RestartScene()
	{
		base.RestartScene();
		
		bAttemptedToConnect = false;
		
		UpdateScene();
	}
	
	override protected void UpdateScene()
	{
		string szSupport = M3Model.instance.GetSupportId();
		
		if (szSupport == string.Empty) {
			if (M3Server.inst.IsConnected()) {
				szSupport = Mgr<LocalizationMgr>.inst.StringLookup("SupportProcessing");
				
				StartCoroutine(M3Server.inst.GetSupport(CallableWrapper.From(OnSupportDone),
														CallableWrapper.From(OnSupportError)));
			} else {
				szSupport = Mgr<LocalizationMgr>.inst.StringLookup("SupportOffline");
				
				if (!bAttemptedToConnect) {
					bAttemptedToConnect = true;
					M3Server.inst.eventError += OnServerError;
					M3Server.inst.eventDone += OnServerConnected;
					
					M3Server.inst.AttemptToConnect();
				} else {
					// A second offline pass returns before the label and position updates below,
					// so the label keeps its current text.
					return;
				}
			}
		}
		kTicketNum.text = szSupport;
		int yPos = 0;
		// Resets the window's local y to 0, keeping x and z.
		gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, yPos, gameObject.transform.localPosition.z);
	}
	
	override protected void OnServerConnected(EventData kEvent)
	{
		UpdateScene();
	}
	
	override protected void OnServerError(EventData kEvent)
	{
		// A connection error shows the offline text only if no support id has arrived by then.
		string szSupport = M3Model.instance.GetSupportId();
		
		if (szSupport == string.Empty)
			OnSupportError("none");
	}
	
	override protected void OnSupportDone()
	{
		string szSupport = M3Model.instance.GetSupportId();
		kTicketNum.text = szSupport;
	}
	
	override protected void OnSupportError(string error)
	{
		string szSupport = Mgr<LocalizationMgr>.inst.StringLookup("SupportOffline");
		kTicketNum.text = szSupport;
	}
	
	override public void GoToSite()
	{
		// The address is taken from localization and opened only when a server instance exists.
		if (M3Server.inst) {
			string szSupportUrl = Mgr<LocalizationMgr>.inst.StringLookup("SupportWebLink");
			
			Application.OpenURL(szSupportUrl);
		}
	}
	

}
