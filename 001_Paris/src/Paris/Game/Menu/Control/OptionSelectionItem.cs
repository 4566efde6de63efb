using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using static CalteRia.Graphics.Renderer;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.Audio;
using Paris.System;
using Paris.System.Input;
using CalteRia.Controller;
using CalteRia.Menu;
using CalteRia.Menu.Control;

namespace Paris.Game.Menu.Control
{
	/// <summary>
	/// Shows a single selection and the options to the side of it.
	/// </summary>
	public class OptionSelectionItem : TextSelectionItem
	{
		/// <summary>
		/// Hold-to-repeat timing, in seconds. The first repeat comes 0.33 s after the initial
		/// press, and later ones every 0.08 s while the press is held.
		/// </summary>
		private const float MOUSE_ARROW_HOLD_REPEAT_DELAY = 0.08f;

		private const float MOUSE_ARROW_HOLD_INIT_DELAY = 0.33f;

		/// <summary>
		/// Seconds an arrow is drawn in plain white after a step in its direction.
		/// </summary>
		private const float ARROW_FLASH_DURATION = 0.12f;

		/// <summary>
		/// Margin passed to InflateExt around each arrow zone before hit testing, so a touch
		/// slightly outside the drawn arrow still counts.
		/// </summary>
		private static Vector2 ARROW_TOUCH_ZONE_INFLATE = new Vector2(16f, 5f);

		static readonly Color TEXT_COLOR = new Color(255, 255, 255);

		public Alignment AlignOptions { get; set; } = Alignment.Centered;

		/// <summary>
		/// Minimum width, in pixels, the option text is given on touch input, which keeps the two
		/// touch arrows at least this far apart.
		/// </summary>
		public int MinArrowButtonSpacing = 82;

		public Color ArrowLeftColor { get; set; } = Color.White;

		public Color ArrowRightColor { get; set; } = Color.White;

		/// <summary>
		/// Whether the index should wrap around when pressing left or right
		/// </summary>
		public bool ValuesWrapAround { get; set; } = true;

		/// <summary>
		/// A single string to be used for rendering instead of the full option listing.
		/// </summary>
		public string ValueOverride { get; set; } = "";

		/// <summary>
		/// Horizontal pixel offset from the item position to where the options are drawn.
		/// </summary>
		private int _optionOffset = 0;
		
		private List<string> _options = new List<string>();
		
		private List<LocID> _optionsLocID = new List<LocID>();
		
		private SoundID _changePlink = new SoundID("Menus\\CharacterSelection_Move");
		
		private bool _mouseArrowHolding = false;
		
		private float _mouseArrowHoldTimer = 0f;
		
		// UI state.
		private float _arrowLeftFlash;
		private float _arrowRightFlash;
		
		// Computed UI geometry.
		private Rectangle _arrowLeftZone;
		private Rectangle _arrowRightZone;
		
		// Touch zone helper states, tick every frame we're hovered.
		private TouchZone.PressState _arrowLeftTouchState;
		private TouchZone.PressState _arrowRightTouchState;
		
		// Counter reset when when control is not selected/hovered.
		private int _selectedFrames = 0;

		public OptionSelectionItem(string name, int optionOffset)
				: base(name, new FontID(), TEXT_COLOR, TEXT_COLOR, TEXT_COLOR, false)
		{
			_optionOffset = optionOffset;
		}

		public OptionSelectionItem(LocID name, FontID font, int optionOffset, Color selected, Color unselected, Color disabled)
				: base(name, font, selected, unselected, disabled, false)
		{
			_optionOffset = optionOffset;
		}

		public SelectionCallback OptionChangedCallback { get; set; }

		public int Value { get; set; }

		/// <summary>
		/// When any LocID option exists, the LocID list is counted and plain string options are
		/// not.
		/// </summary>
		public int Count
		{
			get
			{
				if (_optionsLocID.Count > 0)
				{
					return _optionsLocID.Count;
				}
				else
				{
					return _options.Count;
				}
			}
		}

		public Texture2D ArrowLeftTexture { get; set; } = null;

		public Texture2D ArrowRightTexture { get; set; } = null;

		public Texture2D ArrowLeftTextureTouch { get; set; } = null;

		public Texture2D ArrowRightTextureTouch { get; set; } = null;

		/// <summary>
		/// Used when both arrow sides use the same graphic. But the arrows cannot be merged, because the coloring is separate.
		/// </summary>
		public bool FlipArrowRightTexture { get; set; } = false;

		/// <summary>
		/// If enabled, options will use text case configuration, other than being centered.
		/// </summary>
		public bool TextSelectionCaseAffectsOptions { get; set; } = false;

		private bool MouseHoveringLeftArrow { get; set; } = false;

		private bool MouseHoveringRightArrow { get; set; } = false;

		private bool MouseClickingLeftArrow { get; set; } = false;

		private bool MouseClickingRightArrow { get; set; } = false;

		private bool IsTouch
		{
			get
			{
				var controller = (BaseController)PlayerManager.Singleton.LocalHostPlayer.Controller;
				return controller != null && controller.GetControllerType() == ParisInputType.Touch;
			}
		}

		/// <summary>
		/// Value is left unchanged, so after clearing it may be past the end of the new list.
		/// </summary>
		public void ClearOptions()
		{
			_options.Clear();
			_optionsLocID.Clear();
		}

		public void AddOption(string option)
		{
			_options.Add( option );
		}

		public void AddOption(LocID option)
		{
			_optionsLocID.Add(option);
		}

		/// <summary>
		/// Steps back one option. Below 0 it either wraps to the last option or stays at 0. When it
		/// stays at 0 it returns early: no flash, no sound, no Changed and no callback.
		/// </summary>
		public override void PressedLeft()
		{
			base.PressedLeft();

			Value--;
			if (Value < 0)
			{
				if (!ValuesWrapAround)
				{
					Value = 0;
					return;
				}
				else
				{
					Value = Count - 1;
				}
			}

			_arrowLeftFlash = ARROW_FLASH_DURATION;

			Changed = true;
			
			AudioManager.Singleton.PlaySound(_changePlink);
			
			if (OptionChangedCallback != null)
			{
				OptionChangedCallback(this);
			}
		}

		/// <summary>
		/// Steps forward one option. Past the end it either wraps to 0 or stays on the last option.
		/// When it stays, it returns with no flash, sound, Changed or callback.
		/// </summary>
		public override void PressedRight() 
		{
			base.PressedRight();

			Value++;

			if (Value >= Count)
			{
				if (!ValuesWrapAround)
				{
					Value = Count - 1;
					return;
				}
				else
				{
					Value = 0;
				}
			}

			_arrowRightFlash = ARROW_FLASH_DURATION;

			Changed = true;
			
			AudioManager.Singleton.PlaySound(_changePlink);
			
			if (OptionChangedCallback != null)
			{
				OptionChangedCallback(this);
			}
		}

		/// <summary>
		/// Lookup order is ValueOverride, then string options, then localised options. An index
		/// past both lists gives an empty string.
		/// </summary>
		private string GetOptionValue(int value)
		{
			if (!string.IsNullOrEmpty(ValueOverride))
			{
				return ValueOverride;
			}
			if (value < _options.Count) 
			{
				return _options[value];
			}
			if (value < _optionsLocID.Count)
			{
				return _optionsLocID[value].GetString();
			}
			return "";
		}

		public override Rectangle GetSelectionZone(Vector2 pos, bool centered)
		{
			FontID fontName = GetCurrentFont(false);
			Vector2 size = Renderer.Singleton.MeasureString(fontName.GetFontIndex(), ToString());
			// Widened to at least the option offset, plus 100 px when arrows are shown, so the
			// zone reaches the options drawn at that offset.
			size.X = Math.Max(size.X, (float)(_optionOffset + (ShowArrows ? 100 : 0)));
			// Height is measured from "W", so the zone is one line tall whatever the label
			// contains.
			size.Y = Renderer.Singleton.MeasureString(fontName.GetFontIndex(), "W").Y;

			Rectangle area = new Rectangle((int)(pos.X + Position2D.X),
										   (int)(pos.Y + Position2D.Y - size.Y),
										   (int)size.X,
										   (int)size.Y);

			if (centered)
			{
				area.X -= (int)(size.X / 2);
			}

			// The zone sits above pos.Y. It is padded 2 px above and 6 px below the measured line.
			area.Y -= 2;
			area.Height += 8;

			return area;
		}

		/// <summary>
		/// _selectedFrames counts consecutive frames spent selected or hovered. Arrow hold-repeat
		/// runs only while both are true. Otherwise all mouse and touch arrow state is cleared.
		/// </summary>
		public override void Tick(
			bool selected, 
			bool hovered, 
			float deltaTime)
		{
			base.Tick(selected, hovered, deltaTime);
			
			// Update counters.
			if (selected || hovered)
			{
				++_selectedFrames;
			}
			else
			{
				_selectedFrames = 0;
			}
			
			// Tick UI timers.
			_arrowLeftFlash -= deltaTime;
			_arrowRightFlash -= deltaTime;
			
			// Tick mouse buttons held state.
			if (selected && hovered)
			{
				// The timer is 0 when a press starts, so the first step fires on that frame. The
				// next step waits the initial delay, and the ones after use the repeat delay. Held
				// for 0.5 s, this gives steps at about 0, 0.33, 0.41 and 0.49 s.
				if (MouseClickingLeftArrow)
				{
					_mouseArrowHoldTimer -= deltaTime;
					if (_mouseArrowHoldTimer <= 0f)
					{
						PressedLeft();

						if (!_mouseArrowHolding)
						{
							_mouseArrowHoldTimer = MOUSE_ARROW_HOLD_INIT_DELAY;
						}
						else
						{
							_mouseArrowHoldTimer = MOUSE_ARROW_HOLD_REPEAT_DELAY;
						}

						_mouseArrowHolding = true;
					}
				}
				else if (MouseClickingRightArrow)
				{
					_mouseArrowHoldTimer -= deltaTime;
					if (_mouseArrowHoldTimer <= 0f)
					{
						PressedRight();

						if (!_mouseArrowHolding)
						{
							_mouseArrowHoldTimer = MOUSE_ARROW_HOLD_INIT_DELAY;
						}
						else
						{
							_mouseArrowHoldTimer = MOUSE_ARROW_HOLD_REPEAT_DELAY;
						}

						_mouseArrowHolding = true;
					}
				}
				else
				{
					// With no arrow pressed, the timer is reset so the next press fires at once.
					_mouseArrowHoldTimer = 0f;
					_mouseArrowHolding = false;
				}
			}
			else
			{
				MouseHoveringLeftArrow = false;
				MouseHoveringRightArrow = false;
				MouseClickingLeftArrow = false;
				MouseClickingRightArrow = false;

				_mouseArrowHoldTimer = 0f;
				_mouseArrowHolding = false;

				_arrowLeftTouchState = TouchZone.PressState.Idle;
				_arrowRightTouchState = TouchZone.PressState.Idle;
			}
		}

		/// <summary>
		/// Places the arrow rectangles on either side of the current option text, anchored where
		/// Render draws that text.
		/// </summary>
		public void UpdateArrowTouchZones(Vector2 pos)
		{
			bool isTouch = IsTouch;
			FontID fontName = GetCurrentFont(false);
			Vector2 size = Renderer.Singleton.MeasureString(fontName.GetFontIndex(), GetOptionValue(Value));
			
			// Enforce a minimum size, so the arrows don't overlap when the parameter name is shorter.
			if (isTouch)
			{
				size.X = Math.Max(MinArrowButtonSpacing, size.X);
			}

			// The anchor follows AlignOptions. Centred text starts half its width left of the
			// anchor, and right-aligned text starts its full width left.
			Vector2 offsetPos = pos + Position2D + _optionOffset * Vector2.UnitX;
			if (AlignOptions == Alignment.Centered)
			{
				offsetPos.X -= size.X / 2;
			}
			else if (AlignOptions == Alignment.Right)
			{
				offsetPos.X -= size.X;
			}

			// We construct here the arrow zones defined by a rectangle based on the texts' position and size,
			// and on the arrow textures, touch textures being used on touch input.
			if (isTouch && ArrowLeftTextureTouch != null && ArrowRightTextureTouch != null)
			{
				// Both touch zones take their size from the left touch texture. Each sits 5 px
				// outside its end of the text and is raised by its height minus 3 px from
				// offsetPos.Y.
				int leftWidth = ArrowLeftTextureTouch.Width;
				int rightHeight = ArrowLeftTextureTouch.Height;
				float textStartPos = offsetPos.X - 5f;
				float textEndPos = (offsetPos.X + size.X) + 5f;
				float buttonYPos = offsetPos.Y - rightHeight + 3f;
				_arrowLeftZone = new Rectangle((int)(textStartPos - leftWidth), (int)buttonYPos, leftWidth, rightHeight);
				_arrowRightZone = new Rectangle((int)textEndPos, (int)buttonYPos, leftWidth, rightHeight);
			}
			else if (ArrowLeftTexture != null && ArrowRightTexture != null)
			{
				// Each arrow sits 5 px outside the text, with its bottom edge on offsetPos.Y and
				// its own texture size. When neither texture pair is set, the zones keep their
				// previous values.
				_arrowLeftZone = new Rectangle((int)(offsetPos.X - 5f - ArrowLeftTexture.Width), (int)(offsetPos.Y - ArrowLeftTexture.Height), ArrowLeftTexture.Width, ArrowLeftTexture.Height);
				_arrowRightZone = new Rectangle((int)(offsetPos.X + 5f + size.X), (int)(offsetPos.Y - ArrowRightTexture.Height), ArrowRightTexture.Width, ArrowRightTexture.Height);
			}
		}

		public override void HandleMouseHover(
			Vector2 mousePos, 
			bool mouseClick, 
			Vector2 pos, 
			bool centered)
		{
			base.HandleMouseHover(mousePos, mouseClick, pos, centered);

			// With arrows hidden, the touch states are cleared so that a press cannot linger until
			// the arrows return.
			if (!ShowArrows)
			{
				_arrowLeftTouchState = TouchZone.PressState.Idle;
				_arrowRightTouchState = TouchZone.PressState.Idle;
				return;
			}

			// Zones are rebuilt before hit testing, so hits use this frame's text width.
			UpdateArrowTouchZones(pos);

			// Give ourselves a little more area for touching.
			{
				Rectangle inflatedButtonRect = _arrowLeftZone.InflateExt(ARROW_TOUCH_ZONE_INFLATE);
				// TouchZone.Tick takes the previous state, so each arrow keeps its own state field
				// across frames.
				_arrowLeftTouchState = TouchZone.Tick(inflatedButtonRect, _arrowLeftTouchState);
				MouseHoveringLeftArrow = _arrowLeftTouchState != TouchZone.PressState.Idle && _arrowRightTouchState != TouchZone.PressState.JustTriggered;
				MouseClickingLeftArrow = _arrowLeftTouchState == TouchZone.PressState.BeingPressed;
			}
			{
				Rectangle inflatedButtonRect = _arrowRightZone.InflateExt(ARROW_TOUCH_ZONE_INFLATE);
				_arrowRightTouchState = TouchZone.Tick(inflatedButtonRect, _arrowRightTouchState);
				MouseHoveringRightArrow = _arrowRightTouchState != TouchZone.PressState.Idle && _arrowRightTouchState != TouchZone.PressState.JustTriggered;
				MouseClickingRightArrow = _arrowRightTouchState == TouchZone.PressState.BeingPressed;
			}

			// We expect the mouse to have been moved over this frame,
			// and also need to ensure we only act on initial presses frame after we're hovered.
			if (_selectedFrames <= 1)
			{
				MouseClickingLeftArrow = false;
				MouseClickingRightArrow = false;
				_arrowLeftTouchState = TouchZone.PressState.JustTriggered;
				_arrowRightTouchState = TouchZone.PressState.JustTriggered;
			}
		}

		public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
		{
			base.Render(pos, selected, centered, renderPriority);

			// Nothing is drawn for the options when Value is out of range, which includes an empty
			// option list.
			if (Value < Count && Value >= 0)
			{
				FontID fontName = GetCurrentFont(selected);
				Vector2 rPos = pos + Position2D + _optionOffset * Vector2.UnitX;
				
				var renderer = Renderer.Singleton;

				// Use a color that is dependent of the state of the parent selection, or whether this control is the selected one.
				Color c = selected ? SelectedColor : UnselectedColor;
				// The disabled colour wins over both the selected and unselected colours.
				if (AppearDisabled)
				{
					c = DisabledColor;
				}

				// Draw the drop shadow if the offset is more than zero.
				bool dropShadow = ShadowOffset.Length() > 0f;
				
				// Get the current option.
				string option = GetOptionValue(Value);
				
				// Use case conversion if requested.
				if (TextSelectionCaseAffectsOptions)
				{
					switch (Case)
					{
						case TextCase.Lowercase:
							option = option.ToLower();
							break;
						
						case TextCase.Uppercase:
							option = option.ToUpper();
							break;
					}
				}
				
				// Manage arrow button widgets:
				if (ShowArrows)
				{
					// Update touch zones.
					// Note: On touch platforms outside the fixed output resolution,
					// the layout geometry of option rects is not stable across frames
					// even though itemRect remains the same.
					UpdateArrowTouchZones(pos);
					
					// Without both arrow textures, the arrows become text around the value, e.g.
					// "< Normal >".
					if (ArrowLeftTexture == null || ArrowRightTexture == null)
					{
						// No arrow texture defined, use text defaults.
						option = $"< {option} >";
					}
				}

				// Default platform nav rendering.
				if (dropShadow)
				{
					renderer.DrawTextAligned(
						fontName.GetFontIndex(),
						rPos + ShadowOffset,
						option,
						Color.Black,
						Color.Transparent,
						AlignOptions,
						1.0f, 
						renderPriority, 
						false,
						0f);
				}
				
				renderer.DrawTextAligned(
					fontName.GetFontIndex(),
					rPos,
					option,
					c,
					GetCurrentOutlineColor(ParentHidesSelection || selected),
					AlignOptions,
					1.0f, 
					renderPriority, 
					false, 
					0f);
				
				// Draw the arrow buttons.
				if (ParentHidesSelection || selected)
				{
					// Touch arrows are drawn plain white, with no hover tint, flash or shadow.
					if (IsTouch && ArrowLeftTextureTouch != null && ArrowRightTextureTouch != null)
					{
						renderer.DrawTexture(ArrowLeftTextureTouch, Vector2.Zero, Vector2.Zero, ParisMath.TopLeft(_arrowLeftZone), Vector2.Zero, Color.White, renderPriority);
						renderer.DrawTexture(ArrowRightTextureTouch, Vector2.Zero, Vector2.Zero, ParisMath.TopLeft(_arrowRightZone), Vector2.Zero, Color.White, renderPriority);
					}
					else if (ArrowLeftTexture != null && ArrowRightTexture != null)
					{
						// Arrow Left:
						Color colL = ArrowLeftColor;
						// Lightens by adding 15% of the full range to each channel, clamped. For
						// example, R 200 becomes 238. Alpha is kept.
						if (selected && MouseHoveringLeftArrow)
						{
							// A rough estimate of a "lighter" effect.
							float blend = 0.15f;
							colL = new Color(
								(int)Math.Min(colL.R + 255f * blend, 255f),
								(int)Math.Min(colL.G + 255f * blend, 255f),
								(int)Math.Min(colL.B + 255f * blend, 255f),
								(int)(colL.A));
						}
						// The step flash overrides the hover tint.
						if (_arrowLeftFlash > 0f)
						{
							colL = Color.White;
						}
						
						if (dropShadow)
						{
							// Black drop-shadow:
							renderer.DrawTexture(ArrowLeftTexture, Vector2.Zero, Vector2.Zero, ParisMath.TopLeft(_arrowLeftZone), Vector2.Zero, Color.Black, renderPriority);
						}
						
						renderer.DrawTexture(ArrowLeftTexture, Vector2.Zero, Vector2.Zero, ParisMath.TopLeft(_arrowLeftZone), Vector2.Zero, colL, renderPriority);

						// Arrow Right:
						Color colR = ArrowRightColor;
						if (selected && MouseHoveringRightArrow)
						{
							// A rough estimate of a "lighter" effect.
							float blend = 0.15f;
							colR = new Color(
								(int)Math.Min(colR.R + 255f * blend, 255f),
								(int)Math.Min(colR.G + 255f * blend, 255f),
								(int)Math.Min(colR.B + 255f * blend, 255f),
								(int)(colR.A));
						}
						if (_arrowRightFlash > 0f)
						{
							colR = Color.White;
						}
						
						// FlipArrowRightTexture lets one graphic serve both sides, while each side
						// still gets its own colour.
						if (dropShadow)
						{
							// Black drop-shadow:
							renderer.DrawTexture(ArrowRightTexture, Vector2.Zero, Vector2.Zero, ParisMath.TopLeft(_arrowRightZone), Vector2.Zero, 0f, Vector2.Zero, FlipArrowRightTexture ? SpriteEffects.FlipHorizontally : SpriteEffects.None, Color.Black, renderPriority);
						}
						
						// Colored arrow:
						renderer.DrawTexture(ArrowRightTexture, Vector2.Zero, Vector2.Zero, ParisMath.TopLeft(_arrowRightZone), Vector2.Zero, 0f, Vector2.Zero, FlipArrowRightTexture ? SpriteEffects.FlipHorizontally : SpriteEffects.None, colR, renderPriority);
					}
				}
			}
		}
	}
}
