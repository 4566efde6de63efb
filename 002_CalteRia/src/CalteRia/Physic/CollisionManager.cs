/*
 * Runs the physics and hitbox pass for the active Scene2d. Bodies and game objects are not
 * rescanned each frame. Callers queue them through InvalidateRigidBody and InvalidateGameObject,
 * and UpdateBodiesCache and UpdateAttackCache later drain those queues under _threadLock into
 * ordered unique lists: active bodies, bodies needing tests, bodies per CollisionFlag bit, and
 * attacker, defender, enemy and friendly objects. Tick moves bodies, resolves camera, playfield
 * and body-versus-body overlaps, then applies links and fall-through, while DoAttackBoxCollision
 * matches attack boxes against vulnerability boxes and hands the hits to the objects. Init must
 * run first so the per-flag dictionary has its keys, and the ray casts and contact queries read
 * the same caches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Game;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.Types;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Range = CalteRia.Types.Range;
using Paris;

namespace CalteRia.Physic
{
    public class CollisionManager
    {
        /// <summary>
        /// Translucent fills at alpha 0.25, used by RenderDebugHitBoxes so that overlapping attack
        /// and vulnerability boxes stay visible through each other.
        /// </summary>
        private static Color COLOR_ATTACK_BOX = Color.Red.WithAlpha(0.25f);
        private static Color COLOR_VULNERABILITY_BOX = Color.Blue.WithAlpha(0.25f);
        /// <summary>
        /// Sentinel box index returned in intersectedObjectAndBox when RayCastHitBox finds nothing;
        /// detected-hit entries holding it are skipped when damage is applied.
        /// </summary>
        public const int INVALID_HIT_BOX_INDEX = -1;

        /// <summary>
        /// Ordered set: _list keeps order for index access, while _present answers membership in
        /// constant time so Add ignores duplicates. Both collections must change together, and
        /// every mutator below updates them as a pair.
        /// </summary>
        public class ListOfUnique<T>
        {
            /// <summary>
            /// Indexing reads the list directly, so valid keys run from 0 to Count-1 in current
            /// order; the caches are walked with for loops over these indices.
            /// </summary>
            public T this[int key] { get { return _list[key]; } }
            public int Count { get { return _list.Count; } }
            public void Clear()
			{
                 _list.Clear();
                _present.Clear();
             }
            /// <summary>
            /// Adding a key that is already present leaves its position unchanged, so re-queuing an
            /// entry does not move it.
            /// </summary>
            public void Add(T key)
             {
                 if (!_present.Contains(key))
                 {
                     _list.Add(key);
                    _present.Add(key);
                }
             }
             /// <summary>
             /// Moves the key to index 0 whether or not it was present: Remove drops any old copy
             /// first, so the key is never stored twice. Every other entry shifts one place back.
             /// </summary>
             public void PushFront(T key)
             {
                Remove(key);
                _list.Insert(0, key);
                 _present.Add(key);
              }
             /// <summary>
             /// List removal is a linear search; the HashSet check skips it when the key is absent.
             /// </summary>
             public void Remove(T key)
             {
                 if (_present.Contains(key))
                 {
                     _list.Remove(key);
                      _present.Remove(key);
                 }
             }

             List<T>         _list    = new List<T>();
            HashSet<T>      _present = new HashSet<T>();
        }
        /// <summary>
        /// Enabled bodies of the active scene, in the order every per-body step of Tick visits
        /// them; bodies with LinkWithCollidedObjects are kept at the front.
        /// </summary>
        ListOfUnique<RigidBody>                         _activeRigidBodies = new ListOfUnique<RigidBody>();
        /// <summary>
        /// Bodies whose cache membership must be recomputed; written and drained only while holding
        /// _threadLock.
        /// </summary>
        HashSet<RigidBody>                              _invalidatedRigidBodies = new HashSet<RigidBody>();

        /// <summary>
        /// Objects sorted by the boxes they carry, updated incrementally by UpdateAttackCache.
        /// Attackers have typed, non-empty attack boxes, defenders typed, non-empty vulnerability
        /// boxes, and the enemy and friendly caches are defender subsets used to narrow the victim
        /// search.
        /// </summary>
        ListOfUnique<GameObject2d>                      _attackerCache = new ListOfUnique<GameObject2d>();
        ListOfUnique<GameObject2d>                      _defenderCache = new ListOfUnique<GameObject2d>();
        ListOfUnique<GameObject2d>                      _enemyCache    = new ListOfUnique<GameObject2d>();
        ListOfUnique<GameObject2d>                      _friendlyCache = new ListOfUnique<GameObject2d>();

        /// <summary>
        /// Objects waiting for UpdateAttackCache; guarded by _threadLock like
        /// _invalidatedRigidBodies.
        /// </summary>
        HashSet<GameObject2d>                           _invalidatedObjects = new HashSet<GameObject2d>();

        /// <summary>
        /// Scratch list of the vulnerability box indices hit by the current attack box on the
        /// current victim; cleared per victim and reused rather than allocated.
        /// </summary>
        List<int>                                       _victimVulnerabilityBoxCollisionsDetected = new List<int>(8);

        /// <summary>
        /// Active bodies whose CollisionMask is not NONE, the only bodies TestBodyCollisions moves
        /// against others.
        /// </summary>
        ListOfUnique<RigidBody>                         _cacheNeedTest = new ListOfUnique<RigidBody>();
        /// <summary>
        /// Maps each CollisionFlag value to the bodies whose CollisionType holds that bit. Keys are
        /// created by Init and removed by Uninit.
        /// </summary>
        Dictionary<CollisionFlag, ListOfUnique<RigidBody>> _cacheCollisionType = new Dictionary<CollisionFlag, ListOfUnique<RigidBody>>();

        /// <summary>
        /// Guards only the two invalidation sets, so the Invalidate methods can run alongside the
        /// drains without corrupting the sets.
        /// </summary>
        object                                          _threadLock = new object();

        /// <summary>
        /// Accumulated milliseconds and number of DoAttackBoxCollision passes, the two inputs of
        /// CollisionAverageTime.
        /// </summary>
        double                                          totalCollisionTime;
        int                                             _totalCollisionCount;

        /// <summary>
        /// When true, both Invalidate methods return at once, so the caches keep their current
        /// membership until this is cleared and objects are invalidated again.
        /// </summary>
        public static bool DisableInvalidate { get; set; } 

        /// <summary>
        /// Per-pass statistics: body counters are reset in TestBodyCollisions and bumped there and
        /// in SolveCollision, and hitbox counters are reset in DoAttackBoxCollision.
        /// </summary>
        private int            BodyCollisionCount      { get; set; }
        private int            BodyCollisionTestsCount { get; set; }

        private int            CollisionTestsCount     { get; set; }
        private int            CollisionCount          { get; set; }
        private int            CollisionUselessTest    { get; set; }
        private double         CollisionLastTime       { get; set; }
        private double         CollisionPeakTime       { get; set; }
        /// <summary>
        /// Mean milliseconds per hitbox pass, e.g. a total of 30 ms over 10 passes gives 3 ms.
        /// </summary>
        private double         CollisionAverageTime    { get { return totalCollisionTime / _totalCollisionCount; } }

        /// <summary>
        /// Creates one empty list per CollisionFlag enum value. Clearing first lets Init run again
        /// without Dictionary.Add failing on duplicate keys.
        /// </summary>
        public void Init()
        {
            _cacheCollisionType.Clear();
            // The number of keys added here sets the bit range that the 1 << i loops elsewhere
            // scan: with N enum values, bits 0 to N-1 are tried.
            foreach (CollisionFlag type in Enum.GetValues(typeof(CollisionFlag)).OfType<CollisionFlag>())
            {
                _cacheCollisionType.Add(type, new ListOfUnique<RigidBody>());
            }
        }

        /// <summary>
        /// Empties every list but keeps the per-flag keys, and zeroes the timing stats. The
        /// invalidation queues are not cleared, which is what lets UpdateBodiesCache below absorb
        /// bodies queued during loading before one body collision pass runs outside editor mode.
        /// </summary>
        public void Reset()
        {
            _activeRigidBodies.Clear();
            _cacheNeedTest.Clear();
            foreach (var list in _cacheCollisionType.Values)
                list.Clear();
            _attackerCache.Clear();
            _defenderCache.Clear();
            _enemyCache.Clear();
            _friendlyCache.Clear();
            CollisionPeakTime = 0;
            totalCollisionTime = 0;
            _totalCollisionCount = 0;
            if (!ContextManager.Singleton.EditorMode)
            {
                //Make sure that we don't miss any rigid body that could have been added during the loading phase.
                UpdateBodiesCache();
                TestBodyCollisions();
            }
        }

        /// <summary>
        /// Unlike Reset, this also drops the per-flag dictionary keys, so Init must run again
        /// before collisions are tested. Pending invalidations are discarded under the lock.
        /// </summary>
        public void Uninit()
        {
            _activeRigidBodies.Clear();
            _attackerCache.Clear();
            _defenderCache.Clear();
            _enemyCache.Clear();
            _friendlyCache.Clear();
            _cacheNeedTest.Clear();
            _cacheCollisionType.Clear();
            lock (_threadLock)
            {
                _invalidatedObjects.Clear();
                _invalidatedRigidBodies.Clear();
            }
        }

        /// <summary>
        /// Runs one physics step in a fixed order. Bodies move freely and are clamped by the camera
        /// and playfield, then links carry children, then body-versus-body overlaps are resolved.
        /// The playfield is tested a second time so that positions changed by body pushes are
        /// checked against tiles again, then fall-through is updated and positions are copied to
        /// owners before PostTick.
        /// </summary>
        public void Tick(float deltaTime)
        {
            // Applies queued add and remove requests before any loop, so the lists stay unchanged
            // for the rest of the step.
            UpdateBodiesCache();
            //Part 1 - Apply displacement assuming no obstruction
            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                _activeRigidBodies[i].Tick(deltaTime);
            }

            TestCameraCollisions();
            TestPlayfieldCollisions();

            //Part 2 - Update links
            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                _activeRigidBodies[i].TickLinks(deltaTime);
            }

            //Part 3 - Test collisions
            TestBodyCollisions();
            TestPlayfieldCollisions();
            //Part 4 - Fall-thru
            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                _activeRigidBodies[i].TickFallThru(deltaTime);
            }

            // After fall-through, copies the position of each enabled, linked body whose mask
            // lacks PLAYFIELD to its owner. This happens only when the body is that owner's
            // BodyComponent, so secondary bodies never move their owner.
            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                var body = _activeRigidBodies[i];
                var owner = body.Owner as IObjectWithBodyComponent;
                if ((body.CollisionMask & CollisionFlag.PLAYFIELD) == 0 && body.Enabled &&
                    body.LinkParent != null && owner != null && owner.BodyComponent == body)
                {
                    body.Owner.Position = body.Position;
                }
            }

            //Part 5 - PostTick
            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                _activeRigidBodies[i].PostTick(deltaTime);
            }
        }

        /// <summary>
        /// Gives the camera's collision rectangle to every active body; does nothing when there is
        /// no active scene or camera.
        /// </summary>
        private void TestCameraCollisions()
        {
            GameCamera2d cam = Scene2d.Active?.CurrentCamera;
            if (cam == null) return;

            Rectangle camRect = cam.GetCollisionBounds(); //assume the camera takes care of taking its zoom factor into account.

            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                var body = _activeRigidBodies[i];
                body.DoCameraCollision(camRect);
            }
        }

        /// <summary>
        /// Tiles are tested only for bodies whose CollisionMask contains PLAYFIELD. Returns early
        /// when there is no playfield, when a 3D playfield has no heightmap, or when the collision
        /// layer has zero size; 3D scenes use the heightmap-aware variant.
        /// </summary>
        private void TestPlayfieldCollisions()
        {
            var playfield = Scene2d.Active.Playfield;
            if (playfield == null) return;
            TileLayer tileLayer = playfield.CollisionLayer;
            if (playfield.Is3D && playfield.Heightmap == null)
                return;
            if (tileLayer.Size == Vector2.Zero) return; //if there is no playfield, this branch always applies.

            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                var body = _activeRigidBodies[i];
                if ((body.CollisionMask & CollisionFlag.PLAYFIELD) == CollisionFlag.PLAYFIELD)
                {
                    if (Scene2d.Active.Playfield.Is3D)
                        body.DoPlayfieldCollision3D(playfield, tileLayer);
                    else
                        body.DoPlayfieldCollision(tileLayer);
                }
            }
        }

        /// <summary>
        /// Buckets a position into 256-unit cells by an arithmetic right shift of the truncated
        /// coordinates. For example, (600, -10) becomes (2, -1), since the shift rounds negatives
        /// down.
        /// </summary>
        private Point ToQuadrant(Vector3 vect)
        {
            return new Point((int)vect.X >> 8, (int)vect.Y >> 8);
        }

        /// <summary>
        /// Body-versus-body pass over _cacheNeedTest. Each body is replayed from PreviousPosition
        /// along its displacement, Y first and then X, against every body listed under each bit of
        /// its CollisionMask. The owner's OnCollision can veto an overlap, SolveCollision pushes
        /// the body out, and the final position goes to the body, its displacement and, for the
        /// owner's main body, the owner.
        /// </summary>
        private void TestBodyCollisions()
        {
            BodyCollisionTestsCount = 0;
            BodyCollisionCount = 0;
            for (int i = 0; i < _cacheNeedTest.Count; i++)
            {
                RigidBody body = _cacheNeedTest[i];
                if (body == null) continue;
                CollisionFlag collisionMask = body.CollisionMask;
                if (!body.Enabled || collisionMask == CollisionFlag.NONE)
                    continue;
                Rectangle bodyRect = body.CollisionRect;

                // pos is where the body ended after its free move and feeds the overlap test;
                // newPos is the resolved position, rebuilt from PreviousPosition.
                Vector3 pos = body.Position;
                Point quad = body.Quadrant;
                Vector3 newPos = body.PreviousPosition;
                // Displacement.Position is the target of this step, so offset is the whole
                // intended move; it is corrected below as collisions push the body.
                Vector3 offset = body.Displacement.Position - body.PreviousPosition;

                //We need to test collisions twice, once while applying the displacement on the Y axis, then on the X axis
                //We need to do this because the rectangle will appear smaller than it should until the axis is not yet applied
                //To solve the issue, we apply the Y axis, then apply X axis (on top of the now known orientation Y), and we 
                //test collisions again to be sure the body is not currently stuck somewhere it shouldn't be
                bool testVertical = true;
                for (int j = 0; j < 2; j++, testVertical = !testVertical)
                {
                    if (testVertical)
                        newPos.Y += offset.Y;
                    else
                        newPos.X += offset.X;

                    for (int types = 0; types < _cacheCollisionType.Count; types++)
                    {
                        // Isolates bit number types of the mask. For example, a mask with bits 1
                        // and 3 set yields flags 2 and 8 in turn, and NONE for every other bit.
                        CollisionFlag type = (CollisionFlag)((int)collisionMask & (1 << types));
                        if (type == CollisionFlag.NONE)
                            continue;
                        ListOfUnique<RigidBody> bodiesOfTypeX;
                        // Bits that are not dictionary keys are skipped.
                        if (!_cacheCollisionType.TryGetValue(type, out bodiesOfTypeX))
                            continue;

                        //Run test against all bodies of type A relative to our current body
                        for (int otherBodyIndex = 0; otherBodyIndex < bodiesOfTypeX.Count; otherBodyIndex++)
                        {
                            RigidBody otherBody = bodiesOfTypeX[otherBodyIndex];
                            if (otherBody == null)
                                continue;
                            CollisionFlag otherType = otherBody.CollisionType;
                            if (!otherBody.Enabled || otherType == CollisionFlag.NONE || otherBody == body)
                                continue;

                            Rectangle otherBodyRect = otherBody.CollisionRect;
                            Vector3 otherBodyPos = otherBody.Position;
                            Point otherQuad = otherBody.Quadrant;
                            //Bounding box check
                            int outerX = ((bodyRect.Width + otherBodyRect.Width) >> 8) + 1;
                            int outerY = ((bodyRect.Height + otherBodyRect.Height) >> 8) + 1;
                            // Broad phase: the summed sizes shifted right by 8, plus one, give how
                            // many cells apart two bodies may be and still touch. Widths 100 and
                            // 300 give (400 >> 8) + 1 = 2, so bodies more than 2 columns apart are
                            // skipped.
                            if (Math.Abs(quad.X - otherQuad.X) > outerX || Math.Abs(quad.Y - otherQuad.Y) > outerY)
                                continue;

                            // Narrow phase: the overlap depth is measured from the body's
                            // free-move position against the other body's current position, and
                            // each such test is counted.
                            if ((collisionMask & otherType) != 0)
                            {
                                BodyCollisionTestsCount++;
                                Vector2 resultInterDepth = ParisMath.GetMinimumIntersectionDepth(pos, bodyRect, otherBodyPos, otherBodyRect);
                                // A zero depth means no overlap. The owner can veto the response
                                // by returning false from OnCollision; bodies without an owner
                                // always respond.
                                if (resultInterDepth != Vector2.Zero &&
                                    (body.Owner == null || body.Owner.OnCollision(body, otherBody)))
                                {
                                    //Ugly hack (won't handle FallThrough tiles) - avoid horizontal blockage when we are partially in a platform and we rmeove our depth needs
                                    if (testVertical)
                                    {
                                        // On the vertical pass, an overlap that is shallower along
                                        // X than along Y, and deeper along Y than this step's
                                        // vertical move, is left for the horizontal pass. For
                                        // example, depth (-3, 10) with offset.Y = 2 is skipped.
                                        if (Math.Abs(resultInterDepth.X) < Math.Abs(resultInterDepth.Y) && 
                                            Math.Abs(resultInterDepth.Y) > Math.Abs(offset.Y))
                                        {
                                            continue;
                                        }
                                    }

                                    // When SolveCollision pushed the body, PlayfieldCollision
                                    // holds the push. Adding it to offset and pos makes the next
                                    // axis and later obstructions work from the corrected
                                    // position.
                                    if (SolveCollision(ref newPos, offset, body, otherBody, testVertical))
                                    {
                                        //if we did have respond to the collision...
                                        if (testVertical)
                                        {
                                            offset.Y += body.PlayfieldCollision.Y; //test on X axis will use this result...
                                            pos.Y += body.PlayfieldCollision.Y;
                                        }
                                        else
                                        {
                                            offset.X += body.PlayfieldCollision.X; //to keep track of it
                                            pos.X += body.PlayfieldCollision.X;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Depth is not collision-tested here; the Z part of the move is applied unchanged.
                newPos.Z += offset.Z;
                body.Position = newPos;
                body.Displacement.Position = newPos;
                var owner = body.Owner as IObjectWithBodyComponent;
                // Only the owner's main body component moves the owner, so extra bodies on one
                // object cannot fight over its position.
                if (owner != null && owner.BodyComponent == body)
                {
                    body.Owner.Position = newPos;
                }
            }
        }



        /// <summary>
        /// Queues an object for UpdateAttackCache. Null is ignored, and repeated calls before a
        /// drain collapse into one entry because the queue is a HashSet.
        /// </summary>
        public void InvalidateGameObject(GameObject2d obj)
        {
            if (DisableInvalidate) return;
            if (obj != null)
            {
                lock (_threadLock)
                {
                    _invalidatedObjects.Add(obj);
                }
            }
        }

        /// <summary>
        /// Drains the object queue and sorts each object again into the hitbox caches. It also
        /// queues the object's body, so the body's cache membership is refreshed on the next
        /// UpdateBodiesCache. The whole drain holds _threadLock, so invalidations from other
        /// callers wait until it ends.
        /// </summary>
        public void UpdateAttackCache()
        {
            lock (_threadLock)
            {
                foreach (GameObject2d obj in _invalidatedObjects)
                {
                    if (obj == null)
                        continue;

                    bool skipBody = false;        //First part makes sure we don't add something that has bodyCollisions as testCol
                    RigidBody body = null;
                    if (obj is IObjectWithBodyComponent)
                    {
                        body = ((IObjectWithBodyComponent)obj).BodyComponent;
                    }
                    if (body != null)
                    {
                        // A disabled body takes its object out of every hitbox cache below.
                        skipBody = !body.Enabled;
                        _invalidatedRigidBodies.Add(body);
                    }

                    //Filter out a bunch of bullshit in advance, to prevent a bunch of goddamn collision tests
                    CollisionFlag vulnerabilityType = CollisionFlag.NONE;
                    bool vulnerabilityEmpty = true;
                    // Boxes are read only for objects with authority, or for non-player objects
                    // when local players are authoritative. For any other object the type stays
                    // NONE, so it is removed from the caches.
                    if (obj.HasAuthority || (EngineSettings.Singleton.LocalPlayersAuthoritative && !(obj is IPlayer)))
                    {
                        // With dynamic boxes the box count is not read: the default type is taken
                        // and the object is treated as having boxes.
                        if (obj.HasDynamicBoxes)
                        {
                            vulnerabilityType = obj.GetVulnerabilityBoxDefaultType();
                            vulnerabilityEmpty = false;
                        }
                        else
                        {
                            // The types of all boxes are ORed together, and the object counts as
                            // empty only if every box is empty, so zero boxes also count as empty.
                            // For example, an empty ENEMY box plus a non-empty PLAYER box give
                            // ENEMY|PLAYER and not empty.
                            for (int i = 0, count = obj.GetVulnerabilityBoxCount(); i < count; i++)
                            {
                                vulnerabilityType = vulnerabilityType | obj.GetVulnerabilityBoxType(i);
                                vulnerabilityEmpty = vulnerabilityEmpty && obj.GetVulnerabilityBox(i, true).IsEmpty;
                            }
                        }
                    }
                    // Inactive, body-disabled, untyped or empty objects leave all three victim
                    // caches; Remove does nothing when the object is absent.
                    if (!obj.Active || skipBody || vulnerabilityType == CollisionFlag.NONE || vulnerabilityEmpty)
                    {
                        _defenderCache.Remove(obj);
                        _enemyCache.Remove(obj);
                        _friendlyCache.Remove(obj);
                    }
                    else
                    {
                        _defenderCache.Add(obj);
                        // An object can sit in both the enemy and friendly caches when its types
                        // mix ENEMY or BREAKABLE with PLAYER.
                        if (vulnerabilityType.HasSome(CollisionFlag.ENEMY | CollisionFlag.BREAKABLE))
                        {
                            _enemyCache.Add(obj);
                        }
                        if (vulnerabilityType.HasSome(CollisionFlag.PLAYER))
                        {
                            _friendlyCache.Add(obj);
                        }
                    }

                    // Part 2 - AttackBox
                    CollisionFlag attackType = CollisionFlag.NONE;
                    bool attackEmpty = true;
                    // Same authority rule and type union as for vulnerability boxes, applied to
                    // attack boxes.
                    if (obj.HasAuthority || (EngineSettings.Singleton.LocalPlayersAuthoritative && !(obj is IPlayer)))
                    {
                        if (obj.HasDynamicBoxes)
                        {
                            attackType = obj.GetAttackBoxDefaultType();
                            attackEmpty = false;
                        }
                        else
                        {
                            for (int i = 0, count = obj.GetAttackBoxCount(); i < count; i++)
                            {
                                attackType = attackType | obj.GetAttackBoxType(i);
                                attackEmpty = attackEmpty && obj.GetAttackBox(i, true).IsEmpty;
                            }
                        }
                    }
                    if (!obj.Active || skipBody || attackType == CollisionFlag.NONE || attackEmpty)
                    {
                        _attackerCache.Remove(obj);
                    }
                    else
                    {
                        _attackerCache.Add(obj);
                    }
                }
                // Clearing here loses nothing, because other callers cannot add to the set while
                // the lock is held.
                _invalidatedObjects.Clear();
            }
        }

        /// <summary>
        /// Runs one hitbox pass. It refreshes the caches, tests each attack box of each processed
        /// attacker, and records the elapsed whole milliseconds as last, peak and total timing.
        /// </summary>
        public void DoAttackBoxCollision(List<GameObjectData> goData)
        {
            CollisionTestsCount = 0;
            CollisionCount = 0;
            CollisionUselessTest = 0;
            CollisionLastTime = 0;
            _totalCollisionCount++;
            Stopwatch sw = Stopwatch.StartNew();

            UpdateAttackCache();

            for (int i = 0; i < _attackerCache.Count; i++)
            {
                GameObject2d attacker = _attackerCache[i];
                if (!Scene2d.Active.ShouldProcessGameObject(attacker))
                    continue;

                for (int j = 0, count = attacker.GetAttackBoxCount(); j < count; j++)
                {
                    DoSingleAttackBoxCollision(attacker, j);
                }
            }

            sw.Stop();
            CollisionLastTime = sw.ElapsedMilliseconds;
            totalCollisionTime += CollisionLastTime;
            if (CollisionLastTime > CollisionPeakTime)
            {
                CollisionPeakTime = CollisionLastTime;
            }
        }

        /// <summary>
        /// Finds and resolves the victims of one attack box. The victim list is narrowed by the
        /// exact box type, then by a 256-unit cell check, and then each vulnerability box is
        /// tested. All hits on one victim are reported to both sides before damage is applied box
        /// by box.
        /// </summary>
        private void DoSingleAttackBoxCollision(GameObject2d attacker, int attackBoxIndex)
        {
            Rectangle attackBox = attacker.GetAttackBox(attackBoxIndex, true);
            if (attackBox.IsEmpty)
                return;

            DamageInfo dmg = attacker.GetAttackBoxDamageInfo(attackBoxIndex);
            if (dmg == null)
                return;
            ListOfUnique<GameObject2d> caches;
            //optimization
            CollisionFlag attackBoxType = attacker.GetAttackBoxType(attackBoxIndex);
            // Only these exact values pick a narrower cache; any other type, including ENEMY
            // alone, scans every defender.
            if (attackBoxType == (CollisionFlag.ENEMY | CollisionFlag.BREAKABLE))
            {
                caches = _enemyCache;
            }
            else if (attackBoxType == CollisionFlag.PLAYER)
            {
                caches = _friendlyCache;
            }
            else
            {
                caches = _defenderCache;
            }

            //larger box check
            Point attackerQuad = ToQuadrant(ParisMath.Origin(attackBox));
            // The cell check uses only the attack box size and the victim's position. For example,
            // a 300-wide box gives (300 >> 8) + 1 = 2 columns of tolerance around the box origin.
            int outerX = (attackBox.Width >> 8) + 1;
            int outerY = (attackBox.Height >> 8) + 1;

            for (int j = 0; j < caches.Count; j++)
            {
                GameObject2d victim = caches[j];
                if (!Scene2d.Active.ShouldProcessGameObject(victim))
                    continue;

                Point victimQuad = ToQuadrant(victim.Position);
                if (Math.Abs(attackerQuad.X - victimQuad.X) > outerX || Math.Abs(attackerQuad.Y - victimQuad.Y) > outerY)
                    continue;

                //Vulnerability check (multiple boxes)
                _victimVulnerabilityBoxCollisionsDetected.Clear();
                for (int i = 0, vulnCount = victim.GetVulnerabilityBoxCount(); i < vulnCount; i++)
                {
                    if (TestAttackBoxCollision(attacker, attackBoxIndex, attackBox, attackBoxType, dmg, victim, i))
                    {
                        _victimVulnerabilityBoxCollisionsDetected.Add(i);
                    }
                    CollisionTestsCount++;
                }
                if (_victimVulnerabilityBoxCollisionsDetected.Count > 0)
                {
                    attacker.ProcessAttackBoxCollisionsDetected(victim, _victimVulnerabilityBoxCollisionsDetected);
                    victim.ProcessVulnerabilityBoxCollisionsDetected(dmg, _victimVulnerabilityBoxCollisionsDetected);
                    foreach (int index in _victimVulnerabilityBoxCollisionsDetected)
                    {
                        // The test loop adds only indices from 0 upward, so a -1 here can only
                        // come from the two Process calls above, which receive this same list;
                        // such entries get no damage.
                        if (index == CollisionManager.INVALID_HIT_BOX_INDEX)
                            continue;

                        ApplyAttackBoxCollision(attacker, attackBoxIndex, attackBox, attackBoxType, dmg, victim,
                            index, victim.GetVulnerabilityBox(index, true), victim.GetVulnerabilityBoxType(index));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when one vulnerability box of the victim overlaps the attack box and their
        /// types share a bit. Self hits, inactive objects, NONE types and empty boxes count as
        /// useless tests, while a plain type mismatch returns false without being counted.
        /// </summary>
        private bool TestAttackBoxCollision(GameObject2d attacker, int attackBoxIndex, Rectangle attackBox, CollisionFlag attackBoxType, DamageInfo dmg,
            GameObject2d victim, int vulnerabilityBoxIndex)
        {
            if (attacker == victim)
            {
                this.CollisionUselessTest++;
                return false;
            }

            if (!attacker.Active || attackBoxType == CollisionFlag.NONE)
            {
                this.CollisionUselessTest++;
                return false;
            }

            CollisionFlag vulnerabilityBoxType = victim.GetVulnerabilityBoxType(vulnerabilityBoxIndex);
            if (!victim.Active || vulnerabilityBoxType == CollisionFlag.NONE)
            {
                this.CollisionUselessTest++;
                return false;
            }

            // Any shared bit is enough, e.g. ENEMY|BREAKABLE against BREAKABLE matches.
            if ((vulnerabilityBoxType & attackBoxType) == 0)
                return false;

            Rectangle vulnerabilityBox = victim.GetVulnerabilityBox(vulnerabilityBoxIndex, true);
            if (vulnerabilityBox.IsEmpty)
            {
                this.CollisionUselessTest++;
                return false;
            }

            //Note: the vulnerability box type is the box that will handle the request, the attackbox tyep is the requested target
            if (Scene2d.Active.Is3D)
            {
                // In 3D scenes ParisMath.IntersectHitboxes also takes each object's Y position and
                // the depth range of each box; 2D scenes use plain rectangle intersection.
                Range attackerZ = attacker.Get3DAttackBoxDepth(attackBoxIndex);
                Range vulnerabilityZ = victim.Get3DVulnerabilityBoxDepth(vulnerabilityBoxIndex);
                if (ParisMath.IntersectHitboxes(attackBox, attacker.Position.Y, attackerZ,
                                                vulnerabilityBox, victim.Position.Y, vulnerabilityZ))
                {
                    CollisionCount++;
                    return true;
                }
            }
            else
            {
                if (attackBox.Intersects(vulnerabilityBox))
                {
                    this.CollisionCount++;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lets the victim resolve the hit for the given boxes and damage, then reports the
        /// AttackResult back to the attacker with both box indices.
        /// </summary>
        private void ApplyAttackBoxCollision(GameObject2d attacker, int attackBoxIndex, Rectangle attackBox, CollisionFlag attackBoxType, DamageInfo dmg,
            GameObject2d victim, int vulnerabilityBoxIndex, Rectangle vulnerabilityBox, CollisionFlag vulnerabilityBoxType)
        {
            AttackResult result = victim.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
            attacker.OnAttackOutcome(result, attackBoxIndex, vulnerabilityBoxIndex);
        }


        /// <summary>
        /// Returns the first box the ray hits while walking the chosen cache in order, which is not
        /// necessarily the nearest, together with its object and index. Only boxes whose type
        /// shares a bit with the ray mask are tried.
        /// </summary>
        public bool RayCastHitBox(RayCastInfo ray, bool testAttackers,    //if false, uses defender cache
            out Vector2 resultIntersection, out KeyValuePair<GameObject2d, int>/*<Gameobject2d,boxCount>*/ intersectedObjectAndBox)
        {
            resultIntersection = Vector2.Zero;
            intersectedObjectAndBox = new KeyValuePair<GameObject2d, int>(null, INVALID_HIT_BOX_INDEX);

            ListOfUnique<GameObject2d> caches = testAttackers ? _attackerCache : _defenderCache;
            for (int i = 0; i < caches.Count; i++)
            {
                var obj = caches[i];
                if (!Scene2d.Active.ShouldProcessGameObject(obj))
                    continue;
                if (testAttackers)
                {
                    for (int boxi = 0; boxi < obj.GetAttackBoxCount(); boxi++)
                    {
                        if ((obj.GetAttackBoxType(boxi) & ray.CollisionMask) != 0)
                        {
                            var hitbox = obj.GetAttackBox(boxi, true);
                            if (ParisMath.Raycast(hitbox, ray, out resultIntersection))
                            {
                                intersectedObjectAndBox = new KeyValuePair<GameObject2d, int>(obj, boxi);
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    for (int boxi = 0; boxi < obj.GetVulnerabilityBoxCount(); boxi++)
                    {
                        if ((obj.GetVulnerabilityBoxType(boxi) & ray.CollisionMask) != 0)
                        {
                            var hitbox = obj.GetVulnerabilityBox(boxi, true);
                            if (ParisMath.Raycast(hitbox, ray, out resultIntersection))
                            {
                                intersectedObjectAndBox = new KeyValuePair<GameObject2d, int>(obj, boxi);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every hit box, so one object can appear once per box it has hit. The list is
        /// cleared first, and the return value says whether anything was hit.
        /// </summary>
        public bool RayCastHitBoxes(RayCastInfo ray, bool testAttackers,    //if false, uses defender cache
            List<KeyValuePair<GameObject2d, int>> /*<Gameobject2d,boxCount>*/ intersections)
        {
            intersections.Clear();
            ListOfUnique<GameObject2d> caches = testAttackers ? _attackerCache : _defenderCache;
            for (int i = 0; i < caches.Count; i++)
            {
                var obj = caches[i];
                if (!Scene2d.Active.ShouldProcessGameObject(obj))
                    continue;
                if (testAttackers)
                {
                    for (int boxi = 0; boxi < obj.GetAttackBoxCount(); boxi++)
                    {
                        if ((obj.GetAttackBoxType(boxi) & ray.CollisionMask) != 0)
                        {
                            var hitbox = obj.GetAttackBox(boxi, true);
                            Vector2 resultIntersection;
                            if (ParisMath.Raycast(hitbox, ray, out resultIntersection))
                            {
                                intersections.Add(new KeyValuePair<GameObject2d, int>(obj, boxi));
                            }
                        }
                    }
                }
                else
                {
                    for (int boxi = 0; boxi < obj.GetVulnerabilityBoxCount(); boxi++)
                    {
                        if ((obj.GetVulnerabilityBoxType(boxi) & ray.CollisionMask) != 0)
                        {
                            var hitbox = obj.GetVulnerabilityBox(boxi, true);
                            Vector2 resultIntersection;
                            if (ParisMath.Raycast(hitbox, ray, out resultIntersection))
                            {
                                intersections.Add(new KeyValuePair<GameObject2d, int>(obj, boxi));
                            }
                        }
                    }
                }
            }
            return intersections.Count > 0;
        }

        /// <summary>
        /// Overload that discards which body was hit.
        /// </summary>
        public bool RayCast(RayCastInfo ray, out Vector2 intersection)
        {
            RigidBody body;
            return RayCast(ray, out intersection, out body);
        }

        /// <summary>
        /// Finds the nearest hit among tiles and active bodies. The tile layer is cast once. Bodies
        /// are filtered by enabled state, type mask, IgnoreBody, scene processing and the optional
        /// BodyFilter, and the nearest one is kept by squared distance from ray.Start. resultBody
        /// is null when a tile wins.
        /// </summary>
        public bool RayCast(RayCastInfo ray, out Vector2 resultIntersection, out RigidBody resultBody)
        {
            resultBody = null;
            resultIntersection = Vector2.Zero;
            bool hitTile = false;
            bool hitBody = false;
            Vector2 tileIntersection = Vector2.Zero;
            Vector2 bodyIntersection = Vector2.Zero;

            Scene2d scene = Scene2d.Active;

            //first, do a collision with the playfield. Check if we have a wall (solid) tile that intersects
            if ((ray.CollisionMask & CollisionFlag.PLAYFIELD) != 0 && !ray.IgnorePlayfieldTiles)
            {
                hitTile = scene.Playfield.CollisionLayer.RayCast(ray, out tileIntersection);
            }

            //then, test with the bodies. Remove the bodies whose x datapos overpass the tile distance
            float smallestSquaredDistance = 0;
            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                RigidBody body = _activeRigidBodies[i];
                Vector2 intersection = Vector2.Zero;
                if (!body.Enabled || (body.CollisionType & ray.CollisionMask) == 0 || ray.IgnoreBody == body)
                    continue;
                if ((scene != null && body.Owner != null && !scene.ShouldProcessGameObject(body.Owner)) || ray.BodyFilter != null && !ray.BodyFilter(ray, body))
                    continue;
                if (body.RayCast(ray, out intersection))
                {
                    float distSquared = (intersection - ray.Start).LengthSquared();
                    // The first hit sets the minimum, since the starting value 0 would otherwise
                    // reject every hit.
                    if (!hitBody || distSquared < smallestSquaredDistance)
                    {
                        smallestSquaredDistance = distSquared;
                        bodyIntersection = intersection;
                        hitBody = true;

                        resultBody = body;
                    }
                }
            }

            //keep the best result, with approximation
            if (hitTile && hitBody)
            {
                // On equal distance the body wins, because the tile must be strictly closer.
                if ((tileIntersection - ray.Start).LengthSquared() < (bodyIntersection - ray.Start).LengthSquared())
                {
                    resultIntersection = tileIntersection;
                    resultBody = null;
                }
                else
                {
                    resultIntersection = bodyIntersection;
                }

            }
            else if (hitTile) resultIntersection = tileIntersection;
            else if (hitBody) resultIntersection = bodyIntersection;

            return hitTile | hitBody;
        }

        /// <summary>
        /// Overload that discards the penetration depth.
        /// </summary>
        public bool IsRectCollidingWithPlayfield(Rectangle rect, PlayfieldFlag collisionMask, bool ignoreFallThru = false, bool testWithObjects = false)
        {
            Vector2 collisionDir;
            return IsRectCollidingWithPlayfield(rect, collisionMask, ignoreFallThru, testWithObjects, out collisionDir);
        }

        /// <summary>
        /// Reports the first overlap between rect and solid tiles, then, if asked, PLAYFIELD
        /// bodies; collisionDir receives that overlap's minimum depth. Fall-through tiles are
        /// ignored on request, quicksand is always ignored, and speed-modifier tiles are ignored
        /// unless solid.
        /// </summary>
        public bool IsRectCollidingWithPlayfield(Rectangle rect, PlayfieldFlag collisionMask, bool ignoreFallThru, bool testWithObjects, out Vector2 collisionDir)
        {
            collisionDir = Vector2.Zero;
            if (Scene2d.Active == null || Scene2d.Active.Playfield == null) return false;
            TileLayer tileLayer = Scene2d.Active.Playfield.CollisionLayer;

            //test with the playfield
            float actualBottom = Math.Max(rect.Top, rect.Bottom);
            // Converts the rect to an inclusive tile range clamped to the layer. Using the larger
            // of Top and Bottom keeps negative heights working. For X 10, Y 20, width 30, height
            // 40 and TileScale 16: left 0, up (60 - 40) / 16 = 1, right ceil(40 / 16) - 1 = 2,
            // down ceil(60 / 16) - 1 = 3.
            int findLeft = Math.Max(0, (int)(rect.X / (float)tileLayer.TileScale));
            int findUp = Math.Max(0, (int)((actualBottom - Math.Abs(rect.Height)) / (float)tileLayer.TileScale));
            int findRight = Math.Min(tileLayer.Width > 0 ? tileLayer.Width - 1 : 0, (int)Math.Ceiling(rect.Right / (float)tileLayer.TileScale) - 1);
            int findDown = Math.Min(tileLayer.Height > 0 ? tileLayer.Height - 1 : 0, (int)Math.Ceiling(actualBottom / (float)tileLayer.TileScale) - 1);
            for (int i = findUp; i <= findDown; i++)
            {
                for (int j = findLeft; j <= findRight; j++)
                {
                    // TileMap is indexed row first, then column, matching GetTileBounds(column,
                    // row) below.
                    Tile tile = tileLayer.TileMap[i][j];
                    if (tile.CollidableWithTile(collisionMask))
                    {
                        PlayfieldFlag flags = tile.Mask;
                        if (ignoreFallThru && (flags & PlayfieldFlag.FALLTHRU) == PlayfieldFlag.FALLTHRU)
                            continue;
                        if ((flags & PlayfieldFlag.QUICKSAND) == PlayfieldFlag.QUICKSAND)
                            continue;
                        if ((flags & PlayfieldFlag.MODIFY_SPEED) == PlayfieldFlag.MODIFY_SPEED && !tile.Modifier.Solid)
                            continue;
                        Rectangle tileRect = tileLayer.GetTileBounds(j, i);
                        // Both rectangles are already in world space, so zero positions are
                        // passed.
                        Vector2 resultDepth = ParisMath.GetMinimumIntersectionDepth(Vector2.Zero, rect, Vector2.Zero, tileRect);
                        if (resultDepth != Vector2.Zero)
                        {
                            collisionDir = resultDepth;
                            return true;
                        }
                    }
                }
            }

            if (testWithObjects)
            {
                //test with the bodies having PLAYFIELD type
                ListOfUnique<RigidBody> bodies;
                // Only bodies listed under PLAYFIELD are tested, and they are filtered by their
                // PlayfieldType against collisionMask.
                if (!_cacheCollisionType.TryGetValue(CollisionFlag.PLAYFIELD, out bodies))
                    return false;
                for (int i = 0; i < bodies.Count; i++)
                {
                    RigidBody body = bodies[i];
                    if (body == null || !body.Enabled || (ignoreFallThru && (body.PlayfieldType & PlayfieldFlag.FALLTHRU) != 0) ||
                        (body.PlayfieldType & collisionMask) == 0)
                        continue;
                    Rectangle bodyRect = body.CollisionRect;
                    Vector3 bodyPos = body.Position;
                    Vector2 resultDepth = ParisMath.GetMinimumIntersectionDepth(Vector3.Zero, rect, bodyPos, bodyRect);
                    if (resultDepth != Vector2.Zero)
                    {
                        collisionDir = resultDepth;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the owner of the first enabled body whose type matches includedCollisionTypes
        /// and no excluded type, whose last displacement is at least minimumDisplacement long, and
        /// which overlaps detectionRect. Lengths are compared squared: a minimum of 2 needs a
        /// squared length of 4, so a body that moved (1, 1) is skipped.
        /// </summary>
        public GameObject2d FindContactingObject(Rectangle detectionRect, CollisionFlag includedCollisionTypes, CollisionFlag excludedCollisionTypes, float minimumDisplacement)
        {
            float squaredDist = minimumDisplacement * minimumDisplacement;
            for (int i = 0; i < _cacheCollisionType.Count; i++)
            {
                // Each bit's list is scanned only if that bit is included and not excluded; the
                // body check below tests the full type again.
                CollisionFlag flag = (CollisionFlag)(1 << i);
                if ((flag & includedCollisionTypes) == 0 || (flag & excludedCollisionTypes) != 0)
                    continue;
                ListOfUnique<RigidBody> bodies;
                if (!_cacheCollisionType.TryGetValue(flag, out bodies))
                    continue;

                for (int j = 0; j < bodies.Count; j++)
                {
                    RigidBody body = bodies[j];
                    if (body == null || !body.Enabled || (body.CollisionType & includedCollisionTypes) == 0 ||
                        (body.CollisionType & excludedCollisionTypes) != 0 || body.PreviousDisplacement.LengthSquared() < squaredDist)
                        continue;
                    Rectangle bodyRect = body.CollisionRect;
                    Vector3 bodyPos = body.Position;
                    bool collide = ParisMath.GetMinimumIntersectionDepth(Vector3.Zero, detectionRect, bodyPos, bodyRect) != Vector2.Zero;
                    if (collide)
                    {
                        return body.Owner;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same tests as FindContactingObject, but gathers every matching owner. A body listed
        /// under two included bits is tested, and added, once per bit.
        /// </summary>
        public bool FindContactingObjects(Rectangle detectionRect, CollisionFlag includedCollisionTypes, CollisionFlag excludedCollisionTypes, float minimumDisplacement,
            List<GameObject2d> intersections)
        {
            intersections.Clear();
            float squaredDist = minimumDisplacement * minimumDisplacement;
            for (int i = 0; i < _cacheCollisionType.Count; i++)
            {
                CollisionFlag flag = (CollisionFlag)(1 << i);
                if ((flag & includedCollisionTypes) == 0 || (flag & excludedCollisionTypes) != 0)
                    continue;
                ListOfUnique<RigidBody> bodies;
                if (!_cacheCollisionType.TryGetValue(flag, out bodies))
                    continue;

                for (int j = 0; j < bodies.Count; j++)
                {
                    RigidBody body = bodies[j];
                    if (body == null || !body.Enabled || (body.CollisionType & includedCollisionTypes) == 0 ||
                        (body.CollisionType & excludedCollisionTypes) != 0 || body.PreviousDisplacement.LengthSquared() < squaredDist)
                        continue;
                    Rectangle bodyRect = body.CollisionRect;
                    Vector3 bodyPos = body.Position;
                    bool collide = ParisMath.GetMinimumIntersectionDepth(Vector3.Zero, detectionRect, bodyPos, bodyRect) != Vector2.Zero;
                    if (collide)
                    {
                        intersections.Add(body.Owner);
                    }
                }
            }
            return intersections.Count > 0;
        }

        /// <summary>
        /// Returns the owner of the first enabled body, scanning the lists bit by bit, whose
        /// CollisionMask shares a bit with collisionMask and overlaps detectionRect. Here the
        /// body's mask, not its type, is compared.
        /// </summary>
        public GameObject2d FindObstructedObject(Rectangle detectionRect, CollisionFlag collisionMask, PlayfieldFlag playfieldMask)
        {
            for (int i = 0; i < _cacheCollisionType.Count; i++)
            {
                CollisionFlag flag = (CollisionFlag)(1 << i);
                ListOfUnique<RigidBody> bodies;
                if (!_cacheCollisionType.TryGetValue(flag, out bodies))
                    continue;

                for (int j = 0; j < bodies.Count; j++)
                {
                    RigidBody body = bodies[j];
                    if (body == null || !body.Enabled || (body.CollisionMask & collisionMask) == 0)
                        continue;

                    Rectangle bodyRect = body.CollisionRect;
                    Vector3 bodyPos = body.Position;
                    bool collide = ParisMath.GetMinimumIntersectionDepth(Vector3.Zero, detectionRect, bodyPos, bodyRect) != Vector2.Zero;
                    if (collide)
                    {
                        return body.Owner;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes a body out of an obstruction along one axis. Only obstructions typed PLAYFIELD
        /// whose PlayfieldType matches body.CollideWithTiles respond; for others nothing changes
        /// and false is returned. It updates newPos and body.PlayfieldCollision, handles
        /// fall-through platforms, notifies the owner, and may link the body to the obstruction or
        /// carry it by the obstruction's last move.
        /// </summary>
        public bool SolveCollision(ref Vector3 newPos, Vector3 offset, RigidBody body, RigidBody obstruction, bool testVertical)
        {
            //be wary of body.LinkDisplacement in here, it's now included in body.Displacement. Use with caution.

            bool collided = false;
            if ((obstruction.CollisionType & CollisionFlag.PLAYFIELD) != 0 && (body.CollideWithTiles & obstruction.PlayfieldType) != 0)
            {
                Rectangle bodyRect = body.CollisionRect;
                Rectangle otherBodyRect = obstruction.CollisionRect;

                bool fallThrough = false;
                bool ignoreCollision = false;
                // True when the body's bottom was at or above the obstruction's top before this
                // step, rounded in the body's favour. With body Y 99.6, obstruction Y 100.2 and
                // both rect offsets at 0, this is 99 <= 101.
                bool upAboveFallthrough = Math.Floor(body.PreviousPosition.Y) + bodyRect.Bottom <= Math.Ceiling(obstruction.PreviousPosition.Y) + otherBodyRect.Top;
                
                // A fall-through platform is ignored on every horizontal pass, when the body's own
                // vertical move without link displacement is negative, when the body is flagged as
                // falling through and was above it, and when the body is below it and may pass up
                // through it.
                if ((obstruction.PlayfieldType & PlayfieldFlag.FALLTHRU) != 0 && 
                    (offset.Y - body.LinkDisplacement.Y < 0 || 
                    ((body.FellThru || body.FallThru || body.FallthroughLink) && upAboveFallthrough) ||
                    !testVertical || (!upAboveFallthrough && body.CanGoUpThroughFallThrough)))
                {
                    // Only the vertical pass marks FellThru.
                    if (testVertical && (body.FellThru || body.FallThru || body.FallthroughLink))
                    {
                        fallThrough = true;
                    }
                    ignoreCollision = true;
                }

                if (!ignoreCollision)
                {
                    Vector2 resultInterDepth = ParisMath.GetMinimumIntersectionDepth(newPos, bodyRect, obstruction.Position, otherBodyRect);
                    if (resultInterDepth != Vector2.Zero)
                    {
                        // Vertical push applies only if the X overlap is at least the
                        // obstruction's last X move and repulsion on Y is enabled.
                        // PlayfieldCollision.Y keeps the larger push, but any negative push
                        // replaces it.
                        if (testVertical && Math.Abs(resultInterDepth.X) >= Math.Abs(obstruction.PreviousDisplacement.X) && !obstruction.DisableRepulseOnY)
                        {
                            newPos.Y += resultInterDepth.Y;
                            if (Math.Abs(resultInterDepth.Y) > Math.Abs(body.PlayfieldCollision.Y) || Math.Sign(resultInterDepth.Y) < 0)
                            {
                                body.PlayfieldCollision = new Vector3(body.PlayfieldCollision.X, resultInterDepth.Y, body.PlayfieldCollision.Z);
                            }
                            collided = true;
                        }
                        else if (!testVertical && ((int)body.PlayfieldType == 0 || offset.X != 0) && Math.Abs(resultInterDepth.Y) >= Math.Abs(obstruction.PreviousDisplacement.Y) && !obstruction.DisableRepulseOnX)
                        {
                            // The horizontal push requires a body with no playfield type or a
                            // nonzero X move, and otherwise mirrors the vertical rule with the
                            // axes swapped.
                            newPos.X += resultInterDepth.X;
                            if (Math.Abs(resultInterDepth.X) > Math.Abs(body.PlayfieldCollision.X))
                            {
                                body.PlayfieldCollision = new Vector3(resultInterDepth.X, body.PlayfieldCollision.Y, body.PlayfieldCollision.Z);
                            }
                            collided = true;
                        }
                    }
                }

                if (fallThrough)
                {
                    body.FellThru = true;
                }

                if (collided && body.Owner != null)
                {
                    BodyCollisionCount++;
                    body.Owner.HasCollidedWith(body, obstruction);
                    body.PushedAgainst = obstruction;
                    // A body pushed toward negative Y with no X push, having no parent and not
                    // ignoring links, becomes a child of an obstruction that links collided
                    // objects. Contains guards against adding it twice.
                    if (body.LinkParent == null && !body.LinkIgnore && obstruction.LinkWithCollidedObjects &&
                        body.PlayfieldCollision.X == 0 && body.PlayfieldCollision.Y < 0 && !obstruction.LinkedChildren.Contains(body))
                    {
                        obstruction.LinkedChildren.Add(body);
                        body.LinkParent = obstruction;
                    }
                    // Unlinked bodies are carried by the obstruction's last move instead. X is
                    // added on a horizontal pass with no X push, or when the X push shares the
                    // sign of the obstruction's X move. Otherwise Y is added on a vertical pass
                    // with no Y push, or when the Y push shares the sign of its Y move.
                    if (body.LinkParent == null && !body.LinkIgnore)
                    {
                        if (!(testVertical || body.PlayfieldCollision.X != 0) || Math.Sign(body.PlayfieldCollision.X) == Math.Sign(obstruction.PreviousDisplacement.X))
                        {
                            newPos.X += obstruction.PreviousDisplacement.X;
                        }
                        else if (!(!testVertical || body.PlayfieldCollision.Y != 0) || Math.Sign(body.PlayfieldCollision.Y) == Math.Sign(obstruction.PreviousDisplacement.Y))
                        {
                            newPos.Y += obstruction.PreviousDisplacement.Y;
                        }
                    }
                }
                else if (testVertical && body.LinkParent != null && body.FellThru && obstruction.LinkedChildren.Contains(body))
                {
                    // A linked child that has fallen through its parent on the vertical pass is
                    // flagged, which makes the fall-through test above keep ignoring that platform
                    // while the child stays above it.
                    body.FallthroughLink = true;
                }
            }
            return collided;
        }

        /// <summary>
        /// Queues a body for UpdateBodiesCache. Null is dropped, and duplicates collapse because
        /// the queue is a HashSet.
        /// </summary>
        public void InvalidateRigidBody(RigidBody body)
        {
            if (DisableInvalidate) return;
            if (body == null) return;
            lock(_threadLock)
            {
                _invalidatedRigidBodies.Add(body);
            }
        }

        /// <summary>
        /// Applies queued bodies. Enabled bodies in the active scene join the active list, the test
        /// list when their mask is not NONE, and one per-flag list for each bit of their
        /// CollisionType. Any other body is unlinked from its children and removed from all lists.
        /// </summary>
        private void UpdateBodiesCache()
        {
            //add some other objects to the CachedCollisions list
            lock (_threadLock)
            {
                foreach (var body in _invalidatedRigidBodies)
                {
                    if (body.Enabled && body.Owner?.Scene == Scene2d.Active)
                    {
                        // Linking bodies go to the front, so each per-body loop handles them
                        // before the bodies they may carry.
                        if (body.LinkWithCollidedObjects) _activeRigidBodies.PushFront(body);
                        else _activeRigidBodies.Add(body);
                        if (body.CollisionMask != CollisionFlag.NONE)
                        {
                            if (body.LinkWithCollidedObjects) _cacheNeedTest.PushFront(body);
                            else _cacheNeedTest.Add(body);
                        }
                        for (int i = 0; i < _cacheCollisionType.Count; i++)
                        {
                            // Same bit extraction as in TestBodyCollisions. The direct dictionary
                            // indexer requires that Init created every key.
                            CollisionFlag type = (CollisionFlag)((int)body.CollisionType & (1 << i));
                            if (type == CollisionFlag.NONE)
                                continue;

                            _cacheCollisionType[type].Add(body);
                        }
                    }
                    else
                    {
                        body.CleanupLinkedChildren();
                        _activeRigidBodies.Remove(body);
                        _cacheNeedTest.Remove(body);
                        foreach (var list in _cacheCollisionType.Values)
                            list.Remove(body);
                    }
                }
                // Enumeration and clearing both happen under the lock, so no writer can change the
                // set mid-loop.
                _invalidatedRigidBodies.Clear();
            }
        }





        /// <summary>
        /// Draws the active-body count and owner names at the camera position, wrapping names into
        /// 12-unit rows once a row would pass 480 and alternating white and yellow. Each body then
        /// draws its own debug shapes.
        /// </summary>
        public void RenderDebugRigidBodies()
        {
            if (Scene2d.Active.CurrentCamera != null)
            {
                var camPos = Scene2d.Active.CurrentCamera.Position2D;
                Renderer.Singleton.DrawText(0, camPos + new Vector2(30, 80), $"Active: {_activeRigidBodies.Count}", Color.Yellow, Color.Black, 2f);
                Vector2 start = new Vector2(0, 80 + 12);
                Color col = Color.White;
                for (int i = 0; i < _activeRigidBodies.Count; i++)
                {
                    if (_activeRigidBodies[i].Owner != null)
                    {
                        var str = _activeRigidBodies[i].Owner.Name;
                        float strX = Renderer.Singleton.MeasureString(0, str).X;
                        if ((start.X + strX) > 480)
                        {
                            start.X = 0;
                            start.Y += 12;
                        }
                        Renderer.Singleton.DrawText(0, camPos + start, str, col, Color.Black);
                        start.X += strX;
                        col = col == Color.White ? Color.Yellow : Color.White;
                    }

                    _activeRigidBodies[i].RenderDebug();
                }
            }
        }

        /// <summary>
        /// Draws each processed attacker's attack boxes and each processed defender's vulnerability
        /// boxes. In 3D the depth range is shifted by minus the object's Y and drawn as two offset
        /// outlines of the box.
        /// </summary>
        public void RenderDebugHitBoxes()
        {
            Renderer gfx = Renderer.Singleton;
            if (Scene2d.Active.CurrentCamera != null)
            {
                bool threeDee = Scene2d.Active.Is3D;
                for (int i = 0; i < _attackerCache.Count; i++)
                {
                    var attacker = _attackerCache[i];
                    if (!Scene2d.Active.ShouldProcessGameObject(attacker))
                        continue;

                    for (int j = 0, attackboxCount = attacker.GetAttackBoxCount(); j < attackboxCount; j++)
                    {
                        var box = attacker.GetAttackBox(j, true);
                        gfx.DrawBox(box, COLOR_ATTACK_BOX, 0);
                        if (threeDee)
                        {
                            Range hitboxZ = attacker.Get3DAttackBoxDepth(j).Offset(-attacker.Position.Y); //will be rendered between the quadrants
                            gfx.DrawRectangle(box.OffsetExt(0, (int)hitboxZ.Min), Color.DarkRed, 0, false);
                            gfx.DrawRectangle(box.OffsetExt(0, (int)hitboxZ.Max), Color.Yellow, 0, false);
                        }
                    }
                }
                for (int i = 0; i < _defenderCache.Count; i++)
                {
                    var defender = _defenderCache[i];
                    if (!Scene2d.Active.ShouldProcessGameObject(defender))
                        continue;

                    for (int j = 0, victimBoxCount = defender.GetVulnerabilityBoxCount(); j < victimBoxCount; j++)
                    {
                        var box = defender.GetVulnerabilityBox(j, true);
                        gfx.DrawBox(box, COLOR_VULNERABILITY_BOX, 0);
                        if (threeDee)
                        {
                            Range hitboxZ = defender.Get3DVulnerabilityBoxDepth(j).Offset(-defender.Position.Y); //will be rendered between the quadrants
                            gfx.DrawRectangle(box.OffsetExt(0, (int)hitboxZ.Min), Color.DarkBlue, 0, false);
                            gfx.DrawRectangle(box.OffsetExt(0, (int)hitboxZ.Max), Color.Cyan, 0, false);
                        }
                    }
                }
            }
        }
    }
}
