/*
 * A survival portal that marks itself as a spawn portal on each Reset, after the base reset.
 */
using CalteRia;

namespace Paris.Game.Actor
{
	public class SurvivalSpawnPortal : SurvivalPortal
	{
		public override void Init()
		{
			base.Init();
		}

		public override void Reset()
		{
			base.Reset();
			// Set as spawn
			PortalType = global::Paris.Game.System.SurvivalPortalType.Spawn;
		}
	}
}
