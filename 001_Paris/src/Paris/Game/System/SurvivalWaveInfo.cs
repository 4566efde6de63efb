using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using CalteRia;

namespace Paris.Game.System
{
    /// <summary>
    /// One survival wave: the scene holding its camera blocks and enemies, and the dimension whose
    /// scene it is packed into.
    /// </summary>
    [ParisSerializable]
    public class SurvivalWaveInfo
    {
        public string ScenePath { get; set; } = "";
        /// <summary>
        /// Name of the dimension this wave belongs to.
        /// </summary>
        public string DimensionID { get; set; } = "";
        public SurvivalWaveType WaveType { get; set; } = SurvivalWaveType.ModerateBattle;

        /// <summary>
        /// The wave's objects keep their names prefixed with the wave scene's name once packed into
        /// the dimension scene, so they can be told apart from the other waves' objects.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string NamePrefix => Path.GetFileName((ScenePath ?? "").Replace('\\', '/')) + "_";

        public override string ToString()
        {
            return ScenePath;
        }
    }
}
