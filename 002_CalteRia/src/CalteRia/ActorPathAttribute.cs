using System;

namespace CalteRia
{
    /// <summary>
    /// Marks a string property that holds an actor template path: Folder is the actor folder the
    /// editor browses, and only templates of ActorType (or a subclass) are offered; a null ActorType allows any.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ActorPathAttribute : Attribute
    {
        public string Folder { get; }
        public Type ActorType { get; }

        /// <summary>
        /// Any actor template, from the actor root.
        /// </summary>
        public ActorPathAttribute()
            : this("", null)
        {
        }

        public ActorPathAttribute(string folder, Type actorType)
        {
            Folder = folder;
            ActorType = actorType;
        }
    }
}
