/*
 * Counts frames and, about once a second, turns them into frames per second with one decimal,
 * shown on a UILabel while visible. The first instance claims the static slot in Awake, and later
 * ones hand over their label and destroy themselves. Time comes from DateTime.UtcNow, so the rate
 * is measured in wall-clock time, apart from Time.timeScale.
 */
using UnityEngine;
using System;

//7. FPS (초당 프레임 수)  표시 오브젝트 (Cycle03 : Utility - 2.1 FPS 표시)

[System.Serializable]
public class FPSCounter : MonoBehaviour
{
    [NonSerialized]
    public static FPSCounter mInstance = null;

    protected DateTime  m_timeLast;
	protected int       m_frames;
	protected float     m_fps;

	public	UILabel m_txt = null;
	public	bool	m_log = false;
	public	bool	m_visible;
	
	//======================================================
	// functions
	//======================================================
	public static	FPSCounter	inst()	{
		if (mInstance == null)
		{
			mInstance = (object)GameObject.Find("_FPSCounter") as FPSCounter;
			if (mInstance == null)
			{
	            var _gameObj = new GameObject("_FPSCounter");
				if (_gameObj != null)
				{
                    DontDestroyOnLoad(_gameObj);
					mInstance = _gameObj.AddComponent(typeof(FPSCounter)) as FPSCounter;
				}
			}
		}
		
		return mInstance;
	}

	public virtual void	Awake()
	{
        if( mInstance == null)
		{
			mInstance = this;
			m_frames  = 0;
			m_timeLast = DateTime.UtcNow;
			m_log = false;
			m_visible = false;
            m_txt = GameObject.Find("txtFPS").GetComponent<UILabel>();
		}
		else
		{
			mInstance.m_txt = m_txt;
			Destroy(gameObject);
		}
		
		SetVisible(m_visible);
	}

	protected virtual void Update ()
	{
		m_frames ++;
		
		DateTime timeNow = DateTime.UtcNow;
		var timeDelta = timeNow - m_timeLast;
		
		// The interval can exceed one second after a long frame, and dividing by the real elapsed
		// time keeps the rate correct.
		if ( timeDelta.TotalSeconds >= 1.0f)
		{
			// Multiplying by 10, rounding and dividing by 10 keeps one decimal: 61 frames in 1.02
			// s gives 59.80, then 598, then 59.8.
			m_fps = (Mathf.Round((float)((float)m_frames / (float)timeDelta.TotalSeconds * 10)) / 10);

			if ( m_txt != null && m_visible == true)
			{
				m_txt.text = m_fps.ToString("N1");
			}
			
			m_timeLast = timeNow;
			m_frames = 0;
		}
	}
	
	/// <summary>
	/// Without a label nothing changes, m_visible included.
	/// </summary>
	public virtual void	SetVisible(bool state)
	{
		if( m_txt != null)
		{
			m_txt.enabled = state;
			m_visible = state;
		}
	}

	public virtual void OnDestroy()
	{
		// Only the owning instance clears the static, so destroying a duplicate leaves it in
		// place.
		if( mInstance == this)
			mInstance = null;
		
		m_txt = null;
	}
	
}
