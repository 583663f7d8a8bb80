using UnityEngine;
using Logic;

namespace Base
{
	/// <summary>
	/// Loads prefabs from Resources and instantiates them under a parent. Window prefabs live in
	/// the "Windows/" folder; every other prefab is given by its full path ("Objects/...",
	/// "Panels/..."). The instance keeps the prefab's name, so windows can be found by it.
	/// </summary>
	public class AssetManager
	{
		public const string WINDOWS_FOLDER = "Windows/";

		// Main creates it with itself; every member is static.
		public AssetManager(Main _main)
		{
		}

		public static GameObject getPrefab(string path, Transform parent)
		{
			return instantiate(path, parent, false);
		}

		/// <summary>
		/// worldPositionStays is handed to Instantiate: the instance keeps its world position
		/// instead of taking the prefab's local one under the parent, so callers set localPosition
		/// and localScale themselves afterwards.
		/// </summary>
		public static GameObject getWindowPrefab(string name, Transform parent, bool worldPositionStays = false)
		{
			return instantiate(WINDOWS_FOLDER + name, parent, worldPositionStays);
		}

		private static GameObject instantiate(string path, Transform parent, bool worldPositionStays)
		{
			GameObject prefab = Resources.Load<GameObject>(path);
			if (prefab == null)
			{
				Debug.LogError("Prefab not found: " + path);
				return null;
			}
			GameObject instance = Object.Instantiate(prefab, parent, worldPositionStays);
			// Unity adds "(Clone)"; the name is kept so isWindowOpen and Find see the prefab name.
			instance.name = prefab.name;
			return instance;
		}
	}
}
