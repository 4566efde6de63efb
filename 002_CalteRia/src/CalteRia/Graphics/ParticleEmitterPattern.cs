/*
 * Describes a reusable emitter pattern: a name, a start delay, looping and stop flags, and the
 * ordered list of particle instances it emits. ParticleEmitter keeps one entry for each list
 * element, matched by index. It ends each entry after a single spawn when Looping is false, and it
 * releases itself when Stopped is set.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace CalteRia.Graphics {
    [ParisSerializable]
    public class ParticleEmitterPattern {
		private const string CATEGORY_GENERAL = "1. General";
		
		[Category(CATEGORY_GENERAL)]
		[DisplayName("▲Name")]
		[Description("Name of this emitter pattern.")]
		public string Name { get; set; } = "";

		[Category(CATEGORY_GENERAL)]
		[Description("Delay before the emitter starts")]
		public float EmitterClassDelay {  get; set; } = 0f;

		[Category(CATEGORY_GENERAL)]
		[Description("Whether or not to loop the emitter")]
		public bool Looping { get; set; } = true;

		[Category(CATEGORY_GENERAL)]
		[Description("Disable this instance? (stops all instances of this pattern entirely)")]
		public bool Stopped { get; set; } = false;

		[Browsable(false)]
		public List<ParticleInstance> ParticleInstances { get; set; } = [];

		public static ParticleEmitterPattern CreateEditorDefault(string name) {
			return new ParticleEmitterPattern() {
				Name = name,
				ParticleInstances = [new ParticleInstance()],
			};
		}

		/// <summary>
		/// MemberwiseClone would share the list reference, so the list is replaced with a new one
		/// built from each element's Clone() result. Editing the copy's list then leaves the
		/// original's list unchanged.
		/// </summary>
		public ParticleEmitterPattern Clone() {
			ParticleEmitterPattern newEmitterPattern = (ParticleEmitterPattern)MemberwiseClone();

			List<ParticleInstance> clonedParticleInstances = new List<ParticleInstance>();
			foreach(ParticleInstance instance in ParticleInstances)
				clonedParticleInstances.Add(instance.Clone());

			newEmitterPattern.ParticleInstances = clonedParticleInstances;
			return newEmitterPattern;
		}
	}
}
