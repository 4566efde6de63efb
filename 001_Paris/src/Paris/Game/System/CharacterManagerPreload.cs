/*
 * Runs character setup as a preload step: Preload polls every 100 ms until the attack list exists
 * and has loaded, then sets up the characters and marks itself preloaded.
 */
using Microsoft.Xna.Framework;
using System;
using System.Threading;
using CalteRia.System;

namespace Paris.Game.System
{
    public class CharacterManagerPreload : IPreloadable
    {
        bool _preloaded = false;
        public bool Preloaded { get { return _preloaded; } }
        public float Progress { get { return CharacterManager.Singleton.SetupProgress; } }

        public void Preload()
        {
            while (AttackList.Singleton == null || !AttackList.Singleton.Loaded)
                Thread.Sleep(100);

            CharacterManager.Singleton.Setup();
            _preloaded = true;
        }
    }
}
