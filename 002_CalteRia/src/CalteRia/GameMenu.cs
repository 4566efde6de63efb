/*
 * Holds a menu's top-level MenuObjects and drives them each frame. Tick ticks the visible objects.
 * While a controller and a focused object exist and input is enabled, it turns the controller's
 * menu actions into calls on the focused object, and page flips and directions take precedence
 * over accept, cancel and the X/Y actions. Mouse or touch releases become MouseClick when the
 * first player's controller type matches. Render shifts anchored objects by their anchor offsets
 * for drawing, then writes the saved positions back and clears the just-switched-focus flag.
 * BeginRead/BeginWrite switch the global serializing scope to Instance, and the matching End call
 * restores it.
 */
using CalteRia.Controller;
using Paris.System.Input;
using System;
using System.IO;
using CalteRia.Data;
using CalteRia.System.Helper;
using CalteRia.System;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using System.Xml.Serialization;

namespace CalteRia
{
    using global::System.Collections.Generic;
    using global::System.Linq;
    /// <summary>
    /// Names extra types the XmlSerializer must know about when it serializes this menu.
    /// </summary>
    [XmlInclude(typeof(Vector3))]
    [XmlInclude(typeof(Rectangle))]
    [XmlInclude(typeof(List<Vector2>))]
    [XmlInclude(typeof(List<Vector3>))]
    [XmlInclude(typeof(List<Rectangle>))]
    [XmlInclude(typeof(List<global::CalteRia.Types.PropertyVector2>))]
    [ParisSerializable]
    public class GameMenu
    {
        /// <summary>
        /// Runtime-only flag; when it is true, Tick skips all controller handling and sets the
        /// focused object's input direction to zero.
        /// </summary>
        [XmlIgnore]
        public bool DisableInput { get; set; } = false;
        public List<MenuObject> ObjectList { get; set; } = new List<MenuObject>();

        public GameMenu() { }

        /// <summary>
        /// Initializes each top-level object; MenuObject.Init then links and initializes that
        /// object's children.
        /// </summary>
        public virtual void Init()
        {
            foreach(MenuObject obj in ObjectList)
            {
                obj.Init();
            }
        }
        public void Reset()
        {
            foreach (MenuObject obj in ObjectList)
                obj.Reset();
        }
        public void Uninit()
        {
            foreach (MenuObject obj in ObjectList)
            {
                obj.Uninit();
            }
        }

        [XmlIgnore]
        public MenuController Controller { get; set; }
        /// <summary>
        /// Assigning the same object does nothing. A real change clears IsMenuFocus on the old
        /// object, sets it on the new one, marks the switch and resets the "Menu" input action set.
        /// </summary>
        [XmlIgnore]
        public MenuObject Focus
        {
            get {  return _focusedObject; }
            set
            {
                if (_focusedObject != value)
                {
                    if(_focusedObject != null)
                        _focusedObject.IsMenuFocus = false;
                    _focusedObject = value;
                    if (_focusedObject != null)
                        _focusedObject.IsMenuFocus = true;

                    _justSwitchedFocus = true;
                    InputActionManager.Singleton.GetActionSet("Menu").Reset();
                }
            }
        }

        /// <summary>
        /// Stays true from a focus change until the end of the next Render.
        /// </summary>
        [XmlIgnore]
        public bool JustSwitchedFocus { get => _justSwitchedFocus; }
        /// <summary>
        /// Flattens each top-level object's RecursiveChildren. Type lookups, language changes and
        /// ResetIds use it.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<GameObject2d> RecursiveObjectList { get => ObjectList.SelectMany(x => x.RecursiveChildren); }

        /// <summary>
        /// Each input hook forwards to the focused object and does nothing when there is no focus;
        /// subclasses can override a hook to intercept that input.
        /// </summary>
        protected virtual void PressedUp()
        {
            if (Focus != null) Focus.PressedUp();
        }

        protected virtual void PressedDown()
        {
            if (Focus != null) Focus.PressedDown();
        }

        protected virtual void PressedLeft()
        {
            if (Focus != null) Focus.PressedLeft();
        }

        protected virtual void PressedRight()
        {
            if (Focus != null) Focus.PressedRight();
        }

        protected virtual void Accept()
        {
            if (Focus != null) Focus.Accept();
        }

        protected virtual void Cancel()
        {
            if (Focus != null) Focus.Cancel();
        }

        protected virtual void MouseClick()
        {
            if(Focus != null) Focus.MouseClick();
        }

        protected virtual void MenuActionX()
        {
            if(Focus != null) Focus.MenuActionX();
        }

        protected virtual void MenuActionY()
        {
            if(Focus != null) Focus.MenuActionY();
        }

        /// <summary>
        /// The page flips map to the focused object's MenuPageLeft and MenuPageRight.
        /// </summary>
        protected virtual void FlipPageLeft()
        {
            if(Focus != null) Focus.MenuPageLeft();
        }

        protected virtual void FlipPageRight()
        {
            if(Focus != null) Focus.MenuPageRight();
        }

        public IEnumerable<T> GetMenuObjects<T>()
            where T : MenuObject
        {
            return RecursiveObjectList.OfType<T>();
        }

        /// <summary>
        /// Checks each top-level object's own name first, then searches beneath it through
        /// GetChildObject. It returns the first match in list order, or null when nothing matches.
        /// </summary>
        public MenuObject GetMenuObjectByName(string name)
        {
            foreach(MenuObject obj in ObjectList)
            {
                if (obj.Name == name)
                    return obj;
                MenuObject childObj = (MenuObject)obj.GetChildObject(name);
                if (childObj != null) return childObj;
            }
            return null;
        }
        /// <summary>
        /// Resolves the type from its full name and builds it with the parameterless constructor;
        /// it returns null when the name does not resolve. Init and then Reset run only when
        /// shouldInitialize is true.
        /// </summary>
        public static MenuObject CreateObject(string fullName, Vector2 pos, bool shouldInitialize)
        {
            Type type = global::CalteRia.System.Helper.Helpers.GetType(fullName);
            if (type == null) return null;
            MenuObject newObject = (MenuObject)Activator.CreateInstance(type);
            if (newObject != null)
            {
                newObject.Position2D = pos;
                if (shouldInitialize)
                {
                    newObject.Init();
                    newObject.Reset();
                }
            }
            return newObject;
        }

        /// <summary>
        /// Appends 1, 2, … until no object in the tree uses the name. For example, with "Button"
        /// and "Button1" taken it tries Button, then Button1, and returns Button2. Each candidate
        /// is built from the original name, so suffixes never pile up. The object list is rebuilt
        /// on every try.
        /// </summary>
        public string FindUniqueName(string name)
        {
            string defaultName = name;
            int counter = 1;
            while(IsNameAlreadyInUse(ObjectList.Cast<GameObject2d>().ToList(), defaultName))
            {
                defaultName = name + counter.ToString();
                ++counter;
            }
            return defaultName;
        }

        /// <summary>
        /// Searches depth-first through Children, so a name used anywhere in the tree counts as
        /// taken.
        /// </summary>
        public bool IsNameAlreadyInUse(List<GameObject2d> objectList, string name)
        {
            foreach (MenuObject obj in objectList)
            {
                if (obj.Name == name) return true;
                if (IsNameAlreadyInUse(obj.Children, name)) return true;
            }
            return false;
        }

        /// <summary>
        /// An index of -1 appends; any other index inserts at that position, so it must lie within
        /// 0..Count.
        /// </summary>
        public void Add(MenuObject obj, int index = -1)
        {
            if (index == -1) ObjectList.Add(obj);
            else ObjectList.Insert(index, obj);
        }
        public void Remove(MenuObject obj)
        {
            ObjectList.Remove(obj);
        }

        /// <summary>
        /// Passes the change to every object in the tree, not only to the top-level ones.
        /// </summary>
        public virtual void OnLanguageChanged()
        {
            foreach(GameObject2d gameObject in RecursiveObjectList)
            {
                gameObject.OnLanguageChanged();
            }
        }

        public virtual void Tick(float deltaTime)
        {
            // Only visible objects tick, and Visible also requires every ancestor to be visible.
            foreach (MenuObject obj in ObjectList)
            {
                if (obj.Visible)
                    obj.Tick(deltaTime);
            }

            if (Controller != null && Focus != null && !DisableInput)
            {
                // The focused object gets its own per-frame tick before this frame's input is
                // read.
                Focus.TickFocus(deltaTime);

                // MenuMove is read twice. dir, read with the second argument true, decides the
                // navigation calls below; the reading with false is handed to the focused object
                // each frame.
                Vector2 dir = Controller.GetDirection(Controller.MenuMove, true, false);
                Focus.SetInputDirection(Controller.GetDirection(Controller.MenuMove, false, false));

                bool hasDirInput = false;
                // The shoulder buttons are checked first, and when one of them fires, directional
                // input is ignored for this frame.
                if (Controller.IsJustTriggered(Controller.MenuActionLB))
                {
                    FlipPageLeft();
                    hasDirInput = true;
                }
                else if (Controller.IsJustTriggered(Controller.MenuActionRB))
                {
                    FlipPageRight();
                    hasDirInput = true;
                }
                else
                {
                    // The vertical and horizontal axes are checked independently, so a diagonal
                    // calls both an up/down handler and a left/right handler. A positive Y counts
                    // as up.
                    if (dir.Y > 0)
                    {
                        PressedUp();
                        hasDirInput = true;
                    }
                    else if (dir.Y < 0)
                    {
                        PressedDown();
                        hasDirInput = true;
                    }

                    if (dir.X < 0)
                    {
                        PressedLeft();
                        hasDirInput = true;
                    }
                    else if (dir.X > 0)
                    {
                        PressedRight();
                        hasDirInput = true;
                    }
                }

                // Button actions run only when no direction or page flip happened this frame, and
                // at most one runs, in the order accept, cancel, X, Y.
                if (!hasDirInput)
                {
                    if (Controller.IsJustTriggered(Controller.MenuAccept))
                    {
                        Accept();
                    }
                    else if (Controller.IsJustTriggered(Controller.MenuCancel))
                    {
                        Cancel();
                    }
                    else if (Controller.IsJustTriggered(Controller.MenuActionX))
                    {
                        MenuActionX();
                    }
                    else if (Controller.IsJustTriggered(Controller.MenuActionY))
                    {
                        MenuActionY();
                    }
                }
            }
            else if (Focus != null) Focus.SetInputDirection(Vector2.Zero);

            // A left-button release counts as a click only when a mouse is present, menus allow
            // the mouse and the first player uses a keyboard. This check runs even when
            // DisableInput is set.
            if(!Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
            {
                PlayerInfo info = PlayerManager.Singleton.Players.FirstOrDefault();
                if (info != null)
                {
                    if (info.Controller.GetControllerType() == ParisInputType.Keyboard)
                    {
                        if(InputManagerBase.Singleton.IsMouseButtonJustReleased(ParisMouseButton.Left))
                        {
                            MouseClick();
                        }
                    }
                }
            }

            // Touch reuses the left mouse button's release as a tap, but only for a first player
            // whose controller type is Touch.
            if(Renderer.Singleton.HasTouch && EngineSettings.Singleton.MenuAllowTouch)
            {
                PlayerInfo info = PlayerManager.Singleton.Players.FirstOrDefault();
                if (info != null)
                {
                    if (info.Controller.GetControllerType() == ParisInputType.Touch)
                    {
                        if (InputManagerBase.Singleton.IsMouseButtonJustReleased(ParisMouseButton.Left))
                        {
                            MouseClick();
                        }
                    }
                }
            }
        }

        public virtual void Render()
        {
            // Anchor offsets apply only while drawing; RestorePositions writes the saved positions
            // back before Render returns.
            SetAnchoredPositions();

            foreach (MenuObject obj in ObjectList)
            {
                if(obj.Visible)
                    obj.Render();
            }

            // In editor mode, editor overlays for the visible top-level objects are drawn in a
            // second pass after every object has rendered.
            if(global::CalteRia.Context.ContextManager.Singleton.EditorMode)
            {
                foreach(MenuObject obj in ObjectList)
                {
                    if (!obj.Visible)
                        continue;
                    obj.RenderEditor();
                }
            }

            // Cleared once drawing is done, so JustSwitchedFocus stays set from the focus change
            // until this point.
            _justSwitchedFocus = false;

            RestorePositions();
        }

        /// <summary>
        /// Holds the serializing scope that was in effect before BeginRead or BeginWrite, and the
        /// matching End call restores it. Because a second Begin overwrites it, the calls must come
        /// in pairs.
        /// </summary>
        GameObjectAttributes.PropertyScope _previousInstanceSetting;
        
        public void BeginRead(BinaryReader reader)
        {
            _previousInstanceSetting = ParisObject.SerializingScope;
            ParisObject.SerializingScope = GameObjectAttributes.PropertyScope.Instance;
        }
        public void EndRead(BinaryReader reader)
        {
            ParisObject.SerializingScope = _previousInstanceSetting;
        }
        public void BeginWrite(BinaryWriter writer)
        {
            _previousInstanceSetting = ParisObject.SerializingScope;
            ParisObject.SerializingScope = GameObjectAttributes.PropertyScope.Instance;
        }
        public void EndWrite(BinaryWriter writer)
        {
            ParisObject.SerializingScope = _previousInstanceSetting;
        }

        /// <summary>
        /// Assigns a new Guid to every object in the recursive list.
        /// </summary>
        public void ResetIds()
        {
            foreach(GameObject2d obj in RecursiveObjectList)
                obj.Id = GuidHelper.NewGuid();
        }

        private MenuObject _focusedObject = null;
        private bool _justSwitchedFocus = false;
        /// <summary>
        /// Scratch storage reused every frame; SetAnchoredPositions fills it and empties it within
        /// the same call.
        /// </summary>
        private Stack<MenuObject> _objectToAnchor = new Stack<MenuObject>();
        private Queue<KeyValuePair<MenuObject, Vector3>> _objectToRestore = new Queue<KeyValuePair<MenuObject, Vector3>>();

        /// <summary>
        /// Collects the anchored objects from the whole tree, then pops them one by one, saves each
        /// original Position and adds its AnchorOffset. The depth-first push order means children
        /// are popped and shifted before their parents.
        /// </summary>
        private void SetAnchoredPositions()
        {
            var objList = ObjectList;
            for (int i = 0; i < objList.Count; i++)
            {
                PopulateObjectToAnchor(objList[i]);
            }

            while (_objectToAnchor.Count > 0)
            {
                MenuObject obj = _objectToAnchor.Pop();

                KeyValuePair<MenuObject, Vector3> pair = new KeyValuePair<MenuObject, Vector3>(obj, obj.Position);
                _objectToRestore.Enqueue(pair);

                obj.Position += obj.AnchorOffset;
            }
        }

        /// <summary>
        /// Objects with a zero offset are not pushed, and the walk recurses only into the children
        /// of initialized objects.
        /// </summary>
        private void PopulateObjectToAnchor(GameObject2d gameObject)
        {
            MenuObject menuObject = gameObject as MenuObject;
            if (menuObject != null && menuObject.AnchorOffset != Vector3.Zero)
            {
                _objectToAnchor.Push(menuObject);
            }
            if (gameObject.Initialized)
            {
                for (int j = 0; j < gameObject.Children.Count; j++)
                {
                    PopulateObjectToAnchor(gameObject.Children[j]);
                }
            }
        }

        /// <summary>
        /// Dequeues in the order the positions were saved and writes each saved Position back
        /// through the setter.
        /// </summary>
        private void RestorePositions()
        {
            while (_objectToRestore.Count > 0)
            {
                KeyValuePair<MenuObject, Vector3> pair = _objectToRestore.Dequeue();
                pair.Key.Position = pair.Value;
            }
        }
    }
}
