/*
 * Thin static wrapper that returns a fresh Guid from Guid.NewGuid.
 */
using System;

using Microsoft.Xna.Framework;

namespace CalteRia
{
    public class GuidHelper
    {
        public static Guid NewGuid()
        {
            return Guid.NewGuid();
        }
    }
}
