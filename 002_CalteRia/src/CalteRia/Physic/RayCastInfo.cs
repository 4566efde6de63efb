using System;
using Microsoft.Xna.Framework;

namespace CalteRia.Physic
{

    public class RayCastInfo
    {
        private Vector2 _start;
        private Vector2 _end;

        public RayCastInfo(Vector2 start, Vector2 end, DirectionTests testMask, PlayfieldFlag tileMask,
            CollisionFlag collisionMask)
        {
            Start = start;
            End = end;
            TileMask = tileMask;
            // Must come after Start and End, because their setters recompute TestMask and would
            // overwrite the mask passed in.
            TestMask = testMask;
            CollisionMask = collisionMask;
        }
        /// <summary>
        /// Works out the DirectionTests from the start and end of the ray.
        /// </summary>
        /// <param name="start">Start of the ray.</param>
        /// <param name="end">End of the ray.</param>
        /// <param name="tileMask">The PlayfieldFlags to check.</param>
        /// <param name="collisionMask">The CollisionFlags to check.</param>
        public RayCastInfo(Vector2 start, Vector2 end, PlayfieldFlag tileMask, CollisionFlag collisionMask)
        {
            Start = start;
            End = end;
            TileMask = tileMask;
            CollisionMask = collisionMask;
        }

        public Vector2 Start
        {
            get { return _start; }
            set
            {
                _start = value;
                // In the constructors this runs while End is still the zero vector; the End setter
                // then recomputes the mask from the real pair.
                SetCollisionTests();
            }
        }
        public Vector2 End
        {
            get { return _end; }
            set
            {
                _end = value;
                SetCollisionTests();
            }
        }

        public PlayfieldFlag TileMask { get; set; }

        public CollisionFlag CollisionMask { get; set; }

        /// <summary>
        /// Which axes need to be tested. Handled automatically in the
        /// unspecified DirectionTests constructor.
        /// </summary>
        public DirectionTests TestMask { get; set; }
        /// <summary>
        /// If true, will report an impact if the start of the ray is contained by a body.
        /// This is useful for testing if you are allowed to jump, since you will always
        /// be inside a tile by nature of the fact that you are against them :).
        /// </summary>
        public bool TestStartContainedByBody { get; set; }

        public Func<RayCastInfo, RigidBody, bool> BodyFilter { get; set; }

        public object Userdata { get; set; }

        public bool IgnoreFallThru { get; set; }
        public bool IgnorePlayfieldBodies { get; set; }
        public bool IgnorePlayfieldTiles { get; set; }

        public RigidBody IgnoreBody { get; set; }

        /// <summary>
        /// Runs whenever Start or End changes, so a TestMask set by hand is lost on the next move.
        /// An axis with no change adds no flag. For example, start (2,2) to end (0,5) gives Left |
        /// Down, and equal points give 0.
        /// </summary>
        private void SetCollisionTests()
        {
            TestMask = 0;
            var ch = End - Start;
            if (ch.X != 0)
            {
                TestMask |= (ch.X < 0) ? DirectionTests.Left : DirectionTests.Right;
            }
            if (ch.Y != 0)
            {
                TestMask |= (ch.Y < 0) ? DirectionTests.Ceiling : DirectionTests.Floor;
            }
        }
    }
}
