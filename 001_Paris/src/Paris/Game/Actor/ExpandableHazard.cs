/*
 * A hazard repeated Size times in a horizontal row, Spacing pixels apart, with each copy drawn and
 * able to hit as the base hazard does. Attack boxes are multiplied by Size and shifted along X by
 * their index. The extra copies' explosions run in the Idle tick. One rectangle, recomputed by
 * ComputeSelectionBox, serves as both the selection zone and the visibility zone. It is refreshed
 * on Reset and, in the editor, whenever Size, Spacing or Position changes.
 */
using CalteRia;
using CalteRia.Graphics;
using Paris.Game.Data;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using System;
using System.ComponentModel;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Context;

namespace Paris.Game.Actor
{
    public class ExpandableHazard : Hazard
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(DefaultCategories.INSTANCE), Description("Size")]
        public virtual int Size
        {
            get => _size;
            set
            {
                // Zero or negative values become 1, so at least one copy always exists.
                _size = Math.Max(1, value);
                if (ContextManager.Singleton.EditorMode)
                    ComputeSelectionBox();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(DefaultCategories.INSTANCE), Description("Spacing")]
        public virtual int Spacing
        {
            get => _spacing;
            set
            {
                // Negative spacing becomes 0, which stacks every copy on the same spot.
                _spacing = Math.Max(0, value);
                if (ContextManager.Singleton.EditorMode)
                    ComputeSelectionBox();
            }
        }

        protected Rectangle _selectionBox;
        protected int _size = 1;
        protected int _spacing = 8;
        public override void Reset()
        {
            base.Reset();
            ComputeSelectionBox();
        }

        public override Vector3 Position
        {
            get => base.Position;
            set
            {
                base.Position = value;
                if (ContextManager.Singleton.EditorMode)
                    ComputeSelectionBox();
            }
        }
        public override int GetAttackBoxCount()
        {
            // With one base box and a Size of 3, three boxes are reported, at indices 0 to 2.
            return base.GetAttackBoxCount() * Size;
        }

        public override Rectangle GetAttackBox(int index, bool global = true)
        {
            Rectangle bbox = base.GetAttackBox(index, global);
            if (bbox.IsEmpty)
                return Rectangle.Empty;

            // Each box is shifted right by index times Spacing. With a Spacing of 8, indices 0, 1
            // and 2 move by 0, 8 and 16 pixels. Empty base boxes stay empty.
            return bbox.OffsetExt(index * Spacing, 0);
        }

        public override Rectangle GetSelectionZone()
        {
            return _selectionBox;
        }

        public override void Render()
        {
            // base.Render is not called. Every copy, including the first, draws the animator's
            // current frame at its own offset.
            for (int i = 0; i < Size; i++)
            {
                Animator.Render(ParisMath.To2D(Position) + Vector2.UnitX * i * Spacing, this.GetRenderPriority(), Animator.CurrentAnimationID, Animator.CurrentFrameID, Animator.CurrentAnimationTextureID, Animator.HorizontalFlipped, false, Animator.AnimColor);
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            if (Selected && AttackRadius > 0)
            {
                // Starting at 1 means circles are drawn only for the extra copies, each offset by
                // i times Spacing.
                for (int i = 1; i < Size; i++)
                {
                    Renderer.Singleton.DrawCircle(ParisMath.To2D(Position + Vector3.UnitX * i * Spacing + AttackRadiusOffset),
                                                AttackRadius,
                                                Color.Orange,
                                                0.0f);
                }
            }
        }

        protected void ComputeSelectionBox()
        {
            // The base zone is used as it stands when no frame is available yet.
            _selectionBox = base.GetSelectionZone();

            if (Animator == null || Animator.CurrentFrame == null || Size <= 0)
                return;

            _selectionBox = Animator.GetCurrentFrameRect();
            // For example, a frame 32 wide with a Size of 3 and a Spacing of 8 gives a width of
            // 2*8+32 = 48.
            _selectionBox.Width = (Size - 1) * Spacing + _selectionBox.Width;

            // During play, the collision manager is told that this object's bounds have changed.
            if (!ContextManager.Singleton.EditorMode && Scene2d.Active != null)
                Scene2d.Active.CollisionManager.InvalidateGameObject(this);
        }

        public override Rectangle GetVisibilityZone()
        {
            return _selectionBox;
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (HasDamageAuthority && IsVisibleOnScreen && AttackRadius > 0.0f)
                    {
                        // The exclusion list is taken from recent victims before the loop. Each
                        // new victim is recorded with a grace period, so later ticks skip it.
                        var excludeList = _recentExplosionVictimsInfo.ConvertAll<Character>(ExclusionListConverter);

                        // Starting at 1 covers only the extra copies, each exploding at its own
                        // offset centre.
                        for (int i = 1; i < Size; i++)
                        {
                            var victimList = Character.ExplodeOnCharacters(this, _currentAttack, Position + Vector3.UnitX * i * Spacing + AttackRadiusOffset, AttackRadius, AttackTargets, excludeList, _currentDamageInfo);
                            foreach (Character character in victimList)
                                _recentExplosionVictimsInfo.Add(new VictimInfo(character, CHARACTER_HIT_GRACE_PERIOD));
                        }
                    }
                    break;
            }
        }
    }
}
