/*
 * Concrete direction action ID; the string constructor resolves the named direction action through
 * the base.
 */
using Microsoft.Xna.Framework;

namespace Paris.System.Input
{
    public class InputDirectionActionID : InputDirectionActionIDBase
    {
        public InputDirectionActionID()
        {
        }
        public InputDirectionActionID(string id) : base(id)
        {
        }
    }
}
