/*
 * Compile-time damage timing constants and a collision list size; being const, their values are
 * copied into callers at compile time.
 */
using System;
using Paris.System;
using CalteRia;
using CalteRia.Context;

namespace CalteRia.Data
{
	public class GlobalEngineSettings
	{
		//
		// Damage.
		//
		public const Single AttackFreezeDuration = 0.100f;
		public const Single DamageTakerInvulnerabilityDuration = 1.00f;
		public const Single DamageTakerInvulnerabilityBlinkFrequency = 0.05f;
		public const Int32 VictimVulnerabilityBoxCollisionsDetectedSize = 8;
    }
}
