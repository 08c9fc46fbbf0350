/*
 * Logger settings stored as a ScriptableObject asset. The settings are loaded once from Resources
 * and cached in a static field, and they are read through getter-only properties.
 */
using UnityEngine;

public class DebugLoggerSettings : ScriptableObject 
{
    #region Members
    [SerializeField]
    protected string m_editorIpAddress = "0.0.0.0";
    [SerializeField]
    protected int m_port = 8888;
    [SerializeField]
    protected bool m_enableLogging = false;

    protected static DebugLoggerSettings instance;
    #endregion
    
    #region Methods
    public static DebugLoggerSettings inst
    {
        get {
                if(instance == null)
                {
                    // Resources.Load gives null when no asset has this name, and the as cast gives
                    // null for an asset of another type.
                    instance = Resources.Load("DebugLoggerSettings") as DebugLoggerSettings;
                    if(instance == null)
                    {
                        // The fallback is created in memory and holds the field defaults: port
                        // 8888 and logging off.
                        instance = ScriptableObject.CreateInstance<DebugLoggerSettings>();
                    }
                }
                return instance; 
            }
    }

    protected void Dirty()
    {
    }
    #endregion

    #region Properties
    public string editorIpAddress
    {
        get { return m_editorIpAddress; }
    }

    public int port
    {
        get { return m_port; }
    }

    public bool enableLogging
    {
        get { return m_enableLogging; }
    }
    #endregion
}
