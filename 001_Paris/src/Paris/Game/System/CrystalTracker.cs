using Paris;
using CalteRia;
using Microsoft.Xna.Framework;

namespace Paris.Game.System
{
	// Just a quick data structure to see how many crystals were gained
	// Store the starting crystals
	public class CrystalTracker
	{
		public GamePlayerInfo PlayerInfo { get; private set; }
		public int[] StartingCrystals { get; private set; } = new int[6];
		/// <summary>
		/// Snapshots all six survival crystal counts; later changes to the player aren't reflected.
		/// </summary>
		public CrystalTracker(GamePlayerInfo playerInfo)
		{
			PlayerInfo = playerInfo;
			for(int i=0; i<6; ++i)
			{
				StartingCrystals[i] = playerInfo.GetSurvivalCrystals(i);
			}
		}

		/// <summary>
		/// Sums the starting snapshot, not current counts.
		/// </summary>
		public int GetCrystalTotal()
		{
			var total = 0;
			for(int i=0; i<6; ++i)
			{
				total += StartingCrystals[i];
			}
			return total;
		}
	}
}
