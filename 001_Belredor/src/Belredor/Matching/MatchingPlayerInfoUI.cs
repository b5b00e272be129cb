/*
 * Fills one player slot of a matching room from a dictionary with the keys name, gender,
 * generation_cnt, user_id and leader, or clears the slot when given null. With data, Parse reads
 * the values into a MemberInfo through MemberInfo.Parse and shows the name, the generation and the
 * gender name. It shows the leader mark only for the leader. With null, it empties the labels,
 * shows the wait sprite and hides the leader mark.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Belredor.Matching
{
    public class MatchingPlayerInfoUI : MonoBehaviour
    {
        [SerializeField]
        private UISprite leaderMarkSprite;

        [SerializeField]
        private UILabel nameLabel;

        [SerializeField]
        private UILabel generationLabel;

        [SerializeField]
        private UILabel genderLabel;

        [SerializeField]
        private UISprite waitSprite;

        public void Parse(System.Collections.IDictionary _info)
        {
            // A null dictionary means a free slot. Only the two sprites are null-checked, so the
            // three labels must always be assigned.
            if (_info == null)
            {
                if (waitSprite != null)
                {
                    waitSprite.gameObject.SetActive(true);
                }

                nameLabel.text = string.Empty;
                generationLabel.text = string.Empty;
                genderLabel.text = string.Empty;

                if (leaderMarkSprite != null)
                {
                    leaderMarkSprite.gameObject.SetActive(false);
                }

                return;
            }

            MemberInfo memberInfo = new MemberInfo();

            memberInfo.Parse(_info);

            if (waitSprite != null)
            {
                waitSprite.gameObject.SetActive(false);
            }

            nameLabel.text = memberInfo.Name;

            int generation = memberInfo.Generation;
            // The generation is capped for display, so 1234 shows as 999; values of 999 or less
            // are shown unchanged.
            if (generation >= 1000)
            {
                generation = 999;
            }

            generationLabel.text = generation.ToString();
            // The gender name is shown after a leading slash.
            genderLabel.text = string.Format("/{0}", memberInfo.GenderName);

            if (leaderMarkSprite != null)
            {
                leaderMarkSprite.gameObject.SetActive(memberInfo.IsLeader);
            }
        }

        public class MemberInfo
        {
            public string Name;
            public string GenderName;
            public int Generation;
            public bool IsLeader;
            public int UserId;

            /// <summary>
            /// These defaults are replaced by Parse, which sets every field including UserId.
            /// </summary>
            public MemberInfo()
            {
                Name = "Dummy";
                GenderName = Torteza.Localize.GetWord("player_sex_man");
                Generation = 1;
                IsLeader = false;
            }

            /// <summary>
            /// When a key is missing, the fallbacks are an empty name, gender 1, generation 1, user
            /// id 1 and not leader. OmProjectSettings.GetGenderName turns the gender number into
            /// display text.
            /// </summary>
            public void Parse(System.Collections.IDictionary info)
            {
                Name = Torteza.JsonAccessor.TryGetValueJ(info, "name", string.Empty);

                int gender = Torteza.JsonAccessor.TryGetValueJ(info, "gender", 1);
                GenderName = OmProjectSettings.GetGenderName(gender);

                Generation = Torteza.JsonAccessor.TryGetValueJ(info, "generation_cnt", 1);

                UserId = Torteza.JsonAccessor.TryGetValueJ(info, "user_id", 1);

                IsLeader = Torteza.JsonAccessor.TryGetValueJ(info, "leader", false);
            }
        }
    }
}
