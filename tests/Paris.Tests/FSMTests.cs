/*
 * Checks the FSM's state changes: the old state's Destructor runs before the new state's
 * Constructor, ticks go to the current state, and a change to an index with no state is ignored.
 */
using System.Collections.Generic;
using Paris.System.FSM;
using Xunit;

namespace Paris.Tests
{
    public class FSMTests
    {
        [Fact]
        public void ChangeStateRunsOldDestructorThenNewConstructor()
        {
            var steps = new List<string>();
            var fsm = new FSM();
            // Each state is a callback handed the step name; steps records the calls in order.
            fsm.AddState((step, dt) => steps.Add("A:" + step));
            fsm.AddState((step, dt) => steps.Add("B:" + step));
            fsm.SetState(0);
            fsm.ChangeState(1);
            fsm.Tick(0.016f);

            Assert.Equal(new[] { "A:Constructor", "A:Destructor", "B:Constructor", "B:Tick" }, steps);
            Assert.Equal(1, fsm.CurrentState);
            Assert.Equal(0, fsm.PreviousState);
            // The change is over once the new state's Constructor has run.
            Assert.False(fsm.IsChanging);
        }

        [Fact]
        public void ChangeStateOutOfRangeIsIgnored()
        {
            var fsm = new FSM();
            fsm.AddState((step, dt) => { });
            fsm.SetState(0);
            fsm.PreTick();
            // Only index 0 exists, so 5 is out of range.
            fsm.ChangeState(5);
            Assert.Equal(0, fsm.CurrentState);
            Assert.False(fsm.HasChanged);
        }
    }
}
