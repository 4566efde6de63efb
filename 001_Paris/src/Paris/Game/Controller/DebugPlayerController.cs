/*
 * Drives a test bot player by synthesizing movement input instead of reading a device. Each
 * GetDirection call computes one steering sample from three forces and pushes it into a short
 * queue, then returns the queue's average with Y negated. The forces are attraction to the average
 * position of players not run by this controller type, dispersion from other debug bots within 30
 * units, and repulsion from the nearest nearby player with a GamePlayerController. Controllers
 * join a shared static list on Reset and leave it on Deactivate, which is how bots see each other.
 * The only button ever reported is a single MenuAccept used to join, and Start marks the bot as
 * joined without it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.GameObject;
using CalteRia.System;
using CalteRia.Scene;
using Paris.System.Input;
using CalteRia.Controller;

using Paris.Game.Actor;
using Paris.Game.Data;

namespace Paris.Game.Controller
{
    public class DebugPlayerController : GamePlayerController
    {
        private bool _initialized = false;

        // Smoothing done by filling up a queue of previous directions and getting an average.
        private Queue<Vector2> _directions = new Queue<Vector2>(DIRECTION_QUEUE_SIZE);

        private static readonly float CENTER_OF_MASS_ATTRACTION_FACTOR = 0.1f;

        static float DISPERSION_FACTOR = 3f;
        /// <summary>
        /// A squared distance of 30 units, compared against squared lengths so no square root is
        /// needed.
        /// </summary>
        static float DISPERSION_DISTANCE_SQR = 30 * 30f;
        static float REPULSOR_DISTANCE_THRESHOLD = 30f;
        static float REPULSOR_DISTANCE_THRESHOLD_SQR = REPULSOR_DISTANCE_THRESHOLD * REPULSOR_DISTANCE_THRESHOLD;
        static float REPULSOR_FACTOR = 3f;

        static int DIRECTION_QUEUE_SIZE = 10;

        /// <summary>
        /// Shared by every instance, so each bot can find the other bots' owners when computing
        /// dispersion.
        /// </summary>
        static List<DebugPlayerController> ActiveControllers { get; set; } = new List<DebugPlayerController>();

        public Player Owner { get; set; }

        public DebugPlayerController() : base()
        {
            TestControllerDisconnection = false;
        }

        /// <summary>
        /// Registers this controller in the shared list and clears the join flag, so the next
        /// MenuAccept query reports a press again.
        /// </summary>
        override public void Reset()
        {
            base.Reset();
            ActiveControllers.Add(this);
            _initialized = false;
            TestControllerDisconnection = false;
        }

        override public void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
        }

        /// <summary>
        /// Disables the owner's body and marks it inactive, then unregisters and detaches the
        /// controller. The owner is only looked up among the players of the active scene.
        /// </summary>
        public void Deactivate()
        {
            foreach(IPlayer player in ((Scene2d)Scene2d.Active).Players.Values)
            {
                Player owner = (Player)player;

                if (owner != null && owner == Owner)
                {
                    owner.BodyComponent.Enabled = false;
                    owner.Active = false;
                    break;
                }
            }

            ActiveControllers.Remove(this);
            Owner = null;
            _initialized = false;
        }

        public void Start()
        {
            _initialized = true;
        }

        /// <summary>
        /// Every other action, and MenuAccept after its first query, reports false, so this bot
        /// never presses buttons through this path.
        /// </summary>
        override public bool IsJustTriggered(InputActionID action)
        {
            // Only trigger once per connection
            if (action.ID == "MenuAccept" && _initialized == false)
            {
                _initialized = true;
                return true;
            }

            return false;
        }

        override public Vector2 GetDirection(bool justPressed)
        {
            Vector2 direction = Vector2.Zero;

            // Returns zero unless the bot has joined, has an owner in a scene, and is not busy
            // with a bot target or a dodge.
            if (_initialized && Owner != null && Owner.Scene != null && Owner.PlayerBotTarget == null && Owner.PlayerBotDodged == false)
            {
                // Trims to one less than capacity so that, after this call's single enqueue, the
                // queue holds at most DIRECTION_QUEUE_SIZE (10) samples.
                while (_directions.Count > DIRECTION_QUEUE_SIZE - 1)
                {
                    _directions.Dequeue();
                }

                // Against a playfield X edge the sample is (1,1), and against the camera's
                // vertical bounds it is (1,0). These replace the steering forces for this call.
                if (Owner.BodyComponent.HasCollidedWithPlayfieldOnX)
                {
                    _directions.Enqueue(Vector2.One);
                }
                else if (Owner.BodyComponent.CameraCollision.Y != 0)
                {
                    _directions.Enqueue(Vector2.UnitX);
                }
                else
                {
                    Vector2? swamCenterOfMass = Vector2.Zero;
                    int swarmCount = 0;
                    foreach(IPlayer player in ((Scene2d)Scene2d.Active).Players.Values)
                    {
                        Player other = (Player)player;

                        if (other != Owner && other != null && other.PInfo != null && !(other.PInfo.Controller is DebugPlayerController))
                        {
                            swamCenterOfMass += other.Position2D;
                            swarmCount++;
                        }
                    }

                    if (swarmCount > 0)
                    {
                        // This gives the average position. With no qualifying players it becomes
                        // null, and the attraction term is dropped.
                        swamCenterOfMass = swamCenterOfMass.Value * 1.0f / swarmCount;
                    }
                    else
                    {
                        swamCenterOfMass = null;
                    }

                    // Starts at the owner's position and subtracts the offset to each other debug
                    // bot closer than 30 units. As a result, dispersion minus the owner's position
                    // is the negated sum of those offsets.
                    Vector2 dispersion = Owner.Position2D;
                    foreach (DebugPlayerController controller in ActiveControllers)
                    {
                        if (controller?.Owner != null)
                        {
                            if (controller?.Owner != Owner)
                            {
                                Vector2 dispVec = controller.Owner.Position2D - Owner.Position2D;
                                if (dispVec.LengthSquared() < DISPERSION_DISTANCE_SQR)
                                {
                                    dispersion -= dispVec;
                                }
                            }
                        }
                    }

                    // Assume there's only one menu player and they are repulsors
                    Vector2? repulsorPoint = null;
                    Player closestPlayingPlayer = null;
                    float closestDist = float.MaxValue;
                    // Finds the nearest player with any GamePlayerController, which includes other
                    // debug bots. repulsorPoint ends at that player's position only if it lies
                    // within 30 units.
                    foreach (IPlayer player in ((Scene2d)Scene2d.Active).Players.Values)
                    {
                        Player other = (Player)player;

                        if (other != Owner && other != null && other.PInfo != null && other.PInfo.Controller is GamePlayerController)
                        {
                            float dist = Vector2.DistanceSquared(other.Position2D, Owner.Position2D);

                            if (dist < closestDist)
                            {
                                closestDist = dist;
                                closestPlayingPlayer = other;

                                if (closestDist < REPULSOR_DISTANCE_THRESHOLD_SQR)
                                {   
                                    repulsorPoint = other.Position2D;
                                }
                            }
                        }
                    }

                    if (repulsorPoint != null)
                    {
                        // A random nudge keeps Normalize from being given a zero vector when both
                        // positions coincide.
                        if (repulsorPoint.Value == Owner.Position2D)
                        {
                            repulsorPoint += ParisMath.GetRandom(-Vector2.One, Vector2.One);
                        }

                        Vector2 awayVec = Vector2.Normalize(Owner.Position2D - repulsorPoint.Value);
                        float repulsorDist = Vector2.Distance(repulsorPoint.Value, Owner.Position2D);
                        // Shifts the point along the away direction by 30 minus the distance. At
                        // distance 20 it moves 10 toward the owner, so repulseForce becomes
                        // awayVec * 10 * 3, a push of 30 away. With no repulsor the point is the
                        // owner's position and the force is zero.
                        repulsorPoint += awayVec * (REPULSOR_DISTANCE_THRESHOLD - repulsorDist);
                    }
                    else
                    {
                        repulsorPoint = Owner.Position2D;
                    }

                    Vector2 cmAttraction = Vector2.Zero;
                    if (swamCenterOfMass != null)
                    {
                        cmAttraction = (swamCenterOfMass.Value - Owner.Position2D) * CENTER_OF_MASS_ATTRACTION_FACTOR;
                    }

                    Vector2 dispersionForce = (dispersion - Owner.Position2D) * DISPERSION_FACTOR;
                    Vector2 repulseForce = (Owner.Position2D - repulsorPoint.Value) * REPULSOR_FACTOR;

                    // The forces are summed with a random jitter. A result shorter than 10 units
                    // (mag 0.1) queues a zero sample, otherwise its unit direction is queued; for
                    // example, length 5 gives mag 0.05 and a zero sample.
                    Vector2 result = cmAttraction + dispersionForce + repulseForce + ParisMath.GetRandom(-Vector2.One, Vector2.One);
                    double mag = Math.Min((result.Length() / 100.0), 1.0);
                    if (mag > 0.1f)
                    {
                        _directions.Enqueue(Vector2.Normalize(result));
                    }
                    else
                    {
                        _directions.Enqueue(Vector2.Zero);
                    }
                }

                
                foreach (Vector2 v in _directions)
                {
                    direction += v;
                }

                // Count is at least 1 here because a sample was just enqueued, so the division is
                // defined.
                direction /=_directions.Count;
                direction.Y = -direction.Y;
            }
            
            return direction;
        }
    }
}
