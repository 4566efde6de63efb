/*
 * Lets editor properties and runtime code refer to scene groups by name. GroupID stores a group
 * name and looks it up in the active scene's groups on demand, caching the result until the name
 * changes. GroupIDCollection is a list of such ids, and GroupIDProvider supplies the active
 * scene's group names as choices and creates GroupID values from them. EOConverter is an
 * expandable-object converter that returns the base properties unchanged.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CalteRia.Game.Data;
using CalteRia.Scene;
using CalteRia.System;
using System;
using System.Collections.Generic;

namespace CalteRia.Scene
{
    /// <summary>
    /// The decorators name, as type strings, a list-collection type converter and an
    /// expandable-object attribute from editor assemblies, for property grid display.
    /// </summary>
    [TypeDecorator("System.ComponentModel.TypeConverterAttribute, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
                   "ParisEditor.Editor.TypeEditor.ListCollectionConverter`1[[CalteRia.Scene.GroupID, CalteRia]], ParisEditor")]
    [TypeDecorator("Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObjectAttribute, Xceed.Wpf.Toolkit")]
    public class GroupIDCollection : List<GroupID>
    {
        public GroupIDCollection() : base()
        {
        }

        public GroupIDCollection(GroupIDCollection other) : base(other)
        {
        }

        public GroupIDCollection(IEnumerable<GroupID> other) : base(other)
        {
        }
    }

    public class EOConverter : global::System.ComponentModel.ExpandableObjectConverter
    {
        public override global::System.ComponentModel.PropertyDescriptorCollection GetProperties(global::System.ComponentModel.ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var result = base.GetProperties(context, value, attributes);

            return result;
        }
    }

    [ParisSerializable]
    public class GroupID : global::CalteRia.System.CollectionID
    {
        public GroupID() { }
        public GroupID(string id) { ID = id; }

        private GameObjectGroup _group = null;

        /// <summary>
        /// Setting a new name drops the cached group, so the next GetGroup looks it up again.
        /// </summary>
        public override string ID
        {
            get => base.ID;
            set
            {
                _group = null;
                base.ID = value;
            }
        }

        /// <summary>
        /// Returns null for an empty id. A lookup that finds nothing leaves _group null, so it is
        /// retried on the next call.
        /// </summary>
        public GameObjectGroup GetGroup()
        {
            if (!this.IsEmpty)
            {
                if (_group == null)
                {
                    _group = Scene2d.Active.GetGroupByName(ID);
                }
                return _group;
            }
            else
                return null;
        }
    }

    public class GroupIDProvider : ICollectionIDProvider
    {
        public bool CacheList => false;

        public Type IDType => typeof(GroupID);

        public CollectionID CreateID(CollectionID source, string id)
        {
            return new GroupID(id);
        }

        /// <summary>
        /// Builds a fresh list of every group name in the active scene on each call.
        /// </summary>
        public IEnumerable<string> GetValues(CollectionID source)
        {
            var values = new List<string>();
            foreach (var gr in Scene2d.Active.Groups)
                values.Add(gr.Name);

            return values;
        }
    }
}
