/*
 * Drives a looping tinted flash on an actor whose health is low, or, for a boss, whose death
 * stagger has begun. A subclass builds one shared static table of pulse animations from
 * GameSettings, indexed by a blink-rate value. Init must run before Tick so the table exists. Each
 * Tick, the owner's current rate selects an entry: a non-null entry starts or swaps the loop, and
 * a null entry stops a running blink. Flashes not taken from the table are left untouched.
 */
using CalteRia.Effects;
using CalteRia.Graphics;
using Paris.Game.Data;
using Paris.Game.Effects;

namespace Paris.Game.Actor
{
	public abstract class HealthBlink
	{
		protected IHealthBlink Owner { get; set; }

		/// <summary>
		/// Indexed by rate value, and a null entry means no blink. It is backed by a static field
		/// in each subclass, so every owner of the same subclass shares one table.
		/// </summary>
		protected abstract TintedFlashAnimation[] StaticAnimations { get; }

		public void Init()
		{
			GenerateAnimations();
		}

		/// <summary>
		/// Builds only while the table is still null, so the first owner to initialise creates it
		/// and later owners reuse it.
		/// </summary>
		public virtual void GenerateAnimations()
		{
			if (StaticAnimations == null)
			{
				InternalGenerateAnimations();
			}
		}

		protected abstract void InternalGenerateAnimations();

		public void Tick()
		{
			// Used directly as an index into StaticAnimations, so it must stay between 0 and Count
			// - 1 of the subclass's rate enum.
			int rate = Owner.CurrentHealthBlinkRate;
			if (StaticAnimations[rate] != null)
			{
				// Because && binds tighter than ||, this starts the loop when no flash runs, or
				// when a blink from this table runs but is not the one for the current rate. An
				// active flash from elsewhere blocks it.
				if (!Owner.TintedFlashEffect.Active || IsActive() && Owner.TintedFlashEffect.Animation != StaticAnimations[rate])
				{
					Owner.StartTintedFlashEffect(StaticAnimations[rate], TintedFlashFX.LoopType.Loop);
				}
			}
			else
            {
				// Stops only a flash that IsActive matches against the table, so an Off rate does
				// not cut a flash started by other code.
				if (StaticAnimations[rate] == null && Owner.TintedFlashEffect.Active && IsActive())
				{
					Owner.StopTintedFlashEffect();
				}
			}
		}

		protected abstract bool IsActive();
	}

	public class HealthBlinkPlayer : HealthBlink
	{
		private enum HealthBlinkRate
		{
			Off,
			Standard,
			Count
		}

		protected Player OwnerPlayer { get { return (Player)Owner; } set { Owner = value; } }

		protected override TintedFlashAnimation[] StaticAnimations { get => _animations; }

		protected static TintedFlashAnimation[] _animations = null;

		/// <summary>
		/// Off while the player lacks control or is celebrating. Otherwise Standard once HPRatio is
		/// at or below the setting: with a setting of 0.25, a ratio of 0.25 blinks and 0.26 does
		/// not.
		/// </summary>
		public int CurrentRate
		{
			get
			{
				if (!OwnerPlayer.HasControl || OwnerPlayer.IsInCelebrationState)
					return (int)HealthBlinkRate.Off;

				if (OwnerPlayer.HPRatio <= GameSettings.Singleton.PlayerHealthBlinkHPRatio)
					return (int)HealthBlinkRate.Standard;

				return (int)HealthBlinkRate.Off;
			}
		}

		public HealthBlinkPlayer(Player owner)
		{
			Owner = owner;
		}

		protected override void InternalGenerateAnimations()
		{
			_animations = new TintedFlashAnimation[(int)HealthBlinkRate.Count];

			for (HealthBlinkRate r = HealthBlinkRate.Off; r < HealthBlinkRate.Count; ++r)
			{
				// Index 0 (Off) is skipped and stays null, which Tick treats as a stop.
				if (r > 0)
				{
					float fadeInTime = 0;
					float fadeInHoldTime = 0;
					float fadeOutTime = 0;
					float fadeOutHoldTime = 0;

					switch (r)
					{
						case HealthBlinkRate.Standard:
							fadeInTime = GameSettings.Singleton.PlayerHealthBlinkFadeInDuration;
							fadeInHoldTime = GameSettings.Singleton.PlayerHealthBlinkFadeInHoldDuration;
							fadeOutTime = GameSettings.Singleton.PlayerHealthBlinkFadeOutDuration;
							fadeOutHoldTime = GameSettings.Singleton.PlayerHealthBlinkFadeOutHoldDuration;
							break;
					}

					// The Standard rate gets a pulse with fade-in, hold, fade-out and hold times
					// from the player settings.
					_animations[(int)r] = TintedFlashAnimation.CreatePulse(TintedFlashMode.Flash,
						GameSettings.Singleton.PlayerHealthBlinkColor,
						fadeInTime,
						fadeInHoldTime,
						fadeOutTime,
						fadeOutHoldTime,
						GameSettings.Singleton.PlayerHealthBlinkOpacityStepCount);
				}
			}
		}

		protected override bool IsActive()
		{
			for (HealthBlinkRate i = HealthBlinkRate.Standard; i < HealthBlinkRate.Count; ++i)
			{
				// Reference comparison, so only a flash started with an entry of this table counts
				// as a health blink.
				if (Owner.TintedFlashEffect.Active && Owner.TintedFlashEffect.Animation != null && Owner.TintedFlashEffect.Animation == _animations[(int)i])
					return true;
			}

			return false;
		}
	}

	public class HealthBlinkBoss : HealthBlink
	{
		private enum HealthBlinkRate
		{
			Off,
			Standard,
			Faster,
			Fastest,
			Count
		}

		protected Boss OwnerBoss { get { return (Boss)Owner; } set { Owner = value; } }

		protected override TintedFlashAnimation[] StaticAnimations { get => _animations; }

		protected static TintedFlashAnimation[] _animations = null;

		public int CurrentRate
		{
			get
			{
				// Order decides the result. A stagger forces Fastest before any HP check, and
				// Falling or PostWait force Off. The HP checks then run from the Fastest threshold
				// upward, and the first match wins: with thresholds 0.1, 0.25 and 0.5, a ratio of
				// 0.2 gives Faster.
				if (OwnerBoss.CurrentBossDeathState == (byte)Boss.BossDeathState.Staggering)
					return (int)HealthBlinkRate.Fastest;

				if (OwnerBoss.CurrentBossDeathState == (byte)Boss.BossDeathState.Falling || OwnerBoss.CurrentBossDeathState == (byte)Boss.BossDeathState.PostWait)
					return (int)HealthBlinkRate.Off;

				if (OwnerBoss.HPRatio <= GameSettings.Singleton.BossHealthBlinkFastestHPRatio)
					return (int)HealthBlinkRate.Fastest;

				if (OwnerBoss.HPRatio <= GameSettings.Singleton.BossHealthBlinkFasterHPRatio)
					return (int)HealthBlinkRate.Faster;

				if (OwnerBoss.HPRatio <= GameSettings.Singleton.BossHealthBlinkStandardHPRatio)
					return (int)HealthBlinkRate.Standard;

				return (int)HealthBlinkRate.Off;
			}
		}

		public HealthBlinkBoss(Boss owner)
		{
			Owner = owner;
		}

		protected override void InternalGenerateAnimations()
		{
			_animations = new TintedFlashAnimation[(int)HealthBlinkRate.Count];

			for (HealthBlinkRate r = HealthBlinkRate.Off; r < HealthBlinkRate.Count; ++r)
			{
				if (r > 0)
				{
					float fadeInTime = 0;
					float fadeOutTime = 0;

					switch(r)
					{
						case HealthBlinkRate.Standard:
							fadeInTime = GameSettings.Singleton.BossHealthBlinkStandardFadeInDuration;
							fadeOutTime = GameSettings.Singleton.BossHealthBlinkStandardFadeOutDuration;
							break;
						case HealthBlinkRate.Faster:
							fadeInTime = GameSettings.Singleton.BossHealthBlinkFasterFadeInDuration;
							fadeOutTime = GameSettings.Singleton.BossHealthBlinkFasterFadeOutDuration;
							break;
						case HealthBlinkRate.Fastest:
							fadeInTime = GameSettings.Singleton.BossHealthBlinkFastestFadeInDuration;
							fadeOutTime = GameSettings.Singleton.BossHealthBlinkFastestFadeOutDuration;
							break;
					}

					// Boss pulses have zero hold times, so only the two fade durations set each
					// rate's speed.
					_animations[(int)r] = TintedFlashAnimation.CreatePulse(TintedFlashMode.Flash,
						GameSettings.Singleton.BossHealthBlinkColor,
						fadeInTime,
						0,
						fadeOutTime,
						0,
						GameSettings.Singleton.BossHealthBlinkOpacityStepCount);
				}
			}
		}

		protected override bool IsActive()
		{
			for (HealthBlinkRate i = HealthBlinkRate.Standard; i < HealthBlinkRate.Count; ++i)
			{
				if (Owner.TintedFlashEffect.Active && Owner.TintedFlashEffect.Animation != null && Owner.TintedFlashEffect.Animation == _animations[(int)i])
					return true;
			}

			return false;
		}
	}
}
