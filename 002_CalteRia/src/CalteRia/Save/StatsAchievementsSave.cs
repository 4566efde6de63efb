using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using CalteRia.System;
using CalteRia.System.Achievements;

namespace CalteRia.Save {
	/// <summary>
	/// A save that carries the stats (one per StatsManager entry, in its order) and the lock state
	/// of every achievement, by achievement ID.
	/// </summary>
	[Serializable]
	public class StatsAchievementsSave : SaveBase {
		/// <summary>
		/// Up to this save version the stats were stored inside the game's own data, which reads
		/// them itself with ReadStats; later versions keep them here, after the base fields.
		/// </summary>
		protected const int LAST_VERSION_WITH_STATS_IN_GAME_DATA = 6;

		[XmlIgnore]
		public List<Stat> Stats {
			get;
			private set;
		}

		/// <summary>
		/// Null until InitAchievements has run.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, LockState> AchievementLockState {
			get;
			private set;
		}

		/// <summary>
		/// Set when lock states were loaded: the achievement manager then checks each unlocked one
		/// against the platform again, and clears the flag.
		/// </summary>
		[XmlIgnore]
		public bool ValidateAchievements {
			get;
			set;
		}

		[XmlIgnore]
		public virtual bool StatsAndAchievementEnabled => true;

		public StatsAchievementsSave() {
			Stats = StatsManagerBase.Singleton.GenerateStatList();
		}

		/// <summary>
		/// Gives every achievement of the manager a lock state. States already held are kept, new
		/// ones start Locked.
		/// </summary>
		public void InitAchievements() {
			if (AchievementLockState == null) {
				AchievementLockState = new Dictionary<string, LockState>();
			}
			foreach (AchievementInfo achievement in AchievementManagerBase.Singleton.Achievements) {
				if (!AchievementLockState.ContainsKey(achievement.ID)) {
					AchievementLockState.Add(achievement.ID, LockState.Locked);
				}
			}
		}

		public override void Reset() {
			base.Reset();
			foreach (Stat stat in Stats) {
				stat.Reset();
			}
			if (AchievementLockState != null) {
				foreach (string id in new List<string>(AchievementLockState.Keys)) {
					AchievementLockState[id] = LockState.Locked;
				}
			}
		}

		public override void Write(BinaryWriter writer) {
			base.Write(writer);
			WriteStatsAndAchievements(writer);
		}

		public override bool Read(BinaryReader reader, int version) {
			if (!base.Read(reader, version)) {
				return false;
			}
			if (version > LAST_VERSION_WITH_STATS_IN_GAME_DATA) {
				ReadStats(reader, version);
				ReadAchievements(reader);
			}
			return true;
		}

		public override void WritePacket(BinaryWriter writer, PlayerInfo playerInfo) {
			base.WritePacket(writer, playerInfo);
			WriteStatsAndAchievements(writer);
		}

		public override void ReadPacket(BinaryReader reader) {
			base.ReadPacket(reader);
			ReadStats(reader, int.MaxValue);
			ReadAchievements(reader);
		}

		/// <summary>
		/// Stat count and stats, then lock state count and, per achievement, its ID and a state byte.
		/// </summary>
		private void WriteStatsAndAchievements(BinaryWriter writer) {
			writer.Write(Stats.Count);
			foreach (Stat stat in Stats) {
				stat.Save(writer);
			}

			int lockCount = AchievementLockState == null ? 0 : AchievementLockState.Count;
			writer.Write(lockCount);
			if (AchievementLockState != null) {
				foreach (KeyValuePair<string, LockState> state in AchievementLockState) {
					writer.Write(state.Key);
					writer.Write((byte)state.Value);
				}
			}
		}

		/// <summary>
		/// Reads what the stat part of Write wrote: the count, then each stat. Stats beyond the
		/// ones the manager knows are read and dropped.
		/// </summary>
		protected void ReadStats(BinaryReader reader, int version) {
			int statCount = reader.ReadInt32();
			for (int i = 0; i < statCount; i++) {
				Stat stat = i < Stats.Count ? Stats[i] : new Stat("", StatType.Float);
				stat.Load(reader, version);
			}
		}

		/// <summary>
		/// Lock states are kept as read and then completed by InitAchievements.
		/// </summary>
		private void ReadAchievements(BinaryReader reader) {
			int lockCount = reader.ReadInt32();
			Dictionary<string, LockState> lockStates = new Dictionary<string, LockState>(lockCount);
			for (int i = 0; i < lockCount; i++) {
				string id = reader.ReadString();
				lockStates[id] = (LockState)reader.ReadByte();
			}
			AchievementLockState = lockStates;
			InitAchievements();
			ValidateAchievements = true;
		}
	}
}
