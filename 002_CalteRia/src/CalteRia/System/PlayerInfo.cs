using System;
using System.IO;
using Paris.System.Input;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Save;
using CalteRia.System.Networking;

namespace CalteRia.System
{
	/// <summary>
	/// One player of the session, local or remote: its ID, controller, save and network user.
	/// The game derives its per-player match state from it (PlayerManager.PlayerInfoType).
	/// </summary>
	public class PlayerInfo : IDisposable
	{
		private ParisInputType _inputType;

		/// <summary>
		/// Name of the context this player said it is ready in; null when not ready.
		/// </summary>
		private string _readyContext = null;

		public PlayerInfo(ParisInputType inputType, byte playerID, MainController controller, PlayerSave save)
		{
			_inputType = inputType;
			PlayerID = playerID;
			Controller = controller;
			Save = save;
		}

		public byte PlayerID { get; private set; }

		public MainController Controller { get; set; }

		public PlayerSave Save { get; set; }

		public NetworkUserInfo NetInfo { get; set; }

		/// <summary>
		/// Players of another peer come in through ParisInputType.Network; every other input is
		/// local.
		/// </summary>
		public bool IsLocalPlayer
		{
			get { return _inputType != ParisInputType.Network; }
		}

		public bool IsNetworkPlayer
		{
			get { return !IsLocalPlayer; }
		}

		/// <summary>
		/// Set when a network packet updated this player.
		/// </summary>
		public bool NetworkUpdated { get; set; }

		/// <summary>
		/// Set by StartGame, cleared by Reset and JoinNetworkGame.
		/// </summary>
		public bool StartedGame { get; set; }

		/// <summary>
		/// Ready in the context that is running now; readiness in an earlier context does not count.
		/// </summary>
		public bool Ready
		{
			get
			{
				return _readyContext != null && ContextManager.Singleton != null && _readyContext == ContextManager.Singleton.CurrentContextNameStripped;
			}
		}

		public virtual bool IsReadyForStartingCutscene
		{
			get { return StartedGame; }
		}

		/// <summary>
		/// Any player may spawn: a player without a hero has no actor template and is not spawned,
		/// and the how-to-play spawns its demo fighters before it starts their game.
		/// </summary>
		public virtual bool CanCurrentlySpawn
		{
			get { return true; }
		}

		public void SetReady(string contextName)
		{
			_readyContext = contextName;
		}

		public void ResetReady()
		{
			_readyContext = null;
		}

		public void ForcePlayerID(byte playerID)
		{
			PlayerID = playerID;
		}

		/// <summary>
		/// Moves a local player to another input device.
		/// </summary>
		public void Reassign(ParisInputType inputType, ulong handle)
		{
			if (!IsLocalPlayer || inputType == ParisInputType.Network)
			{
				return;
			}
			_inputType = inputType;
			Controller?.SetInputType(inputType, handle);
		}

		public virtual void Reset()
		{
			StartedGame = false;
			NetworkUpdated = false;
		}

		public virtual void StartGame()
		{
			StartedGame = true;
		}

		public virtual void StartLevel()
		{
		}

		/// <summary>
		/// Entering a network session: the local game in progress no longer counts.
		/// </summary>
		public virtual void JoinNetworkGame()
		{
			StartedGame = false;
		}

		/// <summary>
		/// No actor template by default: such a player is never spawned.
		/// </summary>
		public virtual string GetActorTemplate()
		{
			return "";
		}

		public virtual void Tick(float deltaTime)
		{
		}

		/// <summary>
		/// The app goes to the background: the local save is written, as the app may be closed
		/// from there.
		/// </summary>
		public virtual void SentToBackground()
		{
			if (IsLocalPlayer && Save != null && !Save.SaveDisabled)
			{
				Save.RequestSave = true;
			}
		}

		/// <summary>
		/// Back from the background: inputs held before it are forgotten.
		/// </summary>
		public virtual void BackFromBackground()
		{
			Controller?.Reset();
		}

		/// <summary>
		/// Writes the player's identity and state to the console, for crash and bug reports.
		/// </summary>
		public virtual void LogDump()
		{
			Console.WriteLine("PlayerInfo {0}: input {1}, net {2}, started {3}, ready {4}", PlayerID, _inputType, NetInfo?.GetDebugDisplayName() ?? "none", StartedGame, Ready);
		}

		public virtual void WritePacket(BinaryWriter writer)
		{
		}

		public virtual void ReadPacket(BinaryReader reader)
		{
		}

		public virtual void Dispose()
		{
			Controller = null;
			NetInfo = null;
		}
	}
}
