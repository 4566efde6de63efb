/*
 * Base game object for scenes that may have a depth axis: it holds position, activation, parent
 * links, render priority, network position replication and hit bookkeeping, with mostly empty
 * virtual hooks that subclasses fill in for rendering, collision and combat. Editable properties
 * marked with GameObjectAttributes are found by reflection once per runtime type, turned into
 * compiled getter and setter delegates, and stored in a shared, lock-guarded table. GetProperties
 * reads through that table to save or copy values, and InitProperties writes loaded values back by
 * name. Defaults are captured from a freshly constructed instance so that saving can skip values
 * equal to them. An object registers its Id with its Scene's registry whenever a scene is
 * assigned, and unregisters when it leaves or is disposed. Each frame, Tick counts down hit events
 * and the network timer, linked children follow their parent through UpdateChildLink and
 * UpdateLink, and PostTick records the sector used by reach checks.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;

using Microsoft.Xna.Framework;

using CalteRia.Data;
using CalteRia.Graphics;
using Paris.System;
using Paris.System.Utilities;
using CalteRia.System.Helper;
using CalteRia.Context;
using Paris.Combat;
using CalteRia.Scene;
using CalteRia.Types;
using CalteRia.Physic;
using CalteRia.Damage;
using CalteRia.System.Networking;
using CalteRia.Messaging;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using CalteRia.Graphics.Playfield;
using CalteRia.GameObject;
using Paris;
using CalteRia.System.Serializer;

namespace CalteRia
{
    /// <summary>
    /// The XmlInclude list lets XmlSerializer accept these concrete types where a member's declared
    /// type is more general, such as a property value held as object.
    /// </summary>
    [XmlInclude(typeof(Vector3))]
    [XmlInclude(typeof(Rectangle))]
    [XmlInclude(typeof(List<Vector2>))]
    [XmlInclude(typeof(List<Vector3>))]
    [XmlInclude(typeof(List<Rectangle>))]
    [XmlInclude(typeof(List<PropertyVector2>))]
    [XmlInclude(typeof(List<GameObjectHandle>))]
    [TypeConverter(typeof(GameObject2dConverter))]
    [JsonObject]
    public class GameObject2d : ParisObject, IGameObject
    {

        #region JSON Static Data

        /// <summary>
        /// Guards reflectionCache, which every instance and every subclass shares; each read and
        /// write of the dictionary takes this lock.
        /// </summary>
        private static object reflectionCacheLock = new object();

        /// <summary>
        /// Holds one ReflectionCache per runtime type. InitReflectionCache fills it, and
        /// GetProperties, InitDefaultPropertyValues and InitProperties read it, all only in raw
        /// data mode.
        /// </summary>
        private static Dictionary<Type, ReflectionCache> reflectionCache = new Dictionary<Type, ReflectionCache>();

        /// <summary>
        /// Helper class to hold GameObject2d property attributes and the setter/getter information.
        /// </summary>
        private class ParisPropertyInfo
        {
            public PropertyInfo Info;
            /// <summary>
            /// Scope decides which GetProperties category request includes the property. CopyPaste
            /// is true only for the Included copy-paste policy.
            /// </summary>
            public GameObjectAttributes.PropertyScope Scope;
            public bool CopyPaste;
            /// <summary>
            /// These are compiled delegates that take the target object as object. They are
            /// attached after sorting in InitReflectionCache, so both are null on a freshly created
            /// entry.
            /// </summary>
            public Action<object, object> SetValue;
            public Func<object, object> GetValue;
        }

        /// <summary>
        /// Cache for default-valued properties. A property is default if it equals the one of
        /// default-constructed GameObject2d.
        /// </summary>
        private struct DefaultPropertyCache
        {
            public object Obj;
            /// <summary>
            /// The hash is computed once at construction, so GetProperties can compare a cheap hash
            /// first and only call Equals when the hashes match.
            /// </summary>
            public int Hash;

            public DefaultPropertyCache(object obj)
            {
                Obj = obj;
                Hash = Helpers.GetValueHash(obj);
            }
        }

        // Cache for all reflection data related to a GameObject2d.
        private class ReflectionCache
        {
            /// <summary>
            /// PropertyLookup maps a name to its entry for InitProperties. PropertyInfos holds the
            /// same entries sorted by name, which gives GetProperties a fixed output order.
            /// </summary>
            public Dictionary<string, ParisPropertyInfo> PropertyLookup = new Dictionary<string, ParisPropertyInfo>();
            public List<ParisPropertyInfo> PropertyInfos = new List<ParisPropertyInfo>();
        }

        // Get Getter delegate for a property
        private static Func<object, object> GetGetMethod(PropertyInfo propertyInfo)
        {
            // Write-only properties get no getter. InitReflectionCache keeps only readable
            // properties, so this guard does not trigger from there.
            if (!propertyInfo.CanRead)
                return null;

            var instance = Expression.Parameter(typeof(object), "instance");
            // For a static getter the instance expression is null, and Expression.Property then
            // builds a static access. Otherwise the object parameter is cast to the reflected
            // type.
            var instanceCast = propertyInfo.GetGetMethod(true).IsStatic ? null : Expression.Convert(instance, propertyInfo.ReflectedType);
            var propertyAccess = Expression.Property(instanceCast, propertyInfo);
            // Boxing to object lets one delegate type serve value-type properties such as Vector3
            // as well as reference types.
            var castPropertyValue = Expression.Convert(propertyAccess, typeof(object));
            var lambda = Expression.Lambda<Func<object, object>>(castPropertyValue, instance);
            return lambda.Compile();
        }

        // Get Setter delegate for a property
        private static Action<object, object> GetSetMethod(PropertyInfo prop)
        {
            // use a lambda expression to make a method to represent our
            // method and compile it, and return the delegate which can be used to call it
            MethodInfo setMethod = prop.GetSetMethod();

            // Only the public setter is fetched above. Because the value parameter is cast to the
            // property type, passing a value of another type makes the compiled delegate throw
            // InvalidCastException when it is called.
            var obj = Expression.Parameter(typeof(object), "obj");
            var val = Expression.Parameter(typeof(object), "val");

            var objectCast = Expression.Convert(obj, prop.ReflectedType);
            var valCast = Expression.Convert(val, prop.PropertyType);

            var propertyCall = Expression.Call(objectCast, setMethod, valCast);

            var lambda = Expression.Lambda<Action<object, object>>(propertyCall, obj, val);

            // Compilation happens once per property per type, when the cache is built, rather than
            // on each get or set.
            return lambda.Compile();
        }

        // Initializes the reflection cache for a type.
        public static void InitReflectionCache(Type type)
        {
            // Caching only matters in this mode
            if (ParisContentManager.RawDataMode)
            {
                bool containsType;
                // The lock covers only the lookup. The build below runs unlocked and the result is
                // stored under a second lock, so two threads racing on a new type may both build,
                // and the later store replaces the earlier one with equivalent data.
                lock (reflectionCacheLock)
                {
                    containsType = reflectionCache.ContainsKey(type);
                }

                // Already initialized
                if (containsType)
                    return;

                var newTypeData = new ReflectionCache();
                var parisPropertyInfos = new List<ParisPropertyInfo>();
                // FlattenHierarchy with public instance properties includes inherited ones, so a
                // subclass's cache also holds GameObject2d's own attributed properties such as
                // Position and Name.
                var propertyInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

                foreach (var propInfo in propertyInfos)
                {
                    // The attribute lookup also searches inherited declarations. A property
                    // without GameObjectAttributes, or without both a getter and a setter, is
                    // never saved, copied or loaded through this cache.
                    var attrib = (GameObjectAttributes)Attribute.GetCustomAttribute(propInfo, typeof(GameObjectAttributes), true);
                    if (attrib == null || !propInfo.CanRead || !propInfo.CanWrite)
                        continue;

                    var paris_prop = new ParisPropertyInfo();

                    paris_prop.Info = propInfo;
                    paris_prop.Scope = attrib.Scope;
                    paris_prop.CopyPaste = attrib.CopyPastePolicy == GameObjectAttributes.CopyPastePolicies.Included;

                    parisPropertyInfos.Add(paris_prop);

                }

                // Ordering by name gives saved property lists a fixed order that does not depend
                // on reflection order. ToDictionary throws ArgumentException if two kept
                // properties share a name.
                newTypeData.PropertyInfos = parisPropertyInfos.OrderBy(x => x.Info.Name).ToList();
                newTypeData.PropertyLookup = parisPropertyInfos.ToDictionary(k => k.Info.Name, v => v);

                // The delegates are attached after both collections exist. The sorted list and the
                // dictionary share the same entry objects, so both see the delegates.
                foreach (var prop in newTypeData.PropertyInfos)
                {
                    prop.GetValue = GetGetMethod(prop.Info);
                    prop.SetValue = GetSetMethod(prop.Info);
                }

                lock (reflectionCacheLock)
                {
                    reflectionCache[type] = newTypeData;
                }
            }
        }

        #endregion

        /// <summary>
        /// It has to be a const because ProcessMessage uses it as a switch case label.
        /// </summary>
        private const int DespawnMessageType = (int)MessageType.Despawned;

        #region IGameObject
        /// <summary>
        /// Setting Disposed to true at the end runs the Disposed setter, which unlinks messages and
        /// clears Scene and Creator. Init later sets it back to false.
        /// </summary>
        public GameObject2d()
        {
            HorizontalFlipped = false;
            Children = new List<GameObject2d>();
            Dirty = false;
            ObjectType = "";
            Name = "";
            MarkForRemove = false;
            InitialPosition = Vector3.Zero;
            Locked = false;
            EditorHidden = false;
            Selected = false;
            ForceNetworkSync = true;
            SendReliable = false;
            Disposed = true;
        }

        /// <summary>
        /// On finalization the object leaves its scene registry, if it has one, and its Id is
        /// cleared.
        /// </summary>
        ~GameObject2d()
        {
            Unregister(true);
        }

        public GameObject2d GameObject
        {
            get
            {
                return this;
            }
        }

        public string ClassName
        {
            get { return this.GetType().FullName; }
        }

        private ClassPropertyInfo classPropertyInfo;
        [Browsable(false)]
        public ClassPropertyInfo GameObjectPropertyList
        {
            get
            {
                // Built on first read from the class-scope properties as they would be saved to
                // XML, so values equal to their defaults are left out. FlushPropertyList drops the
                // list so the next read rebuilds it.
                if (classPropertyInfo == null)
                {
                    classPropertyInfo = new ClassPropertyInfo();
                    classPropertyInfo.ClassOptions = GetProperties(GameObjectAttributes.PropertyScope.Class, true);
                }
                return classPropertyInfo;
            }
            set
            {
                // Assigning applies the incoming class options through InitProperties rather than
                // storing the object, so the next read still returns the cached or rebuilt list.
                InitProperties(value.ClassOptions);
            }
        }

        public string Filename { get; set; } = "";
        protected Scene2d _scene;

        /// <summary>
        /// Marks objects loaded from a base scene. InitDefaultPropertyValues takes such an object's
        /// own current values as its defaults.
        /// </summary>
        public bool IsBaseSceneObject { get; set; } = false;

        /// <summary>
        /// If != 0f, object should call UpdateNetwork() every UpdateNetworkFrequency seconds.
        /// </summary>
        public float UpdateNetworkFrequency { get; protected set; } = 0.0f;

        /// <summary>
        /// If true, GameObject is stored in a StaticGameObjectPool and will never be removed.
        /// </summary>
        public bool StrictlyInstanceObject
        {
            get
            {
                // An object with an empty source file name counts as strictly instance.
                return Filename.Length == 0;
            }
        }

        public virtual byte ObjectPlayerID
        {
            get { return 255; }
        }

        public virtual bool NeedsVisibilityCheck
        {
            get { return Active; }
        }

        /// <summary>
        /// Class-scope values are reported for the Class category and instance-scope values for the
        /// Instance category. GetBasePriorityInfo ranks the instance priority above the class
        /// priority.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [global::System.ComponentModel.Category("Class")]
        [global::System.ComponentModel.Description("Class render priority. Instance has precedence when changed.")]
        public RenderPriorityID ClassRenderPriority { get; set; } = new RenderPriorityID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Instance render priority. Overrides class render priority.")]
        public RenderPriorityID InstanceRenderPriority { get; set; } = new RenderPriorityID();
        /// <summary>
        /// This is a run-time override with no GameObjectAttributes, so it is never saved. Reset
        /// clears it, and it takes top precedence in GetBasePriorityInfo.
        /// </summary>
        public RenderPriorityID OverrideRenderPriority { get; set; } = new RenderPriorityID();
        public bool KeepFromPoolRemoval { get; set; } = false;

        private bool _active = true;

        /// <summary>
        /// The copy-paste policy keeps Id out of GetPropertiesForCopy results.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance, GameObjectAttributes.CopyPastePolicies.Excluded)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Unique Id of this instance, DO NOT MODIFY")]
        [ReadOnly(true)]
        public Guid Id
        {
            get
            {
                // An empty Id, such as the one Unregister(true) leaves behind, is replaced with a
                // fresh one on the next read, so readers never get Guid.Empty.
                if (_id == Guid.Empty)
                    _id = GuidHelper.NewGuid();
                return _id;
            }
            set
            {
                // Setting the Id leaves the current scene registry and clears the old Id. Register
                // then stores the new Id and, when the object is in a scene, registers it there;
                // the registry may hand back a different Id.
                Unregister(true);
                Register(value);
            }
        }
        private Guid _id = GuidHelper.NewGuid();

        public virtual bool IsTranslucent
        {
            get { return false; }
        }
        /// <summary>
        /// The constructor sets this to true, and WritePacket and Reset clear it.
        /// </summary>
        public bool ForceNetworkSync { get; set; }

        public virtual bool ShouldGameSync { get { return false; } }

        public virtual bool ShouldLogCrashInfo { get { return false; } }

        public virtual bool SendReliable { get; set; } = false;

        private bool _disposed = false;
        public virtual bool Disposed
        {
            get { return _disposed; }
            set
            {
                // Only a true value triggers teardown; setting false just clears the flag.
                // Clearing Scene here also removes the object from the registry while keeping its
                // Id.
                _disposed = value;
                if (_disposed)
                {
                    UnlinkAllMessages();
                    this.Scene = null;
                    Creator = null;
                }
            }
        }
        public Scene2d Scene
        {
            get { return _scene; }
            set
            {
                // Leaving the old scene keeps the Id (clearId is false), so the same Id is
                // registered again in the new scene. Assigning the same scene again unregisters
                // and then re-registers.
                if (_scene != null)
                    Unregister(false);

                _scene = value;

                if (_scene != null)
                    Register(Id);
            }
        }
        public string ObjectType { get; set; }
        public bool Selected { get; set; }
        public bool Locked { get; set; }
        public bool EditorHidden { get; set; }
        public virtual NetworkRole Role { get { return NetworkRole.None; } }
        public virtual NetworkRole RemoteRole { get { return NetworkRole.None; } }
        /// <summary>
        /// An object with no network role counts as the authority, so offline play passes every
        /// authority check. CanReplicate, by contrast, requires the explicit Authority role.
        /// </summary>
        public bool HasAuthority { get { return Role == NetworkRole.None || Role == NetworkRole.Authority; } }
        public bool HasReactionAuthority { get { return HasAuthority || Role == NetworkRole.SharedAuthority; } }
        public virtual bool HasDamageAuthority { get { return HasAuthority; } }
        public bool CanReplicate { get { return Role == NetworkRole.Authority; } }

        /// <summary>
        /// By default only pool objects announce their despawn. This matches AddMessageLinks, which
        /// listens for the despawn message only on pool objects.
        /// </summary>
        public virtual bool ShouldNotifyDespawn { get { return PoolObject; } }
        public virtual bool IsDespawning { get { return false; } }

        /// <summary>
        /// Tick counts this down, and the ShouldUpdateNetwork getter resets it.
        /// </summary>
        private float _networkUdpateTimer = 0.0f;
        public virtual bool ShouldUpdateNetwork
        {
            get
            {
                // Reading this getter has a side effect: when it returns true it restarts the
                // countdown, so it should be read once per frame. Example: with a frequency of 0.1
                // and 0.016 s frames, the timer starts at 0, so after the first Tick it is -0.016
                // and the first read returns true. Seven more ticks take it from 0.1 to -0.012,
                // and the next read returns true again.
                if (CanReplicate && _networkUdpateTimer < 0.0f)
                {
                    _networkUdpateTimer = UpdateNetworkFrequency;
                    return true;
                }
                return false;
            }
        }

        public virtual bool ShouldTick { get { return true; } }

        public virtual bool ShouldRecord { get { return true; } }

        private GameObject2d _link = null;
        private Vector3 _linkOffset = Vector3.Zero;
        private Vector3 _linkPreviousPos = Vector3.Zero;
        private Vector3 _position = Vector3.Zero;

        public Vector2 Position2D
        {
            // Position2D drops Z on read and keeps the current Z on write.
            get { return new Vector2(Position.X, Position.Y); }
            set { Position = new Vector3(value.X, value.Y, Position.Z); }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Gameobject Position")]
        public virtual Vector3 Position
        {
            get { return _position; }
            set
            {
                // Dirty is raised only when the position actually changes. UpdateChildLink reads
                // it to move linked children and then clears it.
                if (_position != value)
                {
                    _position = value;
                    Dirty = true;
                }
                // Before Initialized, every assignment, such as one made while loading properties,
                // also becomes the InitialPosition that Reset returns to.
                if (!Initialized)
                {
                    InitialPosition = value;
                }
            }
        }
        /// <summary>
        /// GetProperties reads this by reflection, using its name, to decide whether Position is
        /// saved.
        /// </summary>
        public virtual bool ShouldSerializePosition { get { return true; } }

        public GameObject2d Creator { get; set; }

        private Vector3 _initialPosition = Vector3.Zero;
        public virtual Vector3 InitialPosition
        {
            get { return _initialPosition; }
            set
            {
                _initialPosition = value;
            }
        }
        public Vector3? CameraFollowPosition { get; set; }
        public virtual bool ShouldCameraTarget { get { return true; } }
        public bool MarkForRemove { get; set; }
        public virtual bool IsFacingRight { get { return true; } }
        /// <summary>
        /// This needs an active scene with a current camera, and the result is relative to that
        /// camera.
        /// </summary>
        public virtual Vector2 PositionGameView { get { return Position2D - Scene2d.Active.CurrentCamera.Position2D; } }
        public virtual bool IsVisibleOnScreen { get; protected set; }
        public virtual bool IsAudibleOnScreen { get; protected set; }
        public virtual Vector2 DebugTextOffset { get { return new Vector2(0, -50); } }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Game object name")]
        public virtual string Name { get; set; }

        public GameObject2d Link
        {
            get { return _link; }
            set
            {
                // The old parent's child list is updated before the switch, so this setter keeps
                // each object in at most one parent's Children.
                if (_link != value)
                {
                    if (_link != null)
                        _link.Children.Remove(this);
                    _link = value;
                    if (value != null)
                        _link.Children.Add(this);
                }
                // The attachment point is recorded again even when the same parent is reassigned,
                // so later UpdateLink moves start from here. The assertion compares the parent
                // with the parent's own Link.
                if (_link != null)
                {
                    Assert.Throw(_link != _link.Link, "Circular link");
                    ResetLinkPosition();
                }
            }
        }
        public int LinkType { get; set; }
        public Vector3 LinkAttachmentOffset { get; set; }

        public virtual bool HasDynamicBoxes { get { return false; } }

        public virtual bool Active
        {
            get { return _active; }
            set
            {
                // The collision manager is notified before the flag changes, on any assignment,
                // including one with the same value.
                if (Scene2d.Active != null && Scene2d.Active.CollisionManager != null)
                    Scene2d.Active.CollisionManager.InvalidateGameObject(this);

                _active = value;
            }
        }

        private bool _startActive = true;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Disable object on start.")]
        public virtual bool StartActive
        {
            get { return _startActive; }
            set
            {
                _startActive = value;
            }
        }
        /// <summary>
        /// Reset sets this for visibility-group members outside the editor. It is cleared once
        /// OnScreenVisibilityChanged activates the object.
        /// </summary>
        public bool ActivateByScreenVisibility { get; set; }
        public bool Dirty { get; set; }
        public virtual bool IsNetworkObject { get { return false; } }
        protected virtual bool ReplicatePosition { get { return true; } }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Browsable(false)]
        public List<GameObject2d> Children { get; set; }
        public virtual bool IsTickedWhenNotReady { get { return false; } }
        public virtual bool CanHitNewVictim { get { return true; } }

        public IEnumerable<GameObject2d> RecursiveChildren
        {
            get
            {
                // The walk is depth-first: each child's subtree comes before its parent, and this
                // object comes last. Example: A with child B, and B with child C, yields C, B, A.
                // Evaluation is lazy, so it reflects Children at enumeration time.
                return Children.SelectMany(x => x.RecursiveChildren).Concat(new GameObject2d[] { this });
            }
        }

        public virtual bool HorizontalFlipped { get; set; }
        /// <summary>
        /// This is a sign multiplier: -1 when flipped and 1 otherwise.
        /// </summary>
        public int HorizontalValue { get { return HorizontalFlipped ? -1 : 1; } }
        public virtual bool IgnoreReplicatedPosition { get { return false; } }
        public bool IgnoreReplicatedSpeed { get; set; }

        /// <summary>
        /// True only when an active scene has a visibility-activation group that lists this Id.
        /// </summary>
        public bool IsMemberOfVisibilityActivationGroup { get { return GetVisibilityActivationGroup() != null; } }
        public virtual bool IsInsidePit { get { return false; } }
        #endregion

        /// <summary>
        /// Hit bookkeeping keyed by attack ID. ShouldIgnoreAttack reads it, AddHitToProcessed fills
        /// it, Tick advances each entry and Reset empties it.
        /// </summary>
        protected Dictionary<int, HitEvent> _hitsProcessed = new Dictionary<int, HitEvent>();

        public override void Init()
        {
            base.Init();
            // Defaults are captured before Disposed is cleared, and clearing Disposed marks the
            // object live after the constructor left it true.
            InitDefaultPropertyValues(false);
            Disposed = false;
        }

        public virtual void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // The writer must be a ParisBinaryWriter. The layout is X, Y, a bool for depth, and Z
            // only when that bool is true. ReadPacket reads the same order, so ReplicatePosition
            // must agree on both sides or the rest of the packet is misread.
            Assert.Throw(packetWriter is global::CalteRia.System.Networking.ParisBinaryWriter, "Wrong BinaryWriter class.");

            if (ReplicatePosition)
            {
                packetWriter.Write(Position.X);
                packetWriter.Write(Position.Y);
                // The depth flag tells the reader whether a Z float follows.
                if (Scene != null && Scene.Is3D)
                {
                    packetWriter.Write(true);
                    packetWriter.Write(Position.Z);
                }
                else
                {
                    packetWriter.Write(false);
                }
            }

            // Writing a packet satisfies any pending forced sync.
            ForceNetworkSync = false;
        }

        public virtual bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            Assert.Throw(packetReader is global::CalteRia.System.Networking.ParisBinaryReader, "Wrong BinaryReader class.");

            if (ReplicatePosition)
            {
                Vector3 pos;
                float x = packetReader.ReadSingle();
                float y = packetReader.ReadSingle();
                bool is3D = packetReader.ReadBoolean();
                if (is3D)
                    pos = new Vector3(x, y, packetReader.ReadSingle());
                else
                    pos = new Vector3(x, y, 0.0f);
                // The bitwise or evaluates both sides. A replicated position is applied unless the
                // object ignores replication, and a game sync always applies it. The values are
                // read from the packet either way, so the stream stays aligned.
                if (!IgnoreReplicatedPosition | forGameSync)
                    Position = pos;
            }
            return true;
        }

        public virtual void DoneGameSync()
        {
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            // Only pool objects subscribe to the despawn message, so only they reach the matching
            // case in ProcessMessage.
            if (PoolObject)
                LinkMessage(DespawnMessageType);
        }


        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                case DespawnMessageType:
                    // A copy whose remote counterpart is the authority mirrors the despawn
                    // locally. IsDespawning stops an object that is already on its way out from
                    // despawning twice.
                    if (RemoteRole == NetworkRole.Authority && !IsDespawning)
                        Despawn();
                    break;
            }
        }

        public virtual void Despawn()
        {
            // The object is deactivated first. NotifyDespawn then broadcasts only from the
            // authority, so receiving copies do not echo the message back.
            Active = false;
            NotifyDespawn();
        }

        protected void NotifyDespawn()
        {
            // The message is sent only while connected, only by the authority, and only when
            // ShouldNotifyDespawn allows it, which by default means pool objects.
            if (NetworkManagerBase.Singleton.IsConnected && Role == NetworkRole.Authority && ShouldNotifyDespawn)
            {
                SendMessage(this, DespawnMessageType, null, true, true);
            }
        }

        public virtual void Load()
        {

        }

        public override void Reset()
        {
            base.Reset();

            // This is cleared first and set again below only for visibility-group members outside
            // the editor.
            ActivateByScreenVisibility = false;

            // In the editor every object is active so it can be seen and edited. In play, members
            // of a visibility-activation group start inactive and wait for
            // OnScreenVisibilityChanged, while other objects follow StartActive.
            if (ContextManager.Singleton.EditorMode)
            {
                Active = true;
            }
            else
            {
                bool isActor = IsMemberOfVisibilityActivationGroup;
                Active = !isActor && StartActive;
                ActivateByScreenVisibility = isActor;
            }

            HorizontalFlipped = false;
            ForceNetworkSync = false;

            // Setting Link to null also removes this object from its parent's Children.
            Link = null;
            LinkType = 0;

            // Run-time priority overrides are dropped so the instance and class priorities apply
            // again.
            OverrideRenderPriority.Clear();

            _hitsProcessed.Clear();

            // Returns the object to its stored start point. If the object is not yet Initialized,
            // this assignment also rewrites InitialPosition with the same value.
            Position = InitialPosition;
            
            // Collision data is invalidated again after the move so it reflects the reset
            // position. This needs the active scene's CollisionManager to exist.
            if (Scene2d.Active != null)
                Scene2d.Active.CollisionManager.InvalidateGameObject(this);
        }

        public virtual void PostReset()
        {

        }

        public virtual void OnMovedOutsideScene()
        {
        }

        public virtual void OnLanguageChanged()
        {
        }

        /// <summary>
        /// Drops the class property list so that GameObjectPropertyList rebuilds it on its next
        /// read.
        /// </summary>
        public void FlushPropertyList()
        {
            classPropertyInfo = null;
        }

        #region Ticks
        public virtual void PreTick()
        {
        }

        public virtual void Tick(float deltaTime)
        {
            // Each recorded hit event advances its own timers.
            foreach (var hitEvent in _hitsProcessed)
                hitEvent.Value.Tick(deltaTime);

            // The countdown runs only when periodic network updates are enabled and the network is
            // connected. ShouldUpdateNetwork restarts it.
            if (UpdateNetworkFrequency > 0 && NetworkManagerBase.Singleton.IsConnected)
            {
                _networkUdpateTimer -= deltaTime;
            }
        }

        public virtual void TickFreezeFrame(float deltaTime)
        {
        }

        public virtual void PostTick(float deltaTime)
        {
            // The sector is the position divided by the sector size, rounded with Math.Round's
            // default midpoint-to-even rule. Example: X 250 with a sector width of 100 gives 2.5,
            // which rounds to 2, while X 350 gives 3.5, which rounds to 4.
            _sectorPos.X = (float)global::System.Math.Round(Position.X / EngineSettings.Singleton.SceneSectorSize.X);
            _sectorPos.Y = (float)global::System.Math.Round(Position.Y / EngineSettings.Singleton.SceneSectorSize.Y);
            // The regained-focus flag lasts one frame: RegainFocus sets it, UpdateScreenVisibility
            // reads it, and it is cleared here.
            _justRegainedFocus = false;
        }

        /// <summary>
        /// Only PostTick updates this, so reach checks use the sector from the last completed
        /// frame.
        /// </summary>
        protected Vector2 _sectorPos = Vector2.Zero;

        public bool IsInReachOfSector(Vector2 sector)
        {
            return IsInReachOfSector(sector, EngineSettings.Singleton.SceneSectorReach);
        }

        public bool IsInReachOfSector(Vector2 sector, int reach)
        {
            // This is a square neighbourhood test on both axes. Example: sector (3, 1) against an
            // own sector of (1, 1) with reach 2 gives d = (2, 0), which is within reach, so the
            // result is true. Sector (4, 1) gives 3, so the result is false.
            Vector2 d = sector - _sectorPos;
            return Math.Abs(d.X) <= reach && Math.Abs(d.Y) <= reach;
        }
        #endregion

        public override bool ShouldProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            // A message from another game object is accepted only when both objects are in the
            // same scene, including when both have no scene. Senders that are not game objects
            // always pass.
            return !(sender is GameObject2d) || ((GameObject2d)sender).Scene == Scene;
        }

        // Primitive.
        public virtual bool OnCollision(RigidBody childBody, RigidBody otherBody)
        {
            return true;
        }

        public virtual void HasCollidedWith(RigidBody childBody, RigidBody bodyContact)
        {
        }

        bool _justRegainedFocus = false;
        public override void RegainFocus()
        {
            base.RegainFocus();
            // This makes UpdateScreenVisibility treat the next frame as a visibility change even
            // if nothing changed.
            _justRegainedFocus = true;
        }

        public virtual bool UpdateChildLink()
        {
            // Children move only when this object has moved since the last call. Dirty is cleared
            // afterwards, so a second call in the same frame does nothing. The result says whether
            // any child actually moved.
            if (Dirty)
            {
                bool hasChanged = false;
                foreach (GameObject2d child in Children)
                {
                    if (child.UpdateLink())
                        hasChanged = true;
                }
                Dirty = false;
                return hasChanged;
            }
            return false;
        }

        public virtual void ResetLinkPosition()
        {
            // Records where the child is attached now, so UpdateLink later moves the child only by
            // the difference and keeps any offset the child has gained on its own.
            _linkPreviousPos = _link.GetChildPosition(this);
        }

        public virtual bool UpdateLink()
        {
            if (_link != null)
            {
                // Only an active parent that has moved drives the child. Example: if the
                // attachment point moves from (100, 50, 0) to (110, 50, 0), a child at (120, 40,
                // 0) goes to (130, 40, 0).
                if (_link.Active && _link.Dirty)
                {
                    Vector3 newLinkPos = _link.GetChildPosition(this);
                    Vector3 diff = newLinkPos - _linkPreviousPos;
                    Position = Position + diff;
                    _linkPreviousPos = newLinkPos;

                    // Dirty is true here only if the move changed Position. That lets this child's
                    // own UpdateChildLink pass the move on to its children.
                    return Dirty;
                }
            }
            return false;
        }

        public override void Uninit()
        {
            base.Uninit();

            // Setting Disposed to true also clears Scene, which removes the object from the
            // registry. Unlinking removes this object from its parent's Children.
            Creator = null;
            Disposed = true;
            Link = null;
        }

        public void Unspawn()
        {
            // Unlike Uninit, this keeps the parent link. The Scene assignment after Disposed finds
            // Scene already null.
            Active = false;
            Disposed = true;
            this.Scene = null;
        }

        #region Render functions

        public virtual void RenderShadow()
        {
        }

        public virtual void RenderFlat()
        {
        }

        public virtual void Render()
        {
        }

        public virtual void RenderHUD()
        {
        }

        public virtual void RenderMinimap(Rectangle zone, float scale)
        {
        }

        public virtual void RenderOverlay()
        {
        }

        protected Vector2 GetMinimapConvertedPos(float scale)
        {
            // Minimap coordinates are world X and Y scaled, and Z is ignored.
            return Position2D * scale;
        }

        public virtual void RenderDebug()
        {
        }

        public void RenderDebugMultiplayer()
        {
            // Debug text starts at the offset from the object's position. Overrides receive it by
            // reference so they can move it.
            var drawPosition = Position2D + DebugTextOffset;
            RenderDebugMultiplayer(ref drawPosition);
        }

        protected virtual void RenderDebugMultiplayer(ref Vector2 drawPosition)
        {
        }
        #endregion

        #region visibility/group methods
        public bool ComputeVisibleOnScreen()
        {
            // With no active scene every object counts as visible. Subclasses define the visible
            // area by overriding GetVisibilityZone.
            if (Scene2d.Active != null)
                return Scene2d.Active.IsVisibleOnScreen(GetVisibilityZone());
            return true;
        }

        public bool ComputeAudibleOnScreen()
        {
            if (Scene2d.Active != null)
            {
                // An object without its own audible zone uses the visibility result already stored
                // in IsVisibleOnScreen, which is why RecomputeVisibleAudibleOnScreen sets
                // visibility first.
                Rectangle? audRect = GetAudibilityZone();
                if (audRect.HasValue)
                    return Scene2d.Active.IsVisibleOnScreen(audRect.Value);
                return IsVisibleOnScreen;
            }
            return true;
        }

        public void RecomputeVisibleAudibleOnScreen()
        {
            IsVisibleOnScreen = ComputeVisibleOnScreen();
            IsAudibleOnScreen = ComputeAudibleOnScreen();
        }

        public void UpdateScreenVisibility()
        {
            bool wasVisible = IsVisibleOnScreen;
            RecomputeVisibleAudibleOnScreen();
            // The hook fires on any change in visibility, including becoming hidden, and once
            // after focus returns.
            if (wasVisible != IsVisibleOnScreen || _justRegainedFocus)
            {
                OnScreenVisibilityChanged();
            }
        }

        public IEnumerable<GameObjectGroup> GetActivationGroups()
        {
            List<GameObjectGroup> activationGroups;
            // This is an iterator, so the scene lookup runs on each enumeration. An object in no
            // group, or with no active scene, yields nothing.
            if (Scene2d.Active != null && Scene2d.Active.GroupsByTypes.TryGetValue(GameObjectGroup.GroupType.Activation, out activationGroups))
            {
                foreach (var group in activationGroups)
                {
                    if (group.Members.ContainsKey(Id))
                        yield return group;
                }
            }
        }

        /// <summary>
        /// Returns the first matching group in the scene's list order, so an object in several
        /// visibility-activation groups only sees the first one.
        /// </summary>
        public GameObjectGroup GetVisibilityActivationGroup()
        {
            List<GameObjectGroup> activationGroups;
            if (Scene2d.Active != null && Scene2d.Active.GroupsByTypes.TryGetValue(GameObjectGroup.GroupType.VisibilityActivation, out activationGroups))
            {
                foreach (var group in activationGroups)
                {
                    if (group.Members.ContainsKey(Id))
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        public IEnumerable<GameObjectGroup> GetDifficultyGroups()
        {
            List<GameObjectGroup> allDifficultyGroups;
            if (Scene2d.Active != null && Scene2d.Active.GroupsByTypes.TryGetValue(GameObjectGroup.GroupType.Difficulty, out allDifficultyGroups))
            {
                foreach (var group in allDifficultyGroups)
                {
                    if (group.Members.ContainsKey(Id))
                        yield return group;
                }
            }
        }

        public IEnumerable<GameObjectGroup> GetGameModeGroups()
        {
            List<GameObjectGroup> allGameModeGroups;
            if (Scene2d.Active != null && Scene2d.Active.GroupsByTypes.TryGetValue(GameObjectGroup.GroupType.GameMode, out allGameModeGroups))
            {
                foreach (var group in allGameModeGroups)
                {
                    if (group.Members.ContainsKey(Id))
                        yield return group;
                }
            }
        }

        public uint GetDifficulties()
        {
            uint difMask = 0;
            foreach (var group in GetDifficultyGroups())
            {
                // Each difficulty group sets the bit at its Difficulty index. Example: groups with
                // Difficulty 0 and 2 give 1 | 4 = 5, and no groups give 0. Indexes of 32 or above
                // wrap, because C# masks the shift count to five bits.
                difMask |= ((uint)1 << (int)group.Difficulty);
            }
            return difMask;
        }

        public virtual void OnScreenVisibilityChanged()
        {
            // Acts only on an inactive, live object that is waiting for visibility and has just
            // become visible.
            if (!Active && !Disposed && ActivateByScreenVisibility && IsVisibleOnScreen)
            {
                var activationGroup = GetVisibilityActivationGroup();
                // Without a group, only this object wakes and stops waiting.
                if (activationGroup == null)
                {
                    Active = true;
                    ActivateByScreenVisibility = false;
                }
                else
                {
                    // With a group, every member that the scene registry can resolve wakes at
                    // once, including this object, and each gets OnGroupActivated. Ids that cannot
                    // be resolved are skipped.
                    foreach (var member in activationGroup.Members)
                    {
                        var memberObject = this.Scene.Registry.Resolve(member.Key);
                        if (memberObject != null)
                        {
                            memberObject.Active = true;
                            memberObject.ActivateByScreenVisibility = false;
                            memberObject.OnGroupActivated();
                        }
                    }
                }
            }
        }

        protected virtual void OnGroupActivated()
        {
        }
        #endregion

        #region position methods
        public bool IsWayOutsidePlayfield()
        {
            // The allowed area is the collision layer's pixel size grown by one game resolution on
            // each side. Example: a 100 by 50 tile layer with tile scale 16 and a 320 by 180
            // resolution gives a rectangle starting at (-320, -180) with size 2240 by 1160.
            TileLayer layer = Scene2d.Active.Playfield.CollisionLayer;
            Rectangle outsideBorder = new Rectangle(-(int)EngineSettings.Singleton.GameResolution.X,
                                                    -(int)EngineSettings.Singleton.GameResolution.Y,
                                                    (layer.Width * layer.TileScale) + (int)EngineSettings.Singleton.GameResolution.X * 2,
                                                    (layer.Height * layer.TileScale) + (int)EngineSettings.Singleton.GameResolution.Y * 2);
            if (!ParisMath.Contains(outsideBorder, Position))
            {
                return true;
            }
            return false;
        }

        public bool IsTickedBefore(GameObject2d other)
        {
            // Order in the GO layer list is taken as tick order. Whichever of the two objects
            // appears first decides the result, and if neither is found the result is false.
            var goLayer = Scene2d.Active.Playfield.GOLayer;
            foreach (var go in goLayer.GameObject2dList)
            {
                if (go.GameObject == other)
                    return false;
                if (go.GameObject == this)
                    return true;
            }
            return false;
        }

        public virtual Vector2 GetScreenPosition()
        {
            if (Scene2d.Active != null && Scene2d.Active.CurrentCamera != null)
            {
                // The Z value lifts the point up the screen. Example: position (200, 120, 30) with
                // the camera at (100, 50) gives (100, 40).
                return Position2D - Scene2d.Active.CurrentCamera.Position2D - new Vector2(0, Position.Z);
            }
            return Position2D;
        }

        public virtual Rectangle GetVisibilityZone()
        {
            return Rectangle.Empty;
        }

        public virtual Rectangle? GetAudibilityZone()
        {
            return null;
        }

        public virtual Vector3 GetRenderPosition()
        {
            return Position;
        }

        public RenderPriorityInfo GetBasePriorityInfo()
        {
            // Priority sources are tried in falling precedence: run-time override, instance,
            // class, then the renderer's default.
            if (OverrideRenderPriority != null && !OverrideRenderPriority.IsEmpty)
            {
                return OverrideRenderPriority.GetInfo();
            }
            else if (!InstanceRenderPriority.IsEmpty)
            {
                return InstanceRenderPriority.GetInfo();
            }
            else if (!ClassRenderPriority.IsEmpty)
            {
                return ClassRenderPriority.GetInfo();
            }

            return Renderer.Singleton.PriorityManager.GetDefaultPriorityInfo();
        }

        public RenderPriorityInfo GetGamePriorityInfo()
        {
            RenderPriorityInfo priority = GetBasePriorityInfo();

            // An object inside a pit is lifted to the PitObjects priority when the layer allows
            // pit rendering, that priority is higher, and the base priority is not a background
            // one. Otherwise the base priority stands.
            if (IsInsidePit && Scene2d.Active != null && !Scene2d.Active.Playfield.GOLayer.DisablePitRendering)
            {
                RenderPriorityInfo pitPriority = Renderer.Singleton.PriorityManager.GetPriorityInfo("PitObjects");
                if (pitPriority != null && priority != null
                    && !priority.IsBackground && pitPriority.PriorityValue > priority.PriorityValue)
                {
                    return pitPriority;
                }
            }

            return priority;
        }

        public virtual float GetRenderPriority()
        {
            RenderPriorityInfo priority = GetGamePriorityInfo();
            // With no priority info, the renderer's default value is used and the object is
            // treated as foreground.
            float priorityValue = priority?.PriorityValue ?? Renderer.Singleton.PriorityManager.GetDefaultRenderPriority();
            bool backgroundObject = priority?.IsBackground ?? false;

            // In scenes with depth, foreground objects get up to half a priority step more,
            // depending on their depth ratio. Example: with priority 10 and step 1, ratio 0 gives
            // 10.5 and ratio 1 gives 10.0, so objects with a higher ratio sort lower within their
            // band.
            if (Scene != null && Scene.Is3D && !backgroundObject)
            {
                Vector3 renderPosition = GetRenderPosition();
                float depthRatio = Scene.GetRenderPositionRatio3D(renderPosition.Y);
                float step = Renderer.Singleton.PriorityManager.PriorityStep;
                return priorityValue + (0.5f - depthRatio / 2) * step;
            }

            return priorityValue;
        }

        public virtual float GetRenderFlatPriority()
        {
            RenderPriorityInfo priority = GetGamePriorityInfo();
            float priorityValue = priority?.PriorityValue ?? Renderer.Singleton.PriorityManager.GetDefaultRenderPriority();
            bool isBackground = priority?.IsBackground ?? false;

            if (Scene != null && Scene.Is3D && !isBackground)
            {
                Vector3 renderPosition = GetRenderPosition();
                float depthRatio = Scene.GetRenderPositionRatio3D(renderPosition.Y);
                float step = Renderer.Singleton.PriorityManager.PriorityStep;
                // Flat rendering sits half a step above the normal render priority of the same
                // object. Example: with priority 10 and step 1, ratio 0 gives 11.0 and ratio 1
                // gives 10.5.
                return priorityValue + (1f - depthRatio / 2) * step;
            }
            return priorityValue;
        }
        #endregion

        #region Editor methods
        public virtual void RenderEditor()
        {
        }

        public virtual Rectangle GetCollisionZone()
        {
            return Rectangle.Empty;
        }

        public virtual void RenderEditorTexture(Renderer renderer)
        {
        }

        public virtual Rectangle GetSelectionZone()
        {
            return Rectangle.Empty;
        }

        public virtual string GetEditorTexture()
        {
            return "";
        }

        public virtual object GetEditorProperty(string prop)
        {
            return null;
        }
        #endregion
        public virtual void PostCollision(RigidBody contact)
        {
        }

        #region combat methods
        public virtual void ProcessAttackBoxCollisionsDetected(GameObject2d victim, List<int> vulnerabilityBoxIndexes)
        {
        }

        public virtual void ProcessVulnerabilityBoxCollisionsDetected(DamageInfo dmg, List<int> vulnerabilityBoxIndexes)
        {
        }

        public virtual bool ApplyAttackDirect(Vector3 position, DamageInfo dmg, int vulnerabilityBoxIndex)
        {
            return false;
        }

        public virtual AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
        {
            // An ignored attack gets the shared Unaffected result. Otherwise a new result for this
            // object and the damage is created.
            if (ShouldIgnoreAttack(dmg))
            {
                return AttackResult.Unaffected;
            }
            return new AttackResult(this, dmg);
        }

        protected virtual bool ShouldIgnoreAttack(DamageInfo dmg)
        {
            // Ignore damage if damageInfo is invalid or if attack has different owner and current game object has already been hit by it and doesn't support multiple hits
            if (dmg == null || !dmg.IsValid)
                return true;

            HitEvent hitEvent;
            // An existing entry decides by its own IgnoreHit flag. With no entry, an attacker
            // whose CanHitNewVictim is false cannot hit this object for the first time; an
            // attacker that has already hit it is not blocked by this rule.
            if (_hitsProcessed.TryGetValue(dmg.AttackID, out hitEvent) && hitEvent.IgnoreHit)
                return true;
            else if (hitEvent == null && dmg.Owner != null && !dmg.Owner.CanHitNewVictim)
                return true;

            return false;
        }

        protected void AddHitToProcessed(DamageInfo dmg)
        {
            // Attack ID 0 is never recorded, so the bookkeeping in ShouldIgnoreAttack never blocks
            // such attacks.
            if (dmg == null || dmg.AttackID == 0)
                return;

            if (dmg.MultiHitCount > 0 || dmg.MultiHitInfinite)
            {
                HitEvent hitEvent;
                // On the first hit, a MultiHitEvent is stored with MultiHitCount minus one further
                // hits, at least 1, or -1 when infinite. Example: a count of 3 stores 2 further
                // hits, and a count of 1 stores 1.
                if (_hitsProcessed.TryGetValue(dmg.AttackID, out hitEvent))
                {
                    MultiHitEvent multiHitEvent = hitEvent as MultiHitEvent;
                    // A repeat hit uses up one remaining hit, unless infinite, and restarts the
                    // delay timer. Once the count reaches zero, the entry stays unchanged.
                    if (multiHitEvent != null && (multiHitEvent.MultiHitInfinite || multiHitEvent.MultiHitQuantity > 0))
                    {
                        if (!multiHitEvent.MultiHitInfinite)
                            multiHitEvent.MultiHitQuantity--;

                        multiHitEvent.MultiHitTimer = dmg.MultiHitDelay;
                    }
                }
                else _hitsProcessed.Add(dmg.AttackID, new MultiHitEvent(dmg.MultiHitInfinite, dmg.MultiHitInfinite ? -1 : Math.Max(dmg.MultiHitCount - 1, 1), dmg.MultiHitDelay));
            }
            else
            {
                if (!_hitsProcessed.ContainsKey(dmg.AttackID))
                {
                    // Single-hit attacks store the shared HitEvent.Default. A repeated AttackID
                    // leaves the existing entry in place.
                    _hitsProcessed.Add(dmg.AttackID, HitEvent.Default);
                }
            }
        }

        public virtual void JustSpawned()
        {
            // A new spawn computes visibility at once rather than waiting for the next
            // UpdateScreenVisibility.
            RecomputeVisibleAudibleOnScreen();
        }
        #endregion

        #region Link methods

        protected virtual Vector3 GetChildAttachmentPoint(GameObject2d child)
        {
            return Position;
        }

        public Vector3 GetChildPosition(GameObject2d child)
        {
            // The result is the attachment point, which is this object's position by default, plus
            // the child's own LinkAttachmentOffset. With no child, the bare position is returned.
            if (child != null)
                return GetChildAttachmentPoint(child) + child.LinkAttachmentOffset;
            return Position;
        }

        #endregion

        #region dynamic collisionbox related methods
        public virtual int GetAttackBoxCount()
        {
            return 0;
        }

        public virtual Rectangle GetAttackBox(int index = 0, bool global = true)
        {
            return Rectangle.Empty;
        }

        public virtual Rectangle GetAttackBox(string name)
        {
            return Rectangle.Empty;
        }

        public virtual string GetAttackBoxName(int index)
        {
            return "";
        }

        public virtual DamageInfo GetAttackBoxDamageInfo(int index)
        {
            return null;
        }

        public virtual global::CalteRia.Types.Range Get3DAttackBoxDepth(int index)
        {
            return global::CalteRia.Types.Range.Zero;
        }

        public virtual CollisionFlag GetAttackBoxType(int index)
        {
            // By default every box index reports the single default type. Subclasses can override
            // either the per-index method or the default.
            return GetAttackBoxDefaultType();
        }

        public virtual CollisionFlag GetAttackBoxDefaultType()
        {
            return CollisionFlag.NONE;
        }

        public virtual int GetVulnerabilityBoxCount()
        {
            return 0;
        }

        public virtual Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            return Rectangle.Empty;
        }

        public virtual Rectangle GetVulnerabilityBox(string name = "")
        {
            return Rectangle.Empty;
        }

        public virtual string GetVulnerabilityBoxName(int index)
        {
            return "";
        }

        public virtual global::CalteRia.Types.Range Get3DVulnerabilityBoxDepth(int index)
        {
            return global::CalteRia.Types.Range.Zero;
        }

        public virtual CollisionFlag GetVulnerabilityBoxType(int index)
        {
            return GetVulnerabilityBoxDefaultType();
        }

        public virtual CollisionFlag GetVulnerabilityBoxDefaultType()
        {
            return CollisionFlag.NONE;
        }

        public virtual int GetAnchorPointCount()
        {
            return 0;
        }

        public virtual Vector2 GetAnchorPoint(int index)
        {
            return Position2D;
        }

        public virtual void OnAttackOutcome(global::CalteRia.Damage.AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
        }
        #endregion

        #region Properties
        public List<PropertyData> GetProperties(GameObjectAttributes.PropertyScope category, bool forXMLSaving)
        {
            // When forXMLSaving is true, values equal to the captured defaults are left out. When
            // it is false, every matching property is returned.
            return GetProperties(category, forXMLSaving, false);
        }

        public List<PropertyData> GetPropertiesForCopy(GameObjectAttributes.PropertyScope category)
        {
            // Copying skips the default comparison, includes only properties whose copy-paste
            // policy is Included, and returns lists as new list objects.
            return GetProperties(category, false, true);
        }

        // Returns the list of the gameobject's properties.
        public List<PropertyData> GetProperties(GameObjectAttributes.PropertyScope category, bool forXMLSaving, bool forCopyPaste)
        {
            // Outside raw data mode the list stays empty.
            List<PropertyData> properties = new List<PropertyData>();

            if (ParisContentManager.RawDataMode)
            {
                // Ensure reflection metadata is available
                InitReflectionCache(GetType());
                ReflectionCache derivedData;
                lock (reflectionCacheLock)
                {
                    // Assert our existence in the mapping table. This should never fire as it is injected above.
                    derivedData = reflectionCache[GetType()];
                }

                // This is set once before the loop and only cleared inside it. After the first
                // property with no cached default, later properties are no longer compared with
                // defaults and are all reported as modified.
                bool serializeProperty = forXMLSaving;

                // Upon actor definition save, we intentionally do not save default-valued properties. This will catch
                // cases where someone decides to change the default value for a property. Instead of the properties
                // all being saved in the actor def xml, they will use the new default that is compiled in source.
                // Default-valued properties should generally be left in the source default and not saved in actor file.
                foreach (var propertyInfo in derivedData.PropertyInfos.Where(p => (p.CopyPaste || !forCopyPaste) && (category == GameObjectAttributes.PropertyScope.All || category == p.Scope)))
                {
                    // Starts as the entry for null. It is only compared when serializeProperty
                    // holds.
                    DefaultPropertyCache defaultCache = new DefaultPropertyCache(null);

                    // Retrieve the default value
                    if (forXMLSaving)
                    {
                        // Defaults exist only after InitDefaultPropertyValues has run in editor
                        // mode.
                        if (!_defaultPropertyValues.TryGetValue(propertyInfo.Info.Name, out defaultCache))
                            serializeProperty = false;
                    }

                    // Copy/Paste policy serializes every object, even if it is default-valued
                    bool hasModified = true;

                    // Read property
                    object propVal = propertyInfo.GetValue(this);

                    // IList considered deep copy.
                    bool deepCopy = propVal is global::System.Collections.IList;

                    // Id is never compared with a default, so when saving it always counts as
                    // modified.
                    if (serializeProperty && propertyInfo.Info.Name != "Id")
                    {
                        // Check if the current value is the default value
                        int thisPropHash = Helpers.GetValueHash(propVal);
                        // Both values being null counts as default. Otherwise the hashes must
                        // match: lists and by-ref types are accepted on the hash alone, while
                        // other values also need Equals with the cached default.
                        if ((propVal == null && defaultCache.Obj == null) ||
                            (propVal != null
                            && defaultCache.Obj != null
                            && thisPropHash == defaultCache.Hash
                            && (deepCopy || propertyInfo.Info.PropertyType.IsByRef || defaultCache.Obj.Equals(propVal))))
                        {
                            hasModified = false;
                        }
                    }

                    // allow a custom ShouldSerializeXXX to mask out a value as modified
                    if (hasModified)
                    {
                        // A public property named ShouldSerialize plus the property name, such as
                        // ShouldSerializePosition, can veto saving. It must return bool, or the
                        // cast throws.
                        var shouldSerializeMethod = GetType().GetProperty("ShouldSerialize" + propertyInfo.Info.Name);
                        if (shouldSerializeMethod != null)
                        {
                            hasModified = (bool)shouldSerializeMethod.GetValue(this);
                        }
                    }

                    if (hasModified)
                    {
                        if (forCopyPaste && deepCopy)
                        {
                            // Copy by value so that we don't reference the same List object in our copy.
                            propVal = propVal.GetType().GetConstructor(new Type[] { propVal.GetType() }).Invoke(new object[] { propVal });
                        }

                        // The output keeps the name-sorted order of the cache.
                        properties.Add(new PropertyData(propertyInfo.Info.Name, propVal));
                    }
                }
            }

            return properties;
        }

        // Retrieves the object's default properties by value using reflection.
        public void InitDefaultPropertyValues(bool forceResetValues)
        {
            if (ParisContentManager.RawDataMode)
            {
                // Ensure reflection metadata is available
                InitReflectionCache(GetType());
                // Defaults are captured only in editor mode, and only once per object unless
                // forced.
                if (ContextManager.Singleton.EditorMode &&
                    (forceResetValues || _defaultPropertyValues.Count == 0))
                {
                    _defaultPropertyValues.Clear();

                    // Must reflection create the default, so that we properly get the InitialPosition
                    object defaultCreated = Activator.CreateInstance(GetType());

                    ReflectionCache derivedData;
                    lock (reflectionCacheLock)
                    {
                        // Assert our existence in the mapping table. This should never fire as it is injected above.
                        derivedData = reflectionCache[GetType()];
                    }

                    // Base scene objects take their current values as defaults. Other objects read
                    // from a freshly constructed instance of the same runtime type, which
                    // Activator.CreateInstance requires to have a public parameterless
                    // constructor.
                    foreach (var propertyInfo in derivedData.PropertyInfos)
                    {
                        object propVal = null;

                        if (IsBaseSceneObject)
                            propVal = propertyInfo.GetValue(this);
                        else
                            propVal = propertyInfo.GetValue(defaultCreated);

                        // The dictionary was cleared above, and the names come from the cache's
                        // own dictionary, so Add meets no repeated key.
                        _defaultPropertyValues.Add(propertyInfo.Info.Name, new DefaultPropertyCache(propVal));
                    }
                }
            }
        }

        private Dictionary<string, DefaultPropertyCache> _defaultPropertyValues = new Dictionary<string, DefaultPropertyCache>();
        /// <summary>
        /// This is the property list captured while base scenes load in the editor;
        /// ResetToBaseScene replays it.
        /// </summary>
        private List<PropertyData> _baseSceneProperties = null;

        public void ResetToBaseScene()
        {
            if (_baseSceneProperties != null)
            {
                InitProperties(_baseSceneProperties);
            }
        }

        public void InitProperties(List<PropertyData> propertyList)
        {
            // While base scenes load in the editor, the list is kept for ResetToBaseScene.
            // Otherwise the default cache is filled if it is empty.
            if (ContextManager.Singleton.EditorMode && Scene2d.LoadingBaseScenes)
                _baseSceneProperties = propertyList;
            // Restore default-valued properties when deserializing. In version X, actor templates had more properties
            // so this object's XML may not have them, causing incorrect defaults. In version X + 1, the actor template
            // default has been changed. We then expect to restore the default compiled in source. In the now non-default
            // cases, we have properties in XML that reset them to different values vs. default. Since we expect the
            // object XML to have all non-default properties in XML, we can restore to default values then run through
            // the code below to overwrite the properties present in object XML and hence not default.
            else
                InitDefaultPropertyValues(false);

            if (ParisContentManager.RawDataMode)
            {
                // Ensure reflection metadata is available
                InitReflectionCache(GetType());

                ReflectionCache derivedData;
                lock (reflectionCacheLock)
                {
                    // Assert our existence in the mapping table. This should never fire as it is injected above.
                    derivedData = reflectionCache[GetType()];
                }

                foreach (var prop in propertyList)
                {
                    ParisPropertyInfo propInfo;
                    // Names that are not in the cache, such as removed or renamed properties, are
                    // ignored.
                    if (derivedData.PropertyLookup.TryGetValue(prop.Name, out propInfo))
                    {
                        PropertyInfo field = propInfo.Info;
                        object propertyValue = prop.PropertyValue;
                        // Enums may arrive as names or as integers. Names are matched
                        // case-sensitively. A name that no longer parses leaves the string in
                        // place, and the conversion check below decides whether it is used.
                        if (field.PropertyType.IsEnum)
                        {
                            if (prop.PropertyValue is string)
                            {
                                try
                                {
                                    propertyValue = Enum.Parse(field.PropertyType, prop.PropertyValue.ToString(), false);
                                }
                                catch (Exception)
                                {
                                    // HACK : Disable exception throwing to behave like before, because many games 
                                    // still have old xmls saved with a modified enum.
                                }
                            }
                            else if (prop.PropertyValue is int)
                            {
                                propertyValue = Enum.ToObject(field.PropertyType, (int)prop.PropertyValue);
                            }
                        }

                        if (!field.CanWrite)
                        {
                            continue;
                        }

                        // Null values are never assigned, so a saved null leaves the current value
                        // in place.
                        if (propertyValue == null || !global::CalteRia.System.TypeConverters.Utils.CanConvert(propertyValue, field.PropertyType))
                        {
                            continue;
                        }

                        try
                        {
                            // Exceptions from the setter, including cast failures in the compiled
                            // delegate, are swallowed, and loading continues with the next
                            // property.
                            propInfo.SetValue(this, propertyValue);
                        }
                        catch (Exception)
                        {
                            // XML has NaN -> cant be parsed -> don't want to crash
                        }
                    }
                }

                // After a base scene is applied, defaults are recaptured with force, so base scene
                // objects treat their loaded values as defaults.
                if (Scene2d.LoadingBaseScenes)
                    InitDefaultPropertyValues(true);
            }
            else
            {
                // Without raw data, the object is filled from its stored binary data by the
                // read-writer registered for its runtime type. The passed list is not used in this
                // branch.
                if (_dataSize > 0)
                {
                    // GameObject2d specific content  
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(SerializedData)))
                    {
                        // Special case for loading instance data
                        object trg = this;
                        // Scope All makes the read cover class and instance properties together.
                        SerializingScope = GameObjectAttributes.PropertyScope.All;
                        BinaryReadWriter rw = BinaryContentManager.Singleton.FindReadWriterForClassType(trg.GetType());
                        rw.Read(reader, ref trg);
                    }
                }
            }
        }

        #endregion

        #region Register/Unregister
        public void Register(Guid id)
        {
            // _id is set before registering so the registry sees the requested Id. The registry
            // may return another Id through the out parameter, and that Id then becomes the
            // object's. Without a scene, the requested Id is simply kept.
            _id = id;
            if (Scene != null)
            {
                Scene.Registry.Register(this, out id);
            }
            _id = id;
        }

        public void Unregister(bool clearId = true)
        {
            // Passing clearId as false keeps the Id when moving between scenes. Passing true
            // leaves it empty until the Id getter generates a new one.
            if (Scene != null)
            {
                Scene.Registry.Unregister(this);
            }
            if (clearId)
                _id = Guid.Empty;
        }
        #endregion

        public GameObjectHandle GetHandle()
        {
            return new GameObjectHandle(this);
        }

        public GameObject2d GetChildObject(string name)
        {
            return GetChildObject(this, name);
        }

        /// <summary>
        /// The search is depth-first: each child is checked before its descendants, and the first
        /// name match is returned. The parent itself is never compared.
        /// </summary>
        public GameObject2d GetChildObject(GameObject2d parent, string name)
        {
            foreach (var child in parent.Children)
            {
                if (child.Name == name)
                    return child;
                var search = GetChildObject(child, name);
                if (search != null)
                    return search;
            }
            return null;
        }

        public virtual bool EditProperty(string propertyName, Vector2 mousePos, GameObjectHandle linkedObject)
        {
            return false;
        }

        public virtual void EditorSnapToNearest()
        {

        }

        public virtual void OnPlacedInEditor()
        {
        }

        public virtual void LogDump()
        {
        }

        public virtual void LogCrashInfo()
        {
        }
    }
}
