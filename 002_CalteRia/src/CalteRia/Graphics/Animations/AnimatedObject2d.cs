/*
 * Plays frame-based 2D animations from loaded AnimatedObject2dData. Tick counts Delay down by
 * deltaTime times PlaySpeed, moves the frame index forward or backward, and reports the end of an
 * animation through Finished. A separate blink timer toggles the color, the texture or the
 * visibility. Entering a frame goes through the HasJustChangedFrame setter, which raises that
 * frame's string messages as events and plays its audio messages. Hit boxes, anchor points and
 * frame rectangles are read from the current frame and mapped to world space from position, scale,
 * rotation and flips. WritePacket and ReadPacket move the playback and blink state in one fixed
 * field order.
 */
using System;
using System.IO;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Paris;

namespace CalteRia.Graphics.Animations
{
    /// <summary>
    /// Representation of a MeshObject with an animation
    /// </summary>
    public class AnimatedObject2d
    {
        /// <summary>
        /// Tick treats a remaining Delay below this as expired, so float rounding left over after
        /// subtracting deltaTime does not keep a frame on screen for an extra tick.
        /// </summary>
        private static readonly float DelayEpsilon = 0.00001f;

        /// <summary>
        /// When false, ProcessAnimationMessages returns at once, so entering frames raises no
        /// events and plays no sounds. Reset turns it off briefly while it restarts the current
        /// animation.
        /// </summary>
        public bool EnableAnimationMessages { get; set; } = true;

        /// <summary>
        /// Chooses what Tick toggles every BlinkTime seconds. TextureSwap switches the texture ID
        /// to BlinkTexture. ColorSwap switches AnimColor to BlinkColor. Visibility makes
        /// VisibleAndRendered false during the phase where IsBlinking is false. None stops the
        /// blink timer.
        /// </summary>
        public enum BlinkTypes
        {
            None,
            TextureSwap,
            ColorSwap,
            Visibility
        }
        
        /// <summary>
        /// _currentFrame indexes the current animation's Frames. _currentTimeInAnim holds the
        /// summed durations of the frames already passed, and CurrentTimeInAnimation adds the
        /// elapsed part of the current frame to it.
        /// </summary>
        int _currentFrame = 0;
        int _currentAnimationID = 0;
        int _currentAnimationTexture = 0;
        float _currentTimeInAnim = 0.0f;
       
        /// <summary>
        /// _blinkTimer counts seconds since the last toggle. The two original values are captured
        /// when BlinkType switches to a swap type, and they are restored when a blink toggles back
        /// or when the type changes away.
        /// </summary>
        float _blinkTimer = 0;
        int _blinkOriginalTexture = 0;
        Color _blinkOriginalColor = Color.White;
        BlinkTypes _blinkType = BlinkTypes.None;

        #region booleans
        bool _playReversed = false;
        bool _hasJustChangedFramed = false;
        /// <summary>
        /// The last value assigned to AnimationSetPath, which LoadAnimationData reads.
        /// </summary>
        string _animationSetPath = "";
        #endregion
        #region constructors
        /// <summary>
        /// Leaves AnimationData null, so Ready is false and Render draws a placeholder box until
        /// data is set. BlinkTime and AudioMessageEnabled keep their default values until Init or
        /// Reset assigns them.
        /// </summary>
        public AnimatedObject2d()
        {
            PlaySpeed = 1.0f;
            Visible = true;
            Position2D = Vector2.Zero;
            HasJustChangedFrame = false;
            HorizontalFlipped = false;
            VerticalFlipped = false;
            Delay = 0;
            Finished = false;
            IsBlinking = false;
            AnimColor = Color.White;
            IsVisibleOnScreen = true;
            IsAudibleOnScreen = true;
            AnimationData = null;
            AlignScreen = false;
            OverrideTexture = null;
            Scale = 1;
        }

        public bool AlignScreen { get; set; }
        /// <summary>
        /// Multiplies deltaTime in Tick. A value of 2 counts frame delays down twice as fast, and 0
        /// holds the current frame.
        /// </summary>
        public float PlaySpeed { get; set; }
        /// <summary>
        /// Passed to AnimationData.Render with every draw call.
        /// </summary>
        public Texture2D OverrideTexture { get; set; }
        #endregion

        #region Messages Registering
        /// <summary>
        /// Assigning this directly does not reset the frame, the timing or the animation flags.
        /// SetAnimationData does all of that.
        /// </summary>
        public AnimatedObject2dData AnimationData { get; set; }
        
        #endregion

        #region Event Messages
        /// <summary>
        /// Raised once for each string message of a frame when that frame is entered. Subscribers
        /// are dropped by ClearAnimMessageHandler and by Uninit.
        /// </summary>
        public event EventHandler<AnimMessageEventArgs> AnimMessageTriggered;
        /// <summary>
        /// One of the conditions for playing audio messages. The constructor leaves it false, and
        /// Init sets it to true.
        /// </summary>
        public bool AudioMessageEnabled { get; set; }
        
        #endregion

        #region Properties

        /// <summary>
        /// The tint passed to every render call. While a ColorSwap blink is running, Tick
        /// overwrites it.
        /// </summary>
        public Color AnimColor { get; set; }
        public bool IsVisibleOnScreen { get; set; }
        /// <summary>
        /// Audio messages play only while this is true.
        /// </summary>
        public bool IsAudibleOnScreen { get; set; }
        /// <summary>
        /// The current blink phase, flipped by Tick. Every assignment to BlinkType sets it back to
        /// false.
        /// </summary>
        public bool IsBlinking { get; private set; }
        public bool Ready { get => AnimationData != null; }

        /// <summary>
        /// Tick toggles on the first tick where the accumulated time is greater than this value.
        /// The timer then restarts at 0, and the overshoot is dropped.
        /// </summary>
        public float BlinkTime { get; set; }
        public int BlinkTexture { get; set; }
        public Color BlinkColor { get; set; }
        /// <summary>
        /// A swap type captures the texture or color that is current when it is assigned. So the
        /// normal color or texture must be set before BlinkType is set. Every assignment, even of
        /// the same type, restarts the blink cycle.
        /// </summary>
        public BlinkTypes BlinkType { get => _blinkType;
            set{
                // switched from texture to something else? Restore anim texture to texture before first blink
                if(_blinkType == BlinkTypes.TextureSwap && value != BlinkTypes.TextureSwap)
                    _currentAnimationTexture = _blinkOriginalTexture;
                // switched from color to something else? Restore anim color to color before first blink
                else if(_blinkType == BlinkTypes.ColorSwap && value != BlinkTypes.ColorSwap)
                    AnimColor = _blinkOriginalColor;

                // switching to a new blink type
                _blinkType = value;
                
                // do switching again in case we were already in color or texture.
                if(_blinkType == BlinkTypes.TextureSwap)
                    _blinkOriginalTexture = _currentAnimationTexture;
                else if(_blinkType == BlinkTypes.ColorSwap)
                    _blinkOriginalColor = AnimColor;
                
                //set times and blink to false in all cases
                IsBlinking = false;
                _blinkTimer = 0;
            }
        }
        /// <summary>
        /// Returns the first texture of the data, so AnimationData must be set before this is read.
        /// </summary>
        public Texture2D Texture { get => AnimationData.Textures[0]; }
        /// <summary>
        /// Adds the elapsed part of the current frame, Duration minus the remaining Delay, to the
        /// frames already passed. Example: durations 0.1 and 0.2, on frame 1 with Delay 0.05, gives
        /// 0.1 + 0.2 - 0.05 = 0.25.
        /// </summary>
        public float CurrentTimeInAnimation { get => _currentTimeInAnim + CurrentFrame.Duration - Delay; }

        public string AnimationSetPath
        {
            get
            {
                return _animationSetPath;
            }
            // Assigning the same non-empty path again loads the data again. A null or empty path
            // is stored, but the current AnimationData stays as it is.
            set
            {
                //always set this so we can re-fetch animations when load is toggled to false
                _animationSetPath = value;
                //empty string gives us a null holder for optimization purposes
                if(!String.IsNullOrEmpty(value))
                {
                    SetAnimationData(LoadAnimationData());
                }
            }
        }

        /// <summary>
        /// Only loads the data. A caller must pass the result to SetAnimationData for it to take
        /// effect.
        /// </summary>
        public AnimatedObject2dData LoadAnimationData()
        {
            return AnimatedObject2dData.Load(_animationSetPath);
        }

        /// <summary>
        /// When true, Tick skips the frame countdown, but blinking goes on. Stop sets it, and so
        /// does reaching the last frame when CycleOnLastFrame is true.
        /// </summary>
        public bool Paused { get; set; }
        /// <summary>
        /// On a looping animation, Finished is true for exactly one tick, the tick where the last
        /// frame's delay expires. The next tick wraps to the start. With CycleOnLastFrame the
        /// object pauses, so Finished stays true.
        /// </summary>
        public bool Finished { get; private set; }
        /// <summary>
        /// Seconds left on the current frame. Entering a frame sets it to that frame's Duration.
        /// </summary>
        public float Delay { get; set; }

        /// <summary>
        /// A negative value only sets the ID to 0, with no reset and no check of the data. A value
        /// at or beyond the animation count restarts animation 0. Because the comparison uses the
        /// requested value, this happens even when animation 0 is already playing. Assigning the
        /// same ID only unpauses and shows the object, and it keeps the current frame position.
        /// </summary>
        public int CurrentAnimationID
        {
            get { return _currentAnimationID; }
            set
            {
                if (value < 0)
                {
                    _currentAnimationID = 0;
                }
                else if (AnimationData != null)
                {
                    Paused = false;
                    Visible = true;

                    var animName = (GameInfoBase.DebugAnims && CurrentAnimationID >= 0) ? CurrentAnimationName : "";
                    
                    //only do work if anim id is different
                    if (_currentAnimationID != value)
                    {
                        if (AnimationData.Animations.Count <= value)
                        {
                            _currentAnimationID = 0;
                        }
                        else
                        {
                            _currentAnimationID = value;
                        }
                    
                        _playReversed = false;
                    
                        _currentFrame = 0;
                        _currentTimeInAnim = 0.0f;
                        Finished = false;

                        CycleOnLastFrame = AnimationData.Animations[_currentAnimationID].CycleOnLastFrame;
                        FreezeOnAllowedFrames = AnimationData.Animations[_currentAnimationID].FreezeOnAllowedFrames;
                    
                        // Frame 0 is now current, so this is the first frame's duration.
                        Delay = CurrentFrame.Duration;
                        HasJustChangedFrame = true;
                    }
                }
            }
        }
        
        public AnimatedObject2dData.Animation CurrentAnimation
        {
            get => AnimationData != null ? AnimationData.Animations[CurrentAnimationID] : null;
        }
        
        public string CurrentAnimationName 
        {
            get
            {
                // CurrentAnimation indexes with CurrentAnimationID, so the ID must be valid for
                // the loaded data.
                return AnimationData != null ? CurrentAnimation.Name : "";
            }
            // An unknown name gives -1 from GetAnimationByName. The ID setter turns that into a
            // plain switch of the ID to 0, without resetting the frame, the timing or the flags.
            set
            {
                CurrentAnimationID = GetAnimationByName(value);
            }
        }
        public int AnimationCount { get => AnimationData == null ? 0 : AnimationData.Animations.Count; }
        /// <summary>
        /// With a palette texture, the valid IDs are its rows, 0 to Height-1. Without one, they
        /// index Textures. Any value out of range becomes 0; for example, with a palette of height
        /// 4, the value 4 becomes 0. Assignments are ignored while no data is loaded.
        /// </summary>
        public int CurrentAnimationTextureID
        {
            get { return _currentAnimationTexture; }
            set
            {
                if (AnimationData != null)
                {
                    if (AnimationData.PaletteTexture != null)
                    {
                        _currentAnimationTexture = 0 <= value && value < AnimationData.PaletteTexture.Height ? value : 0;
                    }
                    else
                    {
                        _currentAnimationTexture = 0 <= value && value < AnimationData.Textures.Count ? value : 0;
                    }
                }
            }
        }

        /// <summary>
        /// The highest valid texture ID: the last palette row, or the last texture index.
        /// </summary>
        public int AnimationTextureIDMax
        {
            get
            {
                if (AnimationData != null)
                {
                    if (AnimationData.PaletteTexture != null)
                        return AnimationData.PaletteTexture.Height - 1;
                    return AnimationData.Textures.Count - 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// With a palette, the reported minimum is 1 even though the setter accepts row 0.
        /// SetAnimationData starts the texture at this value.
        /// </summary>
        public int AnimationTextureIDMin
        {
            get
            {
                if (AnimationData != null)
                {
                    if (AnimationData.PaletteTexture != null)
                        return 1;
                    return 0;
                }
                return 0;
            }
        }
        
        public float CurrentAnimationDuration { get => GetAnimationDuration(CurrentAnimationID); }
        
        public int CurrentFrameID
        {
            get { return _currentFrame; }
            // Clamps to the current animation's frames and rebuilds _currentTimeInAnim from the
            // earlier frames. Example: durations 0.1, 0.2 and 0.3 with the value 2 give 0.3. Delay
            // is not changed, and no frame messages are raised.
            set
            {
                _currentFrame = ParisMath.Clamp(value, 0, CurrentAnimationFrameCount - 1);

                _currentTimeInAnim = 0;
                for (int prevFrame = 0; prevFrame < _currentFrame; prevFrame++)
                {
                    _currentTimeInAnim += AnimationData.Animations[_currentAnimationID].Frames[prevFrame].Duration;
                }
            }
        }
        
        public int CurrentAnimationFrameCount
        {
            get => AnimationData != null ? CurrentAnimation.Frames.Count : 0;
        }
        
        /// <summary>
        /// Null when no animation is current or when the frame index is outside its Frames.
        /// </summary>
        public AnimatedObject2dData.Frame CurrentFrame { get => CurrentAnimation != null && CurrentFrameID >= 0 && CurrentFrameID < CurrentAnimation.Frames.Count ? CurrentAnimation.Frames[CurrentFrameID] : null; }
        /// <summary>
        /// Copied from the animation whenever the ID changes. When true, Tick stops on the end
        /// frame, pausing with Finished set, instead of wrapping back to the start.
        /// </summary>
        public bool CycleOnLastFrame { get; set; }
        /// <summary>
        /// Copied from the animation data whenever the animation ID changes.
        /// </summary>
        public bool FreezeOnAllowedFrames { get; set; }
        public bool HorizontalFlipped { get; set; }
        public bool VerticalFlipped { get; set; }
        /// <summary>
        /// Tick clears this at the start of every tick, so after a Tick it is true only if that
        /// tick entered a new frame. Each time it is set to true, the current frame's messages are
        /// raised again.
        /// </summary>
        public bool HasJustChangedFrame
        {
            get => _hasJustChangedFramed;
            private set
            {
                _hasJustChangedFramed = value;
                
                //run frame specific work
                if (value && CurrentFrame != null)
                {
                    ProcessAnimationMessages(CurrentFrame);
                }
            }
        }
        public virtual bool Visible { get; set; }
        /// <summary>
        /// For a Visibility blink, the object is drawn only while IsBlinking is true.
        /// </summary>
        public virtual bool VisibleAndRendered { get => Visible && (BlinkType != BlinkTypes.Visibility || IsBlinking); }

        /// <summary>
        /// Changed only through the SetPosition overloads.
        /// </summary>
        public Vector2 Position2D { get; private set; }

        public float Rotation { get; set; }
        public float Scale { get; set; }

        public bool IsPlayingReversed { get => _playReversed; }
        #endregion

        #region public methods
        /// <summary>
        /// Sets the blink defaults and turns on audio messages, then initializes the data. The
        /// frame position is not touched.
        /// </summary>
        public void Init()
        {
            Visible = true;
            BlinkType = BlinkTypes.None;
            BlinkTexture = 0;
            BlinkColor = Color.White;
            BlinkTime = 0.1f;
            _playReversed = false;
            AudioMessageEnabled = true;
            if (AnimationData != null)
                AnimationData.Init();
        }

        public void Uninit()
        {
            ClearAnimMessageHandler();
        }

            /// <summary>
            /// Restarts the current animation from frame 0 while messages are off, so frame 0
            /// raises no events and plays no sounds. Setting the stored ID to -1 first makes the ID
            /// setter see a change. AnimColor is set before BlinkType, so leaving a ColorSwap blink
            /// gives AnimColor the captured original color.
            /// </summary>
            public void Reset()
        {
            bool backupSendMessages = EnableAnimationMessages;
            EnableAnimationMessages = false;

            int seID = ParisMath.Clamp(_currentAnimationID, 0, int.MaxValue);

            _currentAnimationID = -1;
            CurrentAnimationID = seID;

            EnableAnimationMessages = backupSendMessages;

            AnimColor = Color.White;
            BlinkType = BlinkTypes.None;
            BlinkTexture = 0;
            BlinkColor = Color.White;
            BlinkTime = 0.1f;
            Scale = 1;
            HorizontalFlipped = false;
            VerticalFlipped = false;
            Rotation = 0f;
            PlaySpeed = 1;
        }

        /// <summary>
        /// Applying the ID again after the data changes clamps it to the new animation count and
        /// copies the new flags. This raises frame 0's messages, because messages are not turned
        /// off here.
        /// </summary>
        public void SetAnimationData(AnimatedObject2dData data)
        {
            AnimationData = data;

            _currentFrame = 0;
            _currentTimeInAnim = 0.0f;

            //need to set current animation id again once the data is not null
            if (AnimationData != null)
            {
                int seID = ParisMath.Clamp(_currentAnimationID, 0, AnimationData.Animations.Count - 1);

                _currentAnimationID = -1;
                CurrentAnimationID = seID;
            }

            CurrentAnimationTextureID = AnimationTextureIDMin;
            // Overrides the first frame's delay that the ID setter set, so the first Tick after
            // loading expires frame 0 at once.
            Delay = 0;
            Finished = false;
        }

        /// <summary>
        /// Handles the events to occur each frame based on attached messages in each AnimationFrames
        /// </summary>
        /// <param name="frame">FrameInfo to gather AnimationMessages from</param>
        private void ProcessAnimationMessages(AnimatedObject2dData.Frame frame)
        {
            // Messages run in list order. String messages become events only when there are
            // subscribers.
            if (!EnableAnimationMessages || frame == null)
                return;


            for(int mi = 0; mi < frame.Messages.Count; mi++)
            {
                AnimationMessage message = frame.Messages[mi];
                if (message is AnimationStringMessage)
                {
                    if (AnimMessageTriggered != null)
                    {
                        AnimationStringMessage data = (AnimationStringMessage)message;
                        AnimMessageEventArgs args = new AnimMessageEventArgs(data.Data);
                        AnimMessageTriggered.Invoke(this, args);
                    }
                }
                else if (message is AnimationAudioMessage)
                {
                    //we can't hear audio if we're not on screen so don't play it
                    if (AudioMessageEnabled && Visible &&  IsAudibleOnScreen && !ContextManager.Singleton.Loading)
                    {
                        AnimationAudioMessage data = (AnimationAudioMessage)message;
                        AudioManager.Singleton.PlaySound(data.SndID);
                    }
                }
            }
        }

        /// <summary>
        /// Clear handling of Animation Events, useful for when an object is deleted that has handlers
        /// </summary>
        public void ClearAnimMessageHandler()
        {
            // Removes every subscriber at once, including handlers added by other objects.
            AnimMessageTriggered = null;
        }

        public void SetPosition(Vector2 pos)
        {
            Position2D = pos;
        }

        public void SetPosition(Vector3 pos)
        {
            // A 3D position is reduced to 2D with ParisMath.To2D.
            Position2D = ParisMath.To2D(pos);
        }

        /// <summary>
        /// The layout is a bool flag. When the flag is true, these follow: float rotation, two flip
        /// bools, a short animation ID, a short frame ID, a bool for reversal and a byte for the
        /// blink type. When the blink type is not None, a uint packed color, a byte texture, a bool
        /// for IsBlinking and a float timer follow. The IDs are narrowed to 16 bits and the
        /// original texture to 8 bits.
        /// </summary>
        public void WritePacket(BinaryWriter packetWriter)
        {
            packetWriter.Write(Visible && AnimationData != null);
            if (Visible && AnimationData != null)
            {
                packetWriter.Write(Rotation);
                packetWriter.Write(HorizontalFlipped);
                packetWriter.Write(VerticalFlipped);
                packetWriter.Write((short)CurrentAnimationID);
                packetWriter.Write((short)CurrentFrameID);
                packetWriter.Write(_playReversed);
                packetWriter.Write((byte)_blinkType);
                if (_blinkType != BlinkTypes.None)
                {
                    packetWriter.Write(_blinkOriginalColor.PackedValue);
                    packetWriter.Write((byte)_blinkOriginalTexture);

                    packetWriter.Write(IsBlinking);
                    packetWriter.Write(_blinkTimer);
                }
            }
        }
        /// <summary>
        /// Reads the fields in WritePacket's order. With ignore, every field is still read so the
        /// stream stays aligned, but nothing is applied. The blink fields are written straight to
        /// the backing fields, which skips the BlinkType setter's restore and capture.
        /// </summary>
        public void ReadPacket(BinaryReader packetReader, bool ignore = false)
        {
            bool visible = packetReader.ReadBoolean();
            if(!ignore) Visible = visible;
            if (visible)
            {
                float rotation = packetReader.ReadSingle();
                bool horizontalFlip = packetReader.ReadBoolean();
                bool verticalFlip = packetReader.ReadBoolean();
                short currentAnimationID = packetReader.ReadInt16();
                short currentFrameID = packetReader.ReadInt16();
                bool playReversed = packetReader.ReadBoolean();

                uint blinkOriginalColorPacked = 0;
                byte blinkOriginalTexture = 0;
                bool isBlinking = false;
                float blinkTimer = 0;

                BlinkTypes blinkType = (BlinkTypes)packetReader.ReadByte();
                if (blinkType != BlinkTypes.None)
                {
                    blinkOriginalColorPacked = packetReader.ReadUInt32();
                    blinkOriginalTexture = packetReader.ReadByte();

                    isBlinking = packetReader.ReadBoolean();
                    blinkTimer = packetReader.ReadSingle();
                }
                if(!ignore) {
                  int currentFrame = CurrentFrameID;
                  int currentAnimationIndex = CurrentAnimationID;
                  Rotation = rotation;
                  HorizontalFlipped = horizontalFlip;
                  VerticalFlipped = verticalFlip;
                  // The animation is set before the frame, because changing the animation resets
                  // the frame to 0.
                  CurrentAnimationID = currentAnimationID;
                  CurrentFrameID = currentFrameID;
                  _playReversed = playReversed;
                  _blinkType = blinkType;
                  if (_blinkType != BlinkTypes.None)
                  {
                      _blinkOriginalColor.PackedValue = blinkOriginalColorPacked;
                      _blinkOriginalTexture = blinkOriginalTexture;

                      IsBlinking = isBlinking;
                      _blinkTimer = blinkTimer;
                  }

                  // Messages are raised again only when the received frame is ahead of the local
                  // one or the animation changed. Example: local frame 2 and received frame 5
                  // raise them, while received frame 1 does not.
                  HasJustChangedFrame = currentFrame < CurrentFrameID || currentAnimationIndex != CurrentAnimationID;
                }
            }
        }



        /// <summary>
        /// Example: durations 0.1, 0.2 and 0.3, on frame 1 with Delay 0.05. The elapsed time is 0.2
        /// - 0.05 + 0.1 = 0.25, and 0.25 / 0.6 is about 0.417.
        /// </summary>
        public float GetCurrentAnimTimeRatio()
        {
            float totalDuration = GetAnimationDuration(CurrentAnimationID);
            float time = CurrentFrame.Duration - (float)Delay;
            for (int frame = 0; frame < CurrentFrameID; frame++)
            {
                time += AnimationData.Animations[CurrentAnimationID].Frames[frame].Duration;
            }

            return time / totalDuration;
        }
        /// <summary>
        /// Subtracts durations until the time goes negative. With durations 0.1, 0.2 and 0.3, time
        /// 0.25 gives frame 1. A time exactly on a boundary, such as 0.1, belongs to the next
        /// frame. Times past the total give the last frame.
        /// </summary>
        public int GetFrameIDAtTime(float time)
        {
            AnimatedObject2dData.Animation anim = CurrentAnimation;

            for (int f = 0; f < anim.Frames.Count; f++)
            {
                time -= anim.Frames[f].Duration;
                if (time < 0) return f;
            }
            return anim.Frames.Count -1;
        }
        /// <summary>
        /// Playing the name that is already current does not restart it. Replay does.
        /// </summary>
        public void Play(string anim)
        {
            CurrentAnimationName = anim;
        }

        /// <summary>
        /// Does nothing when there is no current frame. The frame index is set before
        /// HasJustChangedFrame, so the messages raised are those of the start frame, which is the
        /// last frame when playing reversed.
        /// </summary>
        public void Replay(bool resetReversed = false)
        {
            if (CurrentFrame != null)
            {
                if (resetReversed)
                    _playReversed = false;

                _currentFrame = _playReversed ? CurrentAnimationFrameCount - 1 : 0;
                HasJustChangedFrame = true;
                _currentTimeInAnim = 0.0f;
                Visible = true;
                Paused = false;
                Finished = false;
                Delay = CurrentFrame.Duration;
            }
        }

        /// <summary>
        /// The frame position is kept, so Resume carries on from the same frame.
        /// </summary>
        public void Stop()
        {
            Visible = false;
            Paused = true;
        }

        public void Resume()
        {
            Visible = true;
            Paused = false;
        }
        
        /// <summary>
        /// Blinking runs first, then the frame flag is cleared, then the countdown runs. Delay is
        /// set to 0 on expiry, so the overshoot is dropped and at most one frame is entered per
        /// tick. For example, a 0.05 frame with deltaTime 0.1 still advances only one frame.
        /// </summary>
        public virtual void Tick(float deltaTime)
        {
            if (BlinkType != BlinkTypes.None)
            {
                _blinkTimer += deltaTime;
                if (_blinkTimer > BlinkTime)
                {
                    IsBlinking = !IsBlinking;
                    _blinkTimer = 0;

                    switch (BlinkType)
                    {
                        case BlinkTypes.ColorSwap:
                            AnimColor = IsBlinking ? BlinkColor : _blinkOriginalColor;
                            break;
                        case BlinkTypes.TextureSwap:
                            _currentAnimationTexture = IsBlinking ? BlinkTexture : _blinkOriginalTexture;
                            break;
                    }
                }
            }
            HasJustChangedFrame = false;
            if (!Paused && AnimationData != null)
            {
                // The Finished value from the previous tick decides whether to wrap. The first
                // expiry on the end frame only sets Finished and leaves Delay at 0. So the next
                // tick wraps at once, and callers get one tick to react.
                bool intendedFinished = Finished;
                Finished = false;
                Delay -= (deltaTime * PlaySpeed);
                if (Delay < DelayEpsilon)
                {
                    Delay = 0;

                    AnimatedObject2dData.Animation anim = AnimationData.Animations[_currentAnimationID];

                    // Playing forward ends on the last frame, and playing reversed ends on frame
                    // 0.
                    if ((!_playReversed && _currentFrame + 1 >= anim.Frames.Count) || (_playReversed && _currentFrame == 0))
                    {
                        if (CycleOnLastFrame)
                        {
                            _currentTimeInAnim += CurrentFrame.Duration;
                            Paused = true;
                            Finished = true;
                        }
                        else
                        {
                            if (intendedFinished)
                            {
                                _currentFrame = _playReversed ? anim.Frames.Count - 1 : 0;
                                _currentTimeInAnim = 0.0f;
                                HasJustChangedFrame = true;
                            }
                            else
                            {
                                Finished = true;
                            }
                         }
                    }
                    else
                    {
                        _currentTimeInAnim += CurrentFrame.Duration;
                        if (_playReversed)
                            _currentFrame--;
                        else
                            _currentFrame++;
                        HasJustChangedFrame = true;
                    }

                    // Delay is reloaded only when a frame was entered. After a tick that only set
                    // Finished, it stays 0.
                    if (HasJustChangedFrame)
                        Delay = CurrentFrame.Duration;
                }
            }
        }

        /// <summary>
        /// Gets the rectangle of the current frame of the animation playing
        /// </summary>
        /// <param name="global">Whether to calculate a global transform</param>
        /// <returns>Rectangle of the frame</returns>
        public Rectangle GetCurrentFrameRect(bool global = true)
        {
            return GetFrameRect(_currentAnimationID, _currentFrame, global);
        }

        /// <summary>
        /// Like the overload above, but defaultRect reports whether the placeholder box was
        /// returned.
        /// </summary>
        public Rectangle GetCurrentFrameRect(out bool defaultRect, bool global = true)
        {
            return GetFrameRect(_currentAnimationID, _currentFrame, out defaultRect, global);
        }

        /// <summary>
        /// Gets the rectangle of a specific animation index and frame index
        /// </summary>
        /// <param name="animationIndex">Index of the animation</param>
        /// <param name="frameIndex">Index of the frame in the animation</param>
        /// <param name="global">Whether to calculate a global transform</param>
        /// <returns>Rectangle of the frame</returns>
        public Rectangle GetFrameRect(int animationIndex, int frameIndex, out bool defaultRect, bool global = true)
        {
            if (AnimationData != null && animationIndex >= 0 && animationIndex < AnimationData.Animations.Count)
            {
                defaultRect = false;
                AnimatedObject2dData.Animation anim = AnimationData.Animations[animationIndex];
                Rectangle rect = anim.Frames[frameIndex].Rect;
                Vector2 pos = anim.Frames[frameIndex].Pos;
                rect.X = (int)pos.X;
                rect.Y = (int)pos.Y;
                return TransformBox(rect, global);
            }

            //center the box to be 20,20
            defaultRect = true;
            Rectangle boundingBox = new Rectangle(0, 0, 20, 20);
            if (global)
            {
                boundingBox.X = (int)Position2D.X;
                boundingBox.Y = (int)Position2D.Y;
            }
            
            return boundingBox;
        }

        /// <summary>
        /// The rect of the current frame, as drawn in that animation.
        /// </summary>
        public Rectangle GetFrameRect(int animationIndex, bool global = true)
        {
            return GetFrameRect(animationIndex, CurrentFrameID, global);
        }

        /// <summary>
        /// Checks both indexes. The fallback is a 20 by 20 box at Position2D when global, and at
        /// the origin otherwise.
        /// </summary>
        public Rectangle GetFrameRect(int animationIndex, int frameIndex, bool global = true)
        {
            if (AnimationData != null && animationIndex >= 0 && animationIndex < AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation anim = AnimationData.Animations[animationIndex];
                if (frameIndex >= 0 && frameIndex < anim.Frames.Count)
                {
                    Rectangle rect = anim.Frames[frameIndex].Rect;
                    Vector2 pos = anim.Frames[frameIndex].Pos;
                    rect.X = (int)pos.X;
                    rect.Y = (int)pos.Y;
                    return TransformBox(rect, global);
                }
            }
            //center the box to be 20,20
            Rectangle boundingBox = new Rectangle(0, 0, 20, 20);
            if (global)
            {
                boundingBox.X = (int)Position2D.X;
                boundingBox.Y = (int)Position2D.Y;
            }
            
            return boundingBox;
        }

        /// <summary>
        /// Mirrors the frame index so playback continues from the matching frame: frame 1 of 5
        /// becomes 3. The frame's full Duration is reloaded and no messages are raised. Calling it
        /// again mirrors the index again.
        /// </summary>
        public void PlayReversed()
        {
            _playReversed = true;
            CurrentFrameID = AnimationData.Animations[CurrentAnimationID].Frames.Count - CurrentFrameID - 1;
            Delay = CurrentFrame.Duration;
        }

        /// <summary>
        /// Every Render overload fills in the values it is not given from the current state, then
        /// calls the virtual overload.
        /// </summary>
        public void Render()
        {
            Render(0);
        }

        public void Render(float priority)
        {
            Render(priority, CurrentAnimationID, CurrentFrameID);
        }

        public void Render(float priority, Vector2 size)
        {
            Render(Position2D, priority, CurrentAnimationID, CurrentFrameID, CurrentAnimationTextureID, HorizontalFlipped, VerticalFlipped, AnimColor, size);
        }

        public void Render(float priority, int animation, int frame)
        {
            Render(priority, animation, frame, CurrentAnimationTextureID, AnimColor);
        }

        public void Render(float priority, int animation, int frame, int animationTexture, Color color)
        {
            Render(Position2D, priority, animation, frame, animationTexture, HorizontalFlipped, VerticalFlipped, color);
        }

        public void Render(Vector2 pos, float priority)
        {
            Render(pos, priority, CurrentAnimationID, CurrentFrameID, CurrentAnimationTextureID, HorizontalFlipped, VerticalFlipped, AnimColor);
        }

        /// <summary>
        /// Draws the first frame of the given animation at pos.
        /// </summary>
        public void Render(Vector2 pos, float priority, int animation)
        {
            Render(pos, priority, animation, 0, CurrentAnimationTextureID, HorizontalFlipped, VerticalFlipped, AnimColor);
        }

        public void Render(Vector2 pos, float priority, Vector2 size)
        {
            Render(pos, priority, CurrentAnimationID, CurrentFrameID, CurrentAnimationTextureID, HorizontalFlipped, VerticalFlipped, AnimColor, size);
        }

        /// <summary>
        /// Draws nothing when VisibleAndRendered is false. Without data, it draws a purple 20 by 20
        /// box, and the -10 offsets are overwritten, so the box's corner sits at pos.
        /// </summary>
        public virtual void Render(Vector2 pos, float priority, int animation, int frame, int animationTexture, bool horizontalFlip, bool verticalFlip, Color color, Vector2? size = null)
        {
            if (VisibleAndRendered)
            {
                    if (AnimationData != null)
                    {
                        AnimationData.Render(pos, animation, frame, animationTexture, horizontalFlip, verticalFlip, Rotation, priority, Scale, color, size, OverrideTexture);
                    }
                    else
                    {
                        Rectangle rect = new Rectangle(-10, -10, 20, 20);
                        rect.X = (int)pos.X;
                        rect.Y = (int)pos.Y;
                        Renderer.Singleton.DrawBox(rect, Color.Purple);
                    }
            }
        }

        public void RenderDebug()
        {
        }

        public bool HasAnimationByName(string name)
        {
            int index;
            return TryGetAnimationByName(name, out index);
        }

        /// <summary>
        /// Returns -1 for an unknown name or when no data is loaded.
        /// </summary>
        public int GetAnimationByName(string name)
        {
            int index;
            if (!TryGetAnimationByName(name, out index))
            {
                String message = $"Animation named '{name}' does not exist.";
            }
            return index;
        }

        /// <summary>
        /// Looks the name up in AnimationIndexesByName, and sets result to -1 when it is not found.
        /// </summary>
        public bool TryGetAnimationByName(string name, out int result)
        {
            if (AnimationData != null)
            {
                if (AnimationData.AnimationIndexesByName.TryGetValue(name, out result))
                {
                    return true;
                }
            }

            result = -1;
            return false;
        }
        /// <summary>
        /// Maps a frame-local point to world space using Position2D, Scale, Rotation and both
        /// flips.
        /// </summary>
        public Vector2 TransformPoint(Vector2 point)
        {
            return ParisMath.TransformPoint(point, Position2D, Scale, Rotation, HorizontalFlipped, VerticalFlipped);
        }

        public int GetAttackBoxCount()
        {
            AnimatedObject2dData.Frame frame = CurrentFrame;
            return frame != null ? frame.AttackBoxes.Count : 0;
        }

        /// <summary>
        /// Returns Rectangle.Empty for an index out of range or when no data is loaded.
        /// </summary>
        public Rectangle GetAttackBox(int index, bool global = true)
        {
            if (AnimationData != null)
            {
                AnimatedObject2dData.Frame frame = CurrentFrame;
                if (index >= 0 && index < frame.AttackBoxes.Count)
                {
                    return TransformBox(frame.AttackBoxes[index].Box, global);
                }
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// With global false, the origin is zero, so only scale, rotation and flips are applied.
        /// </summary>
        public Rectangle TransformBox(Rectangle rect, bool global = true)
        {
            return ParisMath.TransformBox(rect, (global ? Position2D : Vector2.Zero), Scale, Rotation, HorizontalFlipped, VerticalFlipped);
        }

        public String GetAttackBoxName(int index)
        {
            if (AnimationData != null)
            {
                AnimatedObject2dData.Frame frame = CurrentFrame;
                if (index >= 0 && index < frame.AttackBoxes.Count)
                {
                    return frame.AttackBoxes[index].Name;
                }
            }
            return "";
        }

        /// <summary>
        /// The box found by name is always mapped to world space.
        /// </summary>
        public bool TryGetAttackBoxByName(string name, out Rectangle result)
        {
            AnimatedObject2dData.HitBox box;
            if (AnimationData != null && CurrentFrame.AttackBoxesByName.TryGetValue(name, out box))
            {
                result = TransformBox(box.Box);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        /// <summary>
        /// Unions the boxes over every frame in local coordinates, without transforming them. The
        /// IsEmpty check makes the first box replace the empty start rectangle. A union with it
        /// would stretch the reach to the origin. Returns an empty rectangle when nothing matches.
        /// </summary>
        public Rectangle GetAttackBoxReach(int animID, string attackBoxName = null)
        {
            Rectangle reach = new Rectangle();
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                for (int fi = 0; fi < AnimationData.Animations[animID].Frames.Count; fi++)
                {
                    AnimatedObject2dData.Frame frame = AnimationData.Animations[animID].Frames[fi];

                    foreach (AnimatedObject2dData.HitBox hit in frame.AttackBoxes)
                    {
                        // A null name takes the attack boxes of every name.
                        if (attackBoxName == null || hit.Name == attackBoxName)
                            reach = reach.IsEmpty ? hit.Box : Rectangle.Union(reach, hit.Box);
                    }
                }
            }

            return reach;
        }

        /// <summary>
        /// Returns the first frame at or after startFrameID that carries a matching string message.
        /// Audio messages are never matched. Returns -1 when there is none.
        /// </summary>
        public int IndexOfMessage(int animID, string message, int startFrameID = 0)
        {
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation anim = AnimationData.Animations[animID];
                for (int fi = startFrameID; fi < anim.Frames.Count; fi++)
                {
                    AnimatedObject2dData.Frame frame = anim.Frames[fi];

                    foreach (AnimationMessage mess in frame.Messages)
                    {
                        AnimationStringMessage strMessage = mess as AnimationStringMessage;
                        if (strMessage != null && strMessage.Data == message)
                            return fi;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Searches backward from startFrameID, clamped to the last frame, so the default searches
        /// the whole animation.
        /// </summary>
        public int LastIndexOfMessage(int animID, string message, int startFrameID = Int32.MaxValue)
        {
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation anim = AnimationData.Animations[animID];
                if (startFrameID > anim.Frames.Count - 1)
                    startFrameID = anim.Frames.Count - 1;

                for (int fi = startFrameID; fi >= 0; fi--)
                {
                    AnimatedObject2dData.Frame frame = anim.Frames[fi];

                    foreach (AnimationMessage mess in frame.Messages)
                    {
                        AnimationStringMessage strMessage = mess as AnimationStringMessage;
                        if (strMessage != null && strMessage.Data == message)
                            return fi;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Gives the time from the start of the animation to the beginning of the message's frame,
        /// not from the current position. Example: durations 0.1, 0.2 and 0.3 with the message on
        /// frame 2 give 0.3. Returns -1 when the message is not found.
        /// </summary>
        public float GetTimeUntilMessage(int animID, string message, int startFrameID = 0)
        {
            int frameID = IndexOfMessage(animID, message, startFrameID);

            if (frameID >= 0)
            {
                return GetAnimationDuration(animID, frameID);
            }
            else
                return -1;
        }

        public int GetVulnerabilityBoxCount()
        {
            return AnimationData != null ? CurrentFrame.VulnerabilityBoxes.Count : 0;
        }

        /// <summary>
        /// Works like GetAttackBox, but reads the vulnerability boxes.
        /// </summary>
        public Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            if (AnimationData != null)
            {
                AnimatedObject2dData.Frame frame = CurrentFrame;
                if (index >= 0 && index < frame.VulnerabilityBoxes.Count)
                {
                    return TransformBox(frame.VulnerabilityBoxes[index].Box, global);
                }
            }
            return Rectangle.Empty;
        }

        public String GetVulnerabilityBoxName(int index)
        {
            if (AnimationData != null)
            {
                AnimatedObject2dData.Frame frame = CurrentFrame;
                if (index >= 0 && index < frame.VulnerabilityBoxes.Count)
                {
                    return frame.VulnerabilityBoxes[index].Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Like TryGetAttackBoxByName, the result is always mapped to world space.
        /// </summary>
        public bool TryGetVulnerabilityBoxByName(string name, out Rectangle result)
        {
            AnimatedObject2dData.HitBox box;
            if (AnimationData != null && CurrentFrame.VulnerabilityBoxesByName.TryGetValue(name, out box))
            {
                result = TransformBox(box.Box);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        public int GetAnchorPointCount()
        {
            if (AnimationData == null)
                return 0;
            return CurrentFrame.AnchorPoints.Count;
        }

        /// <summary>
        /// When there is no such anchor, returns Position2D for global and zero for local.
        /// </summary>
        public Vector2 GetAnchorPoint(int index = 0, bool global = true)
        {
            if (AnimationData != null)
            {
                AnimatedObject2dData.Frame frame = CurrentFrame;
                if (index >= 0 && index < frame.AnchorPoints.Count)
                {
                    if (global)
                        return TransformPoint(CurrentFrame.AnchorPoints[index].Point);
                    return CurrentFrame.AnchorPoints[index].Point;
                }
            }
            return global ? Position2D : Vector2.Zero;
        }

        public String GetAnchorName(int index)
        {
            if (AnimationData != null)
            {
                AnimatedObject2dData.Frame frame = CurrentFrame;
                if (frame != null && index >= 0 && index < frame.AnchorPoints.Count)
                {
                    return frame.AnchorPoints[index].Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns false with Vector2.Zero when there is no current frame or no anchor with that
        /// name.
        /// </summary>
        public bool TryGetAnchorPointByName(string name, out Vector2 result, bool global = true)
        {
            AnimatedObject2dData.AnchorPoint anchor;
            var f = CurrentFrame;
            if (f != null && f.AnchorPointsByName.TryGetValue(name, out anchor))
            {
                if (global)
                    result = TransformPoint(anchor.Point);
                else
                    result = anchor.Point;
                return true;
            }
            result = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Returns the anchor in local coordinates from the first frame that has it. Vector2.Zero
        /// means either that none was found or that the anchor lies at the origin.
        /// </summary>
        public Vector2 FindAnimationFirstAnchor(int animID, String anchorName)
        {
            if (AnimationData == null || animID < 0 || animID >= AnimationCount)
                return Vector2.Zero;

            if (AnimationData != null)
            {
                for (int fi = 0; fi < AnimationData.Animations[animID].Frames.Count; fi++)
                {
                    AnimatedObject2dData.Frame frame = AnimationData.Animations[animID].Frames[fi];

                    AnimatedObject2dData.AnchorPoint anchor;
                    if (frame.AnchorPointsByName.TryGetValue(anchorName, out anchor))
                    {
                        return anchor.Point;
                    }
                }
            }
            
            return Vector2.Zero;
        }
      
        /// <summary>
        /// Sums every frame's duration. Returns 0 for an invalid ID or when no data is loaded.
        /// </summary>
        public float GetAnimationDuration(int animID)
        {
            if (AnimationData == null || animID < 0 || animID >= AnimationCount)
                return 0;

            float time = 0;
            for (int fi = 0; fi < AnimationData.Animations[animID].Frames.Count; fi++)
            {
                time += AnimationData.Animations[animID].Frames[fi].Duration;
            }

            return time;
        }

        /// <summary>
        /// Sums the frames before lastFrame, not including it, with the count as the upper limit.
        /// Example: lastFrame 2 adds frames 0 and 1.
        /// </summary>
        public float GetAnimationDuration(int animID, int lastFrame)
        {
            if (AnimationData == null || animID < 0 || animID >= AnimationCount)
                return 0;
            
            float time = 0;
            int toFrame = lastFrame < AnimationData.Animations[animID].Frames.Count ? lastFrame : AnimationData.Animations[animID].Frames.Count;
            for (int fi = 0; fi < toFrame; fi++)
            {
                time += AnimationData.Animations[animID].Frames[fi].Duration;
            }

            return time;
        }

        /// <summary>
        /// Passes the current texture ID. Does nothing while no data is loaded.
        /// </summary>
        public void StartShaderEffect()
        {
            AnimationData?.StartShaderEffect(CurrentAnimationTextureID);
        }

        public void StopShaderEffect()
        {
            AnimationData?.StopShaderEffect();
        }

        public void LogDump(string prefix)
        {
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone shares the same AnimationData instance
        /// and starts with the same event subscribers.
        /// </summary>
        public AnimatedObject2d Clone()
        {
            return (AnimatedObject2d)MemberwiseClone();
        }
        #endregion
    }
}
