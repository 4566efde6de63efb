/*
 * Gives players the vehicle type set in VehicleStartingType when they spawn. It subscribes to
 * PlayerSpawned, finds the player from the message's info and assigns the type. Outside the
 * editor, Init loads the animation set listed for that vehicle. Reset turns off pit rendering for
 * the HoverCheapskatePlayer type.
 */
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game.System;
using Paris.System.Utilities;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class VehicleSpawner : GameObject2d
    {
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Vehicle to start with.")]
		public VehicleType VehicleStartingType { get; set; }

		public override string GetEditorTexture()
		{
			return "Editor\\Objects\\VehicleSpawn";
		}

		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();
			// Subscribes to PlayerSpawned, which ProcessMessage handles.
			LinkMessage((int)CalteRia.Messaging.MessageType.PlayerSpawned);
		}

		public override void Init()
		{
			base.Init();
			// Skipped in editor mode. A type missing from VEHICILE_ANIM_INFOS, or one with no
			// animation set, loads nothing.
			if (!ContextManager.Singleton.EditorMode && Character.VEHICILE_ANIM_INFOS.TryGetValue(VehicleStartingType, out Character.VehicleAnimationInfo animInfo))
			{
				if (animInfo != null && !string.IsNullOrEmpty(animInfo.AnimationSet))
				{
					AnimatedObject2dData animDataSwitch = AnimatedObject2dData.Load(animInfo.AnimationSet);
				}
			}
		}

		public override void Reset()
		{
			base.Reset();
			if (Scene2d.Active != null)
			{
				// Only this vehicle type changes pit rendering, and Reset never sets it back to
				// true.
				if (VehicleStartingType == VehicleType.HoverCheapskatePlayer)
					Scene2d.Active.Playfield.GOLayer.DisablePitRendering = true;
			}
		}

		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
			switch (messageType)
			{
				case (int)CalteRia.Messaging.MessageType.PlayerSpawned:
					// The hard cast requires a PlayerSpawnedExtraInfo; the null checks after each
					// assert skip the assignment if execution continues.
					PlayerSpawnedExtraInfo playerSpawnedExtraInfo = (PlayerSpawnedExtraInfo)param;
					Assert.Throw(playerSpawnedExtraInfo != null, "Null playerSpawnedExtraInfo");
					if (playerSpawnedExtraInfo != null)
					{
						// The player is looked up by the message's PlayerInfo and must be a
						// Player, or the cast throws.
						Player player = (Player)Scene2d.Active.GetPlayer(playerSpawnedExtraInfo.PlayerInfo);
						Assert.Throw(player != null, "Null player");
						if (player != null)
						{
							player.VehicleType = VehicleStartingType;
						}
					}
					break;
				default:
					break;
			}
		}
	}
}
