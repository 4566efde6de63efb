/*
 * Shows a list of menu items as a row or column of animated parts that scroll and wrap around as
 * the selection moves, and stay still when there are fewer items than a threshold. Callers fill it
 * through Add, which builds a fixed pool of CarouselPart objects and lays them out centred on the
 * control. UpdateParts then maps item infos onto parts around the selected index, and
 * UpdatePartAnim picks each part's background, overlay and text state. The Pressed handlers set a
 * target index and a scroll direction. Tick slides the parts, rotates their positions when one
 * leaves CarouselBounds, and calls FinishCarouselScroll to commit the selection and snap the parts
 * to their rest slots. In editor mode several property setters rebuild a preview from simulated
 * items.
 */
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using static CalteRia.Graphics.Renderer;
using CalteRia.System.Localisation;
using System;
using System.Collections.Generic;
using System.Linq;
using Paris;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class CarouselControl : MenuObject
    {

        /// <summary>
        /// Backing field for BackgroundAnimPath. Each CarouselPart created by Add loads its
        /// background set from this value, so outside editor mode a new value only affects parts
        /// built afterwards.
        /// </summary>
        string _backgroundAnimPath;
        /// <summary>
        /// Backing field for OverlayAnimPath. CarouselPart.SetupOverlay reads the public property,
        /// so each part gets the value that is current when its overlay is set up.
        /// </summary>
        string _overlayAnimPath;

        /// <summary>
        /// In the editor preview this supplies the selected animation of simulated items and,
        /// through RenderEditor, every part's SelectedAnimID. UpdatePartsToShowEditor binds its
        /// Source to part 0's background.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Editor")]
        [global::System.ComponentModel.Description("Selected Background animation ID. Only for Editor preview.")]
        public AnimationID BackgroundSelectedAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Read by UpdatePartAnim. When false, both overlay texts are hidden on every part that is
        /// not the highlighted one, which means on all parts while a scroll runs.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("When the item is not selected render the overlay text")]
        public bool DrawOverlayTextWhenUnselected { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Editor")]
        [global::System.ComponentModel.Description("Unselected Background animation ID. Only for Editor preview.")]
        public AnimationID BackgroundUnselectedAnim { get; set; } = new AnimationID();

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Background animation path")]
        public string BackgroundAnimPath
        {
            get
            {
                return _backgroundAnimPath;
            }
            set
            {
                _backgroundAnimPath = value;
                // The preview rebuild is skipped while the context reports it is serializing, so
                // loading a stored value does not rebuild the parts mid-load.
                if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
                    UpdatePartsToShowEditor();
            }
        }

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay animation path")]
        public string OverlayAnimPath
        {
            get
            {
                return _overlayAnimPath;
            }
            set
            {
                _overlayAnimPath = value;
                // Only part 0's overlay is reloaded here. The other parts get the new path in
                // RenderEditor, which re-inits every overlay on each editor frame.
                if (ContextManager.Singleton.EditorMode)
                {
                    if (_parts.Count > 0)
                    {
                        _parts[0].Overlay.AnimationSetPath = _overlayAnimPath;
                        _parts[0].Overlay.Init();
                    }
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Editor")]
        [global::System.ComponentModel.Description("Simulates how many items there are in the carousel. Only for Editor preview.")]
        public int NumberOfItemsToSimulate
        {
            get
            {
                return _numberOfItemsToSimulate;
            }
            set
            {
                // In editor mode each assignment clears the real items and rebuilds that many
                // placeholder items. Zero or a negative value leaves the preview empty.
                _numberOfItemsToSimulate = value;
                if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
                    UpdatePartsToShowEditor();
            }
        }

        /// <summary>
        /// Passed to each part in Add and re-applied in RenderEditor. When true, the overlay
        /// follows anchor 0 of the background's current frame and OverlayOffset is not used.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Does the overlay use an Anchor in the Background anim (anchor 0) or does it use the offset?")]
        public bool OverlayUseAnchor { get; set; }

        /// <summary>
        /// Assigned to a part's first text control only in the CarouselPart constructor, so parts
        /// that already exist keep the case they were built with.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Case of Overlay text 1")]
        public TextCase OverlayTextCase1 { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Case of Overlay text 2")]
        public TextCase OverlayTextCase2 { get; set; }

        /// <summary>
        /// Like the text case, this is applied to a part's text control only when the part is
        /// constructed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Editor")]
        [global::System.ComponentModel.Description("Text alignement for overlay text 1.")]
        public Alignment OverlayText1Alignement { get; set; } = Alignment.Left;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Editor")]
        [global::System.ComponentModel.Description("Text alignement for overlay text 2.")]
        public Alignment OverlayText2Alignement { get; set; } = Alignment.Left;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("How many carousel items it takes to become an actual carousel that moves parts when selection changes + shows repeated items on either side; below that threshold, there is no movement.")]
        public int CarouselItemThreshold
        {
            get
            {
                return _carouselItemThreshold;
            }
            set
            {
                _carouselItemThreshold = value;
                if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
                    UpdatePartsToShowEditor();
                // Keeps CarouselPartsShownMinimum at least as large as the threshold. That setter
                // clamps the same way, so either order of assignment ends with minimum >=
                // threshold. For example, minimum 4 then threshold 5 gives 5, and threshold 5 then
                // minimum 7 gives 7.
                CarouselPartsShownMinimum = Math.Max(CarouselPartsShownMinimum, CarouselItemThreshold);
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("How many parts are shown on the carousel.")]
        public int CarouselPartsShownMinimum
        {
            get
            {
                return _caroulselPartsShownMinimum;
            }
            set
            {
                // Clamped so the value never falls below the threshold: with threshold 5,
                // assigning 3 stores 5. Add uses minimum minus threshold to decide how many extra
                // wrap-around parts to create.
                _caroulselPartsShownMinimum = Math.Max(value, CarouselItemThreshold);
                if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
                    UpdatePartsToShowEditor();
            }
        }

        /// <summary>
        /// Tick compares the control's Position2D plus a part's local position against these edges,
        /// so the rectangle is in the same space as Position2D, not local to the control.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Bounds outside which we assume the carousel parts will not be visible.")]
        public Microsoft.Xna.Framework.Rectangle CarouselBounds { get => _carouselBounds; set => _carouselBounds = value; }

        /// <summary>
        /// _parts is the pool of visual slots, ordered left to right or top to bottom; _itemInfo
        /// holds the data entries. Once the threshold is reached the pool stops growing, and
        /// UpdateParts decides which item each slot shows.
        /// </summary>
        List<CarouselPart> _parts = new List<CarouselPart>();
        List<CarouselItemInfo> _itemInfo = new List<CarouselItemInfo>();

        /// <summary>
        /// _desiredSelectionIndex is the item index a running scroll will commit, and
        /// _selectionIndex is the committed one. _scrollingDir is 0 when idle, +1 while parts slide
        /// toward +X or +Y, and -1 toward -X or -Y.
        /// </summary>
        int _desiredSelectionIndex = 0;
        int _selectionIndex = 0;
        int _scrollingDir = 0;

        /// <summary>
        /// Units per second along the carousel axis. Tick adds direction * MovementSpeed *
        /// deltaTime, so at 100 with a 0.016 s frame each part moves 1.6 units.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Speed of the scrolling")]
        public float MovementSpeed { get; set; } = 100;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Sound to play when scrolling.")]
        public global::CalteRia.Audio.SoundID MoveSound { get; set; } = new global::CalteRia.Audio.SoundID();

        /// <summary>
        /// Rest position of each part relative to the control, index for index with _parts. Add
        /// fills it, and Tick and FinishCarouselScroll use it both as the slot grid and as the
        /// finish line of a scroll.
        /// </summary>
        List<Microsoft.Xna.Framework.Vector2> _desiredPartPositions = new List<Vector2>();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay offset position relative to Background. See OverlayUseAnchor.")]
        public Microsoft.Xna.Framework.Vector2 OverlayOffset { get; set; } = Microsoft.Xna.Framework.Vector2.Zero;

        /// <summary>
        /// Added to the overlay's position on every render, so a change shows up on existing parts
        /// at once.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 1 offset position relative to Overlay.")]
        public Microsoft.Xna.Framework.Vector2 OverlayTextOffset1 { get; set; } = Microsoft.Xna.Framework.Vector2.Zero;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 2 offset position relative to Overlay.")]
        public Microsoft.Xna.Framework.Vector2 OverlayTextOffset2 { get; set; } = Microsoft.Xna.Framework.Vector2.Zero;

        /// <summary>
        /// Read by CarouselPart.Render each frame, so it takes effect on existing parts
        /// immediately. It hides only the overlay animation, not the texts.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Hide the background.")]
        public bool HideOverlayBackground { get; set; } = false;

        /// <summary>
        /// Assigned to a part's first text control in its constructor; reassigning this property
        /// later does not change parts that already exist.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Draw Overlay text 1 with this font.")]
        public global::CalteRia.Graphics.Font.FontID OverlayTextFont1 { get; set; } = new global::CalteRia.Graphics.Font.FontID();

        /// <summary>
        /// UpdatePartAnim picks this or the unselected colour on each refresh, so a new value
        /// appears after the next selection change, Add or SetItemDisabled.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 1 color.")]
        public Microsoft.Xna.Framework.Color OverlayTextColor1 { get; set; } = Microsoft.Xna.Framework.Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 1 color, unselected.")]
        public Microsoft.Xna.Framework.Color OverlayTextUnselectedColor1 { get; set; } = Microsoft.Xna.Framework.Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 1 color.")]
        public Microsoft.Xna.Framework.Color OverlayOutlineTextColor1 { get; set; } = Microsoft.Xna.Framework.Color.Black;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 1 color, unselected.")]
        public Microsoft.Xna.Framework.Color OverlayOutlineTextUnselectedColor1 { get; set; } = Microsoft.Xna.Framework.Color.Black;


        /// <summary>
        /// Like OverlayTextFont1, this is handed to the second text control only when a part is
        /// constructed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Draw Overlay text 2 with this font.")]
        public global::CalteRia.Graphics.Font.FontID OverlayTextFont2 { get; set; } = new global::CalteRia.Graphics.Font.FontID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 2 color.")]
        public Microsoft.Xna.Framework.Color OverlayTextColor2 { get; set; } = Microsoft.Xna.Framework.Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 2 color, unselected.")]
        public Microsoft.Xna.Framework.Color OverlayTextUnselectedColor2 { get; set; } = Microsoft.Xna.Framework.Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 2 color.")]
        public Microsoft.Xna.Framework.Color OverlayOutlineTextColor2 { get; set; } = Microsoft.Xna.Framework.Color.Black;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Overlay text 2 color, unselected.")]
        public Microsoft.Xna.Framework.Color OverlayOutlineTextUnselectedColor2 { get; set; } = Microsoft.Xna.Framework.Color.Black;

        /// <summary>
        /// Added as a full vector between consecutive slots in Add, so both components apply
        /// whichever axis is chosen. The part size contributes only along the chosen axis.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Distance between carousel parts.")]
        public Microsoft.Xna.Framework.Vector2 DistanceBetweenParts { get; set; } = Microsoft.Xna.Framework.Vector2.Zero;

        /// <summary>
        /// Chooses the scroll axis and which pair of Pressed handlers react: left and right when
        /// true, up and down when false.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Orientation of the carousel's selection, ")]
        public bool IsHorizontal { get; set; } = true;

        /// <summary>
        /// With the default threshold and shown minimum of 3, the third Add produces 5 parts: three
        /// item parts plus a wrap-around pair, since Add always adds at least two.
        /// </summary>
        private int _carouselItemThreshold = 3;
        private int _caroulselPartsShownMinimum = 3;
        private int _numberOfItemsToSimulate = 3;
        /// <summary>
        /// Becomes true after the first position rotation of a scroll. Tick tests for the finish
        /// line only after that, because as soon as a scroll starts the parts have already moved
        /// past their rest slots in the scroll direction.
        /// </summary>
        private bool _hasShiftedParts = false;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private Microsoft.Xna.Framework.Rectangle _carouselBounds = new Microsoft.Xna.Framework.Rectangle();

        /// <summary>
        /// These return the live lists, not new ones. Tick indexes _parts and DesiredPartPositions
        /// with the same indices, so their lengths must stay equal.
        /// </summary>
        public List<CarouselPart> AnimatedElements => _parts;
        public List<CarouselItemInfo> ItemsInfo => _itemInfo;

        public List<Microsoft.Xna.Framework.Vector2> DesiredPartPositions => _desiredPartPositions;

        public bool IsScrolling => _scrollingDir != 0;
        /// <summary>
        /// True once the item count reaches the threshold. Below it, UpdateParts maps items to
        /// parts one to one and Tick applies a selection change instantly without sliding.
        /// </summary>
        public bool IsCarousel => _itemInfo.Count >= CarouselItemThreshold;

        /// <summary>
        /// Raised by the SelectedIndex setter when the value changes and cleared at the start of
        /// every Tick, so it stays true from the change until the next Tick begins.
        /// </summary>
        public bool SelectionChanged { get; private set; } = false;

        public int SelectedIndex
        {
            get
            {
                return _selectionIndex;
            }
            set
            {
                int previousSelectedIndex = _selectionIndex;
                _selectionIndex = value;
                // UpdateParts runs even when the value is unchanged, so assigning the same index
                // still refreshes every part. SelectedInfo indexes _itemInfo with this value
                // directly, so it should lie within the item list.
                UpdateParts();
                if (previousSelectedIndex != _selectionIndex)
                    SelectionChanged = true;
            }
        }

        public CarouselItemInfo SelectedInfo
        {
            get
            {
                // Returns null when there are no items. SelectedIndex is an item index, not a part
                // index.
                return _itemInfo.Count > 0 ? _itemInfo[SelectedIndex] : null;
            }
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Reset()
        {
            base.Reset();
        }


        public override void Uninit()
        {
            base.Uninit();
            _parts.Clear();
            _itemInfo.Clear();
        }

        public override void Tick(float deltaTime)
        {
            // Cleared first, so a change made later in this Tick, such as the instant commit below
            // the threshold, is still visible to callers after Tick returns.
            SelectionChanged = false;

            base.Tick(deltaTime);

            // The selected flag passed to each part compares the part's index in the pool with
            // SelectedIndex.
            for (int i = 0; i < _parts.Count; i++)
                _parts[i].Tick(i == SelectedIndex, false, deltaTime);

            if (_scrollingDir != 0)
            {
                // Too few items to form a carousel, so the target is committed at once.
                // UpdateParts is called again after _scrollingDir is cleared, because the setter's
                // own refresh ran while scrolling and so highlighted no part.
                if (_itemInfo.Count < CarouselItemThreshold)
                {
                    SelectedIndex = _desiredSelectionIndex;
                    _scrollingDir = 0;
                    UpdateParts(_scrollingDir);

                }
                else
                {

                    // Every part slides by the same amount along the axis. For example, direction
                    // +1, speed 100 and deltaTime 0.02 move each part 2 units toward +X.
                    foreach (CarouselPart part in _parts)
                    {
                        if (IsHorizontal)
                            part.Position2D += Microsoft.Xna.Framework.Vector2.UnitX * _scrollingDir * MovementSpeed * deltaTime;
                        else
                            part.Position2D += Microsoft.Xna.Framework.Vector2.UnitY * _scrollingDir * MovementSpeed * deltaTime;
                    }

                    if (_scrollingDir > 0)
                    {
                        // Check if first part must be moved at the end
                        bool shouldMoveFirstOut = false;
                        if (IsHorizontal)
                        {
                            // Tests the last part's own position point in the control's space
                            // against the right or bottom edge; the part's size is not added here.
                            if (Position2D.X + _parts[_parts.Count - 1].Position2D.X > CarouselBounds.Right)
                                shouldMoveFirstOut = true;
                        }
                        else
                        {
                            if (Position2D.Y + _parts[_parts.Count - 1].Position2D.Y > CarouselBounds.Bottom)
                                shouldMoveFirstOut = true;
                        }

                        if (shouldMoveFirstOut)
                        {
                            // Rotates positions toward the end, so each part takes the position of
                            // the one before it and the position of the part that left the bounds
                            // is dropped. The loop runs backwards so each source is read before it
                            // is overwritten.
                            for (int i = _parts.Count - 1; i >= 1; i--)
                            {
                                _parts[i].Position2D = _parts[i - 1].Position2D;
                            }
                            // Part 0 still holds its old position and moves back by one slot
                            // spacing: desired[0] + (old - desired[1]) equals old - (desired[1] -
                            // desired[0]). With slots at -270 and -160 and part 0 at -250, it
                            // lands at -360.
                            _parts[0].Position2D = _desiredPartPositions[0] + (_parts[0].Position2D - _desiredPartPositions[1]);
                            // Each part now sits where its predecessor was, so offset -1 gives it
                            // the item its predecessor showed and the picture stays continuous.
                            // The new part 0 receives the item one before.
                            UpdateParts(-1);
                            _hasShiftedParts = true;
                        }
                    }
                    else if (_scrollingDir < 0)
                    {
                        // Check if last part must be moved at front
                        bool shouldMoveLastOut = false;
                        // When moving toward -X or -Y the test uses part 0's far edge, so the size
                        // of its current background frame is needed. The leading part must be
                        // entirely past the left or top bound.
                        Microsoft.Xna.Framework.Vector2 partSize = ParisMath.Size(_parts[0].Background.GetCurrentFrameRect(true));
                        if (IsHorizontal)
                        {
                            if (Position2D.X + _parts[0].Position2D.X + partSize.X < CarouselBounds.Left)
                                shouldMoveLastOut = true;
                        }
                        else
                        {
                            if (Position2D.Y + _parts[0].Position2D.Y + partSize.Y < CarouselBounds.Top)
                                shouldMoveLastOut = true;
                        }

                        if (shouldMoveLastOut)
                        {
                            // Mirror of the forward case: each part takes the next part's
                            // position, iterating upward so each source is read before it is
                            // overwritten.
                            for (int i = 0; i < _parts.Count - 1; i++)
                            {
                                _parts[i].Position2D = _parts[i + 1].Position2D;
                            }
                            // The last part moves one slot spacing beyond its old position,
                            // because desired[last] + (old - desired[last-1]) equals old +
                            // spacing. UpdateParts(1) then gives each part the item its successor
                            // showed.
                            _parts[_parts.Count - 1].Position2D = _desiredPartPositions[_parts.Count - 1] + (_parts[_parts.Count - 1].Position2D - _desiredPartPositions[_parts.Count - 2]);
                            UpdateParts(1);
                            _hasShiftedParts = true;
                        }
                    }

                    // Check if desired location was passed;
                    // don't do this on move frame because it wraps around
                    if (_hasShiftedParts)
                    {
                        // The scroll ends when the trailing part reaches its rest slot: part 0
                        // crossing desired[0] when moving forward, or the last part crossing its
                        // own slot when moving back. FinishCarouselScroll removes any overshoot by
                        // snapping.
                        bool finished = false;
                        if (IsHorizontal)
                        {
                            if ((_scrollingDir > 0 && _parts[0].Position2D.X > _desiredPartPositions[0].X) ||
                                (_scrollingDir < 0 && _parts[_parts.Count - 1].Position2D.X < _desiredPartPositions[_parts.Count - 1].X))
                            {
                                finished = true;
                            }
                        }
                        else
                        {
                            if ((_scrollingDir > 0 && _parts[0].Position2D.Y > _desiredPartPositions[0].Y) ||
                                (_scrollingDir < 0 && _parts[_parts.Count - 1].Position2D.Y < _desiredPartPositions[_parts.Count - 1].Y))
                            {
                                finished = true;
                            }
                        }

                        if (finished)
                        {
                            FinishCarouselScroll();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Commits the target item, clears the direction and refreshes with offset 0, so the centre
        /// part is now highlighted. Then every part is snapped to its rest slot. The SelectedIndex
        /// setter's own refresh ran while scrolling was still set, which is why UpdateParts is
        /// called again.
        /// </summary>
        private void FinishCarouselScroll()
        {
            SelectedIndex = _desiredSelectionIndex;
            _scrollingDir = 0;
            UpdateParts();
            for (int i = 0; i < _parts.Count; i++)
                _parts[i].Position2D = _desiredPartPositions[i];

        }
        public override void Render()
        {
            base.Render();

            // Parts are drawn at the control's Position2D plus their own local position, and no
            // part is drawn as selected while scrolling. A threshold of zero or less skips drawing
            // the parts.
            if (CarouselItemThreshold > 0)
                for (int i = 0; i < _parts.Count; i++)
                    _parts[i].Render(Position2D, _scrollingDir == 0 ? SelectedIndex == i : false, false, GetRenderPriority());
        }
        public override void RenderEditor()
        {
            base.RenderEditor();

            // Once part 0's background is loaded, the editor preview settings are pushed to every
            // part on each editor frame. Each overlay is reloaded and given an animation index
            // from ParisMath.GetRandom between 0 and AnimationCount - 1, so the overlay shown can
            // change from frame to frame.
            if (_parts.Count > 0 && _parts[0].Background.Ready)
            {
                bool needsUpdate = false;
                foreach (var part in _parts)
                {
                    part.SelectedAnimID = BackgroundSelectedAnim.GetAnimID();
                    part.UnselectedAnimID = BackgroundUnselectedAnim.GetAnimID();
                    part.OverlayOffset = OverlayOffset;
                    part.OverlayUseAnchor = OverlayUseAnchor;
                    part.Overlay.AnimationSetPath = _overlayAnimPath;
                    part.Overlay.Init();
                    part.Overlay.CurrentAnimationID = ParisMath.GetRandom(0, part.Overlay.AnimationCount - 1);
                }
                if (needsUpdate)
                    UpdatePartsToShowEditor();
            }
            else
            {
                // Marker drawn until a part is ready. It is the same 20 by 20 square that
                // GetSelectionZone returns in that case.
                Rectangle rect = new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
                Renderer.Singleton.DrawBox(rect, Microsoft.Xna.Framework.Color.Pink, 0);
            }
        }
        /// <summary>
        /// Sets both the target and the committed index to the first item. The setter refreshes the
        /// parts and raises SelectionChanged if the index was not already 0.
        /// </summary>
        public void ResetSelection()
        {
            _desiredSelectionIndex = 0;
            SelectedIndex = 0;
        }

        /// <summary>
        /// Each item up to the threshold gets its own part, while later items only extend the list
        /// that UpdateParts wraps through. Background animation IDs are resolved by name from the
        /// part's own loaded set. An item with a DisabledAnim gets a DisabledAnimID instead of the
        /// overlay setup.
        /// </summary>
        public void Add(CarouselItemInfo itemInfo)
        {
            _itemInfo.Add(itemInfo);
            if (_itemInfo.Count <= CarouselItemThreshold)
            {
                CarouselPart newPart = new CarouselPart(this, _backgroundAnimPath);
                if (!String.IsNullOrEmpty(itemInfo.SelectedAnim))
                    newPart.SelectedAnimID = newPart.Background.GetAnimationByName(itemInfo.SelectedAnim);
                if (!String.IsNullOrEmpty(itemInfo.UnselectedAnim))
                    newPart.UnselectedAnimID = newPart.Background.GetAnimationByName(itemInfo.UnselectedAnim);
                if (!String.IsNullOrEmpty(itemInfo.UnselectedFarAnim))
                    newPart.UnselectedFarAnimID = newPart.Background.GetAnimationByName(itemInfo.UnselectedFarAnim);

                if (String.IsNullOrEmpty(itemInfo.DisabledAnim))
                    newPart.SetupOverlay(itemInfo.OverlayAnim, itemInfo.OverlayUnselectedAnim, false, OverlayUseAnchor, OverlayOffset);
                else
                    newPart.DisabledAnimID = newPart.Background.GetAnimationByName(itemInfo.DisabledAnim);

                _parts.Add(newPart);
                _desiredPartPositions.Add(Microsoft.Xna.Framework.Vector2.Zero);
            }
            // Runs when the count hits the threshold exactly. Wrap-around parts are added in
            // pairs, one prepended and one appended, so the centre part has the same number of
            // neighbours on each side.
            if (_itemInfo.Count == CarouselItemThreshold)
            {
                // At least two parts are added, and the loop counts down by two, so an odd request
                // is rounded up. Threshold 3 with minimum 6 asks for 3 and adds 4, for 7 parts in
                // total.
                int partsToAdd = Math.Max(2, CarouselPartsShownMinimum - CarouselItemThreshold);
                while (partsToAdd > 0)
                {
                    CarouselPart newPart = new CarouselPart(this, _backgroundAnimPath);
                    if (!String.IsNullOrEmpty(_itemInfo[0].SelectedAnim))
                        newPart.SelectedAnimID = newPart.Background.GetAnimationByName(_itemInfo[0].SelectedAnim);
                    if (!String.IsNullOrEmpty(_itemInfo[0].UnselectedAnim))
                        newPart.UnselectedAnimID = newPart.Background.GetAnimationByName(_itemInfo[0].UnselectedAnim);
                    if (!String.IsNullOrEmpty(_itemInfo[0].UnselectedFarAnim))
                        newPart.UnselectedFarAnimID = newPart.Background.GetAnimationByName(_itemInfo[0].UnselectedFarAnim);

                    if (String.IsNullOrEmpty(_itemInfo[0].DisabledAnim))
                        newPart.SetupOverlay(itemInfo.OverlayAnim, itemInfo.OverlayUnselectedAnim, false, OverlayUseAnchor, OverlayOffset);
                    else
                        newPart.DisabledAnimID = newPart.Background.GetAnimationByName(_itemInfo[0].DisabledAnim);

                    // The prepended part starts from the first item's animations; UpdateParts
                    // assigns the real content later. A zero entry is appended to
                    // _desiredPartPositions only to keep its count equal to _parts, since every
                    // slot is rewritten below.
                    _parts.Insert(0, newPart);
                    _desiredPartPositions.Add(Microsoft.Xna.Framework.Vector2.Zero);

                    // secondElem is the last item's index, and the appended part starts from that
                    // item's animations.
                    int secondElem = _itemInfo.Count - 1;
                    // Prepend the item infos and connect them with the same parts to the end
                    CarouselPart newPart2 = new CarouselPart(this, _backgroundAnimPath);
                    if (!String.IsNullOrEmpty(_itemInfo[secondElem].SelectedAnim))
                        newPart2.SelectedAnimID = newPart2.Background.GetAnimationByName(_itemInfo[secondElem].SelectedAnim);
                    if (!String.IsNullOrEmpty(_itemInfo[secondElem].UnselectedAnim))
                        newPart2.UnselectedAnimID = newPart2.Background.GetAnimationByName(_itemInfo[secondElem].UnselectedAnim);
                    if (!String.IsNullOrEmpty(_itemInfo[secondElem].UnselectedFarAnim))
                        newPart2.UnselectedFarAnimID = newPart2.Background.GetAnimationByName(_itemInfo[secondElem].UnselectedFarAnim);

                    if (String.IsNullOrEmpty(_itemInfo[secondElem].DisabledAnim))
                        newPart2.SetupOverlay(itemInfo.OverlayAnim, itemInfo.OverlayUnselectedAnim, false, OverlayUseAnchor, OverlayOffset);
                    else
                        newPart2.DisabledAnimID = newPart.Background.GetAnimationByName(_itemInfo[secondElem].DisabledAnim);

                    _parts.Add(newPart2);
                    _desiredPartPositions.Add(Microsoft.Xna.Framework.Vector2.Zero);

                    partsToAdd -= 2;
                }
            }

            // UpdateParts runs before the layout, so each part's background is already playing the
            // animation whose current frame size the spacing below uses.
            UpdateParts();

            int count = _parts.Count;

            Vector2 startPos = Microsoft.Xna.Framework.Vector2.Zero;

            // Centres the row on the control's origin with start = -(size * count + spacing *
            // (count - 1)) / 2. With 5 parts 100 wide and spacing (10, 0), the start is -270 and
            // the slots follow at -160, -50, 60 and 170.
            if (IsHorizontal)
                startPos -= (new Vector2(_parts[0].Size.X, 0) * (float)count + DistanceBetweenParts * (count - 1)) / 2;
            else
                startPos -= (new Vector2(0, _parts[0].Size.Y) * (float)count + DistanceBetweenParts * (count - 1)) / 2;

            // Truncation puts the first slot on whole coordinates. The later slots stay whole as
            // long as size and spacing are whole numbers.
            startPos.X = (int)startPos.X;
            startPos.Y = (int)startPos.Y;

            // Every part is snapped to its slot on each Add, so adding an item during a scroll
            // discards the current sliding positions. All slots are spaced using part 0's size.
            for (int i = 0; i < count; i++)
            {
                _desiredPartPositions[i] = startPos;
                _parts[i].Position2D = startPos;
                if (IsHorizontal)
                    startPos += new Microsoft.Xna.Framework.Vector2(_parts[0].Size.X, 0) + DistanceBetweenParts;
                else
                    startPos += new Microsoft.Xna.Framework.Vector2(0, _parts[0].Size.Y) + DistanceBetweenParts;
            }
        }

        /// <summary>
        /// index is an item index. UpdateParts then re-evaluates every part, so each part currently
        /// showing that item switches to or from its disabled look.
        /// </summary>
        public void SetItemDisabled(int index, bool disabled)
        {
            _itemInfo[index].Disabled = disabled;
            UpdateParts();
        }

        /// <summary>
        /// offset shifts which item each part shows; Tick uses it right after positions rotate. In
        /// carousel mode the centre part (parts - 1) / 2 shows SelectedIndex + offset, and its
        /// neighbours show the surrounding items wrapped by the item count. With 5 parts, 4 items
        /// and SelectedIndex 0, the parts show items 2, 3, 0, 1, 2.
        /// </summary>
        void UpdateParts(int offset = 0)
        {
            // Use the wrap-around to show relevant elements from the list; unless the items are too few, in which case we only show the major element and shift the others around
            if (_itemInfo.Count < CarouselItemThreshold)
            {
                // Below the threshold, parts and items correspond one to one, and the part whose
                // index equals SelectedIndex is the selected one. offset is not used in this
                // branch.
                for (int i = 0; i < _itemInfo.Count; i++)
                {
                    UpdatePartAnim(_itemInfo[i], i, SelectedIndex);
                }
            }
            else
            {
                for (int part = 0; part < _parts.Count; part++)
                {
                    int selectedPartIndex = (_parts.Count - 1) / 2;
                    // The while loops below wrap repeatedly, so offsets larger than the item count
                    // still land in range: -6 with 4 items becomes 2.
                    int itemIndex = SelectedIndex + (part - selectedPartIndex) + offset;
                    while (itemIndex < 0) itemIndex += _itemInfo.Count;
                    while (itemIndex >= _itemInfo.Count) itemIndex -= _itemInfo.Count;
                    UpdatePartAnim(_itemInfo[itemIndex], part, selectedPartIndex);
                }
            }

        }

        /// <summary>
        /// A part counts as selected only when it is at the chosen index and no scroll runs. The
        /// disabled animation wins when the item is disabled and has one. Otherwise the selected,
        /// far-unselected (first and last part, if named) or unselected name is used. An empty
        /// result leaves the background animation unchanged.
        /// </summary>
        void UpdatePartAnim(CarouselItemInfo info, int partIndex, int partIndexForSelection)
        {
            bool selected = partIndex == partIndexForSelection && _scrollingDir == 0;

            string animName = info.DisabledAnim;

            if (!info.Disabled || String.IsNullOrEmpty(info.DisabledAnim))
            {
                if (selected)
                    animName = info.SelectedAnim;
                else
                    if ((partIndex == 0 || partIndex == _parts.Count - 1) && !String.IsNullOrEmpty(info.UnselectedFarAnim))
                    animName = info.UnselectedFarAnim;
                else
                    animName = info.UnselectedAnim;
            }
            if (!String.IsNullOrEmpty(animName))
                _parts[partIndex].Background.CurrentAnimationName = animName;

            // The overlay, both texts, their colours and their visibility change only when the
            // item names an overlay animation; otherwise the part keeps its previous overlay
            // state. These strings are read through Length, so they must not be null.
            if (info.OverlayAnim.Length > 0)
            {
                if (selected || info.OverlayUnselectedAnim.Length == 0)
                    _parts[partIndex].Overlay.CurrentAnimationName = info.OverlayAnim;
                else
                    _parts[partIndex].Overlay.CurrentAnimationName = info.OverlayUnselectedAnim;

                _parts[partIndex].OverlayTextControl1.Text = info.OverlayText1;

                string overlayTextOverride = info.OverlayOverride1;
                // The Disabled override is chosen whenever the part is not selected and that
                // override is non-empty; the item's Disabled flag is not consulted here.
                if (!selected && info.DisabledOverlayOverride1.Length > 0)
                    overlayTextOverride = info.DisabledOverlayOverride1;
                _parts[partIndex].OverlayTextControl1.OverrideString = overlayTextOverride;

                _parts[partIndex].OverlayTextControl1.TextColor = selected ? OverlayTextColor1 : OverlayTextUnselectedColor1;
                _parts[partIndex].OverlayTextControl1.OutlineColor = selected ? OverlayOutlineTextColor1 : OverlayOutlineTextUnselectedColor1;

                _parts[partIndex].OverlayTextControl2.Text = info.OverlayText2;

                string overlayTextOverride2 = info.OverlayOverride2;
                if (!selected && info.DisabledOverlayOverride2.Length > 0)
                    overlayTextOverride2 = info.DisabledOverlayOverride2;
                _parts[partIndex].OverlayTextControl2.OverrideString = overlayTextOverride2;

                _parts[partIndex].OverlayTextControl2.TextColor = selected ? OverlayTextColor2 : OverlayTextUnselectedColor2;
                _parts[partIndex].OverlayTextControl2.OutlineColor = selected ? OverlayOutlineTextColor2 : OverlayOutlineTextUnselectedColor2;

                if (selected || DrawOverlayTextWhenUnselected)
                {
                    _parts[partIndex].OverlayTextControl1.Visible = true;
                    _parts[partIndex].OverlayTextControl2.Visible = true;
                }
                else
                {
                    _parts[partIndex].OverlayTextControl1.Visible = false;
                    _parts[partIndex].OverlayTextControl2.Visible = false;
                }
            }

            // Stored on the part after the look is chosen, whichever branch ran.
            _parts[partIndex].Disabled = info.Disabled;
        }

        /// <summary>
        /// Replaces all items and parts with NumberOfItemsToSimulate placeholders built from the
        /// editor animation IDs. It then reloads part 0's background and makes it the Source of
        /// both editor animation pickers. The placeholders are disabled but have no DisabledAnim,
        /// so they still get the normal looks. Their OverlayAnim is empty, so UpdatePartAnim skips
        /// their overlay and text settings.
        /// </summary>
        private void UpdatePartsToShowEditor()
        {
            _parts.Clear();
            _itemInfo.Clear();

            while (_itemInfo.Count < NumberOfItemsToSimulate)
            {
                CarouselItemInfo info = new CarouselItemInfo()
                {
                    Name = new LocID(),
                    SelectedAnim = BackgroundSelectedAnim.ID,
                    UnselectedAnim = BackgroundUnselectedAnim.ID,
                    Disabled = true,
                    OverlayOverride1 = "OverlayText1",
                    OverlayOverride2 = "OverlayText2",
                };
                Add(info);
            }

            if (_parts.Count > 0)
            {
                _parts[0].Background.AnimationSetPath = _backgroundAnimPath;
                _parts[0].Background.Init();
                BackgroundSelectedAnim.Source = _parts[0].Background;
                BackgroundUnselectedAnim.Source = _parts[0].Background;
            }
        }

        /// <summary>
        /// Starts from a 20 by 20 square at the control's Position and grows it to cover each
        /// part's current background frame rectangle, as given by GetCurrentFrameRect(true).
        /// </summary>
        public override Microsoft.Xna.Framework.Rectangle GetSelectionZone()
        {
            if (_parts.Count > 0 && _parts[0].Background.Ready)
            {
                Rectangle zone = new Rectangle((int)Position.X, (int)Position.Y, 20, 20);

                foreach (var part in _parts)
                    zone = Rectangle.Union(zone, part.Background.GetCurrentFrameRect(true));
                return zone;
            }
            else
            {
                return new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
            }
        }

        /// <summary>
        /// Vertical counterpart of PressedLeft: it moves to the previous item with direction +1, so
        /// the parts slide toward +Y.
        /// </summary>
        public override void PressedUp()
        {
            base.PressedUp();
            if (!IsHorizontal)
            {
                // If a scroll is still running, its target is committed here and the new target is
                // computed from it.
                if (_scrollingDir != 0)
                {
                    // If last move wasn't finished, finish now without animating
                    SelectedIndex = _desiredSelectionIndex;
                }

                // Move selection "right" since all parts are moving right
                _desiredSelectionIndex = SelectedIndex - 1;
                // Wraps from the first item to the last: with 4 items, index 0 becomes 3.
                if (_desiredSelectionIndex < 0)
                    _desiredSelectionIndex = _itemInfo.Count - 1;

                // A second press during a scroll does not animate. FinishCarouselScroll jumps
                // straight to the new target and snaps the parts to their slots.
                if (_scrollingDir != 0)
                {
                    FinishCarouselScroll();
                    _hasShiftedParts = true;

                }
                else
                {
                    // Direction +1 makes Tick move parts toward +Y and rotate positions toward the
                    // end of the pool.
                    _scrollingDir = 1;
                    _hasShiftedParts = false;
                }
                UpdateParts();
                AudioManager.Singleton.PlaySound(MoveSound);

            }
        }
        /// <summary>
        /// Vertical counterpart of PressedRight: it moves to the next item with direction -1, so
        /// the parts slide toward -Y.
        /// </summary>
        public override void PressedDown()
        {
            base.PressedDown();
            if (!IsHorizontal)
            {
                if (_scrollingDir != 0)
                {
                    // If last move wasn't finished, finish now without animating
                    SelectedIndex = _desiredSelectionIndex;
                }

                // Move selection "left" since all parts are moving left
                _desiredSelectionIndex = SelectedIndex + 1;
                // Wraps from the last item back to the first: with 4 items, index 3 becomes 0.
                if (_desiredSelectionIndex >= _itemInfo.Count)
                    _desiredSelectionIndex = 0;

                if (_scrollingDir != 0)
                {
                    FinishCarouselScroll();
                    _hasShiftedParts = true;
                }
                else
                {
                    _scrollingDir = -1;
                    _hasShiftedParts = false;
                }
                UpdateParts();
                AudioManager.Singleton.PlaySound(MoveSound);
            }
        }
        public override void PressedLeft()
        {
            base.PressedLeft();
            if (IsHorizontal)
            {
                // Same flow as the vertical handlers. A pending scroll target is committed first,
                // so two quick presses move two items in total.
                if (_scrollingDir != 0)
                {
                    // If last move wasn't finished, finish now without animating
                    SelectedIndex = _desiredSelectionIndex;
                }

                // Move selection "right" since all parts are moving right
                _desiredSelectionIndex = SelectedIndex - 1;
                // Wraps from the first item to the last: with 3 items, index 0 becomes 2.
                if (_desiredSelectionIndex < 0)
                    _desiredSelectionIndex = _itemInfo.Count - 1;

                if (_scrollingDir != 0)
                {
                    FinishCarouselScroll();
                    _hasShiftedParts = true;
                }
                else
                {
                    // A fresh scroll clears _hasShiftedParts, so Tick waits for the first position
                    // rotation before testing the finish line.
                    _scrollingDir = 1;
                    _hasShiftedParts = false;
                }
                // With _scrollingDir now set, this refresh shows no part as selected while the
                // slide lasts.
                UpdateParts();
                AudioManager.Singleton.PlaySound(MoveSound);
            }
        }
        /// <summary>
        /// Moves to the next item. Direction -1 slides the parts toward -X, and Tick rotates
        /// positions toward the front of the pool.
        /// </summary>
        public override void PressedRight()
        {
            base.PressedRight();
            if (IsHorizontal)
            {
                if (_scrollingDir != 0)
                {
                    // If last move wasn't finished, finish now without animating
                    SelectedIndex = _desiredSelectionIndex;
                }

                // Move selection "left" since all parts are moving left
                _desiredSelectionIndex = SelectedIndex + 1;
                // Wraps from the last item back to 0: with 3 items, index 2 becomes 0.
                if (_desiredSelectionIndex >= _itemInfo.Count)
                    _desiredSelectionIndex = 0;

                if (_scrollingDir != 0)
                {
                    FinishCarouselScroll();
                    _hasShiftedParts = true;
                }
                else
                {
                    _scrollingDir = -1;
                    _hasShiftedParts = false;
                }
                UpdateParts();
                AudioManager.Singleton.PlaySound(MoveSound);

            }
        }

        /// <summary>
        /// One visual slot of the carousel: a background animation, an optional overlay animation
        /// drawn over it, and two text controls placed relative to the overlay. Its Position2D is
        /// local to the owning control, and the control's Tick moves it.
        /// </summary>
        public class CarouselPart : SelectionItem
        {
            public AnimatedObject2d Background { get; } = new AnimatedObject2d();

            public bool OverlayUseAnchor { get; set; }
            public AnimatedObject2d Overlay { get; } = new AnimatedObject2d();
            public Microsoft.Xna.Framework.Vector2 OverlayOffset { get; set; } = Microsoft.Xna.Framework.Vector2.Zero;
            public MenuTextControl OverlayTextControl1 { get; } = new MenuTextControl();

            public MenuTextControl OverlayTextControl2 { get; } = new MenuTextControl();

            public CarouselControl Parent { get; set; }

            public bool Visible { get; set; } = true;

            int _selectedAnimID;
            int _unselectedAnimID;
            int _unselectedFarAnimID;
            int _disabledAnimID;


            /// <summary>
            /// Loads the background set at once, so Size and GetAnimationByName work as soon as the
            /// part exists. Font, case, alignment and render priorities are taken from the parent
            /// only here, so reassigning those parent properties later does not reach existing
            /// parts.
            /// </summary>
            public CarouselPart(CarouselControl parent, string animationPath)
            {
                Background.AnimationSetPath = animationPath;
                Background.Init();
                Parent = parent;

                OverlayTextControl1.TextFont = Parent.OverlayTextFont1;
                OverlayTextControl1.Case = Parent.OverlayTextCase1;
                OverlayTextControl1.TextAlignement = Parent.OverlayText1Alignement;
                OverlayTextControl1.ClassRenderPriority = Parent.ClassRenderPriority;
                OverlayTextControl1.InstanceRenderPriority = Parent.InstanceRenderPriority;

                OverlayTextControl2.TextFont = Parent.OverlayTextFont2;
                OverlayTextControl2.Case = Parent.OverlayTextCase2;
                OverlayTextControl2.TextAlignement = Parent.OverlayText2Alignement;
                OverlayTextControl2.ClassRenderPriority = Parent.ClassRenderPriority;
                OverlayTextControl2.InstanceRenderPriority = Parent.InstanceRenderPriority;
            }

            /// <summary>
            /// Advances both the background and the overlay animation. The owning control ticks
            /// every part each frame.
            /// </summary>
            public override void Tick(bool selected, bool hovered, float deltaTime)
            {
                base.Tick(selected, hovered, deltaTime);
                Background.Tick(deltaTime);
                Overlay.Tick(deltaTime);
            }

            public int SelectedAnimID
            {
                get
                {
                    return _selectedAnimID;
                }
                set
                {
                    _selectedAnimID = value;
                }
            }

            public int UnselectedFarAnimID
            {
                get
                {
                    return _unselectedFarAnimID;
                }
                set
                {
                    _unselectedFarAnimID = value;
                }
            }

            public int UnselectedAnimID
            {
                get
                {
                    return _unselectedAnimID;
                }
                set
                {
                    _unselectedAnimID = value;
                }
            }

            public int DisabledAnimID
            {
                get
                {
                    return _disabledAnimID;
                }
                set
                {
                    _disabledAnimID = value;
                }
            }

            /// <summary>
            /// Loads the overlay set from the parent's current OverlayAnimPath and picks the
            /// selected or unselected overlay animation by isSelected. An empty name leaves
            /// whatever animation Init chose. Add always passes false, so the unselected overlay is
            /// the starting one.
            /// </summary>
            public void SetupOverlay(string overlayAnim, string overlayUnselectedAnim, bool isSelected, bool useAnchor, Microsoft.Xna.Framework.Vector2 overlayOffset = new Microsoft.Xna.Framework.Vector2())
            {
                Overlay.AnimationSetPath = Parent.OverlayAnimPath;
                Overlay.Init();
                if (isSelected && !String.IsNullOrEmpty(overlayAnim))
                    Overlay.CurrentAnimationName = overlayAnim;
                else
                if (!isSelected && !String.IsNullOrEmpty(overlayUnselectedAnim))
                    Overlay.CurrentAnimationName = overlayUnselectedAnim;
                OverlayUseAnchor = useAnchor;
                OverlayOffset = overlayOffset;
            }

            /// <summary>
            /// Size of the background's current frame, so it can change with the animation or frame
            /// shown. Add spaces every slot using part 0's value.
            /// </summary>
            public Microsoft.Xna.Framework.Vector2 Size
            {
                get
                {
                    return ParisMath.Size(Background.GetCurrentFrameRect(true));
                }
            }

            /// <summary>
            /// pos is the control's position, and the part adds its local Position2D. Nothing
            /// beyond the background is drawn until the overlay set is ready. With OverlayUseAnchor
            /// the overlay sits on the background's anchor 0; otherwise it sits at the background
            /// position plus OverlayOffset. The texts follow the overlay position plus the parent's
            /// text offsets.
            /// </summary>
            public override void Render(Microsoft.Xna.Framework.Vector2 pos, bool selected, bool centered, float renderPriority)
            {
                base.Render(pos, selected, centered, renderPriority);

                if (Visible)
                {
                    Background.SetPosition(pos + Position2D);
                    Background.Render(renderPriority);
                    if (Overlay.Ready)
                    {
                        if (OverlayUseAnchor)
                        {
                            Vector2 anchor = Background.GetAnchorPoint(0, true);
                            Overlay.SetPosition(anchor);
                        }
                        else
                        {
                            Overlay.SetPosition(Background.Position2D + OverlayOffset);
                        }
                        if (!Parent.HideOverlayBackground)
                            Overlay.Render(renderPriority);

                        if (OverlayTextControl1.Visible)
                        {
                            OverlayTextControl1.Position2D = Overlay.Position2D + Parent.OverlayTextOffset1;
                            OverlayTextControl1.Render();
                        }
                        if (OverlayTextControl2.Visible)
                        {
                            OverlayTextControl2.Position2D = Overlay.Position2D + Parent.OverlayTextOffset2;
                            OverlayTextControl2.Render();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data for one carousel entry. Background animation names may be null or empty, which
        /// leaves that look unset. The overlay strings default to empty and are read through
        /// Length, so they should stay non-null. The control never reads Tag.
        /// </summary>
        public class CarouselItemInfo
        {
            public LocID Name { get; set; }

            public bool Disabled { get; set; }

            public string SelectedAnim { get; set; }
            public string UnselectedAnim { get; set; }

            public string UnselectedFarAnim { get; set; }

            public string DisabledAnim { get; set; }

            /// <summary>
            /// Localised first overlay line. OverlayOverride1, or DisabledOverlayOverride1 on
            /// unselected parts, is passed to the text control as its OverrideString alongside it.
            /// </summary>
            public LocID OverlayText1 { get; set; } = new LocID();
            public string OverlayOverride1 { get; set; } = "";

            public string DisabledOverlayOverride1 { get; set; } = "";

            public LocID OverlayText2 { get; set; } = new LocID();

            public string OverlayOverride2 { get; set; } = "";

            public string DisabledOverlayOverride2 { get; set; } = "";

            public string OverlayAnim { get; set; } = "";
            public string OverlayUnselectedAnim { get; set; } = "";

            public Object Tag { get; set; } = null;
        }
    }
}
