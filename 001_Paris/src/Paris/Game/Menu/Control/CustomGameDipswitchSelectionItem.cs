/*
 * Draws and drives a boolean menu option shown as an animated two-position switch, with a setting
 * icon and, while selected, left and right arrows. Select toggles Value, PressedLeft forces it
 * false and PressedRight forces it true. Each real change sets Changed, invokes
 * OptionChangedCallback and starts a transition clip through ApplySwitchAnimation. Tick advances
 * both animators, swaps a finished transition for the steady On or Off clip, updates a mouse
 * hitbox over the switch and counts down the arrow flashes. Setup must run before Render, since it
 * loads the arrow textures and initialises both animators, and Tag must already hold a
 * CustomGameSetting because the icon clip is chosen from it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.Game.System;
using Paris.System;
using Paris.System.Input;
using System.Linq;

namespace Paris.Game.Menu.Control
{
    //Define a TextSelectionItem with a dipswitch graphic
    public class CustomGameDipswitchSelectionItem : TextSelectionItem
    {
        //Instance Variables
        private int _optionOffset;
        private Texture2D _arrowLeftTexture;
        private Texture2D _arrowRightTexture;
        /// <summary>
        /// Seconds left of an arrow's press flash. A change sets it to ARROW_FLASH_DURATION and
        /// every Tick subtracts deltaTime, so any positive value draws that arrow white and one
        /// pixel further out.
        /// </summary>
        private float _arrowLeftFlash = 0;
        private float _arrowRightFlash = 0;
        private AnimatedObject2d _switchAnimator = new AnimatedObject2d();
        /// <summary>
        /// Index of the selected variant of the current switch clip, looked up by the clip name
        /// plus SWITCH_SELECTED_ANIM_SUFFIX. Render uses it only while it is non-negative and
        /// otherwise keeps the current clip.
        /// </summary>
        private int _switchSelectedAnimID = -1;
        private AnimatedObject2d _iconAnimator = new AnimatedObject2d();
        //Constant Variables
        private static readonly Vector2 ARROW_OFFSET = new Vector2(0f, 2f);
        private static readonly Color TEXT_COLOR = new Color(255, 255, 255);
        /// <summary>
        /// Pixel width and height of the switch, shared by the mouse hitbox in Tick and the right
        /// arrow placement in Render.
        /// </summary>
        private static readonly Vector2 SWITCH_SIZE = new Vector2(38, 16);
        private static readonly Vector2 SWITCH_RENDER_OFFSET = new Vector2(0, -10);
        private static readonly Vector2 ICON_RENDER_OFFSET = new Vector2(42, -10); //Dirt off icon
        public const string ARROW_LEFT_PATH = "HUD\\ArrowLeft";
        public const string ARROW_RIGHT_PATH = "HUD\\ArrowRight";
        private const float ARROW_FLASH_DURATION = 0.12f;
        public const string SWITCH_ANIM_PATH = "2d\\Animations\\Menu\\CustomGame\\Switch\\Switch";
        private const string SWITCH_SELECTED_ANIM_SUFFIX = "s";
        private static readonly FontID SELECTED_FONT = new FontID("NutshellNewsEmboss");
        private static readonly FontID UNSELECTED_FONT = new FontID("NutshellNewsOutline");
        private static readonly FontID DISABLED_FONT = new FontID("NutshellNewsOutline");
        //Delegates
        public SelectionItem.SelectionCallback OptionChangedCallback { get; set; }
        //Properties
        public bool Value { get; set; }

        //Preload method
        public static void PreloadAssets()
        {
            // Loads the same four assets that Setup later requests, so they can be loaded before
            // any item is built.
            GameContextManager.Singleton.LoadContent<Texture2D>(ARROW_LEFT_PATH);
            GameContextManager.Singleton.LoadContent<Texture2D>(ARROW_RIGHT_PATH);
            GameContextManager.Singleton.LoadContent<AnimatedObject2dData>(SWITCH_ANIM_PATH);
            GameContextManager.Singleton.LoadContent<AnimatedObject2dData>(CustomGameConfig.CUSTOM_GAME_ICON_ANIMATION_PATH);
        }
        //Constructor
        public CustomGameDipswitchSelectionItem(string name, int optionOffset)
            : base(name, SELECTED_FONT, TEXT_COLOR, TEXT_COLOR, TEXT_COLOR, false)
        {
            // The base call receives only the selected font, so InitProperties sets the unselected
            // and disabled fonts and the black outlines afterwards. This overload uses TEXT_COLOR
            // for all three states.
            _optionOffset = optionOffset;
            InitProperties();
        }
        public CustomGameDipswitchSelectionItem(LocID name, int optionOffset,
            Color selected, Color unselected, Color disabled)
            : base(name, SELECTED_FONT, selected, unselected, disabled, false)
        {
            _optionOffset = optionOffset;
            InitProperties();
        }
        private void InitProperties()
        {
            Alignement = Renderer.Alignment.Right;
            //Setup fonts
            UnselectedFont = UNSELECTED_FONT;
            DisabledFont = DISABLED_FONT;
            //Setup outline
            OutlineSelectedColor = Color.Black;
            OutlineUnselectedColor = Color.Black;
            OutlineDisabledColor = Color.Black;
        }
        //Setup Controls
        public void Setup()
        {
            //Load images
            _arrowLeftTexture = GameContextManager.Singleton.LoadContent<Texture2D>(ARROW_LEFT_PATH);
            _arrowRightTexture = GameContextManager.Singleton.LoadContent<Texture2D>(ARROW_RIGHT_PATH);
            //Create animator
            _switchAnimator.AnimationSetPath = SWITCH_ANIM_PATH;
            _switchAnimator.Init();
            _switchAnimator.Reset();
            _iconAnimator.AnimationSetPath = CustomGameConfig.CUSTOM_GAME_ICON_ANIMATION_PATH;
            _iconAnimator.Init();
            _iconAnimator.Reset();
            // Starts on the steady On or Off clip for the current Value rather than on a
            // transition, so a freshly set up item shows no switching motion.
            ApplySwitchAnimation(false);
        }
        //Override selection function
        public override void Select()
        {
            // Confirming the item flips Value whatever its current state, unlike the arrow
            // presses, and starts no arrow flash.
            base.Select();
            //Bool flips between true and false
            Value = !Value;
            //Enforce Changes
            ApplySwitchAnimation(true);
            Changed = true;
            //If callback is not null, invoke
            OptionChangedCallback?.Invoke(this);
        }
        //Override PressedLeft/PressedRight
        public override void PressedLeft()
        {
            base.PressedLeft();
            // Left means off. Pressing it while already off changes nothing, so no animation, flag
            // or callback fires.
            if (Value == false) return;
            Value = false;
            ApplySwitchAnimation(true);
            _arrowLeftFlash = ARROW_FLASH_DURATION;
            Changed = true;
            OptionChangedCallback?.Invoke(this);
        }
        public override void PressedRight()
        {
            base.PressedRight();
            // Right means on, and a repeat press while on is ignored in the same way.
            if (Value == true) return;
            Value = true;
            ApplySwitchAnimation(true);
            _arrowRightFlash = ARROW_FLASH_DURATION;
            Changed = true;
            OptionChangedCallback?.Invoke(this);
        }
        //Apply Switch Animation
        public void ApplySwitchAnimation(bool changed = false)
        {
            // Value has already been updated by the caller, so a transition is named after the new
            // state: true plays "Offtoon" and false plays "Ontooff". Without a transition the
            // steady "On" or "Off" clip is chosen.
            if (changed == true)
                _switchAnimator.CurrentAnimationName = (Value ? "Offtoon" : "Ontooff");
            else
                _switchAnimator.CurrentAnimationName = (Value ? "On" : "Off");
            // For example, a current clip of "On" looks up "Ons". A negative result leaves the
            // unselected clip in use when Render draws.
            _switchSelectedAnimID = _switchAnimator.GetAnimationByName(_switchAnimator.CurrentAnimationName + SWITCH_SELECTED_ANIM_SUFFIX);
            // The icon reflects both the setting held in Tag and the current Value, and it is
            // refreshed together with the switch.
            _iconAnimator.CurrentAnimationName = CustomGameConfig.GetSettingIconAnimation((CustomGameSetting)this.Tag, Value);
        }
        //Override ticking
        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);
            _switchAnimator.Tick(deltaTime);
            //Check finished
            if (_switchAnimator.Finished)
            {
                //Apply visible animation if done
                if (_switchAnimator.CurrentAnimationName.Contains("Offtoon") || //Clean up animation names but this will work
                    _switchAnimator.CurrentAnimationName.Contains("Ontooff"))
                {
                    // Once a transition clip finishes, it is replaced by the steady clip for the
                    // same Value so the switch rests in its final pose.
                    ApplySwitchAnimation();
                }
            }
            //Update mouse over
            //This is just a little bit of a slopped together version of hitboxes, but it should work for now
            Vector2 switchPos = new Vector2(20f, 54f) + Position2D + ((float)_optionOffset) * Vector2.UnitX;
            Vector2 switchSize = SWITCH_SIZE;
            Rectangle switchBounds = new Rectangle((int)switchPos.X, (int)switchPos.Y - (int)(switchSize.Y / 2f) - 3, (int)switchSize.X, (int)switchSize.Y);
            Vector2 mousePosition = InputManagerBase.Singleton.GetMousePosition();
            // Whether the mouse lies inside those bounds is stored in the base item's
            // _forceMouseOver flag and is recomputed on every tick.
            _forceMouseOver = switchBounds.Contains(mousePosition);
            _iconAnimator.Tick(deltaTime);

            //Tick idle flash counters
            _arrowLeftFlash -= deltaTime;
            // These counters keep falling below zero; Render only checks whether they are still
            // positive.
            _arrowRightFlash -= deltaTime;
        }
        //Get the dimensions for the selection zone
        public override Rectangle GetSelectionZone(Vector2 pos, bool centered)
        {
            //Measure the string
            FontID currentFont = GetCurrentFont(false);
            // Width is the measured text or, when wider, the option offset plus 12 pixels when
            // ShowArrows is set. The rectangle's bottom sits at pos plus Position2D and it extends
            // upward by the text height. Example: text 80 wide and offset 120 with arrows give
            // width 132.
            Vector2 size = Renderer.Singleton.MeasureString(currentFont.GetFontIndex(), this.ToString());
            //Check option offset
            size.X = global::System.Math.Max(size.X, _optionOffset + (ShowArrows ? 12 : 0));
            //Create a Rectangle using that information
            Rectangle zone = new Rectangle((int)(pos.X + Position2D.X), (int)(pos.Y + Position2D.Y - size.Y), (int)size.X, (int)size.Y);
            //If the selection is centered, setup that
            if (centered == true)
            {
                // Centred items extend half their width to each side of the anchor.
                zone.X -= (int)(size.X / 2);
            }
            return zone;
        }
        //Override the render method
        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            //Base render method
            base.Render(pos, selected, centered, renderPriority);
            //Actually draw the odds
            FontID currentFont = GetCurrentFont(selected);
            // The switch, icon and arrows are all placed relative to this point, which is shifted
            // right of the text by _optionOffset.
            Vector2 renderPos = pos + Position2D + ((float)_optionOffset) * Vector2.UnitX;
            Renderer renderer = Renderer.Singleton;
            Color color = selected ? SelectedColor : UnselectedColor;
            if (AppearDisabled)
                color = DisabledColor;
            //Keep track if we're drawing with or without a shadow
            bool hasShadow = ShadowOffset.Length() > 0;
            //Animation Testing
            int animationIndex = _switchAnimator.CurrentAnimationID;
            // Selected items show the selected variant of the clip but keep the current frame, so
            // highlighting does not restart the animation.
            if (selected && _switchSelectedAnimID >= 0) animationIndex = _switchSelectedAnimID;
            _switchAnimator.SetPosition(renderPos + SWITCH_RENDER_OFFSET);
            _switchAnimator.Render(renderPriority, animationIndex, _switchAnimator.CurrentFrameID);
            //Icon
            Vector2 iconOffset = new(50f, 0);
            _iconAnimator.SetPosition(renderPos + iconOffset);
            _iconAnimator.Render(renderPriority);
            //Arrows
            if (selected)
            {
                // Arrows are drawn only for the selected item, and not when the local host
                // player's controller is a touch input. With no host player or controller, the
                // type compares as not touch, so the arrows are drawn.
                Vector2 switchSize = SWITCH_SIZE;
                Vector2 switchPos = renderPos;
                //Draw arrows
                if (PlayerManager.Singleton.LocalHostPlayer?.Controller?.GetControllerType() != ParisInputType.Touch)
                {
                    Color arrowLeftColor = GameColors.ArrowLeftColor;
                    if (_arrowLeftFlash > 0) arrowLeftColor = Color.White;
                    // The black shadow copy is drawn one pixel lower than the arrow itself. The
                    // left arrow sits 4 pixels plus its own width left of the anchor: an
                    // 8-pixel-wide texture lands 12 pixels left, or 13 while flashing.
                    if (hasShadow)
                        renderer.DrawTexture(_arrowLeftTexture, Vector2.Zero, Vector2.Zero, switchPos +
                          new Vector2(-4 - _arrowLeftTexture.Width - (_arrowLeftFlash > 0 ? 1 : 0), -_arrowLeftTexture.Height)
                          + ARROW_OFFSET, Vector2.Zero, Color.Black, renderPriority);
                    renderer.DrawTexture(_arrowLeftTexture, Vector2.Zero, Vector2.Zero, switchPos +
                    new Vector2(-4 - _arrowLeftTexture.Width - (_arrowLeftFlash > 0 ? 1 : 0), -_arrowLeftTexture.Height - 1)
                    + ARROW_OFFSET, Vector2.Zero, arrowLeftColor, renderPriority);
                    Color arrowRightColor = GameColors.ArrowRightColor;
                    if (_arrowRightFlash > 0) arrowRightColor = Color.White;
                    // The right arrow starts 4 pixels past the switch width, at x + 42, or x + 43
                    // while flashing.
                    if (hasShadow)
                        renderer.DrawTexture(_arrowRightTexture, Vector2.Zero, Vector2.Zero, switchPos +
                          new Vector2(4 + switchSize.X + (_arrowRightFlash > 0 ? 1 : 0), -_arrowRightTexture.Height)
                          + ARROW_OFFSET, Vector2.Zero, Color.Black, renderPriority);
                    renderer.DrawTexture(_arrowRightTexture, Vector2.Zero, Vector2.Zero, switchPos +
                    new Vector2(4 + switchSize.X + (_arrowRightFlash > 0 ? 1 : 0), -_arrowRightTexture.Height - 1)
                    + ARROW_OFFSET, Vector2.Zero, arrowRightColor, renderPriority);
                }
            }
        }
    }
}
