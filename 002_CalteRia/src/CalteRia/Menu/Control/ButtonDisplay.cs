/*
 * Draws a row or column of controller button prompts, each a button glyph followed by a text label
 * or icon and optional secondary text, and turns mouse hovers and clicks on them into a clicked
 * menu button. RefreshLayout walks the active buttons in display order and measures each one. It
 * works leftwards or upwards from Origin to find the start position and the total size. Render and
 * Tick walk the same order again from that start, drawing or hit-testing each entry. The three
 * walks must use the same skip rules and the same advances to stay aligned. Per-button data lives
 * in 28-slot arrays indexed by the bit position of a MenuButtons flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.System.Localisation;
using Paris.System.Utilities;
using Paris.System.Input;
using Math = System.Math;
using Paris;

namespace CalteRia.Menu.Control
{
	public class ButtonDisplay
	{
		/// <summary>
		/// Each of these per-button arrays has 28 slots, indexed by FindMostSignificantBit of the
		/// button's flag value, so only flags up to bit 27 fit.
		/// </summary>
		private LocID[] _buttonLocID = null;
		private string[] _buttonOverrideText = null;
		private AnimationID[] _iconID = null;
		private bool _isVertical = false;
		private MenuButtons _activeButtons = MenuButtons.None;
		/// <summary>
		/// Defaults to nine pixels in from the bottom-right corner of the game resolution; the
		/// constructor always overwrites it. Layout treats it as the right edge and baseline that
		/// buttons grow away from.
		/// </summary>
		public Vector2 Origin { get; set; } = EngineSettings.Singleton.GameResolution + new Vector2(-9,-9);
		private Vector2 _startPos = Vector2.Zero;
		private Vector2 _size = Vector2.Zero;
		private Vector2 StartPos => _startPos;
		private Vector2 Size => _size;
		public bool Centered { get; set; } = false;
		public bool UseAllWidth { get; set; } = false;
		public Color ButtonColor { get; set; } = Color.White;
		public Color TextColor { get; set; } = Color.White;
		public Color TextOutlineColor { get; set; } = Color.Transparent;
		public Color HoverColor { get; set; } = new Color(208,208,208);
		public Color FlashColor { get; set; } = new Color(172,172,172);
		public AnimatedObject2d Icons { get; set; } = new AnimatedObject2d();
		public bool ForceTouchDisplay { get; set; } = false;
			
		/// <summary>
		/// The textCase argument replaces the TextCase initializer. Every slot starts with a
		/// cleared LocID and an icon ID with no animation, so a slot shows nothing until one of the
		/// setters fills it.
		/// </summary>
		public ButtonDisplay(Vector2 origin, TextCase textCase = TextCase.Normal)
		{
			Origin = origin;
			this.TextCase = textCase;
			_buttonLocID = new LocID[28];
			_buttonOverrideText = new string[28];
			_iconID = new AnimationID[28];
			_buttonSecondaryLocIDs = new List<LocID>[28];
			_buttonSecondaryLocIDIndices = new int[28];
			_buttonSecondaryColor = new Color?[28];
			for ( int i = 0; i < 28; ++ i )
			{
				_buttonLocID[i] = new LocID();
				_buttonLocID[i].Clear();
				_iconID[i] = new AnimationID();
				// Binds each icon slot to the Icons object assigned at this point, which is the
				// one created by the property initializer.
				_iconID[i].Source = Icons;
			}

			DropShadowColor = Color.Black;
		}

		public TextCase TextCase { get; set; } = TextCase.Normal;
		public Color DropShadowColor { get; set; }

		private MenuController _controller = null;
		/// <summary>
		/// RefreshLayout, Render and Tick read the renderer's ButtonRender.CurrentController, not
		/// this value; assigning a different controller here only marks the layout for a refresh on
		/// the next Render.
		/// </summary>
		public MenuController CurrentController
		{
			set
			{
				if ( _controller != value )
				{
					_layoutDirty = true;
					_controller = value;
				}
			}
			get => _controller;
		}

		public NinePatchControl Background { get; set; }
		public Point BackgroundPositionOffset { get; set; }
		public Point BackgroundSizeOffset { get; set; }
		public float RenderPriority { get; set; }

		public MenuButtons ActiveButtons 
		{ 
			get
			{
				return _activeButtons;
			}
			set
			{
				// Unlike SetLocID or SetOverrideText, this setter lays out again immediately
				// instead of waiting for the next Render.
				_activeButtons = value;
				RefreshLayout();
			}
		}
		public bool HideAccept { get; set; } = false;
		public bool HideCancel { get; set; } = false;
		public bool ApplyShiftLeftOffset { get; set; } = false;
		
		private FontID _font = new FontID();
		public FontID Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
				RefreshLayout();
			}
		}
		
		public bool IsVertical
		{
			get
			{
				return _isVertical;
			}
			set
			{
				_isVertical = value;
				RefreshLayout();
			}
		}
		
		private MenuButtons[] _overrideMenuButtonsOrder =  null;
		/// <summary>
		/// Display order, left to right in a row or top to bottom in a column. Tick reports clicks
		/// by position in this order, so an override array must contain MenuButtons values, each
		/// with a single flag set.
		/// </summary>
		private static MenuButtons[] DEFAULT_MENU_BUTTONS_ORDER = new MenuButtons[]{
			MenuButtons.MenuActionX,
			MenuButtons.MenuActionY,
			MenuButtons.MenuActionLB,
			MenuButtons.MenuActionRB,
			MenuButtons.MenuPause,
			MenuButtons.MenuStart,
			MenuButtons.Accept,
			MenuButtons.Back,
			MenuButtons.RS,
			MenuButtons.Cancel
		};

		private MenuButtons[] MenuButtonsOrder => _overrideMenuButtonsOrder != null ? _overrideMenuButtonsOrder : DEFAULT_MENU_BUTTONS_ORDER;
		public MenuButtons[] OverrideMenuButtonOrder 
		{ 
			get
			{
				return _overrideMenuButtonsOrder;
			}
			set
			{
				_overrideMenuButtonsOrder = value;
				RefreshLayout();
			}
		}
		
		/// <summary>
		/// Holds a position in MenuButtonsOrder, not a bit index; -1 means no button is under the
		/// mouse.
		/// </summary>
		private int _hoverButtonIndex = -1;
		private int _flashButtonIndex = -1;
		/// <summary>
		/// Counts down in Tick; while it is above zero, Render draws the clicked button in
		/// FlashColor.
		/// </summary>
		private float _flashButtonTimer = 0.0f;
		public MenuButtons JustClickedButton { get; private set; }
		private List<int> _tempButtonList = new List<int>();
		
		/// <summary>
		/// Index is the bit position of a MenuButtons flag. Positions 4 and 10 or higher, and a
		/// null controller, all give an empty action, so no glyph combination is looked up for
		/// them.
		/// </summary>
		private InputActionID GetActionIDFromMenuButtonIndex(MenuController controller, int index)
		{
			if ( controller == null ) return new InputActionID();
			switch ( index )
			{
				case 0: return controller.MenuAccept;
				case 1: return controller.MenuActionX;
				case 2: return controller.MenuActionY;
				case 3: return controller.MenuBack;
				case 4: return new InputActionID();
				case 5: return controller.MenuCancel;
				case 6: return controller.MenuActionLB;
				case 7: return controller.MenuActionRB;
				case 8: return controller.MenuPause;
				case 9: return controller.MenuStart;
			}
			return new InputActionID();
		}
		/// <summary>
		/// Returns the zero-based position of the highest set bit. For example, 8 (binary 1000)
		/// shifts four times, leaving index 4, and returns 3. A value of 0 returns -1.
		/// </summary>
		public int FindMostSignificantBit(int value)
		{
			int index = 0;
			while ( value != 0 )
			{
				++ index;
				value >>= 1;
			}
			return index - 1;
		}
		
		/// <summary>
		/// Only marks the layout dirty, so the new width takes effect at the next Render.
		/// </summary>
		public void SetLocID(MenuButtons button, LocID locID)
		{
			_buttonLocID[FindMostSignificantBit((int)button)] = locID;
			_layoutDirty = true;
		}
		/// <summary>
		/// A non-null override text is used instead of the LocID text, but only when the button has
		/// no icon.
		/// </summary>
		public void SetOverrideText(MenuButtons button, string text)
		{
			_buttonOverrideText[FindMostSignificantBit((int)button)] = text;
			_layoutDirty = true;
		}
		/// <summary>
		/// An icon replaces the label text: layout, Render and Tick all leave the label empty for a
		/// slot with an icon.
		/// </summary>
		public void SetIcon(MenuButtons button, string iconAnim)
		{
			_iconID[FindMostSignificantBit((int)button)].ID = iconAnim;
			RefreshLayout();
		}
		private List<LocID>[] _buttonSecondaryLocIDs = null;
		private int[] _buttonSecondaryLocIDIndices = null;
		private Color?[] _buttonSecondaryColor = null;
		
		/// <summary>
		/// Copies the given sequence into a new list and lays out again at once. The list's text is
		/// appended after the label.
		/// </summary>
		public void SetSecondaryLocIDs(MenuButtons button, IEnumerable<LocID> locIDs)
		{
			_buttonSecondaryLocIDs[FindMostSignificantBit((int)button)] = new(locIDs);
			RefreshLayout();
		}
		
		/// <summary>
		/// The index must lie within the list given to SetSecondaryLocIDs, because layout indexes
		/// that list directly. A null color makes Render use TextColor.
		/// </summary>
		public void SetSecondaryLocIDIndex(MenuButtons button, int index, Color? color = null)
		{
			_buttonSecondaryLocIDIndices[FindMostSignificantBit((int)button)] = index;
			_buttonSecondaryColor[FindMostSignificantBit((int)button)] = color;
			_layoutDirty = true;
		}
		/// <summary>
		/// Expects SetSecondaryLocIDs to have been called for this button, since it reads that list
		/// at the stored index.
		/// </summary>
		public void GetCurrentLocIDAndColor(MenuButtons button, out LocID locID, out Color? color)
		{
			int index = _buttonSecondaryLocIDIndices[FindMostSignificantBit((int)button)];
			locID = _buttonSecondaryLocIDs[FindMostSignificantBit((int)button)][index];
			color = _buttonSecondaryColor[FindMostSignificantBit((int)button)];
		}
		
		/// <summary>
		/// Extra gap between buttons. RefreshLayout computes it only when UseAllWidth is set, and
		/// Render and Tick add it after each button.
		/// </summary>
		private int _space = 0;
		private int _activeCount = 0;

		static readonly int FullWidthMargin = 5;
		static readonly int ClickHeightExtent = 6;

		private bool _layoutDirty = false;
		/// <summary>
		/// Works from Origin, subtracting each active button's width from X (row) or its row height
		/// from Y (column). The result is the top-left start in _startPos and the extent in _size,
		/// and the Background is then fitted to them. The per-button advance here must match the
		/// one used by Render and Tick.
		/// </summary>
		public void RefreshLayout()
		{
			Renderer r = Renderer.Singleton;
			EngineSettings settings = EngineSettings.Singleton;
			_startPos = Origin;
			_activeCount = 0;
			// Space available for spreading buttons when UseAllWidth is set: from the screen's
			// left margin up to Origin.
			int totalWidth = (int)_startPos.X - FullWidthMargin;
			int accumulatedWidth = 0;

			// With no renderer controller, the method returns before _layoutDirty is cleared, so
			// Render tries again each frame. _startPos has already been reset to Origin at this
			// point.
			if ( r.ButtonRender.CurrentController == null ) return;
			_size = Vector2.Zero;
			int maxWidth = 0;
			for ( int buttonIndex = 0; buttonIndex < MenuButtonsOrder.Length; ++ buttonIndex )
			{
				MenuButtons button = MenuButtonsOrder[buttonIndex];
				// Hidden Accept or Cancel entries are skipped entirely. They add no width, no
				// height and no count, and Render and Tick skip them the same way.
				if ( button == MenuButtons.Accept && HideAccept ) continue;
				if ( button == MenuButtons.Cancel && HideCancel ) continue;
				Vector2 size = Vector2.Zero;
				int intButton = FindMostSignificantBit((int)button);
				
				if ( (ActiveButtons & button) != 0 )
				{
					string text = "";

					// A button with an icon has no label text; otherwise the override text wins
					// over the LocID text.
					if ( _iconID[intButton].IsEmpty )
						text = _buttonOverrideText[intButton] != null ? _buttonOverrideText[intButton] : _buttonLocID[intButton].GetString();
					
					// Secondary text is appended here so that its width is counted, although
					// Render draws it separately in its own color.
					if ( _buttonSecondaryLocIDs[intButton] != null )
					{
						int index = _buttonSecondaryLocIDIndices[intButton];
						text += _buttonSecondaryLocIDs[intButton][index].GetString();
					}
					
					// Case conversion is refused for strings carrying the font's special codes,
					// since changing case could break those codes.
					switch ( TextCase )
					{
						case TextCase.Lowercase:
							{
								Assert.Throw( !GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Lowercase not supported." );
								text = text.ToLower();
								break;
							}
						case TextCase.Uppercase:
							{
								Assert.Throw( !GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Uppercase not supported." );
								text = text.ToUpper();
								break;
							}
					}
 
				
					size = r.MeasureString(_font.GetFontIndex(), text);
					IFontInfo fontInfo = r.FontManager.GetFontInfo(_font.GetFontIndex());
					// Height uses the font's height from baseline rather than the measured string
					// height, so every row of a font gets the same height.
					size.Y = fontInfo.HeightFromBaseLine;

					MenuController controller = r.ButtonRender.CurrentController;
					if ( ! _iconID[intButton].IsEmpty )
					{
						AnimatedObject2dData.Animation iconAnim = Icons.AnimationData.Animations[_iconID[intButton].GetAnimID()];
						size.X += iconAnim.Frames[0].Rect.Width;
						size.Y = Math.Max(size.Y, iconAnim.Frames[0].Rect.Height);
					}

					// Fills _tempButtonList with the physical buttons bound to this menu action,
					// which are then measured as one glyph combination.
					BaseController.GetDefaultButtonsForAction(controller, GetActionIDFromMenuButtonIndex(controller, intButton), out GamePadButtonType type, _tempButtonList);
					Vector2 buttonSize = r.ButtonRender.MeasureButtonCombo(type, _tempButtonList, _font.GetFontIndex());
					// With this setting on, only the label or icon height counts towards row
					// height.
					if ( settings.ButtonDisplayIgnoreButtonSize )
						buttonSize.Y = 0;
					// Full advance of one entry: label width, gap after the label, gap between
					// glyph and label, and glyph width. For example, a 40 px label with gaps of 8
					// and 3 and a 12 px glyph gives 63.
					int totalSize = (int)size.X + (int)settings.ButtonDisplayButtonOffset.X + (int)settings.ButtonDisplayTextOffset.X + (int)buttonSize.X;
					// With the label width added after this block, each button counts its whole width.
					accumulatedWidth += totalSize - (int)size.X;
					if ( IsVertical )
					{
						// A column grows upwards from Origin, so _startPos.Y ends at the top row;
						// its width is the widest entry.
						_startPos.Y -= Math.Max(buttonSize.Y, size.Y) + settings.ButtonDisplayTextOffset.Y;
						maxWidth = Math.Max(maxWidth, totalSize);
					}
					else
					{
						if ( ApplyShiftLeftOffset )
						{
							// Each active button moves the start a further 60 px left, on top of
							// its own width.
							_startPos.X -= 60.0f;
						}
						_startPos.X -= totalSize;
					}
					if ( IsVertical )
					{
						_size.Y += Math.Max(buttonSize.Y, size.Y) + settings.ButtonDisplayTextOffset.Y;
					}
					else
					{
						_size.Y = Math.Max(_size.Y, Math.Max(buttonSize.Y, size.Y));
					}

					++ _activeCount;
				}
				
				accumulatedWidth += (int)size.X;
			}
			
			if ( UseAllWidth )
			{
				// Shares the leftover width equally among the gaps between buttons. For example,
				// with Origin.X 471 the available width is 466; three buttons totalling 300 px
				// leave 166 px, so each gap is 83.
				_space = (int)((totalWidth - accumulatedWidth) / (float)(_activeCount - 1));
			}
			if ( IsVertical )
			{
				_startPos.X -= maxWidth;
				_size.X = maxWidth;
			}
			// Moves the start right by one button gap plus one text gap, after the leftward walk
			// subtracted both for every button.
			_startPos.X += settings.ButtonDisplayButtonOffset.X + settings.ButtonDisplayTextOffset.X;
			
			if ( ! IsVertical )
			{
				// A row's width is whatever the leftward walk covered, measured after the shift
				// above.
				_size.X = Origin.X - _startPos.X;
			}
			
			if ( Centered )
			{
				// Centering replaces the computed start on the stacking axis, placing the block in
				// the middle of the game resolution.
				if ( IsVertical ) _startPos.Y = (int)((EngineSettings.Singleton.GameResolution.Y - Size.Y) * 0.5f);
				else _startPos.X = (int)((EngineSettings.Singleton.GameResolution.X - Size.X) * 0.5f);
			}
			
			if ( Background != null )
			{
				// The background box covers the Size.Y band above StartPos, grown by its margins
				// and by the configured offsets. It is hidden when no active button gave any
				// height.
				Background.Position2D = StartPos - new Vector2(Background.MarginLeft, Background.MarginTop + Size.Y) + BackgroundPositionOffset.ToVector2();
				Background.Size = new Rectangle(0, 0, (int)(Size.X + Background.MarginLeft + Background.MarginRight) + BackgroundSizeOffset.X, (int)(Size.Y + Background.MarginTop + Background.MarginBottom) + BackgroundSizeOffset.Y);
				Background.Visible = Size.Y > 0;
			}
			
			// Cleared only after a full layout; the early return above leaves it set.
			_layoutDirty = false;
		}

		/// <summary>
		/// Draws the prompts from the start found by RefreshLayout. It lays out first if any change
		/// is pending, then walks MenuButtonsOrder with the same skips and advances as
		/// RefreshLayout and Tick.
		/// </summary>
		public void Render()
		{
			// Nothing is drawn unless the current input type is a controller, or ForceTouchDisplay
			// is set.
			if ( ! InputManagerBase.IsInputTypeController() && ! ForceTouchDisplay ) return;
			Renderer r = Renderer.Singleton;
			if ( _layoutDirty ) RefreshLayout();
			if ( Background != null ) Background.Render();
			EngineSettings settings = EngineSettings.Singleton;
			Vector2 offset = _startPos;
			Vector2 textOffset = Vector2.Zero;
			Vector2 iconOffset = Vector2.Zero;
			// In a column, text and icons sit at the row's own offset; only a row applies the
			// configured vertical nudges.
			if ( ! IsVertical )
			{
				textOffset.Y = settings.ButtonDisplayTextOffset.Y;
				iconOffset.Y = settings.ButtonDisplayIconOffset.Y;
			}
			
			if ( UseAllWidth )
			{
				// RefreshLayout placed the start without the extra gaps. Shifting left by all gaps
				// between buttons keeps the last button at the same right edge once _space is
				// added after each button.
				offset.X -= _space * (_activeCount - 1);
			}
			
			for ( int buttonIndex = 0; buttonIndex < MenuButtonsOrder.Length; ++ buttonIndex )
			{
				MenuButtons button = MenuButtonsOrder[buttonIndex];
				if ( button == MenuButtons.Accept && HideAccept ) continue;
				if ( button == MenuButtons.Cancel && HideCancel ) continue;
				int intButton = FindMostSignificantBit((int)button);
				
				if ( (ActiveButtons & button) != 0 )
				{
					string text = "";
					
					if ( _iconID[intButton].IsEmpty )
						text = _buttonOverrideText[intButton] != null ? _buttonOverrideText[intButton] : _buttonLocID[intButton].GetString();
					// Unlike RefreshLayout and Tick, secondary text is kept apart from the label
					// here so that it can be drawn in its own color after the label.
					string secondaryText = null;
					if ( _buttonSecondaryLocIDs[intButton] != null )
					{
						int index = _buttonSecondaryLocIDIndices[intButton];
						secondaryText = _buttonSecondaryLocIDs[intButton][index].GetString();
					}
					switch ( TextCase )
					{
						case TextCase.Lowercase:
							{
								Assert.Throw( ! GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Lowercase not supported." );
								text = text.ToLower();
								if ( secondaryText != null )
								{
									Assert.Throw( ! GameFont.ContainsSpecialCodePath(secondaryText), "String with special code + TextCase.Lowercase not supported." );
									secondaryText = secondaryText.ToLower();
								}
								break;
							}
						case TextCase.Uppercase:
							{
								Assert.Throw( ! GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Uppercase not supported." );
								text = text.ToUpper();
								if ( secondaryText != null )
								{
									Assert.Throw( ! GameFont.ContainsSpecialCodePath(secondaryText), "String with special code + TextCase.Uppercase not supported." );
									secondaryText = secondaryText.ToUpper();
								}
								break;
							}
					}
				
					MenuController controller = r.ButtonRender.CurrentController;
					Vector2 size = r.MeasureString(_font.GetFontIndex(), text);

					// Falls back to the default menu controller when the renderer has none, so
					// glyphs can still be looked up.
					BaseController.GetDefaultButtonsForAction((controller ?? MenuController.DefaultController), GetActionIDFromMenuButtonIndex(controller ?? MenuController.DefaultController, intButton), out GamePadButtonType type, _tempButtonList);

					Vector2 buttonSize = r.ButtonRender.MeasureButtonCombo(type, _tempButtonList, _font.GetFontIndex());

					// With vertical centering on, the glyph is pushed down by a quarter of its
					// height, in addition to the configured offset.
					Vector2 buttonOffset = settings.ButtonDisplayButtonVerticalCenter ? new Vector2(0, (int)(buttonSize.Y / 4) + settings.ButtonDisplayButtonOffset.Y) : new Vector2(0, settings.ButtonDisplayButtonOffset.Y);

					Color color = (buttonIndex == _hoverButtonIndex) ? HoverColor : ButtonColor;

					// A recent click overrides hover, so the clicked button flashes for as long as
					// the timer stays positive.
					if ( buttonIndex == _flashButtonIndex && _flashButtonTimer > 0 )
					{
						color = FlashColor;
					}
					
					r.ButtonRender.RenderButtonCombo(type, _tempButtonList, _font.GetFontIndex(), offset + buttonOffset, Renderer.Alignment.Left, color, RenderPriority, forceTint: true);
					
					Color tcolor = (buttonIndex == _hoverButtonIndex) ? HoverColor : TextColor;

					if ( buttonIndex == _flashButtonIndex && _flashButtonTimer > 0 )
					{
						tcolor = FlashColor;
					}
					
					
					// With an icon, the icon takes the label's place after the glyph. The label
					// text is empty in that case, so the DrawText calls below draw nothing
					// visible.
					if ( ! _iconID[intButton].IsEmpty )
					{
						offset.X += buttonSize.X + settings.ButtonDisplayIconOffset.X;

						AnimatedObject2dData.Animation iconAnim = Icons.AnimationData.Animations[_iconID[intButton].GetAnimID()];

						Icons.Render(offset + iconOffset, RenderPriority, _iconID[intButton].GetAnimID(), 0, 0, false, false, Color.White);
						offset.X += iconAnim.Frames[0].Rect.Width;
					}
					else offset.X += buttonSize.X + settings.ButtonDisplayTextOffset.X;
					
					// Drop shadow drawn one pixel below the text, then the text itself on top.
					r.DrawText(_font.GetFontIndex(), offset + Vector2.UnitY + textOffset, text, DropShadowColor, TextOutlineColor, 1.0f, RenderPriority);
					r.DrawText(_font.GetFontIndex(), offset + textOffset, text, tcolor, TextOutlineColor, 1.0f, RenderPriority);
					if ( ! IsVertical )
					{
						offset.X += size.X;
					}
					
					if ( secondaryText != null )
					{
						Vector2 secondaryTextSize = r.MeasureString(_font.GetFontIndex(), secondaryText);
						// Secondary text is drawn with its shadow and no outline, in its own color
						// or TextColor when none was set.
						Color secondaryColor = _buttonSecondaryColor[intButton].HasValue ? _buttonSecondaryColor[intButton].Value : TextColor;
						r.DrawText(_font.GetFontIndex(), offset + Vector2.UnitY + textOffset, secondaryText, DropShadowColor, Color.Transparent, 1.0f, RenderPriority);
						r.DrawText(_font.GetFontIndex(), offset + textOffset, secondaryText, secondaryColor, Color.Transparent, 1.0f, RenderPriority);
						offset.X += secondaryTextSize.X;
						
						if ( IsVertical )
							size.Y = Math.Max(size.Y, secondaryTextSize.Y);
					}
					
					if ( ! IsVertical )
					{
						offset.X += settings.ButtonDisplayButtonOffset.X;
					}
					else
					{
						// In a column each entry starts back at the left edge, one row height plus
						// the text gap lower.
						offset.X = _startPos.X;
						offset.Y += Math.Max(buttonSize.Y, size.Y) + settings.ButtonDisplayTextOffset.Y;
					}
					
					if ( UseAllWidth )
					{
						offset.X += _space;
					}
				}
			}
		}
		
		/// <summary>
		/// Hit-tests the mouse against each prompt, using the same walk as Render, to set the hover
		/// index. A left-button release over a prompt reports that button and starts its flash. It
		/// relies on the start position from the last RefreshLayout and does not lay out again
		/// itself.
		/// </summary>
		public void Tick(float deltaTime)
		{
			Renderer r = Renderer.Singleton;
			// On touch devices this returns unless ForceTouchDisplay is set, or unless a mouse is
			// present, the renderer has a controller and menu mouse input is allowed.
			if ( r.HasTouch && ! ForceTouchDisplay && ( ! ( ! r.HasNoMouse && r.ButtonRender.CurrentController != null ) || ! EngineSettings.Singleton.MenuAllowMouse ) ) return;
			EngineSettings settings = EngineSettings.Singleton;
			JustClickedButton = MenuButtons.None;

			// May go below zero; Render only tests whether it is still positive.
			_flashButtonTimer -= deltaTime;

			_hoverButtonIndex = -1;
			Vector2 mouse = InputManagerBase.Singleton.GetMousePosition();
			Vector2 offset = _startPos;
			
			if ( UseAllWidth )
			{
				offset.X -= _space * (_activeCount - 1);
			}

			for ( int buttonIndex = 0; buttonIndex < MenuButtonsOrder.Length; ++ buttonIndex )
			{
				MenuButtons button = MenuButtonsOrder[buttonIndex];
				if ( button == MenuButtons.Accept && HideAccept ) continue;
				if ( button == MenuButtons.Cancel && HideCancel ) continue;
				int intButton = FindMostSignificantBit((int)button);
				
				if ( (ActiveButtons & button) != 0 )
				{
					string text = "";
					
					if ( _iconID[intButton].IsEmpty )
						text = _buttonOverrideText[intButton] != null ? _buttonOverrideText[intButton] : _buttonLocID[intButton].GetString();
					
					// Here the secondary text is appended to the label, so one hit box covers
					// both.
					if ( _buttonSecondaryLocIDs[intButton] != null )
					{
						int index = _buttonSecondaryLocIDIndices[intButton];
						text += _buttonSecondaryLocIDs[intButton][index].GetString();
					}
					
					switch ( TextCase )
					{
						case TextCase.Lowercase:
							{
								Assert.Throw( !GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Lowercase not supported." );
								text = text.ToLower();
								break;
							}
						case TextCase.Uppercase:
							{
								Assert.Throw( !GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Uppercase not supported." );
								text = text.ToUpper();
								break;
							}
					}
				
					MenuController controller = r.ButtonRender.CurrentController;
					Vector2 size = r.MeasureString(_font.GetFontIndex(), text);

					BaseController.GetDefaultButtonsForAction((controller ?? MenuController.DefaultController), GetActionIDFromMenuButtonIndex(controller ?? MenuController.DefaultController, intButton), out GamePadButtonType type, _tempButtonList);

					Vector2 buttonSize = r.ButtonRender.MeasureButtonCombo(type, _tempButtonList, _font.GetFontIndex());
					Vector2 buttonOffset = settings.ButtonDisplayButtonVerticalCenter ? new Vector2(0, (int)(buttonSize.Y / 4) + settings.ButtonDisplayButtonOffset.Y) : new Vector2(0, settings.ButtonDisplayButtonOffset.Y);
					
					// The glyph hit box spans the glyph's height above its anchor, extended by
					// ClickHeightExtent (6 px) above and below. A later match overwrites an
					// earlier one, so the last box containing the mouse wins.
					Rectangle box = ParisMath.OffsetExt(new Rectangle(0, (int)(-buttonSize.Y) - ClickHeightExtent, (int)buttonSize.X, (int)buttonSize.Y + ClickHeightExtent * 2), offset + buttonOffset);
					if ( box.Contains(mouse) )
					{
						_hoverButtonIndex = buttonIndex;
					}
					
					if ( ! _iconID[intButton].IsEmpty )
					{
						offset.X += buttonSize.X + settings.ButtonDisplayIconOffset.X;
						
						AnimatedObject2dData.Animation iconAnim = Icons.AnimationData.Animations[_iconID[intButton].GetAnimID()];
						offset.X += iconAnim.Frames[0].Rect.Width;
					}
					else offset.X += buttonSize.X + settings.ButtonDisplayTextOffset.X;
					
					// The label box starts one pixel left of the text and also spans its height
					// above the baseline plus 6 px on each side.
					box = ParisMath.OffsetExt(new Rectangle(-1, (int)(-size.Y) - ClickHeightExtent, (int)size.X, (int)size.Y + ClickHeightExtent * 2), offset);
					if ( box.Contains(mouse) )
					{
						_hoverButtonIndex = buttonIndex;
					}
					
					if ( ! IsVertical )
					{
						offset.X += settings.ButtonDisplayButtonOffset.X + size.X;
					}
					else
					{
						offset.X = _startPos.X;
						offset.Y += Math.Max(buttonSize.Y, size.Y) + settings.ButtonDisplayTextOffset.Y;
					}
					
					if ( UseAllWidth )
					{
						offset.X += _space;
					}
				}
			}
			
			// A click is a release of the left button, not a press, and only counts while the
			// mouse is over a prompt.
			if ( _hoverButtonIndex >= 0 && InputManagerBase.Singleton.IsMouseButtonJustReleased(ParisMouseButton.Left) )
			{
				if ( _hoverButtonIndex < MenuButtonsOrder.Length )
				{
					JustClickedButton = MenuButtonsOrder[_hoverButtonIndex];
				}

				_flashButtonIndex = _hoverButtonIndex;
				// Flash lasts 0.08 seconds of ticks.
				_flashButtonTimer = 0.08f;
			}
		}
		
	}
}
