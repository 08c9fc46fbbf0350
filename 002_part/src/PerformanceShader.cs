/*
 * Each property set stores one shader for a device's renderers. OnGet records the shader of the
 * first child renderer's shared material. OnSet assigns the shader to every material instance of
 * every child renderer, inactive ones included. It then asks MaterialMgr for a render queue, keyed
 * by the shared material at the same index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class PerformanceShader : PerformanceHandler
{
	[DeviceArray]
	public ShaderPropertiesArray devices;

	protected override IEnumerable GetDevicePropertiesArray()
	{
		return devices;
	}

	[Serializable]
	public class ShaderProperties : PerformanceProperties
	{
		public Shader shader;

		public override bool OnGet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			Renderer componentInChildren = kDeviceHandler.GetComponentInChildren<Renderer>();
			if (componentInChildren != null)
			{
				shader = componentInChildren.sharedMaterial.shader;
				result = true;
			}
			return result;
		}

		public override bool OnSet(DeviceHandler kDeviceHandler)
		{
			bool result = false;
			Renderer[] componentsInChildren = kDeviceHandler.GetComponentsInChildren<Renderer>(true);
			for (int ii = 0; ii < componentsInChildren.Length; ii++)
			{
				Renderer renderer = componentsInChildren[ii];
				Material[] sharedMaterials = renderer.sharedMaterials;
				Material[] materials = renderer.materials;
				for (int i = 0; i < materials.Length; i++)
				{
					Material material = materials[i];
					material.shader = shader;
					material.renderQueue = Mgr<MaterialMgr>.inst.GetUniqueRendererQueue(sharedMaterials[i], material.shader);
					// True once any material has changed, so a device with no renderers or no
					// materials reports false.
					result = true;
				}
				renderer.materials = materials;
			}
			return result;
		}

		public override UnityEngine.Object GetLinkedObject(DeviceHandler kDeviceHandler)
		{
			// Links to the whole GameObject, because the renderers may be on any of its children.
			return kDeviceHandler.gameObject;
		}
	}

	[Serializable]
	public class ShaderPropertiesArray : DeviceArray<ShaderProperties>
	{
	}
}
