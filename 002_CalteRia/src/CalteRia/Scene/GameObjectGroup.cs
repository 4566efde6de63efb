using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Data;
using CalteRia.Game.Data;
using Paris.System;
using CalteRia.System;
using Paris.System.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalteRia.Scene
{
    /// <summary>
    /// A group is a grouping of game objects that have some subset of shared behaviors.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class GameObjectGroup
    {
        /// <summary>
        /// Determines the group activation method.
        /// </summary>
        public enum GroupType
        {
            None,

            /// <summary>
            /// Game objects within this group will start active before any of them become de-activated.
            /// </summary>
            Activation,

            /// <summary>
            /// Game objects with the same difficulty setting.
            /// </summary>
            Difficulty,

            /// <summary>
            /// Game objects that use the same visibility and activation settings.
            /// </summary>
            VisibilityActivation,

            /// <summary>
            /// Game objects that appear in the same game mode.
            /// </summary>
            GameMode,
        }

        public Difficulty Difficulty { get; set; } = Difficulty.Normal;

        /// <summary>
        /// Members is created here, so a newly constructed group never has a null member map.
        /// </summary>
        public GameObjectGroup()
        {
            Members = new Dictionary<Guid, GroupMembership>();
        }

        // Unique ID of the group.
        public string Name { get; set; }

        public GroupType Type { get; set; }

        [global::System.ComponentModel.Browsable(false)]
        public Dictionary<Guid, GroupMembership> Members { get; set; }

        /// <summary>
        /// Per-member data, keyed in Members by the member object's Guid; optional defaults to
        /// false.
        /// </summary>
        [Serializable]
        public class GroupMembership
        {
            public bool optional = false;

            public GroupMembership() { }

            public GroupMembership(bool optional)
            {
                this.optional = optional;
            }
        }

        /// <summary>
        /// The copy gets its own member dictionary, so adding or removing members leaves this group
        /// untouched, but both share the same GroupMembership objects.
        /// </summary>
        public GameObjectGroup Clone()
        {
            GameObjectGroup result = (GameObjectGroup)MemberwiseClone();

            result.Members = new Dictionary<Guid, GroupMembership>(this.Members);

            return result;
        }

        /// <summary>
        /// Keeps Name, Type and Difficulty but starts with no members.
        /// </summary>
        public GameObjectGroup CloneWithoutMembers()
        {
            GameObjectGroup result = (GameObjectGroup)MemberwiseClone();
            result.Members = new Dictionary<Guid, GroupMembership>();

            return result;
        }

        /// <summary>
        /// Counts only members whose Guid still resolves in the active scene, so objects gone from
        /// the scene are left out. Requires Scene2d.Active to be set.
        /// </summary>
        public int GetValidMemberCount()
        {
            int count = 0;
            foreach (var info in Members)
            {
                if (Scene2d.Active.Registry.Resolve(info.Key) != null)
                {
                    ++count;
                }
            }
            return count;
        }
    }
}
