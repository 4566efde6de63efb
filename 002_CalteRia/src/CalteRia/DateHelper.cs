/*
 * Time utilities that format a seconds count as colon-separated fields, ask an NTP server for the
 * current UTC time, cache that result as a local date refetched once per day, and measure how long
 * the process has run. GetNistTime is the caching front end to GetNetworkTime and keeps its state
 * in three static fields.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Microsoft.Xna.Framework;


namespace CalteRia
{
    public class DateHelper
    {
		public static string ConvertFloatToTimeString(float time, TimeFormat format = TimeFormat.Default, string digitFormat = "{0:00}")
		{
			string timeString = "";
			// Each selected field takes what the larger fields left over; e.g. 3725.4 with Hours,
			// Minutes and Seconds gives hours 1, minutes 2 and seconds ceil(5.4)=6, so "01:02:06".
			// Without Hours the minutes do not wrap, giving "62:06".
			if ((format & TimeFormat.Hours) != 0)
			{
				int hours = (int)(time/3600);
				timeString = string.Format(digitFormat, hours);
				time -= hours*3600;
			}
			if ((format & TimeFormat.Minutes) != 0)
			{
				if (timeString.Length > 0)
					timeString += ":";
				int minutes = (int)(time/60);
				timeString += string.Format(digitFormat, minutes);
				time -= minutes*60;
			}
			if ((format & TimeFormat.Seconds) != 0)
			{
				if (timeString.Length > 0)
					timeString += ":";
				int seconds = ((int)Math.Ceiling(time))%60;
				timeString += string.Format(digitFormat, seconds);
			}
        
			return timeString;
		}
		
        public static DateTime GetNetworkTime()
        {
            byte[] ntpData = new byte[48];
            ntpData[0] = 0x1B; //LeapIndicator = 0 (no warning), VersionNum = 3 (IPv4 only), Mode = 3 (Client Mode)

            IPAddress[] addresses = Dns.GetHostEntry("pool.ntp.org").AddressList;

            IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            socket.SendTimeout = 5000;
            socket.ReceiveTimeout = 5000;
            socket.Connect(ipEndPoint);
            socket.Send(ntpData);
            socket.Receive(ntpData);
            socket.Dispose();

            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            const byte serverReplyTime = 40;

            //Get the seconds part (big-endian)
            ulong intPart = (ulong)ntpData[serverReplyTime] << 24 | (ulong)ntpData[serverReplyTime + 1] << 16 | (ulong)ntpData[serverReplyTime + 2] << 8 | ntpData[serverReplyTime + 3];

            //Get the seconds fraction (big-endian)
            ulong fractPart = (ulong)ntpData[serverReplyTime + 4] << 24 | (ulong)ntpData[serverReplyTime + 5] << 16 | (ulong)ntpData[serverReplyTime + 6] << 8 | ntpData[serverReplyTime + 7];

            // The fraction is scaled by 2^32, so e.g. a fractPart of 0x80000000 adds 500 ms, while
            // intPart counts whole seconds.
            ulong milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            //**UTC** time
            DateTime networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);

            return networkDateTime;
        }


        private static DateTime ms_currentDate = DateTime.UtcNow;
        /// <summary>
        /// Holds Environment.TickCount at the last refresh and measures how far time has moved
        /// since ms_currentDate was set.
        /// </summary>
        private static int ms_timeElapsedSinceLastDateUpdate = 0;
        private static bool ms_fetchedNistTime = false;

        public static DateTime GetNistTime()
        {
            // after midnight or so, we need to call nist server again
            int elapsedTime = Environment.TickCount - ms_timeElapsedSinceLastDateUpdate;

            // A refresh happens only when the cached date plus the elapsed ticks falls on a
            // different day; the returned value itself is not advanced by the elapsed time.
            if ((ms_currentDate + TimeSpan.FromMilliseconds(elapsedTime)).Day != ms_currentDate.Day)
            {
                ms_currentDate = DateTime.UtcNow;
                ms_timeElapsedSinceLastDateUpdate = Environment.TickCount;
                ms_fetchedNistTime = false;
            }

            if (!ms_fetchedNistTime)
            {
                for (int i = 0; i < 3; ++i)
                {
                    try
                    {
                        ms_timeElapsedSinceLastDateUpdate = Environment.TickCount;
                        // The flag is set before the request, so if all three attempts fail, the
                        // cached date is kept and no new attempt is made until the next day change
                        // resets the flag.
                        ms_fetchedNistTime = true;

                        DateTime d = DateHelper.GetNetworkTime();
                        TimeZone zone = TimeZone.CurrentTimeZone;
                        TimeSpan offset = zone.GetUtcOffset(DateTime.Now);
                        // The UTC network time is shifted by the local UTC offset, so the cached
                        // value is local time.
                        ms_currentDate = d.Add(offset);           // we are GMT, so we need to add our offset to GMT

                        break; // if we fetch, break loop
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                }
            }

            return ms_currentDate;
        }

        // returns execution time in seconds
        public static float GetRunningTime()
        {
            DateTime processStartTime = global::System.Diagnostics.Process.GetCurrentProcess().StartTime;

            // Both times are local, so the difference is the number of seconds since the process
            // started.
            return (float)(DateTime.Now - processStartTime).TotalSeconds;
        }

        public static string GetRunningTimeStamp()
        {
            // N3 gives three decimals with culture group separators, e.g. 12.3456 becomes
            // "[12.346] ".
            return "[" + GetRunningTime().ToString("N3") + "] ";
        }
    }
}
