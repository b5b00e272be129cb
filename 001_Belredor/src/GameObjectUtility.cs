/*
 * Helpers for spawning GameObjects under a parent and for setting layers. InstantiatePrefab and
 * Clone both copy an object, then reparent it while restoring its own local position and scale.
 * SetLayer walks the whole child hierarchy depth-first.
 */
using UnityEngine;
using Torteza.Resource;

public class GameObjectUtility {

    public static void SetLayer(GameObject gameObj, int layer) {
        _SetLayerRecursion(gameObj, layer);
    }

	public static GameObject InstantiatePrefab(string resourcesPath, Transform parent) {

        GameObject Instance = null;
        // When the prefab cannot be loaded, nothing is instantiated and null is returned.
        Object prefab = ResourceManager.LoadLocalPrefab(resourcesPath);
        if (prefab != null) {
            Instance = Object.Instantiate(prefab) as GameObject;

            // Setting transform.parent keeps the world position, so the copy's local position and
            // scale are saved first and written back after reparenting, leaving them as authored
            // relative to the new parent.
            Vector3 localPosition = Instance.transform.localPosition;
            Vector3 localScale = Instance.transform.localScale;
            Instance.transform.parent = parent;
            Instance.transform.localPosition = localPosition;
            Instance.transform.localScale = localScale;
        }

        return Instance;
	}

	public static GameObject Clone(GameObject obj, Transform parent) {

		GameObject Instance = null;
		if (obj != null)
		{
			Instance = GameObject.Instantiate(obj);
			Vector3 localPosition = Instance.transform.localPosition;
			Vector3 localScale = Instance.transform.localScale;
			Instance.transform.parent = parent;
			Instance.transform.localPosition = localPosition;
			Instance.transform.localScale = localScale;
		}

		return Instance;
	}

	/// <summary>
	/// Applies the layer to this object, then recurses into each direct child, so every descendant
	/// at any depth gets the same layer.
	/// </summary>
	static void _SetLayerRecursion(GameObject gameObj, int layer) {
        gameObj.layer = layer;
        foreach (Transform child in gameObj.transform) {
            _SetLayerRecursion(child.gameObject, layer);
        }
    }
}
