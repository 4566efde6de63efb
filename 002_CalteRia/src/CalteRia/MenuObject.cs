/*
 * A node in a menu tree built on GameObject2d. Each MenuObject keeps a parent link beside the base
 * Children list, and Init sets that link for every child before initializing it. Changing
 * Position, InitialPosition or RenderOffset moves initialized children by the same delta, unless
 * the change goes through NonRecursivePosition. Visibility and anchored positions look up the
 * parent chain. Render applies this object's forced text colour and button-flash setting to its
 * subtree and then restores the renderer's previous values. The input hooks are empty, for
 * subclasses to fill in; GameMenu calls them on the focused object.
 */
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Types;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using CalteRia.Menu.Control;
using System;
using Paris;

namespace CalteRia
{
    public class MenuObject : GameObject2d
    {
        /// <summary>
        /// The anchor flags are instance-scoped. AnchorOffset adds the full or half game resolution
        /// for each flag that is set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Anchor to Bottom.")]
        public bool AnchorBottom
        {
            get;set;
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Anchor to Right.")]
        public bool AnchorRight
        {
            get;set;
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Anchor to Center horizontally.")]
        public bool AnchorCenterHorizontal
        {
            get; set;
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Anchor to Center vertically.")]
        public bool AnchorCenterVertical
        {
            get; set;
        }
        /// <summary>
        /// GameMenu.Focus sets this when focus moves to this object or away from it.
        /// </summary>
        public virtual bool IsMenuFocus { get; set; }
        /// <summary>
        /// When true, Render clears any forced text colour inherited from an ancestor before it
        /// applies this object's own.
        /// </summary>
        public bool IgnoreParentForceTextColor { get; set; }

        private MenuObject _parent = null;
        private bool _visible = true;
        /// <summary>
        /// Set only during a NonRecursivePosition write, so the Position setter leaves the children
        /// where they are.
        /// </summary>
        private bool _ignoreChildPositioning = false;
        private Vector2 _renderOffset = Vector2.Zero;

        public MenuObject Parent { get => _parent; }
        public global::CalteRia.Controller.MenuController Controller { get; set; }
        /// <summary>
        /// Reads match Position; writes move only this object and not its children.
        /// </summary>
        public Vector3 NonRecursivePosition
        {
            get
            {
                return Position;
            }
            set
            {
                _ignoreChildPositioning = true;
                Position = value;
                _ignoreChildPositioning = false;
            }
        }
        
        /// <summary>
        /// The setter takes the delta from the old position. Once this object is initialized, it
        /// adds the delta to each initialized child, whose own setter passes it further down. For
        /// example, moving a parent from (10,0,0) to (15,0,0) moves each child by (5,0,0).
        /// </summary>
        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                Vector3 diff = value - base.Position;
                base.Position = value;
                if (Initialized && !_ignoreChildPositioning)
                {
                    foreach(MenuObject child in this.Children)
                    {
                        if (child.Initialized)
                            child.Position += diff;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the delta to children the same way Position does, but applies it to the starting
        /// position.
        /// </summary>
        public override Vector3 InitialPosition
        {
            get => base.InitialPosition;
            set { 
                Vector3 diff = value - base.InitialPosition;
                base.InitialPosition = value;
                if(Initialized && !_ignoreChildPositioning)
                {
                    foreach(MenuObject child in this.Children)
                    {
                        if (child.Initialized)
                            child.InitialPosition += diff;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the component-wise maximum of the anchor offsets of this object and its ancestors,
        /// not their sum, and adds it to Position2D. For example, a right-anchored parent (X =
        /// width) with a centred child (X = width/2) gives X = width.
        /// </summary>
        public Vector2 AnchoredPosition2D
        {
            get
            {
                Vector2 anchorOffset = Vector2.Zero;

                MenuObject parent = this;
                do
                {
                    anchorOffset = Vector2.Max(anchorOffset, parent.AnchorOffset.ToVector2());
                    parent = parent.Parent;
                } while (parent != null);

                return this.Position2D + anchorOffset;
            }
        }

        /// <summary>
        /// The flags add up. At a 1920x1080 resolution, AnchorRight together with
        /// AnchorCenterHorizontal gives X = 1920 + 960 = 2880.
        /// </summary>
        public Vector3 AnchorOffset
        {
            get
            {
                Vector3 offset = Vector3.Zero;

                if(AnchorRight)
                    offset += new Vector3(EngineSettings.Singleton.GameResolution.X, 0.0f, 0.0f);
                if (AnchorBottom)
                    offset += new Vector3(0.0f, EngineSettings.Singleton.GameResolution.Y, 0.0f);
                if (AnchorCenterHorizontal)
                    offset += new Vector3(EngineSettings.Singleton.GameResolution.X / 2.0f, 0.0f, 0.0f);
                if (AnchorCenterVertical)
                    offset += new Vector3(0.0f, EngineSettings.Singleton.GameResolution.Y / 2.0f, 0.0f);

                return offset;
            }
        }
        /// <summary>
        /// As with Position, a change passes to initialized children as a delta, so offsetting a
        /// parent moves its whole subtree.
        /// </summary>
        public virtual Vector2 RenderOffset
        {
            get { return _renderOffset; }
            set
            {
                Vector2 diff = value - _renderOffset;
                _renderOffset = value;
                if (Initialized)
                {
                    foreach (MenuObject child in this.Children)
                    {
                        if (child.Initialized)
                            child.RenderOffset += diff;
                    }
                }
            }
        }
        /// <summary>
        /// Each read walks up the parent chain. Setting the value changes only this object's own
        /// flag, so a child set to visible stays hidden under a hidden parent.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible && (_parent == null || _parent.Visible);
            }
            set
            {
                _visible = value;
            }
        }
        public bool DisableButtonFlashing { get; set; } = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Color? _forcedTextColor = null;
        public Color? ForcedTextColor { get => _forcedTextColor; set => _forcedTextColor = value; }
        public List<string> Dependencies { get; set; } = new List<string>();

        /// <summary>
        /// If newParent already lists this object, only the link is set, and with an index the
        /// object is also moved to that position. Otherwise the change is refused when newParent
        /// lies in this object's own subtree, since that would form a cycle. On success the object
        /// leaves its old parent and joins the new one, and a null parent detaches it. Only this
        /// second path returns true.
        /// </summary>
        public bool SetParent(MenuObject newParent, int index = -1)
        {
            if(newParent != null && newParent.Children.Contains(this))
            {
                _parent = newParent;
                if (index >= 0)
                {
                    _parent.RemoveChild(this);
                    _parent.AddChild(this, index);
                }
            }
            else if (CanBecomeParent(Children, newParent))
            {
                if (_parent != null) _parent.RemoveChild(this);
                _parent = newParent;
                if (_parent != null) _parent.AddChild(this, index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not skip entries. A selected child is removed
        /// together with its subtree; unselected children are searched recursively.
        /// </summary>
        public void DeleteSelectedChild()
        {
            for (int i = Children.Count - 1; i >= 0; --i)
            {
                if (Children[i].Selected)
                    Children.RemoveAt(i);
                else ((MenuObject)Children[i]).DeleteSelectedChild();
            }
        }

        /// <summary>
        /// Returns true when parent appears nowhere among the given children or their descendants.
        /// </summary>
        private bool CanBecomeParent(List<GameObject2d> child, MenuObject parent)
        {
            foreach(GameObject2d currentChild in child)
            {
                if (currentChild == parent)
                    return false;
                if (!CanBecomeParent(currentChild.Children, parent))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// An index of -1 appends, and any other index inserts at that position. No parent link is
        /// set here; SetParent does that.
        /// </summary>
        public void AddChild(MenuObject child, int index = -1)
        {
            if (index == -1) Children.Add(child);
            else Children.Insert(index, child);
        }
        public void RemoveChild(MenuObject child)
        {
            Children.Remove(child);
        }

        /// <summary>
        /// Runs after the base init, then links each MenuObject child to this parent and
        /// initializes it. Only initialized children receive the position deltas.
        /// </summary>
        public override void Init()
        {
            base.Init();

            foreach(GameObject2d obj in Children)
            {
                if (obj is MenuObject)
                    ((MenuObject)obj).SetParent(this);
                obj.Init();
            }
        }

        public override void Uninit()
        {
            base.Uninit();

            foreach (GameObject2d obj in Children)
                obj.Uninit();
        }

        /// <summary>
        /// Clears per-run render state, then resets the children. RenderOffset is zeroed through
        /// its setter, so children first get the old offset negated, and their own Reset then
        /// zeroes it.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            RenderOffset = Vector2.Zero;
            this.DisableButtonFlashing = false;
            ForcedTextColor = null;
            foreach (GameObject2d child in Children)
                child.Reset();
        }

        /// <summary>
        /// TouchButtonControl children tick even while hidden; other children tick only when
        /// visible.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            foreach(GameObject2d child in Children)
            {
                if(child is TouchButtonControl)
                    child.Tick(deltaTime);
                else if (((MenuObject)child).Visible)
                    child.Tick(deltaTime);
            }
        }

        public void EndRead()
        {

        }
        /// <summary>
        /// GameMenu calls this on the focused object every frame before it reads input.
        /// </summary>
        public virtual void TickFocus(float deltaTime)
        {
        }
        /// <summary>
        /// Saves the renderer's forced text colour and flash flag, applies this object's overrides
        /// while it and its visible children draw, then restores both values so they do not reach
        /// siblings.
        /// </summary>
        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;
            var prevForcedTextColor = renderer.ForcedTextColor;
            if(IgnoreParentForceTextColor)
            {
                renderer.ForcedTextColor = null;
            }
            if (ForcedTextColor != null)
                renderer.ForcedTextColor = ForcedTextColor;

            bool prevValue = Renderer.Singleton.ButtonRender.DisableButtonFlashRendering;
            if (this.DisableButtonFlashing)
                Renderer.Singleton.ButtonRender.DisableButtonFlashRendering = true;

            base.Render();
            foreach(GameObject2d child in Children)
            {
                if (((MenuObject)child).Visible)
                    child.Render();
            }

            renderer.ForcedTextColor = prevForcedTextColor;
            Renderer.Singleton.ButtonRender.DisableButtonFlashRendering = prevValue;
        }

        /// <summary>
        /// While this object has focus, it receives the current MenuMove direction each frame, or
        /// zero when input is off.
        /// </summary>
        public virtual void SetInputDirection(Vector2 dir)
        {

        }

        public virtual void PressedUp()
        {

        }
        public virtual void PressedDown()
        {

        }
        public virtual void PressedLeft()
        {

        }
        public virtual void PressedRight()
        {

        }
        public virtual void Accept()
        {

        }
        public virtual void Cancel()
        {

        }

        public virtual void MouseClick()
        {

        }
        public virtual void MenuActionX()
        {

        }

        public virtual void MenuActionY()
        {

        }

        public virtual void MenuPageLeft()
        {

        }

        public virtual void MenuPageRight()
        {

        }


        public override void RenderEditor()
        {
            base.RenderEditor();
            foreach(GameObject2d child in Children)
            {
                if (((MenuObject)child).Visible)
                    child.RenderEditor();
            }
        }

        public virtual MenuObject Clone()
        {
            // MemberwiseClone copies the fields shallowly, so the clone gets a new Children list
            // built from clones of each child, each linked back to the clone. Other reference
            // fields, such as Dependencies, stay shared with the original.
            MenuObject clone = (MenuObject)this.MemberwiseClone();
            clone.Children = new List<GameObject2d>();
            foreach (GameObject2d child in Children)
            {
                MenuObject childClone = (child as MenuObject).Clone();
                clone.Children.Add(childClone);
                childClone._parent = clone;
            }
            return clone;
        }
    }
}
