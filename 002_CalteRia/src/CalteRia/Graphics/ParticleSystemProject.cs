/*
 * Holds the serializable data for a particle effect: emitter instances, emitter patterns and
 * particle patterns, which ParticleSystem looks up by PatternID index. CreateEditorDefault builds
 * a starter project, and Clone copies it list by list. The Category and Description attributes
 * group and label the lists in a property grid.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using CalteRia.Types;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics {
    [ParisSerializable]
    public class ParticleSystemProject {
		/// <summary>
		/// Builds a project with one emitter instance, one named emitter pattern and one named
		/// particle pattern.
		/// </summary>
		public static ParticleSystemProject CreateEditorDefault() {
			return new ParticleSystemProject { 
				EmitterInstances = new List<ParticleEmitterInstance>() { new ParticleEmitterInstance() }, 
				EmitterPatterns = new List<ParticleEmitterPattern>() { ParticleEmitterPattern.CreateEditorDefault("Emitter Pattern A") },  
				ParticlePatterns = new List<ParticlePattern>() { ParticlePattern.CreateEditorDefault("Particle Pattern A") } 
			};
		}

		/// <summary>
		/// MemberwiseClone copies the references, so each list is then replaced by a new list of
		/// element Clone() results. Adding or removing entries in the clone leaves the original's
		/// lists unchanged. The source capacity is copied.
		/// </summary>
		public ParticleSystemProject Clone() {
			ParticleSystemProject clone = (ParticleSystemProject)MemberwiseClone();
			List<ParticleEmitterInstance> emitters = EmitterInstances;
			clone.EmitterInstances = new List<ParticleEmitterInstance>();
			clone.EmitterInstances.Clear();
			clone.EmitterInstances.Capacity = emitters.Capacity;
			for (int i = 0; i < emitters.Count; i++) {
				clone.EmitterInstances.Add(emitters[i].Clone());
			}
			List<ParticleEmitterPattern> emitterPatterns = EmitterPatterns;
			clone.EmitterPatterns = new List<ParticleEmitterPattern>();
			clone.EmitterPatterns.Clear();
			clone.EmitterPatterns.Capacity = emitterPatterns.Capacity;
			for (int i = 0; i < emitterPatterns.Count; i++) {
				clone.EmitterPatterns.Add(emitterPatterns[i].Clone());
			}
			List<ParticlePattern> particlePatterns = ParticlePatterns;
            clone.ParticlePatterns = new List<ParticlePattern>();
			clone.ParticlePatterns.Clear();
			clone.ParticlePatterns.Capacity = particlePatterns.Capacity;
			for (int i = 0; i < particlePatterns.Count; i++) {
				clone.ParticlePatterns.Add(particlePatterns[i].Clone());
			}
			return clone;
		}
		
		/// <summary>
		/// The numeric prefix controls where this category sorts among the property-grid
		/// categories.
		/// </summary>
		private const string CATEGORY_GENERAL = "1. General";

		[Category(CATEGORY_GENERAL)]
		[Description("List of emitters instances")]
		public List<ParticleEmitterInstance> EmitterInstances { get; set; } = new List<ParticleEmitterInstance>();
		[Category(CATEGORY_GENERAL)]
		[Description("List of emitter patterns")]
		public List<ParticleEmitterPattern> EmitterPatterns { get; set; } = new List<ParticleEmitterPattern>();
		[Category(CATEGORY_GENERAL)]
		[Description("List of particle patterns")]
		public List<ParticlePattern> ParticlePatterns { get; set; } = new List<ParticlePattern>();
    }
}
