using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.System;

namespace CalteRia.Cutscenes;

/// <summary>
/// A cast standing for the player of PlayerID in the active scene. ResolvePlayer binds it to
/// that player's object; it stays unbound while the player has none.
/// </summary>
[DisplayName("Player")]
public class PlayerCast : BasicGameObjectCutsceneCast
{
	public byte PlayerID { get; set; }

	[Browsable(false)]
	[XmlIgnore]
	public IPlayer Player { get; private set; }

	[Browsable(false)]
	[XmlIgnore]
	public override GameObject2d GameObject => Player as GameObject2d;

	/// <summary>
	/// A bound player decides whether it can play cutscene actions now.
	/// </summary>
	public override bool CanDoCutsceneActions => Player == null || Player.CanDoCutsceneActions;

	public PlayerInfo FindPlayerInfo()
	{
		return PlayerManager.Singleton.GetPlayerByID(PlayerID);
	}

	/// <summary>
	/// Binds the player's object in the active scene; returns whether there is one.
	/// </summary>
	public bool ResolvePlayer()
	{
		PlayerInfo info = FindPlayerInfo();
		Player = info != null && Scene2d.Active != null ? Scene2d.Active.GetPlayer(info) : null;
		return Player != null;
	}

	public override void Init()
	{
		base.Init();
		ResolvePlayer();
	}

	public override void Uninit()
	{
		base.Uninit();
		Player = null;
	}

	/// <summary>
	/// Players play cutscene animations through their own entry point.
	/// </summary>
	public override void Play(string anim)
	{
		Player?.CutscenePlayAnimation(anim);
	}
}
