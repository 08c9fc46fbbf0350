/*
 * Holds one notification keyed by an id. The constructor fills defaults from the id, and Parse
 * then overwrites them from a hashtable whose values are read through ToString. Schedule turns the
 * result into a Unity local notification, treating title and text as localization keys that are
 * looked up at schedule time. Initialize cancels all pending local notifications.
 */
using System.Collections;
using CyvoRa;

[System.Serializable]
public class M3Notification
{
	public string       m_sId;

	public bool         m_local;
	public int          m_hours;

	public string       m_sText;
	public string       m_sTitle;

	public M3Notification(string sId)
	{
		m_sId  = sId;

		m_local = true;
		m_hours = 1;
		// The default keys come from the id: for example, id "DAILY" gives text key "DAILY" and
		// title key "DAILY_TITLE".
		m_sText = sId;
		m_sTitle = sId + "_TITLE";
	}

	public virtual void Parse(Hashtable data)
	{
		var key     = "";
		var value   = "";

		foreach (object keyObj in data.Keys)
		{
			key   = keyObj.ToString();
			value = data[key].ToString();

			switch (key)
			{
				case "local"  : m_local  = OlMathUtils.TryParse(value, m_local);  break;
				case "hours"  : m_hours  = OlMathUtils.TryParse(value, m_hours);  break;
				case "text"   : m_sText  = value;       break;
				case "title"  : m_sTitle = value;       break;
				// Unknown keys are only logged, so the fields they might have set keep their
				// current values.
				default       : DebugInternal.LogError("M3Notification: Unknown JSON property: " + key); break;
			}
		}
	}

	/// <summary>
	/// Drops the local notifications that an earlier parse scheduled.
	/// </summary>
	public static void Initialize()
	{
		UnityEngine.NotificationServices.CancelAllLocalNotifications();
	}

	/// <summary>
	/// A local notification fires m_hours from now with its localized title (as the action) and text.
	/// </summary>
	public virtual void Schedule()
	{
		// When m_local is false, nothing is scheduled here.
		if (m_local)
		{
			var notification = new UnityEngine.LocalNotification();
			notification.fireDate = System.DateTime.Now.AddHours(m_hours);
			notification.alertAction = Mgr<LocalizationMgr>.inst.StringLookup(m_sTitle);
			notification.alertBody = Mgr<LocalizationMgr>.inst.StringLookup(m_sText);
			UnityEngine.NotificationServices.ScheduleLocalNotification(notification);
		}
	}
}
