using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia;
using CalteRia.Data;
using CalteRia.Types;

namespace Paris.Game.System
{
    /// <summary>
    /// One survival dimension: its scene, music, the levels it can be rolled at and the dimension
    /// that follows it.
    /// </summary>
    [ParisSerializable]
    public class SurvivalDimensionInfo : IEditorListItem
    {
        private const string PACKED_SUFFIX = "_Packed";

        private string _name = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }
        public int DimensionNumber { get; set; }
        /// <summary>
        /// The dimension's own scene, without its waves.
        /// </summary>
        public string BaseScenePath { get; set; } = "";
        /// <summary>
        /// True when the dimension's waves are packed into a copy of the base scene, which is then
        /// the scene loaded in game.
        /// </summary>
        public bool NeedsPacking { get; set; }
        public bool CanImportCommonWaves { get; set; }
        public bool ForegroundVisibleBeforeIntro { get; set; }
        public bool HasFinalBoss { get; set; }
        /// <summary>
        /// Survival levels at which this dimension can be rolled.
        /// </summary>
        public Range LevelsAvailable { get; set; }
        public string Music { get; set; } = "";
        public string MusicIntro { get; set; } = "";
        public string MusicAlt { get; set; } = "";
        public string MusicAltIntro { get; set; } = "";
        /// <summary>
        /// Name of the dimension that travelling deeper leads to.
        /// </summary>
        public string NextDimension { get; set; } = "";

        /// <summary>
        /// The scene loaded to play this dimension: the packed copy of the base scene, or the base
        /// scene itself when nothing is packed into it.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string PackedScenePath => NeedsPacking ? BaseScenePath + PACKED_SUFFIX : BaseScenePath;

        [XmlIgnore, Browsable(false)]
        public string ItemLabel => Name;

        /// <summary>
        /// Editor only (SurvivalDimensionList.Setup): lets the list show the entry under its name.
        /// </summary>
        public void Setup()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemLabel)));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
