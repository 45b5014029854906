using System;
using System.Runtime.InteropServices;

namespace xidcusb
{
    /// <summary>
    /// Bit masks for the native driver's flag words; each group below is tested against a different
    /// field, so the same value, such as 0x0001, means different things in different groups.
    /// </summary>
    public class Flags {
        /// <summary>
        /// STATE_ bits are tested against State.flags; several can be set at once, so test each
        /// with a bitwise AND rather than comparing for equality.
        /// </summary>
        public const int STATE_RIGHT_EDGE    = 0x0001; //< Right edge is reached
        public const int STATE_LEFT_EDGE     = 0x0002; //< Left edge is reached.
        public const int STATE_EXT_POWER     = 0x0004; //< External power connected (valid if device state is STATE_CALIBR).
        public const int STATE_ERRC          = 0x0008; //< Mechanical position not equal to electrical position.
        public const int STATE_ERRD          = 0x0010; //< Synchronization lost due to large external force.
        public const int STATE_POWER_DISABLE = 0x0020; //< Power driver is off.
        public const int STATE_TTLIO_PINOUT  = 0x0040; //< LSYNC is output pin.
        public const int STATE_TTLIO_LEVEL   = 0x0080; //< Level on TTLIO pin (LSYNC for driver (flags/TTL_SETUP_DIROUT = 1)).
        
        /// <summary>
        /// Button bits report the current level: 1 while pressed, 0 once released.
        /// </summary>
        public const int STATE_BUTTON_RIGHT  = 0x0100; //< Right button state (1 - pressed).
        public const int STATE_BUTTON_LEFT   = 0x0200; //< Left button state (1 - pressed).
        
        /// <summary>
        /// Bits 0x0400 to 0x1000 are not defined here, so a mask built from these constants never
        /// covers them.
        /// </summary>
        public const int STATE_OVERHEAT        = 0x2000;    //< Overheat detector has tripped.
        public const int STATE_OVERLOAD_VOLTAGE = 0x4000;  //< Overvoltage detector has tripped
        public const int STATE_OVERLOAD_CURRENT = 0x8000;  //< Overcurrent detector has tripped

        // Bits of engine_settings's flags field ***********************
        public const int ENGINE_REVERSE       = 0x0001;  //< If set, the engine moves in opposite direction.
        /// <summary>
        /// ENGINE_ bits are combined with OR into EngineSettings.flags and sent with
        /// set_engine_settings.
        /// </summary>
        public const int ENGINE_FINISHING     = 0x0002;
        public const int ENGINE_MAX_SPEED     = 0x0004;
        /// <summary> 
        /// If set, the position is not considered stable.
        /// On single/low-energy goto move, engine stop at the position providing that it is
        /// approached from the left side. The resulting position is less than target by #antiplay steps.
        /// On the other hand, if the target position is approached from the right side, the result is
        /// that expected; the positia is larger than required 
        /// on #antiplay steps.                                                                  
        /// When this flag is set,
        /// the extra move to the right to position+#antiplay is performend
        /// so that the resulting position is guarantedly stable.
        /// </summary>
        public const int ENGINE_ANTIPLAY      = 0x0008;
        /// <summary>
        /// With this bit clear, the engine starts and stops without acceleration or deceleration
        /// control.
        /// </summary>
        public const int ENGINE_ACCEL_ON      = 0x0010;  //< If set, enables the acceleration/deceleration control during engine startup/stop.
        /// <summary>
        /// Each limit bit only enables its limit; the limit value itself comes from the matching
        /// EngineSettings field.
        /// </summary>
        public const int ENGINE_LIMIT_VOLT    = 0x0020;  //< Enables maximum motor voltage limit (set in #nom_voltage).
        public const int ENGINE_LIMIT_CURR    = 0x0040;  //< Enables maximum motor current limit (set in #nom_current).
        public const int ENGINE_LIMIT_RPM     = 0x0080;  //< Enables maximum speed limit (set in #nom_rpm).
        public const int ENGINE_HOLD          = 0x0100;  //< Holding engine when it is stopped.
        public const int ENGINE_DYNAMIC_HOLD  = 0x0200;
        public const int ENGINE_ONLY_FINISHING = 0x0400;

        // Microstep modes ***********************************
        public const int MICROSTEP_MODE_FULL     = 0x0001;
        /// <summary>
        /// Each microstep mode is a power of two equal to its step divider, for example FRAC_8 =
        /// 0x0008 = 8 microsteps per full step.
        /// </summary>
        public const int MICROSTEP_MODE_FRAC_2   = 0x0002;
        public const int MICROSTEP_MODE_FRAC_4   = 0x0004;
        public const int MICROSTEP_MODE_FRAC_8   = 0x0008;
        public const int MICROSTEP_MODE_FRAC_16  = 0x0010;
        public const int MICROSTEP_MODE_FRAC_32  = 0x0020;
        public const int MICROSTEP_MODE_FRAC_64  = 0x0040;
        public const int MICROSTEP_MODE_FRAC_128 = 0x0080;

        // Engine types **************************************
        public const int ENGINE_TYPE_DC        = 0x0001;
        /// <summary>
        /// Engine types are separate bits, not a running count.
        /// </summary>
        public const int ENGINE_TYPE_STEP      = 0x0002;
        public const int ENGINE_TYPE_BRUSHLESS = 0x0004;

        // Feedback types *************************
        public const int FEEDBACK_POTENTIOMETER = 0x0000;
        /// <summary>
        /// FEEDBACK_POTENTIOMETER is 0, so it cannot be tested with a bitwise AND; it is the value
        /// when no other feedback bit is set.
        /// </summary>
        public const int FEEDBACK_ENCODER       = 0x0001;
        public const int FEEDBACK_ENCODERDIFF   = 0x0002;
        public const int FEEDBACK_ENCODERHALL   = 0x0004;
        public const int FEEDBACK_EMF           = 0x0008;

        // Bits of setup_flags *****************************
        /// <summary> <c>STATE_TTLIO_PINOUT </c> sets the direction of the LSYNC pin by default.</summary>
        public const int TTL_SETUP_DIROUT = 0x0001;
        /// <summary>
        /// TTL_SETUP_ bits go in SyncSettings.setup_flags.
        /// </summary>
        public const int TTL_SETUP_OUTSET = 0x0002;
        /// <summary>
        /// With this bit clear, syncin and syncout use rising edges; with it set, falling edges.
        /// </summary>
        public const int TTL_SETUP_FRONT  = 0x0010;  //< select \p syncin and \p syncout edges (0 - rising fronts, 1 - falling)

        // Bits of syncin_flags ***************************** 
        /// <summary> 
        /// If set, only pulses that refer to the engine movement are handled (on STOP all pulses are ignored)
        /// </summary>
        public const int TTL_SYNCIN_ONMOVE    = 0x0001; 
        /// <summary>
        /// Set up turning direction to previous position after +-1 interval timeout (if \p flags/SYNCIN_DIRRIGHT is set)
        /// </summary>
        public const int TTL_SYNCIN_MULTI_SHIFT = 0x0004;
        /// <summary> The direction of rotation of the engine after rpm change occured : 0 - left shift, 1 - right shift </summary>
        public const int TTL_SYNCIN_DIRRIGHT = 0x0008; 

        // Bits of syncout_flags ***************************
        public const int TTL_SYNCOUT_ONSTART  = 0x0001; //<  synchroimpulse on motor start 					
        /// <summary>
        /// TTL_SYNCOUT_ bits go in SyncSettings.syncout_flags and can be combined to pulse on
        /// start, stop and period together.
        /// </summary>
        public const int TTL_SYNCOUT_ONSTOP   = 0x0002;  //<< synchroimpulse on motor stop
        /// <summary>
        /// The period is counted in microsteps, not in time.
        /// </summary>
        public const int TTL_SYNCOUT_ONPERIOD = 0x0004;  //<< synchroimpulse each #syncout_period microsteps 				

        // Bits of border_flags ****************************
        public const int BORDER_IS_ENCODER = 0x0001;
        /// <summary>
        /// The stop bits work on each side independently, so one edge can stop the motor while the
        /// other does not.
        /// </summary>
        public const int BORDER_STOP_LEFT  = 0x0002;
        public const int BORDER_STOP_RIGHT = 0x0004;

        // Bits of enders_flags ****************************
        public const int ENDER_DIRECT = 0x0001;
        /// <summary>
        /// ENDER_ bits go in the enders_flags argument of the edges settings calls.
        /// </summary>
        public const int ENDER_ON1    = 0x0002;
        public const int ENDER_ON2    = 0x0004;

        // Bits of home_settings's flags field *************
        public const int HOME_TODO_FLAG1 = 0x0001;
        public const int HOME_TODO_FLAG2 = 0x0002;
        public const int HOME_TODO_FLAG3 = 0x0004;
        public const int HOME_TODO_FLAG4 = 0x0008;
    };

    /// <summary>
    /// P/Invoke entry points into libxidcusb.dll; the device id returned by open_device is passed
    /// to every later call.
    /// </summary>
    public class API
    {
        // Open devicie by a given name (for example: "xi-com:\\.\COM4" for windows os or "xi-com:///dev/port" for posix implementation).
        // Returns device ID if successful and negative value if an error has occured.
        [DllImport("libxidcusb.dll")]
        public static extern int open_device(string name);

        /// <summary>
        /// Like open_device, this returns an int device id rather than a Result.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern int open_raw_device(string name);

        // Close device by its ID.
        // Returns operattion result (see Result).
        [DllImport("libxidcusb.dll")]
        public static extern Result close_device(int id);

        // Probe a given device to be supported (same as open_device function but doesn't assing any
        // resourses to a device after a succesfull check - the device status is "closed" after).
        [DllImport("libxidcusb.dll")]
        public static extern Result probe_device(string name);

        // Get the list of all available devices (including virtual USB CDC bininded to the OS resources).
        // [probe_devices]: 0 - check only the presence of the virtual USB CDC devices,
        //   !=0 - check each virtual device by probing to exclude virtual CDCs bound
        //   to unsupported resources.
        [DllImport("libxidcusb.dll", EntryPoint = "enumerate_devices")]
        static extern Result enumerate_devices_impl(out int name_count, out nint names, int probe_devices);

        /// <summary>
        /// Must be called with exactly the count and pointer returned by enumerate_devices_impl so
        /// the native list is released.
        /// </summary>
        [DllImport("libxidcusb.dll", EntryPoint = "free_enumerate_devices")]
        static extern Result free_enumerate_devices_impl(int name_count, nint names);

        /// <summary>
        /// Works on a device id that is already open.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result init_device(int id);

        /// <summary>
        /// Counterpart of init_device for the same id.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result deinit_device(int id);

        /// <summary>
        /// Works on an already open device id.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result reset_locks(int id);
        
        // Get the device manufacturer and product description
        [DllImport("libxidcusb.dll")]
        public static extern Result get_device_information(int id, out string manufacturer, out string manufacturer_id, out string product_description);


        // Get the motor state
        [DllImport("libxidcusb.dll")]
        public static extern Result get_status(int id, out State state );

        // Read settings from the controller's flash (overwritten by the load_ functions)
        [DllImport("libxidcusb.dll")]
        public static extern Result command_read_settings(int id);

        // Save all settings to flash
        [DllImport("libxidcusb.dll")]
        public static extern Result command_save_settings(int id);

        // Get controller serial number
        [DllImport("libxidcusb.dll")]
        public static extern Result get_serial_number(int id, out uint serial);

        // Set controller serial number
        // Require a key (see write_key function).
        [DllImport("libxidcusb.dll")]
        public static extern Result set_serial_number(int id, uint serial, uint key);

        // Get firmware version
        [DllImport("libxidcusb.dll")]
        public static extern Result get_firmware_version(int id, out uint major, out uint minor, out uint release);

        // Request for firmware availability
        [DllImport ("libxidcusb.dll")]
        public static extern Result has_firmware(int id, out byte ret );

        // Authorize using the key
        [DllImport("libxidcusb.dll")]
        public static extern Result write_key(int id, uint key);

        // Calibrate A/D channels (read calibration data by get_calibration_coeffs() after)
        [DllImport("libxidcusb.dll")]
        public static extern Result command_calibrate(int id);

        // Reboot (soft reset) the controller; the flash memory is not affected
        [DllImport("libxidcusb.dll")]
        public static extern Result command_reset(int id);
        // Update controller firmware
        // !Requires a key (see write_key function).
        [DllImport("libxidcusb.dll")]
        public static extern Result command_update_firmware(int id, ref byte data, uint data_size);

        // Smoothly stop a motor independent on the current movement type
        [DllImport("libxidcusb.dll")]
        public static extern Result command_stop(int id);

        // Set zero position
        [DllImport("libxidcusb.dll")]
        public static extern Result command_zero(int id);

        // Set target position for the controller to follow 
        [DllImport("libxidcusb.dll")]
        public static extern Result command_move(int id, uint pos);

        // Set target position relative to the current one (passed as signed int)
        [DllImport("libxidcusb.dll")]
        public static extern Result command_movr(int id, int offset);

        // Move to the beginning of the axis
        [DllImport("libxidcusb.dll")]
        public static extern Result command_left(int id);

        // Move to the end of the axis
        [DllImport("libxidcusb.dll")]
        public static extern Result command_right(int id);

        /// <summary>
        /// Read the coefficients only after command_calibrate has finished, or the values may be
        /// stale.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result get_calibration_coeffs(int id, out CalibrationSettings cs );

        /// <summary>
        /// Takes a reference so the 12-int packed struct is passed by address, matching the native
        /// layout.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_calibration_coeffs(int id, ref CalibrationSettings cs);

        /// <summary>
        /// The frequency comes back through an out parameter; the Result reports whether the read
        /// worked.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result get_pwm_freq(int id, out uint freq );

        /// <summary>
        /// Settings written here may need command_save_settings to be kept in flash.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_pwm_freq(int id, uint freq);

        // 
        // Get information about user-visible feedback and output channels' state 
        // 
        [DllImport("libxidcusb.dll")]
        public static extern Result get_feedback_settings(int id, out uint ips, out uint feedback_flags );

        /// <summary>
        /// ips and feedback_flags are the same pair get_feedback_settings returns; feedback_flags
        /// holds FEEDBACK_ bits.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_feedback_settings(int id, uint ips, uint feedback_flags);
        // Get information about some movement parameters
        [DllImport("libxidcusb.dll")]
        public static extern Result get_move_settings(int id, out uint rpm, out uint accel, out uint tuneup_threshold );

        /// <summary>
        /// Takes the same three values that get_move_settings returns.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_move_settings(int id, uint rpm, uint accel, uint tuneup_threshold);

        // Get information about the engine type and parameters
        [DllImport("libxidcusb.dll")]
        public static extern Result get_engine_settings(int id, out EngineSettings engine_settings );

        /// <summary>
        /// flags must hold ENGINE_ bits; antiplay is signed, unlike the other fields.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_engine_settings(int id, ref EngineSettings engine_settings);

        // Get information about device voltage and current wound limits
        [DllImport("libxidcusb.dll")]
        public static extern Result get_secure_settings(int id, out uint critical_curr, out uint critical_voltage, out uint critical_temp);

        /// <summary>
        /// Takes the same three critical limits that get_secure_settings returns.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_secure_settings(int id, uint critical_curr, uint critical_voltage, uint critical_temp);

        // Get information about limitation of axis
        [DllImport("libxidcusb.dll")]
        public static extern Result get_edges_settings(int id, out int border_flags, out int enders_flags, out int left, out int right );

        /// <summary>
        /// The flag arguments use the BORDER_ and ENDER_ bit groups from Flags.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_edges_settings(int id, int border_flags, int enders_flags, int left, int right);

        // Get settings of internal PID regulator
        [DllImport("libxidcusb.dll")]
        public static extern Result get_pid_settings(int id, out PidSettings pid_settings );

        /// <summary>
        /// All 21 coefficients are written together, so read them first and change only the ones
        /// needed.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_pid_settings(int id, ref PidSettings pid_settings);

        // Get settings of synchronization with external ttl devices
        [DllImport("libxidcusb.dll")]
        public static extern Result get_sync_settings(int id, out SyncSettings sync_settings );

        /// <summary>
        /// sync_pin_mode decides which of the flag fields apply.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result set_sync_settings(int id, ref SyncSettings sync_settings );

        // Get the settings of controller's home position
        [DllImport("libxidcusb.dll")]
        public static extern Result get_home_settings(int id, out HomeSettings home_settings );

        // Set the settings of controller's home position
        [DllImport("libxidcusb.dll")]
        public static extern Result set_home_settings(int id, ref HomeSettings home_settings );

        /// <summary>
        /// adc_ fields hold raw readings and cdc_ fields hold converted values.
        /// </summary>
        [DllImport("libxidcusb.dll")]
        public static extern Result get_analog_data(int id, out AnalogData ad);

        // Get some U/I/T parameters
        [DllImport("libxidcusb.dll")]
        public static extern Result get_chart_data(int id, out ChartData cd );

        // Get the names of all available devices; names is null when none are found
        public static Result enumerate_devices(out string[] names, int probe_devices)
        {
            // The native call writes the count and list pointer, so they need no starting values
            // here.
            int name_count;
            nint name_list;
            // The Result is returned as it stands; names is filled only from name_count, whatever
            // the Result says.
            Result result = enumerate_devices_impl(out name_count, out name_list, probe_devices);
            // A count of 0 or less gives null, not an empty array, so callers must check for null.
            if (name_count > 0)
            {
                names = new string[name_count];
                // The native list is an array of pointers to ANSI strings; the pointers are copied
                // out first, then each string.
                nint[] name_pointers = new nint[name_count];
                Marshal.Copy(name_list, name_pointers, 0, name_count);
                for (int i = 0; i < name_count; i++)
                {
                    // Each string is copied into managed memory here, so the native buffers can be
                    // freed afterwards.
                    names[i] = Marshal.PtrToStringAnsi(name_pointers[i]);
                }
            }
            else
            {
                names = null;
            }
            // Freed on both branches, after all strings have been copied; freeing any earlier
            // would leave dangling pointers.
            free_enumerate_devices_impl(name_count, name_list);
            return result;
        }
    }
}
