/*
 * Floating damage numbers kept in one list per player id. Add builds an item for positive damage,
 * with a StringBuilder taken round-robin from a fixed pool. Tick ages items and removes expired
 * ones, and Render draws one player's list. Each item moves through a Vector3Displacement, blinks
 * out over its last stretch of life, and can jitter sideways through a short table of pixel
 * offsets.
 */
using CalteRia.Graphics;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CalteRia.Effects;
using System.Diagnostics.CodeAnalysis;
using Paris;

namespace CalteRia.Damage
{
    public class DamageDisplay
    {
        #region Consts
        
        /// <summary>
        /// Sets the number of per-player lists. Add ignores player ids of 4 or more and Render
        /// draws nothing for them.
        /// </summary>
        private const int MAX_DISPLAYS = 4;
        private static readonly float SHAKE_FRAME_DELAY = 0.03f;
        /// <summary>
        /// Each 0.03 s step selects the next horizontal pixel offset. After the six entries (0.18
        /// s) the number stops shaking.
        /// </summary>
        private static readonly float[] SHAKE_FRAME_OFFSET = new float[] { 0, -2, 2, -2, 1, -1 };
        /// <summary>
        /// Sixty builders of initial capacity 6, created once in the constructor and reused instead
        /// of making new strings.
        /// </summary>
        private const int STRINGBUILDER_POOL = 60;
        private const int STRINGBUILDER_SIZE = 6;
        #endregion

        #region Static Vars

        // Singleton
        public static DamageDisplay Singleton { get; } = new DamageDisplay();

        #endregion


        #region Members
        private List<DisplayItem>[] _displayItems = new List<DisplayItem>[MAX_DISPLAYS];
        private StringBuilder[] _stringBuilderPool = new StringBuilder[STRINGBUILDER_POOL];
        /// <summary>
        /// The index of the next pool builder to hand out.
        /// </summary>
        private int _currentStringBuilder = 0;

        #endregion

        #region Constructors
        private DamageDisplay()
        {
            for( int i = 0; i < MAX_DISPLAYS; ++i )
            {
                _displayItems[i] = new List<DisplayItem>();
            }

            for( int i = 0; i < STRINGBUILDER_POOL; ++i )
            {
                _stringBuilderPool[i] = new StringBuilder(STRINGBUILDER_SIZE);
            }
        }
        #endregion


        #region Member Methods
        public void Add(int fontID, int playerID, bool isShaking, float timeFactor, Scene2d scene, Vector3 position, int dmg, Color color, Color outline)
        {
            // Zero or negative damage creates no item.
            if( dmg > 0 )
            {
                // We don't ever reach MAX_DISPLAYS, so do ensure there's never an overflow
                if( playerID < MAX_DISPLAYS )
                {
                    // The item keeps the pool builder itself and rewrites it in SetValue.
                    _displayItems[playerID].Add(new DisplayItem(fontID, dmg, isShaking, timeFactor, color, outline, position, _stringBuilderPool[_currentStringBuilder]));

                    // The index wraps after 59 back to 0, so builders are reused in a cycle of 60.
                    _currentStringBuilder++;
                    if( _currentStringBuilder >= STRINGBUILDER_POOL )
                        _currentStringBuilder = 0;
                }
            }
        }

        public void Reset()
        {
            for( int i = 0; i < MAX_DISPLAYS; i++ )
            {
                _displayItems[i].Clear();
            }
        }

        public void Tick(float deltaTime)
        {
            // :: DAMAGE DISPLAY ITEMS ::
            for( int i = 0; i < MAX_DISPLAYS; i++ )
            {
                List<DisplayItem> dam = _displayItems[i];
                // Iterating from the end keeps RemoveAt from shifting an item that has not been
                // visited yet.
                for( int j = dam.Count - 1; j >= 0; --j )
                {
                    dam[j].Tick(deltaTime);
                    if( dam[j].Done )
                        dam.RemoveAt(j);
                }
            }
        } // Tick

        public void Render(int playerID)
        {
            if( playerID < MAX_DISPLAYS )
            {
                List<DisplayItem> indicators = _displayItems[playerID];
                // Items are drawn from newest to oldest.
                for( int j = indicators.Count - 1; j >= 0; --j )
                {
                    indicators[j].Render();
                }
            }
        }

        #endregion // Member methods


        #region Private Classes

        // Holds the damage display items ("123", "0" etc).
        private class DisplayItem
        {
            private const float DURATION = 1.5f;
            private const float FADE_DURATION = 0.7f;
            /// <summary>
            /// Being false, the blinking branch in Tick is the one that runs.
            /// </summary>
            private const bool FADE_CAN_ALPHA_FADE = false; // Old way of doing Fadeout with XNA text was blinking. New way (FADE_CAN_ALPHA_FADE == false) was using alpha value which worked much better. Made this a boolean const in case we need a workaround for the blinking effect.
            private const float FADE_BLINK_INTERVAL = 0.07f;
            /// <summary>
            /// Applied divided by timeFactor, so slower items accelerate less.
            /// </summary>
            private static readonly Vector3 ACCELERATION = new Vector3(0, 100, 0);
            private static readonly Vector3 SPEED = new Vector3(0, -60, 0);
            private static readonly Vector3 MAX_SPEED = new Vector3(0, 0, 0);

            private Color _color;
            private Color _outline;
            private Vector3Displacement _displacement;
            private StringBuilder _damageString = null;
            private float _duration = 0;
            private int _fontID = 0;
            private float _timeFactor = 1.0f;
            private bool _isShaking = false;
            private float _shakeTimer = 0;


            // Static
            private static bool _shouldGoRight = true;
            /// <summary>
            /// Set true and read only by SetSpeed.
            /// </summary>
            private static bool _isNewDamageDisplay = true;

            // CTOR
            public DisplayItem(int fontID, int dmg, bool isShaking, float timeFactor, Color color, Color outline, Vector3 positon, StringBuilder builder)
            {
                _fontID = fontID;
                _color = color;
                _outline = outline;

                _timeFactor = timeFactor;
                _isShaking = isShaking;
                _shakeTimer = 0.0f;

                _displacement = new Vector3Displacement();
                _displacement.Position = positon;

                // Life scales with timeFactor. A factor of 2 gives 3 s, with blinking in the last
                // 1.4 s.
                _duration = DURATION * timeFactor;

                _damageString = builder;

                SetValue(dmg);
                SetSpeed();
            }


            public bool Done
            {
                get { return _duration <= 0.0f; }
            }

            // Methods
            public void Tick(float deltaTime)
            {
                _duration -= deltaTime;
                _displacement.Tick(deltaTime);

                // Fading out
                bool VisibleState = false;

                // Fading starts once remaining life drops below 0.7 s scaled by the same factor.
                if( _duration < FADE_DURATION * _timeFactor ) // time is up, display fading out
                {
                    if( !FADE_CAN_ALPHA_FADE )
                    {
                        // % and * bind left to right, so the number shows in the first 0.035 s of
                        // each 0.07 s window. At 0.50 s, 0.50 % 0.07 is 0.01, doubled to 0.02, so
                        // it is shown; at 0.55 s the remainder 0.06 doubles to 0.12, so it is
                        // hidden.
                        VisibleState = (_duration % FADE_BLINK_INTERVAL * 2) < FADE_BLINK_INTERVAL;
                        _color.A = VisibleState ? (byte)255 : (byte)0;
                        _outline.A = VisibleState ? (byte)255 : (byte)0;
                    }
                }

                // Counts up even after the shake table runs out; Render then adds no offset.
                _shakeTimer += deltaTime;
            }


            // Render the item
            public void Render()
            {
                Renderer r = Renderer.Singleton;

                Vector2 pos = _displacement.Position.ToVector2();

                // Apparently interpolation was broken somehow. The way it is now, the shaking is offset-based nice frames.
                if( _isShaking )
                {
                    // Each step is 0.03 s, so a timer of 0.07 gives step 2 and a +2 px offset.
                    int factor = (int)(_shakeTimer / SHAKE_FRAME_DELAY);
                    if( factor < SHAKE_FRAME_OFFSET.Length )
                    {
                        pos += SHAKE_FRAME_OFFSET[factor] * Vector2.UnitX;
                    }
                }

                r.DrawTextAligned(_fontID, pos, _damageString.ToString(), _color, _outline, Renderer.Alignment.Centered);
            }


            private void SetValue(int dmg)
            {
                _damageString.Clear();

                // Avoid version GC allocation to improve performance
                _damageString.Concat(dmg);
            }

            // Set the speed of the indicator
            private void SetSpeed()
            {
                // A shaking number gets zero starting speed, so it jitters in place rather than
                // rising.
                Vector3 direction = !_isShaking ? SPEED : Vector3.Zero;
                Vector3 maxSpeed = MAX_SPEED;

                // New damage display, don't block timers against restriction of different directions.
                // Otherwise, restrict MP Damange Display damage popups to be a different direction
                // than the previous one.
                if( !_isNewDamageDisplay )
                {
                    if( _shouldGoRight )
                    {
                        // Mirrors only the X parts; the base speed and the speed cap both have X =
                        // 0.
                        direction.X = -direction.X;
                        maxSpeed.X = -maxSpeed.X;
                    }
                }

                // set direction
                _displacement.Speed = direction;

                // Set acceleration, scale it by the timeFactor
                _displacement.Acceleration = ACCELERATION / _timeFactor;

                // The static _shouldGoRight flips after every item, for items of all players
                // alike.
                _displacement.MaxSpeed = maxSpeed;

                // Next instance should display the damage on the other side
                _shouldGoRight = !_shouldGoRight;
            }

        } // DisplayItem

        #endregion
    }
}
