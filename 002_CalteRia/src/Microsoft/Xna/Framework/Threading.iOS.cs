#region Using Statements
using System;
using System.Collections.Generic;
using System.Threading;

using OpenGLES;
#endregion // using statements

namespace Microsoft.Xna.Framework
{
    public static class Threading
    {
        private static int mainThreadId;
        private static int cpuCount = 1;
        private static List<Action> actions = new List<Action>();

        public static EAGLContext BackgroundContext;

        /// <summary>
        /// The static constructor records whichever thread first touches Threading: the main
        /// thread, which the CalteRia constructor sets to Type.Main before any other thread starts.
        /// </summary>
        static Threading()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
			cpuCount = Environment.ProcessorCount;
        }

		/// <summary>
        /// Checks if the calling thread is the UI thread.
        /// </summary>
        /// <returns>True of the calling thread is the UI thread.</returns>
        public static bool IsOnUIThread()
        {
            return mainThreadId == Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Checks if the calling thread is the same as the one that is executing Update(), Draw(), BeforeUpdate(), BeforeDraw(), AfterUpdate() and AfterDraw().
        /// If not, an InvalidOperationException will be thrown.
        /// </summary>
        public static void EnsureUIThread()
        {
            if (mainThreadId != Thread.CurrentThread.ManagedThreadId)
                throw new InvalidOperationException(string.Format("Operation not called on UI thread. UI thread ID = {0}. This thread ID = {1}.", mainThreadId, Thread.CurrentThread.ManagedThreadId));
        }

		/// <summary>
        /// Gets or sets the managed thread count.
        /// </summary>
		public static int ProcessorCount
		{
			get 
			{
				return cpuCount;
			}
			// Only the upper bound is clamped. Zero or negative values are stored as given, and
			// SetThreadType then returns without assigning anything.
			set 
			{
				// Allows for changing the number of threads that are managed.
				// Values above the machine's processor count are clamped to it.
				if (value > Environment.ProcessorCount)
					cpuCount = Environment.ProcessorCount;
				else
					cpuCount = value;
			}
		}

		/// <summary>
		/// Assigns a specific cores thread to a specific type of activity.
		/// Valid CPU types are:
		/// 
		///   - Main
		///   - Audio
		///   - Loading
		///   - Network
		///   - Savegame
		///   - Other
		/// </summary>
        public static void SetThreadType(Threading.Type type)
        {
			// Note: These are custom configurable values to assign specific cores 
			// to specific threads.
			int[][] table;

			int count = ProcessorCount;
			
			// Each row is indexed by the value of Type. Example: with 4 cores, Loading uses cores
			// 2 and 3. Type.Count has no row and would throw.
			if (count >= 8)
			{
				table = new int[6][]
				{
		            new[] { 0, 1 },			// Main
					new[] { 2, 3 },			// Audio
					new[] { 4, 5, 6 },		// Loading
					new[] { 7 },			// Network
					new[] { 4, 5, 6, 7 },	// Savegames
					new[] { 6, 7 },			// Other
				};
			}
			else if (count >= 4)
			{
				table = new int[6][]
				{
		            new[] { 0 },			// Main
					new[] { 1 },			// Audio
					new[] { 2, 3 },			// Loading
					new[] { 2, 3 },			// Network
					new[] { 2, 3 },			// Savegames
					new[] { 3 },			// Other
				};
			}
			else if (count >= 2)
			{
				table = new int[6][]
				{
		            new[] { 0 },			// Main
					new[] { 0, 1 },			// Audio
					new[] { 0, 1 },			// Loading
					new[] { 1 },			// Network
					new[] { 1 },			// Savegames
					new[] { 1 },			// Other
				};
			}
			else // (count == 1)
			{
				// Nothing to assign on a single processor system.
				return;
	    	}
            SetThreadProcessorAffinity(table[(int)type]);
        }

		/// <summary>
		/// Sets the affinity of the calling thread to one or more CPU (core).
		/// </summary>
		/// <param name="cpus">One or more CPU from 0 to cpu count - 1.</param>
		private static void SetThreadProcessorAffinity(params int[] cpus)
		{
		    if (cpus == null)
		        throw new ArgumentNullException("cpus");
		    if (cpus.Length == 0)
		        throw new ArgumentException("You must specify at least one CPU.", "cpus");
		        
			Int64 cpuMask = 0;
		    foreach (int cpu in cpus)
		    {
		        // Every core must be within the machine's real count, not the possibly lowered
		        // ProcessorCount.
		        if (cpu < 0 || cpu >= Environment.ProcessorCount)
		        {
		            string msg = string.Format("Invalid CPU number : {0} - Max {1}", cpu, Environment.ProcessorCount - 1);
					throw new ArgumentException(msg);
				}
				
				// Create a mask representing the CPUs available to the process
				// Assign a CPU to this process/thread
		        cpuMask |= 1L << cpu;
		    }
        }

        /// <summary>
        /// Bit 0 becomes the rightmost character. Example: 5 becomes "00000101".
        /// </summary>
        private static string GetBinaryString(byte n)
        {
            char[] b = new char[8];
            int pos = b.Length-1; // fill in from right side

            for (int i = 0; i < b.Length; i++)
            {
                if ((n & (1 << i)) != 0)
                {
                    b[pos] = '1';
                }
                else
                {
                    b[pos] = '0';
                }
                pos--;
            }
            return new string(b);
        }

		/// <summary>
		/// Execute an action on the ui thread and block till it has finished exectuting.
		/// </summary>
		/// <param name="action">The code to run synchronously on the UI thread.</param>
		public static void BlockOnUIThread(Action action)
		{
		    if (action == null)
		        throw new ArgumentNullException("action");
		    // On the main thread the action runs inline, taking the context lock only if a
		    // background context exists.
		    if (mainThreadId == Thread.CurrentThread.ManagedThreadId)
		    {
				// Make sure the GLES context is active after
				// the main thread has been blocked.
		        if (BackgroundContext != null)
		        {
		            lock (BackgroundContext)
		            {
		                action();
		            }
		        }
		        else
		            action();
		    }
		    else if (BackgroundContext == null)
		    {
		        // Without a background context the action is queued for the main thread and the
		        // caller waits until it has run.
		        using (var done = new ManualResetEventSlim(false))
		        {
		            Add(() =>
		            {
		                try
		                {
		                    action();
		                }
		                finally
		                {
		                    done.Set();
		                }
		            });
		            done.Wait();
		        }
		    }
		    else
		    {
		        // Off the main thread, the context lock serializes callers. The background context
		        // is made current before the action runs.
		        lock (BackgroundContext)
		        {
		            if (EAGLContext.CurrentContext != BackgroundContext)
		                EAGLContext.SetCurrentContext(BackgroundContext);
		            action();
		        }
		    }
		}

		/// <summary>
		/// Schedules a callback to be executed on the UI thread.
		/// </summary>
		/// <param name="action"></param>
		internal static void ScheduleOnUIThread(Action action)
		{
		    if (action == null)
		        throw new ArgumentNullException("action");
		    // On the main thread the action runs now. Otherwise it waits in the queue until the
		    // next Run.
		    if (mainThreadId == Thread.CurrentThread.ManagedThreadId)
		    {
		        action();
		    }
		    else
		        Add(action);
		}

		private static void Add(Action action)
		{
		    lock (actions)
		    {
		        actions.Add(action);
		    }
        }

		/// <summary>
		/// Called at the beginning of every frame.
		/// </summary>
		public static void Run()
		{
			EnsureUIThread();

		    // The lock is held while the actions run, so other threads adding actions block until
		    // the whole batch finishes. Actions run in the order they were added.
		    lock (actions)
		    {
		        foreach (var action in actions)
		        {
		            action();
		        }
		        actions.Clear();
		    }
		}

		internal static bool HasPendingActions
		{
		    get {
                lock(actions) {
                    return actions.Count > 0;
                }
            }
		}

		// identifies the threading purpose of each core as it exists in the processor table
		public enum Type
		{
			Main = 0,
			Audio,
			Loading,
			Network,
			Savegame,
			Other,
			/// <summary>
			/// Count is a marker for the number of values, not a valid thread type.
			/// </summary>
			Count
		}
    }
}
