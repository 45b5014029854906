/*
 * Checks that writing the serial number or firmware needs the key first. reset_locks,
 * command_reset and closing the port each lock these writes again.
 */
using xidcusb;
using Xunit;

namespace xidcusb.Tests
{
    public class KeyTests : ControllerTest
    {
        [Fact]
        public void ProtectsWritesWithTheKey()
        {
            const uint key = 0x5EC2E7, otherKey = 0x0BAD;
            byte[] image = { 2, 5, 9, 0x7F };
            int controller = API.open_device(Controller1);
            // Before write_key, both writes are refused, even when the serial call passes the
            // right key.
            Assert.Equal(Result.error, API.set_serial_number(controller, 1234, key));
            Assert.Equal(Result.error, API.command_update_firmware(controller, ref image[0], (uint)image.Length));

            // After the first key is written, write_key with a different key fails, and
            // set_serial_number must pass the same key.
            Assert.Equal(Result.ok, API.write_key(controller, key));
            Assert.Equal(Result.error, API.write_key(controller, otherKey));
            Assert.Equal(Result.error, API.set_serial_number(controller, 1234, otherKey));
            Assert.Equal(Result.ok, API.set_serial_number(controller, 1234, key));
            // An image of length zero gives data_error, not error, once writes are unlocked.
            Assert.Equal(Result.data_error, API.command_update_firmware(controller, ref image[0], 0));
            Assert.Equal(Result.ok, API.command_update_firmware(controller, ref image[0], (uint)image.Length));
            API.get_firmware_version(controller, out uint major, out uint minor, out uint release);
            // The version reads back as the image's first three bytes, 2, 5 and 9.
            Assert.Equal((2u, 5u, 9u), (major, minor, release));
            API.has_firmware(controller, out byte hasFirmware);
            Assert.Equal(1, hasFirmware);

            Assert.Equal(Result.ok, API.reset_locks(controller));
            Assert.Equal(Result.error, API.set_serial_number(controller, 99, key));
            Assert.Equal(Result.error, API.command_update_firmware(controller, ref image[0], (uint)image.Length));

            API.write_key(controller, key);
            // After command_reset the serial write is locked again, but the serial 1234 written
            // before stays.
            Assert.Equal(Result.ok, API.command_reset(controller));
            Assert.Equal(Result.error, API.set_serial_number(controller, 99, key));
            API.get_serial_number(controller, out uint serial);
            Assert.Equal(1234u, serial);

            API.write_key(controller, key);
            API.close_device(controller);
            // Closing and reopening the port also drops the unlock.
            controller = API.open_device(Controller1);
            Assert.Equal(Result.error, API.set_serial_number(controller, 99, key));
            API.close_device(controller);
        }
    }
}
