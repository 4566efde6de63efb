using System;
using System.Collections.Generic;

using Paris.System.Utilities;

namespace Paris.System.FSM
{
    /// <summary>
    /// Provides methods and utilities for managing a finite state machine (FSM) 
    /// supporting state transitions, tick-based updates, and custom state behaviors.
    /// </summary>
    /// <remarks>The FSM class enables defining multiple states and controlling transitions between them,
    /// with support for per-tick logic and custom pre- or post-state actions. Typical usage involves adding states
    /// using AddState, transitioning using SetState or ChangeState, and calling Tick and related methods at the
    /// appropriate points in your application's update cycle. Not thread safe: all operations should be performed from
    /// a single thread.</remarks>
    public class FSM
    {
        /// <summary>
        /// Represents a state in a game AI or behavior system with customizable actions for specific lifecycle steps and
        /// the option to override default state behaviors.
        /// </summary>
        public delegate void State(StateStep stateStep, float deltaTime);

        /// <summary>
        /// Defines the lifecycle steps associated with a state object, which can be used to manage state-specific behaviors, transitions, or updates.
        /// </summary>
        public enum StateStep
        {
            /// <summary>
            /// Every state delegate gets every step: Constructor on entry, Destructor on exit, and
            /// Tick, PostTick and Render each frame while it is current.
            /// </summary>
            Constructor = 0, // independant for each state
            Tick,            // independant for each state
            PostTick,        // independant for each state
            Render,          // independant for each state
            Destructor,      // independant for each state
            /// <summary>
            /// Steps a state may list but that this FSM never sends: the end of its animation and
            /// the attack, dash and jump buttons.
            /// </summary>
            ANIM_END,
            BUTTON_ATT,
            BUTTON_DASH,
            BUTTON_JUMP
        }

        /// <summary>
        /// Represents the absence of an assigned state value. This constant is typically used to indicate that no state
        /// is set for an object or system.
        /// </summary>
        public const byte NO_STATE = byte.MaxValue;

        // state
        private byte _currentState = NO_STATE; // current state index
        /// <summary>
        /// Gets whether the current state was changed since the last tick
        /// </summary>
        public bool HasChanged { get => _hasChanged; }
        /// <summary>
        /// Gets or sets whether the FSM can change state (set or change calls) between 2 ticks. If true, this flag will be set back to false automatically after the next tick.
        /// </summary>
        public bool CanChangeBetweenTicks { get; set; } = false;
        /// <summary>
        /// Gets the index of the active state, or NO_STATE.
        /// </summary>
        public byte CurrentState { get => _currentState; }

        // next state
        private byte _nextState = NO_STATE; // next state index
        /// <summary>
        /// Gets the next state the FSM is transitioning to. Only valid during IsChanging is true and between the
        /// destructor of the current state and the constructor of the next state.
        /// </summary>
        public byte NextState { get => _nextState; }
        /// <summary>
        /// Gets a boolean indicating if the FSM is currently changing state (between the end of the current state and the constructor of the next one)
        /// </summary>
        public bool IsChanging { get => (_nextState != NO_STATE); }

        // previous state
        private byte _previousState = NO_STATE; // previous state index
        /// <summary>
        /// Gets the previous state ID. Only valid during state transition. For debug purpose.
        /// </summary>
        public byte PreviousState { get => _previousState; }

        /// <summary>
        /// Gets a boolean indicating whether any state is active.
        /// </summary>
        public bool HasState { get => (_currentState != NO_STATE); }

        /// <summary>
        /// Gets the name of the current state.
        /// </summary>
        public string CurrentStateName { get => GetStateName(CurrentState); }

        /// <summary>
        /// Gets the name of the previous state. Only valid during a state transition.
        /// </summary>
        public string PreviousStateName { get => GetStateName(PreviousState); }

        // states
        List<State> _states = new List<State>();

        /// <summary>
        /// Initializes a new instance of the FSM class.
        /// </summary>
        public FSM()
        {
        }

        /// <summary>
        /// Initializes the FSM, clearing the current state and the changed flag.
        /// </summary>
        public void Init()
        {
            // Registered states are kept and the active state's Destructor is not called. Previous
            // and next state are left as they are.
            _currentState = NO_STATE;
            _hasChanged = false;
        }

        /// <summary>
        /// This method is called every time a tick will be processed
        /// </summary>
        public void PreTick()
        {
            // Unless CanChangeBetweenTicks is set, HasChanged is cleared at the start of each
            // tick, so it only reports changes made during this tick. With the flag set, a change
            // made between ticks is still reported during the next tick.
            if (!CanChangeBetweenTicks)
                _hasChanged = false;
        }

        /// <summary>
        /// This method is called once every frame during game updates.
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Tick(float deltaTime)
        {
            // State bytes index _states in AddState order. SetState can store an out-of-range
            // index, and that would throw here.
            if (_currentState != NO_STATE)
                _states[_currentState](StateStep.Tick, deltaTime);
        }

        /// <summary>
        /// This method is called every time a tick has been processed
        /// </summary>
        /// <param name="deltaTime"></param>
        public void PostTick(float deltaTime)
        {
            if (_currentState != NO_STATE)
                _states[_currentState](StateStep.PostTick, deltaTime);
            // CanChangeBetweenTicks lasts for one tick only. It is cleared after every PostTick.
            if (CanChangeBetweenTicks)
                CanChangeBetweenTicks = false;
        }

        /// <summary>
        /// This method is called once when the frame is rendered.
        /// </summary>
        public void Render()
        {
            if (_currentState != NO_STATE)
                _states[_currentState](StateStep.Render, 0.0f);
        }

        /// <summary>
        /// Add a new state to the state machine.
        /// </summary>
        /// <param name="state"></param>
        public void AddState(State state)
        {
            // A state's index is its insertion position, so the first state added is 0. NO_STATE
            // is 255, so index 255 can never be used as a real state.
            _states.Add(state);
        }

        /// <summary>
        /// Test if the state machine is in a specific state.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool IsInState(byte state)
        {
            return _currentState == state;
        }

        /// <summary>
        /// This method is called when the FSM is no longer used and can be destroy.
        /// </summary>
        public void Uninit()
        {
            _currentState = NO_STATE;
            _states.Clear();
        }

        /// <summary>
        /// Gets the name of the specified state, or "invalid" if state is not an valid state.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public string GetStateName(byte state)
        {
            if (state == NO_STATE)
                return "None";

            if (state < _states.Count)
            {
                // The name is the name of the method bound to the delegate.
                return _states[state].Method.Name;
            }

            return "Invalid";
        }

        /// <summary>
        /// Set a new state for the FSM without rotating PreviousState. Wipes PreviousState, so should only be called once.
        /// </summary>
        /// <param name="newState"></param>
        public void SetState(byte newState)
        {
            // The current state's Destructor is not called here. An out-of-range index is still
            // stored as current, but no Constructor runs for it.
            _previousState = NO_STATE;
            _currentState = newState;

            // For a byte, newState >= 0 is always true. Only the upper bound filters anything.
            if ((newState >= 0) && (newState < _states.Count))
                _states[_currentState](StateStep.Constructor, 0.0f);

            _hasChanged = true;
        }

        /// <summary>
        /// Change the current FSM state (calls destructor and constructor).
        /// </summary>
        /// <param name="newState"></param>
        public void ChangeState(byte newState)
        {
            // An out-of-range request is ignored and HasChanged is left untouched. Asking for the
            // current state again still runs its Destructor and then its Constructor.
            if ((newState >= 0) && (newState < _states.Count))
            {
                // NextState is set before the Destructor runs, so the state being left can see
                // where the machine is going.
                _nextState = newState;

                // destructor of previous state
                if ((_currentState >= 0) && (_currentState < _states.Count))
                    _states[_currentState](StateStep.Destructor, 0.0f);

                // constructor of new state
                _previousState = _currentState;
                // Current is switched before the Constructor runs, so the new state sees itself as
                // CurrentState and sees the state it replaced as PreviousState.
                _currentState = newState;
                _states[_currentState](StateStep.Constructor, 0.0f);
                _nextState = NO_STATE;

                _hasChanged = true;
            }
        }

        bool _hasChanged = false;
    }

}
