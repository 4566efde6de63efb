/*
 * Spawns copies of one or more object groups from pools on a timer, first after an initial delay
 * and then repeatedly. Init treats the placed group members as templates: it switches them off and
 * sizes a pool per group. On the authoritative side, Tick keeps a list of live copies this spawner
 * created and spawns a whole wave only if it fits under a cap. Reset restarts the timer and the
 * wave count, and losing focus triggers it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.System.Networking;

namespace Paris.Game.Actor;

public class InstancedGroupSpawner : GameObject2d
{
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Groups To Spawn")]
	public List<GroupID> GroupsToSpawn { get; set; } = new List<GroupID>();
	
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Initial delay before spawning objects")]
	public float InitialSpawnDelay { get; set; }
	
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Delay between to repeated spawns")]
	public float RepeatSpawnDelay { get; set; }
	
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Number of extra times to repeat")]
	public int RepeatLimit { get; set; }
	
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Max limit of active instances at once. If above this, stop spawning.")]
	public int MaxActiveGroupLimit { get; set; } = 3;

	/// <summary>
	/// Spawned copies still owned by this spawner. They are pruned at the start of each
	/// authoritative Tick and counted against the cap.
	/// </summary>
	private List<GameObject2d> _activeInstances = new List<GameObject2d>();
	/// <summary>
	/// Reused buffer, cleared before each group spawns, that collects that group's new instances.
	/// </summary>
	private List<GameObject2d> _tempSpawnResults = new List<GameObject2d>();

	private int _validMemberCount;
	private int _maxActiveInstanceLimit;

	private float _spawnTimer;
	private int _spawnIteration;
	
	/// <summary>
	/// When connected, the host holds Authority. Other peers are autonomous proxies if local
	/// players are authoritative, otherwise simulated proxies. Offline, the base role applies.
	/// </summary>
	public override NetworkRole Role
	{
		get
		{
			if (NetworkManagerBase.Singleton.IsConnected)
			{
				if (EngineSettings.Singleton.LocalPlayersAuthoritative)
				{
					if (NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.Authority;
					}
				
					return NetworkRole.AutonomousProxy;
				}
				else
				{
					if (NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.Authority;
					}

					return NetworkRole.SimulatedProxy;
				}
			}
			
			return base.Role;
		}
	}

	/// <summary>
	/// Mirror of Role: the role the other side of the connection holds.
	/// </summary>
	public override NetworkRole RemoteRole
	{
		get
		{
			if (NetworkManagerBase.Singleton.IsConnected)
			{			
				if (EngineSettings.Singleton.LocalPlayersAuthoritative)
				{
					if (NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.AutonomousProxy;
					}
				
					return NetworkRole.Authority;
				}
				else
				{
					if (NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.SimulatedProxy;
					}
				
					return NetworkRole.Authority;
				}
			}
			
			return base.RemoteRole;
		}
	}

	public override void Init()
	{
		base.Init();

		if (!GameContextManager.Singleton.EditorMode)
		{
			_validMemberCount = GetCombinedGroupValidMemberCount();
			// Cap on live copies across all groups. For example, 4 valid members with
			// MaxActiveGroupLimit 3 gives 12, and a limit below 1 counts as 1.
			_maxActiveInstanceLimit = _validMemberCount * Math.Max(MaxActiveGroupLimit, 1);

			// cache up load data...
			foreach (var g in GroupsToSpawn)
			{
				var group = g.GetGroup();
				// Each group's pool is sized the same way, for its own valid member count.
				GameObjectPoolManager.Singleton.AddInstancedGroupPool(group, group.GetValidMemberCount() * Math.Max(MaxActiveGroupLimit, 1));

				foreach (var kvp in group.Members)
				{
					GameObject2d member = Scene2d.Active.Registry.Resolve(kvp.Key);
					if(member != null)
					{
						// The placed members act only as templates, so they are switched off now
						// and at start, leaving only spawned copies visible.
						member.StartActive = false;
						member.Active = false;
					}
				}
			}
		}
	}

	public override void Uninit()
	{
		base.Uninit();

		_activeInstances.Clear();
	}

	public override void Reset()
	{
		base.Reset();

		_activeInstances.Clear();
		// The first wave waits InitialSpawnDelay; later waves wait RepeatSpawnDelay.
		_spawnTimer = InitialSpawnDelay;
		_spawnIteration = 0;
	}

	public override void LoseFocus()
	{
		base.LoseFocus();
		
		Reset();
	}

	public int GetCombinedGroupValidMemberCount()
	{
		int count = 0;
		foreach (var g in GroupsToSpawn)
		{
			GameObjectGroup group = g.GetGroup();
			count += group.GetValidMemberCount();
		}

		return count;
	}

	public override string GetEditorTexture()
	{
		return "Editor\\Objects\\Trigger";
	}

	public override void Tick(float deltaTime)
	{
		if (HasAuthority)
		{
			// Walks backwards so RemoveAt skips nothing. Copies that were deactivated, or whose
			// Creator changed, stop counting toward the cap.
			for (int i = _activeInstances.Count - 1; i >= 0; --i)
			{
				GameObject2d instance = _activeInstances[i];
				if (!instance.Active || instance.Creator != this)
				{
					_activeInstances.RemoveAt(i);
				}
			}

			_spawnTimer -= deltaTime;
			if (_spawnTimer <= 0)
			{
				// After the first wave, repeats happen only when RepeatSpawnDelay is positive.
				if (_spawnIteration == 0 || RepeatSpawnDelay > 0)
				{
					// RepeatLimit 0 means no limit. Otherwise there are RepeatLimit + 1 waves in
					// total; for example, 2 allows iterations 0, 1 and 2.
					if (RepeatLimit == 0 || _spawnIteration < RepeatLimit + 1)
					{
						bool successfulIteration = false;
						// A whole wave must fit: with a cap of 12 and 4 members per wave, a wave
						// spawns only while 8 or fewer copies are alive.
						if (_activeInstances.Count + _validMemberCount <= _maxActiveInstanceLimit)
						{
							foreach (var g in GroupsToSpawn)
							{
								_tempSpawnResults.Clear();
								GameObjectPoolManager.Singleton.SpawnInstancedGroup(g, _tempSpawnResults, true, true);
								foreach (GameObject2d instance in _tempSpawnResults)
								{
									instance.Creator = this;
									_activeInstances.Add(instance);
								}
							}
							successfulIteration = true;
						}

						// The timer restarts even when the wave was blocked, and a blocked wave is
						// not counted, so it is retried after RepeatSpawnDelay.
						_spawnTimer = RepeatSpawnDelay;
						if (successfulIteration)
						{
							++_spawnIteration;
						}
					}
				}
			}
		}
	}
}
