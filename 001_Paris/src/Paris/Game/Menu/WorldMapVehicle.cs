/*
 * Moves a world-map vehicle between waypoints, either as a van that follows chains of path links
 * or as a blimp that flies freely inside a zone. StartMove picks a link from the current waypoint
 * by input direction, and GetPath expands that link into a link chain. Each Tick (auto drive) or
 * UpdateMove (manual) then feeds time into FollowPath. FollowPath turns accumulated time into a
 * progress fraction through SetVehiclePositionOnPath; when that fraction passes an end, it
 * advances to the next link and asks GetNewDestination for the next straight or quarter-circle
 * segment. Arriving parks the vehicle through SetCurrentWaypoint, which also decides whether to
 * switch between van and blimp, and WritePacket and ReadPacket exchange this state for sync and
 * rebuild the link chain on the reading side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.System.Attributes;
using CalteRia.Scene;
using Paris.Game.HUD;
using Paris.System.Utilities;
using System.IO;

namespace Paris.Game.Menu
{
    [DirectInstance]
    public class WorldMapVehicle : AnimatedGameObject
    {
        public override bool ShouldGameSync
        {
            get
            {
                return true;
            }
        }

        public HUD.WorldMap WorldMap { get; set; }

        public WorldMapWaypoint CurrentWaypoint { get; private set; }

        /// <summary>
        /// While moving backward the vehicle heads back to the waypoint it left, so the destination
        /// flips with the travel direction.
        /// </summary>
        public WorldMapWaypoint DestinationWaypoint
        {
            get
            {
                return IsMovingForward ? _nextWaypoint : _prevWaypoint;
            }
        }

        /// <summary>
        /// Counts as moving whenever no waypoint is held, which covers both following a path and a
        /// blimp that has flown off a waypoint.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return CurrentWaypoint == null;
            }
        }

        private bool IsMovingForward { get; set; }

        public bool IsBlimp
        {
            get { return _isBlimp; }
        }

        /// <summary>
        /// False for a van, and also for a blimp with no zone set.
        /// </summary>
        public bool IsBlimpInDimensionX
        {
            get
            {
                if (_isBlimp) {
                    return _blimpZone?.IsOnDimensionX ?? false;
                }

                return false;
            }
        }

        /// <summary>
        /// Links from the departure waypoint to the next one, built by GetPath; null whenever no
        /// path is being followed.
        /// </summary>
        WorldMapPathLink[] _currentPath;
        /// <summary>
        /// Next link to cross when moving forward: 0 at departure, Length once all are crossed, -1
        /// while parked.
        /// </summary>
        int _currentPathPieceIndex;
        /// <summary>
        /// Seconds spent on the current segment; Speed times this, divided by the segment length,
        /// is the progress returned by SetVehiclePositionOnPath.
        /// </summary>
        float _accumulatedTime;
        /// <summary>
        /// Piece the vehicle last arrived on, null if that was a waypoint; a corner here makes the
        /// next segment curved.
        /// </summary>
        WorldMapPathPiece _lastReachedPathPiece;
        WorldMapPathLink _lastReachedLink;
        /// <summary>
        /// Ends of a straight segment in forward orientation: progress 0 is at _startingPos and 1
        /// at _destinationPos, also during backward travel.
        /// </summary>
        Vector2 _startingPos;
        Vector2 _destinationPos;
        float _destinationDistance;
        /// <summary>
        /// Quarter-circle arc length, used instead of _destinationDistance while _isOnCurvedPath is
        /// set.
        /// </summary>
        float _curvedPathLength;
        /// <summary>
        /// Either +1 or -1; it signs the rotation angle so the arc turns toward the exit link
        /// point.
        /// </summary>
        float _curvedPathAngleDirection;
        Vector2 _curvedPathCenterPos;
        /// <summary>
        /// Curve start kept as an offset from _curvedPathCenterPos so it can be rotated each frame.
        /// </summary>
        Vector2 _curvedPathStartingPos;
        /// <summary>
        /// Set once the leg into a waypoint is underway; the next time progress passes an end, the
        /// path ends.
        /// </summary>
        bool _isReachingDestinationWaypoint;
        bool _isOnCurvedPath;

        WorldMapWaypoint _prevWaypoint;
        WorldMapWaypoint _nextWaypoint;
        /// <summary>
        /// Unit vector of the departure direction; manual input within 45 degrees of it drives
        /// forward, and within 45 degrees of its opposite drives backward.
        /// </summary>
        Vector2 _manualDriveDir;
        /// <summary>
        /// Direction chosen at departure, used as an index into the previous waypoint's PathLink;
        /// sent in packets so the path can be rebuilt.
        /// </summary>
        WorldMapWaypoint.Direction _dir;
        bool _isBlimp;
        /// <summary>
        /// Zone the blimp may fly in; the blimp controls in StartMove and UpdateMove only apply
        /// while it is set.
        /// </summary>
        WorldMapBlimpZone _blimpZone;
        /// <summary>
        /// True from the moment a blimp leaves a waypoint until it is more than 4 units away from
        /// it.
        /// </summary>
        bool _isLeavingWaypoint;

        /// <summary>
        /// How many units (pixels) the vehicle moves per second.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("World Map")]
        [Description("")]
        public float Speed {
            // Also sets the blimp's flight speed in MoveBlimpInsideZone, and every segment length
            // is divided by it to get travel time.
            get;
            set;
        } = 100f;

        /// <summary>
        /// Inputs needed to move.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("World Map")]
        [Description("If the vehicle requires only a single input direction to start moving. False means manual: you need to hold the direction else the vehicle stops.")]
        public bool AutoDrive
        {
            // When true, Tick advances the path and UpdateMove only reports success; when false,
            // FollowPath runs solely from UpdateMove while a direction is held.
            get;
            set;
        } = true;

        /// <summary>
        /// Places the vehicle on its first waypoint. SetCurrentWaypoint snaps it to the waypoint's
        /// center and may already switch it to a blimp, and an index of -1 marks that no path is in
        /// progress.
        /// </summary>
        public void Setup(WorldMapWaypoint startingPoint)
        {
            // The null check below skips the setup for a null waypoint, whatever the assertion
            // does.
            Assert.Throw(startingPoint != null, "Bad starting point.");

            if (startingPoint != null) {
                SetCurrentWaypoint(startingPoint);
                _currentPathPieceIndex = -1;
                InitialPosition = startingPoint.Position;
            }
        }

        public override void Init()
        {
            AnimationSet = "2d\\Animations\\Menu\\WorldMap\\TurtleVan\\TurtleVan";
            base.Init();
        }

        public override void Uninit()
        {
            base.Uninit();

            WorldMap = null;
        }

        /// <summary>
        /// Outside the editor, the active camera is made to follow only this vehicle; the blimp
        /// zone is cleared while the van or blimp flag is left as it is.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (!GameContextManager.Singleton.EditorMode && Scene2d.Active.CurrentCamera != null) {
                Scene2d.Active.CurrentCamera.Targets.Clear();
                Scene2d.Active.CurrentCamera.AddTarget(this);
            }

            _blimpZone = null;
        }

        /// <summary>
        /// In auto drive the path advances every frame once StartMove has built one; manual driving
        /// goes through UpdateMove instead.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (_currentPath != null && AutoDrive) {
                FollowPath(deltaTime);
            }
        }

        /// <summary>
        /// Returns true when the input starts or redirects movement. A blimp with a zone accepts
        /// any nonzero input, and an auto-driving van already on a path ignores input. A manual van
        /// mid-path resumes or reverses, and a vehicle parked at a waypoint departs along the link
        /// in the input direction.
        /// </summary>
        public bool StartMove(Vector2 inputDir, bool force = false)
        {
            if (_isBlimp && _blimpZone != null && inputDir != Vector2.Zero) {
                if (CurrentWaypoint != null) {
                    // Leaving is flagged so MoveBlimpInsideZone does not snap straight back onto
                    // this waypoint before the blimp has moved more than 4 units away.
                    _isLeavingWaypoint = true;
                    _prevWaypoint = CurrentWaypoint;
                    SetCurrentWaypoint(null);
                }

                return true;
            }

            if (AutoDrive && _currentPath != null) {
                return false;
            }

            if (CurrentWaypoint == null) {
                // We are traveling through a path, let's fetch dir using the angle to the driving direction.
                if (!AutoDrive && inputDir != Vector2.Zero) {
                    // Move forward.
                    if (Math.Abs(ParisMath.AngleBetween(_manualDriveDir, inputDir)) < MathHelper.PiOver4) {
                        // Switching to forward: if every link has already been crossed (index at
                        // Length), only the leg into the destination waypoint remains, so the next
                        // overshoot ends the path.
                        if (!IsMovingForward) {
                            IsMovingForward = true;
                            _isReachingDestinationWaypoint = _currentPathPieceIndex >= _currentPath.Length;
                        }

                        return true;
                    } else if (Math.Abs(ParisMath.AngleBetween(-_manualDriveDir, inputDir)) < MathHelper.PiOver4) {
                        // Move backwards
                        if (IsMovingForward) {
                            // Switching to backward: at index 0 no link lies behind the vehicle,
                            // so the next undershoot returns it to the waypoint it left.
                            IsMovingForward = false;
                            _isReachingDestinationWaypoint = _currentPathPieceIndex <= 0;
                        }

                        return true;
                    }
                }
            } else {
                var canMove = false;
                WorldMapPathLink startPoint = null;
                if (inputDir != Vector2.Zero) {
                    // Direction.Count stands for input that maps to no waypoint direction.
                    var dir = WorldMapWaypoint.GetDirectionFromInput(inputDir);
                    if (dir != WorldMapWaypoint.Direction.Count) {
                        // The force flag skips the checks that the link is valid and unlocked.
                        if (force || (CurrentWaypoint.PathLink[(int)dir].IsValid && !CurrentWaypoint.IsLinkLocked[(int)dir])) {
                            startPoint = CurrentWaypoint.PathLink[(int)dir];
                            _dir = dir;
                            WorldMapPathLink linkB = null;
                            // Fills _nextWaypoint with the waypoint at the far end of this
                            // direction; the call's result decides whether the vehicle departs.
                            canMove = CurrentWaypoint.GetLinkedWaypoint(dir, ref _nextWaypoint, ref linkB);

                            // Kept so that later manual input can be compared against the
                            // departure direction within 45 degrees.
                            _manualDriveDir = WorldMapWaypoint.GetDirectionVector(dir);
                        }

                        if (canMove) {
                            _currentPath = GetPath(startPoint);

                            if (_currentPath != null) {
                                var pathInfo = new StringBuilder(" Path: ");
                                foreach (var p in _currentPath) {
                                    pathInfo.Append("(" + p.ToString() + ")");
                                    if (p != _currentPath[_currentPath.Length - 1]) {
                                        pathInfo.Append(" -> ");
                                    }
                                }

                                // The order matters here. _prevWaypoint must be taken before
                                // StartFollowPath clears CurrentWaypoint. GetNewDestination then
                                // sees index 0 and no reached link, so the first segment starts
                                // from the vehicle's current position.
                                IsMovingForward = true;
                                _prevWaypoint = CurrentWaypoint;
                                StartFollowPath();
                                GetNewDestination();
                                _accumulatedTime = 0;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Called each frame with the held direction. It returns true while input is being used,
        /// even perpendicular input that moves nothing, and false when there is nothing to drive.
        /// For a blimp it passes on MoveBlimpInsideZone's result, which is false once a waypoint
        /// catches the blimp.
        /// </summary>
        public bool UpdateMove(Vector2 dir, float deltaTime)
        {
            if (_isBlimp && _blimpZone != null && dir != Vector2.Zero) {
                return MoveBlimpInsideZone(dir, deltaTime);
            }

            if (AutoDrive) {
                return true;
            }

            if (_currentPath != null && dir != Vector2.Zero) {
                if (Math.Abs(ParisMath.AngleBetween(_manualDriveDir, dir)) < MathHelper.PiOver4) {
                    IsMovingForward = true;
                    FollowPath(deltaTime);
                } else if (Math.Abs(ParisMath.AngleBetween(-_manualDriveDir, dir)) < MathHelper.PiOver4) {
                    IsMovingForward = false;
                    // A negative time step lowers the accumulated time, so progress runs from 1
                    // back toward 0 along the same segment.
                    FollowPath(-deltaTime);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Interaction only happens while the vehicle is parked on a waypoint with a map attached.
        /// </summary>
        public void OnAccept()
        {
            if (!IsMoving && WorldMap != null) {
                if (!GameContextManager.Singleton.MultiDash.HasFocus) { // Block interacting if Multidash is up.
                    CurrentWaypoint?.Interact(WorldMap);
                }
            }
        }

        /// <summary>
        /// Resets per-path progress and releases the waypoint, which makes IsMoving true;
        /// SetCurrentWaypoint(null) leaves the position where it is.
        /// </summary>
        void StartFollowPath()
        {
            _currentPathPieceIndex = 0;
            _lastReachedPathPiece = null;
            _lastReachedLink = null;
            _isReachingDestinationWaypoint = false;
            SetCurrentWaypoint(null);
        }

        /// <summary>
        /// Parks on the waypoint in the travel direction. SetCurrentWaypoint snaps to its center
        /// and may switch vehicle before MoveInto is told which link brought the vehicle in.
        /// </summary>
        void EndFollowPath()
        {
            var w = IsMovingForward ? _nextWaypoint : _prevWaypoint;
            SetCurrentWaypoint(w);
            _currentPath = null;
            _currentPathPieceIndex = -1;

            w.MoveInto(this, _lastReachedLink);
        }

        /// <summary>
        /// Advances along the path by deltaTime, which is negative when reversing. The loop lets
        /// one large step cross several segments in a single call, and travel past the end of one
        /// segment is carried into the next so the speed stays even.
        /// </summary>
        void FollowPath(float deltaTime)
        {
            _accumulatedTime += deltaTime;
            float speed = SetVehiclePositionOnPath(_accumulatedTime);

            // Progress at or past 1 going forward, or at or below 0 going backward, means the
            // current segment is finished.
            while ((IsMovingForward && speed >= 1f) || (!IsMovingForward && speed <= 0f)) {
                if (_isReachingDestinationWaypoint) {
                    EndFollowPath();
                    break;
                } else {
                    GameObject2d nextPathPiece = null;

                    if (IsMovingForward) {
                        // Going forward, the index names the next link to cross, and crossing it
                        // puts the vehicle on that link's destination.
                        if (_currentPathPieceIndex >= 0 && _currentPathPieceIndex < _currentPath.Length) {
                            _lastReachedLink = _currentPath[_currentPathPieceIndex];
                            nextPathPiece = _lastReachedLink.Destination;
                            _currentPathPieceIndex++;
                        } else {
                            EndFollowPath();
                            break;
                        }
                    } else {
                        // Going backward, the link just below the index is crossed again toward
                        // its origin.
                        if (_currentPathPieceIndex > 0) {
                            _currentPathPieceIndex--;

                            _lastReachedLink = _currentPath[_currentPathPieceIndex];
                            nextPathPiece = _lastReachedLink.Origin;
                        } else {
                            EndFollowPath();
                            break;
                        }
                    }

                    // The overshoot is converted to time on the segment just finished, whose
                    // length fields GetNewDestination has not yet replaced. With Speed 100 and a
                    // 50-unit segment, 0.6 s gives progress 1.2 and a spillover of 0.2. That
                    // yields 0.2 / 100 * 50 = 0.1 s, the time needed for the 10 extra units.
                    var spillover = IsMovingForward ? speed - 1f : -speed;
                    var posIfPiecedChanged = (spillover / Speed) * (_isOnCurvedPath ? _curvedPathLength : _destinationDistance);

                    // Null when the reached piece is a waypoint, which makes GetNewDestination
                    // take the straight branch.
                    _lastReachedPathPiece = nextPathPiece as WorldMapPathPiece;

                    // Links remain on both sides of the index, so another segment inside the path
                    // follows; at 0 or Length only the leg into a waypoint is left.
                    if (_currentPathPieceIndex < _currentPath.Length && _currentPathPieceIndex > 0) {
                        GetNewDestination();

                        // Backward segments start with the full segment time, so progress begins
                        // at 1 and falls toward 0.
                        if (IsMovingForward) {
                            _accumulatedTime = 0;
                        } else {
                            if (_isOnCurvedPath) {
                                Assert.Throw(_curvedPathLength != 0, "Invalid curvedPathLength");
                                _accumulatedTime = _curvedPathLength / Speed;
                            } else {
                                Assert.Throw(_destinationDistance != 0f, "Invalid destinationDistance");
                                _accumulatedTime = _destinationDistance / Speed;
                            }
                        }

                        // Forward, the overshoot time places the vehicle just past the new
                        // segment's start; backward, it is subtracted from the full segment time.
                        speed = SetVehiclePositionOnPath(IsMovingForward ? posIfPiecedChanged : (_accumulatedTime - posIfPiecedChanged));
                    } else {
                        // Marks the last leg; the next time progress passes an end, EndFollowPath
                        // parks the vehicle.
                        _isReachingDestinationWaypoint = true;
                        _isOnCurvedPath = false;

                        // If the reached piece is not a waypoint, the progress is not recomputed,
                        // so the loop's next pass ends the path through the flag.
                        if (nextPathPiece is WorldMapWaypoint nextWaypoint) {
                            if (IsMovingForward) {
                                // The last leg begins where the previous segment ended, and for a
                                // link into a waypoint it ends at the waypoint's center.
                                var tempStartingPos = _destinationPos;

                                switch (_lastReachedLink.Link) {
                                    case WorldMapPathLink.LinkType.AtoWP:
                                    case WorldMapPathLink.LinkType.BtoWP: {
                                            _destinationPos = nextWaypoint.GetCenterPos();
                                        } break;
                                }

                                _startingPos = tempStartingPos;
                            } else {
                                // Backward positions stay in forward orientation: the previous
                                // start becomes the far end, and for a link out of a waypoint its
                                // center becomes the near end that progress 0 reaches.
                                var tmpDPos = _startingPos;

                                switch (_lastReachedLink.Link) {
                                    case WorldMapPathLink.LinkType.WPtoA:
                                    case WorldMapPathLink.LinkType.WPtoB: {
                                            _startingPos = nextWaypoint.GetCenterPos();
                                        } break;
                                }

                                _destinationPos = tmpDPos;
                            }

                            _destinationDistance = Vector2.Distance(_startingPos, _destinationPos);

                            if (IsMovingForward) {
                                _accumulatedTime = 0;
                            } else {
                                if (_isOnCurvedPath) {
                                    Assert.Throw(_curvedPathLength != 0, "Invalid curvedPathLength");
                                    _accumulatedTime = _curvedPathLength / Speed;
                                } else {
                                    Assert.Throw(_destinationDistance != 0f, "Invalid destinationDistance");
                                    _accumulatedTime = _destinationDistance / Speed;
                                }
                            }

                            speed = SetVehiclePositionOnPath(IsMovingForward ? posIfPiecedChanged : (_accumulatedTime - posIfPiecedChanged));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts time on the current segment into progress, Speed * time / length, and returns
        /// it unclamped so FollowPath can detect an overshoot; only the clamped value positions the
        /// vehicle. Segment ends are stored in forward orientation, so backward travel simply runs
        /// the progress down.
        /// </summary>
        float SetVehiclePositionOnPath(float accumulatedTime)
        {
            float speed = 0f;
            var oldPos = Position2D;

            if (_isOnCurvedPath) {
                Assert.Throw(_curvedPathLength != 0, "Invalid curvedPathLength");
                speed = (Speed * accumulatedTime) / _curvedPathLength;
                float clampedSpeed = ParisMath.Clamp(speed, 0f, 1f);
                // A corner is a quarter circle: the start offset from the center is rotated by up
                // to 90 degrees, signed by the turn direction. For an offset of (10, 0), progress
                // 0.5 and direction 1, the angle is 45 degrees and the offset becomes about (7.07,
                // 7.07).
                var curveAngle = (float)(Math.PI / 2) * clampedSpeed * _curvedPathAngleDirection;

                var cos = (float)Math.Cos(curveAngle);
                var sin = (float)Math.Sin(curveAngle);
                var curvedCurrentPos = new Vector2(
                    (cos * _curvedPathStartingPos.X) - (sin * _curvedPathStartingPos.Y),
                    (sin * _curvedPathStartingPos.X) + (cos * _curvedPathStartingPos.Y));

                Position2D = _curvedPathCenterPos + curvedCurrentPos;
            } else {
                Assert.Throw(_destinationDistance != 0f, "Invalid destinationDistance");
                speed = (Speed * accumulatedTime) / _destinationDistance;
                float clampedSpeed = ParisMath.Clamp(speed, 0f, 1f);
                Position2D = Vector2.Lerp(_startingPos, _destinationPos, clampedSpeed);
            }

            // The facing comes from this frame's displacement, not from the segment direction.
            var viewDir = Position2D - oldPos;

            if (_isBlimp) {
                // The angle from straight up is sorted into eight 45-degree sectors, each matched
                // within 22.5 degrees. Angles of one sign use the sprites as drawn, the opposite
                // sign reuses them flipped horizontally, and the final else covers the remaining
                // diagonal.
                var blimpDir = ParisMath.AngleBetween(-Vector2.UnitY, viewDir);

                HorizontalFlipped = false;
                if (ParisMath.WithinEpsilon(blimpDir, 0, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Blimpup", true);
                } else if (ParisMath.WithinEpsilon(blimpDir, MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Blimpdiagup", true);
                } else if (ParisMath.WithinEpsilon(blimpDir, MathHelper.PiOver2, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Blimp", true);
                } else if (ParisMath.WithinEpsilon(blimpDir, MathHelper.PiOver2 + MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Blimpdiagdown", true);
                } else if (ParisMath.WithinEpsilon(blimpDir, MathHelper.Pi, MathHelper.PiOver4 / 2) ||
                    ParisMath.WithinEpsilon(blimpDir, -MathHelper.Pi, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Blimpdown", true);
                } else if (ParisMath.WithinEpsilon(blimpDir, -MathHelper.PiOver2 - MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Blimpdiagdown", true);
                    HorizontalFlipped = true;
                } else if (ParisMath.WithinEpsilon(blimpDir, -MathHelper.PiOver2, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Blimp", true);
                    HorizontalFlipped = true;
                } else {
                    PlayAnimation("Blimpdiagup", true);
                    HorizontalFlipped = true;
                }
            } else {
                // Same eight-sector choice as for the blimp, using the van's move animations.
                var vanDir = ParisMath.AngleBetween(-Vector2.UnitY, viewDir);

                HorizontalFlipped = false;
                if (ParisMath.WithinEpsilon(vanDir, 0, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Vanupmove", true);
                } else if (ParisMath.WithinEpsilon(vanDir, MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Vandiagonalupmove", true);
                } else if (ParisMath.WithinEpsilon(vanDir, MathHelper.PiOver2, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Vansidemove", true);
                } else if (ParisMath.WithinEpsilon(vanDir, MathHelper.PiOver2 + MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Vandiagonaldownmove", true);
                } else if (ParisMath.WithinEpsilon(vanDir, MathHelper.Pi, MathHelper.PiOver4 / 2) ||
                    ParisMath.WithinEpsilon(vanDir, -MathHelper.Pi, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Vandownmove", true);
                } else if (ParisMath.WithinEpsilon(vanDir, -MathHelper.PiOver2 - MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Vandiagonaldownmove", true);
                    HorizontalFlipped = true;
                } else if (ParisMath.WithinEpsilon(vanDir, -MathHelper.PiOver2, MathHelper.PiOver4 / 2)) {
                    PlayAnimation("Vansidemove", true);
                    HorizontalFlipped = true;
                } else {
                    PlayAnimation("Vandiagonalupmove", true);
                    HorizontalFlipped = true;
                }
            }

            return speed;
        }

        /// <summary>
        /// Flies the blimp directly by input, clamped to the zone. It returns false when the blimp
        /// comes within 4 units (a squared distance of 16) of an unlocked waypoint and parks on it,
        /// and true while the blimp stays in free flight.
        /// </summary>
        bool MoveBlimpInsideZone(Vector2 dir, float deltaTime)
        {
            var oldPos = Position2D;

            // Input Y is negated so that positive input moves toward negative screen Y, the
            // direction the up animations face.
            dir.Y = -dir.Y;

            Position2D += dir * Speed * deltaTime;
            // Clamping keeps the blimp inside the zone rectangle, so pushing against an edge
            // yields little or no displacement for the facing calculation.
            Position2D = ParisMath.Clamp(Position2D, _blimpZone.ZoneAtWorldPos);

            var viewDir = Position2D - oldPos;

            // Set animation direction.
            var blimpAngle = ParisMath.AngleBetween(-Vector2.UnitY, viewDir);

            HorizontalFlipped = false;
            if (ParisMath.WithinEpsilon(blimpAngle, 0, MathHelper.PiOver4 / 2)) {
                PlayAnimation("Blimpup", true);
            } else if (ParisMath.WithinEpsilon(blimpAngle, MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                PlayAnimation("Blimpdiagup", true);
            } else if (ParisMath.WithinEpsilon(blimpAngle, MathHelper.PiOver2, MathHelper.PiOver4 / 2)) {
                PlayAnimation("Blimp", true);
            } else if (ParisMath.WithinEpsilon(blimpAngle, MathHelper.PiOver2 + MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                PlayAnimation("Blimpdiagdown", true);
            } else if (ParisMath.WithinEpsilon(blimpAngle, MathHelper.Pi, MathHelper.PiOver4 / 2) ||
                ParisMath.WithinEpsilon(blimpAngle, -MathHelper.Pi, MathHelper.PiOver4 / 2)) {
                PlayAnimation("Blimpdown", true);
            } else if (ParisMath.WithinEpsilon(blimpAngle, -MathHelper.PiOver2 - MathHelper.PiOver4, MathHelper.PiOver4 / 2)) {
                PlayAnimation("Blimpdiagdown", true);
                HorizontalFlipped = true;
            } else if (ParisMath.WithinEpsilon(blimpAngle, -MathHelper.PiOver2, MathHelper.PiOver4 / 2)) {
                PlayAnimation("Blimp", true);
                HorizontalFlipped = true;
            } else {
                PlayAnimation("Blimpdiagup", true);
                HorizontalFlipped = true;
            }

            // Force interaction on touch waypoints.
            if (_blimpZone != null) {
                // Right after leaving, proximity checks are suspended until the blimp is more than
                // 4 units from the waypoint it left; otherwise it would be caught again at once.
                if (_isLeavingWaypoint) {
                    Assert.Throw(_prevWaypoint != null, "No WP to leave.");

                    if (_prevWaypoint == null || (Vector2.DistanceSquared(_prevWaypoint.Position2D, Position2D) > 16f)) {
                        _isLeavingWaypoint = false;
                    }
                } else {
                    // Zone destinations are checked before transition waypoints, and the first
                    // unlocked one in range wins.
                    foreach (var destWp in _blimpZone.Destinations) {
                        if (destWp.State != WorldMapWaypoint.LockState.Locked && Vector2.DistanceSquared(destWp.Position2D, Position2D) < 16f) {
                            SetCurrentWaypoint(destWp);
                            return false;
                        }
                    }

                    foreach (var n in _blimpZone.TransitionWaypoints) {
                        if (n.Object is WorldMapWaypoint wp) {
                            if (wp.State != WorldMapWaypoint.LockState.Locked && Vector2.DistanceSquared(wp.Position2D, Position2D) < 16f) {
                                // Skipping the waypoint already held keeps CheckChangeVehicle from
                                // running on it a second time.
                                if (CurrentWaypoint != wp) {
                                    SetCurrentWaypoint(wp);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets up the next segment from _lastReachedPathPiece, _lastReachedLink and the current
        /// index. A corner piece yields a quarter circle around its curve center. Anything else
        /// yields a straight segment between link points, whose length must be nonzero for
        /// SetVehiclePositionOnPath.
        /// </summary>
        void GetNewDestination()
        {
            if (_lastReachedPathPiece != null && _lastReachedPathPiece.IsCorner) {
                _isOnCurvedPath = true;

                _curvedPathCenterPos = _lastReachedPathPiece.GetCurvePos();
                // The curve starts at the link point the vehicle entered through, kept as an
                // offset from the center so it can be rotated.
                _curvedPathStartingPos = (_lastReachedLink.IsToA ?
                    _lastReachedPathPiece.GetLinkPosA() :
                    _lastReachedPathPiece.GetLinkPosB())
                    - _curvedPathCenterPos;

                // The turn sign is +1 by default and -1 for CornerDR or CornerUL entered at B, or
                // CornerDL or CornerUR entered at A, so the rotation sweeps toward the other link
                // point.
                _curvedPathAngleDirection = 1;

                switch (_lastReachedPathPiece.Path) {
                    case WorldMapPathPiece.PathType.CornerDR:
                    case WorldMapPathPiece.PathType.CornerUL: {
                            if (_lastReachedLink.IsToB) {
                                _curvedPathAngleDirection = -1;
                            }
                        }
                        break;
                    case WorldMapPathPiece.PathType.CornerDL:
                    case WorldMapPathPiece.PathType.CornerUR: {
                            if (_lastReachedLink.IsToA) {
                                _curvedPathAngleDirection = -1;
                            }
                        }
                        break;
                }

                var radius = _lastReachedPathPiece.Size;
                // A quarter of the circumference; with a Size of 40 that is pi * 40 / 2, about
                // 62.8 units.
                _curvedPathLength = MathHelper.Pi * radius / 2;

                // The straight ends are still updated on a corner so the next straight segment can
                // chain from _destinationPos; the curve itself is placed from the center and
                // offset, and _destinationDistance keeps its old value here.
                if (IsMovingForward) {
                    _startingPos = _lastReachedLink == null ? Position2D : _destinationPos;
                    if (_lastReachedLink.IsToA) {
                        _destinationPos = _lastReachedPathPiece.GetLinkPosB();
                    } else if (_lastReachedLink.IsToB) {
                        _destinationPos = _lastReachedPathPiece.GetLinkPosA();
                    }
                } else {
                    if (_lastReachedLink.IsFromA) {
                        _startingPos = _lastReachedPathPiece.GetLinkPosB();
                        _destinationPos = _lastReachedPathPiece.GetLinkPosA();
                    } else if (_lastReachedLink.IsFromB) {
                        _startingPos = _lastReachedPathPiece.GetLinkPosA();
                        _destinationPos = _lastReachedPathPiece.GetLinkPosB();
                    }
                }
            } else {
                _isOnCurvedPath = false;

                var piece = _currentPath[_currentPathPieceIndex];
                var nextPathPiece = IsMovingForward ? piece.Destination : piece.Origin;

                if (nextPathPiece is WorldMapPathPiece nextPathPiecePiece) {
                    if (IsMovingForward) {
                        // Only the very first segment has no reached link and starts at the
                        // vehicle's position; later ones continue from the previous segment's end.
                        _startingPos = _lastReachedLink == null ? Position2D : _destinationPos;
                        if (piece.IsToA) {
                            _destinationPos = nextPathPiecePiece.GetLinkPosA();
                        } else if (piece.IsToB) {
                            _destinationPos = nextPathPiecePiece.GetLinkPosB();
                        }
                    } else {
                        // Backward, the segment is stored as if travelled forward across the
                        // origin piece, from B to A for a link leaving A. Progress falling from 1
                        // to 0 then moves the vehicle from the A side to the B side.
                        if (piece.IsFromA) {
                            _startingPos = nextPathPiecePiece.GetLinkPosB();
                            _destinationPos = nextPathPiecePiece.GetLinkPosA();
                        } else if (piece.IsFromB) {
                            _startingPos = nextPathPiecePiece.GetLinkPosA();
                            _destinationPos = nextPathPiecePiece.GetLinkPosB();
                        }
                    }
                } else if (nextPathPiece is WorldMapWaypoint nextPathWaypoint) {

                    // When the next stop is a waypoint, the straight segment only reaches the link
                    // point of the piece last crossed; FollowPath then adds the final leg to the
                    // waypoint's center.
                    if (IsMovingForward) {
                        _startingPos = _lastReachedLink == null ? Position2D : _destinationPos;

                        switch (_currentPath[_currentPathPieceIndex].Link) {
                            case WorldMapPathLink.LinkType.AtoWP: {
                                    _destinationPos = _lastReachedPathPiece.GetLinkPosA();
                                } break;
                            case WorldMapPathLink.LinkType.BtoWP: {
                                    _destinationPos = _lastReachedPathPiece.GetLinkPosB();
                                } break;
                        }
                    } else {
                        // Going backward toward a waypoint, only the far end is set, to the origin
                        // waypoint's position, and the start keeps its previous value.
                        switch (_currentPath[_currentPathPieceIndex].Link) {
                            case WorldMapPathLink.LinkType.WPtoA:
                            case WorldMapPathLink.LinkType.WPtoB: {
                                    _destinationPos = _currentPath[_currentPathPieceIndex].Origin.Position2D;
                                } break;
                        }
                    }
                }

                _destinationDistance = Vector2.Distance(_startingPos, _destinationPos);
            }
        }

        /// <summary>
        /// Follows links from start through consecutive path pieces: a link arriving at side A
        /// continues with the piece's LinkB, and one arriving at B continues with LinkA. The walk
        /// stops after a link whose destination is not a path piece, after an unlisted link type,
        /// or when the piece has no link on the far side. For example, WPtoA into piece 1, then
        /// piece 1's LinkB (BtoA) into piece 2, then piece 2's LinkB (BtoWP) into a waypoint gives
        /// a three-link path. A null start gives an empty array.
        /// </summary>
        WorldMapPathLink[] GetPath(WorldMapPathLink start)
        {
            var list = new List<WorldMapPathLink>();
            var l = start;

            while (l != null) {
                list.Add(l);
                var p = l.Destination as WorldMapPathPiece;

                if (p != null) {
                    switch (l.Link) {
                        case WorldMapPathLink.LinkType.AtoA:
                        case WorldMapPathLink.LinkType.BtoA:
                        case WorldMapPathLink.LinkType.WPtoA: {
                                l = p.LinkB;
                            } break;
                        case WorldMapPathLink.LinkType.BtoB:
                        case WorldMapPathLink.LinkType.AtoB:
                        case WorldMapPathLink.LinkType.WPtoB: {
                                l = p.LinkA;
                            } break;
                        default: {
                                l = null;
                                break;
                            }
                    }
                } else {
                    break;
                }
            }

            var path = list.ToArray();

            return path;
        }

        /// <summary>
        /// A non-null waypoint snaps the position to its center, while null only releases the held
        /// waypoint. Either way CheckChangeVehicle runs, so setting a transition waypoint toggles
        /// between van and blimp.
        /// </summary>
        public void SetCurrentWaypoint(WorldMapWaypoint wp)
        {
            CurrentWaypoint = wp;

            if (CurrentWaypoint != null) {
                Position2D = CurrentWaypoint.GetCenterPos();
            }

            CheckChangeVehicle(wp);
        }

        /// <summary>
        /// Decides van or blimp from the waypoint just set, checking in order. A vehicle transition
        /// waypoint toggles. A van switches to blimp at a level waypoint with a blimp zone or at
        /// any waypoint where IsOnDimensionX is true. A blimp switches back at a sector transition
        /// waypoint where it is false.
        /// </summary>
        void CheckChangeVehicle(WorldMapWaypoint wp)
        {
            bool doChange = false;
            if (wp is WorldMapVehicleTransitionWaypoint) {
                _isBlimp = !_isBlimp;
                doChange = true;
            } else if (!_isBlimp && wp is WorldMapLevelWaypoint && (wp as WorldMapLevelWaypoint).BlimpZone != null) {
                _isBlimp = true;
                doChange = true;
            } else if (!_isBlimp && wp != null && wp.IsOnDimensionX) {
                _isBlimp = true;
                doChange = true;
            } else if (_isBlimp && (wp is WorldMapSectorTransitionWaypoint) && !wp.IsOnDimensionX) {
                _isBlimp = false;
                doChange = true;
            }

            if (doChange) {
                // The zone comes only from a transition or level waypoint; a switch caused by
                // IsOnDimensionX keeps whatever zone was already set.
                if (_isBlimp) {
                    if (wp is WorldMapVehicleTransitionWaypoint) {
                        _blimpZone = (wp as WorldMapVehicleTransitionWaypoint).Zone;
                    } else if (wp is WorldMapLevelWaypoint) {
                        _blimpZone = (wp as WorldMapLevelWaypoint).BlimpZone;
                    }

                    // The current animation is mapped to the matching animation of the other
                    // vehicle, with diagonals and unknown names falling back to the side view.
                    switch (Animator.CurrentAnimationName) {
                        case "Vanupmove": case "Vanupidle": {
                                PlayAnimation("Blimpup", false);
                            } break;
                        case "Vandownmove": case "Vandownidle": {
                                PlayAnimation("Blimpdown", false);
                            } break;
                        case "Vansidemove": case "Vansideidle":
                        default: {
                                PlayAnimation("Blimp", false);
                            } break;
                    }
                } else {
                    _blimpZone = null;

                    switch (Animator.CurrentAnimationName) {
                        case "Blimpup": {
                                PlayAnimation("Vanupidle", false);
                            } break;
                        case "Blimpdown": {
                                PlayAnimation("Vandownidle", false);
                            } break;
                        case "Blimp":
                        default: {
                                PlayAnimation("Vansideidle", false);
                            } break;
                    }
                }
            } else if (wp != null && !_isBlimp) {
                switch (Animator.CurrentAnimationName) {
                    case "Vanupmove": {
                            PlayAnimation("Vanupidle", false);
                        } break;
                    case "Vandownmove": {
                            PlayAnimation("Vandownidle", false);
                        } break;
                    case "Vansidemove": {
                            PlayAnimation("Vansideidle", false);
                        } break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Field order here must match ReadPacket exactly. The link chain itself is not written,
        /// only the direction, index, time and last-leg flag the reader uses to rebuild and resume
        /// it.
        /// </summary>
        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(_isBlimp);

            NetworkHelper.WriteGORef(packetWriter, CurrentWaypoint);
            NetworkHelper.WriteGORef(packetWriter, _prevWaypoint);
            NetworkHelper.WriteGORef(packetWriter, _nextWaypoint);
            packetWriter.Write(IsMovingForward);
            packetWriter.Write(_destinationDistance);
            NetworkHelper.Write(packetWriter, _startingPos);
            NetworkHelper.Write(packetWriter, _destinationPos);

            packetWriter.Write(_currentPath != null);
            if (_currentPath != null) {
                packetWriter.Write((int)_dir);
                packetWriter.Write(_currentPathPieceIndex);
                packetWriter.Write(_accumulatedTime);
                packetWriter.Write(_isReachingDestinationWaypoint);
            }

            base.WritePacket(packetWriter, forGameSync);
        }

        /// <summary>
        /// Reads fields in WritePacket's order. CurrentWaypoint is assigned directly, so unlike
        /// SetCurrentWaypoint this neither moves the vehicle nor changes van or blimp.
        /// </summary>
        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            _isBlimp = packetReader.ReadBoolean();

            CurrentWaypoint = (WorldMapWaypoint)NetworkHelper.ReadGORef(packetReader);
            _prevWaypoint = (WorldMapWaypoint)NetworkHelper.ReadGORef(packetReader);
            _nextWaypoint = (WorldMapWaypoint)NetworkHelper.ReadGORef(packetReader);
            IsMovingForward = packetReader.ReadBoolean();
            _destinationDistance = packetReader.ReadSingle();
            _startingPos = NetworkHelper.ReadVector2(packetReader);
            _destinationPos = NetworkHelper.ReadVector2(packetReader);
            var hasPath = packetReader.ReadBoolean();
            if (hasPath) {
                _dir = (WorldMapWaypoint.Direction)packetReader.ReadInt32();
                _currentPathPieceIndex = packetReader.ReadInt32();
                _accumulatedTime = packetReader.ReadSingle();
                _isReachingDestinationWaypoint = packetReader.ReadBoolean();

                var dirIndex = (int)_dir;
                // A path always begins at the previous waypoint's link in the departure direction,
                // so it is rebuilt from there with GetPath. A direction outside the link array or
                // a missing waypoint leaves no path.
                if (_prevWaypoint != null && _prevWaypoint.PathLink != null &&
                    dirIndex >= 0 && dirIndex < _prevWaypoint.PathLink.Length) {
                    var startingLnk = _prevWaypoint.PathLink[dirIndex];
                    _currentPath = GetPath(startingLnk);

                    // Index values from 0 to Length are valid, Length meaning every link has been
                    // crossed; anything else drops the path.
                    if (_currentPathPieceIndex < 0 || _currentPathPieceIndex > _currentPath.Length) {
                        _currentPath = null;
                    }
                } else {
                    _currentPath = null;
                }
            } else {
                _currentPath = null;
            }

            // InitialPosition is taken from Position before the base class reads its own part.
            InitialPosition = Position;

            return base.ReadPacket(packetReader, forGameSync);
        }
    }
}
