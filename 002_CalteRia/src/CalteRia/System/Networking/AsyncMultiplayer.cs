/*
 * Builds request bodies for the Steam Web API's IGameNotificationsService and holds the URL
 * formats for its calls. The request classes nest: a create or update request holds a title token
 * and a list of users, each user holds a title and a message token, and each token holds a token
 * name plus key/value variables. A session-details request holds a list of session entries, each
 * naming one session id. AsyncMultiplayer holds the endpoint formats and a single shared instance
 * reached through Singleton.
 */
using System;
using System.Collections.Generic;
using CalteRia.System.Helper;
using Newtonsoft.Json;

namespace CalteRia.System.Networking
{
    public class GameNotificationGetSessions
    {
        public UInt32 appid = 0;
        public UInt64 steamid = 0;
        /// <summary>
        /// These flags are strings holding "1" rather than bools, so a JSON serializer writes them
        /// as the string "1" and not as true.
        /// </summary>
        public string include_all_user_messages = "1";
        public string include_auth_user_message = "1";

        public GameNotificationGetSessions(UInt64 id)
        {
            steamid = id;
        }
    }
    public class GameNotificationUser
    {
        public UInt64 steamid = 0;
        public GNState state = GNState.waiting;
        public GameNotifcationToken title = new GameNotifcationToken();
        public GameNotifcationToken message = new GameNotifcationToken();

        public GameNotificationUser(UInt64 id)
        {
            steamid = id;
        }
    }
    public class GameNotificationVariable
    {
        public string key;
        public string value;
        public GameNotificationVariable(string k, string v)
        {
            key = k;
            value = v;
        }
    }
    /// <summary>
    /// The type name is spelled GameNotifcationToken and is used with that spelling everywhere
    /// below.
    /// </summary>
    public class GameNotifcationToken
    {
        public string token;
        public List<GameNotificationVariable> variables = new List<GameNotificationVariable>();
    }
    public class GameNotificationCreateSession
    {
        public string context;
        public GameNotifcationToken title = new GameNotifcationToken();
        public List<GameNotificationUser> users = new List<GameNotificationUser>();

    }
    public class GameNotificationUpdateSession
    {
        public string sessionid;
        public GameNotifcationToken title = new GameNotifcationToken();
        public List<GameNotificationUser> users = new List<GameNotificationUser>();
    }
    public class GameNotificationGetSessionInfo
    {
        /// <summary>
        /// Each entry names one session to fetch; GameNotificationGetSessionDetails collects
        /// several entries under one appid.
        /// </summary>
        public UInt64 sessionid; 
        public string include_all_user_messages = "1";
    }
    public class GameNotificationGetSessionDetails
    {
        public UInt32 appid = 0;
        public List<GameNotificationGetSessionInfo> sessions = new List<GameNotificationGetSessionInfo>();
    }


    public class AsyncMultiplayer
    {
        public const string STEAM_WEB_API = "YOUR_STEAM_WEB_API_KEY";
        /// <summary>
        /// The create and update formats take the key as {0} and the appid as {1}, while the
        /// enumerate and details formats take input_json as {0} and the key as {1}, so
        /// string.Format arguments must follow each format's own order.
        /// </summary>
        public const string STEAM_CREATE_SESSION = "https://api.steampowered.com/IGameNotificationsService/CreateSession/v0001/?key={0}&appid={1}";
        public const string STEAM_GET_SESSIONS = "https://api.steampowered.com/IGameNotificationsService/EnumerateSessionsForApp/v1/?input_json={0}&key={1}";
        public const string STEAM_GET_SESSION_DETAILS = "https://api.steampowered.com/IGameNotificationsService/GetSessionDetailsForApp/v1/?input_json={0}&key={1}";
        public const string STEAM_UPDATE_SESSION_DETAILS = "https://api.steampowered.com/IGameNotificationsService/UpdateSession/v1/?key={0}&appid={1}";
        static AsyncMultiplayer ms_singleton = null;
        /// <summary>
        /// The instance is created on the first read of Singleton and the same one is returned
        /// afterwards.
        /// </summary>
        public static AsyncMultiplayer Singleton
        {
            get
            {
                if (ms_singleton == null)
                    ms_singleton = new AsyncMultiplayer();
                return ms_singleton;
            }
        }
        public void CreateSession()
        {

        }
    }
}
