/*
 * Plays a cutscene as one ordered sequence of actions, flattened across its chapters and walked by
 * a single enumerator. Init builds the cast-id map, binds and initialises every action, and turns
 * the pool requests that actions make through AddGameObjectPool into object pools; then it resets.
 * Start or Continue creates the enumerator, can lock the active scene's spawner and send
 * CutsceneStart, then starts actions up to the first blocking one. Each Tick waits for scene
 * readiness, ticks casts and started actions, and moves on once the current blocking action
 * reports done. When the sequence runs out, Stop releases the lock. StepAction and StopAction
 * drive single actions outside that sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using CalteRia.System;
using CalteRia.Graphics;

using CalteRia.Cutscenes;
using Microsoft.Xna.Framework;
using System.Drawing;
using System.Xml.Serialization;
using CalteRia.Messaging;
using CalteRia.Game;

using CalteRia.Audio;
using CalteRia.Scene;


using CalteRia.System.Helper;
using Color = Microsoft.Xna.Framework.Color;
using Paris;

namespace CalteRia.Cutscenes
{
    [ParisSerializable]
    public class Cutscene 
    {
        /// <summary>
        /// Null while nothing is running. While playing, Current is the blocking action the
        /// sequence is waiting on.
        /// </summary>
        private IEnumerator<CutsceneAction> _actionEnumerator;

        private List<CutsceneChapter> _chapters = new List<CutsceneChapter>();

        public List<CutsceneChapter> Chapters
        {
            get { return _chapters; }
            set { _chapters = value; }
        }

        /// <summary>
        /// Set by StepAction and cleared only by Stop, which Reset also calls. While it is true,
        /// Start and Continue return at once.
        /// </summary>
        [XmlIgnore]
        public bool StepPlaying
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Copied into _waitUntilReady by Start only, so Continue never waits for readiness.
        /// </summary>
        public bool WaitUntilPlayersReady
        {
            get;
            set;
        } = true;

        // CASTING
        private List<CutsceneCast> _casting = new List<CutsceneCast>();

        public List<CutsceneCast> Casting
        {
            get { return _casting; }
            set { _casting = value; }
        }

        // INSTANCE MAP
        private Dictionary<Guid, CutsceneCast> _castingMap = new Dictionary<Guid, CutsceneCast>();
        /// <summary>
        /// Maps a pool path to a summed object count. It is filled while actions run Init, turned
        /// into pools right after, and cleared by Init and Uninit.
        /// </summary>
        private Dictionary<string, int> _gameObjectPoolSettings = new Dictionary<string, int>();

        [XmlIgnore]
        public bool IsDone
        {
            get
            {
                // True both before the first Start and after Stop, since each of those leaves the
                // enumerator null and StepPlaying false.
                return _actionEnumerator == null && !StepPlaying;
            }
        }

        // Lookup the casting name for a cast id
        public string CastNameForId(Guid id)
        {
            foreach( var cast in Casting )
            {
                if( cast.Id == id )
                    return cast.Name;
            }

            // With duplicate ids the first matching cast wins. An unknown id gives an empty
            // string.
            return string.Empty;
        }

        // Lookup the casting instance for a casting Id, used by Cutscene actions to refer to the
        //  cast that performs the action.
        public CutsceneCast GetCastInstance(Guid id)
        {
            // Returns null for an id that is not mapped, for example before Init has run.
            return _castingMap.GetValueOrDefault(id);
        }

        // Retrives all the actions in this cutscene.
        public IEnumerable<CutsceneAction> Actions()
        {
            for( int chapter = 0; chapter < Chapters.Count; chapter++ )
                for( int action = 0; action < Chapters[chapter].Actions.Count; action++ )
                    yield return Chapters[chapter].Actions[action];
        }

        // Retrieves all actions starting from a particular chapter and action index
        public IEnumerable<CutsceneAction> ActionsStartingFrom(int chapter, int action)
        {
            // Only the first chapter starts at the given action index; the increment step resets
            // action to 0 for every later chapter. For example, (1, 2) yields chapter 1 from
            // action 2, then chapter 2 from action 0. A chapter at or past Count yields nothing.
            for( ; chapter < Chapters.Count; chapter++, action = 0 )
                for( ; action < Chapters[chapter].Actions.Count; action++ )
                    yield return Chapters[chapter].Actions[action];
        }

        public void AddCastingMap(CutsceneCast cast)
        {
            // Dictionary.Add throws when the id is already mapped, and that includes every cast
            // Init added from Casting.
            _castingMap.Add(cast.Id, cast);
        }

        public void AddGameObjectPool(string path, int amount)
        {
            // TryGetValue leaves max at 0 for a new path, so requests accumulate. Calls of 3 and
            // then 2 for the same path store 5.
            _gameObjectPoolSettings.TryGetValue(path, out int max);
            _gameObjectPoolSettings[path] = max + amount;
        }

        // Called before running.
        public void Init()
        {
            // Clearing first lets Init run again without Add throwing on keys left from an earlier
            // run.
            _castingMap.Clear();
            _gameObjectPoolSettings.Clear();

            foreach( var cast in Casting )
            {
                cast.Init();
                _castingMap.Add(cast.Id, cast);
            }

            // Actions are initialised only after the cast map exists, so during Init they can
            // resolve casts and request pools, and the next loop creates those pools.
            foreach( var action in Actions() )
            {
                action.Cutscene = this;
                action.Init();
            }

            foreach( var kvp in _gameObjectPoolSettings )
            { 
                GameObjectPoolManager.Singleton.AddPool(kvp.Key, kvp.Value, true);
            }

            // Reset ends in Stop(false), so initialising sends no lock or stop message.
            Reset();
        }

        // Called after being played
        public void Uninit()
        {
            foreach( var cast in Casting )
                cast.Uninit();

            foreach( var action in Actions() )
                action.Uninit();

            _castingMap.Clear();
            _gameObjectPoolSettings.Clear();

            _cutsceneLockOwner = null;

            // Only Uninit stops the looping sounds; Stop just empties the list.
            foreach( var sound in LoopingSounds )
                AudioManager.Singleton.StopSound(sound, false);
            LoopingSounds.Clear();
        }

        public void SetCutscenePlayer(CutscenePlayer player)
        {
            CutscenePlayer = player;

            // Actions are pattern-checked one by one, so only those implementing
            // INeedCutscenePlayer get the player reference.
            foreach( var action in Actions() )
            {
                if( action is INeedCutscenePlayer )
                {
                    ((INeedCutscenePlayer)action).CutscenePlayer = player;
                }
            }
        }

        public void Start(ParisObject sender = null, bool sendMessage = true)
        {
            if( StepPlaying )
                return;

            // The new enumerator sits before the first action. Current means nothing until
            // startNextActions calls MoveNext.
            _actionEnumerator = Actions().GetEnumerator();
            _waitUntilReady = WaitUntilPlayersReady;

            foreach( var playerCast in Casting.OfType<PlayerCast>() )
            {
                playerCast.ResolvePlayer();
            }

            if( FadeOutMusicOnStart )
                AudioManager.Singleton.StopMusic(0.5f);

            // Send message to lock the spawnpoint until this cutscene has completed.
            // Only do this if the scene is allowed to lock the spawner (what the scene thinks is the
            //  'legitimate' reasons to lock the spawner)
            if( sendMessage && CanSendCutsceneLock )
            {
                // Attempt to lock the scene's spawner
                var scene = Scene2d.Active;
                // The spawner lock is recorded only when the sender is a GameObject2d, but
                // CutsceneStart is sent whether or not a lock was taken.
                if( scene != null && sender is GameObject2d go )
                {
                    _cutsceneLockOwner = go;
                    scene.RequestSpawnerDisabled(go);
                }

                MessageSystem.Singleton.SendMessage(sender, (int)MessageType.CutsceneStart);
            }

            // If no action blocks, this runs the whole sequence and calls Stop before Start
            // returns.
            startNextActions();
        }

        // Continue the cutscene from a provided chapter and action
        public void Continue(int chapter, int action, ParisObject sender = null, bool sendMessage = true)
        {
            if( StepPlaying )
                return;

            // Unlike Start, this neither re-arms the ready wait nor resolves player casts. As in
            // Start, the lock comes before the first actions, so a sequence that ends at once
            // releases it in Stop.
            _actionEnumerator = ActionsStartingFrom(chapter, action).GetEnumerator();

            if( sendMessage && CanSendCutsceneLock )
            {
                // Attempt to lock the scene's spawner
                var scene = Scene2d.Active;
                if( scene != null && sender is GameObject2d go )
                {
                    _cutsceneLockOwner = go;
                    scene.RequestSpawnerDisabled(go);
                }

                MessageSystem.Singleton.SendMessage(sender, (int)MessageType.CutsceneStart);
            }

            startNextActions();
        }

        public void Stop(bool sendMessage = true)
        {
            // Clearing the enumerator is what makes IsDone true and ends advancing in Tick.
            _actionEnumerator = null;
            _waitUntilReady = false;
            StepPlaying = false;
            LoopingSounds.Clear();

            // Unlock the Spawnpoint
            if( sendMessage && CanSendCutsceneLock )
            {
                var scene = Scene2d.Active;
                // The spawner is unlocked only for an owner recorded by Start or Continue.
                // CutsceneStop is still sent when no owner was recorded.
                if( scene != null && _cutsceneLockOwner != null )
                {
                    scene.StopRequestSpawnerDisabled(_cutsceneLockOwner);
                    _cutsceneLockOwner = null;
                }

                if( CanSendCutsceneUnlockIfLocked )
                    MessageSystem.Singleton.SendMessage(null, (int)MessageType.CutsceneStop);
            }
        }

        // Reset a cast (used when stepping through)
        public void ResetCast(CutsceneCast cast)
        {
            // Matches by reference, so a cast outside Casting is ignored.
            foreach( var c in Casting )
            {
                if( c == cast )
                {
                    c.Reset();
                    break;
                }
            }
        }

        // Called when the cutscene should return to the waiting state.
        public void Reset()
        {
            RenderOffset = Vector2.Zero;

            foreach( var action in Actions() )
            {
                action.Reset();
            }

            foreach( var cast in Casting )
            {
                cast.Reset();
            }

            // Stop(false) skips both the spawner unlock and the CutsceneStop message. The owner is
            // then dropped without StopRequestSpawnerDisabled.
            Stop(false);

            _cutsceneLockOwner = null;
        }

        [XmlIgnore]
        public Vector2 RenderOffset { get; set; } = Vector2.Zero;

        [XmlIgnore]
        public bool CanSendCutsceneLock { get; set; } = true;

        [XmlIgnore]
        public bool CanSendCutsceneUnlockIfLocked { get; set; } = true;

        [XmlIgnore]
        public bool FadeOutMusicOnStart { get; set; } = false;

        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; } = null;


        /// <summary>
        /// Armed by Start. Tick returns early until it clears.
        /// </summary>
        private bool _waitUntilReady = false;
        private GameObject2d _cutsceneLockOwner = null;
        [XmlIgnore]
        public List<int> LoopingSounds { get; private set; } = new List<int>();

        public void Tick(float deltaTime)
        {
            // Wait until all conditions are met to start the cutscene:
            // "Scene is Ready for Cutscenes" ( Not spawned into scene, loading etc. )
            // "All Players are ready" ( default, readress somehow laters )
            if( _waitUntilReady )
            {
                Scene2d scene = Scene2d.Active;
                // The wait holds only while an active scene exists, locking is allowed and the
                // scene is not ready; with no active scene it ends on the first Tick.
                if( scene != null && CanSendCutsceneLock && !scene.IsReadyForCutsceneLock )
                    return;

                _waitUntilReady = false;
            }

            // Casts tick first, then started actions, then casts PostTick, so PostTick sees what
            // the actions changed this frame.
            foreach( var cast in Casting )
            {
                cast.Tick(deltaTime);
            }

            // Unstarted actions are skipped. The base Tick calls End once IsDone, clearing
            // IsStarted, so finished actions drop out of later ticks and renders.
            foreach( var action in Actions() )
            {
                if( action.IsStarted )
                {
                    action.Tick(deltaTime);
                }
            }

            foreach( var cast in Casting )
            {
                cast.PostTick();
            }

            // looping sounds NEED to be looped because there are multiple reserved
            // audio tracks from a single sound call
            foreach( var sound in LoopingSounds )
                AudioManager.Singleton.PlaySound(sound);

            // Only the action that blocked is checked. Non-blocking actions started before it
            // never hold the sequence back.
            if( _actionEnumerator != null && _actionEnumerator.Current != null && _actionEnumerator.Current.IsDone )
            {
                startNextActions();
            }
        }

        /// <summary>
        /// Returns null for either index out of range, rather than throwing.
        /// </summary>
        public CutsceneAction GetAction(int chapter, int index)
        {
            if( chapter < 0 || chapter >= Chapters.Count )
                return null;

            if( index < 0 || index >= Chapters[chapter].Actions.Count )
                return null;

            var ret = Chapters[chapter].Actions[index];
            return ret;
        }

        /// <summary>
        /// Starts one action with its mapped cast (null if unmapped), leaving the enumerator as it
        /// was. StepPlaying keeps Start and Continue out until Stop or Reset runs.
        /// </summary>
        public bool StepAction(int chapter, int index)
        {
            var action = GetAction(chapter, index);

            if( action == null )
                return false;

            StepPlaying = true;
            var cast = _castingMap.GetValueOrDefault(action.Cast);
            action.Start(cast, false);

            return true;
        }

        public void StopAction(int chapter, int index)
        {
            var action = GetAction(chapter, index);

            if( action == null )
                return;

            // For the base action, Reset only clears IsStarted, which removes it from Tick and
            // Render.
            action.Reset();
        }

        public void Render()
        {
            Render(Vector3.Zero, 0);
        }

        public void Render(Vector3 parentPosition, float renderPriority)
        {
            // Casts and started actions all draw at the parent position plus RenderOffset, with
            // the same priority. Casts are drawn first.
            Vector3 worldPosition = parentPosition + RenderOffset.ToVector3();

            foreach( var cast in Casting )
            {
                cast.Render(worldPosition, renderPriority);
            }

            foreach( var action in Actions() )
            {
                if( action.IsStarted )
                {
                    action.Render(worldPosition, renderPriority);
                }
            }
        }

        public CutsceneAction GetCurrentAction()
        {
            // Null when nothing is running.
            return _actionEnumerator?.Current;
        }

        /// <summary>
        /// Starts each following action with its mapped cast, stopping at the first blocking one,
        /// which stays as Current. For example, with A non-blocking, B blocking and C after it: A
        /// and B start and the method returns. Once B is done, Tick calls again, C starts, the
        /// sequence runs out and Stop sends its messages.
        /// </summary>
        private void startNextActions()
        {
            if( _actionEnumerator != null )
            {
                while( _actionEnumerator.MoveNext() )
                {
                    var cast = _castingMap.GetValueOrDefault(_actionEnumerator.Current.Cast);
                    _actionEnumerator.Current.Start(cast, false);

                    if( _actionEnumerator.Current.IsBlocking )
                    {
                        return;
                    }
                }

                Stop();
            }
        }


        public void FastForwardTo(int targetActionIndex)
        {
            List<CutsceneAction> actions = Actions().ToList();
            CutsceneAction currentAction = GetCurrentAction();

            // -1 when there is no current action, so every action from the first is started and
            // ended.
            int currentActionIndex = currentAction != null ? actions.IndexOf(currentAction) : -1;
            int actionIndex = 0;

            foreach( var action in actions )
            {
                // Actions before the current one are passed over, as they already ran.
                if( actionIndex < currentActionIndex )
                {
                    actionIndex++;
                    continue;
                }

                // End but make sure its been started; the enumerator moves along with it, so the
                // next Tick goes on from the target
                if( actionIndex > currentActionIndex )
                {
                    _actionEnumerator?.MoveNext();
                    action.Start(_castingMap.GetValueOrDefault(action.Cast), true);
                }

                // The current action is ended without being restarted. Later ones are started with
                // fastforward true first, so each is ended only after a Start.
                action.End(true);

                actionIndex++;

                // The target counts actions handled. With actions A, B, C, D, current B and a
                // target of 3: A is skipped, B is ended (count 2), and C is moved to, started and
                // ended (count 3), then the method returns with C as Current.
                if( actionIndex >= targetActionIndex )
                    return;
            }

            // Reached only when the list runs out before the target; then the cutscene stops with
            // its messages.
            Stop(true);
        }


        public void WritePacket(global::System.IO.BinaryWriter writer)
        {
            // Writes the position of Current in the flattened order, or 0 when nothing is running.
            // A Current that matches no action makes the count reach the full action total.
            int currentActionIndex = 0;
            CutsceneAction currentAction = null;
            if( _actionEnumerator != null )
            {
                foreach( var action in Actions() )
                {
                    if( _actionEnumerator.Current == action )
                    {
                        currentAction = action;
                        break;
                    }

                    currentActionIndex++;
                }
            }

            writer.Write(currentActionIndex);
        }

        public void ReadPacket(global::System.IO.BinaryReader reader)
        {
            // Consumes the int32 that WritePacket writes, leaving the reader just past it.
            int currentActionIndex = reader.ReadInt32();
        }
    } // class Cutscene
} // namespace
