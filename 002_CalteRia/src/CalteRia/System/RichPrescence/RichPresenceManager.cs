/*
 * Holds one lazily created instance, made on first access to Singleton. SetStatus accepts only
 * localisation IDs that begin with "rp" and returns immediately for any other ID.
 */
using CalteRia.System.Localisation;
using System;
using Microsoft.Xna.Framework;

namespace CalteRia.System.RichPrescence
{
    public class RichPresenceManager
    {
        private static RichPresenceManager _singleton = null;
        public static RichPresenceManager Singleton
        {
            get
            {
                return _singleton == null ? (_singleton = new RichPresenceManager()) : _singleton;
            }
        }
        public RichPresenceManager()
        {
            
        }
        public void SetStatus(LocID status)
        {
            if (!status.ID.StartsWith("rp"))
            {
                return;
            }
        }
    }
}
