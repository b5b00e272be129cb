/*
 * Plays and tracks a Spine-animated player character during battle: it builds the character's
 * GameObject tree, starts preset motions for attacks, skills, specials, QTE moves, damage,
 * blow-off and movement, and keeps a State value that other code queries. Most Play methods follow
 * one pattern: drop the current animation controller, build a preset info dictionary with
 * CreateDefaultPresetInfo, add or override keys, pass it to SpineAnimationPreset.Play, keep the
 * returned controller and set state. UpdateState watches for the controller's action to end and
 * moves state on, for example NormalAttack to idling or Dead to End. It then runs the battle AI
 * and copies the state into the player data. Skill sprites registered through the Add methods are
 * keyed by skill data so that pause, resume and skill playback can reach them.
 */
using UnityEngine;
using System.Collections.Generic;
using Belredor.Battle;
using Belredor.Data;

namespace Belredor.UnitySpine
{
    public class SpineBattlePlayerSprite : SpinePlayerSprite
    {
        //----------------------------------------------
        // field
        //----------------------------------------------

        /// <summary>
        /// 旧ステート.
        /// </summary>
        private State beforeState;

        /// <summary>
        /// 次のステート.
        /// </summary>
        private State nextState;

        /* 必殺技発動エフェクトSprite. */
        private UISprite setupSpecialBgSprite;


        /* 移動後、必殺技を行列へ. */
        private bool isToStateWaitInputBurst;

        /* アタック対象. */
        private SpineEnemySprite targetEnemy;

        /* アタックスキル. */
        private Dictionary<PlayerSkillInfo.Data, SpineProductionSprite> attackSkillSpriteTable =
            new Dictionary<PlayerSkillInfo.Data, SpineProductionSprite>();

        /* ブーストスキル. */
        private Dictionary<PlayerSkillInfo.Data, SpineBoostPlayerSprite> boostSkillSpriteTable =
            new Dictionary<PlayerSkillInfo.Data, SpineBoostPlayerSprite>();


        //==============================================
        // Function method of MonoBehaviour.
        //==============================================

        /// <summary>
        /// InstanceCreate.
        /// </summary>
        /// <param name="_playerData">PlayerData.</param>
        /// <param name="_parent">親オブジェクトのTransform.</param>
        public static SpineBattlePlayerSprite Create(PlayerData _playerData, Transform _parent)
        {
            // The layer defaults to the "3D UI" layer and is replaced by the parent's layer when a
            // parent is given; it is applied as the last step, after any player data has been
            // loaded.
            SpineBattlePlayerSprite ins;
            int layer = LayerMask.NameToLayer("3D UI");
            if (_parent != null) layer = _parent.gameObject.layer;
            GameObject go = CreateBaseGameObject();
            // Local position, rotation and scale are saved before reparenting and written back
            // afterwards, because setting transform.parent in Unity keeps the world pose, which
            // would otherwise change the local values under a moved or scaled parent.
            Vector3 localPos = go.transform.localPosition;
            Quaternion localRot = go.transform.localRotation;
            Vector3 localScale = go.transform.localScale;
            go.transform.parent = _parent;
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            go.transform.localScale = localScale;
            // The component comes from CreateBaseGameObject, which has already assigned
            // rendererObject. With null data, LoadPlayerData is skipped and the object keeps the
            // default name given by new GameObject().
            ins = go.GetComponent<SpineBattlePlayerSprite>();
            if (_playerData != null && ins.rendererObject != null)
            {
                ins.LoadPlayerData(_playerData);
                // The object is renamed only when the player name is non-empty, so an empty name
                // leaves the default name in place.
                if (!System.String.IsNullOrEmpty(_playerData.PlayerName))
                {
                    go.name = _playerData.PlayerName;
                }
            }
            ins.SetGameObjectLayer(layer);
            return ins;
        }

        private static GameObject CreateBaseGameObject()
        {
            // Builds the hierarchy root, then the skin child at SKIN_SCALE, then the renderer
            // grandchild at SPINE_SCALE. Because the scales nest, the renderer's scale relative to
            // the root is the product of the two. The component is added after the children exist,
            // and rendererObject is set before returning so that Create can check it.
            GameObject go = new GameObject();
            // 表面.
            GameObject skinObj = new GameObject(SKIN_OBJ_NAME);
            skinObj.transform.parent = go.transform;
            skinObj.transform.localPosition = Vector3.zero;
            skinObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
            skinObj.transform.localScale = SKIN_SCALE;
            // SkeletonRendererObject.
            GameObject rendererObj = new GameObject(RENDERER_OBJ_NAME);
            rendererObj.transform.parent = skinObj.transform;
            rendererObj.transform.localPosition = Vector3.zero;
            rendererObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
            rendererObj.transform.localScale = SPINE_SCALE;
            SpinePlayerSprite ins = go.AddComponent<SpineBattlePlayerSprite>();
            ins.rendererObject = rendererObj;
            return go;
        }

        /// <summary>
        /// アタック対象.
        /// </summary>
        public SpineEnemySprite TargetEnemy
        {
            get { return targetEnemy; }
            set
            {
                // Setting a non-null target recomputes deltaAttackPos from this character's
                // default position. CreateDefaultPresetInfo adds that offset to the enemy's
                // default position to get the point the attack moves to. Setting null keeps the
                // previous offset.
                targetEnemy = value;
                if (targetEnemy != null)
                {
                    // The motion prefix picks the branch: a prefix listed as long-range asks the
                    // enemy for its long-range offset, while any other prefix, or no prefix, asks
                    // for its short-range offset.
                    if (IsEquipedLongRangeWeaponMotion())
                    {
                        Vector3 delta = targetEnemy.GetLongRangeAttackDeltaPosition(defaultLocalPos);
                        deltaAttackPos = delta;
                    }
                    else
                    {
                        Vector3 delta = targetEnemy.GetShortRangeAttackDeltaPosition(defaultLocalPos);
                        deltaAttackPos = delta;
                    }
                }
            }
        }

        /// <summary>
        /// Awake.
        /// </summary>
        private void Awake()
        {
        }

        /// <summary>
        /// Start.
        /// </summary>
        private void Start()
        {
            // The AI is created paused. UpdateState still calls Execute on it every time it runs,
            // and ToStartQte pauses it again.
            StartComponent();
            battleAi = new PlayerBattleAi();
            battleAi.Pause();
        }

        public override void PlayHitEffectToTarget(BattleManager.HitType hitType, float delay = 0f)
        {
            // Nothing is shown without hit effect sprites. A positive delay hands the whole call
            // to the _PlayHitEffectDelay coroutine and returns, so the immediate path below only
            // runs when there is no delay.
            if (hitEffectSpriteList.Count <= 0) return;
            if (delay > 0f)
            {
                StartCoroutine(_PlayHitEffectDelay(hitType, delay));
                return;
            }
            if (targetEnemy != null)
            {
                // Only the first hit effect sprite is used. It is moved to the enemy's hit-effect
                // position and plays the animation whose index is the HitType's integer value.
                SpineProductionSprite sprite = hitEffectSpriteList[0];
                sprite.transform.localPosition = targetEnemy.GetHitEffectLocalPosition(true);
                sprite.SetVisible(true);
                sprite.PlayAnimationAt((int)hitType, false);
            }
        }

        public override void PauseMotion()
        {
            // Pausing reaches every registered attack and boost skill sprite as well as the base
            // motion, so skill effects freeze together with the character.
            base.PauseMotion();
            foreach (var pair in attackSkillSpriteTable)
            {
                pair.Value.PauseMotion();
            }
            foreach (var pair in boostSkillSpriteTable)
            {
                pair.Value.PauseMotion();
            }
        }

        public override void ResumeMotion()
        {
            // Resume mirrors PauseMotion over the same tables so that no skill sprite stays
            // frozen.
            base.ResumeMotion();
            foreach (var pair in attackSkillSpriteTable)
            {
                pair.Value.ResumeMotion();
            }
            foreach (var pair in boostSkillSpriteTable)
            {
                pair.Value.ResumeMotion();
            }
        }

        public void AddAttackSkillSprite(PlayerSkillInfo.Data data, SpineProductionSprite sprite)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each skill data can
            // be registered only once per table.
            attackSkillSpriteTable.Add(data, sprite);
        }

        public void AddBoostSkillSprite(PlayerSkillInfo.Data data, SpineBoostPlayerSprite sprite)
        {
            boostSkillSpriteTable.Add(data, sprite);
        }

        public override SpinePlayerAttachUI AttachPlayerInfoUI(Transform parentTf)
        {
            // The prefab is instantiated, parented under parentTf and moved to the parent's layer.
            // The result is kept in attachUi so that damage numbers, stamps and skill names can be
            // shown later.
            var prefab = Torteza.Resource.ResourceManager.LoadLocalPrefab(
                            "Prefabs/Scene/BattleScene/SpineBattlePlayerAttachUI");
            GameObject obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
            obj.transform.parent = parentTf;
            GameObjectUtility.SetLayer(obj, parentTf.gameObject.layer);
            attachUi = obj.GetComponent<SpineBattlePlayerAttachUI>();
            if (attachUi != null)
            {
                attachUi.SetPlayerData(playerData);
            }
            attachUi.SetMode(SpinePlayerAttachUI.Mode.Battle);
            return attachUi;
        }

        public override Vector3 GetHitEffectWorldPosition(bool isRandomRange = true)
        {
            // The effect position is always the hip transform's world position; the isRandomRange
            // flag does not change the result here.
            Vector3 pos = hipTransform.transform.position;
            return pos;
        }

        protected override Dictionary<string, object> CreateDefaultPresetInfo()
        {
            // Always carries this character's default position. With a target, it also carries the
            // target as a one-element list and the target position. Example: an enemy default
            // position of (200,0,0) with deltaAttackPos (-120,0,0) gives a target position of
            // (80,0,0).
            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add(SpineAnimationPreset.INFO_KEY_DEFAULT_POSITION, defaultLocalPos);
            if (targetEnemy != null)
            {
                info.Add(SpineAnimationPreset.INFO_KEY_TARGET_SPRITE, new List<SpineEnemySprite> { targetEnemy });
                Vector3 pos = targetEnemy.defaultLocalPos;
                pos += deltaAttackPos;
                info.Add(SpineAnimationPreset.INFO_KEY_TARGET_POSITION, pos);
            }
            if (!System.String.IsNullOrEmpty(motionPrefix))
            {
                info.Add(SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX, motionPrefix);
            }
            return info;
        }

        protected void OverrideTargetPosition(Dictionary<string, object> info, Vector3 pos)
        {
            // Removing the key before adding it avoids the ArgumentException that Dictionary.Add
            // throws on an existing key; the result is the same as assigning through the indexer.
            if (info.ContainsKey(SpineAnimationPreset.INFO_KEY_TARGET_POSITION))
            {
                info.Remove(SpineAnimationPreset.INFO_KEY_TARGET_POSITION);
            }
            info.Add(SpineAnimationPreset.INFO_KEY_TARGET_POSITION, pos);
        }

        protected void OverrideActionSeconds(Dictionary<string, object> info, float seconds)
        {
            // Uses the same remove-then-add pattern as OverrideTargetPosition, for the action
            // duration key.
            if (info.ContainsKey(SpineAnimationPreset.INFO_KEY_ACTION_SECONDS))
            {
                info.Remove(SpineAnimationPreset.INFO_KEY_ACTION_SECONDS);
            }
            info.Add(SpineAnimationPreset.INFO_KEY_ACTION_SECONDS, seconds);
        }
        public override void PlayNormalAttack(int damage = 0, int autoAttackCount = 0, bool isContinue = false, float damageDelay = 0f)
        {
            // Does nothing without a target. Otherwise it either starts a new normal attack or,
            // while one is still running, passes the call on as combo input.
            if (targetEnemy != null)
            {
                // A running damage reaction is dropped so that it does not count as an action in
                // progress that would block the attack.
                if (state == State.Damage)
                {
                    RemoveAnimationController();
                }

                // A new attack starts only when no action is running. Otherwise the press goes to
                // the controller as combo input (see the else branch).
                if (controller == null || controller.IsEndAction())
                {
                    if (targetEnemy.CanReceivedAttack())
                    {
                        Dictionary<string, object> info = CreateDefaultPresetInfo();
                        // Damage is keyed by the enemy's position number. Example: an enemy at
                        // position 2 hit for 150 gives {2: 150}.
                        info.Add(SpineAnimationPreset.INFO_KEY_DAMAGE_ALL,
                            new Dictionary<int, int> { { targetEnemy.enemyData.PositionNumber, damage } });
                        info.Add(SpineAnimationPreset.INFO_KEY_AUTO_ATTACK_COUNT, autoAttackCount);
                        string motionName;
                        System.Action<string, int> onInterruptAction;
                        System.Action<string> onCancelAction;
                        // isContinue selects the combo motion and the combo cancel handler. Both
                        // variants use OnInterruptNormalAttack, which calls back with isContinue
                        // true, so each interruption continues as a combo.
                        if (isContinue)
                        {
                            motionName = "attack_normal_combo";
                            onInterruptAction = OnInterruptNormalAttack;
                            onCancelAction = OnCancelNormalComboAttack;
                        }
                        else
                        {
                            motionName = "attack_normal";
                            onInterruptAction = OnInterruptNormalAttack;
                            onCancelAction = OnCancelNormalAttack;
                        }
                        controller = SpineAnimationPreset.Play(this,
                            motionName, info);
                        controller.CallbackInterruptAction = onInterruptAction;
                        controller.CallbackCancelAction = onCancelAction;
                        state = State.NormalAttack;
                    }
                    else
                    {
                        // The target cannot take hits, so the attack-cancel motion plays instead
                        // of the attack.
                        CancelAttack();
                    }
                }
                else
                {
                    controller.OnComboInputNormalAttack();
                }
            }
        }

        public override void PlayDamageSmallMotion(int damage, float delay = 0, bool isCountUpCombo = true)
        {
            if (!CanReceivedAttack())
            {
            }

            Dictionary<string, object> info = CreateDefaultPresetInfo();
            if (playerData != null)
            {
                // In emulator mode the damage is subtracted here. Otherwise the current HP is used
                // unchanged to choose the branch. Example in emulator mode: HP 100 and damage 30
                // gives 70 and plays damage_s; damage 120 gives -20 and plays the death motion.
                bool emuMode = BattleManager.GetInstance().IsEmulatorMode;
                // ダメージ表示.
                if (attachUi != null)
                {
                    attachUi.PlayDamage(damage);
                }

                // 差し引く.
                int hp;
                if (emuMode)
                {
                    hp = playerData.battleStatus.CurrentHp - damage;
                }
                else
                {
                    hp = playerData.battleStatus.CurrentHp;
                }

                if (hp > 0)
                {
                    // アタック中は微ダメージを無効にしとく.
                    if (!IsPlayingAttack())
                    {
                        controller = SpineAnimationPreset.Play(this, "damage_s", info);
                        if (emuMode)
                        {
                            playerData.battleStatus.CurrentHp = hp;
                        }
                        state = State.Damage;
                    }
                }
                else
                {
                    // Lethal damage plays the death motion even during an attack, and clamps HP to
                    // 0 in emulator mode.
                    controller = SpineAnimationPreset.Play(this, "damage_s_with_dead", info);
                    if (emuMode)
                    {
                        playerData.battleStatus.CurrentHp = 0;
                    }
                    state = State.Dead;
                }
            }
        }

        public override void PlayDeadMotion(int damage = -1)
        {
            // The damage argument is not used. UpdateState turns Dead into End once this motion's
            // action ends, which makes IsDeadEnd true.
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            controller = SpineAnimationPreset.Play(this, "dead_to", info);
            state = State.Dead;
        }

        /// <summary>
        /// 攻撃をキャンセル.
        /// </summary>
        public void CancelAttack()
        {
            // The CancelAttack state is resolved by UpdateState when the motion ends: it returns
            // to idling, or switches to a state queued in nextState.
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            controller = SpineAnimationPreset.Play(this, "attack_cancel", info);
            state = State.CancelAttack;
        }

        /// <summary>
        /// 連撃の攻撃をキャンセル.
        /// </summary>
        public void CancelComboAttack()
        {
            // Same as CancelAttack but with the combo cancel motion; it ends in the same
            // CancelAttack state, so UpdateState handles both alike.
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            controller = SpineAnimationPreset.Play(this, "attack_combo_cancel", info);
            state = State.CancelAttack;
        }

        public void PlaySkillAction(PlayerSkillInfo.Data skillData, Dictionary<int, int> targetDamageParams)
        {
            // The damage map is passed in ready-made, keyed by target position number, so one
            // skill can hit several targets with different amounts.
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            info.Add(
                SpineAnimationPreset.INFO_KEY_DAMAGE_ALL,
                targetDamageParams
                );
            info.Add(SpineAnimationPreset.INFO_KEY_SKILL_DATA, skillData);
            // An attack skill sprite takes precedence over a boost sprite for the same data. If
            // neither table has the data, no sprite key is added.
            if (attackSkillSpriteTable.ContainsKey(skillData))
            {
                info.Add(
                    SpineAnimationPreset.INFO_KEY_ATTACK_SKILL_SPRITE,
                    attackSkillSpriteTable[skillData]
                    );
            }
            else if (boostSkillSpriteTable.ContainsKey(skillData))
            {
                info.Add(
                    SpineAnimationPreset.INFO_KEY_BOOST_SKILL_SPRITE,
                    boostSkillSpriteTable[skillData]
                    );
            }

            // RangeType.
            info.Remove(SpineAnimationPreset.INFO_KEY_TARGET_SPRITE);
            // The default one-element target list has been removed so that each range case can add
            // a dictionary keyed by position number. A RangeType matching no case leaves no target
            // sprite key.
            switch (skillData.RangeType)
            {
            case PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
                // 対象指定: 1体.
                Dictionary<int, SpineEnemySprite> targets1 = new Dictionary<int, SpineEnemySprite>();
                // Single-target skills use targetEnemy, so a target must be set before they are
                // used.
                targets1.Add(targetEnemy.enemyData.PositionNumber, targetEnemy);
                info.Add(SpineAnimationPreset.INFO_KEY_TARGET_SPRITE, targets1);
                break;

            case PlayerSkillInfo.RANGE_POP_ENEMY_GROUP:
                // 対象指定: 敵全体.
                Dictionary<int, SpineEnemySprite> targets2 = BattleManager.GetInstance().GetCanAttackEnemySpineTable();
                info.Add(SpineAnimationPreset.INFO_KEY_TARGET_SPRITE, targets2);
                break;

            case PlayerSkillInfo.RANGE_MYSELF:
                // 対象指定: 自分自身.
                Dictionary<int, SpineBattlePlayerSprite> targets3 = new Dictionary<int, SpineBattlePlayerSprite>();
                targets3.Add(this.GetPlayerData().PositionNumber, this);
                info.Add(SpineAnimationPreset.INFO_KEY_TARGET_SPRITE, targets3);
                break;

            case PlayerSkillInfo.RANGE_PARTY:
                // 対象指定: プレイヤー全体.
                Dictionary<int, SpineBattlePlayerSprite> targets4 = BattleManager.GetInstance().GetPartySpineTable();
                info.Add(SpineAnimationPreset.INFO_KEY_TARGET_SPRITE, targets4);
                break;
            }

            string motionName;
            // Long-range skills and non-attack skills both use the cast motion; only the remaining
            // attack skills use skill_attack.
            if (skillData.IsLongRangeAttackType())
            {
                motionName = "skill_cast";
            }
            else if (skillData.IsAttackType())
            {
                motionName = "skill_attack";
            }
            else
            {
                motionName = "skill_cast";
            }
            controller = SpineAnimationPreset.Play(this, motionName, info);

            if (attachUi != null)
            {
                SpineBattlePlayerAttachUI ui = attachUi as SpineBattlePlayerAttachUI;
                if (ui != null)
                {
                    ui.ShowSkillName(skillData.GetEquipSkillName());
                }
            }
            state = State.PlaySkill;
            // The recast timer starts only after the motion has started and the skill name has
            // been shown.
            skillData.StartRecastTime();
        }

        public void PlaySetupSpecial()
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // Goes straight to WaitExecuteSpecial. That state counts as attacking in
            // IsPlayingAttack and makes CanReceivedAttack return false.
            controller = SpineAnimationPreset.Play(this, "special_setup", info);
            state = State.WaitExecuteSpecial;

            if (playerData != null)
            {
                // Marks the special as used as soon as the setup motion starts.
                playerData.battleStatus.IsUsedSpecial = true;
            }
        }

        public void PlayCastLoopAnimation()
        {
            RemoveAnimationController();
            // The loop motion is picked from the motion prefix, for example prefix "s_th" gives
            // "s_th_cast_loop". The state is left unchanged.
            if (string.IsNullOrEmpty(motionPrefix))
            {
                PlayAnimation("th_cast_loop", true);
            }
            else
            {
                PlayAnimation(motionPrefix + "_cast_loop", true);
            }
        }

        public void PlayClearAnimation()
        {
            RemoveAnimationController();
            // GetFixMotionName adjusts the sex suffix and prefix. Example: a man with prefix
            // "s_th" turns "ts_battle_win_w" into "s_th_battle_win_m".
            string name = GetFixMotionName("ts_battle_win_w");
            PlayAnimation(name, true);
        }

        /// <summary>
        /// QTEアタック.
        /// </summary>
        public void PlayQteAttack(int playerCount)
        {
            RemoveAnimationController();
            string name = "";
            // Any count other than 2, 3 or 4, including 0, 1 or more than 4, falls back to the
            // single-player motion.
            switch (playerCount)
            {
            case 4:
                name = "qte_attack_04";
                break;
            case 3:
                name = "qte_attack_03";
                break;
            case 2:
                name = "qte_attack_02";
                break;
            default:
                name = "qte_attack_01";
                break;
            }
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            controller = SpineAnimationPreset.Play(this, name, info);
            state = State.PlayQteAtatck;
        }

        /// <summary>
        /// QTE退場.
        /// </summary>
        public void PlayQteExit()
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // The exit goes to 450 units left of the default position, keeping its y and z.
            Vector3 pos = new Vector3(defaultLocalPos.x - 450f, defaultLocalPos.y, defaultLocalPos.z);
            OverrideTargetPosition(info, pos);
            controller = SpineAnimationPreset.Play(
                    this,
                    "qte_exit",
                    info);
            state = State.ExitQteAttack;
        }

        /// <summary>
        /// QTEアタック中.
        /// </summary>
        public bool IsPlayingQteAttack()
        {
            // Stays true from PlayQteAttack until UpdateState sees the action end and sets
            // EndQteAttack.
            if (state == State.PlayQteAtatck)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 退場モーション中.
        /// </summary>
        public bool IsPlayingQteExit()
        {
            // Set by PlayQteExit. No case in UpdateState changes it, so it lasts until another
            // method changes the state.
            if (state == State.ExitQteAttack)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 必殺技モーション中の判定.
        /// </summary>
        public bool IsPlayingSpecial()
        {
            // Covers all three special motions (attack, boost and receive), since each one sets
            // PlaySpecial.
            if (state == State.PlaySpecial)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 必殺技アタック.
        /// </summary>
        public void PlaySpecialAttack()
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // When the action ends, UpdateState sets EndSpecial without starting an idle motion.
            controller = SpineAnimationPreset.Play(
                    this,
                    "special_attack",
                    info);
            state = State.PlaySpecial;
        }

        /// <summary>
        /// 必殺技ブースト.
        /// </summary>
        public void PlaySpecialBoost()
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // Shares the PlaySpecial state with the attack and receive variants; only the motion
            // name differs.
            controller = SpineAnimationPreset.Play(
                    this,
                    "special_recover_boot",
                    info);
            state = State.PlaySpecial;
        }

        /// <summary>
        /// 必殺技回復.
        /// </summary>
        public void PlaySpecialReceive()
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // The receiving side of the special recovery. It uses the same state handling as the
            // other special motions.
            controller = SpineAnimationPreset.Play(
                    this,
                    "special_recover_receive",
                    info);
            state = State.PlaySpecial;
        }

        /// <summary>
        /// 共鳴（覚醒）.
        /// </summary>
        public void PlayResonanceInUp()
        {
            RemoveAnimationController();
            // Uses PlayAnimation directly, not an animation controller. No case in UpdateState
            // handles PlayResonance, so the state stays until another method replaces it. During
            // that time CanReceivedAttack returns false.
            string name = GetFixMotionName("ts_resonance_UP");
            PlayAnimation(name, false);
            state = State.PlayResonance;
        }

        /// <summary>
        /// 共鳴（衰弱）.
        /// </summary>
        public void PlayResonanceInDown()
        {
            RemoveAnimationController();
            // The weaken variant. Apart from the motion name it matches PlayResonanceInUp.
            string name = GetFixMotionName("ts_resonance_DOWN");
            PlayAnimation(name, false);
            state = State.PlayResonance;
        }

        /// <summary>
        /// 準備位置に戻る.
        /// </summary>
        public void PlayMoveToDefault(float seconds = 0.15f)
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // The height is snapped to the default before moving, so the move is purely
            // horizontal. Example: at (300,140,0) with a default of (-200,0,0), the character
            // first jumps to (300,0,0) and then moves to (-200,0,0) over the given seconds.
            Vector3 pos = transform.localPosition;
            pos.y = defaultLocalPos.y;
            transform.localPosition = pos;
            OverrideTargetPosition(info, defaultLocalPos);
            OverrideActionSeconds(info, seconds);
            string motionName = "move_to_target";
            controller = SpineAnimationPreset.Play(this, motionName, info);
            state = State.MoveTo;
        }

        public void PlayMoveToInWave(float moveTime = 0.6f)
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // ターゲット位置を上書き.
            if (info.ContainsKey(SpineAnimationPreset.INFO_KEY_TARGET_POSITION))
            {
                info.Remove(SpineAnimationPreset.INFO_KEY_TARGET_POSITION);
            }
            // さっそうと画面の外から登場.
            Vector3 fromPos = this.defaultLocalPos;
            // Starts 500 units left of the default position and moves in to the default. The
            // target key was removed just before, so it is then set again.
            fromPos.x -= 500f;
            transform.localPosition = fromPos;
            Vector3 targetPos = new Vector3(defaultLocalPos.x, defaultLocalPos.y, defaultLocalPos.z);
            OverrideTargetPosition(info, targetPos);
            // 移動時間.
            info.Add(SpineAnimationPreset.INFO_KEY_ACTION_SECONDS, moveTime);
            string motionName = "move_to_in_wave";
            controller = SpineAnimationPreset.Play(this, motionName, info);
            state = State.MoveTo;
        }

        public void OpenStamp(int stampNumber, float seconds = SpinePlayerAttachUI.STAMP_VIEW_DEFAULT_SECONDS)
        {
            if (attachUi != null)
            {
                // Reads playerData.Sex, so the player data must be set whenever the attached UI
                // exists.
                attachUi.OpenStamp(stampNumber, playerData.Sex, seconds);
            }
        }

        /// <summary>
        /// 指定位置に移動.
        /// </summary>
        public void PlayMoveToTargetPosition(Vector3 pos, float moveTime = 0.8f)
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            OverrideTargetPosition(info, pos);
            info.Add(SpineAnimationPreset.INFO_KEY_ACTION_SECONDS, moveTime);

            string motionName;
            // A dead character uses the plain move_to motion; a living one uses the next-wave
            // motion.
            if (IsDead())
            {
                motionName = "move_to";
            }
            else
            {
                motionName = "move_to_next_wave";
            }
            controller = SpineAnimationPreset.Play(this, motionName, info);
            state = State.MoveTo;
        }

        /// <summary>
        /// 次のWAVEへ移動します.
        /// </summary>
        public void PlayMoveToNextWave(float moveTime = 0.8f)
        {
            RemoveAnimationController();
            Dictionary<string, object> info = CreateDefaultPresetInfo();
            // Moves 800 units right of the current position, not of the default position.
            Vector3 pos = new Vector3(transform.localPosition.x + 800f, transform.localPosition.y, transform.localPosition.z);
            OverrideTargetPosition(info, pos);
            info.Add(SpineAnimationPreset.INFO_KEY_ACTION_SECONDS, moveTime);

            string motionName = "move_to_next_wave";
            controller = SpineAnimationPreset.Play(this, motionName, info);
            state = State.MoveTo;
        }

        /// <summary>
        /// 必殺技コマンド入力モードへ移行.
        /// </summary>
        public void ToWaitInputBurst()
        {
            // Dead characters ignore the request. If the character is idling, it switches at once.
            // Otherwise the flag is set, UpdateState retries the call once the state is Idle, and
            // ToStopInputBurst clears the flag.
            if (IsDead())
            {
                return;
            }

            if (IsPlayIdling())
            {
                RemoveAnimationController();
                PlayIdling(true);
                state = State.WaitInputSpecial;
            }
            else
            {
                isToStateWaitInputBurst = true;
            }
        }

        /// <summary>
        /// 必殺技の入力をストップ.
        /// </summary>
        public void ToStopInputBurst()
        {
            RemoveAnimationController();
            PlayIdling(true);
            state = State.StopInputSpecial;
            // Clearing the flag stops a queued switch to burst input from happening after the
            // stop.
            isToStateWaitInputBurst = false;
        }

        public void ToStartQte()
        {
            // During an attack the running action is cancelled and StartQteSelect is queued in
            // nextState. Only the CancelAttack case of UpdateState applies a queued state. While
            // it is queued, CanReceivedAttack and CanReceivedBlowOff both return false.
            if (IsPlayingAttack())
            {
                if (controller != null)
                {
                    controller.CancelAction();
                }
                this.nextState = State.StartQteSelect;
            }
            else
            {
                RemoveAnimationController();
                PlayIdling(true);
                state = State.StartQteSelect;
            }

            // The AI is paused in either case, so it does not act during the QTE.
            if (battleAi != null)
            {
                battleAi.Pause();
            }
        }

        /// <summary>
        /// QTE開始待ち状態か判定.
        /// </summary>
        public bool CanStartQte()
        {
            return state == State.StartQteSelect;
        }

        /// <summary>
        /// スキル使用可能か判定.
        /// </summary>
        public bool CanUsedSkill()
        {
            // A skill can be used from idling, during a normal attack or during a damage reaction.
            switch (state)
            {
            case State.Idle:
            case State.NormalAttack:
            case State.Damage:
                return true;

            default:
                break;
            }
            return false;
        }

        /// <summary>
        /// 必殺技、共鳴アタックを使えるか.
        /// </summary>
        public bool CanUsedSpecial()
        {
            // Specials and resonance attacks allow the wait-input state, which skills do not
            // allow, but they do not allow a normal attack in progress.
            switch (state)
            {
            case State.Idle:
            case State.WaitInputSpecial:
            case State.Damage:
                return true;

            default:
                break;
            }
            return false;
        }


        /// <summary>
        /// 死んでいるか判定する.
        /// </summary>
        public override bool IsDead()
        {
            // Based on the player data, not on state, so it can be true before any death motion
            // has played.
            if (playerData != null && playerData.IsDead())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 死にきっているか.
        /// </summary>
        public override bool IsDeadEnd()
        {
            // True only after the Dead state's action has ended and UpdateState has moved it to
            // End.
            if (state == State.End)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// プレイヤーが攻撃中か判定する.
        /// </summary>
        public override bool IsPlayingAttack()
        {
            // The special wait states count as attacking, so damage motions are skipped and
            // ToStartQte queues its state while they are active.
            switch (state)
            {
            case State.CancelAttack:
            case State.NormalAttack:
            case State.PlaySkill:
            case State.WaitInputSpecial:
            case State.WaitExecuteSpecial:
                return true;

            default:
                break;
            }
            return false;
        }

        /// <summary>
        /// 攻撃可能か判定.
        /// </summary>
        public bool CanAttack()
        {
            // No target, a dead character or a damage reaction blocks attacking.
            if (targetEnemy == null || IsDead())
            {
                return false;
            }
            if (state == State.Damage)
            {
                return false;
            }
            // 連続アタック中ではない場合.
            if (controller == null || controller.IsEndAction())
            {
                // 対象は攻撃を受け付けない状態.
                if (!targetEnemy.CanReceivedAttack())
                {
                    return false;
                }
            }
            return true;
        }

        public override bool CanReceivedAttack()
        {
            // Requires positive HP, a BattleManager in the Playing state and no queued nextState,
            // and it reads playerData without a null check. Example: HP 50 during MoveTo gives
            // false; HP 50 while Idle during play gives true.
            if (playerData.battleStatus.CurrentHp > 0)
            {
                BattleManager management = BattleManager.GetInstance();
				if (management == null || management.GetState() != BattleManager.State.Playing)
                {
                    return false;
                }

                if (nextState != State.None)
                {
                    return false;
                }

                switch (state)
                {
                    // 必殺技関連も無敵状態.
                case State.WaitInputSpecial:
                case State.SetupSpecial:
                case State.WaitExecuteSpecial:
                case State.PlaySpecial:
                case State.EndSpecial:
                case State.PlayResonance:
                case State.StartQteSelect:
                case State.PlayQteAtatck:
                case State.ExitQteAttack:
                    // 移動もダメージはくらわない(ノックアウトは除く).
                case State.MoveTo:
                case State.BlowOff:
                    return false;

                default:
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 吹き飛ばされ中.
        /// </summary>
        public override void PlayBlowOffMotion(int damage, float delay = 0)
        {
            // Like PlayDamageSmallMotion, but it also plays during attacks and always writes the
            // HP back; outside emulator mode that writes back the unchanged value.
            if (!CanReceivedAttack())
            {
            }

            Dictionary<string, object> info = CreateDefaultPresetInfo();
            bool emuMode = BattleManager.GetInstance().IsEmulatorMode;
            if (playerData != null)
            {
                // ダメージ表示.
                if (attachUi != null)
                {
                    attachUi.PlayDamage(damage);
                }

                // 差し引く.
                int hp = playerData.battleStatus.CurrentHp;
                if (emuMode)
                {
                    hp -= damage;
                }

                if (hp > 0)
                {
                    // 吹き飛ばし位置.
                    Vector3 pos = transform.localPosition;
                    // x is set to an absolute -900, not an offset from the current x, and y is
                    // raised by 100. The flight lasts 2 seconds, after which UpdateState returns
                    // the character with PlayMoveToDefault(0.5f).
                    pos.x = -900f; // 画面の外.
                    pos.y += 100f; //上に吹き飛ばして感.
                    OverrideTargetPosition(info, pos);
                    info.Add(SpineAnimationPreset.INFO_KEY_ACTION_SECONDS, 2f);
                    controller = SpineAnimationPreset.Play(this, "blow_off", info);
                    playerData.battleStatus.CurrentHp = hp;
                    state = State.BlowOff;
                }
                else
                {
                    controller = SpineAnimationPreset.Play(this, "damage_s_with_dead", info);
                    playerData.battleStatus.CurrentHp = 0;
                    state = State.Dead;
                }
            }

        }

        public override bool CanReceivedBlowOff()
        {
            // Uses the same HP, battle-state and nextState checks as CanReceivedAttack, but only a
            // normal attack or an attack cancel can be blown off.
            if (playerData.battleStatus.CurrentHp > 0)
            {
                BattleManager management = BattleManager.GetInstance();
				if (management == null || management.GetState() != BattleManager.State.Playing)
                {
                    return false;
                }

                if (nextState != State.None)
                {
                    return false;
                }

                switch (state)
                {
                case State.CancelAttack:
                case State.NormalAttack:
                    return true;

                default:
                    return false;
                }
            }
            return false;

        }

        protected void OnCancelNormalAttack(string name)
        {
            // A cancel callback from the normal attack's controller; the motion name is not used.
            CancelAttack();
        }

        protected void OnCancelNormalComboAttack(string name)
        {
            // Combo cancel callback that plays the combo cancel motion.
            CancelComboAttack();
        }

        protected void OnInterruptNormalAttack(string name, int damage)
        {
            // Called by the controller with the pending damage. If the target can still take hits,
            // the attack is replayed as a combo carrying that damage; otherwise the attack is
            // cancelled.
            RemoveAnimationController();
            // ターゲットがまだ死んでなければ攻撃を再実施.
            if (targetEnemy != null && targetEnemy.CanReceivedAttack())
            {
                PlayNormalAttack(damage, 0, true);
            }
            else
            {
                CancelAttack();
            }
        }

        protected override void UpdateState()
        {
            // The base update runs first. Then the state is advanced, the AI runs, and finally the
            // player data is synced, so the data sees the state set during this call.
            base.UpdateState();
            switch (state)
            {
            case State.Initialize:
                break;

            case State.Idle:
                // Retries a burst-input request that arrived while not idling, then clears the
                // flag so that it fires only once.
                if (isToStateWaitInputBurst)
                {
                    ToWaitInputBurst();
                    isToStateWaitInputBurst = false;
                }
                break;

            case State.NormalAttack:
                if (IsEndAction())
                {
                    // An attack that ended by cancellation plays the cancel motion; an attack that
                    // finished normally returns to idling.
                    if (IsCanceledAction()) // 途中でキャンセルされた.
                    {
                        CancelAttack();
                    }
                    else
                    {
                        PlayIdling(true);
                    }
                }
                break;

            case State.CancelAttack:
                if (IsEndAction())
                {
                    // Both branches start idling, but a queued state such as StartQteSelect
                    // replaces the state and is then cleared, which makes the character able to
                    // take hits again.
                    if (nextState == State.None)
                    {
                        PlayIdling(true);
                    }
                    else
                    {
                        PlayIdling(true);
                        state = nextState;
                        nextState = State.None;
                    }
                }
                break;

            case State.MoveTo:
            case State.Damage:
                if (IsEndAction())
                {
                    PlayIdling(true);
                }
                break;

            case State.PlaySkill:
                // A finished skill goes back through the attack-cancel motion, so it ends the same
                // way as a cancelled attack.
                if (IsEndAction())
                {
                    CancelAttack();
                }
                break;

            case State.PlaySpecial:
                if (IsEndAction())
                {
                    state = State.EndSpecial;
                    // Idlingはコントローラーで発動しているので.
                }
                break;

            case State.PlayQteAtatck:
                if (IsEndAction())
                {
                    state = State.EndQteAttack;
                }
                break;

            case State.BlowOff:
                if (IsEndAction())
                {
                    // After a blow-off the character returns to its default position over 0.5
                    // seconds, in the MoveTo state.
                    PlayMoveToDefault(0.5f);
                }
                break;

            case State.Dead:
                if (IsEndAction())
                {
                    // Moving from Dead to End marks the death motion as finished for IsDeadEnd.
                    state = State.End;
                }
                break;
            default:
                break;
            }

            if (battleAi != null)
            {
                battleAi.Execute();
            }

            // 同期.
            SyncPlayerData();
        }

        protected override void UpdateAttachUI()
        {
            if (attachUi != null)
            {
                // The UI follows the root's world position and is then raised 40 units in local
                // space. Its scale is reset to one on every call.
                attachUi.transform.position = rootTransform.position;
                Vector3 pos = attachUi.transform.localPosition;
                pos.y += 40;
                attachUi.transform.localPosition = pos;
                attachUi.transform.localScale = Vector3.one;
            }
        }

        private void UpdateNormalAttack()
        {

        }

        private void UpdateValueSetupSpecial(float val)
        {
            if (setupSpecialBgSprite != null)
            {
                // Writes the value straight to the sprite's fill amount, which NGUI treats as a
                // fraction from 0 to 1.
                setupSpecialBgSprite.fillAmount = val;
            }
        }

        /// <summary>
        /// Ends the special setup by showing the character, starting the cast loop and entering
        /// WaitExecuteSpecial.
        /// </summary>
        private void CompleteValueSetupSpecial()
        {
            if (setupSpecialBgSprite != null)
            {
                setupSpecialBgSprite = null;
            }

            SetVisible(true);

            PlayCastLoopAnimation();
            state = State.WaitExecuteSpecial;
        }

        /// <summary>
        /// Writes state to the player data only when it differs from the last value written, and
        /// remembers the last local position in beforePos.
        /// </summary>
        private void SyncPlayerData()
        {
            if (playerData != null)
            {
                // ステート.
                if (state != beforeState)
                {
                    playerData.State = state;
                    beforeState = state;
                }

                if (transform.localPosition.x != beforePos.x ||
                    transform.localPosition.y != beforePos.y ||
                    transform.localPosition.z != beforePos.z)
                {
                    beforePos = transform.localPosition;
                }
            }
        }

        public override string GetFixMotionName(string baseMotionName)
        {
            // sex を優先 ( _m _w ).
            string motionName = string.Copy(baseMotionName);
            if (playerData != null)
            {
                if (motionName.EndsWith("_m") && playerData.Sex == PlayerData.PlayerSex.Woman)
                {
                    motionName = motionName.Substring(0, motionName.Length - 2);
                    motionName += "_w";
                }
                else if (motionName.EndsWith("_w") && playerData.Sex == PlayerData.PlayerSex.Man)
                {
                    motionName = motionName.Substring(0, motionName.Length - 2);
                    motionName += "_m";
                }
            }

            // motion_prefixを適応 ( s_th_... , f_th_... ).
            if (string.IsNullOrEmpty(motionPrefix))
            {
                return motionName;
            }
            // Drops the first three characters (for example "ts_") and puts motionPrefix plus "_"
            // in front. Names shorter than three characters throw ArgumentOutOfRangeException.
            string cutName = motionName.Substring(3);
            motionName = motionPrefix + "_" + cutName;
            return motionName;
        }

        private bool IsEquipedLongRangeWeaponMotion()
        {
            // Long range is decided only by whether the motion prefix is in
            // weaponLongRangePrefixs. No prefix means short range.
            if (!System.String.IsNullOrEmpty(motionPrefix) &&
                    SpinePlayerSprite.weaponLongRangePrefixs.Contains(motionPrefix))
            {
                return true;
            }
            return false;
        }
      }
}
