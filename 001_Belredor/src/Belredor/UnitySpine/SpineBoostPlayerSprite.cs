/*
 * Plays a layered Spine effect for a player skill whose EffectId is a key in one of three static
 * tables, each mapping an id to an ordered list of EffectInfo layers. Create builds a host object
 * and, for each layer, a hidden SpineProductionSprite and a texture loader at the same index. Play
 * starts layer 0. Each later layer starts when the current one raises its registered Spine event
 * or when Update sees it stop, and a layer whose successor does not wait pulls that successor in
 * at once. While any texture loader is still pending, Update only polls the loaders, and
 * playingIndex goes back to -1 once the last layer is passed.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;
using System.Collections.Generic;

namespace Belredor.UnitySpine
{
    /// <summary>
    /// One instance plays one skill's layers. Its three sequences are parallel: entry i of the
    /// table list, effectSpriteList[i] and effectTextureLoader[i] all describe the same layer.
    /// PlayAnimationAt and the texture swap depend on this, because they use a single index for all
    /// three.
    /// </summary>
    public class SpineBoostPlayerSprite : MonoBehaviour
    {
        /// <summary>
        /// Effect ids used as dictionary keys, cast to int so they compare with skillData.EffectId.
        /// Ids 2001 to 2006 key the recovery table, 3001 to 3072 the upper table and 4001 to 4072
        /// the lower table, so no key appears in two tables.
        /// </summary>
        private enum Skill : int
        {
            /// <summary>
            /// HP recovery ids. The trailing digit 1, 2 or 3 pairs with VALUE_S, VALUE_M or VALUE_L
            /// in the table entries; for example 2005 uses Value 2 together with SIZE_ALL.
            /// </summary>
            RecoverHpSingle1     = 2001,
            RecoverHpSingle2     = 2002,
            RecoverHpSingle3     = 2003,
            RecoverHpAll1        = 2004,
            RecoverHpAll2        = 2005,
            RecoverHpAll3        = 2006,

            /// <summary>
            /// Neither id is a key in recoverSkeletonTable, so IsBoostSkill returns false for 2007
            /// and 2008 and GetBoostEffectSkeleton returns null for them.
            /// </summary>
            RecoverStatusSingle  = 2007,
            RecoverStatusAll     = 2008,

            /// <summary>
            /// Upper-table ids come in blocks of six: Single1 to Single3, then All1 to All3, then
            /// the next stat. The upper table writes 3001 to 3030 as bare literals, which equal
            /// these members, and keys the rest through the enum.
            /// </summary>
            TargetAtkUpSingle1      = 3001,
            TargetAtkUpSingle2      = 3002,
            TargetAtkUpSingle3      = 3003,
            TargetAtkUpAll1         = 3004,
            TargetAtkUpAll2         = 3005,
            TargetAtkUpAll3         = 3006,
            TargetDefUpSingle1      = 3007,
            TargetDefUpSingle2      = 3008,
            TargetDefUpSingle3      = 3009,
            TargetDefUpAll1         = 3010,
            TargetDefUpAll2         = 3011,
            TargetDefUpAll3         = 3012,
            /// <summary>
            /// Elemental attack-up ids 3013 to 3042, six per element in the order fire, water,
            /// wood, metal, earth. Their entries use the matching reinforcement_attack_* skeleton
            /// and SKIN_ATTACK for the moji layer.
            /// </summary>
            TargetFireAtkUpSingle1  = 3013,
            TargetFireAtkUpSingle2  = 3014,
            TargetFireAtkUpSingle3  = 3015,
            TargetFireAtkUpAll1     = 3016,
            TargetFireAtkUpAll2     = 3017,
            TargetFireAtkUpAll3     = 3018,
            TargetWaterAtkUpSingle1 = 3019,
            TargetWaterAtkUpSingle2 = 3020,
            TargetWaterAtkUpSingle3 = 3021,
            TargetWaterAtkUpAll1    = 3022,
            TargetWaterAtkUpAll2    = 3023,
            TargetWaterAtkUpAll3    = 3024,
            TargetWoodAtkUpSingle1  = 3025,
            TargetWoodAtkUpSingle2  = 3026,
            TargetWoodAtkUpSingle3  = 3027,
            TargetWoodAtkUpAll1     = 3028,
            TargetWoodAtkUpAll2     = 3029,
            TargetWoodAtkUpAll3     = 3030,
            TargetMetalAtkUpSingle1  = 3031,
            TargetMetalAtkUpSingle2  = 3032,
            TargetMetalAtkUpSingle3  = 3033,
            TargetMetalAtkUpAll1     = 3034,
            TargetMetalAtkUpAll2     = 3035,
            TargetMetalAtkUpAll3     = 3036,
            TargetEarthAtkUpSingle1  = 3037,
            TargetEarthAtkUpSingle2  = 3038,
            TargetEarthAtkUpSingle3  = 3039,
            TargetEarthAtkUpAll1     = 3040,
            TargetEarthAtkUpAll2     = 3041,
            TargetEarthAtkUpAll3     = 3042,

            /// <summary>
            /// Elemental defence-up ids 3043 to 3072, in the same element order. Their entries use
            /// the reinforcement_defense_* skeletons and SKIN_DEFENCE for the moji layer.
            /// </summary>
            TargetFireDefUpSingle1  = 3043,
            TargetFireDefUpSingle2  = 3044,
            TargetFireDefUpSingle3  = 3045,
            TargetFireDefUpAll1     = 3046,
            TargetFireDefUpAll2     = 3047,
            TargetFireDefUpAll3     = 3048,
            TargetWaterDefUpSingle1 = 3049,
            TargetWaterDefUpSingle2 = 3050,
            TargetWaterDefUpSingle3 = 3051,
            TargetWaterDefUpAll1    = 3052,
            TargetWaterDefUpAll2    = 3053,
            TargetWaterDefUpAll3    = 3054,
            TargetWoodDefUpSingle1  = 3055,
            TargetWoodDefUpSingle2  = 3056,
            TargetWoodDefUpSingle3  = 3057,
            TargetWoodDefUpAll1     = 3058,
            TargetWoodDefUpAll2     = 3059,
            TargetWoodDefUpAll3     = 3060,
            TargetMetalDefUpSingle1  = 3061,
            TargetMetalDefUpSingle2  = 3062,
            TargetMetalDefUpSingle3  = 3063,
            TargetMetalDefUpAll1     = 3064,
            TargetMetalDefUpAll2     = 3065,
            TargetMetalDefUpAll3     = 3066,
            TargetEarthDefUpSingle1  = 3067,
            TargetEarthDefUpSingle2  = 3068,
            TargetEarthDefUpSingle3  = 3069,
            TargetEarthDefUpAll1     = 3070,
            TargetEarthDefUpAll2     = 3071,
            TargetEarthDefUpAll3     = 3072,

            /// <summary>
            /// Lower-table ids. Every lower entry gives its baffu_debaffu layer
            /// ANIMATION_DEBAFF_FORMAT instead of the baff format, while layer 0 keeps the
            /// reihu_default_up format used by the upper entries.
            /// </summary>
            TargetAtkDownSingle1    = 4001,
            TargetAtkDownSingle2    = 4002,
            TargetAtkDownSingle3    = 4003,
            TargetAtkDownAll1       = 4004,
            TargetAtkDownAll2       = 4005,
            TargetAtkDownAll3       = 4006,
            TargetDefDownSingle1    = 4007,
            TargetDefDownSingle2    = 4008,
            TargetDefDownSingle3    = 4009,
            TargetDefDownAll1       = 4010,
            TargetDefDownAll2       = 4011,
            TargetDefDownAll3       = 4012,

            /// <summary>
            /// Elemental defence-down ids 4013 to 4042. The keys follow the same Single1-3, All1-3
            /// order per element as the upper table.
            /// </summary>
            TargetFireDefDownSingle1  = 4013,
            TargetFireDefDownSingle2  = 4014,
            TargetFireDefDownSingle3  = 4015,
            TargetFireDefDownAll1     = 4016,
            TargetFireDefDownAll2     = 4017,
            TargetFireDefDownAll3     = 4018,
            TargetWaterDefDownSingle1 = 4019,
            TargetWaterDefDownSingle2 = 4020,
            TargetWaterDefDownSingle3 = 4021,
            TargetWaterDefDownAll1    = 4022,
            TargetWaterDefDownAll2    = 4023,
            TargetWaterDefDownAll3    = 4024,
            TargetWoodDefDownSingle1  = 4025,
            TargetWoodDefDownSingle2  = 4026,
            TargetWoodDefDownSingle3  = 4027,
            TargetWoodDefDownAll1     = 4028,
            TargetWoodDefDownAll2     = 4029,
            TargetWoodDefDownAll3     = 4030,
            TargetMetalDefDownSingle1  = 4031,
            TargetMetalDefDownSingle2  = 4032,
            TargetMetalDefDownSingle3  = 4033,
            TargetMetalDefDownAll1     = 4034,
            TargetMetalDefDownAll2     = 4035,
            TargetMetalDefDownAll3     = 4036,
            TargetEarthDefDownSingle1  = 4037,
            TargetEarthDefDownSingle2  = 4038,
            TargetEarthDefDownSingle3  = 4039,
            TargetEarthDefDownAll1     = 4040,
            TargetEarthDefDownAll2     = 4041,
            TargetEarthDefDownAll3     = 4042,

            /// <summary>
            /// Elemental attack-down ids 4043 to 4072 sit after the defence-down block, the reverse
            /// of the upper table. Lookups go by key, so this ordering does not change any result.
            /// </summary>
            TargetFireAtkDownSingle1  = 4043,
            TargetFireAtkDownSingle2  = 4044,
            TargetFireAtkDownSingle3  = 4045,
            TargetFireAtkDownAll1     = 4046,
            TargetFireAtkDownAll2     = 4047,
            TargetFireAtkDownAll3     = 4048,
            TargetWaterAtkDownSingle1 = 4049,
            TargetWaterAtkDownSingle2 = 4050,
            TargetWaterAtkDownSingle3 = 4051,
            TargetWaterAtkDownAll1    = 4052,
            TargetWaterAtkDownAll2    = 4053,
            TargetWaterAtkDownAll3    = 4054,
            TargetWoodAtkDownSingle1  = 4055,
            TargetWoodAtkDownSingle2  = 4056,
            TargetWoodAtkDownSingle3  = 4057,
            TargetWoodAtkDownAll1     = 4058,
            TargetWoodAtkDownAll2     = 4059,
            TargetWoodAtkDownAll3     = 4060,
            TargetMetalAtkDownSingle1  = 4061,
            TargetMetalAtkDownSingle2  = 4062,
            TargetMetalAtkDownSingle3  = 4063,
            TargetMetalAtkDownAll1     = 4064,
            TargetMetalAtkDownAll2     = 4065,
            TargetMetalAtkDownAll3     = 4066,
            TargetEarthAtkDownSingle1  = 4067,
            TargetEarthAtkDownSingle2  = 4068,
            TargetEarthAtkDownSingle3  = 4069,
            TargetEarthAtkDownAll1     = 4070,
            TargetEarthAtkDownAll2     = 4071,
            TargetEarthAtkDownAll3     = 4072,
        }

        /// <summary>
        /// One layer of a skill effect: which skeleton to load, which animation to play and where,
        /// and the flags that decide when the next layer may start. Entries live in static tables
        /// shared by every SpineBoostPlayerSprite, so changing a field at runtime changes it for
        /// every later play of that skill.
        /// </summary>
        public class EffectInfo
        {
            /// <summary>
            /// Each skeleton name is used three ways: in the asset path from GetSkeletonDataPath,
            /// in the texture path built in Create, and, for two of the names, as a special sort
            /// value in GetSpineLayer.
            /// </summary>
            public const string SKELETON_BUFF_DEBUFF          = "baffu_debaffu";
            /// <summary>
            /// GetSpineLayer gives this skeleton 3, the highest value it returns, and the tables
            /// use it only for moji layers, which always carry a SkinIndex.
            /// </summary>
            public const string SKELETON_MOJI                 = "reinforcement_moji";
            /// <summary>
            /// Used only by the recovery entries, always as layer 0 with the reihu_default_up
            /// format.
            /// </summary>
            public const string SKELETON_RECOVER_SINGLE       = "reinforcement_recovery";
            /// <summary>
            /// Shared by the attack-up and defence-up ids 3001 to 3004 and 3007 to 3010, and by the
            /// matching down ids in the lower table; the Single and All1 entries use this skeleton.
            /// </summary>
            public const string SKELETON_ATTACK_DEF_SINGLE    = "reinforcement_attack_def";
            /// <summary>
            /// Elemental attack skeletons: the table entries pair the fire, water, wood, metal and
            /// earth attack ids with these names, for both the up and the down variants.
            /// </summary>
            public const string SKELETON_ATTACK_FIRE_SINGLE   = "reinforcement_attack_fire";
            public const string SKELETON_ATTACK_WATER_SINGLE  = "reinforcement_attack_water";
            public const string SKELETON_ATTACK_WOOD_SINGLE   = "reinforcement_attack_tree";
            public const string SKELETON_ATTACK_METAL_SINGLE  = "reinforcement_attack_gold";
            public const string SKELETON_ATTACK_EARTH_SINGLE  = "reinforcement_attack_soil";
            /// <summary>
            /// Used for layer 0 of the All2 and All3 ids of the plain attack and defence skills
            /// (3005, 3006, 3011, 3012 and the matching 40xx ids). The All1 ids use
            /// reinforcement_attack_def instead.
            /// </summary>
            public const string SKELETON_DEFENSE_DEF_SINGLE   = "reinforcement_defense_def";
            /// <summary>
            /// Elemental defence skeletons, used as layer 0 for the elemental defence-up ids 3043
            /// to 3072 and defence-down ids 4013 to 4042.
            /// </summary>
            public const string SKELETON_DEFENSE_FIRE_SINGLE  = "reinforcement_defense_fire";
            public const string SKELETON_DEFENSE_WATER_SINGLE = "reinforcement_defense_water";
            public const string SKELETON_DEFENSE_WOOD_SINGLE  = "reinforcement_defense_tree";
            public const string SKELETON_DEFENSE_METAL_SINGLE = "reinforcement_defense_gold";
            public const string SKELETON_DEFENSE_EARTH_SINGLE = "reinforcement_defense_soil";


            /// <summary>
            /// Format strings for GetAnimationName. Those with two slots take Size then Value:
            /// baffu_{0}_{1:D2} with small and 1 gives baffu_small_01. Those with one slot take
            /// Value only: reihu_default_up_{0:D2} with 3 gives reihu_default_up_03. D2 pads the
            /// number to two digits.
            /// </summary>
            public const string ANIMATION_BAFF_FORMAT              = "baffu_{0}_{1:D2}";
            public const string ANIMATION_DEBAFF_FORMAT            = "debaffu_{0}_{1:D2}";
            public const string ANIMATION_RECOVERY_FORMAT          = "recovery_{0}_{1:D2}";
            /// <summary>
            /// GetNextEventPrefix tests AnimName against this prefix. It matches
            /// ANIMATION_REIHU_SINGLE_UP_FORMAT because the test runs on the unformatted AnimName,
            /// not on the formatted animation name.
            /// </summary>
            public const string ANIMATION_REIHU_SINGLE_UP_PREFIX   = "reihu_default_up_";
            public const string ANIMATION_REIHU_SINGLE_UP_FORMAT   = "reihu_default_up_{0:D2}";
            /// <summary>
            /// Returned by GetNextEventPrefix and passed to AddEventDelegate as the prefix under
            /// which OnEventAnimation is registered.
            /// </summary>
            public const string ANIMATION_REIHU_ALL_PREFIX          = "reihu_all_default_";
            public const string ANIMATION_REIHU_ALL_UP_FORMAT      = "reihu_all_default_up_{0:D2}";
            public const string ANIMATION_REIHU_ALL_DOWN_FORMAT    = "reihu_all_default_down_{0:D2}"; 
            /// <summary>
            /// Moji formats. Value 2 gives reihu_single_02 with the single format and
            /// reihu_all_moji_02 with the all format. In the upper and lower tables only the All2
            /// and All3 ids use the all form; the recovery entries always use the single form.
            /// </summary>
            public const string ANIMATION_MOJI_SINGLE_FORMAT       = "reihu_single_{0:D2}";
            public const string ANIMATION_MOJI_ALL_FORMAT          = "reihu_all_moji_{0:D2}";
            /// <summary>
            /// Size fills the first slot of the two-slot formats. A non-empty Size is what makes
            /// GetAnimationName pass two arguments instead of one.
            /// </summary>
            public const string SIZE_SINGLE = "small";
            public const string SIZE_ALL    = "large";

            /// <summary>
            /// Value fills the numeric slot. A value above 1 on a reihu_default_up layer also
            /// registers the next-layer event, so VALUE_S layers advance only when Update notices
            /// their end.
            /// </summary>
            public const int VALUE_S = 1;
            public const int VALUE_M = 2;
            public const int VALUE_L = 3;

            /// <summary>
            /// Skin indices that PlayAnimationAt writes to SpineProductionSprite.SkinIndex. The
            /// tables set them only on moji layers: 0 for attack ids, 1 for defence ids and 2 for
            /// recovery.
            /// </summary>
            public const int SKIN_ATTACK = 0;
            public const int SKIN_DEFENCE = 1;
            public const int SKIN_RECOVERY = 2;

            /// <summary>
            /// Shared offset for reihu and moji layers. Vector3 is a struct, so each entry copied
            /// the value into its LocalPos when the tables were built, and reassigning this field
            /// later does not move entries that already exist.
            /// </summary>
            public static Vector3 POSITION_REIHU = new Vector3(60, 100, 0);

            /// <summary>
            /// Offset used when IsUseTargetPosition is false. It defaults to zero, which is the
            /// value the recovery tables' baffu_debaffu layers get, placing them at the host
            /// object's origin.
            /// </summary>
            public Vector3 LocalPos = Vector3.zero;
            /// <summary>
            /// Chooses the skeleton asset, the texture file and the GetSpineLayer value; every
            /// table entry sets it to one of the SKELETON_ constants.
            /// </summary>
            public string  SkeletonName = string.Empty;
            /// <summary>
            /// Holds a format string, not a finished animation name; GetAnimationName fills it from
            /// Size and Value.
            /// </summary>
            public string AnimName = string.Empty;
            /// <summary>
            /// Left empty for reihu and moji layers, which then take the one-argument branch of
            /// GetAnimationName.
            /// </summary>
            public string Size = string.Empty;
            /// <summary>
            /// Fills the numeric slot of the animation name (1, 2 or 3 in the tables) and also
            /// gates the event prefix in GetNextEventPrefix.
            /// </summary>
            public int Value;
            /// <summary>
            /// Read through IsWaitBeforeAnimation when the layer before this one has just started.
            /// True holds this layer until the previous one ends or raises its event; false starts
            /// this layer immediately after it. The default is true, so entries that omit the field
            /// wait.
            /// </summary>
            public bool WaitEndAnimation = true;
            /// <summary>
            /// -1 leaves the sprite's skin unchanged; any value of 0 or more is assigned before the
            /// animation starts.
            /// </summary>
            public int SkinIndex = -1;
            /// <summary>
            /// When true, PlayAnimationAt places the layer at targetPos instead of LocalPos. The
            /// tables set it only on baffu_debaffu layers of the upper and lower tables.
            /// </summary>
            public bool IsUseTargetPosition;

            /// <summary>
            /// Builds the asset path from the skeleton name; baffu_debaffu gives
            /// Prefabs/Spine/Battle/BuffSkill/baffu_debaffu_SkeletonData.asset, which Create passes
            /// to ResourceManager.LoadLocalSkeletonDataAsseet.
            /// </summary>
            public string GetSkeletonDataPath()
            {
                return "Prefabs/Spine/Battle/BuffSkill/" + this.SkeletonName + "_SkeletonData.asset";
            }

            /// <summary>
            /// Picks one of three cases by which fields are set. With Size present it passes two
            /// arguments: recovery_{0}_{1:D2} with large and 2 gives recovery_large_02. With no
            /// Size but Value above 0 it passes one argument: reihu_single_{0:D2} with 3 gives
            /// reihu_single_03. Otherwise it returns AnimName unchanged.
            /// </summary>
            public string GetAnimationName()
            {
                if (!string.IsNullOrEmpty(this.Size))
                {
                    return string.Format(this.AnimName, this.Size, this.Value);
                }
                else if (this.Value > 0)
                {
                    return string.Format(this.AnimName, this.Value);
                }
                return this.AnimName;
            }

            /// <summary>
            /// Returns the prefix only for a reihu_default_up layer whose Value is 2 or 3; Value 1
            /// or any other AnimName gives an empty string. Every table entry has this AnimName on
            /// layer 0, so for Value 2 or 3 the next layer can start on a Spine event instead of
            /// waiting for layer 0 to end.
            /// </summary>
            public string GetNextEventPrefix()
            {
                if (this.Value > 1 && this.AnimName.StartsWith(ANIMATION_REIHU_SINGLE_UP_PREFIX))
                {
                    return ANIMATION_REIHU_ALL_PREFIX;
                }
                return string.Empty;
            }

            /// <summary>
            /// Decides, for the layer after the one just started, whether PlayAnimationNext must
            /// hold it. It returns true if the layer has an event prefix or WaitEndAnimation is
            /// true, so only a layer with both cleared starts together with the previous one. A
            /// baffu_debaffu layer with WaitEndAnimation false returns false, because its AnimName
            /// is not a reihu_default_up format.
            /// </summary>
            public bool IsWaitBeforeAnimation()
            {
                string eventName = this.GetNextEventPrefix();
                if (!string.IsNullOrEmpty(eventName) || this.WaitEndAnimation)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Gives the sort value that Create assigns to each sprite's Layer: baffu_debaffu 2,
            /// reinforcement_moji 3, a name ending in _all 1, and anything else 0. The switch runs
            /// first, so a special name takes precedence over the suffix rule.
            /// </summary>
            public int GetSpineLayer()
            {
                switch(this.SkeletonName)
                {
                    case SKELETON_BUFF_DEBUFF:
                    return 2;

                    case SKELETON_MOJI:
                    return 3;
                }
                if (this.SkeletonName.EndsWith("_all"))
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Set once in Create. PlayAnimationAt and PlayAnimationNext look the layer list up again
        /// from it on every call instead of caching the list.
        /// </summary>
        private Belredor.Data.PlayerSkillInfo.Data skillData;
        /// <summary>
        /// True from Start until every texture loader reports done; while it is true, Update
        /// returns before it checks playback.
        /// </summary>
        private bool isLoadingEffectTexture;
        /// <summary>
        /// One sprite per layer, in table order. Each is created hidden and made visible only when
        /// its layer starts, and this class does not hide it again.
        /// </summary>
        private List<SpineProductionSprite> effectSpriteList = new List<SpineProductionSprite>();
        /// <summary>
        /// Index of the layer Update watches. -1 means not started or finished, which IsPlaying
        /// reports as false.
        /// </summary>
        private int playingIndex = -1;
        /// <summary>
        /// Position for layers with IsUseTargetPosition. It stays (1, 1, 1) if SetTargetPosition
        /// was not called before such a layer starts.
        /// </summary>
        private Vector3 targetPos = Vector3.one;
        /// <summary>
        /// One loader per layer, at the same index as effectSpriteList; OnDestroy disposes them.
        /// </summary>
        private List<AesBaseFileLoader> effectTextureLoader = new List<AesBaseFileLoader>();

        /// <summary>
        /// Recovery ids 2001 to 2006 have three layers each: the reihu animation at the fixed
        /// offset, the recovery burst from baffu_debaffu at the host origin, then the moji in the
        /// recovery skin. Here the burst waits and the moji does not, so the moji starts together
        /// with the burst.
        /// </summary>
        private static Dictionary<int, List<EffectInfo>> recoverSkeletonTable = new Dictionary<int, List<EffectInfo>>()
        {
            //HP回復 単体1
            {
                (int)Skill.RecoverHpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 1 on layer 0 means there is no event prefix, so Update drives this
                        // sequence. reihu_default_up_01 on reinforcement_recovery plays at (60,
                        // 100, 0) until it ends. Then recovery_small_01 starts at the host origin,
                        // together with the moji reihu_single_01 in skin 2, and playback ends once
                        // the moji sprite stops.
                        SkeletonName = EffectInfo.SKELETON_RECOVER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_RECOVERY_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_RECOVERY,
                        WaitEndAnimation = false
                    }
                }
            },
            //HP回復 単体2
            {
                (int)Skill.RecoverHpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Layer 0 is reihu_default_up_02. Value 2 makes it register the
                        // reihu_all_default_ prefix, so its event can start recovery_small_02
                        // before the reihu animation ends. The moji reihu_single_02 starts in the
                        // same PlayAnimationNext call, since it neither waits nor has a prefix.
                        SkeletonName = EffectInfo.SKELETON_RECOVER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_RECOVERY_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_RECOVERY,
                        WaitEndAnimation = false
                    }
                }
            },
            //HP回復 単体3
            {
                (int)Skill.RecoverHpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // The same three layers as the other single recoveries, with Value 3:
                        // reihu_default_up_03, recovery_small_03 and reihu_single_03. The burst
                        // has no IsUseTargetPosition, so it plays at LocalPos zero, the host's own
                        // origin, even if SetTargetPosition was called.
                        SkeletonName = EffectInfo.SKELETON_RECOVER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_RECOVERY_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_RECOVERY,
                        WaitEndAnimation = false
                    }
                }
            },
            //HP回復 全体1
            {
                (int)Skill.RecoverHpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // The All ids differ from the single ids only in Size, so the burst here
                        // resolves to recovery_large_01. Layer 0 keeps Value 1, so, as for 2001,
                        // no event is registered and Update moves on only after
                        // reihu_default_up_01 finishes.
                        SkeletonName = EffectInfo.SKELETON_RECOVER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_RECOVERY_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_RECOVERY,
                        WaitEndAnimation = false
                    }
                }
            },
            //HP回復 全体2
            {
                (int)Skill.RecoverHpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 comes first, and its event prefix lets
                        // recovery_large_02 and the reihu_single_02 moji begin before layer 0 is
                        // done. The moji keeps the single format even though this is an All skill.
                        SkeletonName = EffectInfo.SKELETON_RECOVER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_RECOVERY_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_RECOVERY,
                        WaitEndAnimation = false
                    }
                }
            },
            //HP回復 全体3
            {
                (int)Skill.RecoverHpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3 throughout: reihu_default_up_03, recovery_large_03 and
                        // reihu_single_03 in skin 2. Create loads three textures for this entry:
                        // buff_skill/reinforcement_recovery, buff_skill/baffu_debaffu and
                        // buff_skill/reinforcement_moji, each followed by the asset bundle
                        // extension.
                        SkeletonName = EffectInfo.SKELETON_RECOVER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_RECOVERY_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_RECOVERY,
                        WaitEndAnimation = false
                    }
                }
            }
        };

        /**
         * ゲームオブジェクト名を指定して生成する
         * 下位階層はデータテーブル化されているコードを見て
         */
        public static SpineBoostPlayerSprite Create(Belredor.Data.PlayerSkillInfo.Data _skillData, Transform _parent)
        {
            // The effects take the parent's layer so they share it; without a parent they fall
            // back to the layer named 3D UI.
            SpineBoostPlayerSprite sprite;
            int layer = LayerMask.NameToLayer("3D UI");
            if (_parent != null)
            {
                layer = _parent.gameObject.layer;
            }
           
            // The base object starts at the origin with identity rotation and unit scale. These
            // values are captured so they can be written back as local values after reparenting.
            GameObject obj = CreateBaseGameObject();
            Vector3 basePosition    = obj.transform.localPosition;
            Quaternion baseRotation = obj.transform.localRotation;
            Vector3 baseScale       = obj.transform.localScale;

            // Names the object from EquipSkillId, so a skill with EquipSkillId 12 gives Boost_12.
            obj.name = "Boost_" + _skillData.EquipSkillId;

            // Assigning transform.parent keeps the world pose and so changes the local values. The
            // three assignments after it restore the captured values, which puts the object at the
            // parent's origin with the parent's orientation and scale.
            obj.transform.parent = _parent;
            obj.transform.localPosition = basePosition;
            obj.transform.localRotation = baseRotation;
            obj.transform.localScale    = baseScale;

            // CreateBaseGameObject has already added this component, so GetComponent finds it.
            sprite = obj.GetComponent<SpineBoostPlayerSprite>();
            sprite.skillData = _skillData;

            // Create expects an id for which IsBoostSkill is true. For any other id this returns
            // null, and the foreach below throws a NullReferenceException.
            var skeletonList = GetBoostEffectSkeleton(_skillData);
            int i = 0;
            foreach(var effect in skeletonList)
            {
                // Each layer gets its own sprite under obj, preloaded with its formatted animation
                // name and scaled by 3.5. PlayAnimationAt later shows it and restarts it with the
                // same name.
                var spineProd = SpineProductionSprite.Create(ResourceManager.LoadLocalSkeletonDataAsseet(effect.GetSkeletonDataPath()), obj.transform, effect.GetAnimationName());
                spineProd.SetModelScale(3.5f);
                // Every layer starts hidden, so layers not yet reached stay invisible even though
                // their sprites already exist.
                spineProd.SetVisible(false);
                spineProd.Layer = effect.GetSpineLayer();
                sprite.effectSpriteList.Add(spineProd);

                // The texture path is buff_skill/ followed by the skeleton name and then
                // AppConfig.AesAssetBundleExtension, with no separator. The loader is added at the
                // same index as the sprite, which the texture swap in PlayAnimationAt relies on.
                string textureResourcePath = string.Format(TEXTURE_PATH_FORMAT, effect.SkeletonName, AppConfig.AesAssetBundleExtension);
                AesBaseFileLoader textureLoader = ResourceManager.LoadAssetFile(textureResourcePath, null, null, false, false);
                sprite.effectTextureLoader.Add(textureLoader);
                ++i;
            }
         
            // Applied after the effect sprites are parented under obj, so the call sees the
            // finished hierarchy.
            GameObjectUtility.SetLayer(sprite.gameObject, layer);

            return sprite;
        }

        /// <summary>
        /// True when EffectId is a key in any of the three tables. These are the same tests
        /// GetBoostEffectSkeleton runs, so a true result guarantees that it returns a list.
        /// </summary>
        public static bool IsBoostSkill(Belredor.Data.PlayerSkillInfo.Data skillData)
        {
            if (recoverSkeletonTable.ContainsKey(skillData.EffectId)) return true;
            if (uppperSkeletonTable.ContainsKey(skillData.EffectId)) return true;
            if (lowerSkeletonTable.ContainsKey(skillData.EffectId)) return true;
            return false;
        }

        /// <summary>
        /// Looks the id up in the recovery, upper and lower tables in that order. It returns the
        /// shared static list itself, not a copy, or null when no table has the id.
        /// </summary>
        public static List<EffectInfo> GetBoostEffectSkeleton(Belredor.Data.PlayerSkillInfo.Data skillData)
        {
            if (recoverSkeletonTable.ContainsKey(skillData.EffectId))
            {
                return recoverSkeletonTable[skillData.EffectId];
            }
            else if (uppperSkeletonTable.ContainsKey(skillData.EffectId))
            {
                return uppperSkeletonTable[skillData.EffectId];
            }
            else if (lowerSkeletonTable.ContainsKey(skillData.EffectId))
            {
                return lowerSkeletonTable[skillData.EffectId];
            }
            return null;
        }

        /// <summary>
        /// The new object sits at the world origin with default rotation and scale until Create
        /// reparents it.
        /// </summary>
        private static GameObject CreateBaseGameObject()
        {
            GameObject baseObj = new GameObject();
            SpineBoostPlayerSprite controller = baseObj.AddComponent<SpineBoostPlayerSprite>();
            return baseObj;
        }

        /// <summary>
        /// Start runs after Create has filled the loader list, so the loading flag is raised only
        /// when at least one loader exists.
        /// </summary>
        private void Start()
        {
            if (this.effectTextureLoader.Count > 0)
            {
                this.isLoadingEffectTexture = true;
            }
        }

        /// <summary>
        /// Releases each texture loader with Dispose(true) when the object is destroyed, then
        /// empties the list.
        /// </summary>
        private void OnDestroy()
        {
            foreach (AesBaseFileLoader loader in this.effectTextureLoader)
            {
                loader.Dispose(true);
            }
            this.effectTextureLoader.Clear();
        }

        /// <summary>
        /// Toggles the host object; Unity also deactivates every effect sprite parented under it.
        /// </summary>
        public void SetActive(bool _active)
        {
            this.gameObject.SetActive(_active);
        }

        /// <summary>
        /// Must be called before any layer that uses the target starts. PlayAnimationAt reads
        /// targetPos only at that moment, so a later call does not move a layer already shown.
        /// </summary>
        public void SetTargetPosition(Vector3 pos)
        {
            this.targetPos = pos;
        }

        /// <summary>
        /// Re-applies a layer to the host object in the same way Create applied the parent's layer.
        /// </summary>
        public void SetGameObjectLayer(int layer)
        {
            GameObjectUtility.SetLayer(this.gameObject, layer);
        }

        /// <summary>
        /// Pauses every sprite in the list, including layers not yet started or already finished.
        /// </summary>
        public void PauseMotion()
        {
            foreach (SpineProductionSprite effectSprite in this.effectSpriteList)
            {
                effectSprite.PauseMotion();
            }
        }

        /// <summary>
        /// Resumes every sprite in the list, mirroring PauseMotion.
        /// </summary>
        public void ResumeMotion()
        {
            foreach (SpineProductionSprite effectSprite in this.effectSpriteList)
            {
                effectSprite.ResumeMotion();
            }
        }

        /// <summary>
        /// Starts layer 0 directly. Unlike PlayAnimationNext it does not look ahead, so layer 1 is
        /// held until layer 0 ends or raises its event; every table entry has a waiting layer 1
        /// anyway.
        /// </summary>
        public void Play()
        {
            this.PlayAnimationAt(0);
        }

        /// <summary>
        /// Shows and starts layer index, then records it as the current layer. The index must be
        /// valid both for the list looked up from skillData and for effectSpriteList.
        /// </summary>
        private void PlayAnimationAt(int index)
        {
            var effectList = GetBoostEffectSkeleton(this.skillData);
            EffectInfo effect = effectList[index];
            SpineProductionSprite effectSprite = this.effectSpriteList[index];
            effectSprite.SetVisible(true);
            // Target layers are placed in this object's space by subtracting its localPosition.
            // For example, targetPos (200, 50, 0) with this object at (20, 10, 0) gives (180, 40,
            // 0). This lands on targetPos only when targetPos is in the same space as that
            // localPosition and this object keeps the identity rotation and unit scale that Create
            // restored.
            if (effect.IsUseTargetPosition)
            {
                effectSprite.transform.localPosition = this.targetPos - this.transform.localPosition;
            }
            else
            {
                // A fixed offset: POSITION_REIHU (60, 100, 0) for reihu and moji layers, or zero
                // for the recovery bursts.
                effectSprite.transform.localPosition = effect.LocalPos;
            }

            // Only a layer with an event prefix hooks OnEventAnimation. Its event moves playback
            // on before the layer ends, while layers without a prefix advance through Update.
            string eventPrefix = effect.GetNextEventPrefix();
            if (!string.IsNullOrEmpty(eventPrefix))
            {
                effectSprite.AddEventDelegate(eventPrefix, new Spine.AnimationState.EventDelegate(this.OnEventAnimation));
            }
            // The skin is set before PlayAnimation so the animation starts with it; a SkinIndex of
            // -1 skips the assignment.
            if (effect.SkinIndex >= 0)
            {
                effectSprite.SkinIndex = effect.SkinIndex;
            }
            // Starts the formatted name for this layer, for example reihu_default_up_02 for a
            // Value 2 reihu layer or debaffu_large_03 for a large Value 3 debuff.
            effectSprite.PlayAnimation(effect.GetAnimationName(), false, 1f);

            // Each time any layer starts, every sprite, not only the started one, receives the
            // image from the loader at its own index.
            for (int i = 0; i < this.effectTextureLoader.Count; i++)
            {
                this.effectSpriteList[i].ReplaceTexture(this.effectTextureLoader[i].GetImage(), true);
            }
            // Set last, so Update checks the layer just started from then on, and the look-ahead
            // in PlayAnimationNext reads the right index.
            this.playingIndex = index;
        }

        /// <summary>
        /// Callback registered for layers with an event prefix. It ignores the event data and
        /// advances playback by one step.
        /// </summary>
        public void OnEventAnimation(Spine.AnimationState state, int trackIndex, Spine.Event e)
        {
            this.PlayAnimationNext();
        }

        /// <summary>
        /// Moves to the next layer, or ends playback by resetting playingIndex to -1 once the last
        /// layer is passed.
        /// </summary>
        public void PlayAnimationNext()
        {
            // The index is incremented first. From 0 it becomes 1; from the last index, such as 2
            // in a three-layer entry, it becomes 3, which fails the bound check and ends playback.
            this.playingIndex++;
            var effectList = GetBoostEffectSkeleton(this.skillData);
            // Reaching the end only resets the index; every shown sprite stays visible.
            if (effectList.Count <= this.playingIndex)
            {
                this.playingIndex = -1;
            }
            else
            {
                this.PlayAnimationAt(this.playingIndex);
                // After starting the layer, this looks at the one after it. If that layer has
                // neither an event prefix nor WaitEndAnimation, it starts now by recursion, and
                // the check repeats. In a three-layer upper entry, moving from layer 0 starts the
                // moji at index 1, then the baff at index 2 in the same call, leaving playingIndex
                // at 2.
                if (this.playingIndex + 1 < effectList.Count)
                {
                    EffectInfo nextEffect = effectList[this.playingIndex + 1];
                    if (!nextEffect.IsWaitBeforeAnimation())
                    {
                        this.PlayAnimationNext();
                    }
                }
            }
        }

        /// <summary>
        /// True from the first PlayAnimationAt until PlayAnimationNext passes the last layer.
        /// </summary>
        public bool IsPlaying()
        {
            if (this.playingIndex >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works in two phases. While textures load it only polls the loaders and returns; after
        /// that it advances playback whenever the current layer's sprite stops playing.
        /// </summary>
        private void Update()
        {
            if (this.isLoadingEffectTexture && this.effectTextureLoader.Count > 0)
            {
                // Counts finished loaders in list order and stops at the first one still pending,
                // so doneCount reaches the list size only when all are done. With three loaders
                // and the second still pending, doneCount is 1.
                int doneCount = 0;
                foreach (AesBaseFileLoader loader in this.effectTextureLoader)
                {
                    if (!loader.IsDone())
                    {
                        break;
                    }
                    doneCount++;
                }
                if (doneCount >= this.effectTextureLoader.Count)
                {
                    this.isLoadingEffectTexture = false;
                    // Runs once, on the frame the last loader is seen done.
                    Resources.UnloadUnusedAssets();
                }
                // Returning on every loading frame means a layer that ends during loading is
                // advanced only after loading finishes; event-driven advances still happen in that
                // time.
                return;
            }

            // Handles layers without an event and any layer whose event never fires: once the
            // watched sprite stops, the next layer starts.
            if (this.playingIndex >= 0 && !this.effectSpriteList[this.playingIndex].IsPlayingAnimation())
            {
                this.PlayAnimationNext();
            }
        }

        private const string BASE_EFFECT_NAME = "";
        /// <summary>
        /// Path format for each layer's texture loader: slot 0 takes the skeleton name and slot 1
        /// the asset bundle extension.
        /// </summary>
        private const string TEXTURE_PATH_FORMAT = "buff_skill/{0}{1}";

        //スキルの種類で表示させるSpineオブジェクトを登録する
        private static Dictionary<int, List<EffectInfo>> uppperSkeletonTable = new Dictionary<int, List<EffectInfo>>()
        {
            //攻撃力上昇 単体1
            {
                3001,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 1 gives layer 0, reihu_default_up_01 on reinforcement_attack_def,
                        // no event prefix, so Update starts the next layer when it ends. The moji
                        // reihu_single_01 in skin 0 then starts, and baffu_small_01 at targetPos
                        // starts in the same step because it neither waits nor has a prefix.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //攻撃力上昇 単体2
            {
                3002,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 2 on layer 0 registers the reihu_all_default_ prefix, so the moji
                        // reihu_single_02 (skin 0) can start on that event rather than at the end
                        // of reihu_default_up_02. baffu_small_02 is pulled in during the same
                        // PlayAnimationNext call, leaving playingIndex at 2 until its sprite
                        // stops.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //攻撃力上昇 単体3
            {
                3003,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // The Value 3 variant: reihu_default_up_03 on reinforcement_attack_def,
                        // reihu_single_03 in skin 0, then baffu_small_03 at targetPos.
                        // GetSpineLayer gives these three sprites the Layer values 0, 3 and 2.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //攻撃力上昇 全体1
            {
                3004,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Differs from 3002 only in Size large on the last layer, which gives
                        // baffu_large_02 at targetPos. Layer 0 is still reihu_default_up_02 on
                        // reinforcement_attack_def, and the moji still uses the single format,
                        // reihu_single_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //攻撃力上昇 全体2
            {
                3005,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Layer 0 switches to reinforcement_defense_def with reihu_default_up_02,
                        // and the moji to the all format, reihu_all_moji_02 in skin 0. The last
                        // layer is baffu_large_02, which starts together with the moji.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //攻撃力上昇 全体3
            {
                3006,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3 with the all-moji format: reinforcement_defense_def plays
                        // reihu_default_up_03, then reihu_all_moji_03 in skin 0 plays, then
                        // baffu_large_03 at targetPos. Layer 0 registers the reihu_all_default_
                        // prefix because 3 is above 1.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //防御力上昇 単体1
            {
                3007,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Uses the same skeleton as the attack-up singles,
                        // reinforcement_attack_def, but the moji uses SKIN_DEFENCE (1). With Value
                        // 1, reihu_default_up_01 gets no event hook, so the moji reihu_single_01
                        // waits for Update to see layer 0 end, and baffu_small_01 then starts at
                        // once.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //防御力上昇 単体2
            {
                3008,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02, then reihu_single_02 in skin 1, then
                        // baffu_small_02. Because layer 0 has Value 2, GetNextEventPrefix returns
                        // reihu_all_default_, and OnEventAnimation is hooked on that sprite before
                        // its animation starts.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //防御力上昇 単体3
            {
                3009,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // A Value 3 single: reihu_default_up_03 and the moji reihu_single_03 in
                        // skin 1 share the offset (60, 100, 0), while baffu_small_03 is placed at
                        // targetPos minus this object's localPosition.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //防御力上昇 全体1
            {
                3010,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // The last layer is baffu_large_02 at targetPos; the other two match 3008,
                        // reihu_default_up_02 on reinforcement_attack_def and reihu_single_02 in
                        // skin 1.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //防御力上昇 全体2
            {
                3011,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reinforcement_defense_def plays reihu_default_up_02, followed by the
                        // all-format moji reihu_all_moji_02 in skin 1 and baffu_large_02. The
                        // loaders for this entry read buff_skill/reinforcement_defense_def,
                        // buff_skill/reinforcement_moji and buff_skill/baffu_debaffu, each plus
                        // the extension.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //防御力上昇 全体3
            {
                3012,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // A Value 3 all entry: reihu_default_up_03 on reinforcement_defense_def,
                        // reihu_all_moji_03 in skin 1, and baffu_large_03. Playback ends on the
                        // first Update after the baff sprite stops: PlayAnimationNext moves
                        // playingIndex to 3, finds it past the end and resets it to -1.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },

            //属性攻撃：火上昇 単体1
            {
                3013,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // The first fire entry. Layer 0 loads reinforcement_attack_fire, so Create
                        // requests
                        // Prefabs/Spine/Battle/BuffSkill/reinforcement_attack_fire_SkeletonData.asset.
                        // Value 1 gives reihu_default_up_01 with no event hook, followed by
                        // reihu_single_01 in skin 0 together with baffu_small_01.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：火上昇 単体2
            {
                3014,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 on reinforcement_attack_fire hooks the
                        // reihu_all_default_ event. The moji reihu_single_02 (skin 0) starts on
                        // that event or on the end of layer 0, whichever PlayAnimationNext sees
                        // first, and baffu_small_02 starts with it.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：火上昇 単体3
            {
                3015,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 and baffu_small_03. Only
                        // the baff layer uses targetPos; the first two share the fixed offset (60,
                        // 100, 0).
                        SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：火上昇 全体1
            {
                3016,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1 keeps Value 2 and the single moji format, so only Size sets it
                        // apart from 3014: its last layer becomes baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：火上昇 全体2
            {
                3017,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2 has the same Value 2 as All1 but switches the moji to
                        // reihu_all_moji_02. Layer 0 stays reinforcement_attack_fire with
                        // reihu_default_up_02, and the last layer is baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：火上昇 全体3
            {
                3018,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // A Value 3 all entry on reinforcement_attack_fire: reihu_default_up_03,
                        // then reihu_all_moji_03 in skin 0, then baffu_large_03 at targetPos, the
                        // last two starting in one PlayAnimationNext call.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },


            //属性攻撃：水上昇 単体1
            {
                3019,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Water uses reinforcement_attack_water for layer 0. With Value 1,
                        // reihu_default_up_01 plays to its end, then reihu_single_01 in skin 0 and
                        // baffu_small_01 start together, and playback ends when the baff sprite
                        // stops.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：水上昇 単体2
            {
                3020,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 on reinforcement_attack_water registers the event
                        // prefix. reihu_single_02 (skin 0) and baffu_small_02 both start inside
                        // the PlayAnimationNext call that the event triggers.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：水上昇 単体3
            {
                3021,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 and baffu_small_03, whose
                        // sprites get the Layer values 0, 3 and 2 from GetSpineLayer.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：水上昇 全体1
            {
                3022,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Ends with baffu_large_02 at targetPos; otherwise it matches 3020, with
                        // reihu_default_up_02 and the single moji reihu_single_02 in skin 0.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：水上昇 全体2
            {
                3023,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // The moji switches to reihu_all_moji_02 in skin 0. Layer 0 is
                        // reihu_default_up_02 on reinforcement_attack_water, and the last layer is
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：水上昇 全体3
            {
                3024,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_03, reihu_all_moji_03 and baffu_large_03. The texture
                        // for layer 0 comes from buff_skill/reinforcement_attack_water plus the
                        // extension.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },


            //属性攻撃：木上昇 単体1
            {
                3025,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Wood layers use the skeleton named reinforcement_attack_tree. With Value
                        // 1, reihu_default_up_01 runs to its end with no event hook, then
                        // reihu_single_01 in skin 0 starts with baffu_small_01 alongside.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：木上昇 単体2
            {
                3026,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 2 on reinforcement_attack_tree gives reihu_default_up_02 plus the
                        // reihu_all_default_ event hook, followed by reihu_single_02 and
                        // baffu_small_02 started in one step.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：木上昇 単体3
            {
                3027,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, then reihu_single_03 (skin 0), then
                        // baffu_small_03 at targetPos.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：木上昇 全体1
            {
                3028,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1: the same Value 2 and single moji as 3026, with the baff layer
                        // resolving to baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：木上昇 全体2
            {
                3029,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2: reihu_default_up_02, then the all-format moji reihu_all_moji_02,
                        // then baffu_large_02 at targetPos.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：木上昇 全体3
            {
                3030,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All3: reihu_default_up_03, reihu_all_moji_03 and baffu_large_03. The
                        // asset path for layer 0 is
                        // Prefabs/Spine/Battle/BuffSkill/reinforcement_attack_tree_SkeletonData.asset.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },

            //属性攻撃：金上昇 単体1
            {
                (int)Skill.TargetMetalAtkUpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // From here the upper table keys its entries through the Skill enum;
                        // (int)Skill.TargetMetalAtkUpSingle1 is 3031. Layer 0 plays
                        // reihu_default_up_01 on reinforcement_attack_gold with no event, then
                        // reihu_single_01 in skin 0 and baffu_small_01 start.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：金上昇 単体2
            {
                (int)Skill.TargetMetalAtkUpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 on reinforcement_attack_gold with the event hook,
                        // then reihu_single_02 and baffu_small_02 started together, leaving Update
                        // watching the baff sprite.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：金上昇 単体3
            {
                (int)Skill.TargetMetalAtkUpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 and baffu_small_03; only
                        // the last of these is placed through targetPos.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：金上昇 全体1
            {
                (int)Skill.TargetMetalAtkUpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1 (3034): Value 2 with the single moji reihu_single_02 and the large
                        // baff baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：金上昇 全体2
            {
                (int)Skill.TargetMetalAtkUpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2 (3035): reihu_all_moji_02 in skin 0 after reihu_default_up_02, with
                        // baffu_large_02 at targetPos.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：金上昇 全体3
            {
                (int)Skill.TargetMetalAtkUpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All3 (3036): reihu_default_up_03, reihu_all_moji_03 and baffu_large_03;
                        // layer 0's texture is buff_skill/reinforcement_attack_gold plus the
                        // extension.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：土上昇 単体1
            {
                (int)Skill.TargetEarthAtkUpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Earth layers use reinforcement_attack_soil. With Value 1,
                        // reihu_default_up_01 plays without an event hook, then reihu_single_01
                        // (skin 0) and baffu_small_01 start together once Update sees it end.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：土上昇 単体2
            {
                (int)Skill.TargetEarthAtkUpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 with the event hook, then reihu_single_02 and
                        // baffu_small_02 in one PlayAnimationNext call.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：土上昇 単体3
            {
                (int)Skill.TargetEarthAtkUpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 in skin 0 and
                        // baffu_small_03 at targetPos.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：土上昇 全体1
            {
                (int)Skill.TargetEarthAtkUpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1 (3040): reihu_default_up_02, the single moji reihu_single_02, and
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：土上昇 全体2
            {
                (int)Skill.TargetEarthAtkUpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2 (3041): reihu_default_up_02, reihu_all_moji_02 in skin 0, and
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性攻撃：土上昇 全体3
            {
                (int)Skill.TargetEarthAtkUpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // This entry orders its layers differently. After reihu_default_up_03, the
                        // baff baffu_large_03 comes second with WaitEndAnimation true, and the
                        // moji reihu_all_moji_03 comes last with WaitEndAnimation false. So the
                        // baff waits for layer 0's event or end, the moji starts with it, and
                        // Update then watches the moji sprite.
                        SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = true,
                        IsUseTargetPosition = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_ATTACK,
                        WaitEndAnimation = false
                    }
                }
            },


            //属性防御：火上昇 単体1
            {
                (int)Skill.TargetFireDefUpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Elemental defence-up entries use reinforcement_defense_fire for layer 0
                        // and skin 1 for the moji. With Value 1, reihu_default_up_01 plays out,
                        // then reihu_single_01 and baffu_small_01 start together.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：火上昇 単体2
            {
                (int)Skill.TargetFireDefUpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 with the reihu_all_default_ event hook, then
                        // reihu_single_02 in skin 1, then baffu_small_02 at targetPos.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：火上昇 単体3
            {
                (int)Skill.TargetFireDefUpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 in skin 1 and
                        // baffu_small_03; the skeleton asset is
                        // Prefabs/Spine/Battle/BuffSkill/reinforcement_defense_fire_SkeletonData.asset.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：火上昇 全体1
            {
                (int)Skill.TargetFireDefUpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1: Value 2 with the single moji reihu_single_02 in skin 1, and the
                        // last layer sized large as baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：火上昇 全体2
            {
                (int)Skill.TargetFireDefUpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2: reihu_all_moji_02 in skin 1 after reihu_default_up_02, then
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：火上昇 全体3
            {
                (int)Skill.TargetFireDefUpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All3: reihu_default_up_03, reihu_all_moji_03 and baffu_large_03, the
                        // last two started in one PlayAnimationNext call.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },

            //属性防御：水上昇 単体1
            {
                (int)Skill.TargetWaterDefUpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Water defence-up with Value 1: reihu_default_up_01 on
                        // reinforcement_defense_water runs to its end with no event hook. Update
                        // then starts reihu_single_01 in skin 1, and baffu_small_01 joins it in
                        // the same call because it neither waits nor has a prefix.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：水上昇 単体2
            {
                (int)Skill.TargetWaterDefUpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // A Value 2 entry: layer 0, reihu_default_up_02, hooks OnEventAnimation
                        // under reihu_all_default_. The moji reihu_single_02 in skin 1 starts on
                        // that event, baffu_small_02 at targetPos starts right after it, and
                        // playingIndex then stays at 2.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：水上昇 単体3
            {
                (int)Skill.TargetWaterDefUpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03 and reihu_single_03 share POSITION_REIHU
                        // (60, 100, 0), while baffu_small_03 is placed at targetPos relative to
                        // this object.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：水上昇 全体1
            {
                (int)Skill.TargetWaterDefUpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1 (3052) keeps Value 2 and the single moji format; its only size
                        // change is the last layer, baffu_large_02 in place of baffu_small_02.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：水上昇 全体2
            {
                (int)Skill.TargetWaterDefUpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2 (3053): reihu_default_up_02 on reinforcement_defense_water,
                        // reihu_all_moji_02 in skin 1, and baffu_large_02 at targetPos.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：水上昇 全体3
            {
                (int)Skill.TargetWaterDefUpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All3 (3054): reihu_default_up_03, reihu_all_moji_03 and baffu_large_03.
                        // Create builds three texture loaders for it, the first for
                        // buff_skill/reinforcement_defense_water plus the extension.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },

            //属性防御：木上昇 単体1
            {
                (int)Skill.TargetWoodDefUpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Wood defence-up uses reinforcement_defense_tree. Value 1 leaves layer 0
                        // without an event hook: reihu_default_up_01 ends, then reihu_single_01
                        // (skin 1) and baffu_small_01 start together.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：木上昇 単体2
            {
                (int)Skill.TargetWoodDefUpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 with the reihu_all_default_ hook, then
                        // reihu_single_02 in skin 1 and baffu_small_02. The skeleton asset for
                        // layer 0 is
                        // Prefabs/Spine/Battle/BuffSkill/reinforcement_defense_tree_SkeletonData.asset.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：木上昇 単体3
            {
                (int)Skill.TargetWoodDefUpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 and baffu_small_03, with
                        // sprite Layer values 0, 3 and 2 in that order.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：木上昇 全体1
            {
                (int)Skill.TargetWoodDefUpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1: Value 2 with the single moji reihu_single_02 and the large baff
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：木上昇 全体2
            {
                (int)Skill.TargetWoodDefUpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2: reihu_all_moji_02 in skin 1 follows reihu_default_up_02, and
                        // baffu_large_02 starts together with the moji.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：木上昇 全体3
            {
                (int)Skill.TargetWoodDefUpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All3: reihu_default_up_03, reihu_all_moji_03, then baffu_large_03 at
                        // targetPos.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：金上昇 単体1
            {
                (int)Skill.TargetMetalDefUpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Metal defence-up uses reinforcement_defense_gold. With Value 1,
                        // reihu_default_up_01 plays to its end, then reihu_single_01 in skin 1
                        // starts together with baffu_small_01.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：金上昇 単体2
            {
                (int)Skill.TargetMetalDefUpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 2: the reihu_all_default_ event on reihu_default_up_02 can start
                        // reihu_single_02 early, and baffu_small_02 follows in the same call.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：金上昇 単体3
            {
                (int)Skill.TargetMetalDefUpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 (skin 1) and
                        // baffu_small_03.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：金上昇 全体1
            {
                (int)Skill.TargetMetalDefUpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1 (3064): reihu_default_up_02, reihu_single_02 in skin 1, and
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：金上昇 全体2
            {
                (int)Skill.TargetMetalDefUpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2 (3065): reihu_default_up_02, reihu_all_moji_02 in skin 1, and
                        // baffu_large_02 at targetPos.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：金上昇 全体3
            {
                (int)Skill.TargetMetalDefUpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All3 (3066): reihu_default_up_03, reihu_all_moji_03 and baffu_large_03;
                        // the texture loader path is buff_skill/reinforcement_defense_gold plus
                        // the extension.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },

            //属性防御：土上昇 単体1
            {
                (int)Skill.TargetEarthDefUpSingle1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Earth defence-up uses reinforcement_defense_soil. With Value 1 there is
                        // no event hook on reihu_default_up_01, so reihu_single_01 (skin 1) and
                        // baffu_small_01 wait for Update to see it end.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_S,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_S,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：土上昇 単体2
            {
                (int)Skill.TargetEarthDefUpSingle2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // reihu_default_up_02 registers the reihu_all_default_ prefix; on its
                        // event, reihu_single_02 in skin 1 and baffu_small_02 start in one
                        // PlayAnimationNext call.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：土上昇 単体3
            {
                (int)Skill.TargetEarthDefUpSingle3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // Value 3: reihu_default_up_03, reihu_single_03 and baffu_small_03 at
                        // targetPos.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_SINGLE,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：土上昇 全体1
            {
                (int)Skill.TargetEarthDefUpAll1,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All1 (3070): reihu_default_up_02, the single moji reihu_single_02, and
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：土上昇 全体2
            {
                (int)Skill.TargetEarthDefUpAll2,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All2 (3071): reihu_default_up_02, reihu_all_moji_02 in skin 1, and
                        // baffu_large_02.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_M,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_M,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            },
            //属性防御：土上昇 全体3
            {
                (int)Skill.TargetEarthDefUpAll3,
                new List<EffectInfo>{
                    new EffectInfo(){
                        // All3 (3072), the last upper key: reihu_default_up_03, reihu_all_moji_03
                        // and baffu_large_03, with the baff started together with the moji as in
                        // every upper entry except 3042.
                        SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                        AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_MOJI,
                        AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                        LocalPos = EffectInfo.POSITION_REIHU,
                        Value = EffectInfo.VALUE_L,
                        SkinIndex = EffectInfo.SKIN_DEFENCE,
                        WaitEndAnimation = true
                    },
                    new EffectInfo(){
                        SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                        AnimName = EffectInfo.ANIMATION_BAFF_FORMAT,
                        Size = EffectInfo.SIZE_ALL,
                        Value = EffectInfo.VALUE_L,
                        WaitEndAnimation = false,
                        IsUseTargetPosition = true
                    }
                }
            }
        };

        //スキルの種類で表示させるSpineオブジェクトを登録する
        private static Dictionary<int, List<EffectInfo>> lowerSkeletonTable = new Dictionary<int, List<EffectInfo>>()
        {
            //攻撃力下降 単体1
            { (int)Skill.TargetAtkDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Attack-down single. Layer 0, reihu_default_up_01 on
                    // reinforcement_attack_def, has no event hook. The moji reihu_single_01 in
                    // skin 0 follows, and the debuff debaffu_small_01 at targetPos starts together
                    // with the moji.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //攻撃力下降 単体2
            { (int)Skill.TargetAtkDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 registers the reihu_all_default_ prefix, and
                    // its event starts reihu_single_02 and debaffu_small_02 in one
                    // PlayAnimationNext call.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //攻撃力下降 単体3
            { (int)Skill.TargetAtkDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 in skin 0, and
                    // debaffu_small_03 at targetPos.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //攻撃力下降 全体1
            { (int)Skill.TargetAtkDownAll1, new List<EffectInfo> {
                new EffectInfo() {
                    // All1: debaffu_large_02 at targetPos after reihu_default_up_02 and the single
                    // moji reihu_single_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //攻撃力下降 全体2
            { (int)Skill.TargetAtkDownAll2, new List<EffectInfo> {
                new EffectInfo() {
                    // All2: layer 0 on reinforcement_defense_def plays reihu_default_up_02, the
                    // moji is reihu_all_moji_02 in skin 0, and the debuff is debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //攻撃力下降 全体3
            { (int)Skill.TargetAtkDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reinforcement_defense_def plays reihu_default_up_03, then
                    // reihu_all_moji_03, then debaffu_large_03, the last two starting together.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //防御力下降 単体1
            { (int)Skill.TargetDefDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Defence-down single: reinforcement_attack_def with reihu_default_up_01 and
                    // no event, then the moji reihu_single_01 in skin 1 and debaffu_small_01
                    // started together.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //防御力下降 単体2
            { (int)Skill.TargetDefDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 with the event hook, reihu_single_02 in skin 1,
                    // and debaffu_small_02 at targetPos.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //防御力下降 単体3
            { (int)Skill.TargetDefDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 (skin 1) and debaffu_small_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //防御力下降 全体1
            { (int)Skill.TargetDefDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02 on reinforcement_attack_def, reihu_single_02 in
                    // skin 1, and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //防御力下降 全体2
            { (int)Skill.TargetDefDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reinforcement_defense_def with reihu_default_up_02, the all moji
                    // reihu_all_moji_02 in skin 1, and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //防御力下降 全体3
            { (int)Skill.TargetDefDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03 on reinforcement_defense_def, reihu_all_moji_03
                    // and debaffu_large_03; Update ends playback once the debuff sprite stops.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_DEF_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性防御：火下降 単体1
            { (int)Skill.TargetFireDefDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Fire defence-down uses reinforcement_defense_fire with skin 1. With Value 1,
                    // reihu_default_up_01 runs out, then reihu_single_01 and debaffu_small_01
                    // start together.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：火下降 単体2
            { (int)Skill.TargetFireDefDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: the reihu_all_default_ event on reihu_default_up_02 can start
                    // reihu_single_02 and debaffu_small_02 before layer 0 ends.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：火下降 単体3
            { (int)Skill.TargetFireDefDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03; only the
                    // debuff layer uses targetPos.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：火下降 全体1
            { (int)Skill.TargetFireDefDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, the single moji reihu_single_02, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：火下降 全体2
            { (int)Skill.TargetFireDefDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02 in skin 1, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：火下降 全体3
            { (int)Skill.TargetFireDefDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：水下降 単体1
            { (int)Skill.TargetWaterDefDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Water defence-down uses reinforcement_defense_water. Value 1 gives
                    // reihu_default_up_01 with no hook, followed by reihu_single_01 in skin 1 and
                    // debaffu_small_01.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：水下降 単体2
            { (int)Skill.TargetWaterDefDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 hooks the event, then reihu_single_02 and
                    // debaffu_small_02 start together.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：水下降 単体3
            { (int)Skill.TargetWaterDefDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03, and debaffu_small_03 at
                    // targetPos minus this object's localPosition.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：水下降 全体1
            { (int)Skill.TargetWaterDefDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, reihu_single_02 and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：水下降 全体2
            { (int)Skill.TargetWaterDefDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_all_moji_02 in skin 1 after reihu_default_up_02, then
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：水下降 全体3
            { (int)Skill.TargetWaterDefDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03; the
                    // loader paths are buff_skill/reinforcement_defense_water,
                    // buff_skill/reinforcement_moji and buff_skill/baffu_debaffu, each plus the
                    // extension.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性防御：木下降 単体1
            { (int)Skill.TargetWoodDefDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Wood defence-down uses reinforcement_defense_tree. With Value 1,
                    // reihu_default_up_01 ends before reihu_single_01 (skin 1) and
                    // debaffu_small_01 start.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：木下降 単体2
            { (int)Skill.TargetWoodDefDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 with the event hook, then reihu_single_02 and
                    // debaffu_small_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：木下降 単体3
            { (int)Skill.TargetWoodDefDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：木下降 全体1
            { (int)Skill.TargetWoodDefDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, the single moji reihu_single_02, and
                    // debaffu_large_02 at targetPos.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：木下降 全体2
            { (int)Skill.TargetWoodDefDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02 in skin 1, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：木下降 全体3
            { (int)Skill.TargetWoodDefDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：金下降 単体1
            { (int)Skill.TargetMetalDefDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Metal defence-down uses reinforcement_defense_gold. Value 1:
                    // reihu_default_up_01 with no event, then reihu_single_01 in skin 1 and
                    // debaffu_small_01 together.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：金下降 単体2
            { (int)Skill.TargetMetalDefDownSingle2, new List<EffectInfo>{
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 hooks OnEventAnimation, and reihu_single_02 and
                    // debaffu_small_02 follow in one call.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：金下降 単体3
            { (int)Skill.TargetMetalDefDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：金下降 全体1
            { (int)Skill.TargetMetalDefDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, reihu_single_02 and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：金下降 全体2
            { (int)Skill.TargetMetalDefDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02 in skin 1, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：金下降 全体3
            { (int)Skill.TargetMetalDefDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03, with
                    // sprite Layer values 0, 3 and 2.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性防御：土下降 単体1
            { (int)Skill.TargetEarthDefDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Earth defence-down uses reinforcement_defense_soil. With Value 1, Update
                    // starts reihu_single_01 (skin 1) and debaffu_small_01 once
                    // reihu_default_up_01 stops.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：土下降 単体2
            { (int)Skill.TargetEarthDefDownSingle2, new List<EffectInfo>{
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 with the reihu_all_default_ prefix, then
                    // reihu_single_02 and debaffu_small_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：土下降 単体3
            { (int)Skill.TargetEarthDefDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03 at
                    // targetPos.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：土下降 全体1
            { (int)Skill.TargetEarthDefDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, reihu_single_02 in skin 1, and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：土下降 全体2
            { (int)Skill.TargetEarthDefDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02, and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性防御：土下降 全体3
            { (int)Skill.TargetEarthDefDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03, ending
                    // the elemental defence-down block.
                    SkeletonName = EffectInfo.SKELETON_DEFENSE_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_DEFENCE,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性攻撃：火下降 単体1
            { (int)Skill.TargetFireAtkDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Fire attack-down uses reinforcement_attack_fire with moji skin 0. Value 1:
                    // reihu_default_up_01 plays out, then reihu_single_01 and debaffu_small_01
                    // start together.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：火下降 単体2
            { (int)Skill.TargetFireAtkDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 hooks the event, after which reihu_single_02 in
                    // skin 0 and debaffu_small_02 start.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：火下降 単体3
            { (int)Skill.TargetFireAtkDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：火下降 全体1
            { (int)Skill.TargetFireAtkDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // This entry's debuff layer has Size large, so it resolves to
                    // debaffu_large_02. The other layers are reihu_default_up_02 on
                    // reinforcement_attack_fire and reihu_single_02 with skin 0. Layer 0 registers
                    // the event.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：火下降 全体2
            { (int)Skill.TargetFireAtkDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02 on reinforcement_attack_fire, reihu_all_moji_02 in
                    // skin 0, and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：火下降 全体3
            { (int)Skill.TargetFireAtkDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_FIRE_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性攻撃：水下降 単体1
            { (int)Skill.TargetWaterAtkDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Water attack-down uses reinforcement_attack_water. With Value 1 there is no
                    // hook on reihu_default_up_01; reihu_single_01 (skin 0) and debaffu_small_01
                    // start after it ends.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：水下降 単体2
            { (int)Skill.TargetWaterAtkDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 with the event hook, then reihu_single_02 and
                    // debaffu_small_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：水下降 単体3
            { (int)Skill.TargetWaterAtkDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03 at
                    // targetPos.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：水下降 全体1
            { (int)Skill.TargetWaterAtkDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, the single moji reihu_single_02, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：水下降 全体2
            { (int)Skill.TargetWaterAtkDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02 in skin 0, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：水下降 全体3
            { (int)Skill.TargetWaterAtkDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WATER_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性攻撃：木下降 単体1
            { (int)Skill.TargetWoodAtkDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Wood attack-down uses reinforcement_attack_tree. Value 1:
                    // reihu_default_up_01, then reihu_single_01 in skin 0 and debaffu_small_01
                    // together.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：木下降 単体2
            { (int)Skill.TargetWoodAtkDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 with the reihu_all_default_ hook, then
                    // reihu_single_02 and debaffu_small_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：木下降 単体3
            { (int)Skill.TargetWoodAtkDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：木下降 全体1
            { (int)Skill.TargetWoodAtkDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, reihu_single_02 and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：木下降 全体2
            { (int)Skill.TargetWoodAtkDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02, and debaffu_large_02 at
                    // targetPos.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：木下降 全体3
            { (int)Skill.TargetWoodAtkDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_WOOD_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性攻撃：金下降 単体1
            { (int)Skill.TargetMetalAtkDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Metal attack-down uses reinforcement_attack_gold. Value 1:
                    // reihu_default_up_01 with no event, then reihu_single_01 (skin 0) and
                    // debaffu_small_01.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：金下降 単体2
            { (int)Skill.TargetMetalAtkDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 hooks the event, and reihu_single_02 and
                    // debaffu_small_02 start in one call.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：金下降 単体3
            { (int)Skill.TargetMetalAtkDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：金下降 全体1
            { (int)Skill.TargetMetalAtkDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, the single moji reihu_single_02, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：金下降 全体2
            { (int)Skill.TargetMetalAtkDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02 in skin 0, and
                    // debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：金下降 全体3
            { (int)Skill.TargetMetalAtkDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3: reihu_default_up_03, reihu_all_moji_03 and debaffu_large_03.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_METAL_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},

            //属性攻撃：土下降 単体1
            { (int)Skill.TargetEarthAtkDownSingle1, new List<EffectInfo> {
                new EffectInfo() {
                    // Earth attack-down uses reinforcement_attack_soil. With Value 1,
                    // reihu_default_up_01 plays to its end, then reihu_single_01 (skin 0) and
                    // debaffu_small_01 start together.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_S,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_S,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：土下降 単体2
            { (int)Skill.TargetEarthAtkDownSingle2, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 2: reihu_default_up_02 with the event hook, then reihu_single_02 and
                    // debaffu_small_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：土下降 単体3
            { (int)Skill.TargetEarthAtkDownSingle3, new List<EffectInfo> {
                new EffectInfo() {
                    // Value 3: reihu_default_up_03, reihu_single_03 and debaffu_small_03 at
                    // targetPos.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_SINGLE,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：土下降 全体1
            { (int)Skill.TargetEarthAtkDownAll1, new List<EffectInfo>{
                new EffectInfo() {
                    // All1: reihu_default_up_02, reihu_single_02 in skin 0, and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_SINGLE_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：土下降 全体2
            { (int)Skill.TargetEarthAtkDownAll2, new List<EffectInfo>{
                new EffectInfo() {
                    // All2: reihu_default_up_02, reihu_all_moji_02 and debaffu_large_02.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_M,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_M,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }},
            //属性攻撃：土下降 全体3
            { (int)Skill.TargetEarthAtkDownAll3, new List<EffectInfo>{
                new EffectInfo() {
                    // All3 (4072), the last lower key: reihu_default_up_03, reihu_all_moji_03 and
                    // debaffu_large_03. The moji waits for layer 0's event or end, and the debuff
                    // starts with it.
                    SkeletonName = EffectInfo.SKELETON_ATTACK_EARTH_SINGLE,
                    AnimName = EffectInfo.ANIMATION_REIHU_SINGLE_UP_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_MOJI,
                    AnimName = EffectInfo.ANIMATION_MOJI_ALL_FORMAT,
                    LocalPos = EffectInfo.POSITION_REIHU,
                    Value = EffectInfo.VALUE_L,
                    SkinIndex = EffectInfo.SKIN_ATTACK,
                    WaitEndAnimation = true
                },
                new EffectInfo() {
                    SkeletonName = EffectInfo.SKELETON_BUFF_DEBUFF,
                    AnimName = EffectInfo.ANIMATION_DEBAFF_FORMAT,
                    Size = EffectInfo.SIZE_ALL,
                    Value = EffectInfo.VALUE_L,
                    WaitEndAnimation = false,
                    IsUseTargetPosition = true
                }
            }}
        };
    }
}
