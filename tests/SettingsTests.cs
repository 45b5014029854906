/*
 * Checks that each setting written through the API reads back unchanged. Reading or writing
 * settings on a closed handle gives no_device. Saved settings come back after read_settings,
 * command_reset and reopening the port, while unsaved changes are lost.
 */
using xidcusb;
using Xunit;

namespace xidcusb.Tests
{
    public class SettingsTests : ControllerTest
    {
        [Fact]
        public void ConfiguresTheController()
        {
            // Each set call is followed by its get call, and both results and values are compared.
            Assert.Equal(Result.ok, API.set_pwm_freq(id, 20000));
            Assert.Equal(Result.ok, API.get_pwm_freq(id, out uint freq));
            Assert.Equal(20000u, freq);

            Assert.Equal(Result.ok, API.set_feedback_settings(id, 400, (uint)Flags.FEEDBACK_ENCODER));
            Assert.Equal(Result.ok, API.get_feedback_settings(id, out uint ips, out uint feedbackFlags));
            Assert.Equal((400u, (uint)Flags.FEEDBACK_ENCODER), (ips, feedbackFlags));

            Assert.Equal(Result.ok, API.set_move_settings(id, 3000, 500, 12));
            Assert.Equal(Result.ok, API.get_move_settings(id, out uint rpm, out uint accel, out uint tuneup));
            Assert.Equal((3000u, 500u, 12u), (rpm, accel, tuneup));

            Assert.Equal(Result.ok, API.set_secure_settings(id, 4000, 36000, 80));
            Assert.Equal(Result.ok, API.get_secure_settings(id, out uint current, out uint voltage, out uint temp));
            Assert.Equal((4000u, 36000u, 80u), (current, voltage, temp));

            Assert.Equal(Result.ok, API.set_edges_settings(id, Flags.BORDER_STOP_LEFT, Flags.ENDER_ON1, -50, 900));
            Assert.Equal(Result.ok, API.get_edges_settings(id, out int border, out int enders, out int left, out int right));
            // The border and ender flags come back as ints, next to the left and right limits.
            Assert.Equal((Flags.BORDER_STOP_LEFT, Flags.ENDER_ON1, -50, 900), (border, enders, left, right));

            // Distinct gives each struct field its own number, so a field that is stored or
            // returned in the wrong place breaks the equality. Starting at 1, 10, 40, 50 and 60
            // keeps the structs apart from each other.
            var engine = Distinct<EngineSettings>(1);
            Assert.Equal(Result.ok, API.set_engine_settings(id, ref engine));
            Assert.Equal(Result.ok, API.get_engine_settings(id, out EngineSettings engineRead));
            Assert.Equal(engine, engineRead);

            var pid = Distinct<PidSettings>(10);
            Assert.Equal(Result.ok, API.set_pid_settings(id, ref pid));
            Assert.Equal(Result.ok, API.get_pid_settings(id, out PidSettings pidRead));
            Assert.Equal(pid, pidRead);

            var sync = Distinct<SyncSettings>(40);
            Assert.Equal(Result.ok, API.set_sync_settings(id, ref sync));
            Assert.Equal(Result.ok, API.get_sync_settings(id, out SyncSettings syncRead));
            Assert.Equal(sync, syncRead);

            var home = Distinct<HomeSettings>(50);
            Assert.Equal(Result.ok, API.set_home_settings(id, ref home));
            Assert.Equal(Result.ok, API.get_home_settings(id, out HomeSettings homeRead));
            Assert.Equal(home, homeRead);

            var coefficients = Distinct<CalibrationSettings>(60);
            Assert.Equal(Result.ok, API.set_calibration_coeffs(id, ref coefficients));
            Assert.Equal(Result.ok, API.get_calibration_coeffs(id, out CalibrationSettings coefficientsRead));
            Assert.Equal(coefficients, coefficientsRead);

            // Once closed, both getters and setters give no_device. Dispose then closes the handle
            // a second time and ignores the result.
            API.close_device(id);
            Assert.Equal(Result.no_device, API.get_pwm_freq(id, out _));
            Assert.Equal(Result.no_device, API.set_home_settings(id, ref home));
        }

        [Fact]
        public void KeepsSettingsInFlash()
        {
            API.set_pwm_freq(id, 1000);
            // command_save_settings stores 1000. command_read_settings then loads it back over the
            // unsaved 2000.
            Assert.Equal(Result.ok, API.command_save_settings(id));
            API.set_pwm_freq(id, 2000);
            Assert.Equal(Result.ok, API.command_read_settings(id));
            Assert.Equal(Result.ok, API.get_pwm_freq(id, out uint freq));
            Assert.Equal(1000u, freq);

            API.set_pwm_freq(id, 3000);
            API.init_device(id);
            API.command_move(id, 50);
            // command_reset brings back the saved 1000 rather than 3000. It also switches the
            // driver off and sets the position back to 0 after the move to 50.
            Assert.Equal(Result.ok, API.command_reset(id));
            API.get_pwm_freq(id, out freq);
            Assert.Equal(1000u, freq);
            State state = Status(id);
            Assert.Equal(DevState.off, state.device_state);
            Assert.Equal(0u, state.current_position);

            // The unsaved 4000 is lost on close. Reopening gives the same handle and the saved
            // 1000.
            API.set_pwm_freq(id, 4000);
            API.close_device(id);
            Assert.Equal(id, API.open_device(Controller0));
            API.get_pwm_freq(id, out freq);
            Assert.Equal(1000u, freq);
        }
    }
}
