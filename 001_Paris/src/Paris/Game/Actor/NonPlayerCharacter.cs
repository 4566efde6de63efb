/*
 * Provides the abstract base for non-player characters, adding network roles, combo and NP credit
 * for players, pit deaths and a gate on incoming replication packets. The host always holds
 * authority over these characters; clients are simulated or autonomous proxies depending on
 * LocalPlayersAuthoritative. A successful Hurt resolves which player caused the hit and passes it
 * to IncreasePlayerCombo, which either broadcasts the new combo count or forwards the increase to
 * the machine that owns that player. WritePacket and ReadPacket exchange a small header first and
 * then the subclass's data. The reader can reject a packet while a locally driven reaction is in
 * progress, unless the sender forced it through.
 */
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Data;
using Paris.Game.Damage;
using Paris.Game.Combat;
using static Paris.Game.GameMode;
using Paris.Game.System;
using Paris.Game.System.Network;
using Paris.Game.System.Network.Packets;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    public abstract class NonPlayerCharacter : Character
    {
        /// <summary>
        /// One-shot flags that go out with the next packet and are cleared in WritePacket. The
        /// receiver uses them in ReadPacket to accept a packet it would otherwise reject.
        /// </summary>
        protected bool _forcePacketReplication;
        protected bool _suggestForcePacketReplicationForKnockdown;
        protected Character _forcePacketReplicationTo;

        protected abstract void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync);
        protected abstract void ReadPacketInternal(BinaryReader packetReader, bool forGameSync);
        
        /// <summary>
        /// A simulated proxy also has damage authority, so with LocalPlayersAuthoritative a
        /// client's copy applies damage locally.
        /// </summary>
        public override bool HasDamageAuthority => base.HasDamageAuthority || (Role == NetworkRole.SimulatedProxy);

        protected override bool CanWallSplat => false;

        /// <summary>
        /// Targeting and bot avoidance use the same rule: the character must be active, visible, on
        /// screen, and not KO or knocked down.
        /// </summary>
        public virtual bool CanBeTargeted => Active && Visible && IsVisibleOnScreen && !IsInStateKO && !IsInStateKnockdown;

        public virtual bool CanBotAvoid => Active && Visible && IsVisibleOnScreen && !IsInStateKO && !IsInStateKnockdown;
        public virtual bool ShouldBotAvoid => false;
        public virtual Rectangle BotAvoidZone => Rectangle.Empty;

        /// <summary>
        /// When connected, the host is Authority. A client is SimulatedProxy if
        /// LocalPlayersAuthoritative is set, and AutonomousProxy otherwise. When offline, the base
        /// role applies.
        /// </summary>
        public override NetworkRole Role
        {
            get
            {
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    if (EngineSettings.Singleton.LocalPlayersAuthoritative)
                        return NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy;

                    return NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.AutonomousProxy;
                }

                return base.Role;
            }
        }
        
        /// <summary>
        /// Mirrors Role from the other side. For example, on a client with
        /// LocalPlayersAuthoritative, Role is SimulatedProxy and RemoteRole is Authority.
        /// </summary>
        public override NetworkRole RemoteRole
        {
            get
            {
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    if (EngineSettings.Singleton.LocalPlayersAuthoritative)
                        return NetworkManagerBase.Singleton.IsHost ? NetworkRole.SimulatedProxy : NetworkRole.Authority;
    
                    return NetworkManagerBase.Singleton.IsHost ? NetworkRole.AutonomousProxy : NetworkRole.Authority;
                }
        
                return base.RemoteRole;
            }
        }

        public virtual bool CanDieInPits => true;

        public virtual bool CanIncreasePlayerCombo => false;


        public NonPlayerCharacter() : base()
        {
        }

        /// <summary>
        /// Resets the object to its initial state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _forcePacketReplication = false;
            _suggestForcePacketReplicationForKnockdown = false;
            _forcePacketReplicationTo = null;
        }

        public override void LoseFocus()
        {
            base.LoseFocus();

            // Outside the editor, losing focus deactivates an active character that is dead and
            // resets one that is still alive.
            if (!ContextManager.Singleton.EditorMode && Active)
            {
                if (IsDead)
                    Active = false;
                else
                    Reset();
            }
        }

        public override void OnMovedOutsideScene()
        {
            base.OnMovedOutsideScene();

            // Only the authority decides pit deaths, below Z of -128. For example, a thrown
            // character at Z -130 sends TossedInPit to all and is then killed. A character already
            // KO only sends the message.
            if (HasAuthority && Position.Z <= -128f && CanDieInPits)
            {
                if (IsThrownByOpponent || IsInStateKnockdown)
                    SendMessageAll((int)GameMessageType.TossedInPit, null);

                if (!IsInStateKO)
                    Kill();
            }
        }

        protected override void WallSplat()
        {
            Fail.Throw("Not implemented.");
        }

        /// <summary>
        /// Resolution order: a direct Player owner first. Then, for a projectile, its deflector if
        /// that is a Player, otherwise its owner. Then, for an enemy, its synced reaction
        /// instigator. If none of these is a Player, the result is null.
        /// </summary>
        protected Player GetDamageOwner(DamageInfo dmg)
        {
            Player dmgOwner = dmg.Owner as Player;

            Projectile proj = dmg.Owner as Projectile;
            if (proj != null && dmgOwner == null)
                dmgOwner = (proj.Deflector as Player != null ? proj.Deflector : proj.Owner) as Player;

            Enemy enm = dmg.Owner as Enemy;
            if (enm != null && dmgOwner == null)
                dmgOwner = enm.SyncedReactionInstigator as Player;

            return dmgOwner;
        }

        public override bool Hurt(DamageInfo dmg)
        {
            bool ret = base.Hurt(dmg);

            // Only successful hits on characters that opt in with CanIncreasePlayerCombo give
            // combo credit.
            if (ret && CanIncreasePlayerCombo)
            {
                Player dmgOwner = GetDamageOwner(dmg);

                Projectile proj = dmg.Owner as Projectile;

                // By default a hit grants NP and is not forwarded to the instigator's machine.
                bool increaseNP = true;
                bool sendToInstigator = false;

                DamageInfoEx dex = dmg as DamageInfoEx;
                if (dex != null)
                {
                    PlayerAttackStats stats = dex.Attack as PlayerAttackStats;
                    if (stats != null)
                    {
                        // Hits from an attack that uses ninja power still add combo points but
                        // give no NP.
                        increaseNP = !stats.IsUsingNinjaPower;
                    }
                    else if (proj != null && dmgOwner != null)
                    {
                        // A projectile hit without its own player stats is judged by the owner's
                        // current attack. It is forwarded when the owner's authority lives on a
                        // remote machine.
                        PlayerAttackStats projAttackInfo = dmgOwner.CurrentAttack as PlayerAttackStats;
                        if (projAttackInfo != null)
                        {
                            increaseNP = !projAttackInfo.IsUsingNinjaPower;
                            sendToInstigator = dmgOwner.RemoteRole == NetworkRole.Authority;
                        }
                    }
                }

                IncreasePlayerCombo(dmgOwner, increaseNP, sendToInstigator);
            }

            return ret;
        }

        public virtual void IncreasePlayerCombo(Player instigator, bool increaseNP, bool sendToInstigator)
        {
            // Combo points always rise for a valid instigator; the rules below only limit NP.
            if (instigator == null || instigator.HowToPlayActive)
                return;
            
            instigator.ComboPoints++;

            if (increaseNP)
            {
                // NP is withheld in radical mode, under the OldSchoolSuper custom setting, and
                // while a mutation is applied.
                if (!instigator.IsInRadicalMode && !CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper) && !instigator.IsMutationApplied)
                    instigator.NP++;
            }

            // The machine with authority over the player broadcasts the new ComboPoints. Otherwise
            // this character's authority messages the instigator's machine. The else-if pairs with
            // this if despite the blank line.
            if (instigator.HasAuthority)
                NetworkManagerBase.Singleton.PacketMan.Write((byte)GamePacketType.UpdatePlayerInfo, new PacketUpdatePlayerInfo.UpdatePlayerInfo(instigator.GamePInfo, PlayerInfoToUpdate.ComboPoints), false);
            
            else if (HasAuthority && sendToInstigator)
                MessageSystem.Singleton.SendMessageTo(this, instigator, (int)GameNetworkMessageType.IncreasePlayerCombo);
        }

        /// <summary>
        /// Writes specific information for this object's network packets. When sent, this information is then read by the "remote twin"
        /// object on the receiving client.
        /// </summary>
        /// <param name="packetWriter">BinaryWriter packet to write to.</param>
        /// <seealso cref="IncomingObject.ReadPacket"/>
        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // Each flag is written and then cleared, so it is sent only once. The field order must
            // match ReadPacket: two booleans, an object reference, the subclass data, then the
            // base data.
            packetWriter.Write(_forcePacketReplication);
            _forcePacketReplication = false;

            packetWriter.Write(_suggestForcePacketReplicationForKnockdown);
            _suggestForcePacketReplicationForKnockdown = false;

            NetworkHelper.WriteGORef(packetWriter, _forcePacketReplicationTo);
            _forcePacketReplicationTo = null;

            WritePacketInternal(packetWriter, forGameSync);
            base.WritePacket(packetWriter, forGameSync);
        }

        /// <summary>
        /// Receives network packets for specific object information.
        /// </summary>
        /// <param name="packetReader">BinaryReader packet to read from.</param>
        /// <seealso cref="IncomingObject.WritePacket"/>
        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            bool forcePacketReplication = packetReader.ReadBoolean();

            bool forcePacketReplicationForKnockdown = packetReader.ReadBoolean();

            Character forcePktReplcTo = (Character)NetworkHelper.ReadGORef(packetReader);

            // The packet is forced through if the target it names is the instigator of the hit
            // currently being handled here.
            if (forcePktReplcTo != null && _currentHitReceivedResult != null && forcePktReplcTo == _currentHitReceivedResult.Instigator)
            {
                forcePacketReplication = true;
            }

            // Without forcing, returning false skips ReadPacketInternal and the base read, so none
            // of the packet's state is applied while a local reaction is in progress.
            if (!forcePacketReplication)
            {
                if (_currentHitReceivedResult != null)
                {
                    GameObject2d damageSource = _currentHitReceivedResult?.Instigator ?? SyncedReactionInstigator ?? null;

                    // A hit from an authoritative source, or from a character thrown by an
                    // opponent, lets the packet through only when the result is a knockdown.
                    if (damageSource?.HasAuthority == true || (damageSource as Character)?.IsThrownByOpponent == true)
                    {
                        // using ((int)X) due to referencing conflict between game and engine level enums
                        // this is supposed to be "if (_currentHitReceivedResult.Result != DamageResult.KOKill) return false;"
                        if (_currentHitReceivedResult.Result != ((int)AttackResultTypeEx.Knockdown))
                            return false;
                    }
                }

                if (_grabInstigator != null && _grabInstigator.HasAuthority)
                    return false;

                // While thrown by an authoritative instigator, packets are rejected until the
                // character has bounced.
                if (IsThrownByOpponent && (SyncedReactionInstigator != null && SyncedReactionInstigator.HasAuthority && !_hasBounced))
                    return false;

                if (IsTossedByOpponent)
                    return false;
            }
            
            // Reads in the same order that WritePacket wrote.
            ReadPacketInternal(packetReader, forGameSync);
            return base.ReadPacket(packetReader, forGameSync);
        }
    }
}
