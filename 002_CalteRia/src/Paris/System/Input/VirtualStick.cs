/*
 * Turns touches inside a screen rectangle into an analog direction and a nine-state compass
 * reading. Tick polls the touch panel, and each touch inside ValidRegion goes through
 * CalcDirection. CalcDirection measures the touch against the pad centre from the touch InputData
 * and applies the dead and full zones. It then passes the length to ComputeStickState, which picks
 * a state and snaps near-axis directions. The previous frame's Direction survives only in
 * OldDirection, copied at the start of Tick.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using CalteRia.Context;
using System;

namespace Paris.System.Input
{
    public class VirtualStick
    {
        public Rectangle ValidRegion { get; private set; } = new Rectangle();
        public Vector2 Direction { get; private set; } = Vector2.Zero;
        public Vector2 OldDirection { get; set; } = Vector2.Zero;

        /// <summary>
        /// Count is one past the last compass value.
        /// </summary>
        public enum StickState
        {
            Idle = 0,
            Top,
            TopRight,
            Right,
            RightBottom,
            Bottom,
            BottomLeft,
            Left,
            LeftTop,
            Count
        }

        InputData _data = null;
        /// <summary>
        /// Found lazily as the first Touch-source input of the PlayerMoveAnalogUp action. While
        /// none is found it stays null and the search reruns on each access. CalcDirection
        /// dereferences it, so it must resolve before a touch lands in the region.
        /// </summary>
        public InputData Data
        {
            get
            {
                if (_data == null)
                {
                    InputActionID actionID = new InputActionID(PlayerActions.PlayerMoveAnalogUp.ToString());
                    InputAction actionData = InputActionManager.Singleton.GetAction(actionID);
                    if (actionData != null && actionData.GetInputs(ParisInputType.Touch).Count > 0)
                    {
                        foreach (InputData d in actionData.GetInputs(ParisInputType.Touch))
                        {
                            if (d.Source == InputSource.Touch)
                            {
                                _data = d;
                                break;
                            }

                        }
                    }
                }
                return _data;
            }
        }
        public StickState State { get; private set; } = StickState.Idle;

        public VirtualStick(Rectangle region)
        {
            ValidRegion = region;
        }

        /// <summary>
        /// Every valid touch recomputes Direction, so with several touches in the region the last
        /// in the collection wins. With none, Direction is zeroed and State is set to Idle.
        /// </summary>
        public void Tick(float dt)
        {
            OldDirection = Direction;
            TouchCollection tc = TouchPanel.GetState();
            bool foundValidTouch = false;
            if (tc.Count > 0)
            {
                for (int i = 0; i < tc.Count; i++)
                {
                    Vector2 pos = tc[i].Position;
                    if (IsTouchValid(pos))
                    {
                        CalcDirection(pos);
                        foundValidTouch = true;
                    }
                }
            }

            if (!foundValidTouch)
            {
                Direction = Vector2.Zero;
                State = StickState.Idle;
            }
        }

        bool IsTouchValid(Vector2 pos)
        {
            return ValidRegion.Contains(pos);
        }

        void CalcDirection(Vector2 pos)
        {
            // Make pos relative to center of controls
            Vector2 PadPosition = Data.Position + new Vector2(InputData.PadXAxis, InputData.PadYAxis);

            // Figure out the legimate diameter of the controls
            float diameter = Math.Min(ValidRegion.Width, ValidRegion.Height) * 0.5f;

            // Calculate Direction and Squared Direction
            Direction = (pos - PadPosition) / diameter;
            // Screen Y grows downward, so Y is negated to make up positive. With a 400 by 300
            // region the divisor is 150, so a touch 75 pixels right of and 150 above the centre
            // gives (0.5, -1), then (0.5, 1).
            Direction *= new Vector2(1.0f, -1.0f);
            float length = Direction.Length();

            // Check if torque point is beyond deadzone and clamp it
            if (length < Data.Deadzone + (Data.Deadzone * InputData.CustomScaleFactor * InputData.PadScale))
            {
                // Both thresholds scale by (1 + CustomScaleFactor·PadScale): a Deadzone of 0.1
                // with a product of 0.5 cuts at 0.15.
                Direction = Vector2.Zero;
            }
            else if (length >= Data.FullZone + (Data.FullZone * InputData.CustomScaleFactor * InputData.PadScale) || length >= 1.0f)
            {
                // Past the full zone or the edge the vector becomes unit length, so the state
                // logic receives length 1.
                length = 1.0f;
                Direction = Vector2.Normalize(Direction);
            }

            // Compute stick state
            ComputeStickState(length);
        }

        /// <summary>
        /// A nonzero vector with exactly one zero component matches neither branch, so State keeps
        /// its previous value. Otherwise the angle in degrees falls into a sector. The 60-degree
        /// cardinal sectors snap Direction onto their axis at the given length, while the 30-degree
        /// diagonal sectors keep the raw vector. For example, 45 degrees gives TopRight with
        /// Direction unchanged, and 80 degrees gives Top with Direction (0, length).
        /// </summary>
        void ComputeStickState(float length)
        {
            if (Direction == Vector2.Zero)
            {
                State = StickState.Idle;
            }
            else if (Direction.X != 0 && Direction.Y != 0)
            {
                double angle = Math.Atan2(Direction.Y, Direction.X);
                angle *= 180.0 / Math.PI;
                if (angle < 30 && angle >= -30)
                {
                    State = StickState.Right;
                    Direction = new Vector2(1.0f, 0.0f) * length;
                }
                else if (angle >= 30 && angle < 60)
                {
                    State = StickState.TopRight;
                }
                else if (angle >= 60 && angle < 120)
                {
                    State = StickState.Top;
                    Direction = new Vector2(0.0f, 1.0f) * length;
                }
                else if (angle >= 120 && angle < 150)
                {
                    State = StickState.LeftTop;
                }
                else if (angle >= 150 || angle < -150)
                {
                    // Left covers both ends of Atan2's range, 150 to 180 and -180 to -150 degrees.
                    State = StickState.Left;
                    Direction = new Vector2(-1.0f, 0.0f) * length;
                }
                else if (angle >= -150 && angle < -120)
                {
                    State = StickState.BottomLeft;
                }
                else if (angle >= -120 && angle < -60)
                {
                    State = StickState.Bottom;
                    Direction = new Vector2(0.0f, -1.0f) * length;
                }
                else
                {
                    // The remaining range, -60 to -30 degrees.
                    State = StickState.RightBottom;
                }
            }
        }
    }
}
