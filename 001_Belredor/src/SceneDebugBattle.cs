using UnityEngine;
using Belredor;
using Belredor.Avatar;
using Belredor.Battle;
using Torteza;
using Torteza.Resource;


/// <summary>
/// バトルロジック検証用ロジック
/// </summary>
public class SceneDebugBattle : NativeBaseScene
{
}
