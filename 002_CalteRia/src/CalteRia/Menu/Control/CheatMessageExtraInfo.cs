/*
 * Message payload holding an integer ID and an integer Value, both set once by the constructor.
 */
using CalteRia.Messaging;

namespace CalteRia.Menu.Control
{
    public class CheatMessageExtraInfo : MessageExtraInfo
    {
        public int ID;
        public int Value;

        public CheatMessageExtraInfo(int id, int value)
        {
            ID = id;
            Value = value;
        }
    }
}
