/*
 * Describes a directed connection from an owning path piece to another object. The LinkType names
 * encode the source and target ends, where A and B are a path piece's two ends and WP is a
 * waypoint. Origin is fixed by the constructor, while Destination and Link are set from outside
 * and cleared by ResetEditor. A link counts as valid only when both a destination and a type are
 * set.
 */
using CalteRia;

namespace Paris.Game.Menu
{
    public class WorldMapPathLink
    {
        public enum LinkType
        {
            None,

            AtoA,
            BtoB,
            AtoB,
            BtoA,

            WPtoA,
            WPtoB,

            AtoWP,
            BtoWP
        }

        public GameObject2d Origin { get; private set; }
        public GameObject2d Destination { get; set; }

        public LinkType Link { get; set; }

        /// <summary>
        /// The owner becomes Origin for the link's whole life; ResetEditor then leaves the link
        /// with no destination and type None.
        /// </summary>
        public WorldMapPathLink(GameObject2d owner)
        {
            Origin = owner;

            ResetEditor();
        }

        public bool IsValid
        {
            get
            {
                return Destination != null && Link != LinkType.None;
            }
        }
        /// <summary>
        /// WPtoA counts as arriving at A; AtoWP and BtoWP are neither IsToA nor IsToB.
        /// </summary>
        public bool IsToA
        {
            get
            {
                return Link == LinkType.AtoA || Link == LinkType.BtoA || Link == LinkType.WPtoA;
            }
        }
        public bool IsToB
        {
            get
            {
                return Link == LinkType.AtoB || Link == LinkType.BtoB || Link == LinkType.WPtoB;
            }
        }
        /// <summary>
        /// Links that start at a waypoint are neither IsFromA nor IsFromB.
        /// </summary>
        public bool IsFromA
        {
            get
            {
                return Link == LinkType.AtoA || Link == LinkType.AtoB || Link == LinkType.AtoWP;
            }
        }
        public bool IsFromB
        {
            get
            {
                return Link == LinkType.BtoA || Link == LinkType.BtoB || Link == LinkType.BtoWP;
            }
        }

        /// <summary>
        /// Clears both references, Origin included, which no other member can set again.
        /// </summary>
        public void Uninit()
        {
            Origin      = null;
            Destination = null;
        }
        public void ResetEditor()
        {
            Destination = null;
            Link        = LinkType.None;
        }

        public override string ToString()
        {
            return string.Format("Link={0} Origin={1} Destination={2}",
                                 Link,
                                 Origin == null      ? "NULL" : Origin.Name,
                                 Destination == null ? "NULL" : Destination.Name);
        }
    }
}
