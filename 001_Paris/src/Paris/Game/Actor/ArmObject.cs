/*
 * Draws an extendable arm as a claw tip followed by a row of repeated tile sprites that trail back
 * toward the owner. Reset measures the tile width from the tile animation's first frame. Update
 * turns a requested length into a whole number of tiles and places the tip that many tiles out
 * from the owner's anchor point. Render then draws those tiles behind the tip. Start must run with
 * Owner set before Update, because UpdatePosition reads Owner's position, facing and animator.
 */
namespace Paris.Game.Actor;

using CalteRia.Graphics.Animations;
using global::System;
using Microsoft.Xna.Framework;
using CalteRia.GameObject;

public class ArmObject : AnimatedGameObject
{
    public MouserModel3 Owner { get; set; }
    public AnimationID TileAnim { get; set; } = new("Arm");
    public AnimationID TipAnimOpen { get; set; } = new("Claw");
    public AnimationID TipAnimClosed { get; set; } = new("Clawclosed");
    
    private int _tileCount;
    private int _spriteWidth;
    /// <summary>
    /// Signed through HorizontalValue, so the length follows the arm's facing.
    /// </summary>
    public float TileLength => _tileCount * _spriteWidth * HorizontalValue;

    public override void Init()
    {
        base.Init();
        TileAnim.Source = Animator;
        TipAnimOpen.Source = Animator;
        TipAnimClosed.Source = Animator;
    }

    public override void Reset()
    {
        base.Reset();

        Animator.CurrentAnimationID = TileAnim.GetAnimID();
        // Falls back to 0 when there is no current animation. Update then leaves the tile count at
        // the 0 set below, which avoids dividing by zero.
        _spriteWidth = Animator.CurrentAnimation?.Frames[0].Rect.Width ?? 0;
        Animator.CurrentAnimationID = TipAnimOpen.GetAnimID();
        _tileCount = 0;
        StopAnimation();
    }

    public override void Render()
    {
        if (!ShouldRenderAnimator || !Visible)
        { 
            return;
        }
        var priority = GetRenderPriority();
        
        for (var i = 0; i < _tileCount; i++)
        {
            // Tile i is drawn (i + 1) widths back from the tip, so the tiles fill the span between
            // the owner's anchor and the tip.
            Animator.Render(
                Animator.Position2D - Vector2.UnitX * (i + 1) * _spriteWidth * HorizontalValue,
                priority, TileAnim.GetAnimID(), 0,
                Animator.CurrentAnimationTextureID,
                HorizontalFlipped, false, Animator.AnimColor
            );
        }
        
        base.Render();
    }

    public override void Uninit()
    {
        base.Uninit();
        Owner = null;
    }

    public void Start()
    {
        HorizontalFlipped = Owner.HorizontalFlipped;
        Scene = Owner.Scene;
        Visible = true;
    }

    public void Stop()
    {
        StopAnimation();
    }

    public void Update(float length)
    {
        if (_spriteWidth > 0)
        {
            // The length is truncated before the integer division. For example, a length of -50.9
            // with 16-pixel tiles becomes 50 / 16 = 3 tiles.
            _tileCount = (int)Math.Abs(length) / _spriteWidth;
        }

        UpdatePosition();
    }

    private void UpdatePosition()
    {
        var anchorPoint = Owner.Animator.GetAnchorPoint(0, false);
        // The tip sits at the owner's anchor point, mirrored for facing, plus the full tiled
        // length along X.
        Position = Owner.Position +
                   ParisMath.InvertFacing(ParisMath.To3D(anchorPoint), Owner.IsFacingRight) +
                   Vector3.UnitX * _tileCount * _spriteWidth * HorizontalValue;
        Position = ParisMath.WithY(Position, Position.Y + 0.001f);
    }

    public void SetupHit(Character victim)
    {
        Animator.CurrentAnimationID = TipAnimClosed.GetAnimID();
    }
}
