/*
 * Base for every cutscene actor. It stores name, Guid, visibility, alpha and offset, leaves
 * Position and the skip flag to subclasses, and raises PropertyChanged when Name changes. Reset
 * puts per-run state back to start values, and PostTick snaps Position to a followed cast. Read
 * and Write handle the Id, Name and visibility fields that open every subclass stream.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace CalteRia.Cutscenes;

[ParisSerializable]
public abstract class CutsceneCast : INotifyPropertyChanged, ICutsceneCast
{
	private string _name;

	private float alpha;

	public event PropertyChangedEventHandler PropertyChanged;

	[Browsable(false)]
	[XmlIgnore]
	public CutsceneCast Follow { get; set; } = null;


	[Browsable(false)]
	[XmlIgnore]
	public CutsceneCast Cast => this;

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			_name = value;
			notifyPropertyChanged("Name");
		}
	}

	[Browsable(false)]
	public Guid Id { get; set; }

	public virtual bool CanDoCutsceneActions => true;

	[Browsable(false)]
	[XmlIgnore]
	public virtual bool ShouldClearPositionOnReset => true;

	[Browsable(false)]
	[XmlIgnore]
	public virtual bool HorizontalFlipped
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	[Browsable(false)]
	[XmlIgnore]
	public virtual float Alpha
	{
		get
		{
			return alpha;
		}
		set
		{
			alpha = value;
		}
	}

	[Browsable(false)]
	[XmlIgnore]
	public Vector3 Offset { get; set; }

	[Browsable(false)]
	[XmlIgnore]
	public virtual bool IsVisible { get; set; }

	public bool StartVisible { get; set; }

	[Browsable(false)]
	[XmlIgnore]
	public abstract Vector3 Position { get; set; }

	[Browsable(false)]
	[XmlIgnore]
	public abstract bool IgnoreCutsceneSkippingOnGameSync { get; }

	public CutsceneCast()
	{
		StartVisible = true;
		// Alpha goes through the virtual setter, so a subclass override runs here before that
		// subclass's own constructor body.
		Alpha = 1f;
	}

	public virtual void Init()
	{
	}

	public virtual void Reset()
	{
		IsVisible = StartVisible;
		Offset = Vector3.Zero;
		// Subclasses opt out by overriding ShouldClearPositionOnReset.
		if (ShouldClearPositionOnReset)
		{
			Position = Vector3.Zero;
		}
		Alpha = 1f;
	}

	public virtual void Uninit()
	{
		Follow = null;
	}

	public virtual void Tick(float deltaTime)
	{
	}

	public virtual void PostTick()
	{
		// Copies the followed cast's Position on each call; Uninit clears the link.
		if (Follow != null)
		{
			Position = Follow.Position;
		}
	}

	public virtual void Render(Vector3 parentPosition, float renderPriority)
	{
	}

	public virtual Rectangle GetSelectionZone()
	{
		return Rectangle.Empty;
	}

	public virtual void OnEditorCreate()
	{
	}

	protected void notifyPropertyChanged(string propertyName = "")
	{
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	[OnSerializing]
	internal void OnSerializing(StreamingContext context)
	{
		// Gives a cast with no Id a fresh Guid before serialization; an existing Id is kept.
		if (Id == Guid.Empty)
		{
			Id = Guid.NewGuid();
		}
	}

	public virtual void Read(BinaryReader reader)
	{
		// The Guid round-trips in string form to match Id.ToString() in Write, and the stored flag
		// is the current IsVisible, not StartVisible.
		Id = new Guid(reader.ReadString());
		Name = reader.ReadString();
		IsVisible = reader.ReadBoolean();
	}

	public virtual void Write(BinaryWriter writer)
	{
		writer.Write(Id.ToString());
		writer.Write(Name);
		writer.Write(IsVisible);
	}
}
