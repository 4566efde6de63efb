/*
 * Holds the loaded InputActionSets in one static instance that action IDs use to resolve names,
 * and passes Init, Reset and Tick on to every set in list order. Load reads a list of set file
 * paths and loads each set while Serializing is raised, which lets direction actions in editor
 * mode build their IDs during deserialization. Init should follow once all sets are in, because
 * resolving a name searches every set. Lookups return the first match in list order, so a name
 * present in two sets resolves to the earlier one. WriteSave and ReadSave store each set's state
 * keyed by set name.
 */
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.System.Serializer;
using Paris.System.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Paris.System.Input
{
    public class InputActionManager
    {
        private static InputActionManager singleton;

        private List<InputActionSet> _actionSets = new List<InputActionSet>();
        private bool _serializing = false;

        public InputActionManager()
        {
            // Each construction replaces the static instance, so the most recently created manager
            // is the one every ID uses.
            singleton = this;
        }

        public static InputActionManager Singleton => singleton;

        /// <summary>
        /// Reads true while either the context is serializing or this manager has raised its own
        /// flag.
        /// </summary>
        public bool Serializing { get => ContextManager.Singleton.Serializing || _serializing; set => _serializing = value; }

        public List<InputActionSet> ActionSets => _actionSets;

        public void Load(string filename)
        {
            InputActionSetList actionSetList = ContextManager.Singleton.LoadContent<InputActionSetList>(filename, true, false);
            List<string> setFilenames = actionSetList.Items.Select(x => x.Path).ToList();
            LoadActionSets(setFilenames);
        }

        private void LoadActionSets(IEnumerable<string> actionSetFilenames)
        {
            Serializing = true;
            foreach (var actionSetFilename in actionSetFilenames)
            {
                // Extensions are stripped before loading; the list written by Save stores paths
                // without them.
                InputActionSet actionSet = ContextManager.Singleton.LoadContent<InputActionSet>(PathManager.RemoveFileExtension(actionSetFilename));
                _actionSets.Add(actionSet);
            }
            Serializing = false;
        }

        public void Save(string filename)
        {
            InputActionSetList actionSetList = new InputActionSetList();
            foreach (var actionSet in _actionSets)
            {
                // Each set is recorded as a path under an Actions folder named after the set, so a
                // set's file must carry its Name to be found again by Load.
                actionSetList.Items.Add(new InputActionSetListItem("Actions" + Path.DirectorySeparatorChar + actionSet.Name));
            }
            JsonSerializerHelper.Serialize(actionSetList, filename);
        }

        public void Init()
        {
            foreach (var actionSet in _actionSets) actionSet.Init();
        }

        public void Reset()
        {
            foreach (var actionSet in _actionSets) actionSet.Reset();
        }

        public void Tick(float deltaTime)
        {
            foreach (var actionSet in _actionSets) actionSet.Tick(deltaTime);
        }

        public InputAction GetAction(InputActionID actionID)
        {
            return GetAction(actionID.ID);
        }

        public InputAction GetAction(string actionID)
        {
            foreach (var actionSet in _actionSets)
            {
                InputAction action = actionSet.GetAction(actionID);
                if (action != null) return action;
            }
            return null;
        }

        public InputDirectionAction GetDirectionAction(string actionID)
        {
            foreach (var actionSet in _actionSets)
            {
                InputDirectionAction action = actionSet.GetDirectionAction(actionID);
                if (action != null) return action;
            }
            return null;
        }

        public bool GetInputsForAction(BaseController controller, InputActionID actionID, out IEnumerable<InputData> inputs)
        {
            return GetInputsForAction(controller, actionID.Action, out inputs);
        }

        public bool GetInputsForAction(BaseController controller, InputAction action, out IEnumerable<InputData> inputs)
        {
            // A null action yields an empty sequence and false, so callers get a usable sequence
            // either way.
            if (action == null)
            {
                inputs = Enumerable.Empty<InputData>();
                return false;
            }
            inputs = action.GetInputs(controller);
            return true;
        }

        public void WriteSave(BinaryWriter writer)
        {
            // Format: the set count, then for each set its name followed by that set's own data;
            // ReadSave reads in the same order.
            writer.Write(_actionSets.Count);
            foreach (var actionSet in _actionSets)
            {
                writer.Write(actionSet.Name);
                actionSet.WriteSave(writer);
            }
        }

        public void ReadSave(BinaryReader reader, int version)
        {
            int numActionSets = reader.ReadInt32();
            for (int i = 0; i < numActionSets; i++)
            {
                string setName = reader.ReadString();
                InputActionSet actionSet = GetActionSet(setName);
                // A name with no loaded set still has its data read into a throwaway set, which
                // keeps the stream positioned at the next set's name.
                if (actionSet == null) actionSet = new InputActionSet();
                actionSet.ReadSave(reader, version);
            }
        }

        public void AddActionSet(InputActionSet set)
        {
            // A set with the same name (exact, case-sensitive compare) is dropped, and the new one
            // goes to the end of the list, which also puts it after the others in lookup order.
            InputActionSet overrideSet = _actionSets.Find(x => x.Name == set.Name);
            if (overrideSet != null) _actionSets.Remove(overrideSet);
            _actionSets.Add(set);
        }

        public InputActionSet GetActionSet(InputAction action)
        {
            foreach (var actionSet in _actionSets)
            {
                // Returns the first set whose plain Actions contain the action; direction actions
                // are not searched.
                foreach (InputAction inputAction in actionSet.Actions) if (inputAction == action) return actionSet;
            }
            return null;
        }

        public InputActionSet GetActionSet(string setName)
        {
            foreach (var actionSet in _actionSets)
            {
                if (actionSet.Name == setName) return actionSet;
            }
            return null;
        }
    }
}
