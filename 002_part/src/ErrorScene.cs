/*
 * Passes an error dialog's category, title, text and callback across a scene load in static
 * fields. ShowErrorDialog stores them and loads "SceneError", and the instance in that scene shows
 * them from Start. HideIf forwards to the dialog only while an instance is alive, because
 * OnDestroy clears it.
 */
using UnityEngine;

[System.SerializableAttribute]
public class ErrorScene : MonoBehaviour 
{
	public ErrorDialog errorDialog;

	public static string m_sTitle;
	public static string m_sMain;
	public static ErrorDialogCategory m_category;
	public static Boo.Lang.ICallable m_callback;

	protected static ErrorScene instance;

	public ErrorScene ()
	{
	}

	public virtual void Awake ()
	{
		return;
	}

	public virtual void Start ()
	{
		errorDialog.ShowErrorDialog(m_category, m_sTitle, m_sMain, m_callback);
		instance = this;
	}

	public virtual void OnDestroy ()
	{
		instance = null;
	}

	public static void ShowErrorDialog( ErrorDialogCategory category, string sTitle, string sMain, Boo.Lang.ICallable callback )
	{
		m_sTitle = sTitle;
		m_sMain = sMain;
		m_callback = callback;
		m_category = category;
		BootMgr.inst.LoadLevel("SceneError");
	}

	public static void HideIf(ErrorDialogCategory category)
	{
		if(instance)
		{
			instance.errorDialog.HideIf(category);
		}
	}
}
