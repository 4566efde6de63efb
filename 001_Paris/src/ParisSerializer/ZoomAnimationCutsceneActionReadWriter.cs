/*
 * Stores a ZoomAnimationCutsceneAction as the CutsceneActionReadWriter part followed by two
 * floats, Duration then Zoom. Read creates the action if obj is null.
 */
using CalteRia.Cutscenes;

namespace ParisSerializer
{
	public class ZoomAnimationCutsceneActionReadWriter : CutsceneActionReadWriter
	{
		public override string LinkedClass() { return typeof(ZoomAnimationCutsceneAction).FullName; }
		public override int VERSION { get { return -1630283947; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new ZoomAnimationCutsceneAction();
			base.Read(reader, ref obj);
			ZoomAnimationCutsceneAction zoom_animation_cutscene_action = obj as ZoomAnimationCutsceneAction;
			// Both values are four-byte floats, so reversing this pair here or in Write would
			// raise no error. A duration of 2 and a zoom of 1.5 would load as a duration of 1.5
			// and a zoom of 2.
			zoom_animation_cutscene_action.Duration = reader.ReadSingle();
			zoom_animation_cutscene_action.Zoom = reader.ReadSingle();
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			// The base part goes first, as Read expects.
			base.Write(writer, obj, writeType);
			ZoomAnimationCutsceneAction zoom_animation_cutscene_action = obj as ZoomAnimationCutsceneAction;
			writer.Write(zoom_animation_cutscene_action.Duration);
			writer.Write(zoom_animation_cutscene_action.Zoom);
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			ZoomAnimationCutsceneAction zoom_animation_cutscene_action = obj as ZoomAnimationCutsceneAction;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(ZoomAnimationCutsceneActionReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
