/*
 * Moves an owner object from its current 2D position toward a destination over a duration, shaping
 * each axis with its own curve. A Start call records the start point and the offset to the
 * destination and sets the duration. Each later PostTick advances progress by deltaTime over
 * duration and writes the new position to the owner.
 */
using Microsoft.Xna.Framework;
using static CalteRia.Types.ParisCurve;
using System;
using CalteRia.Types;
using Paris;

namespace CalteRia.Gameplay {
    public class CurveFollower {
        private GameObject2d _owner;

        private float _stateProgress;
        private float _duration;
        ParisCurve _curveX;
        ParisCurve _curveY;
        private Vector2 _movementInitialPosition;
        private Vector2 _movementTargetPositionDelta;

        public CurveFollower(GameObject2d owner, ParisCurve curveX, ParisCurve curveY) {
            _owner = owner;
            _curveX = curveX;
            _curveY = curveY;
        }

        public void Init() {
        }

        /// <summary>
        /// Only rewinds progress; the start point and offset stay, so PostTick would replay the
        /// last move.
        /// </summary>
        public void Reset() {
            _stateProgress = 0;
        }

        /// <summary>
        /// Captures the owner's position at this moment as the start, so moving the owner
        /// afterwards does not change the path.
        /// </summary>
        void Setup(Vector2 destination) {
            Reset();
            _movementInitialPosition = _owner.Position2D;
            _movementTargetPositionDelta = destination - _movementInitialPosition;
            _stateProgress = 0;
        }

        public void StartWithTime(Vector2 destination, float duration) {
            Setup(destination);
            _duration = duration;
        }

        public void StartWithSpeed(Vector2 destination, float speed) {
            Setup(destination);
            // Duration is distance over speed: from (0,0) to (30,40) at speed 10 the length is 50,
            // so the move takes 5.
            _duration = _movementTargetPositionDelta.Length() / speed;
        }

        public void PostTick(float deltaTime) {
            // Progress is left unclamped so HasReachedDestination turns true once it passes 1;
            // only the curve input is clamped to 0..1.
            _stateProgress += deltaTime / _duration;

            var deltaPosition = Vector2.Zero;
            // The curve output scales the absolute offset and the sign restores direction: an X
            // offset of -30 and a curve value of 0.5 give -15. A null curve leaves that axis at
            // its start value.
            if (_curveX != null) deltaPosition.X = Math.Abs(_movementTargetPositionDelta.X) * _curveX.Evaluate(ParisMath.Clamp(_stateProgress, 0, 1)) * Math.Sign(_movementTargetPositionDelta.X);
            if (_curveY != null) deltaPosition.Y = Math.Abs(_movementTargetPositionDelta.Y) * _curveY.Evaluate(ParisMath.Clamp(_stateProgress, 0, 1)) * Math.Sign(_movementTargetPositionDelta.Y);

            _owner.Position2D = _movementInitialPosition + deltaPosition;
        }

        public bool HasReachedDestination { get => _stateProgress >= 1; }
        public float Progress => _stateProgress;
    }
}
