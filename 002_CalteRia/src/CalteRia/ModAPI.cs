/*
 * Request and response shapes for a user-generated-content service, plus CreateReqString, which
 * flattens a request into an ampersand-separated string. Dispatch is on the compile-time type
 * argument T, so a call with T as object returns an empty string even for a valid request.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;

using JsonWriter = Newtonsoft.Json.JsonTextWriter;
using JsonReader = Newtonsoft.Json.JsonTextReader;
using Serializer = Newtonsoft.Json.JsonSerializer;
using JsonSerializer = Newtonsoft.Json.JsonConvert;

namespace CalteRia
{
    public static class ModAPI
    {
        public enum CallID
        {
            Login, Query, Create, Update, Fetch, Delete
        }

        public struct UGCDetails
        {
            public int m_nPublishedFileId;
            public string m_rgchTags;
            public string m_rgchTitle;
            public string m_rgchDescription;
            public string m_rgchFileName;
            public string m_rgchCode;
            public string m_rgchUID;
            public int m_bBanned;
            public int m_bOwner;
            public int m_eVisibility;
        }

        public class UGCCreate_Req
        {
            public string m_rgchTag;
        }

        public class UGCCreate_Res
        {
            public int m_modFileID;
        }

        public class UGCFetch_Req
        {
            public int m_modFileID;
        }

        public class UGCFetch_Res
        {
            public int m_modFileID;
        }

        public class UGCUpdate_Req
        {
            public int m_modFileID;
            public string m_rgchTitle;
            public string m_rgchDescription;
            public string m_rgchFileName;
        }

        public class UGCUpdate_Res
        {
            public int m_modFileID;
            public int m_needReview;
        }

        public class UGCDel_Req
        {
            public int m_modFileID;
        }

        public class QueryRequest
        {
            public string tags;
            public int fetchType;
            public string uid;
        }

        public class QueryResult
        {
            public UGCDetails[] details;
        }

        public static string CreateReqString<T>(T prop)
        {
            StringBuilder str = new StringBuilder();
            // The branches compare typeof(T), not the runtime type of prop; any type not listed
            // yields an empty string.
            if (typeof(T) == typeof(UGCUpdate_Req))
            {
                UGCUpdate_Req req = prop as UGCUpdate_Req;
                // Ampersands inside text fields become underscores so the field count stays fixed;
                // e.g. id 42, title "A&B", a null description and file "x.bin" give
                // "42&A_B&&x.bin". The title is dereferenced directly, so it must not be null.
                str.Append(req.m_modFileID).Append("&").Append(req.m_rgchTitle.Replace('&', '_')).Append("&").Append(req.m_rgchDescription?.Replace('&', '_')).Append("&").Append(req.m_rgchFileName?.Replace('&', '_'));
            }
            else if (typeof(T) == typeof(UGCDel_Req))
            {
                var req = prop as UGCDel_Req;
                str.Append(req.m_modFileID);
            }
            else if (typeof(T) == typeof(UGCFetch_Req))
            {
                var req = prop as UGCFetch_Req;
                str.Append(req.m_modFileID);
            }
            else if (typeof(T) == typeof(UGCCreate_Req))
            {
                var req = prop as UGCCreate_Req;
                str.Append(req.m_rgchTag);
            }
            else if (typeof(T) == typeof(QueryRequest))
            {
                var req = prop as QueryRequest;
                // QueryRequest fields are appended as given, e.g. tags "maps", fetchType 2 and uid
                // "u1" give "maps&2&u1".
                str.Append(req.tags).Append("&").Append(req.fetchType).Append("&").Append(req.uid);
            }

            return str.ToString();
        }

        /// <summary>
        /// Public, writable static fields holding the content service endpoint.
        /// </summary>
        public static string _strIP = "ugc.modserver.example";
        public static int _nPort = 9506;
    }
}
