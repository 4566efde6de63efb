/*
 * Runs one scrolling background layer at run time. Reset copies the layer settings into mutable
 * state and lays out the first sprites. Tick moves the layer by the controller's scroll speed
 * scaled by the parallax factor, retires sprites that fell off the trailing edge and spawns new
 * strips ahead. Render draws the active sprites. Sprites live in a pool that is reused rather than
 * shrunk, and all positions are in layer space, with Position as the top-left corner of the
 * visible zone. _lastSpawnPosition tracks how far spawning has advanced, so strips are added one
 * spacing at a time. WritePacket and ReadPacket mirror each other field for field for game sync.
 */
using CalteRia.Graphics.Animations;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Data;
using System.Linq;
using Newtonsoft.Json;

namespace Paris.Game.Actor.Camera
{
	public class AutoScrollLayer
	{
		private AutoScrollController _controller;

		private AutoScrollLayerInfo _layerInfo;
		private AnimatedObject2dData _animationData;
		/// <summary>
		/// Origin of the most recently laid out tiles; SpawnIncomingSprites moves it by one spacing
		/// for each strip it adds.
		/// </summary>
		private Vector2 _lastSpawnPosition;
		private Vector2 _repeatLength;

		/// <summary>
		/// Pool of sprites. Inactive entries stay in the list, and SpawnSprite hands them out again
		/// before it allocates a new one.
		/// </summary>
		private List<AutoScrollSprite> _sprites = new List<AutoScrollSprite>();

		public AutoScrollLayerInfo LayerInfo => _layerInfo;
		public AutoScrollController Controller => _controller;

		public Vector2 RepeatDirection { get; set; }
		/// <summary>
		/// Tiling needs the config flag, a spacing other than (0,0) and a runtime direction other
		/// than (0,0); otherwise the layer shows a single sprite. RepeatActive is a separate
		/// runtime switch that decides whether tiling creates sprites with the normal animation.
		/// </summary>
		public bool RepeatEnabled => _layerInfo.RepeatEnabled && _layerInfo.RepeatSpacing != Vector2.Zero && RepeatDirection != Vector2.Zero;
		public bool RepeatActive { get; set; }
		public string Animation { get; set; }

		public bool TransitionActive { get; set; }
		public string TransitionAnimation { get; set; }

		public Vector2 InitialPosition { get; set; }
		public Vector2 SpawnOffset { get; set; }
		public Vector2 Position { get; set; }
		public bool Visible { get; set; }

		/// <summary>
		/// The game resolution placed at Position and truncated to whole pixels; Tick tests sprites
		/// against this rectangle.
		/// </summary>
		public Rectangle ParallaxScreenZone
		{
			get
			{
				Vector2 zonePosition = Position;
				Vector2 zoneSize = EngineSettings.Singleton.GameResolution;
				return new Rectangle((int)zonePosition.X,(int)zonePosition.Y,(int)zoneSize.X,(int)zoneSize.Y);
			}
		}

		public Vector2 RepeatLength => _repeatLength;

		public AutoScrollLayer(
			AutoScrollController controller,
			AutoScrollLayerInfo layerInfo)
		{
			_controller = controller;
			_layerInfo = layerInfo;
		}

		public void Init()
		{
			_animationData = AnimatedObject2dData.Load(_layerInfo.AnimationSetPath);
		}

		/// <summary>
		/// Releases every pooled sprite and the animation data. _animationData is dereferenced
		/// here, so Init must have run first.
		/// </summary>
		public void Uninit()
		{
			_controller = null;
			_layerInfo = null;
			foreach (var s in _sprites)
			{
				s.Uninit();
			}
			_sprites.Clear();
			_animationData.Uninit();
			_animationData = null;
		}

		public void Reset()
		{
			Visible = _layerInfo.Visible;
			RepeatActive = _layerInfo.RepeatEnabled;
			RepeatDirection = _layerInfo.RepeatDirection;
			Animation = _layerInfo.Animation;
			TransitionAnimation = _layerInfo.TransitionAnimation;

			// Per axis, this takes the ceiling of resolution over spacing, adds one tile and
			// multiplies by the spacing, so the tiled area covers the screen with a tile to spare.
			// Example: resolution 320 and spacing 64 give 383 / 64 = 5, plus 1 is 6 tiles, or 384
			// pixels. Math.Max keeps the divisor at least 1, and a spacing of 0 yields a length of
			// 0.
			_repeatLength = new Vector2(
				((int)(EngineSettings.Singleton.GameResolution.X + _layerInfo.RepeatSpacing.X - 1) / Math.Max((int)_layerInfo.RepeatSpacing.X, 1) + 1) * (int)_layerInfo.RepeatSpacing.X,
				((int)(EngineSettings.Singleton.GameResolution.Y + _layerInfo.RepeatSpacing.Y - 1) / Math.Max((int)_layerInfo.RepeatSpacing.Y, 1) + 1) * (int)_layerInfo.RepeatSpacing.Y);

			SpawnOffset = _layerInfo.Offset;
			// The start follows the parallax: a controller at (1000, 0) with factor (0.5, 1) puts
			// the layer at (500, 0).
			InitialPosition = _controller.ScrollPosition * _layerInfo.ParallaxFactor;
			SetupInitialScroll();
		}

		/// <summary>
		/// Returns the first inactive pooled sprite or appends a new one; the caller must call
		/// Setup to activate it.
		/// </summary>
		private AutoScrollSprite SpawnSprite()
		{
			AutoScrollSprite newSprite = null;
			foreach (var scrollSprite in _sprites)
			{
				if (!scrollSprite.Active)
				{
					newSprite = scrollSprite;
					break;
				}
			}

			if (newSprite == null)
			{
				newSprite = new AutoScrollSprite(this);
				_sprites.Add(newSprite);
			}
			return newSprite;
		}

		public void SetupInitialScroll()
		{
			// A hidden layer keeps its old position and sprites.
			if (!Visible) return;

			Position = InitialPosition;

			Vector2 direction = RepeatDirection;
			Vector2 repeatAbsolute = ParisMath.Abs(_layerInfo.RepeatSpacing);
			// Starts the layout behind the screen edge the layer scrolls away from. With spacing
			// 64, direction +X gives -64 and direction -X gives +128, because the area then grows
			// toward negative X. A zero direction adds no offset.
			Vector2 initialSpawnOffset =
				new Vector2(
					(-Math.Sign(direction.X) * (direction.X < 0 ? 2 : 1) * repeatAbsolute.X),
					(-Math.Sign(direction.Y) * (direction.Y < 0 ? 2 : 1) * repeatAbsolute.Y)
				);
			Vector2 spawnOrigin = Position + SpawnOffset + initialSpawnOffset;


			// The flag is consumed by the next SpawnSpriteArea call, so a transition plays only in
			// the first layout after it is set.
			TransitionActive = !string.IsNullOrEmpty(TransitionAnimation);

			// Existing sprites are released, not reused, so the layout starts from an empty pool.
			foreach (var s in _sprites)
			{
				s.Uninit();
			}
			_sprites.Clear();
			if (!RepeatEnabled)
			{
				var newSprite = SpawnSprite();
				newSprite.Setup(spawnOrigin, Animation);
			}
			else
			{
				SpawnSpriteArea(spawnOrigin, RepeatLength);
			}
			_lastSpawnPosition = spawnOrigin;
		}

		/// <summary>
		/// Fills a grid from origin, stepping by the absolute spacing in the sign of
		/// RepeatDirection until size is covered on each axis; size 384 with spacing 64 gives 6
		/// columns. An axis with no direction or no spacing gets one row or column. While
		/// TransitionActive is set, TransitionAnimation is used for the first column of each row
		/// (horizontal axis) or for the first row (vertical axis). The other sprites use Animation
		/// and are created only when RepeatActive is set.
		/// </summary>
		private void SpawnSpriteArea(Vector2 origin, Vector2 size)
		{
			if (!RepeatActive && !TransitionActive) return;

			Vector2 half = ParisMath.Abs(_layerInfo.RepeatSpacing);
			Vector2 direction = RepeatDirection;
			Vector2 spawnPoint = origin;

			float repeatCountY = size.Y;
			bool useTransitionAnimationY = TransitionActive && _layerInfo.TransitionAxis == AutoScrollTransitionAxis.Vertical;
			while (repeatCountY > 0f)
			{
				Vector2 spawnPointX = spawnPoint;

				float repeatCountX = size.X;
				bool useTransitionAnimationX = TransitionActive && _layerInfo.TransitionAxis == AutoScrollTransitionAxis.Horizontal;
				while (repeatCountX > 0f)
				{
					if (useTransitionAnimationX || useTransitionAnimationY || RepeatActive)
					{
						var newSprite = SpawnSprite();
						string animationName = (useTransitionAnimationX || useTransitionAnimationY) ? TransitionAnimation : Animation;
						newSprite.Setup(spawnPointX, animationName);
					}

					if (direction.X == 0 || half.X == 0) break;
					spawnPointX += Math.Sign(direction.X) * half.X * Vector2.UnitX;
					repeatCountX -= half.X;
					useTransitionAnimationX = false;
				}

				if (RepeatDirection.Y == 0 || half.Y == 0) break;
				spawnPoint += Math.Sign(direction.Y) * half.Y * Vector2.UnitY;
				repeatCountY -= half.Y;
				useTransitionAnimationY = false;
			}

			// Consumes the transition, so later strips use only the normal animation.
			TransitionActive = false;
		}

		/// <summary>
		/// Adds strips ahead of the scroll. Each time Position has moved a full spacing past
		/// _lastSpawnPosition along a repeat axis, one strip, one spacing deep, is laid
		/// RepeatLength beyond it, and the marker advances one spacing. With spacing 64, marker 0
		/// and Position.X 130, strips are laid at 384 and 448 and the marker ends at 128. X is
		/// handled before Y, so Y strips use the updated X.
		/// </summary>
		public void SpawnIncomingSprites()
		{
			if (!RepeatEnabled) return;

			if (RepeatDirection.X > 0)
			{
				while (Position.X - _lastSpawnPosition.X >= _layerInfo.RepeatSpacing.X)
				{
					SpawnSpriteArea(new Vector2(_lastSpawnPosition.X + RepeatLength.X, _lastSpawnPosition.Y), new Vector2(_layerInfo.RepeatSpacing.X, RepeatLength.Y));
					_lastSpawnPosition.X += _layerInfo.RepeatSpacing.X;
				}
			}
			else if (RepeatDirection.X < 0)
			{
				while (_lastSpawnPosition.X - Position.X >= _layerInfo.RepeatSpacing.X)
				{
					SpawnSpriteArea(new Vector2(_lastSpawnPosition.X - RepeatLength.X, _lastSpawnPosition.Y), new Vector2(_layerInfo.RepeatSpacing.X, RepeatLength.Y));
					_lastSpawnPosition.X -= _layerInfo.RepeatSpacing.X;
				}
			}

			if (RepeatDirection.Y > 0)
			{
				while (Position.Y - _lastSpawnPosition.Y >= _layerInfo.RepeatSpacing.Y)
				{
					SpawnSpriteArea(new Vector2(_lastSpawnPosition.X, _lastSpawnPosition.Y + RepeatLength.Y), new Vector2(RepeatLength.X, _layerInfo.RepeatSpacing.Y));
					_lastSpawnPosition.Y += _layerInfo.RepeatSpacing.Y;
				}
			}
			else if (RepeatDirection.Y < 0)
			{
				while (_lastSpawnPosition.Y - Position.Y >= _layerInfo.RepeatSpacing.Y)
				{
					SpawnSpriteArea(new Vector2(_lastSpawnPosition.X, _lastSpawnPosition.Y - RepeatLength.Y), new Vector2(RepeatLength.X, _layerInfo.RepeatSpacing.Y));
					_lastSpawnPosition.Y -= _layerInfo.RepeatSpacing.Y;
				}
			}
		}

		/// <summary>
		/// Switches the active sprites to the current Animation at once instead of waiting for the
		/// next layout.
		/// </summary>
		public void ApplyAnimationImmediately()
		{
			foreach (var s in _sprites)
			{
				if (!s.Active)
					continue;

				s.Animator.CurrentAnimationName = Animation;
			}
		}

		public void Tick(float deltaTime)
		{
			// The zone is taken before this frame's movement, so culling uses the position at the
			// start of the tick.
			Rectangle zone = ParallaxScreenZone;

			// The scroll speed is scaled per axis by the parallax factor; a factor of 0 keeps the
			// layer fixed on that axis.
			Position += ParisMath.ToVector2(Controller.ScrollDisplacement.Speed) * LayerInfo.ParallaxFactor * deltaTime;
			foreach (var s in _sprites)
			{
				if (!s.Active)
					continue;

				s.Tick(deltaTime);
				Rectangle frameRect = s.Animator.GetCurrentFrameRect(false);
				Rectangle frameZone = ParisMath.OffsetExt(frameRect, s.Position);
				//if a sprite goes out of camera view, despawn
				if (!zone.Intersects(frameZone))
				{
					if (!RepeatEnabled)
					{
						// Without tiling, any sprite outside the zone is retired.
						s.Active = false;
					}
					else
					{
						// When tiling, only sprites that left on the trailing side are retired;
						// one beyond the leading edge is still waiting to scroll in.
						if ((RepeatDirection.X > 0 && frameZone.Right < zone.Left) ||
							(RepeatDirection.X < 0 && zone.Right < frameZone.Left) ||
							(RepeatDirection.Y > 0 && frameZone.Bottom < zone.Top) ||
							(RepeatDirection.Y < 0 && zone.Bottom < frameZone.Top))
							s.Active = false;
					}
				}
			}
			// Spawning runs after culling, so the sprites retired this tick can be reused for the
			// new strips.
			SpawnIncomingSprites();
		}

		/// <summary>
		/// The field order here must match ReadPacket exactly, and nothing is written unless
		/// forGameSync is set. The count includes inactive sprites, and each of those writes only
		/// its Active flag.
		/// </summary>
		public void WritePacket(BinaryWriter packetWriter, bool forGameSync)
		{
			if (forGameSync)
			{
				packetWriter.Write(Visible);
				NetworkHelper.Write(packetWriter, RepeatDirection);
				packetWriter.Write(RepeatActive);
				packetWriter.Write(Animation);
				packetWriter.Write(TransitionActive);
				packetWriter.Write(TransitionAnimation);
				NetworkHelper.Write(packetWriter, InitialPosition);
				NetworkHelper.Write(packetWriter, SpawnOffset);
				NetworkHelper.Write(packetWriter, Position);
				NetworkHelper.Write(packetWriter, _lastSpawnPosition);
				NetworkHelper.Write(packetWriter, _repeatLength);

				packetWriter.Write(_sprites.Count);
				foreach (var sprite in _sprites)
				{
					sprite.WritePacket(packetWriter, forGameSync);
				}
			}
		}

		public bool ReadPacket(BinaryReader packetReader, bool forGameSync)
		{
			if (forGameSync)
			{
				Visible = packetReader.ReadBoolean();
				RepeatDirection = NetworkHelper.ReadVector2(packetReader);
				RepeatActive = packetReader.ReadBoolean();
				Animation = packetReader.ReadString();
				TransitionActive = packetReader.ReadBoolean();
				TransitionAnimation = packetReader.ReadString();
				InitialPosition = NetworkHelper.ReadVector2(packetReader);
				SpawnOffset = NetworkHelper.ReadVector2(packetReader);
				Position = NetworkHelper.ReadVector2(packetReader);
				_lastSpawnPosition = NetworkHelper.ReadVector2(packetReader);
				_repeatLength = NetworkHelper.ReadVector2(packetReader);
				// Rejects a negative count and, on seekable streams, a count larger than the bytes
				// left, since each sprite takes at least one byte.
				int spriteCount = packetReader.ReadInt32();
				if (spriteCount < 0)
				{
					return false;
				}
				Stream packetStream = packetReader.BaseStream;
				if (packetStream.CanSeek && spriteCount > packetStream.Length - packetStream.Position)
				{
					return false;
				}
				// The pool is replaced with fresh sprites that read their own state. A false
				// return leaves the fields read so far with their new values.
				_sprites.Clear();
				for (int i = 0; i < spriteCount; ++i)
				{
					AutoScrollSprite s = new AutoScrollSprite(this);
					_sprites.Add(s);
					if (s == null)
					{
						return false;
					}
					if (!s.ReadPacket(packetReader, forGameSync))
					{
						return false;
					}
				}
			}

			return true;
		}

		public void Render()
		{
			if (Visible)
			{
				// All sprites of the layer draw at one shared priority taken from the layer
				// settings.
				float priority = _layerInfo.Priority.GetRenderPriority();


				foreach (var s in _sprites)
				{
					if (s.Active)
						s.Render(priority);
				}
			}
		}
	}
}
