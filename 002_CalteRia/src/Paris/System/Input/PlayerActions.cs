namespace Paris.System.Input;

// Actions normally control Playfield objects
// Exact mapping of Action to buttons handled in InputSystem or gameplay
public enum PlayerActions
{
	// Platform agnostic buttons used for reusability
	PlayerJump,
	PlayerAttack,
	PlayerBackflip,
	PlayerSpecialAttack,
	PlayerMoveAnalogUp,
	PlayerMoveAnalogDown,
	PlayerMoveAnalogLeft,
	PlayerMoveAnalogRight,
	/// <summary>
	/// Digital movement is separate from the analog entries above, so each direction appears twice.
	/// </summary>
	PlayerMoveDigitalUp,
	PlayerMoveDigitalDown,
	PlayerMoveDigitalLeft,
	PlayerMoveDigitalRight,
	PlayerTaunt,
	PlayerCheerUpRevive,
	PlayerVictoryCheat,
	PlayerJumpAttack, // no default mapping. Used by the script system.
	/// <summary>
	/// Count is 16: four actions, eight movement directions and four more.
	/// </summary>
	Count
}
