/*
 * Serializes SoundSettings after the base data as four count-prefixed lists with three master
 * volumes between them: channels, music entries, the master music, sound and overall volumes,
 * sound groups, then sound entries. Channels, music, groups and sounds are encoded inline field by
 * field, while the SoundID items inside each group go through BinaryContentManager.Singleton.
 * Music and Sounds share one SoundInfo layout, so a change to it has to be made in both Read loops
 * and both Write loops. Enums are stored as Int32 and null strings as empty strings.
 */
using Microsoft.Xna.Framework.Audio;

using System.IO;
using CalteRia;
using CalteRia.System.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ParisSerializer
{
    public class SoundSettingsReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.SoundSettings";
        }

        public override int VERSION
        {
            get
            {
                return 488940840;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Created here when the caller passes null, so the lists below are filled on this
                // fresh instance.
                obj = new global::CalteRia.SoundSettings();
            }
            base.Read(reader, ref obj);
            global::CalteRia.SoundSettings myObj = (global::CalteRia.SoundSettings)obj;
            {
                // Every list in Read is appended to, not cleared, so reading into an already
                // filled SoundSettings adds to what it holds.
                int Channels_Count = reader.ReadInt32();
                for (int Channels_i = 0; Channels_i < Channels_Count; Channels_i++)
                {
                    // Channel layout: MaxSounds as Int32, Name as a length-prefixed string,
                    // PlayType as Int32, Volume as float.
                    global::CalteRia.SoundSettings.SoundChannel Channels_value = new global::CalteRia.SoundSettings.SoundChannel();
                    Channels_value.MaxSounds = reader.ReadInt32();
                    Channels_value.Name = reader.ReadString();
                    // PlayType is cast from Int32 without a range check, as are CutOffType and
                    // LoopType below.
                    Channels_value.PlayType = (global::CalteRia.Audio.SFXChannel.PlayRule)reader.ReadInt32();
                    Channels_value.Volume = reader.ReadSingle();
                    myObj.Channels.Add(Channels_value);
                }
            }
            {
                int Music_Count = reader.ReadInt32();
                for (int Music_i = 0; Music_i < Music_Count; Music_i++)
                {
                    // SoundInfo layout, shared with the Sounds loop below: Cooldown, CutOffType,
                    // IsVO, LoopType, PitchMax, PitchMin, channel names, PoolSize, SoundID,
                    // Volume; PitchMax comes before PitchMin.
                    global::CalteRia.SoundSettings.SoundInfo Music_value = new global::CalteRia.SoundSettings.SoundInfo();
                    Music_value.Cooldown = reader.ReadSingle();
                    Music_value.CutOffType = (global::CalteRia.SoundCutOffType)reader.ReadInt32();
                    Music_value.IsVO = reader.ReadBoolean();
                    Music_value.LoopType = (global::CalteRia.SoundLoopType)reader.ReadInt32();
                    Music_value.PitchMax = reader.ReadSingle();
                    Music_value.PitchMin = reader.ReadSingle();
                    // Nested count for this entry's channel names; two names, for example, are the
                    // Int32 2 followed by two strings, and then PoolSize.
                    System.Int32 Music_value_PlaybackChannels_count = reader.ReadInt32();
                    for (int Music_value_PlaybackChannels_i = 0; Music_value_PlaybackChannels_i < Music_value_PlaybackChannels_count; Music_value_PlaybackChannels_i++)
                    {
                        string Music_value_PlaybackChannels_value = reader.ReadString();
                        Music_value.PlaybackChannels.Add(Music_value_PlaybackChannels_value);
                    }
                    Music_value.PoolSize = reader.ReadInt32();
                    Music_value.SoundID = reader.ReadString();
                    Music_value.Volume = reader.ReadSingle();
                    myObj.Music.Add(Music_value);
                }
            }
            // Three floats read straight into Settings between the Music and SoundGroups lists;
            // Write places them at the same point.
            myObj.Settings.MasterMusicVolume = reader.ReadSingle();
            myObj.Settings.MasterSoundVolume = reader.ReadSingle();
            myObj.Settings.MasterVolume = reader.ReadSingle();
            {
                int SoundGroups_Count = reader.ReadInt32();
                for (int SoundGroups_i = 0; SoundGroups_i < SoundGroups_Count; SoundGroups_i++)
                {
                    global::CalteRia.SoundSettings.SoundGroupInfo SoundGroups_value = new global::CalteRia.SoundSettings.SoundGroupInfo();
                    // ChanceToPlay is an Int32 and Cooldown a float; both take four bytes, so
                    // swapping the reads would not shift the stream but would misread both values.
                    SoundGroups_value.ChanceToPlay = reader.ReadInt32();
                    SoundGroups_value.Cooldown = reader.ReadSingle();
                    SoundGroups_value.ID = reader.ReadString();
                    System.Int32 SoundGroups_value_SoundList_count = reader.ReadInt32();
                    for (int SoundGroups_value_SoundList_i = 0; SoundGroups_value_SoundList_i < SoundGroups_value_SoundList_count; SoundGroups_value_SoundList_i++)
                    {
                        // Each SoundID is decoded by the content manager, so its bytes are
                        // whatever that manager's Save wrote, and the result has to be a SoundID
                        // for the cast.
                        CalteRia.Audio.SoundID SoundGroups_value_SoundList_value = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                        SoundGroups_value.SoundList.Add(SoundGroups_value_SoundList_value);
                    }
                    myObj.SoundGroups.Add(SoundGroups_value);
                }
            }
            {
                // Same SoundInfo layout as the Music loop, appended to Sounds.
                int Sounds_Count = reader.ReadInt32();
                for (int Sounds_i = 0; Sounds_i < Sounds_Count; Sounds_i++)
                {
                    global::CalteRia.SoundSettings.SoundInfo Sounds_value = new global::CalteRia.SoundSettings.SoundInfo();
                    Sounds_value.Cooldown = reader.ReadSingle();
                    Sounds_value.CutOffType = (global::CalteRia.SoundCutOffType)reader.ReadInt32();
                    Sounds_value.IsVO = reader.ReadBoolean();
                    Sounds_value.LoopType = (global::CalteRia.SoundLoopType)reader.ReadInt32();
                    Sounds_value.PitchMax = reader.ReadSingle();
                    Sounds_value.PitchMin = reader.ReadSingle();
                    System.Int32 Sounds_value_PlaybackChannels_count = reader.ReadInt32();
                    for (int Sounds_value_PlaybackChannels_i = 0; Sounds_value_PlaybackChannels_i < Sounds_value_PlaybackChannels_count; Sounds_value_PlaybackChannels_i++)
                    {
                        string Sounds_value_PlaybackChannels_value = reader.ReadString();
                        Sounds_value.PlaybackChannels.Add(Sounds_value_PlaybackChannels_value);
                    }
                    Sounds_value.PoolSize = reader.ReadInt32();
                    Sounds_value.SoundID = reader.ReadString();
                    Sounds_value.Volume = reader.ReadSingle();
                    myObj.Sounds.Add(Sounds_value);
                }
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.SoundSettings myObj = (global::CalteRia.SoundSettings)obj;
            // Each list is preceded by its count so Read knows how many elements to consume; an
            // empty list writes just an Int32 0.
            writer.Write(myObj.Channels.Count);
            for (int i = 0; i < myObj.Channels.Count; i++)
            {
                writer.Write(myObj.Channels[i].MaxSounds);
                writer.Write(myObj.Channels[i].Name == null ? "" : myObj.Channels[i].Name);
                writer.Write((int)myObj.Channels[i].PlayType);
                writer.Write(myObj.Channels[i].Volume);
            }
            writer.Write(myObj.Music.Count);
            for (int i = 0; i < myObj.Music.Count; i++)
            {
                writer.Write(myObj.Music[i].Cooldown);
                writer.Write((int)myObj.Music[i].CutOffType);
                writer.Write(myObj.Music[i].IsVO);
                writer.Write((int)myObj.Music[i].LoopType);
                writer.Write(myObj.Music[i].PitchMax);
                writer.Write(myObj.Music[i].PitchMin);
                // Channel-name count first, then the names, matching the nested loop in Read.
                writer.Write(myObj.Music[i].PlaybackChannels.Count);
                for (int j = 0; j < myObj.Music[i].PlaybackChannels.Count; j++)
                {
                    // A null channel name is written as "" and reads back as an empty entry, so
                    // the list keeps its length.
                    writer.Write(myObj.Music[i].PlaybackChannels[j] == null ? "" : myObj.Music[i].PlaybackChannels[j]);
                }
                writer.Write(myObj.Music[i].PoolSize);
                writer.Write(myObj.Music[i].SoundID == null ? "" : myObj.Music[i].SoundID);
                writer.Write(myObj.Music[i].Volume);
            }
            // Written between Music and SoundGroups, where Read expects them.
            writer.Write(myObj.Settings.MasterMusicVolume);
            writer.Write(myObj.Settings.MasterSoundVolume);
            writer.Write(myObj.Settings.MasterVolume);
            writer.Write(myObj.SoundGroups.Count);
            for (int i = 0; i < myObj.SoundGroups.Count; i++)
            {
                writer.Write(myObj.SoundGroups[i].ChanceToPlay);
                writer.Write(myObj.SoundGroups[i].Cooldown);
                writer.Write(myObj.SoundGroups[i].ID == null ? "" : myObj.SoundGroups[i].ID);
                writer.Write(myObj.SoundGroups[i].SoundList.Count);
                for (int j = 0; j < myObj.SoundGroups[i].SoundList.Count; j++)
                {
                    // Each SoundID in a group is handed to the content manager, matching its Read
                    // call.
                    CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.SoundGroups[i].SoundList[j]);
                }
            }
            // Sounds repeats the Music layout field for field.
            writer.Write(myObj.Sounds.Count);
            for (int i = 0; i < myObj.Sounds.Count; i++)
            {
                writer.Write(myObj.Sounds[i].Cooldown);
                writer.Write((int)myObj.Sounds[i].CutOffType);
                writer.Write(myObj.Sounds[i].IsVO);
                writer.Write((int)myObj.Sounds[i].LoopType);
                writer.Write(myObj.Sounds[i].PitchMax);
                writer.Write(myObj.Sounds[i].PitchMin);
                writer.Write(myObj.Sounds[i].PlaybackChannels.Count);
                for (int j = 0; j < myObj.Sounds[i].PlaybackChannels.Count; j++)
                {
                    // Null names here are also stored as "".
                    writer.Write(myObj.Sounds[i].PlaybackChannels[j] == null ? "" : myObj.Sounds[i].PlaybackChannels[j]);
                }
                writer.Write(myObj.Sounds[i].PoolSize);
                writer.Write(myObj.Sounds[i].SoundID == null ? "" : myObj.Sounds[i].SoundID);
                writer.Write(myObj.Sounds[i].Volume);
            }
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.SoundSettings myObj = (global::CalteRia.SoundSettings)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(SoundSettingsReadWriter).AssemblyQualifiedName);
            // Adds the three enum types this class stores as Int32: PlayRule, SoundCutOffType and
            // SoundLoopType.
            temp.Add(typeof(global::CalteRia.Audio.SFXChannel.PlayRule).AssemblyQualifiedName);
            temp.Add(typeof(global::CalteRia.SoundCutOffType).AssemblyQualifiedName);
            temp.Add(typeof(global::CalteRia.SoundLoopType).AssemblyQualifiedName);
            return temp;
        }
    }
}
