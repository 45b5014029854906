using System;
using System.Runtime.InteropServices;

namespace xidcusb
{
    /**
     * @brief Result codes for library functions
    */
    public enum Result
    {
        /** @brief Operation success.
        */
        ok = 0,
    
        /**
         * @brief Unknown/unexpected error (see logs).
        */
        error = -1,
        /// <summary>
        /// Returned for an operation that is not implemented.
        /// </summary>
        not_implemented = -2,

        /**
         * Data corrupted/unexpected (invalid flash page data, program firmware returned weird data ...)
         */
        data_error = -3,
    
        /**
         * No requested device (or it was removed/suddenly replugged).
        */
        no_device = -4
    }
    // defenition of controller state - on in stop, move calibr ..
    public enum DevState
    {
      /// <summary>
      /// These numbers are wire values, not a running count; calibr (0x0C) and alarm (0x0A) leave
      /// gaps.
      /// </summary>
      off    = 0x00, //< Driver is off.
      stop   = 0x01, //< Driver is stopped.
      moving = 0x02, //< Driver is performing a movement.
      tune   = 0x03, //< Driver is tuning the encoder position before a final move.
      calibr = 0x0C, //< Driver is calibrating the A/D values. In this state the power voltage is not stabilized, so the state is temporary.
      /// <summary>
      /// The alarm value is out of numeric order, so never compare states with &lt; or &gt;.
      /// </summary>
      alarm  = 0x0A  //< Driver has detected an error/malfunction.
    }
    // defenition of controller state - is pwm (brushless engine)
    // driven out, in game, stopped ...
    public enum PwmState
    {
      /// <summary>
      /// PWM phase of a brushless engine, as reported in State.pwm_state.
      /// </summary>
      off         = 0x00, //< The states are similar to DevState.off,
      braking     = 0x01, //<  DevState.stop,
      runfwd      = 0x02, //< DevState.moving,
      /// <summary>
      /// runfwd and runbck both map to DevState.moving and differ only in direction.
      /// </summary>
      runbck      = 0x03, //< the same
      invbraking  = 0x04  //< DevState.stop.
    }

    /// <summary> Digital device state description. 
    /// <para/> The code may include only fields required for full device state information. 
    /// </summary>                                  
    public struct State 
    {
        /// <summary> Device mode (<see cref="DevState"/>) </summary>
        public DevState device_state;
        /// <summary> Device power state (pwm (ready/stopped along with device mode) <see cref="PwmState"/>) </summary>
        public PwmState pwm_state;
        /// <summary> Device flags (see the STATE_ bits of <see cref="Flags"/>) </summary>
        public uint flags; 

        /// <summary>Current motor position</summary> 
        public uint current_position;
        /// <summary>Current motor speed [RPM]</summary>
        public int current_rpm;
        /// <summary>Controller driven input voltage [mV] (always >=0).</summary>
        public int current_input;
        /// <summary>Windings voltage [mV] (always >=0).</summary>
        public int current_engine_voltage; 
        /// <summary>Power voltage (Vin, also VEXT/POEXT) [mV] (always >=0 ).</summary>
        public int current_power_voltage;
        /// <summary>Current controller temperature [deg.] </summary>
        public int current_temp;
    };

    /// <summary>
    /// Pack = 1 and the field order must match the native struct exactly; reordering fields
    /// corrupts every value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CalibrationSettings
    {
        /// <summary>
        /// Each amp_ gain has a matching off_ offset for the same channel, in the same order.
        /// </summary>
        public int amp_vout1;
        public int amp_vout2;
        public int amp_vext;
        public int amp_vkey;
        public int amp_engcur;
        public int amp_tempkey;

        public int off_vout1;
        public int off_vout2;
        public int off_vext;
        public int off_vkey;
        public int off_engcur;
        public int off_tempkey;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1 )]
    public struct EngineSettings
    {
        /// <summary>
        /// The nom_ fields are the limits that ENGINE_LIMIT_ bits switch on.
        /// </summary>
        public uint nom_voltage;
        public uint nom_current;
        public uint nom_rpm;
        public uint flags;       // Various engine flags
        public int  antiplay;    //< antiplay
    }

    /// <summary>
    /// Twenty packed ints; the adc_ block has adc_pot but the cdc_ block has cdc_dutycycle instead,
    /// so the two lists do not line up field by field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1) ]
    public struct AnalogData
    {
        public int adc_va1;
        public int adc_va2;
        public int adc_vb1;
        public int adc_vext;
        public int adc_vsup;
        public int adc_acur;
        public int adc_bcur;
        public int adc_fullcur;
        public int adc_pot;
        public int adc_tempkey;

        public int cdc_va1;
        public int cdc_va2;
        public int cdc_vb1;
        public int cdc_vext;
        public int cdc_vsup;
        public int cdc_acur;
        public int cdc_bcur;
        public int cdc_fullcur;
        public int cdc_tempkey;
        public int cdc_dutycycle;
    };

    /// <summary>
    /// Parameters for control windings transient chart (used for diagnostic purpose).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChartData
    {
        /// <summary> Phase A winding voltage [uV/DAC] </summary>
        public int winding_voltage_a;
        /// <summary> Phase B winding voltage [uV/DAC] </summary>
        public int winding_voltage_b;
        /// <summary> Phase C winding voltage [uV/DAC] </summary>
        public int winding_voltage_c;
        /// <summary> Phase A winding current [uV/ADC] </summary>
        public int winding_current_a;
        /// <summary> Phase B winding current [uV/ADC] </summary>
        public int winding_current_b;
        /// <summary> Phase C winding current [uV/ADC] </summary>
        public int winding_current_c;
        /// <summary> Current temperature [deg.] </summary>
        public int current_temp;
    };

    /// <summary>
    /// Field order and types must match the native home settings struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct  HomeSettings
    {
        /// <summary>
        /// The two speeds are signed while delta and flags are unsigned.
        /// </summary>
        public int fast_home; // fast_home - The speed at which the motor is detached from the ratchet after Home.
        public int slow_home;//slow_home - The speed of the initial backward movement (that is, before the home-position itself).
        public uint delta ;// delta - The distance that the motor is to travel away from the ratchet (position 0) after reaching it in Home.
        public uint flags ;//flags - Various parameters of behavior of the motor in the "Home" mode (the "Zero" command).
    };

    /// <summary>
    /// Seven groups of three proportional, integral and derivative gains, in p, i, d order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PidSettings
    {
        /// <summary>
        /// Packed as 21 consecutive uints; keep this order when adding fields.
        /// </summary>
        public uint kpi;
        public uint kii;
        public uint kdi;
        public uint kpu;
        public uint kiu;
        public uint kdu;
        public uint kprpm;
        public uint kirpm;
        public uint kdrpm;
        public uint kppos;
        public uint kipos;
        public uint kdpos;
        public uint kpe1;
        public uint kie1;
        public uint kde1;
        public uint kpe2;
        public uint kie2;
        public uint kde2;
        public uint kpe3;
        public uint kie3;
        public uint kde3;
    }
    /// <summary>
    /// Same values as SyncPinMode; SyncSettings itself uses SyncPinMode.
    /// </summary>
    public enum EngineType
    {
        gpio = 0x00,  //< legacy type - LSYNC is low-level input, RSYNC is a high-level output signal
	    syncin = 0x01 , //<  LSYNC is low-level input, RSYNCIN is high-level input pulse with polarity choice and multishift ability and RSYNCOUT is low-level output pulse
	    syncout = 0x02  //<  LSYNC is low-level input, RSYNCIN is low-level input pulse with polarity choice and multishift ability and RSYNCOUT is high-level output pulse
    }
    /// <summary>
    /// Synchronization settings
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SyncSettings
    {
        /// <summary>
        /// Each flag field takes the TTL_ bit group of the same name from Flags.
        /// </summary>
        public uint setup_flags; //< Various sync pin settings
        public uint syncin_flags;//< Features for input sync TTL pin
        public uint syncout_flags;//< Features for output sync TTL pin
        /// <summary>
        /// The enum field is marshalled with the size of its underlying int, matching the uint
        /// fields around it.
        /// </summary>
        public SyncPinMode sync_pin_mode;//< Syncro pin mode
        public uint impulse_time;//< Output impulse time (for syncout)
        public uint impulse_period;//< Period for periodic output impulses
    }

    /// <summary>
    /// Numbering mirrors EngineType: 0 gpio, 1 syncin, 2 syncout.
    /// </summary>
    public enum SyncPinMode
    {
        gpio = 0,
        syncin = 1,
        syncout = 2
    }
}
