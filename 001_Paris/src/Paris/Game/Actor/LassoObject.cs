/*
 * Draws a lasso as a horizontal row of repeated tile sprites anchored to its owner's animator
 * anchor point, with a tip sprite added after the last tile when the throw misses. Reset caches
 * the tile width from the first frame of the tile animation and clears the tile count, leaving the
 * animation stopped. SetupHit or SetupMiss then work out facing and how many whole tiles fit in
 * the span, and resume the animation. Render repositions the lasso from the owner on every draw,
 * so Owner must be set before any setup or render call.
 */
using Microsoft.Xna.Framework;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using System;
using CalteRia;

namespace Paris.Game.Actor
{
    public class LassoObject : AnimatedGameObject
    {
        public RoadkillRodney Owner { get; set; }

        public AnimationID LassoTileAnim { get; set; } = new AnimationID("LassoTile");
        public AnimationID LassoTipAnim { get; set; } = new AnimationID("LassoTipTile");

        private int _tileCount = 0;
        private int _spriteWidth = 0;
        private bool _isMiss = false;

        public override void Init()
        {
            base.Init();

            // Reset and Render resolve these IDs through GetAnimID, so both get this object's
            // Animator as their source here first.
            LassoTileAnim.Source = Animator;
            LassoTipAnim.Source = Animator;
        }

        public override void Reset()
        {
            base.Reset();

            Animator.CurrentAnimationID = LassoTileAnim.GetAnimID();
            // Falls back to 0 when there is no current animation, which makes both setup methods
            // leave the tile count at 0 so nothing is drawn.
            _spriteWidth = Animator.CurrentAnimation?.Frames[0].Rect.Width ?? 0;
            _tileCount = 0;

            // The lasso stays stopped until SetupHit or SetupMiss resumes it.
            StopAnimation();
        }

        public override void Render()
        {
            if (!ShouldRenderAnimator || !Visible) return;

            UpdatePosition();
            float depth = GetRenderPriority();
            for (int i = 0; i < _tileCount; i++)
            {
                // Each tile is shifted by i tile widths along X, scaled by HorizontalValue; with a
                // width of 16 the tile at i = 3 sits 48 units from the anchor.
                Animator.Render(Animator.Position2D + Vector2.UnitX * i * _spriteWidth * (float)HorizontalValue,
                    depth,
                    Animator.CurrentAnimationID,
                    Animator.CurrentFrameID,
                    Animator.CurrentAnimationTextureID,
                    HorizontalFlipped,
                    false,
                    Animator.AnimColor);
            }

            if (_isMiss)
            {
                // The tip goes right after the last tile, at _tileCount tile widths, and reuses
                // the current frame id.
                Animator.Render(Animator.Position2D + Vector2.UnitX * _tileCount * _spriteWidth * (float)HorizontalValue,
                    depth,
                    LassoTipAnim.GetAnimID(),
                    Animator.CurrentFrameID,
                    Animator.CurrentAnimationTextureID,
                    HorizontalFlipped,
                    false,
                    Animator.AnimColor);
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            Owner = null;
        }

        private void UpdatePosition()
        {
            Vector2 anchorPoint = Owner.Animator.GetAnchorPoint();
            Position = Owner.Position + anchorPoint.To3D().InvertFacing(Owner.IsFacingRight);
            Position = Position.WithY(Position.Y - 0.001f);
        }

        public void SetupHit(Character victim)
        {
            Scene = Owner.Scene;
            UpdatePosition();
            float distance = victim.Position.X - Position.X;
            HorizontalFlipped = distance < 0;
            // The cast to int happens before the integer division, so partial tiles are dropped: a
            // distance of -70 with width 16 gives 70 / 16 = 4 tiles, flipped to the left.
            if (_spriteWidth > 0) _tileCount = (int)Math.Abs(distance) / _spriteWidth;
            _isMiss = false;

            Animator.Resume();
        }

        public void SetupMiss(float length)
        {
            Scene = Owner.Scene;
            UpdatePosition();
            HorizontalFlipped = length < 0;
            // The sign of length picks the direction, and its magnitude sets the tile count in the
            // same way as a hit.
            if (_spriteWidth > 0) _tileCount = (int)Math.Abs(length) / _spriteWidth;
            _isMiss = true;

            Animator.Resume();
        }
    }
}
