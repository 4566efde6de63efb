using System;

namespace CalteRia
{
    /// <summary>
    /// GameObject attributes - an attribute defining the scope of the property it is tagging.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class GameObjectAttributes : Attribute
    {
        /// <summary>
        /// GameObject Property Scope Type.
        /// </summary>
        public enum PropertyScope
        {
            /// <summary>
            /// ParisObject uses All as the default for both the saved and the global serializing
            /// scope.
            /// </summary>
            Instance,
            Class,
            All,
        };

        public enum CopyPastePolicies
        {
            Included,
            Excluded,
        }

        private PropertyScope propertyScope;

        /// <summary>
        /// With no scope given, the property belongs to each instance.
        /// </summary>
        public GameObjectAttributes()
            : this(PropertyScope.Instance)
        {
        }

        /// <summary>
        /// Create a new GameObjectAttribute instance.
        /// </summary>
        /// <param name="l_propertyScope"></param>
        public GameObjectAttributes(PropertyScope l_propertyScope)
        {
            propertyScope = l_propertyScope;
            // The single-argument form always includes the property in copy and paste.
            CopyPastePolicy = CopyPastePolicies.Included;
        }

        public GameObjectAttributes(PropertyScope l_propertyScope, CopyPastePolicies policy)
        {
            propertyScope = l_propertyScope;
            CopyPastePolicy = policy;
        }

        public CopyPastePolicies CopyPastePolicy { get; private set; }

        /// <summary>
        /// Scope can be changed after construction, unlike CopyPastePolicy, which is fixed by the
        /// constructor.
        /// </summary>
        public PropertyScope Scope
        {
            get { return propertyScope; }
            set { propertyScope = value; }
        }
    }
}
