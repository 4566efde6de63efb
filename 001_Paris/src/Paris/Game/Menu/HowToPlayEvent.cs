/*
 * Holds the settings for one how-to-play step as plain settable properties, with Type naming the
 * kind of step. Properties are grouped by Category names that match the first three EventType
 * members.
 */
using System.ComponentModel;
using CalteRia;

namespace Paris.Game.Menu
{
	[ParisSerializable]
	public class HowToPlayEvent
	{
		[Category("General")]
		public EventType Type
		{
			get;
			set;
		}

		[Category("General")]
		public int PlayerIndex
		{
			get;
			set;
		}

		[Category("PlayerInput")]
		public float PlayerInputDelay
		{
			get;
			set;
		}

		/// <summary>
		/// Starts as an empty string rather than null, unlike PlayerMovementTargetName, which stays
		/// null until set.
		/// </summary>
		[Category("PlayerInput")]
		public string PlayerInputAction
		{
			get;
			set;
		} = "";

		[Category("PlayerInput")]
		public float PlayerInputHoldDuration
		{
			get;
			set;
		}

		[Category("PlayerMovement")]
		public string PlayerMovementTargetName
		{
			get;
			set;
		}

		[Category("PlayerMovement")]
		public float PlayerMovementDelay
		{
			get;
			set;
		}

		[Category("PlayerMovement")]
		public float PlayerMovementStoppingDistance
		{
			get;
			set;
		}

		[Category("PlayerMovement")]
		public bool PlayerMovementStopOnGrab
		{
			get;
			set;
		}

		[Category("Wait")]
		public float WaitDuration
		{
			get;
			set;
		}

		[Category("Wait")]
		public bool WaitUntilHurt
		{
			get;
			set;
		}

		[Category("Wait")]
		public float WaitDramaticPauseDuration
		{
			get;
			set;
		}

		/// <summary>
		/// MagnetizeEnemies and PlayerAttackAlwaysHitEnable have no Category group of their own.
		/// </summary>
		public enum EventType
		{
			PlayerInput,
			PlayerMovement,
			Wait,
			MagnetizeEnemies,
			PlayerAttackAlwaysHitEnable
		}
	}
}
