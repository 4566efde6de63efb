/*
 * Wraps one UGCItem in EventArgs, set once at construction.
 */
using System;

namespace CalteRia.System.UGC
{
    public class UGCItemAddEventArgs : EventArgs
    {
        public UGCItem Item { get; private set; }

        public UGCItemAddEventArgs(UGCItem item)
        {
            Item = item;
        }
    }
}
