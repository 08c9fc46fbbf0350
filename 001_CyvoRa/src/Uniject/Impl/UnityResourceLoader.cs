/*
 * Loads a Resources TextAsset by path and reads its text; a missing asset throws
 * NullReferenceException.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Uniject.Impl {
	public class UnityResourceLoader : Uniject.IResourceLoader {
		public TextReader openTextFile(string path) 
		{
			return new StringReader(((TextAsset) UnityEngine.Resources.Load(path, typeof(TextAsset))).text);
		}
	}
}
