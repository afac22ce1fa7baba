/*
 * Table-driven state machine whose transitions are keyed by a (state, input) struct. Transitions
 * are declared fluently, as In(a).On(x).Goto(b), where In creates a container holding the state,
 * On sets the input and Goto writes the entry into TransitionTable. GetNextState looks up the pair
 * and reports whether a transition exists. PrintTransitionChart writes the table out as a Graphviz
 * DOT graph.
 */
using System.Collections.Generic;
using System.IO;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Types
{
    public class FiniteStateMachine<StateType, InputType>
    {
        /// <summary>
        /// Used as the dictionary key, so lookups rely on the default field-by-field equality of
        /// the struct's state and input.
        /// </summary>
        public struct StateInputPair
        {
            public StateType State;
            public InputType Input;
        }

        public Dictionary<StateInputPair, StateType> TransitionTable { get; set; }

        public FiniteStateMachine()
        {
            TransitionTable = new Dictionary<StateInputPair, StateType>();
        }

        /// <summary>
        /// Calling On twice keeps only the last input. Calling Goto without On registers the
        /// transition for the default input value.
        /// </summary>
        public class StateInputPairContainer
        {
            private StateInputPair _pair;
            private FiniteStateMachine<StateType, InputType> _fsmInstance;

            public StateInputPairContainer(FiniteStateMachine<StateType, 
                InputType> instance, StateType state)
            {
                _fsmInstance = instance;
                _pair = new StateInputPair();
                _pair.State = state;
            }

            public StateInputPairContainer On(InputType input)
            {
                _pair.Input = input;
                return this;
            }

            public void Goto(StateType state)
            {
                // Each Goto call writes its own entry, so one container can be pointed at
                // different targets, and the last call wins.
                _fsmInstance.AddTransition(_pair, state);
            }
        }

        public StateInputPairContainer
            In(StateType st)
        {
            return new StateInputPairContainer(this, st);
        }

        #region Public Methods

        /// <summary>
        /// The indexer replaces any earlier target for the same pair instead of throwing as Add
        /// would.
        /// </summary>
        private void AddTransition(StateInputPair pair, StateType state)
        {
            // we use item format as opposed to Add function to overwrite if needed
            // most likely we will never overwrite
            TransitionTable[pair] = state;
        }

        /// <summary>
        /// On a match it sets the new state, records the switch through Logger.Track and returns
        /// true. For example, with (Idle, Go)→Running registered, (Idle, Go) gives Running and
        /// true, while (Idle, Stop) leaves the state as Idle and returns false.
        /// </summary>
        public bool GetNextState(StateType stateOld, InputType input,
            out StateType stateNew)
        {
            StateInputPair pair = new StateInputPair();
            pair.Input = input;
            pair.State = stateOld;
            if (TransitionTable.ContainsKey(pair))
            {
                stateNew = TransitionTable[pair];
                Logger.Track("NavigatorStateSwitch", string.Format("{0}, on input {1}", stateOld.ToString(), input.ToString()), stateNew.ToString());
                return true;
            }
            else
            {
                stateNew = stateOld;
                return false;
            }
        }

        #endregion

        #region Debug Methods

        /// <summary>
        /// Nothing is written, and no file is created, when the table is null or empty.
        /// </summary>
        public void PrintTransitionChart(string path)
        {
            if (TransitionTable != null && TransitionTable.Count > 0)
            {
                using (StreamWriter sw = new StreamWriter(path))
                {
                    sw.WriteLine("digraph NavigatorStateTransitions {");
                    foreach (StateInputPair into in TransitionTable.Keys)
                    {
                        // Each entry becomes one edge line, such as "Idle -> Running[label=Go];".
                        sw.WriteLine(into.State.ToString() + " -> " +
                            TransitionTable[into].ToString() + "[label=" +
                            into.Input.ToString() + "];");
                    }
                    sw.WriteLine("}");

                    sw.Flush();
                    sw.Close();
                }
            }
        }

        #endregion
    }
}
