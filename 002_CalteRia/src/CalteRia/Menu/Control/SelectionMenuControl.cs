/*
 * A scrollable list menu control that holds SelectionItem entries, tracks one selected index, and
 * moves it with directional input, mouse hover and touch. Setting Selection wraps the index, skips
 * hidden or non-selectable items, then calls UpdateBasePosition. That method sets BasePosition,
 * whose setter calls RefreshPositioning to lay items out relative to the first row of the scroll
 * window and to place the scroll arrows. Tick applies pointer input and ticks every item. Render
 * draws up to MaxShownItems non-hidden items from BasePosition along with the cursors, arrows and
 * thumb, and flags each drawn item Touchable, which the touch handling in Tick then reads. Init
 * must run before the AnimationID properties can resolve against the cursor animations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Menu;
using CalteRia.System;
using CalteRia.Context;
using CalteRia.Scene;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// A MenuObject that turns the base class's direction, accept and action callbacks into list
    /// navigation and forwards them to the selected item.
    /// </summary>
    public class SelectionMenuControl : MenuObject
    {
        /// <summary>
        /// Backing index for Selection. Mouse, touch, Remove and ResetSelection write it directly,
        /// which skips the wrap and skip rules in the Selection setter.
        /// </summary>
        private int _selectedItem = 0;
        private AnimatedObject2d _cursorAnim = new AnimatedObject2d();
        private AnimatedObject2d _offCursorAnim = new AnimatedObject2d();
        /// <summary>
        /// Item index, not a count of visible rows, of the first item in the scroll window. Hidden
        /// items before it still count toward the index.
        /// </summary>
        private int _basePosition = 0;
        private TextCase _textCase = TextCase.Normal;
        /// <summary>
        /// Arrow positions relative to Position2D. RefreshPositioning and RenderEditor recompute
        /// them, and Render reads them for the arrows and the thumb track.
        /// </summary>
        private Vector2 _arrowUpPos = Vector2.Zero;
        private Vector2 _arrowDownPos = Vector2.Zero;
        private Texture2D _scrollArrow = null;
        private Texture2D _scrollThumb = null;
        private string _scrollArrowPath = "";
        private string _scrollThumbPath = "";
        /// <summary>
        /// Captured each time IsMenuFocus is assigned. ResetToPreviousSelection reads it, and so
        /// does dropdown rendering while the list is open.
        /// </summary>
        private int _previousSelection = 0;
        /// <summary>
        /// Scratch list, reused on every call, that receives the extra buttons mapped to the accept
        /// action.
        /// </summary>
        List<int> _tempButtonList = new List<int>();
        /// <summary>
        /// Tick decrements this before testing it, so the starting value of 2 blocks mouse and
        /// touch input for exactly one Tick after construction or ResetSelection: 2→1 blocks, 1→0
        /// allows.
        /// </summary>
        private int _disableInputCooldownTicks = 2;

        public List<SelectionItem> Items { get; set; } = new List<SelectionItem>();

        /// <summary>
        /// Margin, in visible rows, that UpdateBasePosition keeps between the selection and the top
        /// or bottom of the scroll window.
        /// </summary>
        public int OffsetList { get; set; } = 1;

        /// <summary>
        /// When false, the cursor is not rendered and no item is drawn highlighted.
        /// </summary>
        public bool Ready { get; set; } = true;

        public bool RenderAsActiveWhenNotInFocus { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Combo box style menu")]
        public bool DropdownMode { get; set; } = false;

        #region Properties

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID CursorAnimID { get; set; } = new AnimationID("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID OffCursorAnimID { get; set; } = new AnimationID("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Cursor animation is drawn over or under selection items.")]
        public bool CursorDrawnOver { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("CursorIsConfirmButton")]
        public bool CursorIsConfirmButton { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("When set to false, will be a list you can scroll through without highlighting anything.")]
        public bool ShowSelection { get; set; } = true;


        /// <summary>
        /// Zero means every item is drawn. When ShowSelection is false, the Selection setter also
        /// uses this value as the window length.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Number of items displayed in the menu (0 to show all)")]
        public int MaxShownItems { get; set; } = 0;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Line offset between items.")]
        public Vector2 Offset { get; set; } = new Vector2(0, 16);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Cursor Offset from selection.")]
        public Vector2 CursorOffset { get; set; } = new Vector2(-13, -8);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Off Cursor Offset from selection.")]
        public Vector2 OffCursorOffset { get; set; } = new Vector2(-13, -8);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Item alignement")]
        public bool Centered { get; set; } = false;

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation set for the cursor")]
        public string CursorAnim
        {
            // The cursor becomes visible only when a non-empty path is assigned.
            get => _cursorAnim.AnimationSetPath; set
            {
                _cursorAnim.AnimationSetPath = value;
                _cursorAnim.Visible = (value != "");
            }
        }

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation set for the off cursor")]
        public string OffCursorAnim
        {
            get => _offCursorAnim.AnimationSetPath; set
            {
                _offCursorAnim.AnimationSetPath = value;
                _offCursorAnim.Visible = (value != "");
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Color tint for the cursor.")]
        public Color CursorColor
        {
            get => _cursorAnim.AnimColor;
            set { _cursorAnim.AnimColor = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Color tint for the off cursor.")]
        public Color OffCursorColor
        {
            get => _offCursorAnim.AnimColor;
            set { _offCursorAnim.AnimColor = value; }
        }


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Affects rendering of text")]
        public TextCase Case
        {
            // Only the currently selected TextSelectionItem is updated here. Other items receive
            // the case when they are passed through Add.
            get => _textCase; set
            {
                _textCase = value;
                // check if there is a selected item and its text
                if (Items.Count > 0 && Selection < Items.Count && !AllHiddenOrDisabled())
                {
                    if (Items[Selection] is TextSelectionItem item)
                    {
                        item.Case = _textCase;
                    }
                }
            }
        }

        public AnimatedObject2d Cursor => _cursorAnim;
        public AnimatedObject2d OffCursor => _offCursorAnim;

        /// <summary>
        /// Returns null for an empty list, an out-of-range index, or a list with no selectable
        /// item, so every caller checks for null.
        /// </summary>
        public SelectionItem SelectedItem
        {
            get
            {
                if (Items.Count > 0 && Selection < Items.Count && !AllHiddenOrDisabled()) return Items[Selection];
                else return null;
            }
        }

        public int Selection
        {
            get { return _selectedItem; }
            set
            {
                // Only a single-step change keeps its sign. Zero or a jump of more than one is
                // treated as +1, so the skip below scans forward.
                int dir = value - _selectedItem;
                if (Math.Abs(dir) > 1 || dir == 0) dir = 1;
                _selectedItem = value;

                // Wrapping handles one step past either end only: any negative value becomes the
                // last index and any value at or past Count becomes 0.
                if (_selectedItem < 0)
                    _selectedItem = Items.Count - 1;
                else if (_selectedItem >= Items.Count)
                    _selectedItem = 0;

                // The AllHiddenOrDisabled guard ends the recursion below, because at least one
                // selectable item must exist to stop on. Example: with [A, B hidden, C] and 0
                // selected, Selection++ lands on B and recurses with +1 to reach C. Selection--
                // from 0 wraps to 2.
                if (Items.Count > 0 && !AllHiddenOrDisabled())
                {
                    if (Items[_selectedItem].Hidden || !AllowSelectingDisabled && Items[_selectedItem].Disabled)
                    {
                        Selection += dir;
                    }
                }

                // With no highlight, Selection works as a scroll offset that snaps back at the
                // end. Example: with 10 items and 4 shown the limit is 6. Going from 6 to 7 jumps
                // to 0. Going from 0 to -1 wraps to 9, and since dir is -1 it clamps to 6.
                if (!ShowSelection)
                {
                    if (_selectedItem > Items.Count - MaxShownItems)
                    {
                        if (dir > 0) _selectedItem = 0;
                        else if (dir < 0) _selectedItem = Items.Count - MaxShownItems;
                    }
                }

                UpdateBasePosition();
            }
        }

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scroll arrow texture file path")]
        public string ScrollArrowPath
        {
            get => _scrollArrowPath;
            set
            {
                _scrollArrowPath = value;

                // Null clears both the texture and the stored path. A non-empty path loads the
                // texture through ContextManager at the moment it is assigned.
                if (value == null)
                {
                    _scrollArrow = null;
                    _scrollArrowPath = "";
                }
                else
                {
                    if (_scrollArrowPath != "")
                        _scrollArrow = ContextManager.Singleton.LoadContent<Texture2D>(_scrollArrowPath);
                }
            }
        }

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scroll thumb file path")]
        public string ScrollThumbPath
        {
            get => _scrollThumbPath;
            set
            {
                _scrollThumbPath = value;

                if (value == null)
                {
                    _scrollThumb = null;
                    _scrollThumbPath = "";
                }
                else
                {
                    if (_scrollThumbPath != "")
                        _scrollThumb = ContextManager.Singleton.LoadContent<Texture2D>(_scrollThumbPath);
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Vertical size offset for the Scroll Thumb range")]
        public float ScrollThumbVerticalSizeOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Arrow offset from base position")]
        public Vector2 ArrowOffset { get; set; } = new Vector2(70, -5);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Allow selecting disabled items.")]
        public bool AllowSelectingDisabled { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Sound to play when moving the cursor.")]
        public SoundID MoveSound { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Sound to play when confirming a selection.")]
        public SoundID ConfirmSound { get; set; } = new SoundID();

        /// <summary>
        /// Each assignment immediately repositions every item and the arrows.
        /// </summary>
        public int BasePosition
        {
            get => _basePosition;
            set
            {
                _basePosition = value;
                RefreshPositioning();
            }
        }

        /// <summary>
        /// Cleared at the start of every Tick and in ResetSelection. Set when mouse, touch, MoveUp
        /// or MoveDown changes the selection.
        /// </summary>
        public bool HasChanged { get; private set; } = false;

        /// <summary>
        /// Returns whether the scroll arrows are drawn or not.
        /// </summary>
        public bool ScrollVisible { get; set; } = false;

        #endregion

        public override bool IsMenuFocus
        {
            get => base.IsMenuFocus; set
            {
                // Repositioning follows because RefreshPositioning shifts items down one Offset
                // while a dropdown is focused.
                base.IsMenuFocus = value;
                _previousSelection = Selection;
                RefreshPositioning();
            }
        }

        /// <summary>
        /// Counts items that are not hidden, disabled or not.
        /// </summary>
        public int TotalVisibleItems
        {
            get
            {
                int toReturn = 0;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (!Items[i].Hidden)
                    {
                        toReturn++;
                    }
                }
                return toReturn;
            }
        }

        /// <summary>
        /// Sets up the required resources for the object.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _cursorAnim.Init();
            // The AnimationID properties are bound to their animation objects here, not in the
            // constructor.
            CursorAnimID.Source = _cursorAnim;
            _offCursorAnim.Init();
            OffCursorAnimID.Source = _offCursorAnim;
        }

        public SelectionMenuControl()
        {
            // The default cursor set comes from engine settings but stays invisible until
            // CursorAnim is given a non-empty path.
            _cursorAnim.AnimationSetPath = EngineSettings.Singleton.GameCursor;
            _cursorAnim.AlignScreen = true;
            _cursorAnim.Visible = false;
            _offCursorAnim.Visible = false;
        }

        /// <summary>
        /// Returns true when every item reports AppearDisabled, and also for an empty list.
        /// </summary>
        public bool AllLockedOrDisabled()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (!Items[i].AppearDisabled) return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true when no item can hold the selection, and also for an empty list. The
        /// Selection setter relies on this test to stop its skip recursion.
        /// </summary>
        public bool AllHiddenOrDisabled()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if ((AllowSelectingDisabled || !Items[i].Disabled) && !Items[i].Hidden) return false;
            }
            return true;
        }
        /// <summary>
        /// An index of -1 appends. Inserting does not adjust _selectedItem, so an insert at or
        /// before it changes which item is selected.
        /// </summary>
        public SelectionItem Add(SelectionItem selectionItem, int index = -1)
        {
            if (index >= 0)
                Items.Insert(index, selectionItem);
            else
                Items.Add(selectionItem);

            if (selectionItem is TextSelectionItem item)
            {
                item.Case = _textCase;

                // A list without a highlight tells its text items to suppress their own selection
                // styling.
                if (!ShowSelection) item.ParentHidesSelection = true;
            }

            RefreshPositioning();

            return selectionItem;
        }

        /// <summary>
        /// Clears the list of selection items.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            // Resetting after clearing returns the scroll window and the index to zero and
            // restarts the input cooldown.
            ResetSelection();
        }

        /// <summary>
        /// Call to refresh the elements in the list.
        /// </summary>
        public void Refresh()
        {
            foreach (SelectionItem item in Items)
            {
                item.Refresh();
            }

            // Item refreshes may change Hidden flags, so the scroll window is recomputed
            // afterward.
            UpdateBasePosition();
        }

        /// <summary>
        /// Removes the given element from the list
        /// </summary>
        /// <param name="selectionItem">The item to remove</param>
        public void Remove(SelectionItem selectionItem)
        {
            Items.Remove(selectionItem);
            // Clamps to the last index, or to 0 when the list becomes empty, without skipping
            // hidden or disabled items.
            if (!(_selectedItem < Items.Count))
                _selectedItem = Math.Max(0, Items.Count - 1);

            RefreshPositioning();
        }

        /// <summary>
        /// Selects the currently selected option.
        /// </summary>
        public void Select()
        {
            // Unlike Accept, this ignores CanAccept and plays no confirm sound.
            if (_selectedItem >= 0 && _selectedItem < Items.Count)
            {
                Items[_selectedItem].Select();
            }
        }

        public bool IsMouseOverSelection()
        {
            // Three gates must pass. The control must be visible with an allowed mouse or touch.
            // There must be no players, or player one must use keyboard or touch. Finally, the
            // selected item must be under the pointer. With zero players the short-circuit never
            // reads Players[0].
            if (Visible &&
                (!(Renderer.Singleton.HasNoMouse || !EngineSettings.Singleton.MenuAllowMouse) ||
                EngineSettings.Singleton.MenuAllowTouch))
            if (!(PlayerManager.Singleton.Players.Count != 0 && PlayerManager.Singleton.Players[0].Controller.GetControllerType() != ParisInputType.Keyboard) ||
                PlayerManager.Singleton.Players[0].Controller.GetControllerType() == ParisInputType.Touch)
                if (SelectedItem != null && SelectedItem.IsMouseOver(AnchoredPosition2D, Centered)) 
                    return true;
            return false;
        }

        /// <summary>
        /// This method is invoked every tick.
        /// </summary>
        /// <param name="deltaTime">Elapsed time in seconds.</param>
        public override void Tick(float deltaTime)
        {
            // Cleared first so the flag reports only changes made during this tick.
            HasChanged = false;
            base.Tick(deltaTime);
            _cursorAnim.Tick(deltaTime);
            _offCursorAnim.Tick(deltaTime);
            _disableInputCooldownTicks--;

            // Input is suppressed while the current MenuBase context or the active scene HUD
            // disables it, except when the parent object is named "Dash".
            bool disableInput = (ContextManager.Singleton.CurrentContext is MenuBase && ((MenuBase)ContextManager.Singleton.CurrentContext).DisableInput
                || Scene2d.Active != null && Scene2d.Active.HUD != null && Scene2d.Active.HUD.DisableInput) && (Parent?.Name != "Dash");
            if (_disableInputCooldownTicks > 0)
                disableInput = true;

            // handle mouse selection change
            if (Visible && !Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse && PlayerManager.Singleton.Players.Count > 0)
            {
                if (PlayerManager.Singleton.Players[0].Controller.GetControllerType() == ParisInputType.Keyboard ||
                    PlayerManager.Singleton.Players[0].Controller.GetControllerType() == ParisInputType.Touch)
                {
                    // Hover selection runs only when the mouse moved or was just clicked. It takes
                    // the first hovered item that differs from the current one and stops there.
                    if (InputManagerBase.Singleton.GetMouseDeltaPosition().Length() > 0 || InputManagerBase.Singleton.IsMouseButtonJustClicked(ParisMouseButton.Left))
                    {
                        for (int i = 0; i < Items.Count; i++)
                        {
                            //test mouse position
                            if (!disableInput && Items[i].IsMouseOver(AnchoredPosition2D, Centered))
                            {
                                if (_selectedItem != i)
                                {
                                    _selectedItem = i;
                                    PlaySound();
                                    HasChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (Visible && Renderer.Singleton.HasTouch && EngineSettings.Singleton.MenuAllowTouch)
            {
                // On a tap, every touchable item under the point is selected and accepted.
                // Touchable is set only for items drawn in the last Render, so rows scrolled out
                // of view cannot be tapped.
                if (InputManagerBase.Singleton.IsMouseButtonJustClicked(ParisMouseButton.Left))
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (!disableInput && Items[i].Touchable && Items[i].IsMouseOver(AnchoredPosition2D, Centered, AllowSelectingDisabled))
                        {
                            _selectedItem = i;
                            PlaySound();
                            HasChanged = true;
                            Accept();
                        }
                    }
                }
                else
                {
                    // Without a tap, touching over an item moves the selection silently, without
                    // sound or Accept.
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (!disableInput && Items[i].Touchable && Items[i].IsMouseOver(AnchoredPosition2D, Centered, AllowSelectingDisabled))
                        {
                            _selectedItem = i;
                            HasChanged = true;
                        }
                    }
                }
            }

            // Pointer input can land on a disabled item. Stepping once lets the Selection setter
            // move on to the next selectable item.
            if (IsMenuFocus && SelectedItem != null && !AllowSelectingDisabled && SelectedItem.Disabled && !AllHiddenOrDisabled())
                Selection++;

            for (int i = 0; i < Items.Count; i++)
            {
                // Each item is told whether it is selected and whether the pointer is over it.
                Items[i].Tick(Selection == i, Selection == i && IsMouseOverSelection(), deltaTime);
            }

            if (Visible && !Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse && PlayerManager.Singleton.Players.Count > 0)
            {
                if (PlayerManager.Singleton.Players[0].Controller.GetControllerType() == ParisInputType.Keyboard)
                {
                    if (IsMouseOverSelection())
                    {
                        // The keyboard-and-mouse path passes the held button state, while the
                        // touch path below passes only a fresh tap.
                        SelectedItem.HandleMouseHover(InputManagerBase.Singleton.GetMousePosition(), InputManagerBase.Singleton.IsMouseButtonClicked(ParisMouseButton.Left), AnchoredPosition2D, Centered);
                    }
                }
            }

            if (Visible && Renderer.Singleton.HasTouch && EngineSettings.Singleton.MenuAllowTouch)
            {
                if (IsMouseOverSelection())
                {
                    SelectedItem.HandleMouseHover(InputManagerBase.Singleton.GetMousePosition(), InputManagerBase.Singleton.IsMouseButtonJustClicked(ParisMouseButton.Left), AnchoredPosition2D, Centered);
                }
            }
        }

        public void MoveUp()
        {
            if (Items.Count > 0)
            {
                int old = Selection;
                Selection--;
                // Sound and cursor restart happen only on a real change, for example not when the
                // only selectable item wraps back onto itself.
                if (Selection != old)
                {
                    PlaySound();
                    if (_cursorAnim != null) _cursorAnim.Reset();
                    HasChanged = true;
                }
            }
        }

        public void MoveDown()
        {
            if (Items.Count > 0)
            {
                int old = Selection;
                Selection++;
                if (Selection != old)
                {
                    PlaySound();
                    if (_cursorAnim != null) _cursorAnim.Reset();
                    HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Returns a unit vector on the dominant axis, pointing from the neighboring selectable
        /// item toward the current one: +Y means the neighbor lies above. Wrapping flips the sign.
        /// Example: rows at y 0, 16 and 32 with the last selected, the forward neighbor wraps to y
        /// 0, giving +1, which flips to -1. Down therefore keeps moving forward.
        /// </summary>
        private Vector2 GetDirection(bool up)
        {
            Vector2 toReturn = Vector2.Zero;
            var current = SelectedItem;
            if (current != null && Items.Count > 1)
            {
                bool wrapped = false;
                var next = GetNextItem(up, out wrapped);
                // The next != current check yields a zero vector when the scan wraps back onto the
                // current item.
                if (next != null && next != current)
                {
                    if (Math.Abs(current.Position2D.X - next.Position2D.X) > Math.Abs(current.Position2D.Y - next.Position2D.Y))
                        toReturn.X = current.Position2D.X > next.Position2D.X ? 1 : -1;
                    else toReturn.Y = current.Position2D.Y > next.Position2D.Y ? 1 : -1;
                    if (wrapped)
                        toReturn *= -1;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Scans from the neighbor in the given direction and wraps at most once. It returns the
        /// first selectable item, which can be the current one when it is the only one, and null
        /// when nothing is selected.
        /// </summary>
        private SelectionItem GetNextItem(bool up, out bool wrapped)
        {
            wrapped = false;
            var current = SelectedItem;
            if (current != null)
            {
                int index = Selection;
                index += up ? -1 : 1;
                while (index != Selection)
                {
                    if (index < 0)
                    {
                        index = Items.Count - 1;
                        wrapped = true;
                    }
                    else if (index >= Items.Count)
                    {
                        index = 0;
                        wrapped = true;
                    }
                    if ((AllowSelectingDisabled || !Items[index].Disabled) && !Items[index].Hidden)
                        return Items[index];
                    index += up ? -1 : 1;
                }
            }
            return null;
        }

        public override void PressedDown()
        {
            base.PressedDown();
            // Picks whichever step direction lands on an item lying visually below. In a vertical
            // list, the previous item is above, so the forward step is used.
            if (GetDirection(true).Y < 0) MoveUp();
            else if (GetDirection(false).Y < 0)
            {
                MoveDown();
            }
        }

        public override void PressedUp()
        {
            base.PressedUp();
            if (GetDirection(true).Y > 0) MoveUp();
            else if (GetDirection(false).Y > 0)
            {
                MoveDown();
            }
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            if (GetDirection(true).X < 0) MoveUp();
            else if (GetDirection(false).X < 0)
            {
                MoveDown();
            }
            // Runs after any move, so a newly selected item receives the press as well.
            if (SelectedItem != null) SelectedItem.PressedLeft(); 
        }

        public override void PressedRight()
        {
            base.PressedRight();
            if (GetDirection(true).X > 0) MoveUp();
            else if (GetDirection(false).X > 0)
            {
                MoveDown();
            }
            if (SelectedItem != null) SelectedItem.PressedRight();
        }

        public override void Accept()
        {
            base.Accept();
            // Items that cannot accept play no confirm sound.
            if (SelectedItem != null && SelectedItem.CanAccept)
            {
                SelectedItem.Select();
                AudioManager.Singleton.PlaySound(ConfirmSound);
            }
        }

        public override void MenuActionX()
        {
            base.MenuActionX();
            if (SelectedItem != null)
            {
                SelectedItem.MenuActionX(); 
            }
        }

        public override void MenuActionY()
        {
            base.MenuActionY();
            if (SelectedItem != null)
            {
                SelectedItem.MenuActionY();
            }
        }

        /// <summary>
        /// Set the selection state to the previous selection state
        /// </summary>
        public void ResetToPreviousSelection()
        {
            // Goes through the setter, so the saved index is wrapped and skipped past hidden items
            // again.
            Selection = _previousSelection;
        }

        private void UpdateBasePosition()
        {
            // Windowing applies only when MaxShownItems limits the list.
            if (MaxShownItems > 0 && Items.Count > 0)
            {
                if (ShowSelection)
                {
                    // visItems counts visible rows between the window top and the selection, which
                    // is the selection's row within the window.
                    int visItems = 0;
                    int totalVisItems = 0;
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (!Items[i].Hidden)
                        {
                            totalVisItems++;
                            if (i >= BasePosition && i < Selection)
                                visItems++;
                        }
                    }
                    int upLimit = Math.Min(Items.Count, OffsetList);
                    // downLimit means the selection has entered the bottom margin. A visItems
                    // value under upLimit means it is in the top margin or above the window.
                    var downLimit = visItems >= MaxShownItems - OffsetList;
                    if (visItems < upLimit || downLimit)
                    {
                        int newBasePosition = Selection;

                        visItems = 0;

                        // Below the selection, the window keeps OffsetList rows when scrolling
                        // down, or all remaining rows when the window is being rebuilt from above.
                        int downShown = downLimit ? OffsetList : MaxShownItems - OffsetList - 1;
                        int maxBasePosition = Selection;
                        for (int i = Selection + 1; i < Items.Count && downShown > 0; i++)
                        {
                            if (!Items[i].Hidden)
                            {
                                downShown--;
                                maxBasePosition = i;
                            }
                        }

                        // Walks back from the last row to keep until MaxShownItems visible rows
                        // fit. Example: 10 items, 4 shown, OffsetList 1, base 0, selection 3 gives
                        // visItems 3 ≥ 3, so maxBasePosition 4 and base 1. A wrap from 9 to 0
                        // gives visItems 0, so downShown 2, maxBasePosition 2 and base 0.
                        for (int i = maxBasePosition; i >= 0 && visItems < MaxShownItems; i--)
                        {
                            if (!Items[i].Hidden)
                            {
                                newBasePosition = i;
                                visItems++;
                            }
                        }
                        BasePosition = newBasePosition;
                    }
                    else
                    {
                        // Reached when the top-margin check passed; moves the window up only so
                        // that OffsetList visible rows stay above the selection.
                        if (Selection < BasePosition + OffsetList)
                        {
                            int newBasePosition = Selection;
                            for (int count = OffsetList, i = newBasePosition - 1; i >= 0 && count > 0; i--)
                            {
                                if (!Items[i].Hidden)
                                {
                                    count--;
                                    newBasePosition = i;
                                }
                            }
                            BasePosition = newBasePosition;
                        }
                    }
                }
                else BasePosition = Selection;
            }
        }

        /// <summary>
        /// Plays the sound associated with the menu move.
        /// </summary>
        private void PlaySound()
        {
            AudioManager.Singleton.PlaySound(MoveSound);
        }

        public bool IsMouseOverAnItem()
        {
            // Tests every item, hidden or not, against Position2D rather than the
            // AnchoredPosition2D used in Tick.
            for (int i = 0; i < Items.Count; i++)
            {
                //test mouse position
                if (Items[i].IsMouseOver(Position2D, Centered))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the time elapsed on the cursor animation and scrolling.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // reset cursor position
            _cursorAnim.Reset();
            // Applies the configured animation names after restarting, so a reset does not leave a
            // previous animation playing.
            if (!CursorAnimID.IsEmpty)
                _cursorAnim.CurrentAnimationName = CursorAnimID.ID;
            _offCursorAnim.Reset();
            if (!OffCursorAnimID.IsEmpty)
                _offCursorAnim.CurrentAnimationName = OffCursorAnimID.ID;

            ResetSelection();
            // Scroll arrows and thumb stay hidden until the first Reset.
            ScrollVisible = true;
        }

        /// <summary>
        /// Resets the selection and scroll.
        /// </summary>
        public void ResetSelection()
        {
            BasePosition = 0;
            // Zeroing the backing field first makes the assignment below a zero step, treated as
            // +1, so a hidden or disabled first item is skipped forward.
            _selectedItem = 0;
            Selection = 0;
            HasChanged = false;
            _disableInputCooldownTicks = 2;
        }

        /// <summary>
        /// Draws the currently selected cursor.
        /// </summary>
        private void RenderCursor()
        {
            // The cursor needs a ready, non-empty list with a selectable item, focus or
            // RenderAsActiveWhenNotInFocus, and an animation ID.
            if (Ready && Items.Count > 0 && !AllHiddenOrDisabled() && (IsMenuFocus || RenderAsActiveWhenNotInFocus) && !CursorAnimID.IsEmpty)
                _cursorAnim.Render();
        }

        /// <summary>
        /// Renders the selection menu.
        /// </summary>
        public override void Render()
        {
            base.Render();
            if (Visible)
            {
                Renderer renderer = Renderer.Singleton;

                // The cursor follows the selected item's layout offset from RefreshPositioning.
                if (Items.Count > 0 && Selection < Items.Count)
                    _cursorAnim.SetPosition(CursorOffset + Position2D + Items[Selection].Position2D);

                // Arrows appear only when the list is longer than the window, or in editor mode.
                // The bottom arrow is the same texture flipped vertically.
                if (ScrollVisible && _scrollArrow != null && MaxShownItems > 0 && (MaxShownItems < Items.Count || ContextManager.Singleton.EditorMode))
                {
                    // arrow should be drawn...
                    Color tint = renderer.ForcedTextColor != null ? renderer.ForcedTextColor.Value : Color.White;
                    // top arrow
                    renderer.DrawTexture(_scrollArrow, Vector2.Zero, Vector2.Zero, Position2D + _arrowUpPos, Vector2.Zero, tint, GetRenderPriority());

                    // bottom arrow
                    renderer.DrawTexture(_scrollArrow, Vector2.Zero, Vector2.Zero, Position2D + _arrowDownPos, Vector2.Zero,
                        0f, Vector2.Zero, SpriteEffects.FlipVertically, tint, GetRenderPriority());
                }
                if (ScrollVisible && _scrollThumb != null && MaxShownItems > 0 && (MaxShownItems < Items.Count || ContextManager.Singleton.EditorMode))
                {
                    int position = BasePosition;
                    // The thumb moves over Count - MaxShownItems base positions. Example: 10 items
                    // and 4 shown with base 3 gives 3/6, which is half of the track between the
                    // up-arrow Y and the track end. In editor mode this is zero, so Render draws
                    // no thumb.
                    int divideBy = ContextManager.Singleton.EditorMode ? 0 : (Items.Count - MaxShownItems);
                    if (divideBy > 0)
                    {
                        Color tint = renderer.ForcedTextColor != null ? renderer.ForcedTextColor.Value : Color.White;
                        Vector2 targetPosition = new Vector2(ArrowOffset.X - 1, _arrowUpPos.Y + (((float)position / divideBy) * (ScrollThumbVerticalSizeOffset + _arrowDownPos.Y - 1)));
                        renderer.DrawTexture(_scrollThumb, Vector2.Zero, Vector2.Zero, Position2D + targetPosition, Vector2.Zero, tint, GetRenderPriority());
                    }
                }

                int itemsToDraw = MaxShownItems > 0 ? MaxShownItems : Items.Count;
                int basePosition = BasePosition;
                Vector2 targetBasePosition = Position2D;
                // A closed dropdown draws only the selected item, with the base shifted up by its
                // row distance from the window top so that it sits at the origin.
                if (!ContextManager.Singleton.EditorMode && DropdownMode && !IsMenuFocus)
                {
                    itemsToDraw = 1;
                    basePosition = Selection;
                    targetBasePosition -= Offset * (Selection - BasePosition);
                }
                if (DropdownMode && IsMenuFocus && _previousSelection >= 0 && _previousSelection < Items.Count)
                {
                    // While the dropdown is open, the selection held when focus was gained is
                    // drawn unhighlighted at a base that subtracts the item's own offset, on the
                    // row RefreshPositioning leaves free.
                    Items[_previousSelection].Render(Position2D - Items[_previousSelection].Position2D, false, Centered, GetRenderPriority());
                }
                int itemsDrawn = 0;

                //Render cursor before items if setting shows it behind
                if (!CursorDrawnOver) RenderCursor();

                // Touchable is cleared for all items so that only rows drawn this frame accept
                // touch.
                for (int i = 0; i < Items.Count; i++) 
                    Items[i].Touchable = false;

                for (int i = basePosition; itemsDrawn < itemsToDraw && i < Items.Count; i++)
                {
                    if (!Items[i].Hidden)
                    {
                        // For the selected, enabled row, the accept button glyph is drawn
                        // right-aligned 2 pixels to its left.
                        if (CursorIsConfirmButton && Items.Count > 0 && Selection < Items.Count && i == Selection &&  Ready &&(AllowSelectingDisabled || !Items[i].AppearDisabled) && (IsMenuFocus || RenderAsActiveWhenNotInFocus))
                        {
                            GamePadButtonType button;
                            BaseController.GetDefaultButtonsForAction((Controller == null) ? MenuController.DefaultController : Controller, Controller.MenuAccept, out button, _tempButtonList);
                            int extraNum = 1;
                            float heightOffset = renderer.ButtonRender.MeasureButtonCombo(button, _tempButtonList, extraNum).Y;
                            //Particular handling because arrows are shifted 1 y with no buffer area, making them look misaligned compared to normal text rendering/editor.
                            Vector2 buttonPosOffset = new Vector2(0, -heightOffset / 4);
                            renderer.ButtonRender.RenderButtonCombo(button, _tempButtonList, extraNum, Position2D + Items[i].Position2D - new Vector2(2, 0) - buttonPosOffset,
                                Renderer.Alignment.Right, Color.White, GetRenderPriority(), false);
                        }

                        bool isSelected = i == Selection;

                        // Off-cursors on unselected rows are drawn before or after the row,
                        // matching CursorDrawnOver.
                        if (!isSelected && !CursorDrawnOver && !OffCursorAnimID.IsEmpty)
                        {
                            _offCursorAnim.SetPosition(OffCursorOffset + Position2D + Items[i].Position2D);
                            _offCursorAnim.Render();
                        }
                        // The row is highlighted only when it is selected, ready and selectable,
                        // the control has focus or RenderAsActiveWhenNotInFocus is set, and
                        // ShowSelection is on.
                        Items[i].Render(targetBasePosition, isSelected && Ready && (AllowSelectingDisabled || !Items[i].Disabled)
                            && (IsMenuFocus || RenderAsActiveWhenNotInFocus) && ShowSelection, Centered, GetRenderPriority());

                        Items[i].Touchable = true;
                        itemsDrawn++;

                        if (!isSelected && CursorDrawnOver && !OffCursorAnimID.IsEmpty)
                        {
                            _offCursorAnim.SetPosition(OffCursorOffset + Position2D + Items[i].Position2D);
                            _offCursorAnim.Render();
                        }
                    }
                }
                if (CursorDrawnOver) RenderCursor();
            }
        }

        public void ResetTouchableStatus()
        {
            for (int i = 0; i < Items.Count; i++) Items[i].Touchable = false;
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            Renderer renderer = Renderer.Singleton;
            Vector2 cursor = Position2D;
            // The editor preview uses placeholder labels, two rows when the list is unlimited.
            int itemsToDraw = MaxShownItems > 0 ? MaxShownItems : 2;
            if (!CursorAnimID.IsEmpty)
            {
                if (_cursorAnim.CurrentAnimationID != CursorAnimID.GetAnimID())
                    _cursorAnim.CurrentAnimationID = CursorAnimID.GetAnimID();
            }
            _cursorAnim.SetPosition(CursorOffset + Position2D);
            _cursorAnim.Render();

            if (!OffCursorAnimID.IsEmpty)
            {
                if (_offCursorAnim.CurrentAnimationID != OffCursorAnimID.GetAnimID())
                    _offCursorAnim.CurrentAnimationID = OffCursorAnimID.GetAnimID();
            }
            _offCursorAnim.SetPosition(OffCursorOffset + Position2D + Offset);
            _offCursorAnim.Render();

            for (int i = 0; i < itemsToDraw; i++)
            {
                renderer.DrawTextAligned(renderer.DebugFontID, cursor, "Item " + (i + 1).ToString(),
                    Color.White, Color.Transparent, Centered ? Renderer.Alignment.Centered : Renderer.Alignment.Left);
                cursor += Offset;
            }
            if (CursorIsConfirmButton)
            {
                cursor -= Position2D;
                GamePadButtonType button;
                BaseController.GetDefaultButtonsForAction((Controller == null) ? MenuController.DefaultController : Controller, Controller.MenuAccept, out button, _tempButtonList);
                renderer.ButtonRender.RenderButtonCombo(button, _tempButtonList, 0, Position2D - CursorOffset, Renderer.Alignment.Right, Color.White, 0, false);
            }

            //arrow stuff:
            if (_scrollThumb != null)
            {
                Vector2 arrowSize = _scrollArrow != null ? new Vector2(_scrollArrow.Width, _scrollArrow.Height) : Vector2.Zero;
                // Recomputes the arrow positions for the preview row count, because
                // RefreshPositioning uses the live item count instead.
                _arrowDownPos = (itemsToDraw * Offset) + new Vector2(ArrowOffset.X, -ArrowOffset.Y - arrowSize.Y);
                _arrowUpPos = ArrowOffset - Offset + new Vector2(0, -arrowSize.Y);
                Color tint = renderer.ForcedTextColor != null ? renderer.ForcedTextColor.Value : Color.White;
                Vector2 topScrollPos = new Vector2(ArrowOffset.X - 1, _arrowUpPos.Y);
                Vector2 bottomScrollPos = new Vector2(ArrowOffset.X - 1, _arrowUpPos.Y  + (ScrollThumbVerticalSizeOffset + _arrowDownPos.Y - 1));
                renderer.DrawTexture(_scrollThumb, Vector2.Zero, Vector2.Zero, Position2D + topScrollPos, Vector2.Zero, tint, GetRenderPriority());
                
                // Marks the end of the thumb track with a translucent green thumb while the object
                // is selected in the editor.
                if (Selected)
                    renderer.DrawTexture(_scrollThumb, Vector2.Zero, Vector2.Zero, Position2D + bottomScrollPos, Vector2.Zero, new Color(127, 255, 127, 192), GetRenderPriority());
            }
        }

        public override Rectangle GetSelectionZone()
        {
            Vector2 letterSize = Renderer.Singleton.MeasureString(Renderer.Singleton.DebugFontID, "TEST");
            // The box starts one text height above Position and is at least 40 wide and 16 tall.
            Rectangle box = new Rectangle((int)Position.X, (int)(Position.Y - letterSize.Y),
                (int)Math.Max(40, MaxShownItems * Offset.X), (int)Math.Max(16, MaxShownItems * Offset.Y));
            return box;
        }

        /// <summary>
        /// Call this if you change the position of any elements.
        /// </summary>
        public void RefreshPositioning()
        {
            // Starting at minus BasePosition rows puts the base item at zero offset. Hidden items
            // before the base still advance, so the negative start cancels exactly. Example: base
            // 2 with Offset (0,16) puts item 0 at -32, item 1 at -16 even if hidden, and item 2 at
            // 0.
            Vector2 selector = -(BasePosition * Offset);
            //if window is open, move down
            if (IsMenuFocus && DropdownMode) selector += Offset;

            int itemsToDraw = MaxShownItems > 0 ? MaxShownItems : Items.Count;
            int visItemsDrawn = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Position2D = selector;

                // Every item's touch zone uses the off-cursor's current frame at that item's
                // offset. A hidden frame gives an empty zone.
                Rectangle rect = _offCursorAnim.GetCurrentFrameRect(out bool hidden, true);
                if (hidden)
                {
                    Items[i].TouchSelectionZone = Rectangle.Empty;
                }
                else
                {
                    Items[i].TouchSelectionZone = new Rectangle(
                        (int)Position2D.X + (int)selector.X + (int)OffCursorOffset.X + (int)_offCursorAnim.CurrentFrame.Pos.X,
                        (int)Position2D.Y + (int)selector.Y + (int)OffCursorOffset.Y + (int)_offCursorAnim.CurrentFrame.Pos.Y,
                        rect.Width, rect.Height);
                }
                // Hidden items after the base take no row, so later rows close up.
                if (!Items[i].Hidden)
                {
                    visItemsDrawn++;
                    selector += Offset;
                }
                else if(i < BasePosition)
                {
                    selector += Offset;
                }
            }

            // position for up arrow
            Vector2 arrowSize = _scrollArrow != null ? new Vector2(_scrollArrow.Width, _scrollArrow.Height) : Vector2.Zero;
            // The down arrow sits after the last shown row and the up arrow one row above the
            // first, both shifted by the arrow height. Example: Offset (0,16), ArrowOffset
            // (70,-5), an 8-pixel arrow and 4 rows give down (70,61) and up (70,-29).
            _arrowDownPos = (itemsToDraw * Offset) + new Vector2(ArrowOffset.X, -ArrowOffset.Y - arrowSize.Y);
            _arrowUpPos = ArrowOffset - Offset + new Vector2(0, -arrowSize.Y);

            // Keeps the cursor on the selected item after the layout changes.
            if (Items.Count > 0 && Selection < Items.Count)
                _cursorAnim.SetPosition(CursorOffset + Position2D + Items[Selection].Position2D);
        }
    }
}
