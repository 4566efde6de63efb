using System.ComponentModel;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// A point placed in a scene for cutscenes and scripted moves to find by type or name (for
    /// example the spots bosses spawn their helpers at). It has no behaviour of its own.
    /// </summary>
    [DisplayName("Cutscene Node")]
    public class CutsceneNode : GameObject2d
    {
        public CutsceneNode()
        {
        }
    }
}
