/*
 * Maps the game's named input actions onto a base player controller and keeps them updated each
 * frame. Reset builds every action ID from its action name, Tick advances each one with the
 * controller's input type and handle, and GetDirection combines the analog and digital movement
 * actions. Subclasses override these pieces to feed scripted or network input through the same
 * interface.
 */
using Paris.System.Input;
using CalteRia.Controller;
using CalteRia.GameObject;
using Microsoft.Xna.Framework;

namespace Paris.Game.Controller
{
	/// <summary>
	/// Player controller specifically for having game controls (for game objects to read).
	/// </summary>
	public class GamePlayerController : PlayerController
	{
		public InputDirectionActionID MovementAnalog { get; private set; }
		public InputDirectionActionID MovementDigital { get; private set; }
		public InputActionID JumpAction { get; private set; }
		public InputActionID BackflipAction { get; private set; }
		public InputActionID AttackAction { get; private set; }
		public InputActionID SpecialAttackAction { get; private set; }
		public InputActionID TauntAction { get; private set; }
		public InputActionID CheerUpReviveAction { get; private set; }
		public InputActionID VictoryCheatAction { get; private set; }
		public InputActionID JumpAttackAction { get; private set; }
		public InputActionID ShowPlayerIDAction { get; private set; }
		public InputActionID GamePause { get; private set; }

        public GamePlayerController() { }

        /// <summary>
        /// Recreates every action ID, discarding any state the previous ones held. Reset has to run
        /// before Tick, which uses the actions without null checks.
        /// </summary>
        override public void Reset()
		{
			base.Reset();

			MovementAnalog = new InputDirectionActionID("PlayerMoveAnalog");
			MovementDigital = new InputDirectionActionID("PlayerMoveDigital");
			JumpAction = new InputActionID("PlayerJump");
            BackflipAction = new InputActionID("PlayerBackflip");
			AttackAction = new InputActionID("PlayerAttack");
            SpecialAttackAction = new InputActionID("PlayerSpecialAttack");
            TauntAction = new InputActionID("PlayerTaunt");
            CheerUpReviveAction = new InputActionID("PlayerCheerUpRevive");
            VictoryCheatAction = new InputActionID("PlayerVictoryCheat");
            ShowPlayerIDAction = new InputActionID("ShowPlayerID");
            JumpAttackAction = new InputActionID("PlayerJumpAttack");
			GamePause = new InputActionID("PlayerPause");
		}

		override public void Tick(float deltaTime)
		{
			// The base tick runs first, then each action is advanced. An action added in Reset
			// must also be ticked here, or it will never update.
			base.Tick(deltaTime);

			MovementAnalog.Tick(_inputType, InputHandle, deltaTime);
            MovementDigital.Tick(_inputType, InputHandle, deltaTime);
            JumpAction.Tick(_inputType, InputHandle, deltaTime);
            BackflipAction.Tick(_inputType, InputHandle, deltaTime);
			AttackAction.Tick(_inputType, InputHandle, deltaTime);
            SpecialAttackAction.Tick(_inputType, InputHandle, deltaTime);
            TauntAction.Tick(_inputType, InputHandle, deltaTime);
            CheerUpReviveAction.Tick(_inputType, InputHandle, deltaTime);
            VictoryCheatAction.Tick(_inputType, InputHandle, deltaTime);
            ShowPlayerIDAction.Tick(_inputType, InputHandle, deltaTime);
            JumpAttackAction.Tick(_inputType, InputHandle, deltaTime);
			GamePause.Tick(_inputType, InputHandle, deltaTime);
		}

		override public Vector2 GetDirection(bool justPressed)
		{
			// Analog and digital are summed, not clamped, so if both report (1,0) the result is
			// (2,0).
			Vector2 direction = Vector2.Zero;

			if (MovementAnalog != null)
			{
				direction += GetDirection(MovementAnalog, justPressed);
			}

			if (MovementDigital != null)
			{
				direction += GetDirection(MovementDigital, justPressed);
			}

			return direction;
		}
	}
}
