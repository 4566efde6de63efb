/*
 * Places option animations evenly around a circle and turns a held input direction into a choice.
 * SetInputDirection records the option nearest the direction, and Tick commits it once it holds
 * steady. Releasing the input then fires OptionSelected with the committed index. Render draws
 * every option from one shared animation object, moving it to each option's spot in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Paris;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.System;

namespace Paris.Game.Menu.Control
{
	/// <summary>
	/// Present a wheel with options.
	/// </summary>
	public class WheelSelectionControl : MenuObject
	{
		public delegate void OnSelection(int index);

		public const int INVALID_SELECTION = -1;

		/// <summary>
		/// Candidate from the last Tick, compared with the current one to tell whether the input
		/// has held still.
		/// </summary>
		int _previousInternalSelection = WheelSelectionControl.INVALID_SELECTION;

		int _currentInternalSelection = WheelSelectionControl.INVALID_SELECTION;

		/// <summary>
		/// Seconds the candidate has stayed unchanged; cleared when it changes or a choice is
		/// committed or reported.
		/// </summary>
		float _selectionDelay = 0f;

		AnimatedObject2d _optionsAnim = new AnimatedObject2d();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[global::System.ComponentModel.Category("Instance")]
		[global::System.ComponentModel.Description("Radius of the wheel")]
		public int Radius { get; set; } = 10;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[global::System.ComponentModel.Category("Instance")]
		[global::System.ComponentModel.Description("Animation set for the options")]
		[AnimationPath]
		public string OptionsAnim
		{
			get
			{
				return _optionsAnim.AnimationSetPath;
			}

			set
			{
				_optionsAnim.AnimationSetPath = value;
				// An empty path hides the options animation.
				_optionsAnim.Visible = (value != "");
			}
		}

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[global::System.ComponentModel.Category("Instance")]
		[global::System.ComponentModel.Description("Invalid option")]
		public AnimationID InvalidSelection { get; set; } = new AnimationID();

		public List<AnimationID> Options { get; set; } = new List<AnimationID>();

		public OnSelection OptionSelected { get; set; }

		public int Selection { get; private set; } = WheelSelectionControl.INVALID_SELECTION;

		public override void Init()
		{
			base.Init();
			// Binds the invalid-option animation to the same animation set the options draw from.
			InvalidSelection.Source = _optionsAnim;
		}

		public override void Uninit()
		{
			base.Uninit();

			// Drops the callback so nothing is reported after uninit.
			OptionSelected = null;
		}

		public override void Reset()
		{
			base.Reset();
			_currentInternalSelection = WheelSelectionControl.INVALID_SELECTION;
			_previousInternalSelection = WheelSelectionControl.INVALID_SELECTION;
			_selectionDelay = 0f;
			Selection = WheelSelectionControl.INVALID_SELECTION;
		}

		public override void SetInputDirection(Vector2 dir)
		{
			base.SetInputDirection(dir);

			if (dir.LengthSquared() > 0 && Options.Count > 0)
			{
				int bestIndex = 0;
				float bestValue = float.MinValue;
				float radianJumpIncrement = MathHelper.TwoPi / Options.Count;
				float currentAngle = 0f;
				for (int i = 0; i < Options.Count; i++)
				{
					// The input's Y is negated before the dot product, and the option direction
					// with the largest dot wins. Options are spaced TwoPi / Count apart from angle
					// 0, so 4 options sit at 0, π/2, π and 3π/2.
					float d = ParisMath.Dot(dir * new Vector2(1, -1), ParisMath.Vector2FromAngle(currentAngle));
					if (d > bestValue)
					{
						bestIndex = i;
						bestValue = d;
					}
					currentAngle += radianJumpIncrement;
				}

				_currentInternalSelection = bestIndex;
			}
			else
			{
				// A zero direction or no options means no candidate, which UpdateCurrentSelection
				// treats as the input being released.
				_currentInternalSelection = WheelSelectionControl.INVALID_SELECTION;
			}
		}

		public void AddOption(String animName)
		{
			AnimationID aid = new AnimationID(animName);
			aid.Source = _optionsAnim;
			Options.Add(aid);
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);

			// Ensure every option has a source.
			foreach (var option in Options)
			{
				// Catches options put straight into the public list rather than through AddOption.
				if (option.Source == null)
				{
					option.Source = _optionsAnim;
				}
			}

			UpdateCurrentSelection(deltaTime);
		}

		private void UpdateCurrentSelection(float deltaTime)
		{
			// A candidate is committed only after it stays the same across Ticks: with deltaTime
			// 0.02 the delay reads 0.02, 0.04 and then 0.06, so it commits on the third steady
			// Tick.
			if (_currentInternalSelection == _previousInternalSelection)
			{
				if (_currentInternalSelection != WheelSelectionControl.INVALID_SELECTION)
				{
					_selectionDelay += deltaTime;
					if (_selectionDelay > 0.05f)
					{
						// commit choice otherwise as it is the one selected
						Selection = _currentInternalSelection;
						_selectionDelay = 0f;
					}
				}
				else
				{
					// After the input has stayed released for the same delay, a committed
					// Selection is reported once and then cleared.
					_selectionDelay += deltaTime;
					if (_selectionDelay > 0.05f)
					{
						if (Selection != WheelSelectionControl.INVALID_SELECTION)
						{
							_selectionDelay = 0f;
							_currentInternalSelection = WheelSelectionControl.INVALID_SELECTION;
							_previousInternalSelection = WheelSelectionControl.INVALID_SELECTION;
							if (OptionSelected != null)
							{
								OptionSelected(Selection);
							}
							Selection = WheelSelectionControl.INVALID_SELECTION;
						}
					}
				}
			}
			else
			{
				// Any change of candidate restarts the wait.
				_selectionDelay = 0f;
			}
			_previousInternalSelection = _currentInternalSelection;
		}

		public override Rectangle GetSelectionZone()
		{
			// Square of side 2 * Radius centred on Position.
			return new Rectangle((int)Position.X - Radius, (int)Position.Y - Radius, Radius * 2, Radius * 2);
		}

		public override void Render()
		{
			base.Render();

			int numAnim = Options.Count;

			if (numAnim > 0)
			{
				// 360 / numAnim is integer division, so 7 options step 51 degrees each.
				float angleJump = ParisMath.DegreeToRadian(360 / numAnim);

				float curAngle = 0f;
				for (int i = 0; i < numAnim; i++)
				{
					Vector2 pos = Position2D + ParisMath.Vector2FromAngle(curAngle) * Radius;
					_optionsAnim.SetPosition(pos);

					// Fall back to the option index for invalid animations.
					int animIdx = i;
					// The option's animation id replaces the index unless it is negative.
					animIdx = Options[i].GetAnimID();
					if (animIdx < 0)
					{
						animIdx = i;
					}

					_optionsAnim.Render(GetRenderPriority(), animIdx, 0);
					curAngle += angleJump;
				}
			}
		}

		public override void RenderEditor()
		{
			base.RenderEditor();

			var renderer = Renderer.Singleton;

			// Counts animations in the set rather than Options, so the editor shows every
			// animation, using option ids only for indices that have an option.
			int numAnim = _optionsAnim.AnimationCount;

			if (numAnim > 0)
			{
				float angleJump = ParisMath.DegreeToRadian(360 / numAnim);

				float curAngle = 0f;
				for (int i = 0; i < numAnim; i++)
				{
					Vector2 pos = Position2D + ParisMath.Vector2FromAngle(curAngle) * Radius;
					_optionsAnim.SetPosition(pos);
					
					// fall back to the index if the animation is invalid:
					int animIdx = i;
					if (i < Options.Count)
					{
						animIdx = Options[i].GetAnimID();
						if (animIdx < 0)
						{
							animIdx = i;
						}
					}
					
					_optionsAnim.Render(GetRenderPriority(), animIdx, 0);
					curAngle += angleJump;
				}
			}
		}
	}
}
