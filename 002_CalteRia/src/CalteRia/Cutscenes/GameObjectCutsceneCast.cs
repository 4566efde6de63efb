using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Physic;
using CalteRia.Scene;

namespace CalteRia.Cutscenes;

/// <summary>
/// A cast bound to a game object: the scene object named GameObjectName, looked up when the
/// cutscene is set up, or the object a spawn action gives it.
/// </summary>
[DisplayName("Game Object")]
public class GameObjectCutsceneCast : BasicGameObjectCutsceneCast
{
	private GameObject2d _gameObject = null;

	public string GameObjectName { get; set; } = "";

	[Browsable(false)]
	[XmlIgnore]
	public override GameObject2d GameObject => _gameObject;

	[Browsable(false)]
	[XmlIgnore]
	public RigidBody BodyComponent => (_gameObject as IObjectWithBodyComponent)?.BodyComponent;

	public void SetGameObject(GameObject2d gameObject)
	{
		_gameObject = gameObject;
	}

	public override void Init()
	{
		base.Init();
		FindGameObject();
	}

	public override void Reset()
	{
		FindGameObject();
		base.Reset();
	}

	public override void Uninit()
	{
		base.Uninit();
		_gameObject = null;
	}

	/// <summary>
	/// Binds the scene object of that name; without a name, or when none is found, the object a
	/// spawn gave stays bound.
	/// </summary>
	private void FindGameObject()
	{
		if (string.IsNullOrEmpty(GameObjectName) || Scene2d.Active == null)
		{
			return;
		}
		GameObject2d found = Scene2d.Active.GetGameObject2dByName(GameObjectName);
		if (found != null)
		{
			_gameObject = found;
		}
	}
}
