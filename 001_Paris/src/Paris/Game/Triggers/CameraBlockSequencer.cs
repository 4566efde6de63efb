/*
 * Orders the scene's camera block triggers into a sequence, activates them one after another and
 * reports progress through them. Init collects the blocks, sorts them by position, moves the block
 * nearest this object to the front as the reference, and records each block's offset from that
 * reference. On Reset, the wave members of every non-reference block have their initial positions
 * shifted by that offset, plus an extra push to the scroll edge when an auto-scroll controller
 * exists. PostReset then moves every block onto the reference block's initial position. PostTick
 * walks the ordered list each frame, counting finished blocks and activating the first inactive
 * one when this instance has authority.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Attributes;
using CalteRia.System.Networking;
using Paris.Game.Actor.Camera;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using static Paris.Game.Triggers.CameraBlockSequencer;

namespace Paris.Game.Triggers
{
    [DirectInstance]
    public class CameraBlockSequencer : GameObject2d
    {
        /// <summary>
        /// Ordered camera blocks. Index 0 is the reference block that the others are moved onto,
        /// and the order decides which block PostTick activates next.
        /// </summary>
        private List<CameraBlockTrigger> _cameraBlocks = new List<CameraBlockTrigger>();
        /// <summary>
        /// Number of leading blocks that are active and done. PostTick recomputes it from zero, and
        /// GetLevelProgression divides it by the block count.
        /// </summary>
        private int _currentCamBlockId;
        /// <summary>
        /// Offset from each block's original initial position to the reference block's. It is
        /// captured once in Init, so it keeps its meaning after PostReset moves the blocks.
        /// </summary>
        private Dictionary<CameraBlockTrigger, Vector2> _cameraBlockOffsets = new Dictionary<CameraBlockTrigger, Vector2>();
        /// <summary>
        /// Objects whose InitialPosition has already been shifted. The set survives Reset and is
        /// emptied only in Uninit, so an object that sits in several groups, or is met again on a
        /// later Reset, is shifted only once.
        /// </summary>
        private HashSet<GameObject2d> _processedGameObjects = new HashSet<GameObject2d>();

        public List<CameraBlockTrigger> CamBlocks { get { return _cameraBlocks; } }
        /// <summary>
        /// The host owns the sequencer and clients simulate it. RemoteRole mirrors this while
        /// connected and otherwise falls back to the base role.
        /// </summary>
        public override NetworkRole Role { get { return NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy; } }
        public override NetworkRole RemoteRole { get { return NetworkManagerBase.Singleton.IsConnected ? (NetworkManagerBase.Singleton.IsHost ? NetworkRole.SimulatedProxy : NetworkRole.Authority) : base.RemoteRole; } }

        public override void Init()
        {
            base.Init();

            // In the editor the blocks stay where they were placed and no offsets are recorded.
            if (!GameContextManager.Singleton.EditorMode)
            {
                RepopulateCameraBlocks();
                // Expects at least one camera block in the scene, since the first entry is read
                // directly.
                CameraBlockTrigger referenceCamBlock = _cameraBlocks[0];
                foreach (CameraBlockTrigger camBlock in _cameraBlocks)
                {
                    camBlock.StartActive = false;
                    camBlock.Active = false;
                    // Example: a reference block at (100, 0) and another block at (900, 0) give an
                    // offset of (-800, 0), which Reset later adds to that block's wave members.
                    _cameraBlockOffsets[camBlock] = referenceCamBlock.InitialPosition.ToVector2() - camBlock.InitialPosition.ToVector2();
                }
            }
        }

        public override void Uninit()
        {
            base.Uninit();

            _cameraBlocks.Clear();
            _cameraBlockOffsets.Clear();
            _processedGameObjects.Clear();
        }

        /// <summary>
        /// Fraction of the sequence finished, from 0 up to 1 once every block is done. For example,
        /// 1 finished block out of 4 returns 0.25, and an empty list returns 0.
        /// </summary>
        public float GetLevelProgression()
        {
            if (_cameraBlocks.Count > 0)
            {
                return _currentCamBlockId / (float)_cameraBlocks.Count;
            }

            return 0f;
        }

        public void RepopulateCameraBlocks()
        {
            _cameraBlocks = Scene2d.Active.GetGameObjectsOfType<CameraBlockTrigger>().Cast<CameraBlockTrigger>().ToList();
            // Orders by X, then Y, then Name, so blocks at (500,0), (100,50) and (100,20) end up
            // as (100,20), (100,50), (500,0).
            _cameraBlocks.Sort((a, b) =>
            {
                if (a.Position.X != b.Position.X)
                {
                    return a.Position.X.CompareTo(b.Position.X);
                }
                else if (a.Position.Y != b.Position.Y)
                {
                    return a.Position.Y.CompareTo(b.Position.Y);
                }

                return a.Name.CompareTo(b.Name);
            });
            
            if (_cameraBlocks.Count > 0)
            {
                // The starting block is moved to index 0 while the rest keep their sorted order.
                var startingCamBlock = FindStartingCameraBlock();
                _cameraBlocks.Remove(startingCamBlock);
                _cameraBlocks.Insert(0, startingCamBlock);
            }
        }

        /// <summary>
        /// Picks the block whose zone has an edge midpoint nearest this object's position.
        /// Distances are plain Vector2.Distance values compared against an initial bound of 1e8,
        /// and on a tie the earlier block is kept.
        /// </summary>
        private CameraBlockTrigger FindStartingCameraBlock()
        {
            CameraBlockTrigger startingCamBlock = null;
            float closestDistanceSq = 100000000f;
            if (_cameraBlocks.Count > 0)
            {
                Vector2 refPos = Position2D;
                foreach (CameraBlockTrigger camBlock in _cameraBlocks)
                {
                    var camZone = camBlock.ZoneAtWorldPos;
                    var cameraZoneLeftCenter = new Vector2(camZone.Left, camZone.Center.Y);
                    var cameraZoneRightCenter= new Vector2(camZone.Right, camZone.Center.Y);
                    var cameraZoneTopCenter = new Vector2(camZone.Center.X, camZone.Top);
                    var cameraZoneBottomCenter = new Vector2(camZone.Center.X, camZone.Bottom);
                    // Example: this object at (0,0) and a zone with Left 100, Right 300, Top 0,
                    // Bottom 200 give midpoints (100,100), (300,100), (200,0) and (200,200), so
                    // the distance is about 141.4.
                    float distanceToZone = Math.Min(
                        Math.Min(Vector2.Distance(refPos, cameraZoneLeftCenter), Vector2.Distance(refPos, cameraZoneRightCenter)),
                        Math.Min(Vector2.Distance(refPos, cameraZoneTopCenter), Vector2.Distance(refPos, cameraZoneBottomCenter)));
                    if (distanceToZone < closestDistanceSq)
                    {
                        startingCamBlock = camBlock;
                        closestDistanceSq = distanceToZone;
                    }
                }
            }

            return startingCamBlock;
        }

        public override void Reset()
        {
            base.Reset();
            if (!ContextManager.Singleton.EditorMode)
            {
                Scene2d scene = Scene2d.Active;

                // Reuses the order and offsets from Init. The reference block is skipped because
                // its offset is zero.
                CameraBlockTrigger referenceCamBlock = _cameraBlocks[0];
                foreach (CameraBlockTrigger camBlock in _cameraBlocks)
                {
                    camBlock.StartActive = false;
                    camBlock.Active = false;
                    Vector2 spawnOffset = _cameraBlockOffsets[camBlock];
                    if (camBlock != referenceCamBlock)
                    {
                        ResetWaveInfos(camBlock, spawnOffset);
                    }
                }
            }
        }

        public override void PostReset()
        {
            base.PostReset();
            // Moves every block onto the reference block's initial position, matching the offset
            // that ResetWaveInfos applies to their wave members.
            foreach (CameraBlockTrigger camBlock in _cameraBlocks)
            {
                camBlock.InitialPosition = _cameraBlocks[0].InitialPosition;
                camBlock.Position = _cameraBlocks[0].InitialPosition;
            }
        }

        /// <summary>
        /// Shifts the initial position of every object in this block's wave groups by spawnOffset.
        /// In auto-scroll levels it also pushes edge-spawning objects out towards the edge the
        /// camera scrolls to.
        /// </summary>
        private void ResetWaveInfos(CameraBlockTrigger cameraBlock, Vector2 spawnOffset)
        {
            var waves = cameraBlock.Waves;
            var autoScrollController = (AutoScrollController)Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault();
            var camBlockZone = cameraBlock.ZoneAtWorldPos;
            // Per-axis sign of the controller's initial maximum speed. A zero on an axis, or no
            // controller at all, means no scrolling on that axis.
            Vector2 scrollControlSign = autoScrollController != null ? autoScrollController.InitialMaxSpeed.ToVector2().Sign() : Vector2.Zero;
            // Edge in the scroll direction: Right when scrolling towards +X and Left towards -X,
            // and likewise Bottom or Top for Y. The Extent vector below holds the opposite edge.
            Vector2 autoScrollInitCamPos = new Vector2(
                scrollControlSign.X < 0f ? camBlockZone.Left : camBlockZone.Right,
                scrollControlSign.Y < 0f ? camBlockZone.Top : camBlockZone.Bottom);
            Vector2 autoScrollInitCamPosExtent = new Vector2(
                scrollControlSign.X < 0f ? camBlockZone.Right : camBlockZone.Left,
                scrollControlSign.Y < 0f ? camBlockZone.Bottom : camBlockZone.Top);
            foreach (var waveInfo in waves)
            {
                var group = waveInfo.Group.GetGroup();
                if (group != null)
                {
                    // First pass: per axis, finds the furthest edge-spawning member measured from
                    // the trailing edge. That is the largest offset when scrolling positive and
                    // the smallest when negative, and a value of exactly 0 counts as not yet set.
                    Vector2 maxSpawnOffsetFromEdge = Vector2.Zero;
                    if (scrollControlSign != Vector2.Zero)
                    {
                        foreach (var kvp in group.Members)
                        {
                            var gameObjectData = Scene2d.Active.GetGameObjectDataByID(kvp.Key);
                            if (gameObjectData != null)
                            {
                                var go = gameObjectData.GameObject;
                                if (go is IAutoScrollObject autoScrollObj && 
                                    autoScrollObj.ShouldSpawnFromAutoScrollEdge)
                                {
                                    // Example with X scrolling positive and a zone from 1000 to
                                    // 1400: members at X 1100 and 1250 give offsets 100 and 250,
                                    // so the maximum is 250.
                                    Vector2 spawnOffsetFromEdge = go.InitialPosition.ToVector2() - autoScrollInitCamPosExtent;
                                    if (scrollControlSign.X != 0f)
                                    {
                                        if (maxSpawnOffsetFromEdge.X == 0f ||
                                            scrollControlSign.X < 0f && maxSpawnOffsetFromEdge.X > spawnOffsetFromEdge.X ||
                                            scrollControlSign.X > 0f && maxSpawnOffsetFromEdge.X < spawnOffsetFromEdge.X)
                                        {
                                            maxSpawnOffsetFromEdge.X = spawnOffsetFromEdge.X;
                                        }
                                    }
                                    if (scrollControlSign.Y != 0f)
                                    {
                                        if (maxSpawnOffsetFromEdge.Y == 0f ||
                                            scrollControlSign.Y < 0f && maxSpawnOffsetFromEdge.Y > spawnOffsetFromEdge.Y ||
                                            scrollControlSign.Y > 0f && maxSpawnOffsetFromEdge.Y < spawnOffsetFromEdge.Y)
                                        {
                                            maxSpawnOffsetFromEdge.Y = spawnOffsetFromEdge.Y;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Second pass applies the shift, skipping objects already shifted on an
                    // earlier call.
                    foreach (var kvp in group.Members)
                    {
                        var gameObjectData = Scene2d.Active.GetGameObjectDataByID(kvp.Key);
                        if (gameObjectData != null && !_processedGameObjects.Contains(gameObjectData.GameObject))
                        {
                            var go = gameObjectData.GameObject;
                            Vector2 offsetPosition = spawnOffset;

                            if (scrollControlSign != Vector2.Zero)
                            {
                                if (go is IAutoScrollObject autoScrollObj && autoScrollObj.ShouldSpawnFromAutoScrollEdge)
                                {
                                    // Continuing the example with the block's initial X at 1200:
                                    // 1400 - 1200 + 250 gives 450, plus the engine's edge spawn
                                    // offset times the sign, all added on top of spawnOffset.
                                    Vector2 additionalSpawnDistanceFromEdge =
                                        autoScrollInitCamPos - cameraBlock.InitialPosition.ToVector2() +
                                        maxSpawnOffsetFromEdge + EngineSettings.Singleton.AutoScrollEdgeSpawnOffset * scrollControlSign;
                                    // Axes without scrolling keep only the plain block offset.
                                    if (scrollControlSign.X == 0f)
                                    {
                                        additionalSpawnDistanceFromEdge.X = 0;
                                    }
                                    if (scrollControlSign.Y == 0f)
                                    {
                                        additionalSpawnDistanceFromEdge.Y = 0;
                                    }
                                    offsetPosition += additionalSpawnDistanceFromEdge;
                                }
                            }

                            go.InitialPosition += offsetPosition.ToVector3();
                            _processedGameObjects.Add(go);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a block that is active and done. An inactive block is switched on
        /// when this instance has authority and the caller allows it, but the call still returns
        /// false.
        /// </summary>
        public bool UpdateCameraBlock(CameraBlockTrigger cameraBlock, bool canActivateInactiveBlock = false)
        {
            if (cameraBlock.Active)
            {
                if (!cameraBlock.Done)
                {
                    return false;
                }
            }
            else
            {
                if (HasAuthority && canActivateInactiveBlock)
                {
                    cameraBlock.Active = true;
                }
                return false;
            }

            return true;
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);
            var scene = Scene2d.Active;
            var currentCamera = scene.CurrentCamera;

            // Counting restarts each frame and stops at the first block that is not finished, so
            // only that block can be activated. Example: blocks that are done, active but not
            // done, and inactive give 1, and the third block waits.
            _currentCamBlockId = 0;
            foreach (CameraBlockTrigger camBlock in _cameraBlocks)
            {
                if (!UpdateCameraBlock(camBlock, true))
                {
                    break;
                }
                _currentCamBlockId++;
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            // While selected, the list is rebuilt unsorted from the scene every editor frame.
            // Lines are drawn to each block: lime green for the block FindStartingCameraBlock
            // chooses, magenta for the others.
            if (Selected)
            {
                 _cameraBlocks.Clear();
                _cameraBlocks.AddRange(Scene2d.Active.GetGameObjectsOfType<CameraBlockTrigger>().Cast<CameraBlockTrigger>().ToList());
                var startingCamBlock = FindStartingCameraBlock();
                foreach (CameraBlockTrigger camBlock in _cameraBlocks)
                {
                    Renderer.Singleton.DrawLine(Position2D, camBlock.Position2D,
                        startingCamBlock == camBlock ? Color.LimeGreen : Color.Magenta);
                }
            }
        }

        public override string GetEditorTexture()
        {
            return @"Editor\Objects\Trigger";
        }
    }

    /// <summary>
    /// Wave entry: the group whose members take part, the difficulties it is available on, and the
    /// threshold and delay for moving on to the next wave.
    /// </summary>
    [ParisSerializable]
    public class WaveInfo
    {
        public GroupID Group { get; set; } = new GroupID();
        [Editor("ParisEditor.EnumFlagsEditor, ParisEditor", "ParisEditor.EnumFlagsEditor, ParisEditor")]
        public WaveDifficulty AvailableDifficulty { get; set; } = WaveDifficulty.All;

        public WaveInfo() { }

        /// <summary>
        /// Hidden from the property editor and left out of XML serialization.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool Disabled { get; set; }
        public int EnemyThresholdToNextWave { get; set; }
        public float DelayToNextWave { get; set; }
        public bool StartActive { get; set; }

        /// <summary>
        /// Builds a label from a star when StartActive is set, then the group ID, then the
        /// difficulties in brackets. The bracket holds "All", or else the first letter of each set
        /// flag other than All, joined by hyphens.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            if (StartActive)
            {
                str = "★";
            }

            str += Group.ID;

            str += "[";
            if (AvailableDifficulty == WaveDifficulty.All)
            {
                str += nameof(WaveDifficulty.All);
            }
            else
            {
                // Enum members with value zero never pass the mask test, so they are never listed.
                var values = Enum.GetValues(typeof(WaveDifficulty));
                bool hasSeparator = false;
                foreach (var value in values)
                {
                    if ((WaveDifficulty)value != WaveDifficulty.All && (AvailableDifficulty & (WaveDifficulty)value) != 0)
                    {
                        if (hasSeparator)
                        {
                            str += "-";
                        }
                        str += value.ToString().Substring(0, 1);
                        hasSeparator = true;
                    }
                }
            }
            str += "]";
            return str;
        }

        /// <summary>
        /// Shallow copy, with Group cloned so the copy does not share the original's GroupID
        /// instance.
        /// </summary>
        public WaveInfo Clone()
        {
            WaveInfo ret = (WaveInfo)base.MemberwiseClone();
            ret.Group = (GroupID)Group.Clone();
            return ret;
        }
    }

    /// <summary>
    /// Pairs a group with a StartActive flag. The parameterless constructor supplies a new GroupID.
    /// </summary>
    [ParisSerializable]
    public class EndBlockInfo
    {
        public GroupID Group { get; set; } = new GroupID();

        public EndBlockInfo() { }
        public EndBlockInfo(GroupID group) { Group = group; }
        public bool StartActive { get; set; }
    }

    /// <summary>
    /// Event data carrying the camera block that changed.
    /// </summary>
    public class CamBlockChangedEventArgs : EventArgs
    {
        public CameraBlockTrigger CameraBlock;
        public CamBlockChangedEventArgs(CameraBlockTrigger cameraBlock)
        {
            CameraBlock = cameraBlock;
        }
    }
}
