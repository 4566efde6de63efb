/*
 * Represents one character row in a crystal collection list and drives a menu group of named child
 * controls. The constructor loads the hero's portrait animation into the group. Setup resets the
 * group, fills six crystal icons, the power level text, the progress gauge and the level icon tint
 * from HeroInfo. Tick and Render forward to the group, and Render first moves it to the row's list
 * position.
 */
using System;
using System.IO;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using static CalteRia.Graphics.Renderer;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Paris.Game.Menu
{
    public class CrystalCollectionCharacterSelectionItem : SelectionItem
    {
        public CharacterInfo CharInfo { private set; get; }

        public HeroInfo HeroInfo { private set;  get; }

        /// <summary>
        /// Holds the child controls looked up by name; this item repositions, ticks and renders it.
        /// </summary>
        GroupControl _menuGroup;
        float _offsetY;

        public CrystalCollectionCharacterSelectionItem(GroupControl menuGroup, CharacterInfo charInfo, HeroInfo heroInfo, int offsetY)
        {
            _menuGroup = menuGroup;
            _offsetY = offsetY;
            CharInfo = charInfo;
            this.HeroInfo = heroInfo;
            AnimatedObjectControl heroFace = (AnimatedObjectControl)_menuGroup.GetChildObject("CharacterListItemHeroFace");
            // Builds "2d\...\LevelComplete\name\name" and turns any '/' that Path.Combine may
            // insert into '\'.
            heroFace.AnimationPath = Path.Combine("2d\\Animations\\Menu\\LevelComplete", charInfo.InternalName, charInfo.InternalName).Replace("/", "\\");
            heroFace.StartAnim.ID = charInfo.InternalName + "portrait";
            heroFace.Animator.CurrentAnimationTextureID = 1;
        }

        public void Setup()
        {
            // Setup starts from the group's initial position each time.
            _menuGroup.Position = _menuGroup.InitialPosition;

            // Six crystal slots, named Crystal0 to Crystal5, read from SurvivalCrystals by the
            // same index, so that array needs at least six entries.
            for (int i = 0; i < 6; i++)
            {
                AnimatedObjectControl crystalAnimObj = (AnimatedObjectControl)_menuGroup.GetChildObject("CharacterListItemCrystal" + i);

                CrystalCollectionMenu.SetupCrystal(crystalAnimObj, HeroInfo.SurvivalCrystals[i], true);
            }

            int level = HeroInfo.GetCurrentSurvivalPowerLevel();
            MenuTextControl levelText = (MenuTextControl)_menuGroup.GetChildObject("CharacterListItemLevelValue");
            levelText.OverrideString = level.ToString();
            AnimatedGaugeBar gauge = (AnimatedGaugeBar)_menuGroup.GetChildObject("CharacterListItemGauge");

            // When a requirement exists, the gauge shows left / currentGoal, for example 3 / 12 =
            // 0.25. Otherwise the gauge is set full.
            if (SaveGame.GetSurvivalPowerLevelStrictRequirements(level, HeroInfo.GetSurvivalCrystalTotal(), out int currentGoal, out int left))
            {
                Assert.Throw(currentGoal >= 0, "Bad level requirement");
                gauge.SetRatio((float)left / (float)currentGoal, 0, AnimatedGaugeBar.AnimationMethod.Linear);
            }
            else
            {
                gauge.SetRatio(1, 0, AnimatedGaugeBar.AnimationMethod.Linear);
            }

            AnimatedObjectControl levelIcon = (AnimatedObjectControl)_menuGroup.GetChildObject("CharacterListItemLevelIcon");

            // Tints the level icon with the character's menu color.
            levelIcon.Animator.AnimColor = CharInfo.MenuColor;
        }

        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);

            _menuGroup.Tick(deltaTime);
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);

            // Adds the list position, the item's own Position2D and the vertical offset. With pos
            // (100,50), Position2D (0,40) and an offset of 10, the group lands at (100,100).
            Vector2 targetPosition = pos + Position2D + (Vector2.UnitY * _offsetY);
            _menuGroup.Position2D = targetPosition;
            _menuGroup.Render();
        }
    }
}
