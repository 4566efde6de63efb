/*
 * Runs a small sprite particle effect in which particles are plain positions, each drawn with the
 * StartAnimation frames of one shared animator. Tick moves all particles by Speed and drops those
 * that have left the screen in their direction of travel. While fewer than ParticleCount exist, it
 * spawns at most one new particle per tick at a random point of SpawnZone, spaced by
 * ParticleSpread seconds. Reset empties the list. Init needs AnimationSet assigned first, since
 * that setter creates the animator.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Paris;

namespace CalteRia.Cutscenes;

public class SimpleParticleFXCast : CutsceneCast
{
	private float _spawnTimer = 0f;

	private List<Vector3> _particles = new List<Vector3>();

	[Browsable(false)]
	[XmlIgnore]
	public AnimatedObject2d Animator { get; protected set; }

	[AnimationPath]
	public string AnimationSet
	{
		get
		{
			if (Animator == null)
			{
				return string.Empty;
			}
			return Animator.AnimationSetPath;
		}
		set
		{
			if (Animator == null)
			{
				Animator = new AnimatedObject2d();
			}
			Animator.AnimationSetPath = value;
		}
	}

	public AnimationID StartAnimation { get; set; } = new AnimationID();


	public int ParticleCount { get; set; } = 5;


	public float ParticleSpread { get; set; } = 0.02f;


	public Rectangle SpawnZone { get; set; } = new Rectangle(10, 10, 10, 10);


	public Vector3 Speed { get; set; } = Vector3.Zero;


	public override Vector3 Position { get; set; } = Vector3.Zero;


	public override bool IgnoreCutsceneSkippingOnGameSync => false;

	public override void Init()
	{
		base.Init();
		Animator.Init();
		StartAnimation.Source = Animator;
	}

	public override void Reset()
	{
		base.Reset();
		_particles.Clear();
		// Starting at a full interval delays the first particle by ParticleSpread seconds instead
		// of spawning it on the first tick.
		_spawnTimer = ParticleSpread;
		Animator.CurrentAnimationID = StartAnimation.GetAnimID();
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		if (!IsVisible)
		{
			return;
		}
		Vector3 movement = Speed * deltaTime;
		Rectangle currentFrameRect = Animator.GetCurrentFrameRect(true);
		// Iterates backwards so RemoveAt does not shift items not yet visited.
		for (int i = _particles.Count - 1; i >= 0; i--)
		{
			_particles[i] += movement;
			if (Speed.X > 0f)
			{
				// The exit test adds the current frame rectangle's offset to the particle
				// position. For example, moving right with frame X 0 and GameResolution.X 320
				// removes the particle once its X passes 320; moving left compares the frame's
				// right edge against 0.
				if (currentFrameRect.X + (int)_particles[i].X > EngineSettings.Singleton.GameResolution.X)
				{
					_particles.RemoveAt(i);
					continue;
				}
			}
			else if (Speed.X < 0.0 && currentFrameRect.Right + (int)_particles[i].X < 0)
			{
				_particles.RemoveAt(i);
				continue;
			}
			if (Speed.Y > 0f)
			{
				if (currentFrameRect.Y + (int)_particles[i].Y > EngineSettings.Singleton.GameResolution.Y)
				{
					_particles.RemoveAt(i);
				}
				continue;
			}
			if (Speed.Y < 0.0 && currentFrameRect.Bottom + (int)_particles[i].Y < 0)
			{
				_particles.RemoveAt(i);
			}
		}
		if (_particles.Count < ParticleCount)
		{
			// The spawn timer counts down only while the list is below the limit.
			_spawnTimer -= deltaTime;
			if (_spawnTimer <= 0f)
			{
				_spawnTimer = ParticleSpread;
				_particles.Add(ParisMath.GetRandom(SpawnZone).ToVector3());
			}
		}
	}

	public override void Render(Vector3 parentPosition, float renderPriority)
	{
		base.Render(parentPosition, renderPriority);
		foreach (Vector3 particle in _particles)
		{
			// All particles share Animator.CurrentFrameID and are drawn at their stored
			// coordinates.
			Animator.Render(particle.ToVector2(), renderPriority, StartAnimation.GetAnimID(), Animator.CurrentFrameID, 0, false, false, Color.White, null);
		}
	}

	public override void Read(BinaryReader reader)
	{
		base.Read(reader);
		AnimationSet = reader.ReadString();
		StartAnimation.ID = reader.ReadString();
		ParticleCount = reader.ReadInt32();
		ParticleSpread = reader.ReadSingle();
		SpawnZone = reader.ReadRectangle();
		Speed = reader.ReadVector3();
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(AnimationSet);
		writer.Write(StartAnimation.ID);
		writer.Write(ParticleCount);
		writer.Write(ParticleSpread);
		writer.Write(SpawnZone);
		writer.Write(Speed);
	}
}
