/*
 * Checks that each calibrated analog value equals its raw ADC value times a gain plus an offset,
 * and that the chart and status report those calibrated values. It also checks that
 * command_calibrate sets the coefficients back to a gain of 1 and an offset of 0.
 */
using xidcusb;
using Xunit;

namespace xidcusb.Tests
{
    public class SensorTests : ControllerTest
    {
        private AnalogData Analog()
        {
            Assert.Equal(Result.ok, API.get_analog_data(id, out AnalogData analog));
            return analog;
        }

        [Fact]
        public void ReadsTheSensors()
        {
            // Starting at 2 gives every gain and offset its own value, so a wrong pair in a
            // formula below changes the result.
            var k = Distinct<CalibrationSettings>(2);
            API.set_calibration_coeffs(id, ref k);
            AnalogData a = Analog();
            Assert.Equal(a.adc_va1 * k.amp_vout1 + k.off_vout1, a.cdc_va1);
            Assert.Equal(a.adc_va2 * k.amp_vout2 + k.off_vout2, a.cdc_va2);
            // The second winding-B voltage uses the vout2 pair, the same pair as the second
            // winding-A voltage.
            Assert.Equal(a.adc_vb1 * k.amp_vout2 + k.off_vout2, a.cdc_vb1);
            Assert.Equal(a.adc_vext * k.amp_vext + k.off_vext, a.cdc_vext);
            Assert.Equal(a.adc_vsup * k.amp_vkey + k.off_vkey, a.cdc_vsup);
            // All three current channels share the engcur pair, and the supply voltage uses the
            // vkey pair.
            Assert.Equal(a.adc_acur * k.amp_engcur + k.off_engcur, a.cdc_acur);
            Assert.Equal(a.adc_bcur * k.amp_engcur + k.off_engcur, a.cdc_bcur);
            Assert.Equal(a.adc_fullcur * k.amp_engcur + k.off_engcur, a.cdc_fullcur);
            Assert.Equal(a.adc_tempkey * k.amp_tempkey + k.off_tempkey, a.cdc_tempkey);
            // The duty cycle is 0 because the driver has not been switched on.
            Assert.Equal(0, a.cdc_dutycycle);

            // Chart windings a, b and c take va1, va2 and vb1 for voltage, and acur, bcur and
            // fullcur for current, with the key temperature. The other chart fields stay 0.
            Assert.Equal(Result.ok, API.get_chart_data(id, out ChartData chart));
            Assert.Equal(new ChartData {
                winding_voltage_a = a.cdc_va1, winding_voltage_b = a.cdc_va2, winding_voltage_c = a.cdc_vb1,
                winding_current_a = a.cdc_acur, winding_current_b = a.cdc_bcur, winding_current_c = a.cdc_fullcur,
                current_temp = a.cdc_tempkey }, chart);

            State state = Status(id);
            // The status input, engine voltage, power voltage and temperature repeat the
            // calibrated vsup, va1, vext and tempkey values.
            Assert.Equal((a.cdc_vsup, a.cdc_va1, a.cdc_vext, a.cdc_tempkey),
                (state.current_input, state.current_engine_voltage, state.current_power_voltage, state.current_temp));
        }

        [Fact]
        public void CalibratesTheConverters()
        {
            var k = Distinct<CalibrationSettings>(2);
            API.set_calibration_coeffs(id, ref k);
            // Calibration replaces the distinct coefficients set just before it, so afterwards
            // each calibrated value equals its raw one.
            Assert.Equal(Result.ok, API.command_calibrate(id));

            API.get_calibration_coeffs(id, out k);
            Assert.Equal((1, 1, 1, 1, 1, 1), (k.amp_vout1, k.amp_vout2, k.amp_vext, k.amp_vkey, k.amp_engcur, k.amp_tempkey));
            Assert.Equal((0, 0, 0, 0, 0, 0), (k.off_vout1, k.off_vout2, k.off_vext, k.off_vkey, k.off_engcur, k.off_tempkey));
            AnalogData a = Analog();
            Assert.Equal((a.adc_va1, a.adc_va2, a.adc_vb1, a.adc_vext, a.adc_vsup),
                (a.cdc_va1, a.cdc_va2, a.cdc_vb1, a.cdc_vext, a.cdc_vsup));
            Assert.Equal((a.adc_acur, a.adc_bcur, a.adc_fullcur, a.adc_tempkey),
                (a.cdc_acur, a.cdc_bcur, a.cdc_fullcur, a.cdc_tempkey));
        }
    }
}
