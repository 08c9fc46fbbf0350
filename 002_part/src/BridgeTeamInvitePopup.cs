/*
 * Shows up to five pending team invitations in a pop-in dialog. ShowPopup fills the slots from two
 * name lists in order, and opens only when at least one slot accepted a name. Once open, it
 * registers OnNavigation for the BRIDGE dialog so cancel input closes it. ClosePopup shrinks the
 * dialog, removes that navigation entry, and leaves HidePopup to deactivate it when the shrink
 * finishes.
 */
using UnityEngine;
public class BridgeTeamInvitePopup : MonoBehaviour
{
	public UILabel txtHeader;
	
	public BridgeTeamInvite invite1;
	public BridgeTeamInvite invite2;
	public BridgeTeamInvite invite3;
	public BridgeTeamInvite invite4;
	public BridgeTeamInvite invite5;
	
	/// <summary>
	/// Built in Start from the five inspector slots, in order; ShowPopup indexes it up to
	/// INVITE_COUNT, so both must agree and Start must have run.
	/// </summary>
	protected BridgeTeamInvite[] m_aInvites;
	
	protected int INVITE_COUNT = 5;

public virtual void Start ()
{
	m_aInvites = new BridgeTeamInvite[] { invite1, invite2, invite3, invite4, invite5 };
	HidePopup();
}

public virtual void OnDestroy()
{
}

public virtual bool IsVisible () { return gameObject.activeSelf; }

public virtual void OnNavigation (InputNavigation navigation)
{
	switch (navigation)
	{
	case InputNavigation.ENTER:
		break;
	case InputNavigation.CANCEL:
		ClosePopup();
		break;
	}
}

public virtual void ShowPopup(string[] sInvites, string[] sFBInvites)
{
	int i;
	int iTotalInvite = 0;
	int iParseInvite = 0;
	if(sInvites != null)
		iParseInvite = sInvites.Length;
	int iTotalFBInvite = 0;
	if(sFBInvites != null)
		iTotalFBInvite = sFBInvites.Length;
	int iCurrentInvites = 0;
	// Regular names come first, then FB names: with 2 and 5 names, slots 0 and 1 get sInvites and
	// slots 2 to 4 get sFBInvites[0..2]. Once both lists run out, a slot gets an empty name.
	for (i = 0; i < INVITE_COUNT; ++i)
	{
		BridgeTeamInvite invite = m_aInvites[i];
		// see if we have an invitation left
		string name = string.Empty;
		if(iTotalInvite < iParseInvite)
		{
			name = sInvites[iTotalInvite];
			++iTotalInvite;
		}
		else if(iTotalInvite - iParseInvite < iTotalFBInvite)
		{
			name = sFBInvites[iTotalInvite - iParseInvite];
			++iTotalInvite;
		}
		
		if(invite.SetInvite(name))
			iCurrentInvites++;
	}
		
	
	if (iCurrentInvites > 0)
	{
	gameObject.SetActive(true);
	gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
	Vector3 vPosition = gameObject.transform.localPosition;
	vPosition.x = 0f;
	gameObject.transform.localPosition = vPosition;
	iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.84f, 0.84f, 0.84f), "time", 0.3f, "easeType", "easeOutQuad"));
	
	Mgr<InputMgr>.inst.PushNavigation(InputDialog.BRIDGE, CallableWrapper.From(OnNavigation));
	}
}

public virtual void OnCancel ()
{
	ClosePopup();
}

public virtual void ClosePopup ()
{
	iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.01f, 0.01f, 0.01f), "time", 0.2f, "oncomplete", "HidePopup"));
	Mgr<InputMgr>.inst.PopNavigation(InputDialog.BRIDGE);
}
public virtual void HidePopup()
{
	gameObject.SetActive(false);
}
}
