/*
 * Defines the game's network message extra-info payloads and the factory that turns a received
 * type byte into an empty payload object. Each payload class pairs a TYPE_ID with WritePacket and
 * ReadPacket methods, and the two must handle the same fields in the same order because no field
 * markers are written that a reader could use to resync. Classes built on
 * GameObjectNetworkMessageExtraInfo or Vector2NetworkMessageExtraInfo call the base methods first,
 * so the base data leads the packet. ProjectileSpawnedExtraInfo instead puts its own fields ahead
 * of the inherited actor fields. Attacks travel as deterministic hashes of their names and are
 * looked up again in AttackList, and game objects travel as references through WriteGORef and
 * ReadGORef.
 */
namespace Paris.Game
{
    using global::System;
    using global::Paris.Game.Actor;
    using global::Paris.Game.Combat;
    using CalteRia;
    using CalteRia.Messaging;
    using global::Paris.Game;
    using global::Paris.Game.System;
    using global::System.IO;
    using global::Paris.Game.Actor;
    using Microsoft.Xna.Framework;
    using CalteRia.Damage;
    using CalteRia.Data;
    using CalteRia.System.Localisation;
    using CalteRia.System;

    public class NetworkMessageSystem : NetworkMessageSystemBase
    {
        /// <summary>
        /// Maps the type byte of a received extra-info to a fresh, default-constructed instance of
        /// the matching class, and passes any byte not listed here to the base factory. Each case
        /// must use the value the class returns from ExtraInfoType. Otherwise the receiver builds a
        /// class whose ReadPacket does not match the bytes the sender wrote. A new payload class
        /// therefore needs both a unique type value and a case here.
        /// </summary>
        public override NetworkMessageExtraInfo CreateExtraInfo(byte extraInfoType)
        {
            switch (extraInfoType)
            {
                case CharacterThrownExtraInfo.TYPE_ID:
                    return new CharacterThrownExtraInfo();
                case ActorSpawnedExtraInfo.TYPE_ID:
                    return new ActorSpawnedExtraInfo();
                case OwnedActorSpawnedExtraInfo.TYPE_ID:
                    return new OwnedActorSpawnedExtraInfo();
                case ProjectileSpawnedExtraInfo.TYPE_ID:
                    return new ProjectileSpawnedExtraInfo();
                case ProjectileSpawnedExExtraInfo.TYPE_ID:
                    return new ProjectileSpawnedExExtraInfo();
                case CombatRingSlotExtraInfo.TYPE_ID:
                    return new CombatRingSlotExtraInfo();
                case RatKingStartPiedPierStampedeExtraInfo.TYPE_ID:
                    return new RatKingStartPiedPierStampedeExtraInfo();
                case BossHUDMessageExtraInfo.TYPE_ID:
                    return new BossHUDMessageExtraInfo();
                case LevelCompletedExtraInfo.TYPE_ID:
                    return new LevelCompletedExtraInfo();
                case ChromeDomeFPSPunchExtraInfo.TYPE_ID:
                    return new ChromeDomeFPSPunchExtraInfo();
                case SuperFlyingKickHitExtraInfo.TYPE_ID:
                    return new SuperFlyingKickHitExtraInfo();
                case CheeredUpExtraInfo.TYPE_ID:
                    return new CheeredUpExtraInfo();
                case KrangTornadoExtraInfo.TYPE_ID:
                    return new KrangTornadoExtraInfo();
                case MouserModel3PounceExtraInfo.TYPE_ID:
                    return new MouserModel3PounceExtraInfo();
                case RoomExitExtraInfo.TYPE_ID:
                    return new RoomExitExtraInfo();
                case CharacterKillExtraInfo.TYPE_ID:
                    return new CharacterKillExtraInfo();
                case SurvivalWaveStartExtraInfo.TYPE_ID:
                    return new SurvivalWaveStartExtraInfo();
                // These classes have no TYPE_ID; their ExtraInfoType returns the same
                // GameNetworkMessageExtraInfoType value as the case here.
                case (byte)GameNetworkMessageExtraInfoType.SurvivalPortalOpen:
                    return new SurvivalPortalOpenExtraInfo();
                case (byte)GameNetworkMessageExtraInfoType.SurvivalPortalStartVote:
                    return new SurvivalPortalStartVoteExtraInfo();
                case (byte)GameNetworkMessageExtraInfoType.SurvivalPortalVote:
                    return new SurvivalPortalVoteExtraInfo();
                case (byte)GameNetworkMessageExtraInfoType.SurvivalPortalWinner:
                    return new SurvivalPortalWinnerExtraInfo();
                case (byte)GameNetworkMessageExtraInfoType.ScoreIncrease:
                    return new ScoreIncreaseExtraInfo();
                case (byte)GameNetworkMessageExtraInfoType.ArcadePastPlayerScoreSync:
                    return new PastPlayerSyncExtraInfo();
                case PlayerSuckedInSurvivalPortalExtraInfo.TYPE_ID:
                    return new PlayerSuckedInSurvivalPortalExtraInfo();
                default:
                    return base.CreateExtraInfo(extraInfoType);
            }
        }

        /// <summary>
        /// Hides the base Singleton with a lazily created NetworkMessageSystem, so these factory
        /// overrides are the ones in use. The _singleton field is read and assigned here as the
        /// shared instance, so the cast requires that whatever is already stored there is a
        /// NetworkMessageSystem.
        /// </summary>
        public static new NetworkMessageSystem Singleton
        {
            get
            {
                if(_singleton == null)
                {
                    _singleton = new NetworkMessageSystem();
                }
                return (NetworkMessageSystem)_singleton;
            }
        }
    }

    /// <summary>
    /// Payload for a thrown character. After the base game-object data it carries the throw
    /// direction, the 3D start point and the attack used.
    /// </summary>
    public class CharacterThrownExtraInfo : GameObjectNetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 7;

        public override byte ExtraInfoType => TYPE_ID;

        public CharacterThrownExtraInfo()
        { }

        public CharacterThrownExtraInfo(GameObject2d gameObject, Vector2 throwDir, Vector3 throwStart, global::Paris.Game.System.AttackStats attack) : base(gameObject)
        {
            ThrowDir = throwDir;
            ThrowStart = throwStart;
            Attack = attack;
        }

        public Vector2 ThrowDir = new Vector2();
        public Vector3 ThrowStart = new Vector3();
        public global::Paris.Game.System.AttackStats Attack;

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);

            packetWriter.Write(ThrowDir);
            packetWriter.Write(ThrowStart);
            // Only the deterministic hash of the attack name is sent, so both ends need the same
            // attack names in AttackList for the lookup in ReadPacket to succeed. A null Attack is
            // sent as 0.
            int attackHash = Attack?.Name.GetDeterministicHashCode() ?? 0;
            packetWriter.Write(attackHash);

        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);

            ThrowDir = packetReader.ReadVector2();
            ThrowStart = packetReader.ReadVector3();
            var attackHash = packetReader.ReadInt32();
            // The looked-up attack is cast to the Paris AttackStats type, so the hash must name an
            // attack of that type.
            Attack = (global::Paris.Game.System.AttackStats)AttackList.Singleton.GetAttack(attackHash);
        }
    }

    /// <summary>
    /// Payload for a player pulled into a survival portal. The portal goes out as the base game
    /// object, and the destination point follows it.
    /// </summary>
    public class PlayerSuckedInSurvivalPortalExtraInfo : GameObjectNetworkMessageExtraInfo
    {
        public Vector3 SuckDestination;
        public const byte TYPE_ID = 31;

        public override byte ExtraInfoType => TYPE_ID;

        public PlayerSuckedInSurvivalPortalExtraInfo()
        { }

        public PlayerSuckedInSurvivalPortalExtraInfo(SurvivalPortal portal, Vector3 suckDestination) : base(portal)
        {
            SuckDestination = suckDestination;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);

            packetWriter.Write(SuckDestination);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);

            SuckDestination = packetReader.ReadVector3();
        }
    }

    /// <summary>
    /// Payload naming a combat-ring slot for a game object. SlotID 255 means no slot, and in that
    /// case no slot type is sent at all.
    /// </summary>
    public class CombatRingSlotExtraInfo : GameObjectNetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 13;

        public override byte ExtraInfoType => TYPE_ID;

        public CombatRingSlotType SlotType = CombatRingSlotType.None;
        public byte SlotID = 255;

        public CombatRingSlotExtraInfo()
        { }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);

            packetWriter.Write(SlotID);
            // Example: SlotID 3 adds two bytes after the base data, the ID and then the type.
            // SlotID 255 adds only the ID byte, so the reader must make the same test before it
            // reads a type.
            if (SlotID != 255)
            {
                packetWriter.Write((byte)SlotType);
            }
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);
			SlotID = packetReader.ReadByte();
            // Reset before the test, so an instance that is read again does not keep the type of
            // an earlier slot when the new ID is 255.
            SlotType = CombatRingSlotType.None;
			if (SlotID != 255)
			{
				SlotType = (CombatRingSlotType)packetReader.ReadByte();
			}
        }
    }

    /// <summary>
    /// Spawn payload for an actor identified by a Guid. It derives straight from
    /// NetworkMessageExtraInfo and writes no base data, so its packet is just position, direction,
    /// ID and Userdata in that order. Subclasses extend this layout.
    /// </summary>
    public class ActorSpawnedExtraInfo : NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 9;

        public override byte ExtraInfoType => TYPE_ID;

        public Vector3 Position;
        public Vector3 Direction;
        public Guid ID;
        /// <summary>
        /// Integer passed through with the spawn unchanged; it is 0 when the caller gives none.
        /// </summary>
        public int Userdata;

        public ActorSpawnedExtraInfo()
        {
        }

        public ActorSpawnedExtraInfo(Guid id, Vector3 pos, Vector3 dir, int userdata = 0)
        {
            Position = pos;
            Direction = dir;
            ID = id;
            Userdata = userdata;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            packetWriter.Write(Position);
            packetWriter.Write(Direction);
            packetWriter.Write(ID);
            packetWriter.Write(Userdata);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            Position = packetReader.ReadVector3();
            Direction = packetReader.ReadVector3();
            ID = packetReader.ReadGuid();
            Userdata = packetReader.ReadInt32();
        }
    }

    /// <summary>
    /// Actor spawn that also records the owning player's ID, appended as one byte after the
    /// inherited actor fields.
    /// </summary>
    public class OwnedActorSpawnedExtraInfo : ActorSpawnedExtraInfo
    {
        /// <summary>
        /// The new modifier hides the inherited TYPE_ID, so this class reports 10 through
        /// ExtraInfoType while ActorSpawnedExtraInfo keeps 9.
        /// </summary>
        public new const byte TYPE_ID = 10;

        public override byte ExtraInfoType => TYPE_ID;

        public byte PlayerID;

        public OwnedActorSpawnedExtraInfo()
        { }

        /// <summary>
        /// Userdata is not forwarded here, so for owned actors it stays at the base default of 0.
        /// </summary>
        public OwnedActorSpawnedExtraInfo(byte playerID, Guid id, Vector3 pos, Vector3 dir) : base(id, pos, dir)
        {
            PlayerID = playerID;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);

            packetWriter.Write(PlayerID);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);

            PlayerID = packetReader.ReadByte();
        }
    }

    /// <summary>
    /// Projectile spawn built on the actor spawn layout. It adds the attack hash and a list of game
    /// objects to ignore.
    /// </summary>
    public class ProjectileSpawnedExtraInfo : ActorSpawnedExtraInfo
    {
        public new const byte TYPE_ID = 11;

        public override byte ExtraInfoType => TYPE_ID;

        public ProjectileAttackStats Attack = null;
        public GameObject2d[] ObjectsToIgnore;

        public ProjectileSpawnedExtraInfo()
        { }

        public ProjectileSpawnedExtraInfo(Guid id, ProjectileAttackStats attack, Vector3 pos,
            Vector3 dir, GameObject2d[] objectsToIgnore, int userdata) : base(id, pos, dir, userdata)
        {
            Attack = attack;
            ObjectsToIgnore = objectsToIgnore;
        }

        /// <summary>
        /// Unlike the other subclasses, this one writes its own fields first and the inherited
        /// actor fields last. ReadPacket follows the same order, and the two methods must change
        /// together.
        /// </summary>
        public override void WritePacket(BinaryWriter packetWriter)
        {
            int attackHash = Attack?.Name.GetDeterministicHashCode() ?? 0;
            packetWriter.Write(attackHash);

            // A null list and an empty list both go out as a count of 0, followed by no
            // references.
            if (ObjectsToIgnore == null || ObjectsToIgnore.Length == 0)
            {
                packetWriter.Write(0);
            }
            else
            {
                packetWriter.Write(ObjectsToIgnore.Length);
                foreach (var go in ObjectsToIgnore)
                {
                    packetWriter.WriteGORef(go);
                }
            }


            base.WritePacket(packetWriter);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            var attackHash = packetReader.ReadInt32();
            Attack = (ProjectileAttackStats)AttackList.Singleton.GetAttack(attackHash);

            int ignoreLength = packetReader.ReadInt32();
            // With a count of 0, ObjectsToIgnore is not assigned. A fresh instance keeps null, and
            // a reused instance keeps its earlier array.
            if (ignoreLength > 0)
            {
                var objs = new global::System.Collections.Generic.List<GameObject2d>();
                for (int i = 0; i < ignoreLength; ++i)
                {
                    var go = packetReader.ReadGORef();
                    // References that resolve to null on this side are dropped, so ObjectsToIgnore
                    // can be shorter than the sent count. For example, 3 references with one
                    // unknown locally give an array of 2. Every counted reference is still read,
                    // so the stream stays in step.
                    if (go != null)
                    {
                        objs.Add(go);
                    }
                }
                ObjectsToIgnore = objs.ToArray();
            }

            base.ReadPacket(packetReader);
        }
    }

    /// <summary>
    /// Standalone projectile spawn that carries acceleration, speed and maximum speed instead of a
    /// direction. Its layout is attack hash, position, acceleration, speed, max speed, Guid and
    /// Userdata, then the ignore list in the same count-and-references form as
    /// ProjectileSpawnedExtraInfo.
    /// </summary>
    public class ProjectileSpawnedExExtraInfo : NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 12;

        public override byte ExtraInfoType => TYPE_ID;

        public ProjectileAttackStats Attack = null;
        public Vector3 Position = new Vector3();
        public Vector3 Acceleration = new Vector3();
        public Vector3 Speed = new Vector3();
        public Vector3 MaxSpeed = new Vector3();
        public GameObject2d[] ObjectsToIgnore;
        public Guid ID;

        public int Userdata;

        public ProjectileSpawnedExExtraInfo()
        { }

        public ProjectileSpawnedExExtraInfo(Guid id, ProjectileAttackStats attack, Vector3 pos,
                Vector3 accel, Vector3 speed, Vector3 maxSpeed, GameObject2d[] objectsToIgnore, int userdata)
        {
            Attack = attack;
            Position = pos;
            Acceleration = accel;
            Speed = speed;
            MaxSpeed = maxSpeed;
            ID = id;
            ObjectsToIgnore = objectsToIgnore;
            Userdata = userdata;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            int attackHash = Attack?.Name.GetDeterministicHashCode() ?? 0;
            packetWriter.Write(attackHash);
            packetWriter.Write(Position);
            packetWriter.Write(Acceleration);
            packetWriter.Write(Speed);
            packetWriter.Write(MaxSpeed);
            packetWriter.Write(ID);
            packetWriter.Write(Userdata);

            if (ObjectsToIgnore == null || ObjectsToIgnore.Length == 0)
            {
                packetWriter.Write(0);
            }
            else
            {
                packetWriter.Write(ObjectsToIgnore.Length);
                foreach (var go in ObjectsToIgnore)
                {
                    packetWriter.WriteGORef(go);
                }
            }
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            var attackHash = packetReader.ReadInt32();
            Attack = (ProjectileAttackStats)AttackList.Singleton.GetAttack(attackHash);
            Position = packetReader.ReadVector3();
            Acceleration = packetReader.ReadVector3();
            Speed = packetReader.ReadVector3();
            MaxSpeed = packetReader.ReadVector3();
            ID = packetReader.ReadGuid();
            Userdata = packetReader.ReadInt32();

            // Same rules as the other projectile payload. A count of 0 leaves ObjectsToIgnore
            // untouched, and references that do not resolve are skipped but still read.
            int ignoreLength = packetReader.ReadInt32();
            if (ignoreLength > 0)
            {
                var objs = new global::System.Collections.Generic.List<GameObject2d>();
                for (int i = 0; i < ignoreLength; ++i)
                {
                    var go = packetReader.ReadGORef();
                    if (go != null)
                    {
                        objs.Add(go);
                    }
                }
                ObjectsToIgnore = objs.ToArray();
            }
        }
    }

    /// <summary>
    /// Two-byte payload: the spawn-side flag, then the pattern number. Neither value is
    /// range-checked here.
    /// </summary>
    public class RatKingStartPiedPierStampedeExtraInfo : NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 14;

        public override byte ExtraInfoType => TYPE_ID;

        public bool SpawnLeft;
        public byte Pattern;

        public RatKingStartPiedPierStampedeExtraInfo()
        { }

        public RatKingStartPiedPierStampedeExtraInfo(bool spawnLeft, byte pattern)
        {
            SpawnLeft = spawnLeft;
            Pattern = pattern;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            packetWriter.Write(SpawnLeft);
            packetWriter.Write(Pattern);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            SpawnLeft = packetReader.ReadBoolean();
            Pattern = packetReader.ReadByte();
        }
    }

    /// <summary>
    /// Boss HUD payload: the message kind as one byte, then the boss name's localisation ID, the
    /// health ratio and the rank.
    /// </summary>
    public class BossHUDMessageExtraInfo : NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 15;

        public override byte ExtraInfoType => TYPE_ID;

        public BossMessageType MsgType = 0;
        public LocID Name;
        public float HealthRatio;
        public byte Rank = 0;

        public BossHUDMessageExtraInfo()
        { }

        public BossHUDMessageExtraInfo(BossMessageType msgType, LocID name, float healthRatio, byte rank = 0)
        {
            MsgType = msgType;
            Name = name;
            HealthRatio = healthRatio;
            Rank = rank;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            packetWriter.Write((byte)MsgType);
            // ReadPacket reads this field back with ReadString and rebuilds the LocID from it, so
            // both sides must stay in step on this encoding.
            packetWriter.Write(Name.ID);
            packetWriter.Write(HealthRatio);
            packetWriter.Write(Rank);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            // MsgType travels as a single byte, so only enum values 0 to 255 survive the round
            // trip.
            MsgType = (BossMessageType)packetReader.ReadByte();
            Name = new LocID(packetReader.ReadString());
            HealthRatio = packetReader.ReadSingle();
            Rank = packetReader.ReadByte();
        }
    }

    /// <summary>
    /// End-of-level statistics payload. Per-player KO data is indexed by player slot and sized from
    /// EngineSettings MaxPlayers. Sender and receiver must use the same MaxPlayers, or the
    /// fixed-size tail of the packet is misread.
    /// </summary>
    public class LevelCompletedExtraInfo : NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 16;

        /// <summary>
        /// Marks a player slot that has no KO count; the same slot's character ID is then 255.
        /// </summary>
        public const int INVALID_KO_COUNT = -1;

        public override byte ExtraInfoType => TYPE_ID;

        public AwardType AwardType = AwardType.Count;
        /// <summary>
        /// Stays 255 until a winner's player ID is set.
        /// </summary>
        public byte AwardWinnerPlayerID = 255; //PlayerID

        public float TimeInStage = 0;

        public int TotalHitCount = 0;

        public int LongestHitStreak = 0;
        public byte[] LongestHitStreakWinners;

        public int[] TotalKOs;
        public byte[] TotalKOCharacterID;

        /// <summary>
        /// Sizes both per-player arrays to MaxPlayers and fills them with the empty markers, so any
        /// slot left unset goes out as -1 and 255.
        /// </summary>
        public LevelCompletedExtraInfo()
        {
            TotalKOs = new int[EngineSettings.Singleton.MaxPlayers];
            TotalKOCharacterID = new byte[EngineSettings.Singleton.MaxPlayers];

            for (int i = 0; i < TotalKOs.Length; ++i)
            {
                TotalKOs[i] = INVALID_KO_COUNT;
                TotalKOCharacterID[i] = 255;
            }
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            packetWriter.Write(TimeInStage);
            packetWriter.Write((byte)AwardType);
            packetWriter.Write(AwardWinnerPlayerID);
            packetWriter.Write(TotalHitCount);
            packetWriter.Write(LongestHitStreak);

            // A null winner list goes out as count 0, and the reader turns 0 back into null rather
            // than an empty array.
            int longestHitStreakWinners = LongestHitStreakWinners == null ? 0 : LongestHitStreakWinners.Length;
            packetWriter.Write(longestHitStreakWinners);
            for(int i = 0; i < longestHitStreakWinners; ++i)
            {
                packetWriter.Write(LongestHitStreakWinners[i]);
            }

            // Fixed tail of MaxPlayers pairs, each an int KO count and a byte character ID, with
            // no count written before it. Example: with 4 players this is 4 × (4 + 1) = 20 bytes.
            for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; ++i)
            {
                packetWriter.Write(TotalKOs[i]);
                packetWriter.Write(TotalKOCharacterID[i]);
            }
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            TimeInStage = packetReader.ReadSingle();
            AwardType = (AwardType)packetReader.ReadByte();
            AwardWinnerPlayerID = packetReader.ReadByte();
            TotalHitCount = packetReader.ReadInt32();
            LongestHitStreak = packetReader.ReadInt32();

            int longestHitStreakWinners = packetReader.ReadInt32();
            var winners = new global::System.Collections.Generic.List<byte>();

            for (int i = 0; i < longestHitStreakWinners; ++i)
            {
                winners.Add(packetReader.ReadByte());
            }
            LongestHitStreakWinners = longestHitStreakWinners > 0 ? winners.ToArray() : null;

            // Writes into the arrays made by the constructor, so each must still have MaxPlayers
            // entries.
            for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; ++i)
            {
                TotalKOs[i] = packetReader.ReadInt32();
                TotalKOCharacterID[i] = packetReader.ReadByte();
            }
        }
    }

    /// <summary>
    /// Vector2 position from the base, then one flag for horizontal mirroring.
    /// </summary>
    public class ChromeDomeFPSPunchExtraInfo : Vector2NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 17;

        public override byte ExtraInfoType => TYPE_ID;

        public bool HorizontalFlip;

        public ChromeDomeFPSPunchExtraInfo()
        { }

        public ChromeDomeFPSPunchExtraInfo(Vector2 pos, bool flip) : base(pos)
        {
            HorizontalFlip = flip;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);

            packetWriter.Write(HorizontalFlip);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);
            HorizontalFlip = packetReader.ReadBoolean();
        }
    }

    /// <summary>
    /// Payload for a flying-kick hit: the target game object from the base, then an AttackResult
    /// that writes itself.
    /// </summary>
    public class SuperFlyingKickHitExtraInfo : GameObjectNetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 18;

        public override byte ExtraInfoType => TYPE_ID;

        public AttackResult Result;

        public SuperFlyingKickHitExtraInfo()
        { }

        public SuperFlyingKickHitExtraInfo(GameObject2d gameObject, AttackResult attackResult) : base(gameObject)
        {
            Result = attackResult;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);
            // Result is written by its own WritePacket and rebuilt by AttackResult.Create, so
            // Create must read exactly the bytes written here.
            Result.WritePacket(packetWriter);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);
            Result = AttackResult.Create(packetReader);
        }
    }

    /// <summary>
    /// Adds no fields and no TYPE_ID. It therefore reports 18 through the inherited ExtraInfoType,
    /// and CreateExtraInfo rebuilds it on the receiving side as a SuperFlyingKickHitExtraInfo.
    /// </summary>
    public class SuperDiveKickHitExtraInfo : SuperFlyingKickHitExtraInfo
    {
        public SuperDiveKickHitExtraInfo() : base() { }

        public SuperDiveKickHitExtraInfo(GameObject2d gameObject, AttackResult attackResult) : base(gameObject, attackResult) { }
    }

    /// <summary>
    /// Payload for a cheer-up heal: the target game object and the HP to give.
    /// </summary>
    public class CheeredUpExtraInfo : GameObjectNetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 19;

        public override byte ExtraInfoType => TYPE_ID;

		public int HPToGive;

        public CheeredUpExtraInfo()
        { }

        public CheeredUpExtraInfo(GameObject2d gameObject, int hpToGive) : base(gameObject)
        {
            HPToGive = hpToGive;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);
			// HPToGive goes out as a single byte, so it is asserted to be in 0 to 254 before the
			// cast. A value of 300, for example, fails the check.
			global::Paris.System.Utilities.Assert.Throw(HPToGive >= 0 && HPToGive < 255, $"HPToGive is bad: {HPToGive}");
			packetWriter.Write((byte)HPToGive);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);
			// A byte reads back as 0 to 255, and the sender's assert keeps the value below 255.
			HPToGive = packetReader.ReadByte();
        }
    }

    /// <summary>
    /// Tornado payload: the base position, then the angle, a boolean direction flag and the
    /// duration, in that order.
    /// </summary>
    public class KrangTornadoExtraInfo : Vector2NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 20;

        public override byte ExtraInfoType => TYPE_ID;

        public float Angle;
        public bool Direction;

        public float Duration;

        public KrangTornadoExtraInfo()
        { }

        public KrangTornadoExtraInfo(Vector2 pos, float angle, bool direction, float duration) : base(pos)
        {
            Angle = angle;
            Direction = direction;
            Duration = duration;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);
            packetWriter.Write(Angle);
            packetWriter.Write(Direction);
            packetWriter.Write(Duration);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);
            Angle = packetReader.ReadSingle();
            Direction = packetReader.ReadBoolean();
            Duration = packetReader.ReadSingle();
        }
    }

    /// <summary>
    /// Pounce payload: the base position plus one speed value.
    /// </summary>
    public class MouserModel3PounceExtraInfo : Vector2NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 21;

        public override byte ExtraInfoType => TYPE_ID;

        public float Speed;

        public MouserModel3PounceExtraInfo()
        { }

        public MouserModel3PounceExtraInfo(Vector2 pos, float speed) : base(pos)
        {
            Speed = speed;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            base.WritePacket(packetWriter);
            packetWriter.Write(Speed);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);
            Speed = packetReader.ReadSingle();
        }
    }

    /// <summary>
    /// Payload holding one delay per player for leaving a room.
    /// </summary>
    public class RoomExitExtraInfo : NetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 22;

        public override byte ExtraInfoType => TYPE_ID;

        public float[] PlayerDelays;

        public RoomExitExtraInfo()
        { }

        /// <summary>
        /// Builds one delay per player slot from a MersenneTwister seeded with randomSeed, so every
        /// call with the same seed produces the same array. The array has at least one entry: with
        /// MaxPlayers 0 it still returns one value.
        /// </summary>
        public static float[] GeneratePlayerDelays(int randomSeed)
        {
            MersenneTwister randGen = new MersenneTwister(randomSeed);

            float[] playerDelays = new float[Math.Max(EngineSettings.Singleton.MaxPlayers, 1)];
            for (int i = 0; i < playerDelays.Length; ++i)
            {
                playerDelays[i] = (float)ParisMath.GetRandom(randGen);
            }

            return playerDelays;
        }

        public RoomExitExtraInfo(float[] playerDelays)
        {
            PlayerDelays = playerDelays;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            // Length-prefixed float list. Null is sent as 0, and ReadPacket maps 0 back to null,
            // so an empty array and null arrive the same way.
            packetWriter.Write(PlayerDelays == null ? 0 : PlayerDelays.Length);
            if (PlayerDelays != null)
            {
                for (int i = 0; i < PlayerDelays.Length; ++i)
                {
                    packetWriter.Write(PlayerDelays[i]);
                }
            }
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            int playerDelaysLength = packetReader.ReadInt32();
            if (playerDelaysLength > 0)
            {
                var delays = new global::System.Collections.Generic.List<float>();
                for (int i = 0; i < playerDelaysLength; ++i)
                {
                    delays.Add(packetReader.ReadSingle());
                }
                PlayerDelays = delays.ToArray();
            }
            else
            {
                PlayerDelays = null;
            }
        }
    }

    /// <summary>
    /// Kill payload for a character, with one flag after the base game-object data.
    /// </summary>
    public class CharacterKillExtraInfo : GameObjectNetworkMessageExtraInfo
    {
        public const byte TYPE_ID = 23;

        public override byte ExtraInfoType => TYPE_ID;

		public bool CanBeExplodingEnemy;

		public CharacterKillExtraInfo()
		{ }

		public CharacterKillExtraInfo(GameObject2d gameObject, bool canBeExplodingEnemy) : base(gameObject)
		{
			CanBeExplodingEnemy = canBeExplodingEnemy;
		}


		public override void WritePacket(BinaryWriter packetWriter)
		{
			base.WritePacket(packetWriter);

			packetWriter.Write(CanBeExplodingEnemy);
		}

		public override void ReadPacket(BinaryReader packetReader)
		{
			base.ReadPacket(packetReader);
            CanBeExplodingEnemy = packetReader.ReadBoolean();
		}
	}

	/// <summary>
	/// Start-of-wave payload for survival mode: wave ID, spawn positions, the spawn portal object,
	/// the background group name, and whether a new dimension starts.
	/// </summary>
	public class SurvivalWaveStartExtraInfo : NetworkMessageExtraInfo
	{
		public string BackgroundGroupName = "";
		public string  WaveID;
		public Vector3[] SpawnPositions;
		public SurvivalSpawnPortal SpawnPortal;
		public bool IsNewDimension;

		public SurvivalWaveStartExtraInfo()
		{ }

		public SurvivalWaveStartExtraInfo(string waveID, Vector3[] spawnPositions, SurvivalSpawnPortal spawnPortal, string backgroundGroupName, bool isNewDimension)
		{
			WaveID = waveID;
			SpawnPositions = spawnPositions;
			SpawnPortal = spawnPortal;
			BackgroundGroupName = backgroundGroupName;
			IsNewDimension = isNewDimension;
        }

        public const byte TYPE_ID = 24;
        public override byte ExtraInfoType => TYPE_ID;

        public override void WritePacket(BinaryWriter packetWriter)
        {
            // BinaryWriter.Write(string) throws on null, so WaveID and BackgroundGroupName must be
            // set before sending. BackgroundGroupName defaults to an empty string, but WaveID has
            // no default.
            packetWriter.Write(WaveID);


			// Writes the count, then the positions; null and empty both go out as 0.
			packetWriter.Write(SpawnPositions== null ? 0 : SpawnPositions.Length);
            if (SpawnPositions != null)
            {
                foreach (var it in SpawnPositions)
                {
                    packetWriter.Write(it);
                }
            }

			packetWriter.WriteGORef(SpawnPortal);
			packetWriter.Write(BackgroundGroupName);

			packetWriter.Write(IsNewDimension);
		}

        public override void ReadPacket(BinaryReader packetReader)
        {
			WaveID = packetReader.ReadString();

			int spawnPositionsLength = packetReader.ReadInt32();
            // Cleared first so a reused instance does not keep old positions; a count of 0 arrives
            // as null.
            SpawnPositions = null;
            if (spawnPositionsLength > 0)
            {
                var positions = new global::System.Collections.Generic.List<Vector3>();
                for (int i = 0; i < spawnPositionsLength; ++i)
                {
                    positions.Add(packetReader.ReadVector3());
                }
                SpawnPositions = positions.ToArray();
            }
            // The reference is cast to SurvivalSpawnPortal, so the sender must have written an
            // object of that type, or a reference that reads back as null.
            SpawnPortal = (SurvivalSpawnPortal)packetReader.ReadGORef();
			BackgroundGroupName = packetReader.ReadString();

			IsNewDimension = packetReader.ReadBoolean();
		}
    }
}
