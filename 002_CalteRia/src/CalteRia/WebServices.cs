/*
 * Static helpers for talking to a web server: form-encoded and multipart POSTs, text and binary
 * GETs, a GET that also returns Last-Modified, and reading a local file URL. Every request builds
 * its address as url + path with no separator added. Failures after the request object is created
 * are caught and become an empty string, null or WebServiceResponse.Empty, so callers cannot tell
 * a failure from an empty body. Encrypt derives a key and IV from the class constants with PBKDF2
 * and encrypts a UTF-16 string, and GetCode uses it on an email joined with the current UTC
 * minute.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;

namespace CalteRia
{
    /// <summary>
    /// A collection of utility functions for interacting with web servers.
    /// </summary>
    public static class WebServices
    {
        public const string URL = "http://services.studio.example/";
        private const string PASS = "PASSWORD_PLACEHOLDER";
        private const string SALT = "SALT_PLACEHOLDER";

        public static string UUID = "";

        public static bool LooksLikeAnEmail(string email)
        {
            // This only checks that '@' and '.' appear somewhere, in any order, and a null
            // argument throws NullReferenceException.
            return email.Contains("@") && email.Contains(".");
        }

        public static String Encrypt<T>(string value) where T : SymmetricAlgorithm, new()
        {
            // The key and IV come from one derived byte stream in sequence, key first and then IV,
            // and the inputs are constant, so the same value always encrypts to the same output.
            DeriveBytes rgb = new Rfc2898DeriveBytes(PASS, Encoding.Unicode.GetBytes(SALT));

            SymmetricAlgorithm algoritm = new T();

            algoritm.Mode = CipherMode.CBC;
            // Zero padding fills the last block with zero bytes: 'abc' takes under 16 bytes of
            // UTF-16 and becomes one 16-byte AES block, which Base64 writes as 24 characters.
            algoritm.Padding = PaddingMode.Zeros;

            // Sizes are in bits, so >> 3 turns them into bytes: AesManaged's default 256-bit key
            // gives 32 bytes and its 128-bit block gives a 16-byte IV.
            byte[] rgbKey = rgb.GetBytes(algoritm.KeySize >> 3);
            byte[] rgbIV = rgb.GetBytes(algoritm.BlockSize >> 3);

            ICryptoTransform transform = algoritm.CreateEncryptor(rgbKey, rgbIV);

            using (MemoryStream buffer = new MemoryStream())
            {
                using (CryptoStream stream = new CryptoStream(buffer, transform, CryptoStreamMode.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.Unicode))
                    {
                        writer.Write(value);
                    }
                }

                // The buffer is read only after the writer and CryptoStream are disposed, since
                // disposing them flushes the final padded block into it; ToArray still works on
                // the closed MemoryStream.
                return Convert.ToBase64String(buffer.ToArray());
            }
        }

        public static string GetCode(string email)
        {
            // D2 pads the UTC minute to two digits, so at minute 5 the text is the email followed
            // by "05", and the code changes every minute.
            string codeString = string.Format("{0}{1:D2}", email, TimeZoneInfo.ConvertTimeToUtc(DateTime.Now).Minute); ;

            return Encrypt<AesManaged>(codeString);
        }

        /// <summary>
        /// Issues a POST request to an httpURL given the postData
        /// and returns the result it gets back from the server.
        /// </summary>
        public static string PostRequest(string url, string path, string postData, string auth = "")
        {
            try
            {
                // Create runs inside the try here, so a malformed URL is caught, unlike in the GET
                // helpers.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url + path);
                // This sets a 15-second limit, given in milliseconds, for getting the request
                // stream and the response.
                webRequest.Timeout = 15000;
                byte[] dataSubmitted = Encoding.UTF8.GetBytes(postData);

                // A null auth throws here and is caught, which ends in an empty result.
                if (auth.Length > 0)
                    webRequest.Headers.Add("Authorization", auth);

                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be set before GetRequestStream, and it must match the UTF-8
                // byte count rather than the string length.
                webRequest.ContentLength = dataSubmitted.Length;

                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(dataSubmitted, 0, dataSubmitted.Length);
                }

                // Non-success statuses surface as a WebException from GetResponse and end in the
                // catch, which returns "".
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        public static string EncodeRequestParameters(List<KeyValuePair<string, string>> parameters)
        {
            string requestParams = "";

            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> pair in parameters)
                {
                    // Each key and value is percent-escaped, so [("a","1"),("b","x y")] yields
                    // a=1&b=x%20y, and a null list yields "". A null Value throws
                    // ArgumentNullException.
                    requestParams += (requestParams.Length > 0 ? "&" : "") + Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value);
                }
            }

            return requestParams;
        }

        public static string PostRequest(string url, string path, List<KeyValuePair<string, string>> postParameters, string auth = "")
        {
            return PostRequest(url, path, EncodeRequestParameters(postParameters), auth);
        }

        public class FileParameter
        {
            public byte[] File;
            public string Filename;
            public string ContentType;

            public FileParameter(byte[] file, string filename, string contentType = "application/octet-stream")
            {
                File = file;
                Filename = filename;
                ContentType = contentType;
            }
        }

        private static byte[] GetMultipartFormData(List<KeyValuePair<string, string>> postParameters, List<KeyValuePair<string, FileParameter>> fileParameters, string boundary)
        {
            Stream formDataStream = new MemoryStream();

            // The flag is shared by the field loop and the file loop, so CRLF goes between parts
            // but never before the first one.
            bool needsCLRF = false;

            // Fields come before files. One field (k, v) with no files and boundary B gives --B,
            // the disposition line, a blank line and v, then the footer CRLF --B-- CRLF.
            foreach (var param in postParameters)
            {
                if (needsCLRF)
                    formDataStream.Write(Encoding.UTF8.GetBytes("\r\n"), 0, Encoding.UTF8.GetByteCount("\r\n"));

                needsCLRF = true;

                string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                    boundary,
                    param.Key,
                    param.Value);

                formDataStream.Write(Encoding.UTF8.GetBytes(postData), 0, Encoding.UTF8.GetByteCount(postData));

            }

            foreach (var param in fileParameters)
            {
                if (needsCLRF)
                    formDataStream.Write(Encoding.UTF8.GetBytes("\r\n"), 0, Encoding.UTF8.GetByteCount("\r\n"));

                needsCLRF = true;

                var f = param.Value;

                // Names, filenames and content types are placed in the part headers exactly as
                // given.
                string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
                    boundary,
                    param.Key,
                    f.Filename,
                    f.ContentType);

                formDataStream.Write(Encoding.UTF8.GetBytes(header), 0, Encoding.UTF8.GetByteCount(header));

                // The file bytes are written unchanged after the header's blank line.
                formDataStream.Write(f.File, 0, f.File.Length);
            }

            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(Encoding.UTF8.GetBytes(footer), 0, Encoding.UTF8.GetByteCount(footer));

            // The stream is rewound before copying, since writing left Position at the end.
            formDataStream.Position = 0;
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }

        public static string PostFileRequest(string url, string path, List<KeyValuePair<string, string>> postParameters, List<KeyValuePair<string, FileParameter>> fileParameters, string auth = "")
        {
            try
            {
                // The N format gives 32 hex digits with no dashes, prefixed by ten dashes, so each
                // request gets a new boundary.
                string boundary = string.Format("----------{0:N}", Guid.NewGuid());

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url + path);
                webRequest.Timeout = 15000;
                // A null parameter list throws inside the try and ends in an empty result.
                byte[] dataSubmitted = GetMultipartFormData(postParameters, fileParameters, boundary);

                if (auth.Length > 0)
                    webRequest.Headers.Add("Authorization", auth);

                webRequest.Method = "POST";
                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webRequest.ContentLength = dataSubmitted.Length;

                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(dataSubmitted, 0, dataSubmitted.Length);
                }

                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Returns the contents of a file loaded from a local file url.
        /// </summary>
        public static string GetLocalFileRequest(string url, string path)
        {
            // Create and the cast run outside the try, so an http URL throws InvalidCastException
            // and a malformed URL throws too, and both reach the caller.
            FileWebRequest webRequest = (FileWebRequest)WebRequest.Create(url + path);
            webRequest.Timeout = 20000;
            webRequest.Method = "GET";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            try
            {
                FileWebResponse response = (FileWebResponse)webRequest.GetResponse();

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Issues a GET request to a url with the specified parameters
        /// and returns the result it gets back from the server. It returns
        /// the textual contents of the result. See also GetBinaryRequest.
        /// </summary>
        public static string GetRequest(string url, string path)
        {
            // Create runs outside the try, so a malformed URL throws to the caller; only failures
            // of the response become "".
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url + path);
            webRequest.Timeout = 20000;
            webRequest.Method = "GET";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            try
            {
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Issues a GET request to a url with the specified parameters
        /// and returns the result it gets back from the server. It returns
        /// the binary contents of the result as a byte array. See also GetRequest.
        /// </summary>
        public static byte[] GetBinaryRequest(string url, string path)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url + path);
            webRequest.Timeout = 20000;
            webRequest.Method = "GET";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            try
            {
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

                using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
                {
                    // ContentLength is -1 when the server sends no length, as with chunked
                    // responses, so the whole stream is copied instead.
                    if (response.ContentLength < 0)
                    {
                        using (MemoryStream buffer = new MemoryStream())
                        {
                            reader.BaseStream.CopyTo(buffer);
                            return buffer.ToArray();
                        }
                    }

                    // ReadBytes can return fewer bytes if the stream ends early.
                    return reader.ReadBytes((int)response.ContentLength);
                }
            }
            catch (Exception)
            {
            }

            // Failure gives null here, not an empty array.
            return null;
        }

        public static WebServiceResponse GetResponseForWebRequest(string url, string path)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url + path);
            webRequest.Timeout = 20000;
            webRequest.Method = "GET";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            try
            {
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    // LastModified comes from the Last-Modified header in local time and is
                    // converted to UTC here; without that header it reports the time the response
                    // arrived.
                    var lastModified = response.LastModified;
                    return new WebServiceResponse(content, lastModified.ToUniversalTime());
                }
            }
            catch (Exception)
            {
            }

            // This is returned for any failure after the request is created.
            return WebServiceResponse.Empty;
        }
    }
}
