/*
 * Runs one controller session through the xidcusb API: list the controllers, open the first one,
 * print its identity, power the driver, make two moves inside stop edges, print the status with
 * the names of its set state bits, save the settings and close. Every call after open_device uses
 * the handle it returns. init_device comes before the moves because the motion tests get error
 * from motion commands on a driver that is off.
 */
using System;
using System.Linq;
using xidcusb;

// One controller session: find, open, identify, switch on, move, read the status, save, close.
API.enumerate_devices(out string[] names, 1);
if (names == null)
{
    Console.WriteLine("No controller found.");
    return 1;
}
foreach (string name in names)
    Console.WriteLine($"Found {name}");

int id = API.open_device(names[0]);
if (id < 0)
{
    Console.WriteLine($"Could not open {names[0]}.");
    return 1;
}
API.get_device_information(id, out string manufacturer, out string manufacturerId, out string description);
API.get_serial_number(id, out uint serial);
API.get_firmware_version(id, out uint major, out uint minor, out uint release);
Console.WriteLine($"{description} by {manufacturer} ({manufacturerId}), serial {serial}, firmware {major}.{minor}.{release}");

API.init_device(id);
API.set_edges_settings(id, Flags.BORDER_STOP_LEFT | Flags.BORDER_STOP_RIGHT, 0, -1000, 1000);
API.command_move(id, 600);
// The relative move from 600 by 800 aims at 1400, but with BORDER_STOP_RIGHT at 1000 it stops at
// 1000, as the motion tests show for their right edge.
API.command_movr(id, 800);

API.get_status(id, out State state);
string[] stateBits = typeof(Flags).GetFields()
    .Where(field => field.Name.StartsWith("STATE_") && (state.flags & (int)field.GetValue(null)) != 0)
    .Select(field => field.Name).ToArray();
Console.WriteLine($"Position {state.current_position}, {state.device_state}, flags: {string.Join(" ", stateBits)}");

Console.WriteLine($"Save settings: {API.command_save_settings(id)}");
API.deinit_device(id);
API.close_device(id);
return 0;
