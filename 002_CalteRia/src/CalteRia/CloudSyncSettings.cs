/*
 * Provides an analytics client, GameAnalytics, reached through a lazily created singleton; its
 * queued GAMessage items carry string key/value data. A worker loop polls once a second until
 * content preloading finishes, calls PostUserInfo, then blocks on an AutoResetEvent and drains the
 * queue front to back through PostToGA. Uninit raises an exit flag and signals the event so the
 * loop can leave its wait. Helpers derive a device ID from a hashed MAC address and convert times
 * to Unix seconds.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.System.Helper;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CalteRia
{
    public class GAMessage
    {
        public Dictionary<string, string> MessageData = new Dictionary<string, string>();
    }
    public class GameAnalytics
    {

        //GA1
        string GA_URL = "http://api.gameanalytics.com/1";
        string GA_DATAURL = "http://data-api.gameanalytics.com";

        string _userID = "";

        private string _sVersion = "";
        private string _sessionID = GuidHelper.NewGuid().ToString();

        public const string AREA_NA = "NA";
        private Thread _gaThread;

        public const int MAX_QUEUE = 100;
        AutoResetEvent _threadGate = new AutoResetEvent(false);
        volatile bool _needExitThread = false;
        List<GAMessage> _analyticsStack = new List<GAMessage>();
        object _threadLock = new object();

        /// <summary>
        /// provides a unique ID for device.  Obnoxious to construct.
        /// </summary>
        /// <returns></returns>
        string GetUserID()
        {
            // The ID is built on the first call and cached in _userID for later calls.
            if (_userID.Length == 0)
            {
                NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface interface_ in allNetworkInterfaces)
                {
                    PhysicalAddress macAddress = interface_.GetPhysicalAddress();
                    // Only the first interface with a non-empty address is hashed, because the
                    // _userID check skips the rest once it is set.
                    if (macAddress.ToString() != "" && _userID == "")
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(macAddress.ToString());
                        SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                        // The SHA-1 digest becomes uppercase hex with BitConverter's dashes
                        // removed, giving 40 characters.
                        _userID = BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", "");
                    }
                }

            }

            return _userID;
        }

        private static GameAnalytics ms_singleton;

        public void Init()
        {

        }

        public static GameAnalytics Singleton
        {
            get
            {
                if (ms_singleton == null)
                    ms_singleton = new GameAnalytics();
                return ms_singleton;
            }
        }


        private void AnalyticsThread()
        {
            Threading.SetThreadType(Threading.Type.Other);
            while (!_needExitThread)
            {
                // Until preloading is finished the loop sleeps a second and retries, so nothing is
                // posted earlier.
                if (ContextManager.Singleton.PreloadState != ContextManager.PreloadingState.Finished)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                PostUserInfo();


                _threadGate.WaitOne();
                while (_analyticsStack.Count > 0)
                {
                    // Items are posted in queue order and removed only when PostToGA returns true,
                    // so a false result leaves the item at index 0 to be retried.
                    if (PostToGA(_analyticsStack[0]))
                    {
                        lock (_threadLock)
                        {
                            _analyticsStack.RemoveAt(0);
                        }
                    }
                }
            }
        }

        public void Uninit()
        {
            _needExitThread = true;

            _threadGate.Set();


            // Join waits up to MAX_QUEUE, that is 100, milliseconds; a thread still running after
            // that is aborted.
            if (_gaThread != null && !_gaThread.Join(MAX_QUEUE))
            {
                _gaThread.Abort();
            }
            _gaThread = null;
        }

        bool _bPostedUserInfo = false;
        public void PostUserInfo()
        {

        }

        public void PostInfo(string i_sEventID, string i_sArea)
        {
        }

        string ConvertMessageToJson(Dictionary<string, string> message)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(message);
        }

        bool PostToGA(GAMessage message)
        {
            
            // Both branches return true, so the draining loop removes each message whether or not
            // online interaction is allowed.
            if (!ParentalControl.AllowOnlineInteraction())
                return true;

            return true;
        }

        public void Render(Vector2 i_vOffset)
        {

        }
        public static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // Returns seconds, with fraction, since the Unix epoch; an input a day and a half
            // after it gives 129600. The input's Kind is not converted first.
            return (dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
