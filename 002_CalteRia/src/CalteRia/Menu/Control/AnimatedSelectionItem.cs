/*
 * Draws a selection item as one of three animations from a single animation set. Every Render
 * picks the disabled animation if AppearDisabled is set, else the selected one if the item is
 * selected, else the unselected one. StayOnAnim turns this choice off and keeps whatever animation
 * the animator already has. Tick only advances playback.
 */
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Menu.Control
{
    public class AnimatedSelectionItem : SelectionItem
    {
        int _selectedAnimID;
        int _unselectedAnimID;
        int _disabledAnimID;
        public AnimatedObject2d Animator { get; } = new AnimatedObject2d();

        /// <summary>
        /// The three IDs index animations in the set at path. The constructor stores the path but
        /// does not call Init.
        /// </summary>
        public AnimatedSelectionItem(string path, int selectedAnimID, int unselectedAnimID, int disabledAnimID)
        {
            Animator.AnimationSetPath = path;
            _selectedAnimID = selectedAnimID;
            _unselectedAnimID = unselectedAnimID;
            _disabledAnimID = disabledAnimID;
        }

        public bool StayOnAnim { get; set; }

        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);
            Animator.Tick(deltaTime);
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);

            if (!Hidden)
            {
                if (!StayOnAnim)
                {
                    int selectedAnimID = _unselectedAnimID;
                    if (AppearDisabled)
                        selectedAnimID = _disabledAnimID;
                    else if (selected)
                        selectedAnimID = _selectedAnimID;
                    // The animation is assigned only when the chosen ID changes, not on every
                    // frame.
                    if (Animator.CurrentAnimationID != selectedAnimID)
                    {
                        Animator.CurrentAnimationID = selectedAnimID;
                    }
                }
                // The animator is moved on every render, so its position follows the list position
                // pos plus the item's own offset.
                Animator.SetPosition(pos + Position2D);
                Animator.Render(renderPriority);
            }
        }

        /// <summary>
        /// Ignores pos and centered and uses the animator's frame rect, which reflects the position
        /// set by the last Render.
        /// </summary>
        public override Rectangle GetSelectionZone(Vector2 pos, bool centered)
        {
            return Animator.GetCurrentFrameRect(true);
        }
    }
}
