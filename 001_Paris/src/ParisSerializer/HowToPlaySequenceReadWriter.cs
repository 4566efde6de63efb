/*
 * Serialises a Paris.Game.Menu.HowToPlaySequence. The GameObject2dReadWriter base handles
 * inherited data, then this class stores the sequence's player, enemy, HP/NP and note settings.
 * Its own fields are written and read only when ParisObject.SerializingScope is Instance or All,
 * so the scope must be the same at write and read time or the reader falls out of step with the
 * stream. DisplayInputs, Events, the enemy group and the character IDs go through
 * CalteRia.BinaryContentManager.Singleton, while plain values go straight through BinaryReader and
 * BinaryWriter in one shared order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Paris;
using CalteRia;
using CalteRia.System;
using static CalteRia.GameObjectAttributes;
using Paris.Game;
using Microsoft.Xna.Framework;

namespace ParisSerializer
{
    public class HowToPlaySequenceReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.HowToPlaySequence";
        }

        public override int VERSION
        {
            get { return 751254065; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.HowToPlaySequence();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.HowToPlaySequence howToPlaySequence = (Paris.Game.Menu.HowToPlaySequence)obj;
            // Any other scope leaves these properties as the constructor or base.Read set them and
            // consumes no more bytes.
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                howToPlaySequence.ConsumedHP = reader.ReadInt32();
                howToPlaySequence.ConsumesNinjaPower = reader.ReadBoolean();
                // The localisation key comes back as a string and is wrapped in a new LocID. Write
                // stores the ID of the same property cast to CollectionID.
                howToPlaySequence.ControlsText = new CalteRia.System.Localisation.LocID(reader.ReadString());
                {
                    // Lists are stored as an Int32 count followed by that many nested records; a
                    // count of 0 reads nothing more.
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        // Each element is read through the content manager and cast to
                        // HowToPlayDisplayInput, so a record of another type throws
                        // InvalidCastException.
                        Paris.Game.Menu.HowToPlayDisplayInput obj2 = (Paris.Game.Menu.HowToPlayDisplayInput)CalteRia.BinaryContentManager.Singleton.Read(reader);
                        // Elements are added to the list as it stands; nothing here clears it
                        // first.
                        howToPlaySequence.DisplayInputs.Add(obj2);
                    }
                }
                howToPlaySequence.EnemyCanAttack = reader.ReadBoolean();
                howToPlaySequence.EnemyCanMove = reader.ReadBoolean();
                // The enemy group is a nested object read through the content manager, at the same
                // point where Write saves it.
                howToPlaySequence.EnemyGroup = (CalteRia.Scene.GroupID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                howToPlaySequence.EnemyHP = reader.ReadInt32();
                {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        // Events are read in stream order, so their list order matches the order
                        // they had when written.
                        Paris.Game.Menu.HowToPlayEvent obj2 = (Paris.Game.Menu.HowToPlayEvent)CalteRia.BinaryContentManager.Singleton.Read(reader);
                        howToPlaySequence.Events.Add(obj2);
                    }
                }
                howToPlaySequence.ExtraNoteText = new CalteRia.System.Localisation.LocID(reader.ReadString());
                howToPlaySequence.HideInArcadeMode = reader.ReadBoolean();
                howToPlaySequence.NoteTextDelay = reader.ReadSingle();
                howToPlaySequence.PlayerAlwaysHit = reader.ReadBoolean();
                howToPlaySequence.PlayerCanBeHurt = reader.ReadBoolean();
                // Character IDs, like the enemy group, are nested records rather than plain
                // integers.
                howToPlaySequence.PlayerCharacter = (Paris.Game.Data.CharacterID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                howToPlaySequence.PlayerHurtEscapeRoll = reader.ReadBoolean();
                howToPlaySequence.PlayerHurtQuickStand = reader.ReadBoolean();
                howToPlaySequence.PlayerHurtWakeUpRoll = reader.ReadBoolean();
                howToPlaySequence.PlayerMinHP = reader.ReadInt32();
                howToPlaySequence.PlayerRadicalMode = reader.ReadBoolean();
                howToPlaySequence.PlayerSecondStartingHPValue = reader.ReadInt32();
                howToPlaySequence.PlayerSecondStartingNPValue = reader.ReadInt32();
                howToPlaySequence.PlayerStartingHPEnabled = reader.ReadBoolean();
                howToPlaySequence.PlayerStartingHPValue = reader.ReadInt32();
                howToPlaySequence.PlayerStartingNPEnabled = reader.ReadBoolean();
                howToPlaySequence.PlayerStartingNPValue = reader.ReadInt32();
                howToPlaySequence.PowerLevelRequirement = reader.ReadInt32();
                howToPlaySequence.ReplenishesNinjaPower = reader.ReadBoolean();
                howToPlaySequence.RequiresFullNinjaPower = reader.ReadBoolean();
                howToPlaySequence.RestoredHPToOtherPlayer = reader.ReadInt32();
                howToPlaySequence.SecondPlayerCharacter = (Paris.Game.Data.CharacterID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // The spawn position is three floats in X, Y, Z order, 12 bytes in all.
                float pX = reader.ReadSingle();
                float pY = reader.ReadSingle();
                float pZ = reader.ReadSingle();
                howToPlaySequence.SecondPlayerSpawnPosition = new Vector3(pX, pY, pZ);
                howToPlaySequence.ShowPlayerHUD = reader.ReadBoolean();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.HowToPlaySequence howToPlaySequence = (Paris.Game.Menu.HowToPlaySequence)obj;
            // This must test the same scope condition as Read so both sides agree on whether these
            // bytes exist.
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                writer.Write(howToPlaySequence.ConsumedHP);
                writer.Write(howToPlaySequence.ConsumesNinjaPower);
                // Only the ID behind the LocID is written, through its CollectionID cast; Read
                // rebuilds a LocID from it.
                writer.Write(((CalteRia.System.CollectionID)howToPlaySequence.ControlsText).ID);
                // The count is written before the elements so Read knows how many nested records
                // to consume. For 3 inputs the stream holds 3, then three saved records.
                writer.Write(howToPlaySequence.DisplayInputs.Count);
                for (int i = 0; i < howToPlaySequence.DisplayInputs.Count; ++i)
                {
                    CalteRia.BinaryContentManager.Singleton.Save(writer, howToPlaySequence.DisplayInputs[i]);
                }
                writer.Write(howToPlaySequence.EnemyCanAttack);
                writer.Write(howToPlaySequence.EnemyCanMove);
                // Saved through the content manager so Read can pick it up with
                // BinaryContentManager.Singleton.Read at the same position.
                CalteRia.BinaryContentManager.Singleton.Save(writer, howToPlaySequence.EnemyGroup);
                writer.Write(howToPlaySequence.EnemyHP);
                writer.Write(howToPlaySequence.Events.Count);
                for (int i = 0; i < howToPlaySequence.Events.Count; ++i)
                {
                    CalteRia.BinaryContentManager.Singleton.Save(writer, howToPlaySequence.Events[i]);
                }
                writer.Write(((CalteRia.System.CollectionID)howToPlaySequence.ExtraNoteText).ID);
                writer.Write(howToPlaySequence.HideInArcadeMode);
                writer.Write(howToPlaySequence.NoteTextDelay);
                writer.Write(howToPlaySequence.PlayerAlwaysHit);
                writer.Write(howToPlaySequence.PlayerCanBeHurt);
                CalteRia.BinaryContentManager.Singleton.Save(writer, howToPlaySequence.PlayerCharacter);
                writer.Write(howToPlaySequence.PlayerHurtEscapeRoll);
                writer.Write(howToPlaySequence.PlayerHurtQuickStand);
                writer.Write(howToPlaySequence.PlayerHurtWakeUpRoll);
                writer.Write(howToPlaySequence.PlayerMinHP);
                writer.Write(howToPlaySequence.PlayerRadicalMode);
                writer.Write(howToPlaySequence.PlayerSecondStartingHPValue);
                writer.Write(howToPlaySequence.PlayerSecondStartingNPValue);
                writer.Write(howToPlaySequence.PlayerStartingHPEnabled);
                writer.Write(howToPlaySequence.PlayerStartingHPValue);
                writer.Write(howToPlaySequence.PlayerStartingNPEnabled);
                writer.Write(howToPlaySequence.PlayerStartingNPValue);
                writer.Write(howToPlaySequence.PowerLevelRequirement);
                writer.Write(howToPlaySequence.ReplenishesNinjaPower);
                writer.Write(howToPlaySequence.RequiresFullNinjaPower);
                writer.Write(howToPlaySequence.RestoredHPToOtherPlayer);
                CalteRia.BinaryContentManager.Singleton.Save(writer, howToPlaySequence.SecondPlayerCharacter);
                // The Vector3 is split into its components because BinaryWriter has no overload
                // for it.
                writer.Write(howToPlaySequence.SecondPlayerSpawnPosition.X);
                writer.Write(howToPlaySequence.SecondPlayerSpawnPosition.Y);
                writer.Write(howToPlaySequence.SecondPlayerSpawnPosition.Z);
                writer.Write(howToPlaySequence.ShowPlayerHUD);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.HowToPlaySequence howToPlaySequence = (Paris.Game.Menu.HowToPlaySequence)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            dependencyList.Add(typeof(HowToPlaySequenceReadWriter).AssemblyQualifiedName);
            // Only this read-writer's name is added; nested types saved through the content
            // manager are not listed here.
            return dependencyList;
        }
    }
}
