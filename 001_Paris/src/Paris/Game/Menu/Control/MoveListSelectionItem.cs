/*
 * A move-list menu entry that shows a move's localized name, an optional extra-info string after
 * it and a details line beneath, all from keys built out of the move name. The constructor
 * resolves the keys once; Render draws the base name, then the extras in the item's current color
 * with black outlines.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Graphics.Shaders;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;

namespace Paris.Game.Menu.Control
{
    public class MoveListSelectionItem : TextSelectionItem
    {
        private static readonly FontID FONT_MOVENAME = new FontID("NutshellNewsOutline");
        private static readonly FontID FONT_MOVEEXTRAINFO = new FontID("AverageJoe");
        private static readonly FontID FONT_MOVEDETAILS = new FontID("AverageJoe");

        private LocID _moveExtraInfo = new LocID();
        private LocID _moveDetails = new LocID();

        /// <summary>
        /// Example: "HomerunSwing" yields the name key "mnuMoveHomerunSwingName" and details key
        /// "mnuMoveHomerunSwingDetails".
        /// </summary>
        public MoveListSelectionItem(string moveName) :
            base(new LocID("mnuMove" + moveName + "Name"), 
                FONT_MOVENAME,
                GameColors.TextSelected, 
                GameColors.TextDeselected, 
                GameColors.TextDisabled, false)
        {
            // These three moves share one team-attack extra-info key instead of a per-move key.
            if(moveName == "HomerunSwing" || 
                moveName == "TubularSpin" ||
                moveName == "SandwichAttack")
            {
                _moveExtraInfo.ID = "mnuMoveTeamAttackDetail";
            }
            else
            {
                string extraInfoLocID = "mnuMove" + moveName + "ExtraInfo";
                // The per-move extra-info key is used only if the localization table has it;
                // otherwise the info stays empty and Render skips it, while the details key is
                // always set.
                if (LocManager.Singleton.GetStringIndex(extraInfoLocID) >= 0)
                {
                    _moveExtraInfo.ID = extraInfoLocID;
                }
            }
            _moveDetails.ID = "mnuMove" + moveName + "Details";
            OutlineSelectedColor = Color.Black;
            OutlineUnselectedColor = Color.Black;
            OutlineDisabledColor = Color.Black;
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);

            Renderer renderer = Renderer.Singleton;

            Color color = GetCurrentColor(selected);
            Vector2 renderPos = pos + Position2D;

            if (!_moveExtraInfo.IsEmpty)
            {
                FontID font = GetCurrentFont(selected);
                // The item's text is measured in the current font so the extra info starts 4
                // pixels past its right edge; details go 19 pixels below.
                Vector2 width = Renderer.Singleton.MeasureString(font.GetFontIndex(), this.ToString());
                renderer.DrawText(FONT_MOVEEXTRAINFO.GetFontIndex(), renderPos + new Vector2(4.0f + width.X, 0), _moveExtraInfo.GetString(), color, Color.Black);       
            }
            renderer.DrawText(FONT_MOVEDETAILS.GetFontIndex(), renderPos + new Vector2(0, 19.0f), _moveDetails.GetString(), color, Color.Black);
        }
    }
}
