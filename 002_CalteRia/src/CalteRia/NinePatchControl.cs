using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics;
using System.ComponentModel;
using Paris;

namespace CalteRia
{
	namespace Menu
	{
		namespace Control
		{
			/// <summary>
			/// A menu control that displays a nine patch texture
			/// </summary>
			public class NinePatchControl : MenuObject
			{
				/// <summary>
				/// Null until TexturePath is set to a non-empty path outside serialization. Render
				/// draws no patch while it is null.
				/// </summary>
				Microsoft.Xna.Framework.Graphics.Texture2D _texture = null;
				string _path = "";
				/// <summary>
				/// Texture Path for this texture control
				/// </summary>
				[TexturePath]
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Texture file path")]
				public string TexturePath
				{
					get { return _path;}
					set
					{
						_path = value;
						// Loading is skipped for an empty path and while the context is
						// serializing. In those cases only the path is stored, and any texture
						// already loaded stays in use.
						if(string.IsNullOrEmpty(_path) == false && ContextManager.Singleton.Serializing == false)
						{
							_texture = ContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(_path);
						}
					}
				}
				/// <summary>
				/// Menu size
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Size of the box")]
				public new Rectangle Size { get; set; }
				/// <summary>
				/// Gets the center size in pixels of the 9 slice texture
				/// </summary>
				public Vector2 TextureCenterSize
				{
					get
					{
						// Throws if no texture has been loaded. The margins are uint, so int minus
						// uint is computed as long, and margins wider than the texture give a
						// negative size rather than wrapping. A 48x32 texture with 16-pixel
						// margins all round gives 16x0.
						Vector2 textureSize = Vector2.Zero;

						textureSize.X = _texture.Width - MarginLeft - MarginRight;
						textureSize.Y = _texture.Height - MarginTop - MarginBottom;

						return textureSize;
					}
				}
				/// <summary>
				/// Patch slice 
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Stretch middle of tile")]
				public bool StretchMiddle { get; set; } = true;
				/// <summary>
				/// Left border width of patch
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Patch margin left")]
				public uint MarginLeft { get; set; } = 0;
				/// <summary>
				/// Right border width if patch
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Patch margin right")]
				public uint MarginRight { get; set; } = 0;
				/// <summary>
				/// Top border height of patch
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Patch margin top")]
				public uint MarginTop { get; set; } = 0;
				/// <summary>
				/// Bottom border height of patch
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Patch margin bottom")]
				public uint MarginBottom { get; set; } = 0;
				/// <summary>
				/// Tint color for the patch
				/// </summary>
				public Color TintColor { get; set; } = Color.White;
				/// <summary>
				/// Reset this control to its default settings
				/// </summary>
				public override void Reset()
				{
					base.Reset();
					TintColor = Color.White;
				}
				/// <summary>
				/// Render this menu control to screen
				/// </summary>
				public override void Render()
				{
					if(Visible && _texture != null)
					{
						Renderer renderer = Renderer.Singleton;
						// On-screen size of the middle. Size.Width and Size.Height include the
						// margins, so a 100x60 box with 8-pixel margins gives 84x44. The uint
						// margins make this long arithmetic, so a box smaller than its margins
						// gives a negative size, and the guards below treat that as no middle.
						Vector2 boxSize = new Vector2(Size.Width - MarginLeft - MarginRight, Size.Height - MarginTop - MarginBottom);
						// Source middle within the texture. The columns run 0 to MarginLeft,
						// MarginLeft to MarginLeft plus textureSize.X, then the rest. Rows follow
						// the same pattern.
						Vector2 textureSize = new Vector2(_texture.Width - MarginLeft - MarginRight, _texture.Height - MarginTop - MarginBottom);
						float layer = GetRenderPriority();
						//We don't draw the top left margin if we don't have it
						if(MarginLeft != 0)
						{
							//First, draw the top left corner
							//No margin, no need to draw
							if(MarginTop != 0)
							{
								// Size.X and Size.Y offset the whole box from Position2D. Corners
								// are always drawn at their texture size, and only edges and
								// centre follow StretchMiddle.
								renderer.DrawTexture(_texture, Vector2.Zero, new Vector2(MarginLeft, MarginTop), Position2D + new Vector2(Size.X, Size.Y), new Vector2(MarginLeft, MarginTop), TintColor, layer);
							}
							//Now we can draw the middle left segment
							if(boxSize.Y > 0 && textureSize.Y > 0)
							{
								// Stretching scales the left edge to the middle height on screen.
								// Otherwise it is wrapped across that height.
								if(StretchMiddle == true)
								{
									renderer.DrawTexture(_texture, new Vector2(0, MarginTop), new Vector2(MarginLeft, textureSize.Y), Position2D + new Vector2(Size.X, MarginTop + Size.Y), new Vector2(MarginLeft, boxSize.Y), TintColor, layer);
								}
								else
								{
									renderer.DrawTextureWrapped(_texture, ParisMath.RectFrom(new Vector2(0, MarginTop), new Vector2(MarginLeft, textureSize.Y)), ParisMath.RectFrom(Position2D + new Vector2(Size.X, MarginTop + Size.Y), new Vector2(MarginLeft, boxSize.Y)), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, TintColor, layer);
								}
							}
							//Now the lower left
							//no bottom margin, no need to draw
							if(MarginBottom != 0)
							{
								// The bottom row starts below the top margin plus the on-screen
								// middle height, not the texture's middle height.
								renderer.DrawTexture(_texture, new Vector2(0, MarginTop + textureSize.Y), new Vector2(MarginLeft, MarginBottom), Position2D + new Vector2(Size.X, MarginTop + boxSize.Y + Size.Y), new Vector2(MarginLeft, MarginBottom), TintColor, layer);
							}
						}
						//Skip the middle column if the box has no middle width
						if(boxSize.X > 0)
						{
							if(StretchMiddle == true)
							{
								//Top middle segment
								if(MarginTop != 0)
								{
									renderer.DrawTexture(_texture, new Vector2(MarginLeft, 0), new Vector2(textureSize.X, MarginTop), Position2D + new Vector2(MarginLeft + Size.X, Size.Y), new Vector2(boxSize.X, MarginTop), TintColor, layer);
								}
								//Draw the center
								if(boxSize.Y > 0 && textureSize.Y > 0)
								{
									//Middle center.
									Vector2 midSize = new Vector2(Size.X, Size.Y);
									Vector2 midOffset = new Vector2(MarginLeft + midSize.X, MarginTop + midSize.Y);
									Vector2 mid = Position2D + midOffset;
									renderer.DrawTexture(_texture, new Vector2(MarginLeft, MarginTop), new Vector2(textureSize.X, textureSize.Y), mid, new Vector2(boxSize.X, boxSize.Y), TintColor, layer);
								}
								//bottom middle segment
								if(MarginBottom != 0)
								{
									renderer.DrawTexture(_texture, new Vector2(MarginLeft, MarginTop + textureSize.Y), new Vector2(textureSize.X, MarginBottom), Position2D + new Vector2(MarginLeft + Size.X, MarginTop + boxSize.Y + Size.Y), new Vector2(boxSize.X, MarginBottom), TintColor, layer);
								}
							}
							else
							{
								//Top middle segment
								if(MarginTop != 0)
								{
									renderer.DrawTextureWrapped(_texture, ParisMath.RectFrom(new Vector2(MarginLeft, 0), new Vector2(textureSize.X, MarginTop)), ParisMath.RectFrom(Position2D + new Vector2(MarginLeft + Size.X, Size.Y), new Vector2(boxSize.X, MarginTop)), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, TintColor, layer);
								}
								//Draw the center
								if(boxSize.Y > 0 && textureSize.Y > 0)
								{
									Rectangle textureRect = ParisMath.RectFrom(new Vector2(MarginLeft, MarginTop), new Vector2(textureSize.X, textureSize.Y));
									//Middle center.
									Vector2 midSize = ParisMath.Origin2D(Size);
									Vector2 midOffset = new Vector2(MarginLeft + midSize.X, MarginTop + midSize.Y);
									Vector2 mid = Position2D + midOffset;
									Vector2 finalSize = boxSize;
									// Casting truncates fractional positions and sizes toward
									// zero.
									Rectangle boxRect = new Rectangle((int)mid.X, (int)mid.Y, (int)finalSize.X, (int)finalSize.Y);
									renderer.DrawTextureWrapped(_texture, textureRect, boxRect, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, TintColor, layer);
								}
								//bottom middle segment
								if(MarginBottom != 0)
								{
									renderer.DrawTextureWrapped(_texture, ParisMath.RectFrom(new Vector2(MarginLeft, MarginTop + textureSize.Y), new Vector2(textureSize.X, MarginBottom)), ParisMath.RectFrom(Position2D + new Vector2(MarginLeft + Size.X, MarginTop + boxSize.Y + Size.Y), new Vector2(boxSize.X, MarginBottom)), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, TintColor, layer);
								}
							}
						}
						//No need to draw this part of the frame if the right margin is zero
						if(MarginRight != 0)
						{
							//Top right
							if(MarginTop != 0)
							{
								renderer.DrawTexture(_texture, new Vector2(MarginLeft + textureSize.X, 0), new Vector2(MarginRight, MarginTop), Position2D + new Vector2(MarginLeft + boxSize.X +  Size.X, Size.Y), new Vector2(MarginRight, MarginTop), TintColor, layer);
							}
							// A texture whose margins leave no centre rows has no source strip for
							// the side edges, so these are skipped even when the box has room.
							if(boxSize.Y > 0 && textureSize.Y > 0)
							{
								if(StretchMiddle == true)
								{
									//Middle right
									renderer.DrawTexture(_texture, new Vector2(MarginLeft + textureSize.X, MarginTop), new Vector2(MarginRight, textureSize.Y), Position2D + new Vector2(MarginLeft + boxSize.X + Size.X, MarginTop + Size.Y), new Vector2(MarginRight, boxSize.Y), TintColor, layer);
								}
								else
								{
									renderer.DrawTextureWrapped(_texture, ParisMath.RectFrom(new Vector2(MarginLeft + textureSize.X, MarginTop), new Vector2(MarginRight, textureSize.Y)), ParisMath.RectFrom(Position2D + new Vector2(MarginLeft + boxSize.X + Size.X, MarginTop + Size.Y), new Vector2(MarginRight, boxSize.Y)), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, TintColor, layer);
								}
							}
							//bottom right
							if(MarginBottom != 0)
							{
								renderer.DrawTexture(_texture, new Vector2(MarginLeft + textureSize.X, MarginTop + textureSize.Y), new Vector2(MarginRight, MarginBottom), Position2D + new Vector2(MarginLeft + boxSize.X + Size.X, MarginTop + boxSize.Y + Size.Y), new Vector2(MarginRight, MarginBottom), TintColor, layer);
							}
						}
					}
					// Runs whether or not the patch itself was drawn.
					base.Render();
				}
				public override Rectangle GetSelectionZone()
				{
					// Covers the whole box including margins, offset by Size.X and Size.Y like the
					// drawing.
					return new Rectangle((int)Position.X + Size.X, (int)Position.Y + Size.Y, Size.Width, Size.Height);
				}
			}
		}
	}
}
