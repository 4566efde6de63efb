/*
 * Concrete action ID type; its string constructor assigns the ID, which resolves the named action.
 */
namespace Paris.System.Input
{
    public class InputActionID : InputActionIDBase
    {
        public InputActionID()
        {

        }

        public InputActionID(string id) : base(id)
        {

        }
    }
}
