/*
 * Reads game details published as Epic Online Services lobby attributes through
 * EpicHelper.GetLobbyParam and turns them into game values for the lobby menus. Each method is an
 * extension on LobbyInfo that checks for its attribute and the expected value type, then parses
 * it, falling back to a default when the attribute is missing or of another type. GetCharacters
 * tries the newer attribute that carries palettes first, then the older one, and otherwise returns
 * one placeholder per player. GetOnlineGamePresence yields OnlineGamePresence.Count when the
 * presence is unknown, and GetOnlineGameState turns that into an empty string.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Lobby;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Game;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.Game.System.Achievements;
using Paris.System;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Paris.Game.Menu.System
{
    /// <summary>
    /// One lobby slot: a character index, or -1 for a slot whose character is not known, plus the
    /// palette to show it in.
    /// </summary>
    public struct GameLobbyCharacter
    {
        public int CharacterIndex;
        public byte PaletteID;

        public GameLobbyCharacter(int characterIndex, byte baletteID)
        {
            CharacterIndex = characterIndex;
            PaletteID = baletteID;
        }
    }

    public static class GameLobbyHelper
    {
        /// <summary>
        /// Marker that must open the custom game attribute value; only the text after it is parsed.
        /// </summary>
        private static string CUSTOM_MODE_PREFIX = "CUSTOM|";
        public static List<GameLobbyCharacter> GetCharacters(this LobbyInfo lobby)
        {
            List<GameLobbyCharacter> characters = new List<GameLobbyCharacter>();
            // In the newer format, entries are separated by ';', and each is an internal character
            // name optionally followed by '+' and a palette number. For example, "A+3;B" gives
            // (index of A, 3) and (index of B, 0).
            var charactersAttrib = EpicHelper.GetLobbyParam(lobby.Details, "CHARACTERSELECTIONV2");
            if (charactersAttrib != null)
            {
                if (charactersAttrib.Value.Value.ValueType == AttributeType.String)
                {
                    string characterString = (string)charactersAttrib.Value.Value.AsUtf8;
                    // The literal "none" returns an empty list without trying the older attribute.
                    // An empty string still yields one entry, which is resolved like any other
                    // name.
                    if (characterString != "none")
                    {
                        string[] characterInternals = characterString.Split(';');
                        foreach (var c in characterInternals)
                        {
                            string[] split = c.Split('+');
                            int characterIndex = CharacterManager.Singleton.GetCharacterIndexByInternalName(split[0]);
                            // int.MaxValue marks a name the character manager does not know. Such
                            // slots are kept as -1 placeholders so that positions still line up
                            // with players.
                            if (characterIndex != int.MaxValue)
                            {
                                byte paletteID = 0;
                                // A missing palette, or one that does not parse as a byte (such as
                                // "300"), falls back to palette 0.
                                if (split.Length >= 2 && !byte.TryParse(split[1], out paletteID))
                                    paletteID = 0;
                                characters.Add(new GameLobbyCharacter(characterIndex, paletteID));
                            }
                            else
                            {
                                //Dummy
                                characters.Add(new GameLobbyCharacter(-1, 0));
                            }
                        }
                    }
                    return characters;
                }
            }
            // The older format holds names only and is used when the newer attribute is absent or
            // not a string; every palette is 0.
            charactersAttrib = EpicHelper.GetLobbyParam(lobby.Details, "CHARACTERSELECTION");
            if (charactersAttrib != null)
            {
                if (charactersAttrib.Value.Value.ValueType == AttributeType.String)
                {
                    string characterString = (string)charactersAttrib.Value.Value.AsUtf8;
                    if (characterString != "none")
                    {
                        string[] characterInternals = characterString.Split(';');
                        foreach (var c in characterInternals)
                        {
                            int characterIndex = CharacterManager.Singleton.GetCharacterIndexByInternalName(c);
                            if (characterIndex != int.MaxValue)
                            {
                                characters.Add(new GameLobbyCharacter(characterIndex, 0));
                            }
                            else
                            {
                                //Dummy
                                characters.Add(new GameLobbyCharacter(-1, 0));
                            }
                        }
                    }
                    return characters;
                }
            }
            //No parameter
            for (int i = 0; i < lobby.PlayerCount; i++)
            {
                // Without either attribute, the list holds one unknown placeholder for each player
                // in the lobby.
                characters.Add(new GameLobbyCharacter(-1, 0));
            }
            return characters;
        }
        public static Difficulty GetDifficulty(this LobbyInfo lobby)
        {
            // Difficulty is stored as a decimal integer string, and the parsed value is cast
            // straight to Difficulty. A missing, non-string or non-numeric value gives Normal.
            var difficultyAttrib = EpicHelper.GetLobbyParam(lobby.Details, "EXTRAINFO");
            if (difficultyAttrib != null)
            {
                if (difficultyAttrib.Value.Value.ValueType == AttributeType.String)
                {
                    if (int.TryParse((string)difficultyAttrib.Value.Value.AsUtf8, out int difficulty))
                        return (Difficulty)difficulty;
                }
            }
            return Difficulty.Normal;
        }
        public static CustomGameProfile GetCustomGameProfile(this LobbyInfo lobby)
        {
            var difficultyAttrib = EpicHelper.GetLobbyParam(lobby.Details, "CUSTOMGAME");
            if (difficultyAttrib != null)
            {
                if (difficultyAttrib.Value.Value.ValueType == AttributeType.String)
                {
                    string data = (string)difficultyAttrib.Value.Value.AsUtf8;
                    // A value without the prefix returns null, just like a missing attribute.
                    if (data.StartsWith(CUSTOM_MODE_PREFIX))
                    {
                        CustomGameProfile profile = new();
                        // For "CUSTOM|data", only "data" reaches ParseDataString.
                        profile.ParseDataString(data.Substring(CUSTOM_MODE_PREFIX.Length));
                        return profile;
                    }
                }
            }
            return null;
        }
        public static OnlineGamePresence GetOnlineGamePresence(this LobbyInfo lobby)
        {
            var attrib = EpicHelper.GetLobbyParam(lobby.Details, "ONLINEGAMEPRESENCE");
            if (attrib != null)
            {
                // Presence is stored as a 64-bit integer and cast directly to the enum.
                if (attrib.Value.Value.ValueType == AttributeType.Int64)
                {
                    OnlineGamePresence presence = (OnlineGamePresence)attrib.Value.Value.AsInt64.Value;
                    return presence;
                }
            }
            // Count stands for no known presence, and GetOnlineGameState returns an empty string
            // for it.
            return OnlineGamePresence.Count;
        }
        public static string GetOnlineGameState(this LobbyInfo lobby, OnlineGamePresence presence)
        {
            // Any value at or past Count, including the fallback from GetOnlineGamePresence, gives
            // no state text.
            if (presence >= OnlineGamePresence.Count) return "";
            switch (presence)
            {
                case OnlineGamePresence.Stage:
                    {
                        var attrib = EpicHelper.GetLobbyParam(lobby.Details, "STAGEINDEX");
                        if (attrib != null)
                        {
                            if (attrib.Value.Value.ValueType == AttributeType.Int64)
                            {
                                // The stage index selects the stage entry. An unknown index or a
                                // missing attribute breaks out of the switch to the empty string
                                // at the end.
                                StageData data = StageList.Singleton.GetStageDataByIndex((int)attrib.Value.Value.AsInt64.Value);
                                if (data != null)
                                {
                                    string output = data.EpisodeNameNumber;
                                    var completionAttrib = EpicHelper.GetLobbyParam(lobby.Details, "GAMECOMPLETION");
                                    if (completionAttrib != null)
                                    {
                                        if (completionAttrib.Value.Value.ValueType == AttributeType.Double)
                                        {
                                            // GAMECOMPLETION is a fraction that is scaled to a
                                            // truncated percentage and appended only when present
                                            // as a double. For example, 0.456 becomes " (45%)".
                                            output += string.Format(" ({0}%)", (int)(completionAttrib.Value.Value.AsDouble * 100f));
                                        }
                                    }
                                    return output;
                                }
                            }
                        }
                        break;
                    }
                case OnlineGamePresence.Arcade:
                    {
                        string text = LocManager.Singleton.GetString("mnuArcadeMode");
                        var completionAttrib = EpicHelper.GetLobbyParam(lobby.Details, "GAMECOMPLETION");
                        if (completionAttrib != null)
                        {
                            if (completionAttrib.Value.Value.ValueType == AttributeType.Double)
                            {
                                text += string.Format(" ({0}%)", (int)(completionAttrib.Value.Value.AsDouble * 100f));
                            }
                        }
                        return text;
                    }
                case OnlineGamePresence.Survival:
                    {
                        // Survival shows only the mode name, without a completion percentage.
                        string text = LocManager.Singleton.GetString("mnuSurvivalMode");
                        return text;
                    }
                default:
                    // Other presences look up a localisation key made of "mnu" followed by the
                    // enum member's name.
                    return LocManager.Singleton.GetString("mnu" + presence.ToString());
            }
            return "";
        }
    }
}
