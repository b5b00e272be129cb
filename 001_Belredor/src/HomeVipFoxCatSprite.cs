/*
 * Shows a Spine character that loops an idle animation and, when clicked in the lobby scene, plays
 * one random non-looping animation before returning to idle. Start builds the sprite from a fixed
 * skeleton asset only when none was assigned. OnClick sets a flag, and Update watches that flag to
 * restore idle once playback stops.
 */
using UnityEngine;
using Belredor;
using Belredor.UnitySpine;
using Spine;
using Spine.Unity;
using AnimationState = Spine.AnimationState;

/// <summary>
/// VIP狐猫スプライト
/// </summary>
public class HomeVipFoxCatSprite : MonoBehaviour
{
	private const	string				SKELTON_BASE_PREFIX			= "Prefabs/Spine/Home/Vip/";				//アセットのパス接頭辞

	private const	string				SKELTON_BASE_SUFFIX			= "_SkeletonData";									//アセットファイル名の接尾辞
	private const	string				SKELTON_BASE_PATH			= "Prefabs/Spine/Home/Vip/kitsuneko_1_SkeletonData.asset";	//アセットファイルパス
	private const	string				ANIMATION_IDLE				= "kitsuneko_idle";								//0とｲﾃﾞｨｰﾙ


	[SerializeField]	private			SpineProductionSprite		sprite				= null;						//SpriteableComponent

	private							bool						isSkeletonDone		= false;					//Skeletonの準備終了フラグ
	private							bool						isPlayingRandomAnim	= false;					//RandomAnimation再生中フラグ
	//--------------------------------------------------------------
	/// @brief Start
	//--------------------------------------------------------------
	void Start()
	{
		if (sprite == null)
		{
			var skeletonDataAsset	= Torteza.Resource.ResourceManager.LoadLocalSkeletonDataAsseet(SKELTON_BASE_PATH);

			sprite = SpineProductionSprite.Create(skeletonDataAsset, transform);
			sprite.PlayAnimation(ANIMATION_IDLE, _isLoop:true);
			sprite.SetVisible(true);
			isSkeletonDone		= true;

		}
	}




	void OnClick()
	{
		var scene				= GameManager.GetCurrentScene() as SceneLobby;
		// A click during a random animation is ignored until Update clears the flag.
		if (scene != null && sprite != null && !isPlayingRandomAnim)
		{
			// Random.Range with int bounds excludes the upper bound, so index 0 is never picked:
			// with four names, index is 1, 2 or 3.
			int	index			= UnityEngine.Random.Range(1, sprite.animationNameList.Count);
			sprite.PlayAnimationAt(index, _loop:false);
			isPlayingRandomAnim	= true;
		}
	}

	void Update()
	{
		if(sprite != null){
			if (!sprite.IsPlayingAnimation() && isPlayingRandomAnim)
			{
				sprite.PlayAnimation(ANIMATION_IDLE, _isLoop:true);
				isPlayingRandomAnim = false;
			}
		}
	}
	//--------------------------------------------------------------
}
