using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Done once the cutscene has played for CutsceneTime seconds (its player's Time), whatever
    /// ran before; a blocking one holds the following actions until then.
    /// </summary>
    [DisplayName("Wait Cutscene Time")]
    public class WaitCutsceneTimeCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        private float _cutsceneTime;

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        [Category("Specific")]
        public float CutsceneTime
        {
            get => _cutsceneTime;
            set { _cutsceneTime = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Wait until cutscene time {CutsceneTime}";

        public override bool IsDone => CutscenePlayer == null || CutscenePlayer.Time >= CutsceneTime;

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            CutsceneTime = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(CutsceneTime);
        }
    }
}
