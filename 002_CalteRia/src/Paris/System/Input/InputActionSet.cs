/*
 * Groups named InputActions and InputDirectionActions, keeping them in observable collections for
 * the editor and plain lists for JSON. Any change in either collection or in a member action is
 * raised again as the set's own PropertyChanged. The manager drives it with Init, which only
 * reaches direction actions, and with Reset and Tick, which only reach plain actions. Lookups by
 * name ignore case, and adding refuses a name already present. Sets loaded from content bypass
 * AddAction and AddDirectionAction, so InitEditor does their event hookup and set wiring.
 * FindActionByInputCombo maps a pressed input or combo back to the action bound to it, and
 * WriteSave and ReadSave store each action's state by name.
 */
using CalteRia;
using CalteRia.Types;
using Paris.System.Helper;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Paris.System.Input
{
    [ParisSerializable]
    public class InputActionSet
    {
        private JsonObservableCollection<InputAction> _actions = new JsonObservableCollection<InputAction>();

        private JsonObservableCollection<InputDirectionAction> _directionActions = new JsonObservableCollection<InputDirectionAction>();

        public InputActionSet()
        {
            // Both collections report as an "Actions" change, including changes to direction
            // actions.
            _actions.Collection.CollectionChanged += ActionSet_CollectionChanged;
            _directionActions.Collection.CollectionChanged += ActionSet_CollectionChanged;
        }

        public InputActionSet(string name) : this()
        {
            Name = name;
        }

        public string Name { get; set; }

        [Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public JsonObservableCollection<InputAction> Actions => _actions;

        [global::System.Xml.Serialization.XmlIgnore]
        [DisplayName("Actions")]
        public ObservableCollection<InputAction> EditorActions { get { return Actions.Collection; } set { throw new NotImplementedException(); } }

        [Browsable(false)]
        public List<InputAction> JsonActions { get { return Actions.List; } set { throw new NotImplementedException(); } }

        [Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public JsonObservableCollection<InputDirectionAction> DirectionActions => _directionActions;

        [global::System.Xml.Serialization.XmlIgnore]
        [DisplayName("DirectionActions")]
        public ObservableCollection<InputDirectionAction> EditorDirectionActions { get { return DirectionActions.Collection; } set { throw new NotImplementedException(); } }

        [Browsable(false)]
        public List<InputDirectionAction> JsonDirectionActions { get { return DirectionActions.List; } set { throw new NotImplementedException(); } }

        public void Init()
        {
            // Init builds each direction action's four IDs from its stored names, which needs
            // every set already loaded in the manager.
            foreach (var action in DirectionActions) action.Init();
        }

        public void Reset()
        {
            // Direction actions are not visited by Reset or Tick.
            foreach (var action in Actions) action.Reset();
        }

        public void ClearAllCustomizations()
        {
            foreach (var action in Actions) action.ClearCustomizations();
        }

        public void OnButtonTypeChanged()
        {
            foreach (var action in Actions) action.OnButtonTypeChanged();
        }

        public InputAction FindActionByInputCombo(ParisInputType inputType, List<InputData> searchInputs)
        {
            // An empty search list never matches.
            if (searchInputs.Count == 0) return null;

            foreach (var action in Actions)
            {
                string name = action.Name;
                var actionInputs = action.GetInputs(inputType);
                // Actions with no inputs for this input type are skipped.
                if (actionInputs == null) continue;

                // Groups are tried in enum order from None up to Count, so within one action a
                // single-input binding wins over any combo; the first action in the set with any
                // match is returned.
                for (InputData.ComboGroup comboGroup = InputData.ComboGroup.None; comboGroup < InputData.ComboGroup.Count; comboGroup++)
                {
                    if (comboGroup == InputData.ComboGroup.None) // Check single inputs in the None Combo Group
                    {
                        // Only the first search input is compared here, so a multi-input search
                        // can still match a lone binding. Inputs whose source the input type does
                        // not support are ignored in every check.
                        foreach (var input in actionInputs)
                        {
                            if (input.ComboGroupIndex == InputData.ComboGroup.None
                                && InputData.IsInputSourceSupportedByInputType(input.Source, inputType)
                                && searchInputs[0].Matches(input))
                            {
                                return action;
                            }
                        }
                    }
                    else  // Check combos for non-None Combo Groups - all inputs in the search list need to match actual inputs of the action and all actual inputs need to be matched by inputs in the search list
                    {
                        // First pass: every search input must match some supported input of this
                        // group, tested as input.Matches(searchInput). A group with no inputs
                        // fails here because no search input finds a partner.
                        bool allSearchInptusHaveCorrespondingActionInput = true;
                        foreach (var searchInput in searchInputs)
                        {
                            bool hasCorrespondingActionInput = false;
                            foreach (var input in actionInputs)
                            {
                                if (input.ComboGroupIndex == comboGroup
                                && InputData.IsInputSourceSupportedByInputType(input.Source, inputType)
                                && input.Matches(searchInput))
                                {
                                    hasCorrespondingActionInput = true;
                                    break;
                                }
                            }
                            if (!hasCorrespondingActionInput)
                            {
                                allSearchInptusHaveCorrespondingActionInput = false;
                                break;
                            }
                        }
                        if (allSearchInptusHaveCorrespondingActionInput)
                        {
                            // Second pass, tested the other way as searchInput.Matches(input): no
                            // supported group input may be left without a search partner. Example:
                            // searching A+B matches a group bound to A+B, but not one bound to A
                            // alone (the first pass fails on B) or to A+B+C (this pass fails on
                            // C).
                            bool allActionInputsInComboGroupHaveCorrespondingSearchInput = true;
                            foreach (var input in actionInputs)
                            {
                                if (input.ComboGroupIndex == comboGroup && InputData.IsInputSourceSupportedByInputType(input.Source, inputType))
                                {
                                    bool isRequiredForCombo = false;
                                    foreach (var searchInput in searchInputs)
                                    {
                                        if (searchInput.Matches(input))
                                        {
                                            isRequiredForCombo = true;
                                            break;
                                        }
                                    }
                                    if (!isRequiredForCombo)
                                    {
                                        allActionInputsInComboGroupHaveCorrespondingSearchInput = false;
                                        break;
                                    }
                                }
                            }
                            if (allActionInputsInComboGroupHaveCorrespondingSearchInput)
                            {
                                return action;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public void Tick(float deltaTime)
        {
            foreach (var action in Actions) action.Tick(deltaTime);
        }

        public void AddAction(InputAction action)
        {
            // Duplicates are judged by a case-insensitive name compare, so an existing "Jump"
            // blocks adding "jump", and the second add does nothing.
            if (!HasAction(action.Name))
            {
                _actions.Add(action);
                // Forwarding the action's property changes lets listeners on the set see edits
                // made inside its actions.
                action.PropertyChanged += ActionSet_PropertyChanged;
                notifyPropertyChanged("Actions");
            }
        }

        public void RemoveAction(InputAction action)
        {
            _actions.Remove(action);
            notifyPropertyChanged("Actions");
        }

        public bool HasAction(string actionName)
        {
            return GetAction(actionName) != null;
        }

        public InputAction GetAction(int index)
        {
            // Out-of-range indexes, including negatives, give null rather than throwing.
            if (index >= 0 && index < _actions.Count) return _actions[index];
            return null;
        }

        public InputAction GetAction(string actionName)
        {
            // Returns the first action whose name equals the argument ignoring case, or null if
            // none does.
            foreach (InputAction action in _actions) if (String.Compare(action.Name, actionName, true) == 0) return action;
            return null;
        }

        public void AddDirectionAction(InputDirectionAction action)
        {
            if (!HasDirectionAction(action.Name))
            {
                // The Set setter passes this set on to the four direction IDs before the action
                // joins the collection.
                action.Set = this;
                _directionActions.Add(action);
                action.PropertyChanged += ActionSet_PropertyChanged;
                notifyPropertyChanged("DirectionActions");
            }
        }

        public void RemoveDirectionAction(InputDirectionAction action)
        {
            _directionActions.Remove(action);
            notifyPropertyChanged("DirectionActions");
        }

        public bool HasDirectionAction(string actionName)
        {
            return GetDirectionAction(actionName) != null;
        }

        public InputDirectionAction GetDirectionAction(int index)
        {
            if (index >= 0 && index < _directionActions.Count) return _directionActions[index];
            return null;
        }

        public InputDirectionAction GetDirectionAction(string actionName)
        {
            foreach (InputDirectionAction action in _directionActions) if (String.Compare(action.Name, actionName, true) == 0) return action;
            return null;
        }

        public void WriteSave(BinaryWriter writer)
        {
            // Format: action count, then name and data per action, then the same for direction
            // actions; ReadSave must read in exactly this order.
            writer.Write(Actions.Count);
            foreach (var action in Actions)
            {
                writer.Write(action.Name);
                action.WriteSave(writer);
            }
            writer.Write(DirectionActions.Count);
            foreach (var action in DirectionActions)
            {
                writer.Write(action.Name);
                action.WriteSave(writer);
            }
        }

        public void ReadSave(BinaryReader reader, int version)
        {
            int numActions = reader.ReadInt32();
            for (int i = 0; i < numActions; i++)
            {
                string name = reader.ReadString();
                // Entries are matched by name ignoring case. An unknown name is read into a
                // throwaway action so the stream stays aligned for the next entry.
                InputAction action = GetAction(name);
                if (action == null) action = new InputAction();
                action.ReadSave(reader, version);
            }
            int numDirectionActions = reader.ReadInt32();
            for (int i = 0; i < numDirectionActions; i++)
            {
                string name = reader.ReadString();
                InputDirectionAction directionAction = GetDirectionAction(name);
                if (directionAction == null) directionAction = new InputDirectionAction();
                directionAction.ReadSave(reader, version);
            }
        }

        public void InitEditor()
        {
            _actions.SyncCollectionToList();
            _directionActions.SyncCollectionToList();
            // Members that came from content never went through AddAction, so their
            // PropertyChanged forwarding is attached here.
            foreach (var action in _actions)
            {
                action.InitEditor();
                action.PropertyChanged += ActionSet_PropertyChanged;
            }
            foreach (var directionAction in _directionActions)
            {
                // Deserialized direction actions also need this set pushed to their four IDs.
                directionAction.Set = this;
                directionAction.PropertyChanged += ActionSet_PropertyChanged;
            }
        }

        private void ActionSet_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            notifyPropertyChanged("Actions");
        }

        private void ActionSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The child's property name is passed on unchanged, with this set as sender.
            notifyPropertyChanged(e.PropertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void notifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
