/*
 * Plays a guardian cut-in. PlayCutIn fills in the texture, the guardian name and the skill label,
 * each only when its UI element is assigned, then starts the animator's Move state. With default
 * arguments both labels are cleared to empty text and the current texture is kept.
 */
using UnityEngine;
using Belredor.Data;
using Torteza.Resource;

namespace Belredor.Battle
{
	/// <summary>
	/// ガーディアンカットイン
	/// </summary>
	public class BattleGuardianCutInController : MonoBehaviour
	{
		[SerializeField]
		private Animator animator;
		[SerializeField]
		private UITexture guardianTexture;
		[SerializeField]
		private UILabel nameLabel;
		[SerializeField]
		private UILabel skillLabel;

		/// <summary>
		/// カットイン再生
		/// </summary>
		public void PlayCutIn(Texture2D texture = null, string guardianName = "", string skillName = "")
		{
			if(guardianTexture != null && texture != null) {
				this.guardianTexture.mainTexture = texture;
				
				Vector3 baseTextrueTransformPosition = this.guardianTexture.transform.localPosition;

				this.guardianTexture.transform.localPosition = baseTextrueTransformPosition;
			}

			if (this.nameLabel != null)
			{
				this.nameLabel.text = guardianName;
			}

			if (this.skillLabel != null)
			{
				this.skillLabel.text = skillName;
			}
			
			this.animator.Play("Move");
		}
		
		
	}
}
