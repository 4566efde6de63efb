/*
 * Holds one summon option for a boss: the HP ratio that enables it, a cooldown range, whether it
 * spawns only once, and the group to spawn.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Scene;
using CalteRia;

using CalteRia.Types;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace Paris.Game.Actor;

public class BossSummonInfo
{
    [DescriptionAttribute("HP ratio required for this spawn option, between 0 and 1.")]
    public float HPRatio { get; set; } = 1;

    /// <summary>
    /// Hidden from the property grid. Editors use the two bounds below, which are not serialized,
    /// so only this range is saved.
    /// </summary>
    [BrowsableAttribute(false)]
    [DescriptionAttribute("Cooldown in seconds before another summon can be summoned.")]
    public Range SpawnCooldown { get; set; } = new Range(8, 12);

    [DescriptionAttribute("Cooldown in seconds before another summon can be summoned. (Min value)")]
    [XmlIgnore]
    public float SpawnCooldownLower { get => SpawnCooldown.Min; set => SpawnCooldown = SpawnCooldown.WithMin(value); }

    [DescriptionAttribute("Cooldown in seconds before another summon can be summoned. (Max value)")]
    [XmlIgnore]
    public float SpawnCooldownUpper { get => SpawnCooldown.Max; set => SpawnCooldown = SpawnCooldown.WithMax(value); }

    [DescriptionAttribute("Spawn group exactly once. (Defaults to true)")]
    public bool SummonOnce { get; set; } = true;

    [DescriptionAttribute("Spawn group to spawn.")]
    public GroupID SpawnGroup { get; set; } = new GroupID();
}
