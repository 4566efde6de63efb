/*
 * Draws one texture for a cutscene, loaded as soon as TexturePath is set. It uses the renderer's
 * texture draw, or when IsWrapped, the SpriteBatch directly with a source rectangle shifted by
 * Scrolling. Only the path and wrap flag are serialized after the base fields.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics;
using Paris;

namespace CalteRia.Cutscenes;

[DisplayName("Texture")]
public class TextureCutsceneCast : CutsceneCast
{
	private string _texturePath;

	private Texture2D _texture;

	[Browsable(false)]
	[XmlIgnore]
	public Vector3 Scrolling { get; set; }

	public override Vector3 Position { get; set; }

	[TexturePath]
	public string TexturePath
	{
		get
		{
			return _texturePath;
		}
		set
		{
			_texturePath = value;
			// Loading is skipped for an empty path and while the context manager reports
			// serializing; in both cases the previous texture stays.
			if (!string.IsNullOrEmpty(_texturePath) && !ContextManager.Singleton.Serializing)
			{
				_texture = ContextManager.Singleton.LoadContent<Texture2D>(_texturePath);
			}
		}
	}

	public bool IsWrapped { get; set; }

	public override bool IgnoreCutsceneSkippingOnGameSync => false;

	public TextureCutsceneCast()
	{
		Scrolling = Vector3.Zero;
	}

	public override void Render(Vector3 parentPosition, float renderPriority)
	{
		if (IsVisible && _texture != null)
		{
			Renderer singleton = Renderer.Singleton;
			if (IsWrapped)
			{
				SpriteBatch spriteBatch = singleton.SpriteBatch;
				singleton.PushWrap(false);
				// The source rectangle starts at Scrolling and spans the texture's size. For
				// example, Scrolling (16,0) on a 64-wide texture samples x 16 to 80, drawn between
				// PushWrap(false) and Pop.
				spriteBatch.Draw(_texture, (parentPosition + Position + Offset).ToVector2(), new Rectangle((int)Scrolling.X, (int)Scrolling.Y, _texture.Width, _texture.Height), Color.White.WithAlpha(Alpha));
				singleton.Pop();
			}
			else
			{
				singleton.DrawTexture(_texture, Vector2.Zero, Vector2.Zero, (parentPosition + Position + Offset).ToVector2(), Vector2.Zero, 0f, Vector2.Zero, SpriteEffects.None, Color.White.WithAlpha(Alpha), renderPriority);
			}
		}
	}

	public override Rectangle GetSelectionZone()
	{
		if (_texture != null)
		{
			return _texture.Bounds;
		}
		return Rectangle.Empty;
	}

	public override void Read(BinaryReader reader)
	{
		base.Read(reader);
		TexturePath = reader.ReadString();
		IsWrapped = reader.ReadBoolean();
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		// BinaryWriter rejects a null string, so an unset path is written as empty, which Read
		// then assigns without loading.
		writer.Write(TexturePath ?? string.Empty);
		writer.Write(IsWrapped);
	}
}
