/*
 * Drives automatic scrolling of a level. A Vector3Displacement holds the scroll position, speed
 * and acceleration, and AutoScrollLayer objects built from LayerInfos are initialized, reset,
 * ticked and rendered alongside it. When CanApplyPassiveSpeed is set, each Tick advances the
 * displacement and the layers, pushes the negated scroll speed onto active IAutoScrollObjects, and
 * despawns objects that were once seen on screen and have since passed the side the scroll moves
 * them toward. AutoScrollArrangement triggers call ApplyArrangement to change speeds and layers,
 * and a room-exit message can brake the scroll to a stop. When connected, the host holds
 * authority; game-sync packets carry the arrangement, the seen objects, the displacement and each
 * layer, and every packet carries the IDs of objects the host despawned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using CalteRia.Scene;
using static CalteRia.Scene.Scene2d;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Triggers;

namespace Paris.Game.Actor.Camera;

public class AutoScrollController : GameObject2d
{
    /// <summary>
    /// The message this object links to; ProcessMessage reacts only when the sender is a RoomExit.
    /// </summary>
    private const int MessageRoomExitTriggered = 115;

    /// <summary>
    /// The last arrangement applied, kept so game sync can send its Id (Guid.Empty when there is
    /// none) and resolve it on the receiving side.
    /// </summary>
    private AutoScrollArrangement? _currentArrangement;
    private readonly Vector3Displacement _scrollDisplacement;
    private float _debugScrollSpeedFactor = 1f;
    
    /// <summary>
    /// _layers and _layersByName are rebuilt together from this list by RepopulateLayers; with
    /// duplicate names, the dictionary keeps the last layer while the list keeps all of them.
    /// </summary>
    private List<AutoScrollLayerInfo> _layerInfos = [];
    private readonly List<AutoScrollLayer> _layers = [];
    private readonly Dictionary<string, AutoScrollLayer> _layersByName = [];

    /// <summary>
    /// Objects seen on screen while active. Only these can be despawned, so an object spawned off
    /// screen is not removed before it first appears. Entries are dropped when the object is found
    /// inactive.
    /// </summary>
    private readonly HashSet<GameObject2d> _encounteredObjects = [];
    /// <summary>
    /// Objects the host despawned since the last WritePacket; the list is written and then cleared
    /// in each packet.
    /// </summary>
    private readonly List<GameObject2d> _removedObjectsToReplicate = [];

    public AutoScrollController()
    {
        _scrollDisplacement = new Vector3Displacement(this);
    }
    
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Can this apply passive speed to actors in the scene?")]
    public bool CanApplyPassiveSpeed { get; set; } = true;

    /// <summary>
    /// Excluded from copy-paste. In the editor, assigning a list after Init rebuilds the layers and
    /// runs Init and Reset on each; otherwise the setter only stores the list, and Init builds the
    /// layers.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance, GameObjectAttributes.CopyPastePolicies.Excluded)]
    [Category("Instance")]
    [Description("")]
    public List<AutoScrollLayerInfo> LayerInfos
    {
        get => _layerInfos;
        set
        {
            _layerInfos = value;

            if (ContextManager.Singleton.EditorMode && Initialized)
            {
                RepopulateLayers();
                foreach (var layer in Layers)
                {
                    layer.Init();
                    layer.Reset();
                }
            }
        }
    }
    
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Initial acceleration to apply during auto-scrolling, set to 0 to immediately jump to max speed.")]
    public Vector3 InitialAcceleration { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Initial speed to apply during auto-scrolling")]
    public Vector3 InitialSpeed { get; set; }
    
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Initial maximum speed to apply during auto-scrolling")]
    public Vector3 InitialMaxSpeed { get; set; }

    /// <summary>
    /// Drops Z from the displacement; ApplyArrangement uses it to re-base layer positions.
    /// </summary>
    public Vector2 ScrollPosition => _scrollDisplacement.Position.ToVector2();

    public Vector3Displacement ScrollDisplacement => _scrollDisplacement;
    public List<AutoScrollLayer> Layers => _layers;
    public Dictionary<string, AutoScrollLayer> LayersByName => _layersByName;
    
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance - Sound")]
    [Description("")]
    public SoundID RoomExitSound { get; set; } = new SoundID("");


    public override bool NeedsVisibilityCheck => false;

    /// <summary>
    /// When connected, the host is the authority and clients simulate the scroll; offline, the base
    /// role is used. RemoteRole is the mirror image.
    /// </summary>
    public override NetworkRole Role => NetworkManagerBase.Singleton.IsConnected ? 
        NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy : 
        base.Role;
    
    public override NetworkRole RemoteRole => NetworkManagerBase.Singleton.IsConnected ? 
        NetworkManagerBase.Singleton.IsHost ? NetworkRole.SimulatedProxy : NetworkRole.Authority : 
        base.RemoteRole;

    public override bool ShouldGameSync => true;

    /// <summary>
    /// Builds the layers from LayerInfos and initializes each; Reset later resets them.
    /// </summary>
    public override void Init()
    {
        base.Init();
        RepopulateLayers();
        
        foreach (var layer in Layers)
        {
            layer.Init();
        }
    }

    /// <summary>
    /// Tears down the layers before base.Uninit and empties both tracking sets, so a later Init
    /// starts from nothing.
    /// </summary>
    public override void Uninit()
    {
        foreach (var layer in Layers)
        {
            layer.Uninit();
        }
        Layers.Clear();
        LayersByName.Clear();
        _encounteredObjects.Clear();
        _removedObjectsToReplicate.Clear();

        base.Uninit();
        _currentArrangement = null;
    }

    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();
        LinkMessage(MessageRoomExitTriggered);
    }

    public override void Reset()
    {
        base.Reset();
        AutoScrollLayerInfo.EditorCurrentID = 1;

        _currentArrangement = null;

        // The scroll restarts at the origin with the instance's initial acceleration, speed and
        // max speed.
        _scrollDisplacement.Enabled = true;
        _scrollDisplacement.Position = Vector3.Zero;
        _scrollDisplacement.Acceleration = InitialAcceleration;
        _scrollDisplacement.Speed = InitialSpeed;
        _scrollDisplacement.MaxSpeed = InitialMaxSpeed;

        _encounteredObjects.Clear();
        _removedObjectsToReplicate.Clear();

        // If the first VehicleSpawner starts with either HoverCheapskate vehicle, spawning over
        // pits is allowed; otherwise the scene flag is left as it is rather than cleared.
        var vehicleSpawner = (VehicleSpawner?)Scene2d.Active.GetGameObjectsOfType<VehicleSpawner>().FirstOrDefault();
        if (vehicleSpawner != null)
        {
            if (vehicleSpawner.VehicleStartingType == VehicleType.HoverCheapskateFoot || vehicleSpawner.VehicleStartingType == VehicleType.HoverCheapskatePlayer)
            {
                Scene2d.Active.AllowSpawningOverPits = true;
            }
        }
        
        foreach (var layer in Layers)
        {
            layer.Reset();
        }
    }

    public override void ProcessMessage(ParisObject? sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        if (messageType == MessageRoomExitTriggered && sender is RoomExit roomExit)
        {
            // RoomExitSound plays for any RoomExit sender; braking happens only when the exit has
            // StopAutoScroll set.
            AudioManager.Singleton.PlaySound(RoomExitSound, -1);

            if (roomExit.StopAutoScroll)
            {
                // Braking sets max speed to zero and points the acceleration along the absolute
                // unit direction of the current speed, scaled by DecelerateAutoScroll. Example:
                // speed (3, -4, 0) normalizes to (0.6, -0.8, 0), becomes (0.6, 0.8, 0), and with a
                // factor of 2 gives (1.2, 1.6, 0). A zero speed gives zero acceleration.
                _scrollDisplacement.MaxSpeed = Vector3.Zero;
                Vector3 acceleration = ParisMath.NormalizedOrZero(_scrollDisplacement.Speed);
                acceleration.X = Math.Abs(acceleration.X);
                acceleration.Y = Math.Abs(acceleration.Y);
                acceleration.Z = Math.Abs(acceleration.Z);

                _scrollDisplacement.Acceleration = acceleration * roomExit.DecelerateAutoScroll;
            }
        }
    }

    /// <summary>
    /// Creates new, uninitialized layer objects; every caller here then runs Init on them, and
    /// Reset as well in the editor paths.
    /// </summary>
    public void RepopulateLayers()
    {
        Layers.Clear();
        LayersByName.Clear();
        foreach (var layerInfo in LayerInfos)
        {
            var layer = new AutoScrollLayer(this, layerInfo);
            Layers.Add(layer);
            LayersByName[layerInfo.Name] = layer;
        }
    }

    public Vector3 GetEffectiveScrollSpeed(float autoScrollFactor)
    {
        // Negated so objects move opposite to the scroll, and scaled by each object's own factor.
        // Example: speed (2, 0, 0) with factor 0.5 gives (-1, 0, 0).
        return -_scrollDisplacement.Speed * autoScrollFactor * _debugScrollSpeedFactor;
    }

    public void ApplyMotion(IAutoScrollObject autoScrollObject)
    {
        autoScrollObject.ApplyAutoScrollMotion(GetEffectiveScrollSpeed(autoScrollObject.AutoScrollSpeedFactor));
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        // The displacement and layers advance before objects are moved, so objects get this tick's
        // speed.
        _scrollDisplacement.Tick(deltaTime);
        foreach (var layer in Layers)
        {
            layer.Tick(deltaTime);
        }
        if (CanApplyPassiveSpeed)
        {
            List<GameObjectData> gameObject2dList = Scene2d.Active.GameObject2dList;
            Vector2 gameResolution = EngineSettings.Singleton.GameResolution;
            // maxSpeed, not the current speed, picks the despawn side per axis; after a room exit
            // sets it to zero, this check despawns nothing.
            Vector3 maxSpeed = _scrollDisplacement.MaxSpeed;
            foreach (GameObjectData gameObjectData in gameObject2dList)
            {
                GameObject2d? gameObject2d = gameObjectData.GameObject;
                if (gameObject2d == null)
                {
                    continue;
                }

                if (gameObject2d.Active)
                {
                    // An object is recorded the first time it is active and visible on screen.
                    if (gameObject2d.IsVisibleOnScreen && !_encounteredObjects.Contains(gameObject2d))
                    {
                        _encounteredObjects.Add(gameObject2d);
                    }

                    // Objects that are not IAutoScrollObject are tracked but are never moved or
                    // despawned here.
                    if (gameObject2d is not IAutoScrollObject autoScrollObject)
                    {
                        continue;
                    }

                    if (autoScrollObject.CanAutoScroll)
                    {
                        ApplyMotion(autoScrollObject);
                    }

                    // No despawn when the object opts out, when neither side has authority and the
                    // object notifies its own despawn, when it was never seen, or while it is
                    // still on screen.
                    if (!autoScrollObject.CanDespawnOutsideAutoScroll ||
                        !HasAuthority && !gameObject2d.HasAuthority &&
                        gameObject2d.ShouldNotifyDespawn ||
                        !_encounteredObjects.Contains(gameObject2d) || gameObject2d.IsVisibleOnScreen)
                    {
                        continue;
                    }

                    // An object is despawned only when it is past half the screen plus
                    // AutoScrollDespawnBorder on a scrolling axis, on the side opposite the sign
                    // of maxSpeed. Example: resolution 320x180, border 16, maxSpeed.X 2: at x =
                    // -20 the offset is -180, 180 ≥ 176 and the sign is -1, so it despawns; at x =
                    // 340 it does not.
                    Vector2 offsetFromCenter = gameObject2d.PositionGameView - gameResolution / 2f;
                    if (!((Math.Abs(offsetFromCenter.X) >= gameResolution.X / 2f +
                           EngineSettings.Singleton.AutoScrollDespawnBorder &&
                           Math.Sign(offsetFromCenter.X) == -Math.Sign(maxSpeed.X) && maxSpeed.X != 0.0) ||
                          (Math.Abs(offsetFromCenter.Y) >= gameResolution.Y / 2f +
                           EngineSettings.Singleton.AutoScrollDespawnBorder &&
                           Math.Sign(offsetFromCenter.Y) == -Math.Sign(maxSpeed.Y) && maxSpeed.Y != 0.0)))
                    {
                        continue;
                    }

                    gameObject2d.Despawn();

                    // Only a connected host queues despawns for replication.
                    if (HasAuthority && NetworkManagerBase.Singleton.IsConnected)
                    {
                        _removedObjectsToReplicate.Add(gameObject2d);
                    }
                }
                else if (_encounteredObjects.Contains(gameObject2d))
                {
                    // Inactive objects leave the seen set, so a reused object must be seen again
                    // before it can be despawned.
                    _encounteredObjects.Remove(gameObject2d);
                }
            }
        }
    }

    public override void Render()
    {
        base.Render();
        
        if (ContextManager.Singleton.EditorMode)
        {
            // In the editor, one dirty layer info triggers a full rebuild; only the first dirty
            // flag found is cleared, so other dirty entries cause further rebuilds on later
            // frames.
            bool dirty = false;
            foreach (var layerInfo in _layerInfos)
            {
                if (layerInfo.EditorDirty)
                {
                    dirty = true;
                    layerInfo.EditorDirty = false;
                    break;
                }
            }

            if (dirty)
            {
                RepopulateLayers();
                foreach (var layer in Layers)
                {
                    layer.Init();
                    layer.Reset();
                }
            }
        }

        foreach (var layer in Layers)
        {
            layer.Render();
        }
    }

    /// <summary>
    /// The field order must match ReadPacket: arrangement Id, seen-object count with an active flag
    /// and Id for each, displacement, layer count and layers, then the removed-object list, then
    /// base data.
    /// </summary>
    public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
    {
        if (forGameSync)
        {
            packetWriter.Write(_currentArrangement?.Id ?? Guid.Empty);

            packetWriter.Write(_encounteredObjects.Count);
            foreach (var encounteredObject in _encounteredObjects)
            {
                // Inactive entries are written as a false flag with no Id, so the reader's loop
                // still reads one flag per counted entry.
                bool encounteredObjectActive = encounteredObject != null && encounteredObject.Active;
                packetWriter.Write(encounteredObjectActive);
                if (encounteredObjectActive)
                {
                    packetWriter.Write(encounteredObject!.Id);
                }
            }

            _scrollDisplacement.WritePacket(packetWriter);

            packetWriter.Write(Layers.Count);
            foreach (var layer in Layers)
            {
                layer.WritePacket(packetWriter, forGameSync);
            }
        }

        packetWriter.Write(_removedObjectsToReplicate.Count);
        foreach (var removedObject in _removedObjectsToReplicate)
        {
            packetWriter.Write(removedObject.Id);
        }
        // Cleared after writing, so each despawn is sent in one packet only.
        _removedObjectsToReplicate.Clear();

        base.WritePacket(packetWriter, forGameSync);
    }

    /// <summary>
    /// Returns false if the layer count differs from the local count or any layer fails to read; in
    /// that case the removed list and base data are not read.
    /// </summary>
    public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
    {
        if (forGameSync)
        {
            Guid arrangementId = packetReader.ReadGuid();
            // With no Scene, the arrangement becomes null.
            _currentArrangement = Scene?.Registry.ResolveAs<AutoScrollArrangement>(arrangementId);

            int encounteredObjectsSize = packetReader.ReadInt32();
            _encounteredObjects.Clear();
            for (int i = 0; i < encounteredObjectsSize; i++)
            {
                bool objectActive = packetReader.ReadBoolean();
                if (objectActive)
                {
                    Guid encounteredObjectId = packetReader.ReadGuid();
                    // IDs that do not resolve are skipped, so the local set can end up smaller
                    // than the count that was sent.
                    GameObject2d? encounteredObject = Scene?.Registry.Resolve(encounteredObjectId);
                    if (encounteredObject != null)
                    {
                        _encounteredObjects.Add(encounteredObject);
                    }
                }
            }

            _scrollDisplacement.ReadPacket(packetReader);

            int layerSize = packetReader.ReadInt32();
            if (layerSize != Layers.Count)
            {
                return false;
            }

            foreach (var layer in Layers)
            {
                if (!layer.ReadPacket(packetReader, forGameSync))
                    return false;
            }
        }

        {
            int removedObjectSize = packetReader.ReadInt32();
            for (int i = 0; i < removedObjectSize; i++)
            {
                var removedObjectId = packetReader.ReadGuid();
                var removedObject = Scene?.Registry.Resolve(removedObjectId);
                // Objects the host despawned are deactivated here by setting Active to false, not
                // by calling Despawn.
                if (removedObject != null && removedObject.Active)
                {
                    removedObject.Active = false;
                }
            }
            _removedObjectsToReplicate.Clear();
        }
        
        return base.ReadPacket(packetReader, forGameSync);
    }

    public override string GetEditorTexture()
    {
        return "Editor\\Objects\\AutoScrollController";
    }

    /// <summary>
    /// Stores the arrangement for sync, then starts the optional color flash, applies matching
    /// layer changes, and finally replaces the max speed and acceleration.
    /// </summary>
    public void ApplyArrangement(AutoScrollArrangement arrangement)
    {
        _currentArrangement = arrangement;
        if (arrangement == null) return;

        if (arrangement.ColorFlashEnabled)
        {
            Scene2d.Active.ForegroundColorOverlay.StartFlash(arrangement.ColorFlashStartColor, arrangement.ColorFlashEndColor, arrangement.ColorFlashColorBlendDuration, arrangement.ColorFlashAlpha, arrangement.ColorFlashTotalDuration);
        }
        
        /**
         * Apply all layer changes from the arrangement
         */
        foreach (var layer in Layers)
        {
            foreach (var layerChange in arrangement.LayerChanges)
            {
                // Every change is checked against every layer, so several changes for one layer
                // are applied in list order, and a later one can override an earlier one.
                if (layerChange.Name != layer.LayerInfo.Name) continue;

                // True only when a hidden layer is being shown.
                bool visibleChange = layer.Visible != layerChange.Visible && layerChange.Visible;
                bool changeInitialNeeded =
                    visibleChange ||
                    layerChange.OffsetChange ||
                    layerChange.RepeatDirectionChange;

                layer.Visible = layerChange.Visible;
                
                if (layerChange.OffsetChange)
                {
                    // Re-bases the layer on the current scroll position scaled by its parallax
                    // factor, so the new offset counts from where the view is now. Example: scroll
                    // (100, 0) with a factor of 0.5 gives (50, 0).
                    layer.InitialPosition = ScrollPosition * layer.LayerInfo.ParallaxFactor;
                    layer.SpawnOffset = layerChange.Offset;
                }

                if (layerChange.RepeatDirectionChange)
                    layer.RepeatDirection = layerChange.RepeatDirection;

                if (!string.IsNullOrEmpty(layerChange.Animation))
                    layer.Animation = layerChange.Animation;
                
                if (!string.IsNullOrEmpty(layerChange.TransitionAnimation))
                {
                    layer.TransitionActive = true;
                    layer.TransitionAnimation = layerChange.TransitionAnimation;
                }

                // Runs after Visible, the offset and the repeat direction are set, and only when
                // one of them changed as computed above.
                if (changeInitialNeeded)
                    layer.SetupInitialScroll();

                layer.RepeatActive = layerChange.RepeatActive;

                if (layerChange.AnimationForceImmediately)
                    layer.ApplyAnimationImmediately();
            }
        }
        
        // Replaces the scroll limits last; the current Speed and Position are left unchanged.
        _scrollDisplacement.MaxSpeed = arrangement.MaxSpeed.ToVector3();
        _scrollDisplacement.Acceleration =  arrangement.Acceleration.ToVector3();
    }
}
