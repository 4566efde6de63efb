/*
 * Holds the settings for one placement of an emitter in a particle system project: which pattern
 * it uses (by index), its spawn offset, whether it stays attached, a start delay and a cluster
 * number. ParticleEmitter.Tick reads Stopped to ask for its own release, and it adds
 * EmitterInstanceDelay to the pattern's EmitterClassDelay before it spawns anything.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics {
    [ParisSerializable]
    public class ParticleEmitterInstance {
		private const string CATEGORY_INSTANCE = "1. Instance";
		private const string CATEGORY_SPAWN = "2. Spawn";
		private const string CATEGORY_CLUSTER = "3. Cluster";

		[Category(CATEGORY_INSTANCE)]
		[DisplayName("▲Pattern")]
		[Description("Pattern associated with this emitter instance")]
		public int PatternID { get; set; }

		[Category(CATEGORY_INSTANCE)]
		[Description("Disable this instance? (stops instance entirely)")]
		public bool Stopped { get; set; } = false;

		[Category(CATEGORY_SPAWN)]
		[Description("Spawn offset from the particle system")]
		public Vector3 Offset { get; set; } = Vector3.Zero;

		[Category(CATEGORY_SPAWN)]
		[Description("Keep attached to particle system?")]
		public bool AttachToSystem { get; set; } = true;

		[Category(CATEGORY_SPAWN)]
		[Description("Delay before the emitter starts")]
		public float EmitterInstanceDelay { get; set; } = 0f;

		[Category(CATEGORY_CLUSTER)]
		[Description("Cluster ID. If non-zero, then this instance can be spawned from particles instead.")]
		public int ClusterID { get; set; } = 0;

		[XmlIgnore]
		[Browsable(false)]
		public ParticleSystemProject Project { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public string ItemLabel {
			get {
				// The interpolated string only turns the doubled braces into single ones, which
				// leaves a format with slots {0} to {3}. With a project of two patterns, PatternID
				// 1 shows that pattern's Name, while an out-of-range ID or a null Project shows
				// the number itself, such as -1.
				string fmt = $"Emitter {{0}} ({{1}}, {{2}}, {{3}})";
				return string.Format(fmt, Project != null && PatternID >= 0 && PatternID < Project.EmitterPatterns.Count ? Project.EmitterPatterns[PatternID].Name : PatternID.ToString(), Offset.X, Offset.Y, Offset.Z);
			}
		}

		public ParticleEmitterInstance Clone() {
			return (ParticleEmitterInstance)MemberwiseClone();
		}
	}
}
