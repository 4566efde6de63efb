/*
 * Shows a speech bubble that grows open above the object's position, holds a word-wrapped
 * localised message, then shrinks away, driven by a four-state machine. Start wraps the text,
 * sizes the full bubble and enters Opening; each state's Tick then moves a single 0..1 progress
 * value that RenderOverlay turns into size, opacity, rise offset and tip height. Text is drawn
 * only once progress reaches 1, and an optional shake runs when the bubble is fully open. When
 * Closing ends, the object either deactivates itself or returns to Hidden so it can be started
 * again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.System.FSM;
using System;
using System.Collections.Generic;

namespace Paris.Game.Effects;

public class SpeechBubbleFX : GameObject2d
{
	private static readonly FontID MESSAGE_FONT = new FontID("AverageJoe");

	/// <summary>
	/// Filled by Start through the renderer's word wrap; RenderOverlay draws one row per entry.
	/// </summary>
	private List<string> _messageLines = new List<string>();

	private const string BUBBLE_TEXTURE_PATH = "Menu\\SpeechBubbleRounded\\BubbleRoundedNinePatch";

	// Margin when the speech bubble has the same size as the NinePatch texture
	private const uint BUBBLE_MARGIN_X = 14;
	/// <summary>
	/// Top and bottom NinePatch margins when the bubble is at full height; RenderOverlay lowers
	/// them toward BUBBLE_START_MARGIN_Y as the bubble shrinks.
	/// </summary>
	private const uint BUBBLE_END_MARGIN_Y = 14;
	private const uint BUBBLE_START_MARGIN_Y = 8;

	// Position offset so that the speech bubble is above its anchor point
	private const int BUBBLE_OFFSET_Y = -8;

	// Step of the opacity animation
	private const float FADE_PROGRESS_SPAN = 0.5f;
	/// <summary>
	/// Opacity is quantised to this many levels, giving a stepped fade rather than a smooth one.
	/// </summary>
	private const float FADE_OPACITY_STEPS = 4;

	// Parameters of the shake animation
	private const float SHAKE_DURATION = 0.1f;
	private const float SHAKE_SPEED = 55f; // in hertz
	private const float SHAKE_INTENSITY_X = 2f;
	private const float SHAKE_INTENSITY_Y = 1f;

	// Step of the upward animation
	private const float RISE_PROGRESS_SPAN = 1f;
	/// <summary>
	/// Pixels below its final position that the bubble starts from; the offset falls to zero as
	/// progress reaches RISE_PROGRESS_SPAN.
	/// </summary>
	private const int RISE_OFFSET_Y = 20;

	private const string BUBBLE_TIP_PATH = "Menu\\SpeechBubbleRounded\\BubbleRoundedTip";

	// Position offset so that the tip of the speech bubble it's postioned towards its bottom
	private const int BUBBLE_TIP_OFFSET_Y = -9;

	// The speech bubble tip pops up when enough of the bubble has shown
	private const float BUBBLE_TIP_PROGRESS_OFFSET = 0.7f;
	/// <summary>
	/// Tip height goes from 0 at progress 0.7 to full at progress 1.0.
	/// </summary>
	private const float BUBBLE_TIP_PROGRESS_SPAN = 0.3f;

	private const int MESSAGE_LINE_HEIGHT = 12;
	private const int MESSAGE_AREA_MAX_WIDTH = 80;
	/// <summary>
	/// Horizontal space taken from the wrap width and added back to the bubble width, so text is
	/// wrapped to 80 - 14 = 66 pixels.
	/// </summary>
	private const int MESSAGE_PADDING_X = 14;
	private const int MESSAGE_PADDING_Y = 5;

	// Vertical offset of the text inside the speech bubble
	private const int MESSAGE_OFFSET_Y = -2;

	private NinePatchControl _bubble = new NinePatchControl();

	private enum States
	{
		Hidden,
		Opening,
		Opened,
		Closing,
		Count
	}

	private FSM _fsm = new FSM();

	// Duration of the 1st state (speeach bubble appears)
	private const float OPENING_DURATION = 0.2f;

	// Duration of the 2nd state (speech bubble stays open)
	private const float OPENED_DURATION = 1.2f;

	// Duration of the 3rd state (speech bubble disappears)
	private const float CLOSING_DURATION = 0.5f;

	// The game should destroy it when it's all hidden
	public bool DisappearOnDone { get; set; } = true;

	private LocID _message;
	private Texture2D _bubbleTip;

	private Rectangle _bubbleFullSize;
	private float _bubbleProgress;
	private float _localTimer;
	private float _shakeTimer;
	private bool _shakeOnMessage;

	public override void Init()
	{
		base.Init();

		_bubble.TexturePath = BUBBLE_TEXTURE_PATH;

		// Initialize the texture and preferred margins
		_bubble.MarginLeft = _bubble.MarginRight = BUBBLE_MARGIN_X;
		_bubble.MarginTop = _bubble.MarginBottom = BUBBLE_END_MARGIN_Y;
		_bubble.Init();

		_bubbleTip = GameContextManager.Singleton.LoadContent<Texture2D>(BUBBLE_TIP_PATH);

		// Initialize transitions
		_fsm.Init();
		// States are registered in the same order as the States enum, whose values cast to byte
		// are what SetState and ChangeState receive, so the two must stay in step.
		_fsm.AddState(new		FSM.State(StateHidden));
		_fsm.AddState(new	FSM.State(StateOpening));
		_fsm.AddState(new	FSM.State(StateOpened));
		_fsm.AddState(new	FSM.State(StateClosing));
	}

	public override void Uninit()
	{
		_bubble.Uninit();
		_fsm.Uninit();

		base.Uninit();
	}

	public override void Reset()
	{
		base.Reset();

		_messageLines.Clear();
		_bubble.Reset();
		
		_bubbleFullSize = Rectangle.Empty;
		_bubbleProgress = 0f;
		_localTimer = 0f;
		_shakeTimer = 0f;
		_shakeOnMessage = false;

		// Reset restores self-destruction on completion, so callers that want reuse must clear it
		// again after each reset.
		DisappearOnDone = true;

		_fsm.SetState((byte) States.Hidden);
	}

	/// <summary>
	/// Must follow Init, which loads the font-independent textures; recomputes the layout every
	/// call, so restarting with a new message resizes the bubble.
	/// </summary>
	public void Start(LocID message, bool shake)
	{
		var renderer = Renderer.Singleton;
		
		_message = message;
		_messageLines.Clear();
		int fontIndex = MESSAGE_FONT.GetFontIndex();
		renderer.WrapString(fontIndex, _message.GetString(), 0, MESSAGE_AREA_MAX_WIDTH - MESSAGE_PADDING_X,
			_messageLines);

		int maxTextWidth = 0;
		if (_messageLines.Count > 0)
		{
			// A single line is measured so the bubble hugs short text; any wrapped message uses
			// the full 80-pixel area.
			maxTextWidth = _messageLines.Count == 1 ? (int) renderer.MeasureString(fontIndex, _messageLines[0]).X : MESSAGE_AREA_MAX_WIDTH;
		}

		// Worked sizes: two lines give 80 + 14 = 94 by 2 * 12 + 5 = 29; an empty message gives no
		// lines, so width 0 + 14 = 14 and height 1 * 12 + 5 = 17.
		_bubbleFullSize = new Rectangle(0, 0, maxTextWidth + MESSAGE_PADDING_X,
			Math.Max(1, _messageLines.Count) * MESSAGE_LINE_HEIGHT + MESSAGE_PADDING_Y);
		_shakeOnMessage = shake;
		_fsm.ChangeState((byte)States.Opening);
	}

	public void Stop(bool immediate = false)
	{
		// Immediate stop jumps to Hidden, whose constructor sets progress to 0 so nothing renders,
		// and skips the self-destruction done at the end of Closing.
		_fsm.ChangeState((byte)(immediate ? States.Hidden : States.Closing));
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		_fsm.Tick(deltaTime);
	}

	public override void RenderOverlay()
	{
		base.RenderOverlay();

		// Progress is 0 in Hidden, so nothing is drawn until Start is called.
		if (_bubbleProgress > 0f)
		{
			var renderer = Renderer.Singleton;

			// Compute transparency
			float fadeProgress = ParisMath.Clamp(_bubbleProgress / FADE_PROGRESS_SPAN, 0f, 1f);
			// Example: progress 0.3 gives 0.3 / 0.5 = 0.6, and floor(0.6 * 4) / 4 = 0.5 opacity;
			// full opacity is reached at progress 0.5.
			fadeProgress = (float) Math.Floor(fadeProgress * FADE_OPACITY_STEPS) / FADE_OPACITY_STEPS;
			Color bubbleColor = Color.White * fadeProgress;

			// Compute upwards offset
			float riseProgress = ParisMath.Clamp(_bubbleProgress / RISE_PROGRESS_SPAN, 0f, 1f);

			// The shake timer counts down from SHAKE_DURATION, so cubing its ratio makes the shake
			// die out quickly; at 0.05 s left the factor is 0.5^3 = 0.125.
			float shakeProgress = ParisMath.Clamp(_shakeTimer / SHAKE_DURATION, 0f, 1f);
			shakeProgress = shakeProgress * shakeProgress * shakeProgress;
			// The two types of shaking are phase-shifted to get two different results when combined
			var bubblePosition = Position2D
				+ (1f - riseProgress) * RISE_OFFSET_Y * Vector2.UnitY
				- (float) Math.Sin( (_shakeTimer + _shakeTimer * _shakeTimer) * SHAKE_SPEED) * SHAKE_INTENSITY_X * shakeProgress * Vector2.UnitX
				- (float) Math.Sin(shakeProgress * Math.PI) * SHAKE_INTENSITY_Y * Vector2.UnitY;

			// Avoid blurriness
			bubblePosition = ParisMath.GetFloor(bubblePosition);

			// The bubble scales with progress but never drops below 28 by 16, twice the horizontal
			// and starting vertical margins, so the NinePatch corners always fit.
			var bubbleSize = new Rectangle(0, 0,
				Math.Max((int) (_bubbleFullSize.Width * _bubbleProgress), (int) BUBBLE_MARGIN_X * 2),
				Math.Max((int) (_bubbleFullSize.Height * _bubbleProgress), (int) BUBBLE_START_MARGIN_Y * 2));

			_bubble.Size = bubbleSize;
			float renderPriority = GetRenderPriority();

			// Show the speech bubble itself
			var bubblePos = bubblePosition + new Vector2(-_bubble.Size.Width / 2, BUBBLE_OFFSET_Y - bubbleSize.Height);

			// Half the current height clamped into [8, 14]; at full height 29 this gives 14, at
			// height 16 it gives 8.
			_bubble.MarginTop = _bubble.MarginBottom = (uint) ParisMath.Clamp(bubbleSize.Height / 2, (int) BUBBLE_START_MARGIN_Y, (int) BUBBLE_MARGIN_X);
			_bubble.Position2D = bubblePos;
			_bubble.TintColor = bubbleColor;
			_bubble.OverrideRenderPriority.ID = ClassRenderPriority.ID;
			_bubble.Render();

			// Show the speech bubble's tip
			// Skip this step if the speech bubble is too small
			float tipProgress = ParisMath.Clamp((_bubbleProgress - BUBBLE_TIP_PROGRESS_OFFSET) / BUBBLE_TIP_PROGRESS_SPAN, 0f, 1f);
			if (tipProgress > 0)
			{
				// Tip height is cut by progress; at progress 0.85 the factor is (0.85 - 0.7) / 0.3
				// = 0.5, so half the tip shows.
				var tipSize = new Vector2(_bubbleTip.Width, (int) (_bubbleTip.Height * tipProgress));
				var tipPos = bubblePosition + new Vector2(-_bubbleTip.Width / 2, -_bubbleTip.Height + 1);
				renderer.DrawTexture(_bubbleTip, Vector2.Zero, tipSize, tipPos, tipSize, bubbleColor, renderPriority);
			}

			// Show the text once the speech bubble is fully open
			if (_bubbleProgress >= 1f)
			{
				// Text starts at the bubble's top plus its top margin, horizontally centred on the
				// anchor because it is drawn with centred alignment.
				var messagePos = new Vector2(
					bubblePosition.X,
					bubblePos.Y + (_bubble.MarginTop) + MESSAGE_OFFSET_Y);

				// A single line is pushed down half a line height (6 pixels) so it sits in the
				// middle of the bubble.
				if (_messageLines.Count == 1)
				{
					// Center the single message line
					messagePos += MESSAGE_LINE_HEIGHT * Vector2.UnitY * 0.5f;
				}

				for (int i = 0; i < _messageLines.Count; i++)
				{
					renderer.DrawTextAligned(MESSAGE_FONT.GetFontIndex(), messagePos, _messageLines[i], Color.Black.WithAlpha(fadeProgress), Color.Transparent,
						Renderer.Alignment.Centered, 1f, renderPriority);
					messagePos += MESSAGE_LINE_HEIGHT * Vector2.UnitY;
				}
			}
		}
	}

	#region FSM

	private void StateHidden(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				_bubbleProgress = 0f;
				break;

			case FSM.StateStep.Destructor:
				break;

			case FSM.StateStep.Tick:
				break;

			case FSM.StateStep.PostTick:
			case FSM.StateStep.Render:
				break;
		}
	}

	private void StateOpening(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				_localTimer = 0f;
				break;

			case FSM.StateStep.Destructor:
				break;

			case FSM.StateStep.Tick:
				_localTimer += deltaTime;
				// Progress goes from 0 to 1 over 0.2 s; with a 0.1 s tick it is 0.5 after one
				// tick.
				_bubbleProgress = ParisMath.Clamp(_localTimer / OPENING_DURATION, 0f, 1f);
				
				if (_localTimer >= OPENING_DURATION)
				{
					_fsm.ChangeState((byte) States.Opened);
				}
				break;

			case FSM.StateStep.PostTick:
			case FSM.StateStep.Render:
				break;
		}
	}

	private void StateOpened(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				// Forcing 1 here guarantees the text appears even if the last Opening tick stopped
				// short of 1.
				_bubbleProgress = 1f;
				_localTimer = 0f;
				if (_shakeOnMessage)
				{
					// Shaking only starts once the bubble is fully open, so the text and the shake
					// appear together.
					_shakeTimer = SHAKE_DURATION;
				}
				break;

			case FSM.StateStep.Destructor:
				break;

			case FSM.StateStep.Tick:
				_localTimer += deltaTime;
				_shakeTimer = Math.Max(_shakeTimer - deltaTime, 0f);
				
				if (_localTimer >= OPENED_DURATION)
				{
					_fsm.ChangeState((byte) States.Closing);
				}
				break;

			case FSM.StateStep.PostTick:
			case FSM.StateStep.Render:
				break;
		}
	}

	private void StateClosing(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				_localTimer = 0f;
				break;

			case FSM.StateStep.Destructor:
				break;

			case FSM.StateStep.Tick:
				_localTimer += deltaTime;
				_bubbleProgress = ParisMath.Clamp(1f - _localTimer / OPENING_DURATION, 0f, 1f);

				if (_localTimer >= CLOSING_DURATION)
				{
					// With DisappearOnDone set, the object marks itself inactive instead of
					// returning to Hidden, leaving its removal to the owning game code.
					if (DisappearOnDone)
					{
						// Destroy this speech bubble
						Active = false;
					}
					else
					{
						_fsm.ChangeState((byte) States.Hidden);
					}
				}
				break;

			case FSM.StateStep.PostTick:
			case FSM.StateStep.Render:
				break;
		}
	}

	#endregion
}
