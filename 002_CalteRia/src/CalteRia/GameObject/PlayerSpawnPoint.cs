/*
 * Marks a player spawn location. Outside the editor, a spawn without an index takes the lowest
 * PlayerIndex that no other PlayerSpawnPoint in the active scene already uses.
 */
using System.Collections.Generic;
using CalteRia.Context;
using CalteRia.Scene;

namespace CalteRia.GameObject
{
    public class PlayerSpawnPoint : GameObject2d
    {
        public int PlayerIndex { get; set; } = -1;

        public override string GetEditorTexture() => "Editor\\Objects\\Spawn";
        public override void Init()
        {
            base.Init();

            if (PlayerIndex < 0 && !ContextManager.Singleton.EditorMode)
            {
                List<GameObject2d> spawns = Scene2d.Active.GetGameObjectsOfType<PlayerSpawnPoint>();

                // Example: other spawns holding 0 and 2 make this one take 1. Spawns initialised
                // later see this value, and the loop ends because only finitely many spawns exist.
                int index = 0;
                while (PlayerIndex < 0)
                {
                    bool isValid = true;
                    foreach (PlayerSpawnPoint spawn in spawns)
                    {
                        if (spawn.PlayerIndex == index)
                        {
                            isValid = false;
                        }
                    }
                    if (isValid)
                        PlayerIndex = index;
                    else
                        index++;
                }
            }

        }
    }
}
