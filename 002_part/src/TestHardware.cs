/*
 * Collects a fixed set of Unity SystemInfo properties into one text block during Awake. It shows
 * that block on every GUI pass in a scrollable text area that fills the screen. AppendToSysInfo
 * adds each entry, and the finished text is wrapped in a rich-text size tag. OnGUI only reads the
 * prepared string and style; the one thing it writes is the scroll position.
 */
using System; 
using UnityEngine; 
using Random = UnityEngine.Random; 
using Object = UnityEngine.Object; 
public class TestHardware:MonoBehaviour{
	/// <summary>
	/// BeginScrollView returns the updated offset, and storing it here keeps the scroll position
	/// from one OnGUI call to the next.
	/// </summary>
	protected Vector2 m_scroll;
	/// <summary>
	/// Starts as null, and C# string concatenation treats null as empty, so the first append needs
	/// no setup.
	/// </summary>
	protected string m_sysInfo;
	protected GUIStyle m_style;
	protected virtual void Awake(){
		AppendToSysInfo("deviceModel",SystemInfo.deviceModel.ToString());
		AppendToSysInfo("deviceName",SystemInfo.deviceName.ToString());
		AppendToSysInfo("deviceType",SystemInfo.deviceType.ToString());
		AppendToSysInfo("deviceUniqueIdentifier",SystemInfo.deviceUniqueIdentifier.ToString());
		AppendToSysInfo("graphicsDeviceID",SystemInfo.graphicsDeviceID.ToString());
		AppendToSysInfo("graphicsDeviceName",SystemInfo.graphicsDeviceName.ToString());
		AppendToSysInfo("graphicsDeviceVendor",SystemInfo.graphicsDeviceVendor.ToString());
		AppendToSysInfo("graphicsDeviceVendorID",SystemInfo.graphicsDeviceVendorID.ToString());
		AppendToSysInfo("graphicsDeviceVersion",SystemInfo.graphicsDeviceVersion.ToString());
		AppendToSysInfo("graphicsMemorySize",SystemInfo.graphicsMemorySize.ToString());
		AppendToSysInfo("graphicsPixelFillrate",SystemInfo.graphicsPixelFillrate.ToString());
		AppendToSysInfo("graphicsShaderLevel",SystemInfo.graphicsShaderLevel.ToString());
		AppendToSysInfo("npotSupport",SystemInfo.npotSupport.ToString());
		AppendToSysInfo("operatingSystem",SystemInfo.operatingSystem.ToString());
		AppendToSysInfo("processorCount",SystemInfo.processorCount.ToString());
		AppendToSysInfo("processorType",SystemInfo.processorType.ToString());
		AppendToSysInfo("supportedRenderTargetCount",SystemInfo.supportedRenderTargetCount.ToString());
		AppendToSysInfo("supports3DTextures",SystemInfo.supports3DTextures.ToString());
		AppendToSysInfo("supportsAccelerometer",SystemInfo.supportsAccelerometer.ToString());
		AppendToSysInfo("supportsComputeShaders",SystemInfo.supportsComputeShaders.ToString());
		AppendToSysInfo("supportsGyroscope",SystemInfo.supportsGyroscope.ToString());
		AppendToSysInfo("supportsImageEffects",SystemInfo.supportsImageEffects.ToString());
		AppendToSysInfo("supportsInstancing",SystemInfo.supportsInstancing.ToString());
		AppendToSysInfo("supportsLocationService",SystemInfo.supportsLocationService.ToString());
		AppendToSysInfo("supportsRenderTextures",SystemInfo.supportsRenderTextures.ToString());
		AppendToSysInfo("supportsRenderToCubemap",SystemInfo.supportsRenderToCubemap.ToString());
		AppendToSysInfo("supportsShadows",SystemInfo.supportsShadows.ToString());
		AppendToSysInfo("supportsStencil",SystemInfo.supportsStencil.ToString());
		AppendToSysInfo("supportsVibration",SystemInfo.supportsVibration.ToString());
		AppendToSysInfo("systemMemorySize",SystemInfo.systemMemorySize.ToString());
		// The size tag takes effect only because the style below enables rich text.
		m_sysInfo = "<size=20>"+m_sysInfo+"</size>";
		m_style = new GUIStyle();
		m_style.normal.textColor = Color.white;
		// No wrapping keeps each entry on one line; the scroll view handles wide text.
		m_style.wordWrap = false;
		m_style.richText = true;
	}
	protected virtual void OnGUI(){
		GUILayout.BeginVertical();
		// The minimum width and height match the screen, so the scroll area fills it.
		m_scroll = GUILayout.BeginScrollView(m_scroll,GUILayout.MinWidth(Screen.width),GUILayout.MinHeight(Screen.height));
		// Disabling GUI makes the text area read-only; re-enabling it right after keeps later
		// controls active.
		GUI.enabled = false;
		GUILayout.TextArea(m_sysInfo,m_style);
		GUI.enabled = true;
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
	}
	protected virtual void AppendToSysInfo(string lable,string text){
		// Each entry takes the form "\tlabel:\tvalue\n", for example "\tprocessorCount:\t4\n".
		m_sysInfo += "\t"+lable+":\t"+text+"\n";
	}
}
