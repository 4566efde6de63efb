using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using System.ComponentModel;

namespace CalteRia
{
	namespace Menu
	{
		namespace Control
		{
			/// <summary>
			/// A menu control that lets the user paint cells on a grid
			/// </summary>
			public class PaintCanvasControl : MenuObject
			{
				/// <summary>
				/// Drawing width in pixels of the canvas
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Drawing width in pixels of the canvas.")]
				public int CanvasWidth { get; set; } = 10;
				/// <summary>
				/// Drawing Height in pixels of the canvas.
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Drawing Height in pixels of the canvas.")]
				public int CanvasHeight { get; set; } = 10;
				/// <summary>
				/// Callback for a painted cell
				/// </summary>
				public delegate void PaintCallback(Vector2 pos, Color color);
				/// <summary>
				/// Cleared cell color
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Drawing Height in pixels of the canvas.")]
				public Color ClearCellColor { 
					get { return _clearColor; } 
					set { _clearColor = value; } 
				}
				/// <summary>
				/// Pixel size of canvas
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Pixel size of the canvas.")]
				public int CanvasPixelScale { get; set; } = 1;
				/// <summary>
				/// Grid lina size
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Grid line size.")]
				public int GridLineSize { get; set; } = 1;
				/// <summary>
				/// Grid line color
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Drawing Height in pixels of the canvas.")]
				public Color GridColor { get; set; } = Color.Transparent;
				/// <summary>
				/// Cursor color to draw
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Selection cursor color.")]
				public Color CursorColor {  get; set; } = Color.Red;
				/// <summary>
				/// Move cursor sound
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Sound to play when moving the cursor.")]
				public SoundID MoveSound {  get; set; } = new SoundID();
				/// <summary>
				/// Paint sound
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Sound to play when painting.")]
				public SoundID PaintSound {  get; set; } = new SoundID();
				/// <summary>
				/// Erase sound
				/// </summary>
				[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
				[Category("Instance"), Description("Sound to play when erasing.")]
				public SoundID EraseSound {  get; set; } = new SoundID();
				/// <summary>
				/// The setter does not clamp this value. Paint and Erase index Colors with it, so
				/// it must stay within 0 to CanvasWidth-1 and 0 to CanvasHeight-1.
				/// </summary>
				Vector2 _cursorPos = Vector2.Zero;
				/// <summary>
				/// Cursor position
				/// </summary>
				public Vector2 CursorPos
				{
					get { return _cursorPos; }
					set { _cursorPos = value; }
				}
				/// <summary>
				/// Draw disable flag
				/// </summary>
				public bool DisableDraw { get; set; } = false;

				Color _clearColor = Color.Transparent;

				/// <summary>
				/// When a cell is painted on, the event is called. 
				/// This allows dynamically adding the OnPaint.
				/// Useful for telling the LED to update too.
				/// </summary>
				public PaintCallback OnPaint { get; set; }
				/// <summary>
				/// Paint color
				/// </summary>
				public Color PaintColor {  get; set; } = Color.Red;
				/// <summary>
				/// Colors for the canvas
				/// </summary>
				public Color[] Colors { get; private set; } = null;
				/// <summary>
				/// Presseds the down.
				/// </summary>
				public override void PressedDown()
				{
					base.PressedDown();
					// Wraps by one canvas height, which is enough only while the cursor starts in
					// range. With height 10, row 9 moves to 10 and wraps to 0.
					_cursorPos.Y += 1;
					if(_cursorPos.Y >= CanvasHeight)
					{
						_cursorPos.Y -= CanvasHeight;
					}
					MovedCursor();
				}
				/// <summary>
				/// Pressed up input.
				/// </summary>
				public override void PressedUp()
				{
					base.PressedUp();
					// Row 0 wraps to CanvasHeight-1.
					_cursorPos.Y -= 1;
					if(_cursorPos.Y < 0)
					{
						_cursorPos.Y += CanvasHeight;
					}
					MovedCursor();
				}
				/// <summary>
				/// Presseds the left.
				/// </summary>
				public override void PressedLeft()
				{
					base.PressedLeft();
					_cursorPos.X -= 1;
					if(_cursorPos.X < 0)
					{
						_cursorPos.X += CanvasWidth;
					}
					MovedCursor();
				}
				/// <summary>
				/// Presseds the right.
				/// </summary>
				public override void PressedRight()
				{
					base.PressedRight();
					_cursorPos.X += 1;
					if(_cursorPos.X >= CanvasWidth)
					{
						_cursorPos.X -= CanvasWidth;
					}
					MovedCursor();
				}
				/// <summary>
				/// Plays the sound and if we are pressing a shortcut key
				/// it applies the proper operation
				/// </summary>
				void MovedCursor()
				{
					AudioManager.Singleton.PlaySound(MoveSound);
					// The move sound plays on every step. If MenuAccept is triggered, the new cell
					// is painted; otherwise, if MenuActionX is triggered, it is erased. Moving
					// while pressing either one paints or erases the cell moved onto.
					if(Controller != null)
					{
						//Draw a pixel
						if(Controller.IsTriggered(Controller.MenuAccept))
						{
							Paint();
						}
						//Erase a pixel
						else if(Controller.IsTriggered(Controller.MenuActionX))
						{
							Erase();
						}
					}
				}
				/// <summary>
				/// Paint using the cursor position
				/// </summary>
				void Paint()
				{
					// Row-major index: width 10 and cursor (3,2) give 3 + 2*10 = 23. Colors is
					// null until Init, and a cursor out of range throws.
					int index = (int)(CursorPos.X + (CursorPos.Y * CanvasWidth));
					//Make sure we aren't dragging if a sound is already playing
					if(AudioManager.Singleton.IsSoundPlaying(PaintSound) == false)
					{
						AudioManager.Singleton.PlaySound(PaintSound);
					}
					// The cell is written and OnPaint raised on every call, even when the sound
					// was skipped.
					Colors[index] = PaintColor;
					if(OnPaint != null)
					{
						OnPaint.Invoke(CursorPos, PaintColor);
					}
				}
				/// <summary>
				/// Erase using the cursor position
				/// </summary>
				public void Erase()
				{
					int index = (int)(CursorPos.X + (CursorPos.Y * CanvasWidth));
					// The sound plays only when the cell holds a non-transparent colour and the
					// sound isn't already playing.
					if(AudioManager.Singleton.IsSoundPlaying(EraseSound) == false && Colors[index] != Color.Transparent)
					{
						AudioManager.Singleton.PlaySound(EraseSound);
					}
					// Erased cells hold Transparent, not ClearCellColor, and Render draws both the
					// same way.
					Colors[index] = Color.Transparent;
					if(OnPaint != null)
					{
						// OnPaint also reports erases, with Transparent as the colour.
						OnPaint.Invoke(CursorPos, Color.Transparent);
					}
				}
				/// <summary>
				/// Accept and paint using the cursor
				/// </summary>
				public override void Accept()
				{
					base.Accept();
					Paint();
				}
				/// <summary>
				/// Gets the selection zone for the cursor.
				/// </summary>
				/// <returns>The selection zone.</returns>
				public override Rectangle GetSelectionZone()
				{
					Rectangle box = new Rectangle((int)Position.X, (int)Position.Y, CanvasWidth * CanvasPixelScale + ((CanvasWidth + 1) * GridLineSize), 
						CanvasHeight * CanvasPixelScale + ((CanvasHeight + 1) * GridLineSize));
					return box;
				}
				/// <summary>
				/// Init this instance.
				/// </summary>
				public override void Init()
				{
					base.Init();
					// Colors is sized only here, so changing CanvasWidth or CanvasHeight needs
					// another Init before painting or rendering.
					Colors = new Color[CanvasHeight * CanvasWidth];
					Clear();
					// The cursor starts at the middle cell, rounded down: width 7 gives column 3.
					CursorPos = new Vector2((int)(CanvasWidth * 0.5f), (int)(CanvasHeight * 0.5f));
				}
				/// <summary>
				/// Clear all the canvas. Does not call the OnPaint event
				/// </summary>
				public void Clear()
				{
					for(int i = 0; i < CanvasHeight * CanvasWidth; i++)
					{
						Colors[i] = ClearCellColor;
					}
				}
				/// <summary>
				/// Render this instance.
				/// </summary>
				public override void Render()
				{
					Renderer renderer = Renderer.Singleton;
					for(int y = 0; y < CanvasHeight; y++)
					{
						for(int x = 0; x < CanvasWidth; x++)
						{
							int index = x + (y * CanvasWidth);
							Color c = Colors[index];
							// Transparent marks an erased cell and is shown as ClearCellColor.
							if(c == Color.Transparent)
							{
								c = ClearCellColor;
							}

							Rectangle box = new Rectangle((int)Position.X + GridLineSize + (x * (GridLineSize + CanvasPixelScale)), 
								(int)Position.Y + GridLineSize + (y * (GridLineSize + CanvasPixelScale)), 
								CanvasPixelScale, CanvasPixelScale);
							renderer.DrawBox(box, c, 0);
						}
					}
					//Draw the grid lines now
					if(GridColor.A > 0)
					{
						Vector2 basePoint = Position2D;
						// One more line than cells, so both outer edges are drawn.
						for(int x = 0; x < CanvasWidth + 1; x++)
						{
							Vector2 offset = new Vector2((CanvasPixelScale + GridLineSize) * x, 0);
							renderer.DrawBresenhamLine(basePoint + offset, basePoint + offset + new Vector2(0, (CanvasPixelScale + GridLineSize) * CanvasHeight), GridLineSize, GridColor);
						}
						for(int y = 0; y < CanvasHeight + 1; y++)
						{
							Vector2 offset = new Vector2(0, (CanvasPixelScale + GridLineSize) * y);
							renderer.DrawBresenhamLine(basePoint + offset, basePoint + offset + new Vector2((CanvasPixelScale + GridLineSize) * CanvasWidth, 0), GridLineSize, GridColor);
						}
					}
					// The cursor frame spans a cell plus its leading grid line and starts on that
					// line, so it outlines the cell.
					if(IsMenuFocus || ContextManager.Singleton.EditorMode)
						renderer.DrawRectangle(new Rectangle((int)(Position.X + CursorPos.X * (CanvasPixelScale + GridLineSize)), 
							(int)(Position.Y + CursorPos.Y * (CanvasPixelScale + GridLineSize)), CanvasPixelScale + GridLineSize, CanvasPixelScale + GridLineSize), CursorColor, 0, true);
					base.Render();
				}
			}
		}
	}
}
