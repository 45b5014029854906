/*
 * Checks port listing, probing, opening and closing, switching the driver on and off, and
 * identification. Each test inherits id, the handle of Controller0 opened by ControllerTest, and
 * Dispose closes it afterwards.
 */
using xidcusb;
using Xunit;

namespace xidcusb.Tests
{
    public class DeviceTests : ControllerTest
    {
        [Fact]
        public void FindsControllers()
        {
            // Mode 0 lists every port, including OtherPort, which is not a controller.
            Assert.Equal(Result.ok, API.enumerate_devices(out string[] ports, 0));
            Assert.Equal(new[] { Controller0, Controller1, OtherPort }, ports);
            // Mode 1 keeps only the two controller ports, in the same order.
            Assert.Equal(Result.ok, API.enumerate_devices(out string[] controllers, 1));
            Assert.Equal(new[] { Controller0, Controller1 }, controllers);

            Assert.Equal(Result.ok, API.probe_device(Controller1));
            // Probing fails both for a port that is not a controller and for a name that is not
            // listed.
            Assert.Equal(Result.no_device, API.probe_device(OtherPort));
            Assert.Equal(Result.no_device, API.probe_device("xi-com:///dev/ttyACM9"));
        }

        [Fact]
        public void OpensAndClosesPorts()
        {
            // Handle 0 pairs with Controller0, the first name in the mode 0 list. This holds only
            // because each earlier test's Dispose closed the port again.
            Assert.Equal(0, id);
            // A port that is already open cannot be opened again, so the result is negative and
            // not a second handle.
            Assert.True(API.open_device(Controller0) < 0, "a second open");
            Assert.True(API.open_device("xi-com:///dev/ttyACM9") < 0, "an unknown name");
            Assert.True(API.open_device(OtherPort) < 0, "a port that is not a controller");

            // open_raw_device accepts a port that open_device refuses. The expected 2 is
            // OtherPort's place in the mode 0 list.
            int raw = API.open_raw_device(OtherPort);
            Assert.Equal(2, raw);
            // An open raw handle gives error from get_status, not no_device. After it is closed,
            // the same call gives no_device.
            Assert.Equal(Result.error, API.get_status(raw, out _));
            Assert.Equal(Result.ok, API.close_device(raw));
            // Closing a handle that is already closed gives no_device.
            Assert.Equal(Result.no_device, API.close_device(raw));
            Assert.Equal(Result.no_device, API.get_status(raw, out _));

            Assert.Equal(Result.ok, API.close_device(id));
            // After it is closed, Controller0 opens again with handle 0. Dispose then closes that
            // handle.
            Assert.Equal(0, API.open_device(Controller0));
        }

        [Fact]
        public void SwitchesTheDriverOnAndOff()
        {
            // A newly opened controller has its driver off and STATE_POWER_DISABLE set.
            State state = Status(id);
            Assert.Equal(DevState.off, state.device_state);
            Assert.Equal(PwmState.off, state.pwm_state);
            Assert.NotEqual(0u, state.flags & Flags.STATE_POWER_DISABLE);

            // init_device switches the driver to stop with braking PWM and clears the
            // power-disable bit. deinit_device turns it off again.
            Assert.Equal(Result.ok, API.init_device(id));
            state = Status(id);
            Assert.Equal(DevState.stop, state.device_state);
            Assert.Equal(PwmState.braking, state.pwm_state);
            Assert.Equal(0u, state.flags & Flags.STATE_POWER_DISABLE);

            Assert.Equal(Result.ok, API.deinit_device(id));
            state = Status(id);
            Assert.Equal(DevState.off, state.device_state);
            Assert.NotEqual(0u, state.flags & Flags.STATE_POWER_DISABLE);
        }

        [Fact]
        public void IdentifiesTheController()
        {
            Assert.Equal(Result.ok, API.get_device_information(id, out string manufacturer, out string manufacturerId, out string description));
            Assert.NotEmpty(manufacturer);
            Assert.NotEmpty(manufacturerId);
            Assert.Contains(Controller0, description);

            // Serial, firmware version and has_firmware all read zero on Controller0. KeyTests
            // writes its serial and firmware only to Controller1.
            Assert.Equal(Result.ok, API.get_serial_number(id, out uint serial));
            Assert.Equal(0u, serial);
            Assert.Equal(Result.ok, API.get_firmware_version(id, out uint major, out uint minor, out uint release));
            Assert.Equal((0u, 0u, 0u), (major, minor, release));
            Assert.Equal(Result.ok, API.has_firmware(id, out byte hasFirmware));
            Assert.Equal(0, hasFirmware);
        }
    }
}
