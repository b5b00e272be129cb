/*
 * Spine work scene whose Start and Update hooks are empty.
 */
using UnityEngine;

/// <summary>
/// スパインの作業用シーン
/// </summary>
public class SceneDebugSpineWorkspace : NativeBaseScene
{
    void Start()
    {
    }

    void Update()
    {
    }
}
