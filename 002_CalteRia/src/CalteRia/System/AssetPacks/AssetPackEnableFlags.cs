/*
 * Asset pack parts as flags. Default enables all three: content, sound and voice.
 */
using System;

namespace CalteRia.System.AssetPacks;

[Flags]
public enum AssetPackEnableFlags
{
	Content = 0b0001,
	Sound   = 0b0010,
	Voice   = 0b0100,
	Default = 0b0111
}
