/*
 * Shows one player on a result screen. SetPlayerData fills the message and name labels right away
 * and creates a spine sprite under spineRoot. Loading the player into that sprite and starting its
 * idle animation wait for Update, which runs them once the sprite reports it has finished
 * initializing.
 */
using UnityEngine;

namespace Belredor.Battle
{
    public class ResultMemberUI : MonoBehaviour
    {

        public Transform spineRoot;

        public UILabel messageLabel;
        public UILabel nameLabel;

        private Belredor.UnitySpine.SpinePlayerSprite sprite;
        private Belredor.Data.PlayerData playerData;
        private bool isUpdateData;

        public void SetPlayerData(Belredor.Data.PlayerData data)
        {
            
            // The localized text is a format string, and the player's name fills its first
            // placeholder.
            messageLabel.text = string.Format(Torteza.Localize.GetWord("message_propose_target_find"), data.PlayerName);
            nameLabel.text = data.GetGenerationText() + "\n" + data.PlayerName;

            playerData = data;
            if (spineRoot != null)
            {
                // The sprite is made only when spineRoot is assigned. Otherwise it stays null, and
                // Update clears the pending flag without loading anything.
                sprite = Belredor.UnitySpine.SpinePlayerSprite.Create(playerData, spineRoot);
            }
            // Tells Update that playerData still has to be applied to the sprite on a later frame.
            isUpdateData = true;

        }

        public Belredor.UnitySpine.SpinePlayerSprite GetPlayerSprite()
        {
            return sprite;
        }

        private void Update()
        {
            if (isUpdateData)
            {
                // Cleared only once the sprite is initialized (or there is none), so that load is
                // tried again until then.
                if (sprite == null || sprite.IsDoneInitialize())
                {
                    UpdatePlayerSprite();
                    isUpdateData = false;
                }
            }
        }

        private void UpdatePlayerSprite()
        {
            // Rechecks initialization because Update also calls this when the sprite is null.
            if (sprite != null && sprite.IsDoneInitialize())
            {
                sprite.LoadPlayerData(playerData);
                sprite.PlayLobbyIdlingLong();

            }
        }

	}
}
