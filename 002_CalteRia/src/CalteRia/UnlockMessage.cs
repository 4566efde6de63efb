/*
 * Carries an unlock notice for one player, an icon with two lines of text, as the extra payload of
 * a message.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.System.Localisation;
using CalteRia.Messaging;

namespace CalteRia
{
    /// <summary>
    /// Message info describing an unlock for a player: an icon and two lines of text.
    /// </summary>
    public class UnlockMessage : MessageExtraInfo
    {
        public byte PlayerNetID;
        public Texture2D Icon;
        public string Line1;
        public string Line2;

        /// <summary>
        /// Looks the integer IDs up through LocManager when the message is built, so Line1 and
        /// Line2 hold text in the language active at that moment.
        /// </summary>
        public UnlockMessage(byte i_playerNetID, 
            Texture2D i_icon, 
            int i_line1, int i_line2)
        {
            PlayerNetID = i_playerNetID;
            Icon = i_icon;
            Line1 = LocManager.Singleton.GetString(i_line1);
            Line2 = LocManager.Singleton.GetString(i_line2);
        }

        /// <summary>
        /// Stores the given text as it is, with no lookup.
        /// </summary>
        public UnlockMessage(byte i_playerNetID,
            Texture2D i_icon,
            string i_line1, string i_line2)
        {
            PlayerNetID = i_playerNetID;
            Icon = i_icon;
            Line1 = i_line1;
            Line2 = i_line2;
        }
    }
}
