/*
 * A breakable for a survival mini-game whose max HP scales with the number of players and whose HP
 * is divided into equal threshold bands. On the authority, Reset calls ComputeMaxHP, which adds a
 * bonus per extra player on top of the base max HP, refills HP and places the first threshold one
 * band below full. Tick moves to the next band when HP falls to the current one. The new max HP is
 * sent to other peers through the packet methods, flagged by _replicateMaxHP until written.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Effects;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.System;
using CalteRia.Scene;
using Paris.System.FSM;
using CalteRia.Graphics.Animations;
using Paris.Game.System;
using Paris.System.Utilities;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class SurvivalMiniGameBreakable : Breakable
    {
        protected const string CATEGORY_CLASS_SurvivalMiniGameBreakable = "Class - SurvivalMiniGameBreakable";
        protected const string CATEGORY_INSTANCE_SurvivalMiniGameBreakable = "Instance - SurvivalMiniGameBreakable";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - SurvivalMiniGameBreakable")]
        [Description("Number of HP added for each additional player present when the fight starts.")]
        public int MaxHPGainPerAdditionalPlayer { get; set; } = 80;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - SurvivalMiniGameBreakable")]
        [Description("Initial number of HP that, when lost, grants a crystal shard to players..")]
        public int HPThresholdInitial { get; set; } = 10;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - SurvivalMiniGameBreakable")]
        [Description("")]
        public int HPThresholdPerAdditionalPlayer { get; set; } = 8;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - SurvivalMiniGameBreakable")]
        [Description("")]
        public int HPThresholdCrystalShardToGain { get; set; } = 1;

        /// <summary>
        /// Size of one HP band, set by ComputeMaxHP.
        /// </summary>
        public int HPThreshold { get; private set; }
        /// <summary>
        /// HP value at which the current band is crossed; it moves down by HPThreshold each time.
        /// </summary>
        public int CurrentHPThreshold { get; private set; }

        protected bool _replicateMaxHP;

        /// <summary>
        /// MaxHP before the per-player bonus, captured the first time ComputeMaxHP runs.
        /// </summary>
        private int? _baseMaxHP;

        /// <summary>
        /// Forces a network update while a new MaxHP is waiting to be sent.
        /// </summary>
        public override bool ShouldUpdateNetwork
        {
            get
            {
                return _replicateMaxHP || base.ShouldUpdateNetwork;
            }
        }

        public override bool CanIncreasePlayerCombo { get { return true; } }

        public SurvivalMiniGameBreakable()
        {
            FaceHitOnDeath = false;

            MaxHP = 100;

            BlockWaveCompletion = true;
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Only the authority checks the band; crossing it moves the threshold one band lower,
            // for example from 234 to 208 with a band of 26.
            if (HasAuthority && HP <= CurrentHPThreshold)
            {
                UpdateNextHPThreshold();

                Fail.Throw("No longer supported; AddBonusCrystalShards commented");
            }
        }

        public override void Uninit()
        {
            base.Uninit();
        }

        public override void Reset()
        {
            base.Reset();

            _replicateMaxHP = false;

            ComputeMaxHP();
        }

        protected override void AddStates()
        {
            base.AddStates();
        }

        protected void ComputeMaxHP()
        {
            if (HasAuthority)
            {
                // Counts players beyond the first: one player gives 0 and no bonus, and an empty
                // list gives -1.
                int playersCount = PlayerManager.Singleton.Players.Count - 1;
                // Captured once so repeated Resets add the bonus to the original value rather than
                // compounding it.
                if (!_baseMaxHP.HasValue)
                {
                    _baseMaxHP = MaxHP;
                }
                // A base of 100 with 3 players gives 100 + 2 × 80 = 260 HP, a band of 10 + 8 × 2 =
                // 26, and a first threshold at 260 − 26 = 234.
                MaxHP = _baseMaxHP.Value + playersCount * MaxHPGainPerAdditionalPlayer;
                HP = MaxHP;

                // Flagged only when the object can replicate; cleared again when the next packet
                // is written.
                _replicateMaxHP = CanReplicate;

                HPThreshold = HPThresholdInitial + HPThresholdPerAdditionalPlayer * playersCount;
                CurrentHPThreshold = HP - HPThreshold;
            }
        }

        protected void UpdateNextHPThreshold()
        {
            int nextThreshold = CurrentHPThreshold;

            CurrentHPThreshold = nextThreshold - HPThreshold;
        }

        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            // MaxHP is always written ahead of the base data, and ReadPacketInternal reads it in
            // the same position.
            packetWriter.Write(MaxHP);
            _replicateMaxHP = false;

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            MaxHP = packetReader.ReadInt32();

            base.ReadPacketInternal(packetReader, forGameSync);
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor: break;
                case FSM.StateStep.Tick: break;
                case FSM.StateStep.Destructor: break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
            }
        }
    }
}
