/*
 * Times nested sections with ProfilerTimer objects, each wrapping a Stopwatch that starts on
 * construction and linking itself into its parent's SubTimers to form a tree. TimeProfiler keeps
 * root timers plus a by-name list of timers; OutputInfo walks the roots, ranks names by self time,
 * then clears the lists and breaks the tree apart. Start, Stop and Add have empty bodies, and Add
 * returns null.
 */
using CalteRia.Context;
using Paris.System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CalteRia
{
    public class TimeProfiler
    {

        List<ProfilerTimer> activeTimers = new List<ProfilerTimer>();
        Dictionary<string, List<ProfilerTimer>> flatList = new Dictionary<string, List<ProfilerTimer>>();

        static TimeProfiler singleton;

        public static TimeProfiler Singleton
        {
            get
            {
                if (singleton == null)
                    singleton = new TimeProfiler();

                return singleton;

            }
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public ProfilerTimer Add(string i_name)
        {
            return null;
        }

        public void Stop(ProfilerTimer i_timer)
        {

        }

        void OutputTop()
        {
            Dictionary<string, float> values = new Dictionary<string, float>();

            foreach (var v in flatList)
            {
                float value = 0;

                // Self time is a timer's duration minus its direct children's; a 50 ms timer with
                // children of 20 and 15 ms contributes 15.
                foreach (var v1 in v.Value)
                    value += v1.Duration - v1.GetSubTimerTotal();

                values.Add(v.Key, value);


            }

            int i = 0;

            // Sorting on the negated value puts the largest totals first; at most ten names are
            // taken.
            foreach (var x in values.OrderBy(x => -x.Value).Take(10))
            {

                i++;
            }

        }

        public void OutputInfo()
        {
            if (activeTimers.Count > 0)
            {
                int totalCount = 0;
                foreach (ProfilerTimer t in activeTimers)
                {
                    totalCount += t.OutputInfo(0);
                }
                // Runs before flatList is cleared below, since it reads those lists.
                OutputTop();

                foreach (var v in flatList.Values)
                {
                    v.Clear();
                }

                flatList.Clear();

                foreach (ProfilerTimer t in activeTimers)
                {
                    t.Clear();
                }

                activeTimers.Clear();
            }
        }




    }
    public class ProfilerTimer
    {

        string name;

        Stopwatch watch = new Stopwatch();

        List<ProfilerTimer> timers = new List<ProfilerTimer>();

        ProfilerTimer baseTimer = null;


        public ProfilerTimer(string i_sName, ProfilerTimer i_baseTimer)
        {
            name = i_sName;

            watch.Start();


            // A null base makes this a root; otherwise the parent gains it as a child.
            if (i_baseTimer != null)
            {
                i_baseTimer.SubTimers.Add(this);
            }

            baseTimer = i_baseTimer;
        }


        public string Name
        {
            get { return name; }
        }

        public bool Stopped
        {
            get { return !watch.IsRunning; }
        }

        public ProfilerTimer BaseTimer
        {
            get { return baseTimer; }
        }

        public List<ProfilerTimer> SubTimers
        {
            get { return timers; }
        }

        public float Duration
        {
            // Truncated to whole milliseconds, so 12.7 ms becomes 12.
            get { return (int)watch.Elapsed.TotalMilliseconds; }
        }
        public void Stop()
        {
            watch.Stop();
        }

        public void Clear()
        {
            foreach (ProfilerTimer t in timers)
            {
                t.Clear();
            }
            timers.Clear();

            // Children are cleared recursively before the list is emptied and the parent link is
            // dropped, so the tree no longer holds references between its timers.
            baseTimer = null;
        }

        public float GetSubTimerTotal()
        {
            // Sums only direct children, not deeper descendants.
            float total = 0.0f;
            foreach (ProfilerTimer t in timers)
            {
                total += t.Duration;
            }
            return total;
        }

        public int OutputInfo(int i_level)
        {
            string append = "";
            // Builds one "\t>" indent per nesting level.
            for (int i = 0; i < i_level; ++i)
                append += "\t>";


            // Counts this timer plus all its descendants; a root with two children that each have
            // one child returns 5.
            int count = 1;
            foreach (ProfilerTimer t in timers)
            {
                count += t.OutputInfo(i_level + 1);
            }

            return count;
        }
    }
}
