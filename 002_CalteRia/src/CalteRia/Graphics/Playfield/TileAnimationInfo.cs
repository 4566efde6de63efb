/*
 * Holds editable settings for a tile animation: start tile, size, frame count and per-frame delay.
 * Each setter clamps negative values to zero. Size and FrameCount also recompute the derived
 * TilesPerRow. The Description and Browsable attributes shape how a property editor shows these
 * members.
 */
using System;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Playfield;

public class TileAnimationInfo
{
    private int tileIndex;
    private Point size;
    private int frameCount;
    private float delay;

    /// <summary>
    /// FrameCount is set here while Size is still zero, so TilesPerRow stays 0 until Size is
    /// assigned.
    /// </summary>
    public TileAnimationInfo()
    {
        FrameCount = 1;
        Delay = 0.06f;
    }

    [Description("Name of the animation")]
    public string Name { get; set; }

    [Description("Starting tile for the animation")]
    public int TileIndex { get => tileIndex; set => tileIndex = Math.Max(value, 0); }

    [Description("Size of the tile animation")]
    public Point Size { get => size; set { size = new Point(Math.Max(value.X, 0), Math.Max(value.Y, 0)); TilesPerRow = frameCount * size.X; } }

    [Description("Number of frames in the tile animation")]
    public int FrameCount { get => frameCount; set { frameCount = Math.Max(value, 0); TilesPerRow = frameCount * Size.X; } }

    [Description("Delay in seconds for each frame of the animation")]
    public float Delay { get => delay; set => delay = Math.Max(value, 0); }

    /// <summary>
    /// Equals FrameCount times Size.X; for example, 4 frames of width 2 give 8. It is not
    /// serialized because the two setters rebuild it on load.
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public int TilesPerRow { get; private set; }
}
