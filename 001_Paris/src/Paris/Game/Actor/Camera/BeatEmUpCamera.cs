/*
 * Moves a side-scrolling camera along a waypoint path, or onto camera-block sequencer blocks when
 * no path exists, and holds it inside camera blocks. Each update, UpdateTargetPosition projects
 * the group target onto the path with GetClosestPos and turns that into a path ratio. The ratio
 * moves forward only, unless a block is active, and its speed ramps up and down; the destination
 * is the path point minus half the visible screen. Blocks queued in _camBlocks are sorted by path
 * ratio and triggered in order as the ratio passes them. While one is active,
 * ClampPositionToBoundaries keeps the view inside its zone until the block reports Done. In
 * networked play the host has authority, sends block start and stop messages, and WritePacket and
 * ReadPacket mirror ratios, destination, block and cutscene in one fixed field order.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Data;
using CalteRia.Gameplay;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.System;
using Paris.Game.Triggers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Paris.Game.Actor.Camera;

/// <summary>
/// Overrides the target, clamp and update hooks of GameCamera2d, so the base camera follow runs
/// only when no waypoint path exists.
/// </summary>
public class BeatEmUpCamera : GameCamera2d
{
    #region Data Members
    /// <summary>
    /// Message IDs. The two cutscene IDs are linked in AddMessageLinks. The two camera-block IDs
    /// are sent by this camera itself in TriggerCameraBlock and Tick, and handled in
    /// ProcessMessage.
    /// </summary>
    private const int MessageEnteringCutscene = 14;
    private const int MessageExitedCutscene = 15;
    private const int MessageTriggeredCameraBlock = 59;
    private const int MessageStoppingCameraBlock = 60;
    /// <summary>
    /// Cheat slots read through CheatManager. CheatShowInfo is compared with the camera debug
    /// value, CheatCamProjectionMode is cast to the projection mode, and an active CheatBlockWarp
    /// stops pending blocks from triggering automatically.
    /// </summary>
    private const int CheatShowInfo = 0;
    private const int CheatCamProjectionMode = 52;
    private const int CheatBlockWarp = 53;

    /// <summary>
    /// Path the camera rides on. When it is null, DoFollow falls back to the base follow behaviour
    /// and GetClosestPos reports a ratio of float.MinValue.
    /// </summary>
    private WaypointContainer _waypoints;
    /// <summary>
    /// Blocks not yet triggered, sorted ascending by PathPosRatio, so index 0 is always the next
    /// candidate. Entries are removed as they trigger or are passed.
    /// </summary>
    private List<CameraBlockTrigger> _camBlocks;
    /// <summary>
    /// Used for level progression and the initial position only when the scene has no
    /// WaypointContainer.
    /// </summary>
    private CameraBlockSequencer _sequencer;
    /// <summary>
    /// Block currently in force. While it is non-null, the view is clamped to its zone and the path
    /// ratio is clamped to its PathMin..PathMax.
    /// </summary>
    private CameraBlockTrigger _cameraBlock;
    /// <summary>
    /// Fraction of the total waypoint path length, 0 at the first waypoint and 1 at the last. It is
    /// returned as level progression.
    /// </summary>
    private float _pathRatio;
    /// <summary>
    /// Path point the camera centres on; the previous frame's value is kept alongside it.
    /// </summary>
    private Vector2 _posOnPath = Vector2.Zero;
    private Vector2 _previousPosOnPath = Vector2.Zero;
    /// <summary>
    /// Flat and square-angle projections of the group target. They are filled only while the camera
    /// debug info cheat is on, and read only by RenderCameraInfo.
    /// </summary>
    private Vector2 _posOnPathFlat = Vector2.Zero;
    private Vector2 _posOnPath90 = Vector2.Zero;
    /// <summary>
    /// Candidate projections and their weight-scaled copies, rebuilt on every averaging pass of
    /// GetClosestPos. The weighted list is also the sum used for the weighted centroid.
    /// </summary>
    private List<Vector2> _debugPosFound = new List<Vector2>();
    private List<Vector2> _debugWeightedPosFound = new List<Vector2>();
    /// <summary>
    /// Follow speed in world units per second, ramped by FollowAccel and kept in 0..MaxSpeed.
    /// </summary>
    private float _currentSpeed;
    /// <summary>
    /// Drag projection and search point are kept only so RenderCameraInfo can draw them.
    /// </summary>
    private Vector2 _lineDragProjection = Vector2.Zero;
    private Vector2 _lineDragSearchPos = Vector2.Zero;
    /// <summary>
    /// A negative value means "not seeded", so the next GetPosFromLineDrag restarts from
    /// PathPosRatio and searches again for the matching segment.
    /// </summary>
    private float _lineDragRatio = -1f;
    /// <summary>
    /// Index into _waypoints.SegmentInfo of the segment whose perpendicular line is used for drag
    /// projection.
    /// </summary>
    private int _lineDragSegment = 0;
    /// <summary>
    /// Set from the sender of MessageEnteringCutscene and cleared on exit. Its TakeoverCamera flag
    /// suspends path following.
    /// </summary>
    private ICutsceneController _currentCutscene;
    #endregion Data Members

    #region IGameObject Interface 
    public BeatEmUpCamera() : base()
    {
        CameraType = CameraStyle.Horizontal; // The BeatEmUpCamera will never move on its own.
    }
    #endregion

    #region Properties
    public override bool ShouldDoCollision => true;
    public CameraBlockTrigger CameraBlock => _cameraBlock;
    /// <summary>
    /// Without a waypoint path the camera has nothing to project onto, so it uses the base follow
    /// logic.
    /// </summary>
    public override bool DoFollow => base.DoFollow || _waypoints == null;
    public bool InCutscene => _currentCutscene != null;
    public override bool ShouldGameSync => true;
    
    /// <summary>
    /// When true, UpdatePosition and UpdateTargetPosition return early and the camera-block clamp
    /// is skipped. Either a camera-taking cutscene or a survival manager that asks for the camera
    /// can set it.
    /// </summary>
    private bool CameraMovementTakenOver => (InCutscene && _currentCutscene.TakeoverCamera) ||
        (GameContextManager.Singleton.CurrentContext as SurvivalContext)?.Manager.ShouldTakeOverCamera == true;
    public WaypointContainer Waypoints => _waypoints;
    /// <summary>
    /// Offline the base role applies. When connected, the host instance is Authority and every
    /// client is a SimulatedProxy; RemoteRole is the mirror image, so on a client the remote side
    /// is Authority.
    /// </summary>
    public override NetworkRole Role => !NetworkManagerBase.Singleton.IsConnected ? base.Role :
        NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy;
    public override NetworkRole RemoteRole => !NetworkManagerBase.Singleton.IsConnected ? base.RemoteRole :
        !NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy; 
    public float PathPosRatio => _pathRatio;
    /// <summary>
    /// Read from the cheat value on every access, so changing the cheat switches modes at runtime.
    /// </summary>
    public CameraProjectionMode CameraProjectionMode => (CameraProjectionMode)CheatManager.Singleton.GetValue(CheatCamProjectionMode);
    public override bool UseLegacyCameraAveraging => CameraProjectionMode != CameraProjectionMode.FollowGroup;
    public override bool ShouldLogCrashInfo => true;
    #endregion Properties

    #region GameObject2d Interface 
    /// <summary>
    /// The wave messages are only linked here; this class has no case for them, so they are handled
    /// by base.ProcessMessage.
    /// </summary>
    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();
        LinkMessage(MessageEnteringCutscene);
        LinkMessage(MessageExitedCutscene);
        LinkMessage((int)GameNetworkMessageType.WaveStarted);
        LinkMessage((int)GameNetworkMessageType.IntroWaveStarted);
    }
    /// <summary>
    /// Outside the editor the path is looked up early. Reset repeats the lookup in every mode.
    /// </summary>
    public override void Init()
    {
        if (!ContextManager.Singleton.EditorMode)
        {
            _waypoints = Scene2d.Active.GetGameObjectsOfType<WaypointContainer>().FirstOrDefault() as WaypointContainer;
        }

        base.Init();
    }
    /// <summary>
    /// Position is chosen before base.Reset and written back after it. This way the camera ends up
    /// at InitialPosition, or stays where it is when a camera-moving cutscene is active, whatever
    /// base.Reset sets.
    /// </summary>
    public override void Reset()
    {
        // If our cutscene controller should not start active, then don't preserve it between resets.
        if (_currentCutscene != null && !_currentCutscene.GameObject.StartActive)
        {
            _currentCutscene = null;
        }

        // Treat initial position differently.
        Vector3 initialPos = InitialPosition;
        if (_currentCutscene != null && _currentCutscene.TakeoverCamera && _currentCutscene.MovesCameraOnStart)
        {
            // Results in a hard cut to cutscene camera position, which will then tween to the post-cutscene position. This position will then be persisted during the cutscene.
            initialPos = Position; 
        }
        base.Reset();
        Position = initialPos;

        // Clears path progress. Setting -1 on the line-drag ratio makes the next drag query seed
        // itself again.
        _pathRatio = 0;
        _lineDragRatio = -1;
        _lineDragSegment = 0;
        _previousPosOnPath = Vector2.Zero;
        // Scene lookups are rebuilt on every reset; if several exist, the first WaypointContainer
        // and the first CameraBlockTrigger sequencer returned are used.
        _waypoints = Scene2d.Active.GetGameObjectsOfType<WaypointContainer>().FirstOrDefault() as WaypointContainer;
        _sequencer = Scene2d.Active.GetGameObjectsOfType<CameraBlockSequencer>().FirstOrDefault() as CameraBlockSequencer;
        List<GameObject2d> camBlockObjs = Scene2d.Active.GetGameObjectsOfType<CameraBlockTrigger>();
        _camBlocks = new List<CameraBlockTrigger>();
        foreach (var camBlock in camBlockObjs)
        {
            _camBlocks.Add(camBlock as CameraBlockTrigger);
        }
        // Sorting by path ratio lets Tick check only the first element. List.Sort is not stable,
        // so blocks with equal ratios may come out in either order.
        _camBlocks.Sort((a, b) => a.PathPosRatio.CompareTo(b.PathPosRatio));
        
        if (_waypoints == null && _sequencer != null) // We're using a camera block sequencer instead
        {
            // With a sequencer, the camera starts on its first block. Writing InitialPosition
            // means later resets return to that spot too.
            CameraBlockTrigger initialBlock = _sequencer.CamBlocks.FirstOrDefault();
            if(initialBlock != null)
            {
                Position2D = initialBlock.Position2D;
                InitialPosition = Position;
                _destPosition = Position;
            }
        }

        if (Scene2d.ForcedSpawnPos != Vector3.Zero && Scene.SceneID == 0 && _waypoints != null) // This last bit is a hack only while legacy scenes are loading.
        {
            // Snaps to the path point nearest the forced spawn position. This sets _pathRatio
            // before the block pruning below reads it.
            SnapToClosestWaypoint(Scene2d.ForcedSpawnPos.ToVector2());

            // Iterating backwards lets RemoveAt run without skipping elements. A block is ended
            // and dropped only if its ratio is strictly behind the camera; for example, at ratio
            // 0.4 with blocks at 0.2, 0.4 and 0.6, only the 0.2 block goes.
            for (int i = _camBlocks.Count - 1; i >= 0; i--)
            {
                if (PathPosRatio > _camBlocks[i].PathPosRatio)
                {
                    _camBlocks[i].ToggleEndOfBlock(true);
                    _camBlocks[i].DebugDisabled = true;
                    _camBlocks.RemoveAt(i);
                }
            }
        }

        // No block is active after a reset, even if one was active before.
        _cameraBlock = null;
    }        
    public override void Uninit()
    {
        base.Uninit();
        _waypoints = null;
        _sequencer = null;
        // The list is emptied in place rather than set to null.
        _camBlocks?.Clear();
        _cameraBlock = null;
        _currentCutscene = null;
    }
    /// <summary>
    /// Returns a ratio indicating how far this camera has progressed along its defined action.
    /// </summary>
    /// <returns></returns>
    public float GetLevelProgression()
    {
        // A waypoint path takes precedence over a sequencer when both exist.
        if (_waypoints != null)
        {
            return _pathRatio;
        }
        else if (_sequencer != null)
        {
            return _sequencer.GetLevelProgression();
        }

        // If we don't have either way to handle a progression, return 0.
        return 0;
    }
    /// <summary>
    /// Ignored without a path, and while a camera-taking cutscene that moves the camera on start is
    /// running, so the cutscene's hard cut is not overwritten.
    /// </summary>
    public void SnapToClosestWaypoint(Vector2 centerPosition)
    {
        if (_waypoints == null || 
            (_currentCutscene != null && _currentCutscene.TakeoverCamera && _currentCutscene.MovesCameraOnStart))
        {
            return;
        }

        // Flat mode routes through GetPosFromLineDrag, which uses the current line-drag seed and
        // may move _lineDragSegment.
        Vector2 closestPos = GetClosestPos(centerPosition, CameraProjectionMode.Flat, out float ratio, Vector2.Zero);
        // float.MinValue is GetClosestPos's "no position found" marker.
        if (ratio != float.MinValue)
        {
            // Centres the view on the path point by subtracting half the visible size. For
            // example, a size of 640x360 at zoom 2 gives a visible size of 320x180, so the
            // camera's top-left sits 160x90 before the path point.
            ForceReset = true;
            _lineDragRatio = ratio;
            _pathRatio = ratio;
            _posOnPath = _waypoints.GetPosAtRatio(_pathRatio);
            Vector2 halfSize = Size / Zoom;
            Position2D = _posOnPath - (halfSize * 0.5f);
            _destPosition = Position;
            UpdateGroupTargetPosition(0, true);

            // Picks the last segment whose StartRatio is at or below the ratio. With starts 0, 0.3
            // and 0.7 and a ratio of 0.5, the scan from the end stops at segment 1.
            for (int i = _waypoints.SegmentInfo.Count - 1; i >= 0; i--)
            {
                if (_lineDragRatio >= _waypoints.SegmentInfo[i].StartRatio)
                {
                    _lineDragSegment = i;
                    break;
                }
            }
        }
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        // Only the authority ends blocks. Clients stop theirs when MessageStoppingCameraBlock
        // arrives.
        if (HasAuthority && _cameraBlock != null)
        {
            if (_cameraBlock.Done)
            {
                StopCamBlock();
                // In Survival mode, finishing a block also tells the survival manager the wave is
                // cleared.
                if (GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    var survivalContext = ContextManager.Singleton.CurrentContext as SurvivalContext;
                    if (survivalContext != null)
                    {
                        survivalContext.Manager.OnWaveCleared();
                    }
                }
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    SendMessage(this, MessageStoppingCameraBlock,
                        new GameObjectNetworkMessageExtraInfo(null), true, true);
                }
            }
        }
        else if (_camBlocks != null && _camBlocks.Count > 0 && !CheatManager.Singleton.IsActive(CheatBlockWarp))
        {
            // Trigger any camera blocks that should be triggered.
            if (InCutscene && _currentCutscene.TakeoverCamera == true)
            {
                // no-op
            }
            else
            {
                CameraBlockTrigger firstCamBlock = _camBlocks[0];
                // The first block fires once the path ratio is strictly past it, or at once if it
                // ignores waypoints. In Survival mode it is dropped from the queue without
                // TriggerBlock being called.
                if (firstCamBlock.PathPosRatio < _pathRatio
                    || firstCamBlock.TriggerPoint == CameraBlockTrigger.TriggeredAt.IgnoreWaypoints)
                {
                    if (GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        firstCamBlock.TriggerBlock();
                    }
                    _camBlocks.Remove(firstCamBlock);
                }
            }
        }
    }
    /// <summary>
    /// Re-derives the path ratio from the current centre, because the view may have moved inside
    /// the block zone. Group targeting is then reset, except in Flat mode.
    /// </summary>
    private void StopCamBlock()
    {
        if (_waypoints != null)
        {
            // Snap path ratio to the closest position on the path.

            GetClosestPos(CenterPos, CameraProjectionMode.Flat, out _pathRatio, Vector2.Zero);
            UpdateGroupTargetPosition(0, CameraProjectionMode != CameraProjectionMode.Flat);
        }
        _cameraBlock = null;
    }
    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);
        switch(messageType)
        {
            case MessageEnteringCutscene:
                // A sender that is not an ICutsceneController sets this to null.
                _currentCutscene = sender as ICutsceneController;
                break;
            case MessageExitedCutscene:
                // Checked before _currentCutscene is cleared below, because InCutscene depends on
                // it. The path state is resynced to where the cutscene left the view, and speed
                // restarts at zero so following accelerates from rest.
                if (CameraMovementTakenOver) // (cut)scene complete, re-engage the snake and force a reset
                {
                    // reset on line drag.
                    _lineDragRatio = -1;
                    float ratio = 0;
                    _posOnPath = GetClosestPos(CenterPos, CameraProjectionMode.Flat, out ratio, CenterPos);
                    _pathRatio = ratio;
                    _previousPosOnPath = _posOnPath;
                    _currentSpeed = 0;
                }
                    
                _currentCutscene = null;
                break;
            case MessageTriggeredCameraBlock:
                // RemoteRole is Authority only on a connected client, so only clients adopt the
                // host's block here, taking it out of their pending queue.
                if (RemoteRole == NetworkRole.Authority)
                {
                    GameObjectNetworkMessageExtraInfo msgInfo = (GameObjectNetworkMessageExtraInfo)param;
                    _cameraBlock = msgInfo.GameObject as CameraBlockTrigger;
                    _camBlocks?.Remove(_cameraBlock);
                }
                break;
            case MessageStoppingCameraBlock:
                // Same client-only condition as the trigger message above.
                if (RemoteRole == NetworkRole.Authority)
                {
                    StopCamBlock();
                }
                break;
        }
    }
    public override void Render()
    {
        base.Render();
    }
    /// <summary>
    /// Debug overlay showing the group target, its flat, square-angle and averaged projections, the
    /// line-drag geometry, averaging candidates, and the ratio and target as text.
    /// </summary>
    private void RenderCameraInfo()
    {
        Renderer renderer = Renderer.Singleton;
        renderer.DrawLine(_groupTargetPosition, _posOnPath, Color.DarkRed, 0);
        renderer.DrawLine(_groupTargetPosition, _posOnPathFlat, Color.Yellow, 0);
        renderer.DrawText(0, _posOnPathFlat, "Flat", Color.Yellow, Color.Black);
        renderer.DrawLine(_groupTargetPosition, _posOnPath90, Color.Purple, 0);
        renderer.DrawText(0, _posOnPath90 + new Vector2(0, 10), "90", Color.Purple, Color.Black);

        // The "Avg" marker is the midpoint of the flat and square-angle projections, projected
        // again in the current mode.
        Vector2 pos = (_posOnPathFlat + _posOnPath90) * 0.5f;
        float ratio = 0;
        if (CameraProjectionMode != CameraProjectionMode.Flat)
        {
            Vector2 closestPos = GetClosestPos(pos, CameraProjectionMode, out ratio, Vector2.Zero);
            renderer.DrawLine(_groupTargetPosition, closestPos, Color.Green, 0);
            renderer.DrawText(0, closestPos + new Vector2(0, 20), "Avg", Color.Green, Color.Black);
        }

        if (_waypoints != null)
        {
            _waypoints.RenderDebug();
        }

        if (CameraProjectionMode == CameraProjectionMode.Flat && _waypoints != null)
        {
            Vector2 lineDragProjection = _waypoints.GetPosAtRatio(_lineDragRatio);
            // Draws the drag line through the seeded drag point, 500 units to each side. It uses
            // the (Y, -X) normal of the current segment.
            Vector2 dragNormal = new Vector2(_waypoints.SegmentInfo[_lineDragSegment].Direction.Y, -_waypoints.SegmentInfo[_lineDragSegment].Direction.X);
            Vector2 dragNormal2Pos = dragNormal * 500f;
            Vector2 dragNormalPos = dragNormal2Pos + lineDragProjection;
            renderer.DrawLine(lineDragProjection - dragNormal2Pos, dragNormalPos, Color.HotPink, 0);

            renderer.DrawDot(_lineDragProjection, Color.Aqua, 0);
            renderer.DrawText(0, _lineDragProjection + new Vector2(0, 10), "Drag proj", Color.Aqua, Color.Black);
            renderer.DrawDot(_lineDragSearchPos, Color.Orange, 0);
        }

        // Pairs up raw and weighted candidates from the last averaging pass; the shorter list sets
        // the count.
        for (int i = 0; i < Math.Min(_debugPosFound.Count, _debugWeightedPosFound.Count); i++)
        {
            Vector2 pos2 = _debugPosFound[i];
            Vector2 pos3 = _debugWeightedPosFound[i];

            renderer.DrawDot(pos2, Color.Aqua, 0);
            renderer.DrawLine(_groupTargetPosition, pos3, Color.DarkGoldenrod, 0);
            renderer.DrawDot(pos3, Color.Yellow, 0);
        }

        renderer.DrawDot(_groupTargetPosition, Color.LimeGreen, 0);

        
        // Text is placed relative to Position2D, near the bottom-right of the game resolution.
        Renderer.Singleton.DrawTextAligned(0, Position2D + new Vector2(EngineSettings.Singleton.GameResolution.X - 8, EngineSettings.Singleton.GameResolution.Y - 48), 
            "_pathRatio: " + _pathRatio.ToString(), Color.Yellow, Color.Black, Renderer.Alignment.Right);
        Renderer.Singleton.DrawTextAligned(0, Position2D + new Vector2(EngineSettings.Singleton.GameResolution.X - 8, EngineSettings.Singleton.GameResolution.Y - 36),
            "_groupTargetPosition: " + _groupTargetPosition.ToString(), Color.Yellow, Color.Black, Renderer.Alignment.Right);
    }
    public override void RenderDebug()
    {
        base.RenderDebug();
        RenderCameraInfo();
        _cameraBlock?.RenderDebug();
    }
    public override void RenderEditor()
    {
        base.RenderEditor();

        // When selected and the path has more than two waypoints, draws one outlined quad per
        // segment showing the band the view covers. Each end is widened by half the resolution
        // horizontally, and by half the resolution height plus that waypoint's Tolerance
        // vertically.
        if(Selected)
        {
            if(_waypoints != null && _waypoints.Waypoints.Count > 2)
            {
                Renderer renderer = Renderer.Singleton;
                // Holds the full game resolution; halving happens in the offsets below. At 480x270
                // with a Tolerance of 20, for example, the vertical offset is 155.
                Vector2 halfResolution = EngineSettings.Singleton.GameResolution;
                for(int i = 1; i < _waypoints.Waypoints.Count; ++i)
                {
                    WaypointInfo waypoint0 = _waypoints.Waypoints[i - 1];
                    WaypointInfo waypoint1 = _waypoints.Waypoints[i];

                    Vector2 widthOffset = new Vector2(halfResolution.X * 0.5f, 0f);
                    Vector2 heightOffset0 = new Vector2(0f, halfResolution.Y * 0.5f + waypoint0.Tolerance);
                    Vector2 heightOffset1 = new Vector2(0f, halfResolution.Y * 0.5f + waypoint1.Tolerance);

                    renderer.DrawLine(waypoint0.Position - widthOffset + heightOffset0, waypoint1.Position + widthOffset + heightOffset1, Color.LightBlue, 0f);
                    renderer.DrawLine(waypoint0.Position - widthOffset - heightOffset0, waypoint1.Position + widthOffset - heightOffset1, Color.LightBlue, 0f);
                    renderer.DrawLine(waypoint0.Position - widthOffset + heightOffset0, waypoint0.Position - widthOffset - heightOffset0, Color.LightBlue, 0f);
                    renderer.DrawLine(waypoint1.Position + widthOffset + heightOffset1, waypoint1.Position + widthOffset - heightOffset1, Color.LightBlue, 0f);
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// Checks each axis separately. A move that heads left past the zone's Left edge, or right so
    /// the far screen edge passes Right, is undone by keeping the previous coordinate rather than
    /// snapping to the edge. Moves back toward the inside are always allowed; for example, with
    /// Left at 100 and a previous X of 110, a new X of 95 stays at 110.
    /// </summary>
    private Vector3 ClampToCameraBlock(Vector3 position, Vector3 previousPosition)
    {
        // Clamp position to camera block if one is saved.
        Vector3 clampedPos = position;
        Vector2 screenSize = Size / Zoom;
        // The visible size is reduced by the scene offset on both sides before the right and
        // bottom edges are tested.
        screenSize.X -= Scene2d.Active.Offset.X * 2;
        screenSize.Y -= Scene2d.Active.Offset.Y * 2;
        Rectangle camBlockRect = _cameraBlock.ZoneAtWorldPos;

        if ((clampedPos.X < previousPosition.X && clampedPos.X < camBlockRect.Left)
            || (clampedPos.X > previousPosition.X && clampedPos.X + screenSize.X > camBlockRect.Right))
        {
            clampedPos.X = previousPosition.X;
        }
        if ((clampedPos.Y < previousPosition.Y && clampedPos.Y < camBlockRect.Top)
            || (clampedPos.Y > previousPosition.Y && clampedPos.Y + screenSize.Y > camBlockRect.Bottom))
        {
            clampedPos.Y = previousPosition.Y;
        }

        return clampedPos;
    }
    protected override Vector3 ClampPositionToBoundaries(Vector3 position, Vector3 previousPosition)
    {
        Vector3 clampedPos = position;

        // Block clamping is applied first and the base boundaries after. While a cutscene or
        // survival manager controls the camera, only the base boundaries apply.
        if(_cameraBlock != null && !CameraMovementTakenOver)
        {
            clampedPos = ClampToCameraBlock(position, previousPosition);
        }

        clampedPos = base.ClampPositionToBoundaries(clampedPos, previousPosition);

        return clampedPos;
    }
    /// <summary>
    /// Accepted only on the authority and only when no block is active. False tells the caller the
    /// request was refused. Connected clients are told through MessageTriggeredCameraBlock.
    /// </summary>
    public bool TriggerCameraBlock(CameraBlockTrigger trigger)
    {
        if (HasAuthority && _cameraBlock == null)
        {
            _cameraBlock = trigger;
            if (NetworkManagerBase.Singleton.IsConnected)
            {
                SendMessage(this, MessageTriggeredCameraBlock,
                    new GameObjectNetworkMessageExtraInfo(trigger), true, true);
            }

            return true;
        }

        return false;
    }
    public override void UpdatePosition(float deltaTime)
    {
        // Do not update our position when the cutscene is taking over the camera. Clamping will still occur until camera block is cleared.
        if (CameraMovementTakenOver)
        {
            // ForceReset is cleared every frame under takeover, so a reset requested meanwhile is
            // dropped instead of being applied when control returns.
            ForceReset = false;
            return;
        }
        base.UpdatePosition(deltaTime);
    }
    /// <summary>
    /// Builds a line through the path point at _lineDragRatio, perpendicular to the current
    /// segment, and projects pos onto it. The leftover offset along the segment becomes a ratio
    /// step added to PathPosRatio. When there is no path or no segments, CenterPos and PathPosRatio
    /// are returned unchanged.
    /// </summary>
    public Vector2 GetPosFromLineDrag(Vector2 pos, out float ratio)
    {
        Vector2 resultingPos = CenterPos;
        ratio = PathPosRatio;
        if (_waypoints != null && _waypoints.SegmentInfo.Count > 0)
        {
            if (_lineDragRatio < 0)
            {
                _lineDragRatio = PathPosRatio;
                for (int i = _waypoints.SegmentInfo.Count - 1; i >= 0; i--)
                {
                    if (_lineDragRatio >= _waypoints.SegmentInfo[i].StartRatio)
                    {
                        _lineDragSegment = i;
                        break;
                    }
                }
            }

            // Found most relevant path section
            Vector2 dragProjectionStart = _waypoints.GetPosAtRatio(_lineDragRatio);
            // Unit normal of the segment direction; the projection below removes pos's component
            // along the segment.
            Vector2 dragNormal = new Vector2(-_waypoints.SegmentInfo[_lineDragSegment].Direction.Y, _waypoints.SegmentInfo[_lineDragSegment].Direction.X);

            Vector2 posDiff = pos - dragProjectionStart;
            float dragPosProjection = Vector2.Dot(posDiff, dragNormal);
            Vector2 dragProjectionPos = dragPosProjection * dragNormal;
            _lineDragSearchPos = pos;
            _lineDragProjection = dragProjectionPos + dragProjectionStart;

            // The vector from the drag line to pos runs along the segment. Its length becomes the
            // pull, and a negative X makes the pull go backward.
            Vector2 vectorAwayFromSnake = pos - _lineDragProjection;
            float distanceFromSnake = vectorAwayFromSnake.Length();
            float tolerance = 0;
            if (distanceFromSnake > tolerance)
            {
                float pullDistance = distanceFromSnake - tolerance;
                if(vectorAwayFromSnake.X < 0)
                {
                    pullDistance = -pullDistance;
                }
                // Converts world distance into path ratio. For example, with a path length of
                // 1000, a point 50 units right of the drag line adds 0.05.
                float ratioPullDistance = pullDistance / _waypoints.Length;
                ratio += ratioPullDistance;

                // The result stays inside the current segment's range. Reaching either end moves
                // the segment index to the neighbour, so the next call continues on that segment.
                // Index bounds keep the first and last segments from stepping out of range.
                ratio = ParisMath.Clamp(ratio, _waypoints.SegmentInfo[_lineDragSegment].StartRatio, _waypoints.SegmentInfo[_lineDragSegment].EndRatio);
                if(ratio >= _waypoints.SegmentInfo[_lineDragSegment].EndRatio)
                {
                    if(_lineDragSegment < _waypoints.SegmentInfo.Count - 1)
                    {
                        ++_lineDragSegment;
                    }
                }
                else if (ratio <= _waypoints.SegmentInfo[_lineDragSegment].StartRatio)
                {
                    if (_lineDragSegment > 0)
                    {
                        --_lineDragSegment;
                    }
                }

                resultingPos = _waypoints.GetPosAtRatio(ratio);
            }
        }

        // The result becomes the new drag seed, so successive calls depend on each other.
        _lineDragRatio = ratio;
        return resultingPos;
    }
    /// <summary>
    /// Walks segments until the first one whose end waypoint X is beyond x, then interpolates along
    /// it by X. If no segment qualifies, the last waypoint and ratio 1 are returned. For example,
    /// on segments (0,0)-(100,0)-(200,100), an x of 150 lands halfway along the second segment.
    /// </summary>
    private Vector2 GetPathPosAtX(float x, out float ratio)
    {
        Vector2 resultingPos = _waypoints.Waypoints[_waypoints.Waypoints.Count - 1].Position;
        float pathPosCounter = 0;
        ratio = 1;

        for (int i = 1; i < _waypoints.Waypoints.Count; i++)
        {
            Vector2 pos0 = _waypoints.Waypoints[i - 1].Position;
            Vector2 pos1 = _waypoints.Waypoints[i].Position;
            Vector2 posDiff = pos1 - pos0;
            float posDiffLength = posDiff.Length();
            if (x < _waypoints.Waypoints[i].Position.X)
            {
                float xRatio = (x - pos0.X) / posDiff.X;
                xRatio = ParisMath.Clamp(xRatio, 0.0f, 1.0f);
                resultingPos = pos0 + (posDiff * xRatio);
                float totalPassed = pathPosCounter + posDiffLength * xRatio;
                ratio = totalPassed / _waypoints.Length;
                break;
            }
            pathPosCounter += posDiffLength;
        }

        return resultingPos;
    }
    /// <summary>
    /// Finds the path point for pos under the given mode and returns the path ratio through out.
    /// Without a path the ratio is float.MinValue. Flat defers to the stateful line drag; the other
    /// modes scan every segment, keep the nearest projection and add up segment lengths to get the
    /// ratio. With averagePos, nearby candidates are blended first.
    /// </summary>
    public Vector2 GetClosestPos(Vector2 pos, CameraProjectionMode mode, out float ratio, Vector2 prioPos, float prioRange = 0, bool averagePos = false)
    {
        if (_waypoints == null)
        {
            ratio = float.MinValue;
            return Vector2.Zero;
        }

        float averageWeightCount = 0;

        if (averagePos)
        {
            _debugPosFound.Clear();
            _debugWeightedPosFound.Clear();
        }

        ratio = 0;
        bool found = false;
        Vector2 resultingPos = Vector2.Zero;
        float lowestDist = float.MaxValue;
        float pathPosCounter = 0;
        float multiSegWeightedRatioValue = 0;
        bool preventBestPosList = false;

        // Starts as the full game resolution. FollowGroup squares it to the smaller side, then
        // scales it by 0.8 horizontally and 0.3 vertically; for example, 480x270 becomes 216x81.
        Vector2 halfResolution = EngineSettings.Singleton.GameResolution;
        if (mode == CameraProjectionMode.FollowGroup)
        {
            if (halfResolution.X > halfResolution.Y)
            {
                halfResolution.X = halfResolution.Y;
            }
            if (halfResolution.Y > halfResolution.X)
            {
                halfResolution.Y = halfResolution.X;
            }
            halfResolution *= new Vector2(.8f, .3f);
        }
        else if (mode == CameraProjectionMode.Flat)
        {
            Vector2 dragResult = GetPosFromLineDrag(pos, out ratio);
            return dragResult;
        }

        // Candidate weights fall linearly from 1 at distance 0 to 0 at this radius. It is about
        // 230.7 for the FollowGroup example above, or the full-resolution diagonal in SquareAngle
        // mode.
        float halfResLen = halfResolution.Length();
        for (int i = 1; i < _waypoints.Waypoints.Count && !preventBestPosList; i++)
        {
            Vector2 pos0 = _waypoints.Waypoints[i - 1].Position;
            Vector2 pos1 = _waypoints.Waypoints[i].Position;
            Vector2 diff = pos1 - pos0;
            float diffLength = diff.Length();
            // Orthogonal projection. Points up to 5% past a segment's end are accepted and clamped
            // onto it; points before its start are rejected for that segment.
            if (mode == CameraProjectionMode.SquareAngle)
            {
                // Project pos onto segment and get ratio along segment
                Vector2 posDiff = pos - pos0;
                float projectionRatio = Vector2.Dot(posDiff, diff) / Vector2.Dot(diff, diff);

                // Project position onto segment.
                if (projectionRatio >= 0 && projectionRatio <= 1.05f)
                {
                    projectionRatio = ParisMath.Clamp(projectionRatio, 0, 1);
                    Vector2 projection = projectionRatio * diff;
                    Vector2 projectionPos = pos0 + projection;
                    float distance = (pos - projectionPos).Length();

                    if (averagePos && distance < halfResLen)
                    {
                        float weight = 1 - (distance / halfResLen);
                        _debugWeightedPosFound.Add(projectionPos * weight);
                        _debugPosFound.Add(projectionPos);
                        averageWeightCount += weight;
                    }

                    if (distance < lowestDist || preventBestPosList)
                    {
                        resultingPos = projectionPos;
                        lowestDist = distance;
                        // Path distance to the projection, which is turned into a ratio after the
                        // loop.
                        multiSegWeightedRatioValue = pathPosCounter + diffLength * projectionRatio;
                        found = true;
                    }
                }
            }
            else if(mode == CameraProjectionMode.Flat)
            {
                // Projects along the segment's dominant axis instead of orthogonally, then clamps
                // to the segment.
                Vector2 normDiff = diff;
                normDiff.Normalize();
                float projectionRatio = 0;
                if (Math.Abs(normDiff.X) > Math.Abs(normDiff.Y))
                {
                    projectionRatio = (pos.X - pos0.X) / diff.X;
                }
                else
                {
                    projectionRatio = (pos.Y - pos0.Y) / diff.Y;
                }

                if (projectionRatio < 0)
                {
                    projectionRatio = 0;
                }
                else if (projectionRatio > 1)
                {
                    projectionRatio = 1;
                }
                Vector2 projectionPos = pos0 + (diff * projectionRatio);
                float distance = (pos - projectionPos).Length();

                if (averagePos)
                {
                    Vector2 posDiff = pos - pos0;
                    float projectionRatio2 = Vector2.Dot(posDiff, diff) / Vector2.Dot(diff, diff);
                    float distance2 = float.MaxValue;
                    if(projectionRatio2 >= 0 && projectionRatio2 <= 1)
                    {
                        projectionRatio2 = ParisMath.Clamp(projectionRatio2, 0, 1);
                        Vector2 projection2 = projectionRatio2 * diff;
                        Vector2 projectionPos2 = pos0 + projection2;
                        Vector2 posDiff2 = pos - projectionPos2;
                        if (Math.Abs(posDiff2.X) < halfResolution.X && Math.Abs(posDiff2.Y) < halfResolution.Y)
                        {
                            distance2 = posDiff2.Length();
                        }
                    }

                    if (distance2 < halfResLen)
                    {
                        float weight = 1 - (distance2 / halfResLen);
                        _debugWeightedPosFound.Add(projectionPos * weight);
                        _debugPosFound.Add(projectionPos);
                        averageWeightCount += weight;
                    }
                }

                if (distance < lowestDist || preventBestPosList)
                {
                    resultingPos = projectionPos;
                    lowestDist = distance;
                    multiSegWeightedRatioValue = pathPosCounter + diffLength * projectionRatio;
                    found = true;
                }
            }
            else if(mode == CameraProjectionMode.FollowGroup)
            {
                // Also projects along the dominant axis. A zero-length segment counts as fully
                // passed, and a purely vertical segment falls through to the Y axis.
                float projectionRatio = 0;

                if (diff.X == 0 && diff.Y == 0)
                {
                    projectionRatio = 1;
                }
                else if (diff.X != 0 && Math.Abs(diff.X) > Math.Abs(diff.Y))
                {
                    projectionRatio = (pos.X - pos0.X) / diff.X;
                }
                else
                {
                    projectionRatio = (pos.Y - pos0.Y) / diff.Y;
                }

                if (projectionRatio < 0)
                {
                    projectionRatio = 0;
                }
                else if (projectionRatio > 1)
                {
                    projectionRatio = 1;
                }
                Vector2 projectionPos = pos0 + (diff * projectionRatio);
                float distance = (pos - projectionPos).Length();

                if (averagePos)
                {
                    // Eligibility for averaging uses the orthogonal projection, allowed 10% past
                    // either end and within the box around pos. The stored candidate is the
                    // dominant-axis projectionPos, scaled by the weight.
                    Vector2 posDiff = pos - pos0;
                    float projectionRatio2 = Vector2.Dot(posDiff, diff) / Vector2.Dot(diff, diff);
                    float distance2 = float.MaxValue;
                    if (projectionRatio2 >= -0.1f && projectionRatio2 <= 1.1f)
                    {
                        float projectionRatio2Clamped = ParisMath.Clamp(projectionRatio2, 0, 1);
                        Vector2 projection2 = projectionRatio2Clamped * diff;
                        Vector2 projectionPos2 = pos0 + projection2;
                        Vector2 posDiff2 = pos - projectionPos2;
                        if (Math.Abs(posDiff2.X) < halfResolution.X && Math.Abs(posDiff2.Y) < halfResolution.Y)
                        {
                            distance2 = posDiff2.Length();
                        }
                        if (distance2 < halfResLen)
                        {
                            float weight = 1 - (distance2 / halfResLen);
                            Vector2 weightedPos = projectionPos * weight;
                            _debugWeightedPosFound.Add(weightedPos);
                            _debugPosFound.Add(projectionPos);
                            averageWeightCount += weight;
                        }
                    }
                }

                if (distance < lowestDist || preventBestPosList)
                {
                    resultingPos = projectionPos;
                    lowestDist = distance;
                    multiSegWeightedRatioValue = pathPosCounter + diffLength * projectionRatio;
                    found = true;
                }
            }
            // Running path length up to the next segment's start.
            pathPosCounter += diffLength;
        }

        if(!found)
        {
            // The not-found marker, reached when no segment accepted a projection, for example
            // with fewer than two waypoints.
            ratio = float.MinValue;
        }
        else
        {
            ratio = multiSegWeightedRatioValue / _waypoints.Length;
        }

        // Needs at least two candidates. The weighted sum divided by the total weight gives the
        // weighted centroid; for example, (100,0) at weight 0.5 and (200,0) at 0.25 give
        // (133.3,0). It is then projected once more without averaging, which also replaces the
        // ratio.
        if (averagePos && _debugWeightedPosFound.Count > 1)
        {
            Vector2 mpPos = Vector2.Zero;
            foreach (Vector2 w in _debugWeightedPosFound)
            {
                mpPos += w;
            }
            mpPos = mpPos / averageWeightCount;
            if(mode == CameraProjectionMode.Flat)
            {
                mode = CameraProjectionMode.SquareAngle;
            }
            Vector2 pos2 = GetClosestPos(mpPos, mode, out ratio, Vector2.Zero);

            resultingPos = pos2;
        }

        return resultingPos;
    }
    /// <summary>
    /// Turns the group target into a path ratio and then a top-left destination. Without a path,
    /// the camera centres on an active block or keeps its current position.
    /// </summary>
    protected override void UpdateTargetPosition(float deltaTime, bool reset)
    {
        // Do not call base because we do not travel to the target instantly, like a static camera would.
        if (CameraMovementTakenOver)
        {
            return;
        }

        Vector2 screenSize = Size / Zoom;

        if (_waypoints != null && Targets.Count > 0)
        {
            UpdateGroupTargetPosition(deltaTime, reset);

            if(reset)
            {
                // A reset drops the drag seed, so the Flat projection below searches from the
                // current path ratio again.
                _lineDragRatio = -1;
            }
            float ratio = 0;
            _previousPosOnPath = _posOnPath;
            _posOnPath = GetClosestPos(_groupTargetPosition, CameraProjectionMode, out ratio, _previousPosOnPath, 0, true);
            if (CheatManager.Singleton.GetValue(CheatShowInfo) == (int)Syriren.DebugInfoValues.Camera)
            {// render camera info
                float ignoreRatio = 0;
                _posOnPathFlat = GetClosestPos(_groupTargetPosition, CameraProjectionMode.Flat, out ignoreRatio, Vector2.Zero);
                _posOnPath90 = GetClosestPos(_groupTargetPosition, CameraProjectionMode.SquareAngle, out ignoreRatio, Vector2.Zero);
            }
            
            // A failed projection keeps the previous ratio and position.
            if (ratio < 0)
            {
                ratio = _pathRatio;
                _posOnPath = _waypoints.GetPosAtRatio(ratio);
            }
            if (!reset)
            {
                if (_cameraBlock != null)
                {
                    // Inside a block, the ratio is kept within the block's path range.
                    ratio = ParisMath.Clamp(ratio, _cameraBlock.PathMin, _cameraBlock.PathMax);
                }

                float ratioDiff = ratio - _pathRatio;

                // The speed ramps up while the target ratio differs from the current one and down
                // once they match. For example, a FollowAccel of 200 with a delta time of 0.016
                // changes the speed by 3.2 per frame.
                if (ratioDiff != 0)
                {
                    _currentSpeed += FollowAccel * deltaTime;
                }
                else
                {
                    _currentSpeed -= FollowAccel * deltaTime;
                }
                _currentSpeed = ParisMath.Clamp(_currentSpeed, 0, MaxSpeed);

                // Limits the world distance moved this frame. For example, with a path length of
                // 2000, a ratio gap of 0.01 is 20 units; at speed 300 and a delta time of 0.016
                // only 4.8 units are allowed, a ratio step of 0.0024.
                float currentRatioSpeed = ratioDiff * _waypoints.Length;
                float maxPathSpeed = Math.Abs(_currentSpeed * deltaTime);

                // Calculate speed based on path ratio, but clamp it to the max ratio speed.
                float clampedCurrentRatioSpeed = ParisMath.Clamp(currentRatioSpeed, -maxPathSpeed, maxPathSpeed);

                // Convert back from speed to ratio.
                float clampedCurrentRatio = clampedCurrentRatioSpeed / _waypoints.Length;
                ratio = _pathRatio + clampedCurrentRatio;
                // Without an active block the camera never goes back along the path.
                if(ratio < _pathRatio && _cameraBlock == null)
                {
                    ratio = _pathRatio;
                }

                _posOnPath = _waypoints.GetPosAtRatio(ratio);
            }

            // The destination is the top-left corner that centres the path point on screen.
            _destPosition = ParisMath.ToVector3(_posOnPath - (screenSize * 0.5f));
            _pathRatio = ratio;
            // Keeps the line-drag seed in step with the committed ratio.
            _lineDragRatio = ratio;
        }
        else if(_cameraBlock != null)
        {
            // With no path, the camera centres on the active block's zone.
            _destPosition = ParisMath.ToVector3(_cameraBlock.ZoneAtWorldPos.Center.ToVector2() - (screenSize * 0.5f));
        }
        else
        {
            _destPosition = Position;
        }
    } 

    /// <summary>
    /// Field order must match ReadPacket exactly. After the references, a flag says whether a block
    /// is active; if not, a reference to the next pending block follows, or null when none remain.
    /// _camBlocks must already exist, since FirstOrDefault throws on null.
    /// </summary>
    public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
    {
        packetWriter.Write(_pathRatio);
        packetWriter.Write(_lineDragRatio);
        packetWriter.Write(_lineDragSegment);
        NetworkHelper.Write(packetWriter, _destPosition);
        NetworkHelper.WriteGORef(packetWriter, _cameraBlock);
        NetworkHelper.WriteGORef(packetWriter, _currentCutscene?.GameObject);

        if (_cameraBlock != null)
        {
            packetWriter.Write(true);
        }
        else
        {
            packetWriter.Write(false);
            NetworkHelper.WriteGORef(packetWriter, _camBlocks.FirstOrDefault());
        }
        base.WritePacket(packetWriter, forGameSync);
    }
    /// <summary>
    /// Reads the fields in WritePacket's order, then trims the local pending queue so its front
    /// matches the sender.
    /// </summary>
    public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
    {
        _pathRatio = packetReader.ReadSingle();
        _lineDragRatio = packetReader.ReadSingle();
        _lineDragSegment = packetReader.ReadInt32();
        _destPosition = NetworkHelper.ReadVector3(packetReader);
        _cameraBlock = NetworkHelper.ReadGORef(packetReader, null) as CameraBlockTrigger;
        _currentCutscene = NetworkHelper.ReadGORef(packetReader, null) as ICutsceneController;

        bool hasNoCurrentCameraBlock = packetReader.ReadBoolean() == false;

        // Drops leading blocks until the sender's next pending block is first. If that block is
        // not in the local list, the whole queue empties.
        if (hasNoCurrentCameraBlock)
        {
            // Drop the camera blocks that come before the next one to trigger.

            GameObject2d targetCamBlock = NetworkHelper.ReadGORef(packetReader, null);
            if (targetCamBlock == null)
            {
                _camBlocks.Clear();
            }
            else
            {
                while (_camBlocks.Count > 0 && _camBlocks[0] != targetCamBlock)
                {
                    _camBlocks.RemoveAt(0);
                }
            }
        }
        else
        {
            // With a block active, leading entries are dropped until the active block is first.
            // The active block itself is kept if present.
            while (_camBlocks.Count > 0 && _camBlocks[0] != _cameraBlock)
            {
                _camBlocks.RemoveAt(0);
            }
        }

        return base.ReadPacket(packetReader, forGameSync);
    }
    public override void DoneGameSync()
    {
        base.DoneGameSync();
        // ForceReset is cleared once sync finishes, so a reset flag set earlier does not carry
        // past the sync.
        ForceReset = false;
    }
    public override void LogDump()
    {
        base.LogDump();
    }
    public override void LogCrashInfo()
    {
    }
}
