/*
 * Stores one waypoint: a 2D position, also exposed as separate X and Y, plus a tolerance value.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Paris;

namespace CalteRia.Gameplay;

[ParisSerializable]
public class WaypointInfo
{
    /// <summary>
    /// X and Y are excluded from XML serialization and rebuild Position through ParisMath, so
    /// Position carries the stored data.
    /// </summary>
    [XmlIgnore]
    public float X 
    {
        get => Position.X;
        set => Position = ParisMath.WithX(Position, value);
    }
    [XmlIgnore]
    public float Y 
    {
        get => Position.Y;
        set => Position = ParisMath.WithY(Position, value);
    }
    [Browsable(false)]
    public Vector2 Position {set;get;} = new Vector2();

    public float Tolerance {set;get;} = 0.0f;
}
