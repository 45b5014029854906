/*
 * Drives the motor through absolute, relative, edge and home moves. After each command, AssertAt
 * checks where it stopped.
 */
using System;
using xidcusb;
using Xunit;

namespace xidcusb.Tests
{
    public class MotionTests : ControllerTest
    {
        /// <summary>
        /// Each move must leave the controller at the given position, stopped with zero rpm, and
        /// with exactly edgeFlags among the left and right edge bits.
        /// </summary>
        private void AssertAt(uint position, uint edgeFlags)
        {
            State state = Status(id);
            Assert.Equal(position, state.current_position);
            Assert.Equal(DevState.stop, state.device_state);
            Assert.Equal(0, state.current_rpm);
            Assert.Equal(edgeFlags, state.flags & (uint)(Flags.STATE_LEFT_EDGE | Flags.STATE_RIGHT_EDGE));
        }

        [Fact]
        public void MovesTheMotor()
        {
            // All six motion commands give error while the driver is still off.
            var commands = new Func<Result>[] {
                () => API.command_move(id, 5), () => API.command_movr(id, 5), () => API.command_left(id),
                () => API.command_right(id), () => API.command_zero(id), () => API.command_stop(id) };
            foreach (var command in commands)
                Assert.Equal(Result.error, command());

            API.init_device(id);
            API.set_edges_settings(id, Flags.BORDER_STOP_LEFT | Flags.BORDER_STOP_RIGHT, 0, 10, 100);
            Assert.Equal(Result.ok, API.command_move(id, 50));
            AssertAt(50, 0);
            Assert.Equal(Result.ok, API.command_movr(id, -20));
            AssertAt(30, 0);
            Assert.Equal(Result.ok, API.command_movr(id, 500));
            // Moving 500 from 30 aims at 530, but the right stop border at 100 holds it there and
            // sets STATE_RIGHT_EDGE.
            AssertAt(100, Flags.STATE_RIGHT_EDGE);
            Assert.Equal(Result.ok, API.command_left(id));
            AssertAt(10, Flags.STATE_LEFT_EDGE);
            // At the left stop edge, a further move left by 5 leaves it at 10.
            Assert.Equal(Result.ok, API.command_movr(id, -5));
            AssertAt(10, Flags.STATE_LEFT_EDGE);

            // With only the left border stopping, the move goes past 100 to 150. command_right
            // then goes to the right edge at 100 without setting the edge bit.
            API.set_edges_settings(id, Flags.BORDER_STOP_LEFT, 0, 10, 100);
            Assert.Equal(Result.ok, API.command_move(id, 150));
            AssertAt(150, 0);
            Assert.Equal(Result.ok, API.command_right(id));
            AssertAt(100, 0);

            var home = new HomeSettings { fast_home = 40, slow_home = -5, delta = 25 };
            API.set_home_settings(id, ref home);
            // command_zero with these home settings ends at the delta, 25.
            Assert.Equal(Result.ok, API.command_zero(id));
            AssertAt(25, 0);
            Assert.Equal(Result.ok, API.command_stop(id));
            AssertAt(25, 0);
        }
    }
}
