/*
 * Wraps a GameObject2d with scene bookkeeping flags and a template string from which the object is
 * built. Setting GameObjectTemplate resolves that string in one of three ways. A name that maps to
 * a CLR type gets a fresh instance of that type. A "SceneInstance:" prefix followed by a Guid is
 * looked up in the active scene's registry, all of its properties are copied, and the copy gets a
 * new Id. Any other name is loaded as content, and its serialized bytes or properties are copied
 * onto the instance. ParisObject.SerializingScope is shared static state, so each place here that
 * changes it restores the previous value afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Paris;
using CalteRia.Context;
using CalteRia.System;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Playfield
{
    [ParisSerializable]
    public class GameObjectData
    {
        /// <summary>
        /// Template strings that start with this prefix name an object already in the active scene,
        /// by the Guid text that follows the prefix.
        /// </summary>
        public const string SCENE_INSTANCE_TEMPLATE_PREFIX = "SceneInstance:";
        [XmlIgnore]
        public bool Saveable { get; set; } = true;
        [XmlIgnore]
        public bool PoolObject { get; set; } = false;
        [XmlIgnore]
        public string SceneOwner { get; set; } = "";
        [XmlIgnore]
        public bool HasModifiedInstanceInThisScene { get; set; } = false;

        public GameObject2d GameObject { get; set; } = null;

        private string _goTemplate = "";

        public GameObjectData()
        {

        }
        /// <summary>
        /// The template is resolved first by the other constructor, and Saveable is set only after
        /// that.
        /// </summary>
        public GameObjectData(string templateName, bool saveable) : this(templateName)
        {
            Saveable = saveable;
        }
        /// <summary>
        /// The template setter runs with the serializing scope set to Class, and the caller's scope
        /// is put back afterwards.
        /// </summary>
        public GameObjectData(string templateName)
        {
            var oldScope = ParisObject.SerializingScope;
            ParisObject.SerializingScope = GameObjectAttributes.PropertyScope.Class;

            GameObjectTemplate = templateName;

            ParisObject.SerializingScope = oldScope;
        }

        /// <summary>
        /// The type's full name is recorded as the template. A new instance of the type is then
        /// assigned, replacing any instance the setter made, with Filename and ObjectType cleared.
        /// </summary>
        public GameObjectData(global::System.Type type)
        {
            this.GameObjectTemplate = type.FullName;
            this.GameObject = (GameObject2d)Activator.CreateInstance(type);
            this.GameObject.Filename = "";
            this.GameObject.ObjectType = "";
        }

        public GameObjectData(GameObject2d gameObject, bool saveable)
        {
            this.GameObject = gameObject;
            Saveable = saveable;
        }

        /// <summary>
        /// This is a shallow copy, so the clone shares the same GameObject instance as the
        /// original.
        /// </summary>
        public GameObjectData Clone()
        {
            return (GameObjectData)this.MemberwiseClone();
        }

        /// <summary>
        /// True when the object is marked for removal, or when it is a pooled object that is
        /// inactive and not held back from pool removal.
        /// </summary>
        [XmlIgnore]
        public bool ShouldBeRemoved => this.GameObject.MarkForRemove || (this.PoolObject && !this.GameObject.Active && !this.GameObject.KeepFromPoolRemoval);

        public string GameObjectTemplate
        {
            get
            {
                return _goTemplate;
            }
            set
            {
                _goTemplate = value;

                // An empty template, or a missing ContextManager, means the string is only stored
                // and GameObject is left untouched.
                if (_goTemplate.Length > 0)
                {
                    if (ContextManager.Singleton != null)
                    {
                        // A template that names a type takes the else branch. There, an instance
                        // is created only if none exists, and no properties are copied.
                        var type = global::CalteRia.System.Helper.Helpers.GetType(_goTemplate);

                        if (type == null)
                        {
                            GameObject2d refObj = null;
                            GameObjectAttributes.PropertyScope propScope = GameObjectAttributes.PropertyScope.Class;
                            bool regenGuid = false;

                            if (_goTemplate.StartsWith(SCENE_INSTANCE_TEMPLATE_PREFIX))
                            {
                                // The Guid text starts right after the 14-character prefix. The
                                // Guid constructor throws if that text is not a valid Guid.
                                string guidStr = _goTemplate.Substring(SCENE_INSTANCE_TEMPLATE_PREFIX.Length);
                                Guid guid = new Guid(guidStr);
                                refObj = Scene.Scene2d.Active.Registry.Resolve(guid);

                                // A scene instance copies every property scope, and it gets a
                                // fresh Id so the copy does not share the source object's Guid.
                                propScope = GameObjectAttributes.PropertyScope.All;
                                regenGuid = true;
                            }
                            else
                            {
                                refObj = ContextManager.Singleton.LoadContent<GameObject2d>(_goTemplate);
                            }

                            // When the reference cannot be resolved, nothing is created and any
                            // existing GameObject keeps its state.
                            if (refObj != null)
                            {
                                type = refObj.GetType();
                                // An existing GameObject is reused and overwritten with the
                                // reference's data. The lock serializes instance creation across
                                // threads.
                                if (this.GameObject == null)
                                {
                                    lock (instanceCreatorLock)
                                    {
                                        this.GameObject = (GameObject2d)Activator.CreateInstance(type);
                                    }
                                }
                                this.GameObject.Filename = _goTemplate;

                                // If the reference carries serialized bytes, they are replayed
                                // through the binary reader for the instance's type, under the
                                // scope they were saved with. Otherwise, properties of the chosen
                                // scope are copied directly.
                                if (refObj.SerializedData != null)
                                {
                                    var oldScope = ParisObject.SerializingScope;
                                    ParisObject.SerializingScope = refObj.SavedDataScope;

                                    using (BinaryReader reader = new BinaryReader(new MemoryStream(refObj.SerializedData)))
                                    {
                                        object obj = this.GameObject;
                                        var thing = BinaryContentManager.Singleton.FindReadWriterForClassType(obj.GetType());
                                        thing.Read(reader, ref obj);
                                    }

                                    ParisObject.SerializingScope = oldScope;
                                }
                                else
                                    this.GameObject.InitProperties(refObj.GetProperties(propScope, false));

                                if (regenGuid)
                                {
                                    this.GameObject.Id = Guid.NewGuid();
                                }
                            }
                        }
                        else
                        {
                           if (this.GameObject == null)
                                this.GameObject = (GameObject2d)Activator.CreateInstance(type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When writing with full scope, the template is cleared, so the written record carries no
        /// template to rebuild from on reading.
        /// </summary>
        public void BeginWrite(BinaryWriter writer)
        {
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
                this.GameObjectTemplate = "";
        }

        public override string ToString() => "GameObjectData: Obj=" + (this.GameObject?.Name ?? "null") + " Template=" + this.GameObjectTemplate;
        private static object instanceCreatorLock = new object();
    }

}
