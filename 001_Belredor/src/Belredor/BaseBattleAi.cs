/*
 * Defines the lifecycle every battle AI implements: Start with its own sprite and a table of
 * target sprites, Execute once per update, and Pause, Resume, Restart and SetEnabled to control
 * whether Execute does anything.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Belredor
{
    namespace Battle
    {
        /// <summary>
        /// Subclasses cast the sprite and the table to their own concrete types in Start.
        /// </summary>
        public abstract class BaseBattleAi
        {
            /// <summary>
            /// Enable flag kept apart from the pause state; the subclasses shown act in Execute
            /// only when both allow it.
            /// </summary>
            protected bool isEnabled;

            /// <summary>
            /// 開始.
            /// </summary>
            public abstract void Start( Belredor.UnitySpine.SpineBaseSprite _myselfSprite, IDictionary _targetSpriteTable );

            /// <summary>
            /// 実行.
            /// </summary>
            public abstract void Execute();

            /// <summary>
            /// 一時停止.
            /// </summary>
            public abstract void Pause();

            /// <summary>
            /// 再開.
            /// </summary>
            public abstract void Resume();

            /// <summary>
            /// リスタート.
            /// </summary>
            public abstract void Restart();

            /// <summary>
            /// AI有効フラグセット.
            /// </summary>
            public abstract void SetEnabled( bool _enabled );
        }
    }
}
