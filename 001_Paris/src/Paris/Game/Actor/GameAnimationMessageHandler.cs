/*
 * Turns animation event messages that begin with "SpawnFX:" or "SpawnLinkFX:" into pooled effect
 * objects. A message is split on colons into the prefix, the effect name, and an optional
 * animation name, flip setting and anchor name. Each distinct message string is parsed once and
 * the result is cached. HandleMessage places the effect at the object's spawn position plus an
 * anchor offset. It sets the effect's creator and, optionally, its animation. For the link variant
 * it attaches the effect to the object, and it then applies the chosen horizontal flip.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;


namespace Paris.Game.Actor
{
    public static class GameAnimationMessageHandler
    {
        public const string SPAWN_FX_PREFIX = "SpawnFX:";
        public const string SPAWN_LINK_FX_PREFIX = "SpawnLinkFX:";
        public const string SPAWN_FX_DEFAULT_ANCHOR_NAME = "FX";

        /// <summary>
        /// A static cache keyed by the whole message string and shared by every caller. Entries are
        /// only ever added here.
        /// </summary>
        static Dictionary<string, SpawnFXMessageParseInfo> _spawnFXMessageParseCache = new Dictionary<string, SpawnFXMessageParseInfo>();

        /// <summary>
        /// Field four of a message is matched against these names, or their numbers, by
        /// Enum.TryParse.
        /// </summary>
        public enum FlipSettings
        {
            Parent = 0,
            InvertParent = 1,
            Flip = 2,
            NoFlip = 3
        }

        public class SpawnFXMessageParseInfo
        {
            public string VFXName;
            public string VFXPath;
            public string AnimationName;
            public FlipSettings FlipSetting;
            public string AnchorName;
        }

        public static SpawnFXMessageParseInfo ParseSpawnFXMessage(string messageName)
        {
            SpawnFXMessageParseInfo info;
            if (_spawnFXMessageParseCache.TryGetValue(messageName, out info))
                return info;

            // For example, "SpawnFX:Dust:Puff:InvertParent:Foot" gives VFXName "Dust", path
            // "FX\Dust", animation "Puff", flip InvertParent and anchor "Foot". "SpawnFX:Dust"
            // gives a null animation, flip Parent and anchor "Dust". The prefix check in
            // HandleMessage guarantees a second field exists.
            string[] split = messageName.Split(':');
            // VFX Name + Path
            string vfxName = split[1];
            string vfxPath = "FX\\" + vfxName;

            info = new SpawnFXMessageParseInfo();
            info.VFXName = vfxName;
            info.VFXPath = vfxPath;
            info.AnimationName = split.Length >= 3 ? split[2] : null;

            // Flip Setting
            info.FlipSetting = FlipSettings.Parent;
            FlipSettings outFlipSetting;
            // Text that does not parse leaves the flip at Parent.
            if (split.Length >= 4 && Enum.TryParse<FlipSettings>(split[3], out outFlipSetting))
                info.FlipSetting = outFlipSetting;

            // Anchor Name
            info.AnchorName = split.Length >= 5 ? split[4] : vfxName;

            _spawnFXMessageParseCache[messageName] = info;
            return info;
        }

        public static void HandleMessage(IAnimatedGameObject self, AnimatedObject2d animator, string messageName)
        {
            bool isSpawnFXMessage = messageName.StartsWith(SPAWN_FX_PREFIX);
            bool isSpawnLinkFXMessage = messageName.StartsWith(SPAWN_LINK_FX_PREFIX);
            if (!isSpawnFXMessage && !isSpawnLinkFXMessage)
                return;

            SpawnFXMessageParseInfo parseInfo = ParseSpawnFXMessage(messageName);
            if (parseInfo == null)
                return;

            GameObject2d createdGameObject = self.GameObject;
            Vector3 animationWorldPos = self.GetSpawnFXPosition(animator);
            Vector3 spawnAnchorOffset = Vector3.Zero;

            // The offset comes from the named anchor, then from the "FX" anchor, and is otherwise
            // zero. It is mirrored to match the animator's facing.
            if (!string.IsNullOrEmpty(parseInfo.AnchorName) && animator.TryGetAnchorPointByName(parseInfo.AnchorName, out Vector2 localPosition, false))
            {
                spawnAnchorOffset = ParisMath.InvertFacing(ParisMath.To3D(localPosition), !animator.HorizontalFlipped);
            }
            else if (animator.TryGetAnchorPointByName(SPAWN_FX_DEFAULT_ANCHOR_NAME, out Vector2 localRootPosition, false))
            {
                spawnAnchorOffset = ParisMath.InvertFacing(ParisMath.To3D(localRootPosition), !animator.HorizontalFlipped);
            }
            spawnAnchorOffset.Y += 0.1f;
            GameObject2d createdFX = GameObjectPoolManager.Singleton.SpawnObject(parseInfo.VFXPath, animationWorldPos + spawnAnchorOffset, false);
            // The null check after the assert still returns if the assert lets execution continue.
            Assert.Throw(createdFX != null, "Failed to spawn SpawnFX object '{0}'.", parseInfo.VFXPath);
            if (createdFX == null)
                return;
            createdFX.Creator = createdGameObject;
            if (!string.IsNullOrEmpty(parseInfo.AnimationName))
            {
                var vfxAnimator = createdFX as IAnimatedGameObject;
                if (vfxAnimator != null)
                    vfxAnimator.Animator.CurrentAnimationName = parseInfo.AnimationName;
            }

            if (isSpawnLinkFXMessage)
            {
                // A linked effect follows the object, keeping the same anchor offset it was
                // spawned with.
                createdFX.LinkType = self.GetSpawnFXLinkType(animator);
                createdFX.LinkAttachmentOffset = spawnAnchorOffset;
                createdFX.Link = self.GameObject;
            }

            // Flip is taken from the object that sent the message, not from the effect.
            switch (parseInfo.FlipSetting)
            {
                case FlipSettings.Parent:
                    createdFX.HorizontalFlipped = createdGameObject.HorizontalFlipped;
                    break;

                case FlipSettings.InvertParent:
                    createdFX.HorizontalFlipped = !createdGameObject.HorizontalFlipped;
                    break;

                case FlipSettings.Flip:
                    createdFX.HorizontalFlipped = true;
                    break;

                case FlipSettings.NoFlip:
                    createdFX.HorizontalFlipped = false;
                    break;
            }
        }
    }
}
