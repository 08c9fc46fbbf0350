/*
 * Keeps serialized snapshots of layout settings for three kinds of target: a camera's orthographic
 * size, clip planes and viewport rect, a transform's local position and scale, and a UIPanel's
 * clipping mode, region and softness. Each handler hands its array of property sets out through
 * GetDevicePropertiesArray. Each set copies live values into its fields with OnGet and writes them
 * back with OnSet. Both return false and change nothing when the DeviceHandler has no matching
 * object. GetLinkedObject reports which object a set belongs to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class AspectCamera : AspectHandler
{
    [DeviceArray]
	public CameraPropertiesArray devices = new CameraPropertiesArray();

	protected override IEnumerable GetDevicePropertiesArray()
	{
		return devices;
	}

	[Serializable]
	public class CameraProperties : AspectProperties
	{
		public float size;

		public float near;

		public float far;

		public float x;

		public float y;

		public float w;

		public float h;

		/// <summary>
		/// Fills every field from the handler's camera and returns true. With no camera it returns
		/// false and leaves the fields as they were.
		/// </summary>
		public override bool OnGet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			Camera camera = kDeviceHandler.camera;
			if (camera != null)
			{
				size = camera.orthographicSize;
				near = camera.nearClipPlane;
				far = camera.farClipPlane;
				x = camera.rect.x;
				y = camera.rect.y;
				w = camera.rect.width;
				h = camera.rect.height;
				result = true;
			}
			return result;
		}

		public override bool OnSet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			Camera camera = kDeviceHandler.camera;
			if (camera != null)
			{
                camera.orthographicSize = size;
                camera.nearClipPlane = near;
                camera.farClipPlane = far;
                // Camera.rect returns a copy of a struct, so each component is changed on a local
                // copy and then assigned back; setting camera.rect.x directly would not compile.
                // The rect is re-read before each field, so every assignment starts from the
                // camera's current value.
                Rect viewportRect = camera.rect;
                viewportRect.x = x;
                camera.rect = viewportRect;
                viewportRect = camera.rect;
                viewportRect.y = y;
                camera.rect = viewportRect;
                viewportRect = camera.rect;
                viewportRect.width = w;
                camera.rect = viewportRect;
                viewportRect = camera.rect;
                viewportRect.height = h;
                camera.rect = viewportRect;
				result = true;
			}
			return result;
		}

		public override UnityEngine.Object GetLinkedObject(DeviceHandler kDeviceHandler)
		{
			return kDeviceHandler.camera;
		}
	}

	[Serializable]
	public class CameraPropertiesArray : DeviceArray<CameraProperties>
	{
	}
}

[Serializable]
public class AspectTransform : AspectHandler
{
    [DeviceArray]
	public TransformPropertiesArray devices = new TransformPropertiesArray();

	protected override IEnumerable GetDevicePropertiesArray()
	{
		return devices;
	}

	[Serializable]
	public class TransformProperties : AspectProperties
	{
		[Compact]
		public Vector3 position = Vector3.zero;

		[Compact]
		public Vector3 scale = Vector3.one;

		/// <summary>
		/// Reads local rather than world values, so the snapshot stays relative to the parent
		/// transform.
		/// </summary>
		public override bool OnGet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			Transform transform = kDeviceHandler.transform;
			if (transform != null)
			{
				scale = transform.localScale;
				position = transform.localPosition;
				result = true;
			}
			return result;
		}

		public override bool OnSet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			Transform transform = kDeviceHandler.transform;
			if (transform != null)
			{
				// Scale is applied before position, and both are local values matching what OnGet
				// captured.
				transform.localScale = scale;
				transform.localPosition = position;
				result = true;
			}
			return result;
		}

		public override UnityEngine.Object GetLinkedObject(DeviceHandler kDeviceHandler)
		{
			return kDeviceHandler.transform;
		}
	}

	[Serializable]
	public class TransformPropertiesArray : DeviceArray<TransformProperties>
	{
	}
}

[Serializable]
public class AspectUIPanelClipping : AspectHandler
{
	[DeviceArray]
	public UIPanelClippingPropertiesArray devices = new UIPanelClippingPropertiesArray();

	protected override IEnumerable GetDevicePropertiesArray()
	{
		return devices;
	}

	[Serializable]
	public class UIPanelClippingProperties : AspectProperties
	{
		public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;

		public Vector4 range = Vector4.zero;

		public Vector2 softness = Vector2.zero;

		/// <summary>
		/// The panel is found through GetLinkedObject, so getting, setting and the linked object
		/// all use the same UIPanel component.
		/// </summary>
		public override bool OnGet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			UIPanel uiPanel = GetLinkedObject(kDeviceHandler) as UIPanel;
			if (uiPanel != null)
			{
				clipping = uiPanel.clipping;
				range = uiPanel.baseClipRegion;
				softness = uiPanel.clipSoftness;
				result = true;
			}
			return result;
		}

		public override bool OnSet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			UIPanel uiPanel = GetLinkedObject(kDeviceHandler) as UIPanel;
			if (uiPanel != null)
			{
				uiPanel.clipping = clipping;
				uiPanel.baseClipRegion = range;
				uiPanel.clipSoftness = softness;
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns null when the handler's GameObject has no UIPanel, which makes OnGet and OnSet
		/// return false.
		/// </summary>
		public override UnityEngine.Object GetLinkedObject(DeviceHandler kDeviceHandler)
		{
			return kDeviceHandler.GetComponent<UIPanel>();
		}
	}

	[Serializable]
	public class UIPanelClippingPropertiesArray : DeviceArray<UIPanelClippingProperties>
	{
	}
}
