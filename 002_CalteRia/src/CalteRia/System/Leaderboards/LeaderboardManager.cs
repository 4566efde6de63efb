/*
 * Leaderboard manager whose username and unique ID are always empty strings and which ignores
 * username writes, while reporting leaderboards as implemented.
 */
namespace CalteRia.System.Leaderboards
{
	public class LeaderboardManager : LeaderboardManagerBase
	{
		public override string Username
		{
			get { return DefaultUsername; }
			set { }
		}

		public override string DefaultUsername
		{
			get
			{
				return "";

			}
		}

		public override string UserUniqueID
		{
			get
			{
				return "";
			}
		}

		public override bool LeaderboardImplemented
		{
			get { return true; }
		}
	}
}
