/*
 * Base for one entry of a menu list. It holds position, flags, a callback and a tag, and leaves
 * the input, tick, render and zone hooks as virtual no-ops for subclasses. Select runs the
 * callback and then plays SelectSound. IsMouseOver first requires the item to be visible and
 * enabled, and mouse or touch input to be present and allowed. It then tests the touch zone, the
 * selection zone and a forced flag, in that order.
 */
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Data;
using Paris.System.Input;
using System;
using System.ComponentModel;
using System.Linq;

namespace CalteRia.Menu.Control
{
    // a selectable item in a menu
    public class SelectionItem
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Sound to play when selecting.")]
        public SoundID SelectSound { get; set; } = new SoundID();

        // if not hidden/disabled
        public virtual bool Disabled { get; set; } = false;
        public virtual bool Hidden { get; set; } = false;
        public virtual bool CanAccept { get; set; } = true;

        public delegate void SelectionCallback(SelectionItem selection);

        public Vector2 Position2D { get; set; } = new Vector2();
        public SelectionCallback? SelectCallback { get; set; } = null;
        public object? Tag { get; set; } = null;
        public Vector2 ShadowOffset { get; set; } = new Vector2();
        public bool ShowArrows { get; set; } = false;
        public Rectangle TouchSelectionZone { get; set; } = Rectangle.Empty; // specific rectangle zone for touch

        protected bool _forceMouseOver = false;

        /// <summary>
        /// Subclasses set this during a frame; the base Tick clears it, so it only reports changes
        /// made since the latest base Tick.
        /// </summary>
        public bool Changed { get; protected set; } = false;
        public bool Touchable { get; set; } = false;
        public bool Locked { get; set; } = false;

        /// <summary>
        /// Locked only changes how the item looks here; IsMouseOver checks Disabled, not Locked.
        /// </summary>
        public bool AppearDisabled { get => Locked || Disabled; }

        public virtual void Select()
        {
            // The callback runs before the sound, and the sound plays even when no callback is
            // set.
            if (SelectCallback != null)
                SelectCallback(this);
            AudioManager.Singleton.PlaySound(SelectSound);
        }

        public virtual void PressedLeft()
        {
        }

        public virtual void PressedRight()
        {
        }

        public virtual void MenuActionX()
        {
        }
        
        public virtual void MenuActionY()
        {
            // override to add local action. used by controlled menu for instance.
        }

        public virtual void Tick(bool selected, bool hovered, float deltaTime)
        {
            Changed = false;
        }

        public virtual void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
        }

        public virtual void Refresh()
        {
        }

        public virtual Rectangle GetSelectionZone(Vector2 pos, bool centered)
        {
            // An empty rectangle never contains a point, so the base item can only be hovered
            // through TouchSelectionZone or _forceMouseOver.
            return Rectangle.Empty;
        }

        public virtual void HandleMouseHover(Vector2 mousePos, bool mouseClick, Vector2 pos, bool centered)
        {
            // override to change behaviors
        }

        public bool IsMouseOver(Vector2 pos, bool centered, bool allowSelectingDisabled = false)
        {
            // Hidden items never match, and disabled ones only match with allowSelectingDisabled.
            // Input must be a present mouse with menu mouse allowed, or present touch with menu
            // touch allowed.
            if (!Hidden && (!Disabled || allowSelectingDisabled) && ((!Graphics.Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse) || (Graphics.Renderer.Singleton.HasTouch && EngineSettings.Singleton.MenuAllowTouch)))
            {
                Vector2 mousePos = InputManagerBase.Singleton.GetMousePosition();
                Rectangle selectionZone = GetSelectionZone(pos, centered);
                // An empty TouchSelectionZone is skipped, so it only widens the hit area when set.
                if (TouchSelectionZone != Rectangle.Empty && TouchSelectionZone.Contains((int)mousePos.X, (int)mousePos.Y)) // force specific zone?
                {
                    return true;
                }
                if (selectionZone.Contains((int)mousePos.X, (int)mousePos.Y)) // selected?
                {
                    return true;
                }
                // The forced flag still requires the visibility and input checks above to pass.
                if (_forceMouseOver)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
