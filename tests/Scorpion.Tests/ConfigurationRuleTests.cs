/*
 * Checks how State and Configuration decode their binary blocks, how a descriptor value reads
 * typed text, and how changes are reported. The first two tests build raw blocks by hand or from
 * Bench.Factory and compare the decoded members with expected numbers. The fourth test works on a
 * Configuration alone. The third and fifth go through ControllerManager, so a Bench has to stay
 * open while they run, and the culture test puts the thread's cultures back however it ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace Scorpion.Tests
{
    public class ConfigurationRuleTests
    {
        /// <summary>
        /// The 16-byte state block holds the mode and the reset cause together in byte 0 and
        /// readings from byte 2 on. With Bench.Factory's calibration, 1640 at byte 2 is expected to
        /// read as 33 volts.
        /// </summary>
        [Fact]
        public void StateDecodesModeCausesReadingsAndLogSize()
        {
            var data = new byte[16];
            // The two enums are ORed into one byte and must come back apart, so their values may
            // not share bits.
            data[0] = (byte)ResetCause.PowerOnReset | (byte)WorkingMode.Calibration;
            data[1] = (byte)ControllerError.OverCurrent;
            BitConverter.GetBytes((ushort)1640).CopyTo(data, 2);
            BitConverter.GetBytes(short.MaxValue).CopyTo(data, 6);
            BitConverter.GetBytes((short)-32767).CopyTo(data, 8);
            BitConverter.GetBytes(short.MaxValue).CopyTo(data, 10);

            var state = new State();
            state.FromBinary(Bench.Factory(), data);

            Assert.Equal(WorkingMode.Calibration, state.Mode);
            Assert.Equal(ResetCause.PowerOnReset, state.ResetCauses);
            Assert.Equal(ControllerError.OverCurrent, state.Errors);
            Assert.Equal(33f, state.VoltageInput);
            Assert.Equal(-66f, state.Current);
            Assert.Equal(0f, state.Temperature);
            Assert.Equal(80.1f, state.LogFullness);
            // A log fullness of 80.1 is expected to count as filled.
            Assert.True(state.IsLogFilled);

            // Both thermistors at a ratio of 16384 / 16383: 3950 / ln(1.00006 / 10) kelvin, in Celsius.
            BitConverter.GetBytes((short)16384).CopyTo(data, 10);
            BitConverter.GetBytes((short)16384).CopyTo(data, 12);
            state.FromBinary(Bench.Factory(), data);
            Assert.Equal(-1988.7f, state.Temperature);
            Assert.Equal(-1988.7f, state.MotorTemperature);
            // A block one byte short of 16 is rejected rather than read.
            Assert.Throws<ArgumentException>(() => state.FromBinary(Bench.Factory(), new byte[15]));
        }

        [Fact]
        public void ConfigurationRoundTripsThroughItsBlock()
        {
            var source = Bench.Factory();
            source.brakes_curve_i16 = -5;
            source.boost_start_10rpm_u16 = 4000;
            source.IsCustomThrottleCurve = true;
            // Holds 101 points of i * 0.75, so point 50 is 37.5.
            source.tbl_fwd_curve_coef.SetSource(Enumerable.Range(0, 101).Select(i => i * 0.75f).ToArray());
            byte[] block = source.ToBinary();
            // The last byte is changed after ToBinary and the copy must write it back unchanged,
            // so bytes that no asserted member covers still survive the round trip.
            block[Configuration.SizeOf - 1] = 0x5A;

            var copy = Configuration.FromBinary(block);

            Assert.Equal(Configuration.SizeOf, block.Length);
            Assert.Equal(block, copy.ToBinary());
            Assert.Equal("Bench controller", copy.Description);
            Assert.Equal((short)-5, copy.brakes_curve_i16);
            Assert.Equal(4000u, copy.boost_start_10rpm_u16);
            Assert.Equal(3.3f, copy.V3);
            Assert.Equal(0.5f, copy.thrtl_rvs_max_val_fr16, 3);
            Assert.True(copy.IsCustomThrottleCurve);
            Assert.Equal(37.5f, copy.tbl_fwd_curve_coef[50], 2);
            // A configuration just read from a block counts as unmodified.
            Assert.False(copy.IsModified);
            Assert.Throws<ArgumentException>(() => Configuration.FromBinary(new byte[597]));
        }

        [Fact]
        public void AFormattedNumberIsReadInTheCultureItIsShownIn()
        {
            using (new Bench())
            {
                CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
                // Under de-DE the period is a group separator, so reading "0.25" in that culture
                // would give 25. The expected 0.25 shows the text is read in the UI culture,
                // en-US.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                try
                {
                    ControllerManager.ConfigurationDescriptor.thrtl_rvs_max_val_fr16.FormattedValue = "0.25";
                    Assert.Equal(0.25f, ControllerManager.ConfigurationDescriptor.thrtl_rvs_max_val_fr16.Value, 3);
                }
                finally
                {
                    // Restored in finally because the thread's cultures outlive the test.
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = uiCulture;
                }
            }
        }

        [Fact]
        public void ChangesAreNotifiedUnderTheMembersOwnNameAndMarkTheConfigurationModified()
        {
            var configuration = Configuration.FromBinary(Bench.Factory().ToBinary());
            var changed = new List<string>();
            configuration.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            configuration.pwm_mode = 3;
            configuration.tbl_brk_curve_coef[10] = 1;

            // Each change is reported under the member's own name, and a single table element
            // under the table's name. Each is followed by IsModified.
            Assert.Equal(new[] { "pwm_mode", "IsModified", "tbl_brk_curve_coef", "IsModified" }, changed);
            Assert.True(configuration.IsModified);
        }

        [Fact]
        public void SwitchingToModifiedMotorShiftsTheThrottleCurveAndBack()
        {
            using (var bench = new Bench())
            {
                Assert.False(bench.Descriptor.motor_type_is_modify.Value);

                // Factory sets motor_type to 0xAA55 and thrtl_fwd_curve_i16 to 100, which read as
                // false. Switching to true is expected to zero motor_type and raise the curve
                // value to 116, and switching back restores both.
                bench.Descriptor.motor_type_is_modify.Value = true;

                Assert.Equal(0, bench.Descriptor.Configuration.motor_type);
                Assert.Equal(116, bench.Descriptor.thrtl_fwd_curve_i16.Value);

                bench.Descriptor.motor_type_is_modify.Value = false;

                Assert.Equal(0xAA55, bench.Descriptor.Configuration.motor_type);
                Assert.Equal(100, bench.Descriptor.thrtl_fwd_curve_i16.Value);
            }
        }
    }
}
