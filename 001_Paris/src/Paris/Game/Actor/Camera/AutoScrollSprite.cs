/*
 * One pooled tile of an auto-scroll layer. It owns an animator loaded from the layer's animation
 * set, is activated by Setup and converts its layer-space position to screen space when drawn.
 */
using CalteRia;
using CalteRia.Graphics.Animations;
using System.IO;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor.Camera
{
	public class AutoScrollSprite
	{
		private AutoScrollLayer _layer;
		private AnimatedObject2d _animator;

		/// <summary>
		/// Reads layer.LayerInfo, which AutoScrollLayer.Uninit clears, so sprites can only be built
		/// before the layer is uninitialized.
		/// </summary>
		public AutoScrollSprite(AutoScrollLayer layer)
		{
			_layer = layer;
			_animator = new AnimatedObject2d();
			_animator.AnimationSetPath = layer.LayerInfo.AnimationSetPath;
			_animator.Init();
			_animator.Reset();
		}

		public bool Active { get; set; }
		public Vector2 Position { get; set; }
		public AutoScrollLayer Layer => _layer;
		public AnimatedObject2d Animator => _animator;
		
		public void Uninit()
		{
			_layer = null;
			_animator.Uninit();
			_animator = null;
		}

		public void Setup(Vector2 position, string animationName)
		{
			Active = true;
			Position = position;
			_animator.TryGetAnimationByName(animationName, out int animationID);
			_animator.CurrentAnimationID = animationID;
		}


		public void Tick(float deltaTime)
		{
			_animator.Tick(deltaTime);
		}

		/// <summary>
		/// An inactive sprite writes only its Active flag, and ReadPacket reads the same layout
		/// back.
		/// </summary>
		public void WritePacket(BinaryWriter packetWriter, bool forGameSync)
		{
			if (forGameSync)
			{
				packetWriter.Write(Active);
				if (Active)
				{
					NetworkHelper.Write(packetWriter, Position);
					Animator.WritePacket(packetWriter);
				}
			}
		}

		public bool ReadPacket(BinaryReader packetReader, bool forGameSync)
		{
			if (forGameSync)
			{
				Active = packetReader.ReadBoolean();
				if (Active)
				{
					Position = NetworkHelper.ReadVector2(packetReader);
					Animator.ReadPacket(packetReader, false);
				}
			}

			return true;
		}

		public void Render(float priority)
		{
			// The position relative to the layer is floored to whole pixels, then shifted by the
			// controller's position: a sprite at 100.7 with the layer at 40 draws at 60 plus
			// Position2D.
			_animator.SetPosition(ParisMath.GetFloor(Position - Layer.Position) + Layer.Controller.Position2D);
			_animator.Render(priority);
		}
	}
}
