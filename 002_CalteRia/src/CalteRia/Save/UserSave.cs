using System;

namespace CalteRia.Save {
	/// <summary>
	/// The stats and achievements of the device's user, shared by every save slot. It exists only
	/// when there is more than one save slot; the game creates it once with Create.
	/// </summary>
	[Serializable]
	public class UserSave : StatsAchievementsSave {
		public static UserSave Singleton {
			get;
			private set;
		}

		/// <summary>
		/// Creates the game's UserSave type and makes it the Singleton.
		/// </summary>
		public static T Create<T>() where T : UserSave, new() {
			T save = new T();
			Singleton = save;
			return save;
		}

		public override string Filename {
			get { return "UserSave.dat"; }
		}
	}
}
