/*
 * Shows survival leaderboard rows. Each stored integer score is split into kills and dimensions
 * traveled. Kills go through the base row as its score, and the dimensions are kept on a row
 * subclass that draws them as an extra column. The board index comes from GameInfo for the current
 * player filter, and StateInit shows the survival header and background.
 */
using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.Graphics;
using CalteRia.Menu.Control;
using CalteRia.System.Leaderboards;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Input;

namespace Paris.Game.Menu
{
    public class SurvivalLeaderboard : GameLeaderboard
    {
        /// <summary>
        /// Row created by GenerateSelectionItem; CreateSelectionFromInfo calls Setup to fill
        /// DimensionsTraveled, which Render draws beside the base row's content.
        /// </summary>
        protected class SurvivalLeaderboardSelectionItem : LeaderboardSelectionItem
        {
            private float _offsetXDimensions;

            public string DimensionsTraveled;

            public SurvivalLeaderboardSelectionItem(int rank, string onlineID, string data)
                : base(rank, onlineID, data)
            {
                // Copied from the outer class's static offset, which puts the dimensions column
                // 280 units to the right of the row position.
                _offsetXDimensions = LEADERBOARD_DATA_ENTRY_DIMENSIONS_OFFSET_X;
            }

            internal void Setup(int dimensionsTraveled)
            {
                DimensionsTraveled = dimensionsTraveled.ToString();
            }

            public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
            {
                base.Render(pos, selected, centered, renderPriority);
                var col = GetCurrentColor(selected);
                // When the row is selected, a black copy is drawn 2 units lower first and the main
                // text is drawn over it, giving a drop shadow.
                if (selected)
                {
                    Renderer.Singleton.DrawText(SelectedFont.GetFontIndex(), pos + Position2D +
                        new Vector2(_offsetXDimensions, 2), DimensionsTraveled,
                        Color.Black, OutlineSelectedColor, 1f, renderPriority);
                }
                Renderer.Singleton.DrawText(SelectedFont.GetFontIndex(), pos + Position2D +
                        new Vector2(_offsetXDimensions, 0), DimensionsTraveled,
                        col, OutlineSelectedColor, 1f, renderPriority);
            }
        }

        private static readonly float LEADERBOARD_DATA_ENTRY_DIMENSIONS_OFFSET_X = 280f;

        public SurvivalLeaderboard()
            : base()
        {

        }

        protected override LeaderboardSelectionItem GenerateSelectionItem(int rank, string onlineID, string scoreData)
        {
            return new SurvivalLeaderboardSelectionItem(rank, onlineID, scoreData);
        }

        protected override void CreateSelectionFromInfo(int rank, string onlineID, int score)
        {
            int kills = 0;
            int dimensions = 0;
            // Both values come out of one stored integer; only kills reach the base row as its
            // score.
            SurvivalManager.DecodeLeaderboardScore(score, out kills, out dimensions);
            // If CreateSelection returns an item of another type, the as-cast gives null and Setup
            // throws a NullReferenceException.
            var survivalSelection = CreateSelection(rank, onlineID, kills) as SurvivalLeaderboardSelectionItem;
            survivalSelection.Setup(dimensions);
        }

        protected override int GetLeaderboardFromCurrentFilters()
        {
            return GameInfo.Singleton.GetSurvivalLeaderboardIndex(SelectionPlayerFilter);
        }

        protected override Leaderboard GetLeaderboard(out string name)
        {
            name = "Survival";
            return null;
        }

        public override void StateInit(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _menu.GetMenuObjectByName("DimensionsHeader").Visible = true;
                        _menu.GetMenuObjectByName("DataBackgroundSurvival").Visible = true;
                        _menu.GetMenuObjectByName("DataBackground").Visible = false;
                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        break;
                    }
                case FSM.StateStep.Destructor:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // The base state runs after this switch, so on Constructor the survival header and
            // background are already shown and the generic DataBackground is hidden.
            base.StateInit(stateStep, deltaTime);
        }
    }
}
