/*
 * Stores the sound references of a CharacterCommonInfo as fifteen consecutive BinaryContentManager
 * records, after whatever the base BinaryReadWriter writes. Read and Write visit the same
 * properties in the same sequence. The stream carries no field names, so position alone decides
 * which property each record fills. Adding, removing or reordering a property in one method but
 * not the other shifts every later record. GetDependencies extends the base list with this
 * handler's own type name.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// The sounds every character shares, stored before the fields of PlayerMutationInfo and the other
    /// character infos. Each SoundID goes through BinaryContentManager, in alphabetical order, with no
    /// scope test. CharacterCommonInfo is abstract, so the derived handler creates the object.
    /// </summary>
    public class CharacterCommonInfoReadWriter : CalteRia.BinaryReadWriter {
        
        /// <summary>
        /// The data class is named by its full type name as a string literal, so renaming or moving
        /// CharacterCommonInfo means changing this text by hand; the compiler cannot check it.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Data.CharacterCommonInfo";
        }
        
        public override int VERSION {
            get {
                return -1001025003;
            }
        }
        
        /// <summary>
        /// The base fields are consumed first, so the reader sits at the first sound record when
        /// the cast runs. This method never creates the object. If obj is still null after
        /// base.Read, the first property assignment throws NullReferenceException.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Data.CharacterCommonInfo characterCommonInfo_TypedObject = ((Paris.Game.Data.CharacterCommonInfo)(obj));
            // Each cast requires the manager to return a SoundID for this slot. A record of any
            // other type throws InvalidCastException, which leaves the reader partway through the
            // object.
            characterCommonInfo_TypedObject.ActivateTrap = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.ComboFinisherSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.FallInManholeSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.KnockDown = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.KOSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.LevelIntroSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.NinjaPowerDepletedSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.NinjaPowerPizzaPickupSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.PizzaPickupSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.RevivingSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.SpawnSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.SuperPizzaPickupSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.SushiPickupSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.TauntSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            characterCommonInfo_TypedObject.VictorySound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
        }
        
        /// <summary>
        /// writeType is only passed on to the base. After that, each sound is saved in exactly the
        /// sequence Read consumes it, one Save call per property.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Data.CharacterCommonInfo characterCommonInfo_TypedObject = ((Paris.Game.Data.CharacterCommonInfo)(obj));
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.ActivateTrap, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.ComboFinisherSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.FallInManholeSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.KnockDown, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.KOSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.LevelIntroSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.NinjaPowerDepletedSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.NinjaPowerPizzaPickupSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.PizzaPickupSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.RevivingSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.SpawnSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.SuperPizzaPickupSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.SushiPickupSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.TauntSound, null);
            CalteRia.BinaryContentManager.Singleton.Save(writer, characterCommonInfo_TypedObject.VictorySound, null);
        }
        
        /// <summary>
        /// The base list comes back with this handler's assembly-qualified name appended. The
        /// Character, Enemy and Donatello handlers below follow the same pattern, so each level of
        /// the chain adds its own entry on top of its parent's.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Data.CharacterCommonInfo characterCommonInfo_TypedObject = ((Paris.Game.Data.CharacterCommonInfo)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(CharacterCommonInfoReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
