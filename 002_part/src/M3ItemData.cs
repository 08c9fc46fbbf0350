/*
 * Base item record holding an id plus name, type and icon strings that Parse reads from a
 * hashtable; the accessors and Parse are virtual so subclasses can extend them.
 */
using UnityEngine;
using System.Collections;
using System;
using Boo.Lang.Runtime;

[Serializable]
public class M3ItemData
{
    protected String m_itemId;
    protected String m_name;
    protected String m_type;
    protected String m_icon;

    public M3ItemData( String sId )
    {
        m_itemId   = sId;
        m_name = String.Empty;
        m_type = String.Empty;
        m_icon = String.Empty;
    }

    public virtual String GetItemId()   { return m_itemId; }
    public virtual String GetItemType() { return m_type; }
    
    public virtual void Parse(Hashtable data)
    {
        String      sKey   = null;
        String      sValue = null;
        
        foreach( object o in data.Keys )
        {
            sKey   = o.ToString();
            // Every value is stored in its string form.
            sValue = data[sKey].ToString();
            
            switch( sKey )
            {
                case "name"             : m_name            = sValue;    break;
                case "type"             : m_type            = sValue;    break;
                case "icon"             : m_icon            = sValue;    break;
                // Unlike the gem and level parsers, unknown keys are ignored without any log
                // entry.
                default                 :                               break;
            }
        }
    }
}
