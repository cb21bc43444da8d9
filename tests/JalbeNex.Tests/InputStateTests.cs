/*
 * Checks that InputState raises PropertyChanged with each setter's own property name, in the order
 * the properties are set.
 */
using System.Collections.Generic;
using Xunit;

namespace JalbeNex.Tests
{
    public class InputStateTests
    {
        [Fact]
        public void EachSetterNamesItsPropertyInTheChangeEvent()
        {
            var state = new InputState();
            var names = new List<string>();
            state.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            state.MiniStates = new int[4];
            state.TimerSeconds = 5;

            // The exact sequence is compared, so a setter that raised an extra or misnamed event
            // would fail here.
            Assert.Equal(new[] { nameof(InputState.MiniStates), nameof(InputState.TimerSeconds) }, names);
        }
    }
}
