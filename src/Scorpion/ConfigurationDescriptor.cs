/*
 * Binds a fixed set of typed, named parameter objects to whichever Configuration a Controller
 * currently exposes, and moves their metadata and values to and from XML files. The constructor
 * wires every parameter to one configuration member through getter and setter lambdas that read
 * the _configuration field at call time, so the same parameter objects follow each configuration
 * swap. Bind subscribes to the controller's ConfigurationCanged event and calls
 * OnConfigurationChanged at once; that handler swaps _configuration, moves the PropertyChanged
 * subscription and raises four events in a fixed order. LoadMetaDataXml and SaveMetaDataXml handle
 * a ConfigurationDescriptor document, while LoadValuesXml and SaveValuesXml handle a
 * ConfigurationValues document.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Interop;
using System.Xml.XPath;

namespace Scorpion
{
    /// <summary />
    /// Represents a descriptor for the configuration data.
    /// </summary />
    public class ConfigurationDescriptor
    {
        /// <summary />
        /// The controller instance to which the the configuration descriptor is bound.
        /// </summary />
        Controller _controller;

        /// <summary />
        /// The configuration instance, which is bound to the configuration descriptor.
        /// </summary />
        Configuration _configuration;

        /// <summary />
        /// Creates the parameters of the configuration descriptor.
        /// </summary />
        public ConfigurationDescriptor()
        {
            // Every parameter is built the same way: this descriptor as owner, a name string, a
            // getter and a setter lambda over one member of _configuration, and CheckAvailability
            // as the availability callback. The lambdas capture this, not the configuration
            // object, so they dereference _configuration only when invoked; after Bind or a
            // controller swap they act on the new configuration without rebuilding anything. While
            // unbound, _configuration is null, so invoking a getter or setter then throws
            // NullReferenceException. Plain Parameter<T> instances take one more argument (null
            // here, since the type is string).
            Description = new Parameter<string>(this, "Description",
                () => _configuration.Description,
                v => _configuration.Description = v,
                CheckAvailability, null);

            #region Throttle
            // Parameter<Boolean> instances pass false as their extra constructor argument. The
            // configuration member is read and written directly as a Boolean by these lambdas, so
            // no conversion happens here despite the u8 suffix on the name.
            thrtl_clr_on_loss_u8 = new Parameter<Boolean>(this, "thrtl_clr_on_loss_u8",
                () => _configuration.thrtl_clr_on_loss_u8,
                v => _configuration.thrtl_clr_on_loss_u8 = v,
                CheckAvailability, false);

            // ParameterWithValues<T> takes only the four common arguments; unlike Parameter<T>
            // there is no extra trailing argument. The same shape is used below for the PWM mode,
            // fun_ctl, both PWM frequency members, mtr_check_mt_con_ms, the brake frequencies,
            // boost_ctrl_by_thrtl_u8 and turbo_act_method_u8.
            thrtl_zero_before_rvs_u8 = new ParameterWithValues<byte>(this, "thrtl_zero_before_rvs_u8",
                () => _configuration.thrtl_zero_before_rvs_u8,
                v => _configuration.thrtl_zero_before_rvs_u8 = v,
                CheckAvailability);

            thrtl_stick_reverse_u8 = new Parameter<Boolean>(this, "thrtl_stick_reverse_u8",
                () => _configuration.thrtl_stick_reverse_u8,
                v => _configuration.thrtl_stick_reverse_u8 = v,
                CheckAvailability, false);

            // ParameterWithPresetsAndRange<T> is also built from just the four common arguments.
            // The type argument must match the type of the configuration member, because the
            // getter returns it and the setter assigns it without a cast; here both are float.
            thrtl_rvs_max_val_fr16 = new ParameterWithPresetsAndRange<float>(this, "thrtl_rvs_max_val_fr16",
                () => _configuration.thrtl_rvs_max_val_fr16,
                v => _configuration.thrtl_rvs_max_val_fr16 = v,
                CheckAvailability);

            thrtl_fwd_max_val_fr16 = new ParameterWithPresetsAndRange<float>(this, "thrtl_fwd_max_val_fr16",
                () => _configuration.thrtl_fwd_max_val_fr16,
                v => _configuration.thrtl_fwd_max_val_fr16 = v,
                CheckAvailability);

            // A ThrtlFwdCurveParameter is created but stored in a property typed
            // ParameterWithPresetsAndRange<short>, so that class has to derive from or convert to
            // that type for the assignment to compile. Callers that only see the property get the
            // base type; code that needs the derived members must cast.
            thrtl_fwd_curve_i16 = new ThrtlFwdCurveParameter(this, "thrtl_fwd_curve_i16",
                () => _configuration.thrtl_fwd_curve_i16,
                v => _configuration.thrtl_fwd_curve_i16 = v,
                CheckAvailability);

            // The normalisation value for the throttle curve is a float parameter of the same kind
            // as the rest of this region; its brake counterpart, brakes_curve_norm, is built the
            // same way further down.
            thrtl_curve_norm = new ParameterWithPresetsAndRange<float>(this, "thrtl_curve_norm",
                () => _configuration.thrtl_curve_norm,
                v => _configuration.thrtl_curve_norm = v,
                CheckAvailability);
            #endregion

            #region Motor
            // This parameter maps a ushort member to a bool. Getter: motor_type 0xAA55 reads as
            // false, any other value reads as true (for example 0 or 7 both give true). Setter:
            // true writes 0, false writes 0xAA55. A stored 7 therefore reads true and, if true is
            // written back, becomes 0. Its name string is "motor_type", while the values file uses
            // the element name motor_type_is_modify. The extra argument is true, not false as for
            // the other bool parameters.
            motor_type_is_modify = new Parameter<bool>(this, "motor_type",
                () => _configuration.motor_type != 0xAA55,
                v => _configuration.motor_type = (ushort)(v ? 0 : 0xAA55),
                CheckAvailability, true);
            #endregion

            #region Punch
            // The punch parameters mix a byte member (punch_start_rot_val_u8) with four float
            // members; each generic argument mirrors the member type so the lambdas need no cast.
            punch_start_rot_val_u8 = new ParameterWithPresetsAndRange<byte>(this, "punch_start_rot_val_u8",
                () => _configuration.punch_start_rot_val_u8,
                v => _configuration.punch_start_rot_val_u8 = v,
                CheckAvailability);

            punch_rump_ppc_per_ms_1st_fr16 = new ParameterWithPresetsAndRange<float>(this, "punch_rump_ppc_per_ms_1st_fr16",
                () => _configuration.punch_rump_ppc_per_ms_1st_fr16,
                v => _configuration.punch_rump_ppc_per_ms_1st_fr16 = v,
                CheckAvailability);

            punch_rump_ppc_per_ms_2nd_fr16 = new ParameterWithPresetsAndRange<float>(this, "punch_rump_ppc_per_ms_2nd_fr16",
                () => _configuration.punch_rump_ppc_per_ms_2nd_fr16,
                v => _configuration.punch_rump_ppc_per_ms_2nd_fr16 = v,
                CheckAvailability);

            punch_rump_sw_point_fr16 = new ParameterWithPresetsAndRange<float>(this, "punch_rump_sw_point_fr16",
                () => _configuration.punch_rump_sw_point_fr16,
                v => _configuration.punch_rump_sw_point_fr16 = v,
                CheckAvailability);

            punch_rump_rvs_ppc_per_ms_fr16 = new ParameterWithPresetsAndRange<float>(this, "punch_rump_rvs_ppc_per_ms_fr16",
                () => _configuration.punch_rump_rvs_ppc_per_ms_fr16,
                v => _configuration.punch_rump_rvs_ppc_per_ms_fr16 = v,
                CheckAvailability);
            #endregion

            #region PWM
            // pwm_mode and fun_ctl are byte members and the two PWM frequency members are ushort;
            // all four use ParameterWithValues<T>, so their type argument must stay in step with
            // the configuration fields.
            pwm_mode = new ParameterWithValues<byte>(this, "pwm_mode",
                () => _configuration.pwm_mode,
                v => _configuration.pwm_mode = v,
                CheckAvailability);

            fun_ctl = new ParameterWithValues<byte>(this, "fun_ctl",
                () => _configuration.fun_ctl,
                v => _configuration.fun_ctl = v,
                CheckAvailability);

            pwm_freq_hi_u16 = new ParameterWithValues<ushort>(this, "pwm_freq_hi_u16",
                () => _configuration.pwm_freq_hi_u16,
                v => _configuration.pwm_freq_hi_u16 = v,
                CheckAvailability);

            pwm_freq_lo_u16 = new ParameterWithValues<ushort>(this, "pwm_freq_lo_u16",
                () => _configuration.pwm_freq_lo_u16,
                v => _configuration.pwm_freq_lo_u16 = v,
                CheckAvailability);

            mtr_check_mt_con_ms = new ParameterWithValues<ushort>(this, "mtr_check_mt_con_ms",
                () => _configuration.mtr_check_mt_con_ms,
                v => _configuration.mtr_check_mt_con_ms = v,
                CheckAvailability);

            // mtr_start_min_val is grouped with the PWM parameters here, but the XML methods place
            // it under their MTR blocks; because every XML lookup is by element name, this
            // grouping has no effect on reading.
            mtr_start_min_val = new ParameterWithPresetsAndRange<float>(this, "mtr_start_min_val",
                () => _configuration.mtr_start_min_val,
                v => _configuration.mtr_start_min_val = v,
                CheckAvailability);

            // A TimingParameter<float> is stored in a property typed
            // ParameterWithPresetsAndRange<float>, so it must be assignable to that type. The same
            // pairing is used for boost_timing_max_fr16 and turbo_timing_fr16.
            mtr_angle_advance = new TimingParameter<float>(this, "mtr_angle_advance",
                () => _configuration.mtr_angle_advance,
                v => _configuration.mtr_angle_advance = v,
                CheckAvailability);
            #endregion

            #region Battery
            // The battery group uses float members except bat_ovf_ms, which is a ushort and
            // therefore constructed as ParameterWithPresetsAndRange<ushort>; changing a member
            // type in Configuration requires changing both the generic argument here and the
            // matching property type below.
            err_max_pwr_f16 = new ParameterWithPresetsAndRange<float>(this, "err_max_pwr_f16",
                () => _configuration.err_max_pwr_f16,
                v => _configuration.err_max_pwr_f16 = v,
                CheckAvailability);

            bat_ovf_ms = new ParameterWithPresetsAndRange<ushort>(this, "bat_ovf_ms",
                () => _configuration.bat_ovf_ms,
                v => _configuration.bat_ovf_ms = v,
                CheckAvailability);

            bat_ovf_U_hi = new ParameterWithPresetsAndRange<float>(this, "bat_ovf_U_hi",
                () => _configuration.bat_ovf_U_hi,
                v => _configuration.bat_ovf_U_hi = v,
                CheckAvailability);

            bat_ovf_U_lo = new ParameterWithPresetsAndRange<float>(this, "bat_ovf_U_lo",
                () => _configuration.bat_ovf_U_lo,
                v => _configuration.bat_ovf_U_lo = v,
                CheckAvailability);

            bat_ovf_I_hi = new ParameterWithPresetsAndRange<float>(this, "bat_ovf_I_hi",
                () => _configuration.bat_ovf_I_hi,
                v => _configuration.bat_ovf_I_hi = v,
                CheckAvailability);

            bat_ovf_TMTR_hi = new ParameterWithPresetsAndRange<float>(this, "bat_ovf_TMTR_hi",
                () => _configuration.bat_ovf_TMTR_hi,
                v => _configuration.bat_ovf_TMTR_hi = v,
                CheckAvailability);

            bat_ovf_TDEV_hi = new ParameterWithPresetsAndRange<float>(this, "bat_ovf_TDEV_hi",
                () => _configuration.bat_ovf_TDEV_hi,
                v => _configuration.bat_ovf_TDEV_hi = v,
                CheckAvailability);
            #endregion

            #region BatteryCutoff
            // The cutoff group has two float members and one ushort member (bat_cutoff_time_u16),
            // again with the generic argument mirroring the configuration member.
            bat_cutoff_U_f = new ParameterWithPresetsAndRange<float>(this, "bat_cutoff_U_f",
                () => _configuration.bat_cutoff_U_f,
                v => _configuration.bat_cutoff_U_f = v,
                CheckAvailability);

            bat_cutoff_spd_f16 = new ParameterWithPresetsAndRange<float>(this, "bat_cutoff_spd_f16",
                () => _configuration.bat_cutoff_spd_f16,
                v => _configuration.bat_cutoff_spd_f16 = v,
                CheckAvailability);

            bat_cutoff_time_u16 = new ParameterWithPresetsAndRange<ushort>(this, "bat_cutoff_time_u16",
                () => _configuration.bat_cutoff_time_u16,
                v => _configuration.bat_cutoff_time_u16 = v,
                CheckAvailability);
            #endregion

            #region Brakes
            // The brake group is mostly float, with brakes_curve_i16 as a short and the two brake
            // frequencies as ushort values held in ParameterWithValues<ushort>.
            brakes_standstil_val_f16 = new ParameterWithPresetsAndRange<float>(this, "brakes_standstil_val_f16",
                () => _configuration.brakes_standstil_val_f16,
                v => _configuration.brakes_standstil_val_f16 = v,
                CheckAvailability);

            brakes_on_thrtl_loss_fr16 = new ParameterWithPresetsAndRange<float>(this, "brakes_on_thrtl_loss_fr16",
                () => _configuration.brakes_on_thrtl_loss_fr16,
                v => _configuration.brakes_on_thrtl_loss_fr16 = v,
                CheckAvailability);

            brakes_curve_i16 = new ParameterWithPresetsAndRange<short>(this, "brakes_curve_i16",
                () => _configuration.brakes_curve_i16,
                v => _configuration.brakes_curve_i16 = v,
                CheckAvailability);

            brakes_curve_norm = new ParameterWithPresetsAndRange<float>(this, "brakes_curve_norm",
                () => _configuration.brakes_curve_norm,
                v => _configuration.brakes_curve_norm = v,
                CheckAvailability);

            brakes_zero_val_f16 = new ParameterWithPresetsAndRange<float>(this, "brakes_zero_val_f16",
                () => _configuration.brakes_zero_val_f16,
                v => _configuration.brakes_zero_val_f16 = v,
                CheckAvailability);

            brakes_rvs_initial_brake_fr16 = new ParameterWithPresetsAndRange<float>(this, "brakes_rvs_initial_brake_fr16",
                () => _configuration.brakes_rvs_initial_brake_fr16,
                v => _configuration.brakes_rvs_initial_brake_fr16 = v,
                CheckAvailability);

            brakes_rvs_val_f16 = new ParameterWithPresetsAndRange<float>(this, "brakes_rvs_val_f16",
                () => _configuration.brakes_rvs_val_f16,
                v => _configuration.brakes_rvs_val_f16 = v,
                CheckAvailability);

            // brakes_freq_hi_u16 and brakes_freq_lo_u16 follow the same pattern as the PWM
            // frequency pair, each one a separate parameter; nothing in this class relates the
            // high and low values to each other.
            brakes_freq_hi_u16 = new ParameterWithValues<ushort>(this, "brakes_freq_hi_u16",
                () => _configuration.brakes_freq_hi_u16,
                v => _configuration.brakes_freq_hi_u16 = v,
                CheckAvailability);

            brakes_freq_lo_u16 = new ParameterWithValues<ushort>(this, "brakes_freq_lo_u16",
                () => _configuration.brakes_freq_lo_u16,
                v => _configuration.brakes_freq_lo_u16 = v,
                CheckAvailability);
            #endregion

            #region Boost
            // The boost start and end members are typed uint here despite the u16 suffix, so the
            // generic argument is uint to match what the lambdas return and accept.
            boost_start_10rpm_u16 = new ParameterWithPresetsAndRange<uint>(this, "boost_start_10rpm_u16",
                () => _configuration.boost_start_10rpm_u16,
                v => _configuration.boost_start_10rpm_u16 = v,
                CheckAvailability);

            boost_end_10rpm_u16 = new ParameterWithPresetsAndRange<uint>(this, "boost_end_10rpm_u16",
                () => _configuration.boost_end_10rpm_u16,
                v => _configuration.boost_end_10rpm_u16 = v,
                CheckAvailability);

            boost_timing_max_fr16 = new TimingParameter<float>(this, "boost_timing_max_fr16",
                () => _configuration.boost_timing_max_fr16,
                v => _configuration.boost_timing_max_fr16 = v,
                CheckAvailability);

            boost_ctrl_by_thrtl_u8 = new ParameterWithValues<byte>(this, "boost_ctrl_by_thrtl_u8",
                () => _configuration.boost_ctrl_by_thrtl_u8,
                v => _configuration.boost_ctrl_by_thrtl_u8 = v,
                CheckAvailability);

            boost_speed_u8 = new ParameterWithPresetsAndRange<byte>(this, "boost_speed_u8",
                () => _configuration.boost_speed_u8,
                v => _configuration.boost_speed_u8 = v,
                CheckAvailability);

            boost_start_thr_fr16 = new ParameterWithPresetsAndRange<float>(this, "boost_start_thr_fr16",
                () => _configuration.boost_start_thr_fr16,
                v => _configuration.boost_start_thr_fr16 = v,
                CheckAvailability);

            boost_thr_time_u16 = new ParameterWithPresetsAndRange<ushort>(this, "boost_thr_time_u16",
                () => _configuration.boost_thr_time_u16,
                v => _configuration.boost_thr_time_u16 = v,
                CheckAvailability);
            #endregion

            #region Turbo
            // turbo_start_rpm_u16 is constructed with int as its type argument, matching an int
            // member on Configuration; the other turbo members are float, ushort or byte.
            turbo_timing_fr16 = new TimingParameter<float>(this, "turbo_timing_fr16",
                () => _configuration.turbo_timing_fr16,
                v => _configuration.turbo_timing_fr16 = v,
                CheckAvailability);

            turbo_delay_ms_u16 = new ParameterWithPresetsAndRange<ushort>(this, "turbo_delay_ms_u16",
                () => _configuration.turbo_delay_ms_u16,
                v => _configuration.turbo_delay_ms_u16 = v,
                CheckAvailability);

            turbo_act_method_u8 = new ParameterWithValues<byte>(this, "turbo_act_method_u8",
                () => _configuration.turbo_act_method_u8,
                v => _configuration.turbo_act_method_u8 = v,
                CheckAvailability);

            turbo_start_rpm_u16 = new ParameterWithPresetsAndRange<int>(this, "turbo_start_rpm_u16",
                () => _configuration.turbo_start_rpm_u16,
                v => _configuration.turbo_start_rpm_u16 = v,
                CheckAvailability);

            turbo_eng_tim_per_100_ms_fr16 = new ParameterWithPresetsAndRange<float>(this, "turbo_eng_tim_per_100_ms_fr16",
                () => _configuration.turbo_eng_tim_per_100_ms_fr16,
                v => _configuration.turbo_eng_tim_per_100_ms_fr16 = v,
                CheckAvailability);

            turbo_diseng_tim_per_100_ms_fr16 = new ParameterWithPresetsAndRange<float>(this, "turbo_diseng_tim_per_100_ms_fr16",
                () => _configuration.turbo_diseng_tim_per_100_ms_fr16,
                v => _configuration.turbo_diseng_tim_per_100_ms_fr16 = v,
                CheckAvailability);
            #endregion

            #region Factors
            // Factor parameters are plain Parameter<float> instances with 0f as their extra
            // argument; B0 and B1 below are ushort and pass 0, an int constant that C# converts
            // implicitly to ushort because it fits the range.
            V3 = new Parameter<float>(this, "V3",
                () => _configuration.V3,
                v => _configuration.V3 = v,
                CheckAvailability, 0f);

            KV = new Parameter<float>(this, "KV",
                () => _configuration.KV,
                v => _configuration.KV = v,
                CheckAvailability, 0f);

            KI = new Parameter<float>(this, "KI",
                () => _configuration.KI,
                v => _configuration.KI = v,
                CheckAvailability, 0f);

            VOffset = new Parameter<float>(this, "VOffset",
                () => _configuration.VOffset,
                v => _configuration.VOffset = v,
                CheckAvailability, 0f);

            IOffset = new Parameter<float>(this, "IOffset",
                () => _configuration.IOffset,
                v => _configuration.IOffset = v,
                CheckAvailability, 0f);

            RP0 = new Parameter<float>(this, "RP0",
                () => _configuration.RP0,
                v => _configuration.RP0 = v,
                CheckAvailability, 0f);

            B0 = new Parameter<ushort>(this, "B0",
                () => _configuration.B0,
                v => _configuration.B0 = v,
                CheckAvailability, 0);

            RP1 = new Parameter<float>(this, "RP1",
                () => _configuration.RP1,
                v => _configuration.RP1 = v,
                CheckAvailability, 0f);

            B1 = new Parameter<ushort>(this, "B1",
                () => _configuration.B1,
                v => _configuration.B1 = v,
                CheckAvailability, 0);
            #endregion

            #region Tables
            // The two flags choose between the built-in and custom curves by name; they take part
            // in the values file, but LoadMetaDataXml and SaveMetaDataXml do not touch them.
            IsCustomThrottleCurve = new Parameter<bool>(this, "IsCustomThrottleCurve",
                () => _configuration.IsCustomThrottleCurve,
                v => _configuration.IsCustomThrottleCurve = v,
                CheckAvailability, false);

            IsCustomBrakesCurve = new Parameter<bool>(this, "IsCustomBrakesCurve",
                () => _configuration.IsCustomBrakesCurve,
                v => _configuration.IsCustomBrakesCurve = v,
                CheckAvailability, false);

            // Both curve tables are CurveParameter instances that receive 101 as their last
            // argument, the same value for the forward and the brake table.
            tbl_fwd_curve_coef = new CurveParameter(this, "tbl_fwd_curve_coef",
                () => _configuration.tbl_fwd_curve_coef,
                v => _configuration.tbl_fwd_curve_coef = v,
                CheckAvailability, 101);

            tbl_brk_curve_coef = new CurveParameter(this, "tbl_brk_curve_coef",
                () => _configuration.tbl_brk_curve_coef,
                v => _configuration.tbl_brk_curve_coef = v,
                CheckAvailability, 101);
            #endregion

            #region Serial Number
            // FormatString is set through an object initializer after the constructor runs. As a
            // standard .NET numeric format, "X8" renders a UInt32 as eight uppercase hexadecimal
            // digits, so 255 would appear as 000000FF and 0x1234ABCD as 1234ABCD.
            SerialNumber = new Parameter<UInt32>(this, "Serial number",
                () => _configuration.SerialNumber,
                v => _configuration.SerialNumber = v,
                CheckAvailability, 0u) { FormatString = "X8" };
            #endregion

            // These are placeholder texts; LoadMetaDataXml replaces each one only when its element
            // is present in the file, so any section missing from the metadata file keeps the text
            // assigned here.
            ThrottleDescription = "Throttle description";
            ThrottleCurveDescription = "Throttle curve description";
            PunchDescription = "Punch description";
            MotorDescription = "Motor description";
            BatteryDescription = "Battery description";
            CutoffDescription = "Cutoff description";
            BrakesDescription = "Brakes description";
            BrakesCurveDescription = "Brakes curve description";
            BoostDescription = "Boost description";
            TurboDescription = "Turbo description";
            MiscellaneousDescription = "Miscellaneous description";
        }

        /// <summary />
        /// Occurs when the configuration has changed.
        /// </summary />
        public event EventHandler ConfigurationChanged;

        /// <summary />
        /// Occurs before the configuration has changed.
        /// </summary />
        public event EventHandler ConfigurationChangedBefore;

        /// <summary />
        /// Occurs after the configuration has changed.
        /// </summary />
        public event EventHandler ConfigurationChangedAfter;

        /// <summary />
        /// Occurs before any method of the ConfigurationChanged event has been called.
        /// </summary />
        public event EventHandler BeforeConfigurationChangedEventFired;

        /// <summary />
        /// Is responsible for broadcasting the ConfigurationChanged event.
        /// </summary />
        /// <param name="sender"> Originator of the event. </param>
        /// <param name="args"> The event arguments. </param>
        protected void OnConfigurationChanged(object sender, EventArgs args)
        {
            // The order matters to subscribers: ConfigurationChangedBefore runs while
            // _configuration still holds the old configuration, the subscription is then moved,
            // and only the three later events see the new configuration.
            if (ConfigurationChangedBefore != null)
                ConfigurationChangedBefore(sender, args);

            // Unhooking the old configuration first stops it from still forwarding PropertyChanged
            // through ParameterValueChanged after it has been replaced; without this, a
            // swapped-out configuration would keep raising value changes.
            if (_configuration != null)
                _configuration.PropertyChanged -= OnParameterValueChanged;

            // _controller must be non-null here. Bind sets it before the first call, and the
            // controller event is only subscribed while bound, so a call after Unbind would not
            // reach this line through that event.
            _configuration = _controller.Configuration;

            // The controller may expose a null configuration; then nothing is subscribed and
            // CheckAvailability returns false until the next change.
            if (_configuration != null)
                _configuration.PropertyChanged += OnParameterValueChanged;

            // Raised after the new configuration is wired but before ConfigurationChanged, giving
            // listeners a slot that runs strictly before the main handlers.
            if (BeforeConfigurationChangedEventFired != null)
                BeforeConfigurationChangedEventFired(sender, args);

            if (ConfigurationChanged != null)
                ConfigurationChanged(sender, args);

            // Last in the sequence, so handlers here can rely on every ConfigurationChanged
            // handler having finished.
            if (ConfigurationChangedAfter != null)
                ConfigurationChangedAfter(sender, args);
        }

        /// <summary />
        /// Occurs when the value of the configuration has changed.
        /// </summary />
        public event PropertyChangedEventHandler ParameterValueChanged;

        /// <summary />
        /// Is responsible for broadcasting the ParameterValueChanged event.
        /// </summary />
        /// <param name="sender"> Originator of the event. </param>
        /// <param name="args"> The event arguments. </param>
        protected void OnParameterValueChanged(object sender, PropertyChangedEventArgs args)
        {
            // The sender and args from the configuration's PropertyChanged are passed on
            // unchanged, so listeners see the configuration as sender and its property name in
            // args.
            if (ParameterValueChanged != null)
                ParameterValueChanged(sender, args);
        }

        /// <summary />
        /// Gets the active configuration.
        /// </summary />
        public Configuration Configuration
        {
            get
            {
                // Returns null while unbound or while the controller has no configuration.
                return _configuration;
            }
        }

        /// <summary />
        /// Gets or sets the path of the current values file.
        /// </summary />
        public String Current
        {
            // Written by LoadValuesXml and SaveValuesXml with the resolved path before the file is
            // opened, so it holds that path even when the open or parse then throws.
            get;
            set;
        }

        #region Throttle
        /// <summary>
        /// A Parameter&lt;string&gt; over the configuration's Description; its metadata is loaded
        /// and saved, while the values file's Description element is written from the description
        /// argument of SaveValuesXml.
        /// </summary>
        public Parameter<string> Description
        {
            get;
            private set;
        }

        public Parameter<Boolean> thrtl_clr_on_loss_u8
        {
            get;
            private set;
        }

        public Parameter<byte> thrtl_zero_before_rvs_u8
        {
            get;
            private set;
        }

        public Parameter<Boolean> thrtl_stick_reverse_u8
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> thrtl_rvs_max_val_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> thrtl_fwd_max_val_fr16
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the ThrtlFwdCurveParameter built in the constructor, exposed through its base
        /// type.
        /// </summary>
        public ParameterWithPresetsAndRange<short> thrtl_fwd_curve_i16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> thrtl_curve_norm
        {
            get;
            private set;
        }
        #endregion

        #region Motor
        /// <summary>
        /// Exposes motor_type as a bool by way of the 0xAA55 mapping in the constructor;
        /// LoadValuesXml forces it to true when the values file has no matching element.
        /// </summary>
        public Parameter<bool> motor_type_is_modify
        {
            get;
            private set;
        }
        #endregion

        #region Punch
        public ParameterWithPresetsAndRange<byte> punch_start_rot_val_u8
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> punch_rump_ppc_per_ms_1st_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> punch_rump_ppc_per_ms_2nd_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> punch_rump_sw_point_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> punch_rump_rvs_ppc_per_ms_fr16
        {
            get;
            private set;
        }
        #endregion

        #region PWM
        public ParameterWithValues<byte> pwm_mode
        {
            get;
            private set;
        }

        public ParameterWithValues<byte> fun_ctl
        {
            get;
            private set;
        }

        public ParameterWithValues<ushort> pwm_freq_hi_u16
        {
            get;
            private set;
        }

        public ParameterWithValues<ushort> pwm_freq_lo_u16
        {
            get;
            private set;
        }

        public ParameterWithValues<ushort> mtr_check_mt_con_ms
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> mtr_start_min_val
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds a TimingParameter&lt;float&gt;, exposed through its base type.
        /// </summary>
        public ParameterWithPresetsAndRange<float> mtr_angle_advance
        {
            get;
            private set;
        }
        #endregion

        #region Battery
        public ParameterWithPresetsAndRange<float> err_max_pwr_f16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<ushort> bat_ovf_ms
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> bat_ovf_U_hi
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> bat_ovf_U_lo
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> bat_ovf_I_hi
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> bat_ovf_TMTR_hi
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> bat_ovf_TDEV_hi
        {
            get;
            private set;
        }
        #endregion

        #region BatteryCutoff
        public ParameterWithPresetsAndRange<float> bat_cutoff_U_f
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> bat_cutoff_spd_f16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<ushort> bat_cutoff_time_u16
        {
            get;
            private set;
        }
        #endregion

        #region Brakes
        public ParameterWithPresetsAndRange<float> brakes_standstil_val_f16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> brakes_on_thrtl_loss_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<short> brakes_curve_i16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> brakes_zero_val_f16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> brakes_curve_norm
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> brakes_rvs_initial_brake_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> brakes_rvs_val_f16
        {
            get;
            private set;
        }

        public ParameterWithValues<ushort> brakes_freq_hi_u16
        {
            get;
            private set;
        }

        public ParameterWithValues<ushort> brakes_freq_lo_u16
        {
            get;
            private set;
        }
        #endregion

        #region Boost
        public ParameterWithPresetsAndRange<uint> boost_start_10rpm_u16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<uint> boost_end_10rpm_u16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> boost_timing_max_fr16
        {
            get;
            private set;
        }

        public ParameterWithValues<byte> boost_ctrl_by_thrtl_u8
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<byte> boost_speed_u8
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> boost_start_thr_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<ushort> boost_thr_time_u16
        {
            get;
            private set;
        }
        #endregion

        #region Turbo
        public ParameterWithPresetsAndRange<float> turbo_timing_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<ushort> turbo_delay_ms_u16
        {
            get;
            private set;
        }

        public ParameterWithValues<byte> turbo_act_method_u8
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<int> turbo_start_rpm_u16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> turbo_eng_tim_per_100_ms_fr16
        {
            get;
            private set;
        }

        public ParameterWithPresetsAndRange<float> turbo_diseng_tim_per_100_ms_fr16
        {
            get;
            private set;
        }
        #endregion

        #region Factors
        public Parameter<float> V3
        {
            get;
            private set;
        }

        public Parameter<float> KV
        {
            get;
            private set;
        }

        public Parameter<float> KI
        {
            get;
            private set;
        }

        public Parameter<float> VOffset
        {
            get;
            private set;
        }

        public Parameter<float> IOffset
        {
            get;
            private set;
        }

        public Parameter<float> RP0
        {
            get;
            private set;
        }

        public Parameter<ushort> B0
        {
            get;
            private set;
        }

        public Parameter<float> RP1
        {
            get;
            private set;
        }

        public Parameter<ushort> B1
        {
            get;
            private set;
        }
        #endregion

        #region Tables
        public Parameter<bool> IsCustomThrottleCurve
        {
            get;
            private set;
        }

        public Parameter<bool> IsCustomBrakesCurve
        {
            get;
            private set;
        }

        /// <summary>
        /// The forward and brake curve tables are part of the values file only; no metadata is read
        /// or written for them.
        /// </summary>
        public CurveParameter tbl_fwd_curve_coef
        {
            get;
            private set;
        }

        public CurveParameter tbl_brk_curve_coef
        {
            get;
            private set;
        }
        #endregion

        #region Serial Number
        /// <summary>
        /// Its metadata is stored in both XML formats, but its value is not part of the values
        /// file.
        /// </summary>
        public Parameter<UInt32> SerialNumber
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// The section description texts are plain strings with private setters, changed only by
        /// the constructor and LoadMetaDataXml, and written out by SaveMetaDataXml.
        /// </summary>
        public string ThrottleDescription
        {
            get;
            private set;
        }

        public string ThrottleCurveDescription
        {
            get;
            private set;
        }
        public string PunchDescription
        {
            get;
            private set;
        }

        public string MotorDescription
        {
            get;
            private set;
        }

        public string BatteryDescription
        {
            get;
            private set;
        }

        public string CutoffDescription
        {
            get;
            private set;
        }
        public string BrakesDescription
        {
            get;
            private set;
        }

        public string BrakesCurveDescription
        {
            get;
            private set;
        }

        public string BoostDescription
        {
            get;
            private set;
        }

        public string TurboDescription
        {
            get;
            private set;
        }

        public string MiscellaneousDescription
        {
            get;
            private set;

        }

        /// <summary />
        /// Is called by a parameter to check if the parameter should be available for editing or not.
        /// </summary />
        /// <returns>
        /// True = parameter is available for editing. \n
        /// False = parameter is not available for editing.
        /// </returns>
        bool CheckAvailability()
        {
            // Availability depends only on whether a configuration is bound; every parameter
            // shares this one callback, so all of them switch at the same moment when
            // _configuration changes.
            return _configuration != null;
        }

        /// <summary />
        /// Binds the given configuration descriptor to a controller.
        /// </summary />
        /// <param name="controller"> Controller representing the device. </param>
        public void Bind(Controller controller)
        {
            // A null controller is refused before any state changes, so a failed call leaves the
            // current binding intact.
            if (controller == null)
                throw new ArgumentNullException("controller");

            // Detaching first means repeated Bind calls, even with the same controller, leave
            // exactly one subscription to ConfigurationCanged and one to the configuration's
            // PropertyChanged.
            Unbind();

            _controller = controller;
            // Subscribing before the initial call means a configuration change raised after this
            // point is not missed.
            _controller.ConfigurationCanged += OnConfigurationChanged;
            // Runs the change handler synchronously, so all four configuration events fire during
            // Bind and the parameters are available as soon as it returns, if the controller has a
            // configuration.
            OnConfigurationChanged(_controller, EventArgs.Empty);
        }

        /// <summary />
        /// Unbinds the given configuration descriptor from a controller.
        /// </summary />
        public void Unbind()
        {
            // Each step checks for null, so Unbind can be called when nothing is bound and can be
            // called twice. No configuration events are raised here.
            if (_controller != null)
                _controller.ConfigurationCanged -= OnConfigurationChanged;

            if (_configuration != null)
                _configuration.PropertyChanged -= OnParameterValueChanged;

            // Clearing both fields makes CheckAvailability return false and Configuration return
            // null afterwards.
            _controller = null;
            _configuration = null;
        }

        /// <summary />
        /// Loads the Meta data for the configuration descriptor.
        /// </summary />
        /// <param name="filePath"> Path of the XML file to load. </param>
        public void LoadMetaDataXml(string filePath)
        {
            // XmlReader.Create throws if the file cannot be opened, before any parameter is
            // touched; the using block closes the reader on every path.
            using (XmlReader reader = XmlReader.Create(filePath))
            {
                // XPathDocument reads the entire document in its constructor, so malformed XML
                // throws here, before any LoadMetaData call, and no parameter is left half-updated
                // by a parse error.
                XPathDocument doc = new XPathDocument(reader);
                XPathNavigator nav = doc.CreateNavigator();

                nav.MoveToRoot();

                // The root must be an element named ConfigurationDescriptor with no namespace; any
                // other root makes the method return without changing anything.
                if (nav.MoveToChild("ConfigurationDescriptor", String.Empty))
                {
                    #region THROTTLE
                    // Each block follows the same pattern: MoveToChild moves to the first child
                    // element of that name, LoadMetaData reads from it, and MoveToParent returns
                    // to the root element for the next lookup. A missing element leaves the
                    // parameter's metadata unchanged, only the first of duplicate elements is
                    // read, and element order in the file does not matter. Each LoadMetaData must
                    // leave the navigator on the element it received, or the following
                    // MoveToParent would land elsewhere.
                    if (nav.MoveToChild("Description", string.Empty))
                    {
                        Description.LoadMetaData(nav);
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("thrtl_clr_on_loss_u8", String.Empty))
                    {
                        thrtl_clr_on_loss_u8.LoadMetaData(nav);
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("thrtl_zero_before_rvs_u8", String.Empty))
                    {
                        thrtl_zero_before_rvs_u8.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_stick_reverse_u8", String.Empty))
                    {
                        thrtl_stick_reverse_u8.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_rvs_max_val_fr16", String.Empty))
                    {
                        thrtl_rvs_max_val_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_fwd_max_val_fr16", String.Empty))
                    {
                        thrtl_fwd_max_val_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_fwd_curve_i16", String.Empty))
                    {
                        thrtl_fwd_curve_i16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_curve_norm", String.Empty))
                    {
                        thrtl_curve_norm.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region PUNCH
                    if (nav.MoveToChild("punch_start_rot_val_u8", String.Empty))
                    {
                        punch_start_rot_val_u8.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_ppc_per_ms_1st_fr16", String.Empty))
                    {
                        punch_rump_ppc_per_ms_1st_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_ppc_per_ms_2nd_fr16", String.Empty))
                    {
                        punch_rump_ppc_per_ms_2nd_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_sw_point_fr16", String.Empty))
                    {
                        punch_rump_sw_point_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_rvs_ppc_per_ms_fr16", String.Empty))
                    {
                        punch_rump_rvs_ppc_per_ms_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region PWM
                    if (nav.MoveToChild("pwm_mode", String.Empty))
                    {
                        pwm_mode.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("pwm_freq_hi_u16", String.Empty))
                    {
                        pwm_freq_hi_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("pwm_freq_lo_u16", String.Empty))
                    {
                        pwm_freq_lo_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region MTR
                    if (nav.MoveToChild("mtr_check_mt_con_ms", String.Empty))
                    {
                        mtr_check_mt_con_ms.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("mtr_start_min_val", String.Empty))
                    {
                        mtr_start_min_val.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("mtr_angle_advance", String.Empty))
                    {
                        mtr_angle_advance.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    // fun_ctl is read here alongside the MTR parameters while SaveMetaDataXml
                    // writes it in the BAT section; the name lookup finds it wherever it sits
                    // among the root's children.
                    if (nav.MoveToChild("fun_ctl", String.Empty))
                    {
                        fun_ctl.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BAT
                    if (nav.MoveToChild("err_max_pwr_f16", String.Empty))
                    {
                        err_max_pwr_f16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_ms", String.Empty))
                    {
                        bat_ovf_ms.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_U_hi", String.Empty))
                    {
                        bat_ovf_U_hi.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_U_lo", String.Empty))
                    {
                        bat_ovf_U_lo.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_I_hi", String.Empty))
                    {
                        bat_ovf_I_hi.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_TMTR_hi", String.Empty))
                    {
                        bat_ovf_TMTR_hi.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_TDEV_hi", String.Empty))
                    {
                        bat_ovf_TDEV_hi.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BAT Cutoff
                    if (nav.MoveToChild("bat_cutoff_U_f", String.Empty))
                    {
                        bat_cutoff_U_f.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_cutoff_spd_f16", String.Empty))
                    {
                        bat_cutoff_spd_f16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_cutoff_time_u16", String.Empty))
                    {
                        bat_cutoff_time_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BRAKE
                    if (nav.MoveToChild("brakes_standstil_val_f16", String.Empty))
                    {
                        brakes_standstil_val_f16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_on_thrtl_loss_fr16", String.Empty))
                    {
                        brakes_on_thrtl_loss_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_curve_i16", String.Empty))
                    {
                        brakes_curve_i16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_curve_norm", String.Empty))
                    {
                        brakes_curve_norm.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_zero_val_f16", String.Empty))
                    {
                        brakes_zero_val_f16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_rvs_initial_brake_fr16", String.Empty))
                    {
                        brakes_rvs_initial_brake_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_rvs_val_f16", String.Empty))
                    {
                        brakes_rvs_val_f16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_freq_hi_u16", String.Empty))
                    {
                        brakes_freq_hi_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_freq_lo_u16", String.Empty))
                    {
                        brakes_freq_lo_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BOOST
                    if (nav.MoveToChild("boost_start_10rpm_u16", String.Empty))
                    {
                        boost_start_10rpm_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_end_10rpm_u16", String.Empty))
                    {
                        boost_end_10rpm_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_timing_max_fr16", String.Empty))
                    {
                        boost_timing_max_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_ctrl_by_thrtl_u8", String.Empty))
                    {
                        boost_ctrl_by_thrtl_u8.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_speed_u8", String.Empty))
                    {
                        boost_speed_u8.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_start_thr_fr16", String.Empty))
                    {
                        boost_start_thr_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_thr_time_u16", String.Empty))
                    {
                        boost_thr_time_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region TURBO
                    if (nav.MoveToChild("turbo_timing_fr16", String.Empty))
                    {
                        turbo_timing_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_delay_ms_u16", String.Empty))
                    {
                        turbo_delay_ms_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_act_method_u8", String.Empty))
                    {
                        turbo_act_method_u8.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_start_rpm_u16", String.Empty))
                    {
                        turbo_start_rpm_u16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_eng_tim_per_100_ms_fr16", String.Empty))
                    {
                        turbo_eng_tim_per_100_ms_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_diseng_tim_per_100_ms_fr16", String.Empty))
                    {
                        turbo_diseng_tim_per_100_ms_fr16.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region FACTORS
                    if (nav.MoveToChild("V3", String.Empty))
                    {
                        V3.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("KV", String.Empty))
                    {
                        KV.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("KI", String.Empty))
                    {
                        KI.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("VOffset", String.Empty))
                    {
                        VOffset.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("IOffset", String.Empty))
                    {
                        IOffset.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("RP0", String.Empty))
                    {
                        RP0.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("B0", String.Empty))
                    {
                        B0.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("RP1", String.Empty))
                    {
                        RP1.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("B1", String.Empty))
                    {
                        B1.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region Serial Number
                    if (nav.MoveToChild("SerialNumber", String.Empty))
                    {
                        SerialNumber.LoadMetaData(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    // The Value of an element navigator is the concatenated text of all its
                    // descendants, and an empty element yields an empty string, so these
                    // properties never become null through this path.
                    if (nav.MoveToChild("ThrottleDescription", String.Empty))
                    {
                        ThrottleDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("ThrottleCurveDescription", String.Empty))
                    {
                        ThrottleCurveDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("PunchDescription", String.Empty))
                    {
                        PunchDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("MotorDescription", String.Empty))
                    {
                        MotorDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("BatteryDescription", String.Empty))
                    {
                        BatteryDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("CutoffDescription", String.Empty))
                    {
                        CutoffDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("BrakesDescription", String.Empty))
                    {
                        BrakesDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("BrakesCurveDescription", String.Empty))
                    {
                        BrakesCurveDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("BoostDescription", String.Empty))
                    {
                        BoostDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("TurboDescription", String.Empty))
                    {
                        TurboDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("MiscellaneousDescription", String.Empty))
                    {
                        MiscellaneousDescription = nav.Value;
                        nav.MoveToParent();
                    }

                    // Returns from the root element to the document root.
                    nav.MoveToParent();
                }
            }
        }

        /// <summary />
        /// Writes the Meta data of the configuration descriptor to an XML file.
        /// </summary />
        /// <param name="filePath"> Path of the XML file to be created. </param>
        public void SaveMetaDataXml(string filePath)
        {
            // XmlWriter.Create creates or overwrites the file; disposal at the end of the using
            // block flushes and closes it.
            using (XmlWriter w = XmlWriter.Create(filePath))
            {
                // The writer's default settings do not indent, so the layout of the file comes
                // entirely from the explicit WriteWhitespace calls that follow.
                w.WriteStartDocument();
                w.WriteWhitespace("\r\n");
                // An empty prefix and namespace produce an unqualified element, which is what
                // LoadMetaDataXml searches for with String.Empty as the namespace.
                w.WriteStartElement(string.Empty, "ConfigurationDescriptor", string.Empty);
                w.WriteWhitespace("\r\n");

                #region THROTTLE
                // Every parameter is written as: newline and tab, start element, newline and two
                // tabs, the parameter's own content, newline and tab, end element. SaveMetaData
                // writes inside an element opened and closed here, so it must leave the writer at
                // the depth it found.
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "Description", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                Description.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();


                w.WriteWhitespace("\r\n\t");
                // XML comments only label sections for a reader; the loaders move between elements
                // by name and never look at comment nodes.
                w.WriteComment("THROTTLE");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_clr_on_loss_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_clr_on_loss_u8.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_zero_before_rvs_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_zero_before_rvs_u8.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_stick_reverse_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_stick_reverse_u8.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_rvs_max_val_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_rvs_max_val_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_fwd_max_val_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_fwd_max_val_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_fwd_curve_i16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_fwd_curve_i16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_curve_norm", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_curve_norm.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                // Two bare newlines leave a blank line between sections; the same closing pair
                // ends most sections below.
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region PUNCH
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("PUNCH");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_start_rot_val_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_start_rot_val_u8.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_ppc_per_ms_1st_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_ppc_per_ms_1st_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_ppc_per_ms_2nd_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_ppc_per_ms_2nd_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_sw_point_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_sw_point_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_rvs_ppc_per_ms_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_rvs_ppc_per_ms_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region PWM
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("PWM");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "pwm_mode", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                pwm_mode.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "pwm_freq_hi_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                pwm_freq_hi_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "pwm_freq_lo_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                pwm_freq_lo_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region MTR
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("MTR");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "mtr_check_mt_con_ms", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                mtr_check_mt_con_ms.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "mtr_start_min_val", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                mtr_start_min_val.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "mtr_angle_advance", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                mtr_angle_advance.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region BAT
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("BAT");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "err_max_pwr_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                err_max_pwr_f16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                // fun_ctl is written inside the BAT section here, even though the loader reads it
                // in its MTR block; the file position has no effect on loading.
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "fun_ctl", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                fun_ctl.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_ms", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_ms.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_U_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_U_hi.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_U_lo", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_U_lo.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_I_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_I_hi.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_TMTR_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_TMTR_hi.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_TDEV_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_TDEV_hi.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                #endregion

                #region BAT Cutoff
                // The cutoff elements get no comment heading of their own, and the BAT section
                // above ends without the blank-line pair, so in the file they run on directly
                // under the BAT heading.
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_cutoff_U_f", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_cutoff_U_f.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_cutoff_spd_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_cutoff_spd_f16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_cutoff_time_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_cutoff_time_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region BRAKES
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("BRAKES");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_standstil_val_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_standstil_val_f16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_on_thrtl_loss_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_on_thrtl_loss_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_curve_i16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_curve_i16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_curve_norm", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_curve_norm.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_zero_val_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_zero_val_f16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_rvs_initial_brake_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_rvs_initial_brake_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_rvs_val_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_rvs_val_f16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_freq_hi_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_freq_hi_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_freq_lo_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_freq_lo_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region BOOST
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("BOOST");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_start_10rpm_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_start_10rpm_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_end_10rpm_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_end_10rpm_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_timing_max_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_timing_max_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_ctrl_by_thrtl_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_ctrl_by_thrtl_u8.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_speed_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_speed_u8.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_start_thr_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_start_thr_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_thr_time_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_thr_time_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region TURBO
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("TURBO");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_timing_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_timing_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_delay_ms_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_delay_ms_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_act_method_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_act_method_u8.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_start_rpm_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_start_rpm_u16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_eng_tim_per_100_ms_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_eng_tim_per_100_ms_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_diseng_tim_per_100_ms_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_diseng_tim_per_100_ms_fr16.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region FACTORS
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("FACTORS");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "V3", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                V3.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "KV", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                KV.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "KI", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                KI.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "VOffset", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                VOffset.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "IOffset", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                IOffset.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "RP0", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                RP0.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "B0", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                B0.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "RP1", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                RP1.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "B1", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                B1.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region Serial Number
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("SerialNumber");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "SerialNumber", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                SerialNumber.SaveMetaData(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                // Description texts are written with WriteValue and no surrounding whitespace, so
                // nav.Value in LoadMetaDataXml returns exactly the text that was saved.
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "ThrottleDescription", String.Empty);
                w.WriteValue(ThrottleDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "ThrottleCurveDescription", String.Empty);
                w.WriteValue(ThrottleCurveDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "PunchDescription", String.Empty);
                w.WriteValue(PunchDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "MotorDescription", String.Empty);
                w.WriteValue(MotorDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "BatteryDescription", String.Empty);
                w.WriteValue(BatteryDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "CutoffDescription", String.Empty);
                w.WriteValue(CutoffDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "BrakesDescription", String.Empty);
                w.WriteValue(BrakesDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "BrakesCurveDescription", String.Empty);
                w.WriteValue(BrakesCurveDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "BoostDescription", String.Empty);
                w.WriteValue(BoostDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "TurboDescription", String.Empty);
                w.WriteValue(TurboDescription);
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "MiscellaneousDescription", String.Empty);
                w.WriteValue(MiscellaneousDescription);
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");

                // Closes the ConfigurationDescriptor root; WriteEndDocument then completes the
                // document.
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        /// <summary />
        /// Loads the Parameter values of the configuration descriptor.
        /// </summary />
        /// <param name="filePath"> Path of the XML file to load. </param>
        public void LoadValuesXml(String filePath = "")
        {
            // An empty, null or whitespace-only path falls back to Templates.Template.CURRENT, the
            // same default SaveValuesXml uses, so a save and a load with no arguments use the same
            // file.
            if (String.IsNullOrWhiteSpace(filePath))
                filePath = Templates.Template.CURRENT;
            Current = filePath;

            using (XmlReader reader = XmlReader.Create(filePath))
            {
                // Records whether the file carried a motor_type_is_modify element; it starts false
                // and only the matching block below sets it.
                Boolean motor_type_is_modify_check = false;
                // The whole document is parsed here before any LoadValue call, so a malformed file
                // throws without changing any parameter.
                XPathDocument doc = new XPathDocument(reader);
                XPathNavigator nav = doc.CreateNavigator();

                nav.MoveToRoot();

                // The root must be an element named ConfigurationValues with no namespace. Only
                // the parameters named in the blocks below take values from the file; Description,
                // the factors and SerialNumber are not read here, so they keep whatever the bound
                // configuration already holds.
                if (nav.MoveToChild("ConfigurationValues", String.Empty))
                {
                    #region THROTTLE
                    // Same navigation pattern as the metadata loader: find the child by name, let
                    // the parameter read it, return to the root. Missing elements leave values
                    // unchanged and only the first of duplicates counts.
                    if (nav.MoveToChild("thrtl_clr_on_loss_u8", String.Empty))
                    {
                        thrtl_clr_on_loss_u8.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_zero_before_rvs_u8", String.Empty))
                    {
                        thrtl_zero_before_rvs_u8.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_stick_reverse_u8", String.Empty))
                    {
                        thrtl_stick_reverse_u8.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_rvs_max_val_fr16", String.Empty))
                    {
                        thrtl_rvs_max_val_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_fwd_max_val_fr16", String.Empty))
                    {
                        thrtl_fwd_max_val_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_fwd_curve_i16", String.Empty))
                    {
                        thrtl_fwd_curve_i16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("thrtl_curve_norm", String.Empty))
                    {
                        thrtl_curve_norm.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region MTR
                    if (nav.MoveToChild("motor_type_is_modify", String.Empty))
                    {
                        motor_type_is_modify.LoadValue(nav);
                        nav.MoveToParent();
                        // Set only after the value was loaded and the navigator moved back, so it
                        // marks a successful read of this element.
                        motor_type_is_modify_check = true;
                    }
                    #endregion

                    #region PUNCH
                    if (nav.MoveToChild("punch_start_rot_val_u8", String.Empty))
                    {
                        punch_start_rot_val_u8.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_ppc_per_ms_1st_fr16", String.Empty))
                    {
                        punch_rump_ppc_per_ms_1st_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_ppc_per_ms_2nd_fr16", String.Empty))
                    {
                        punch_rump_ppc_per_ms_2nd_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_sw_point_fr16", String.Empty))
                    {
                        punch_rump_sw_point_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("punch_rump_rvs_ppc_per_ms_fr16", String.Empty))
                    {
                        punch_rump_rvs_ppc_per_ms_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region PWM
                    if (nav.MoveToChild("pwm_mode", String.Empty))
                    {
                        pwm_mode.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("pwm_freq_hi_u16", String.Empty))
                    {
                        pwm_freq_hi_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("pwm_freq_lo_u16", String.Empty))
                    {
                        pwm_freq_lo_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("mtr_check_mt_con_ms", String.Empty))
                    {
                        mtr_check_mt_con_ms.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("mtr_start_min_val", String.Empty))
                    {
                        mtr_start_min_val.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("mtr_angle_advance", String.Empty))
                    {
                        mtr_angle_advance.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    // fun_ctl is read here with the PWM and MTR parameters, while SaveValuesXml
                    // writes it in the BAT section; lookup by name makes the difference
                    // irrelevant.
                    if (nav.MoveToChild("fun_ctl", String.Empty))
                    {
                        fun_ctl.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BAT
                    if (nav.MoveToChild("err_max_pwr_f16", String.Empty))
                    {
                        err_max_pwr_f16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_ms", String.Empty))
                    {
                        bat_ovf_ms.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_U_hi", String.Empty))
                    {
                        bat_ovf_U_hi.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_U_lo", String.Empty))
                    {
                        bat_ovf_U_lo.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_I_hi", String.Empty))
                    {
                        bat_ovf_I_hi.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_TMTR_hi", String.Empty))
                    {
                        bat_ovf_TMTR_hi.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_ovf_TDEV_hi", String.Empty))
                    {
                        bat_ovf_TDEV_hi.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BAT Cutoff
                    if (nav.MoveToChild("bat_cutoff_U_f", String.Empty))
                    {
                        bat_cutoff_U_f.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_cutoff_spd_f16", String.Empty))
                    {
                        bat_cutoff_spd_f16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("bat_cutoff_time_u16", String.Empty))
                    {
                        bat_cutoff_time_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BRAKES
                    if (nav.MoveToChild("brakes_standstil_val_f16", String.Empty))
                    {
                        brakes_standstil_val_f16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_on_thrtl_loss_fr16", String.Empty))
                    {
                        brakes_on_thrtl_loss_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_curve_i16", String.Empty))
                    {
                        brakes_curve_i16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_curve_norm", String.Empty))
                    {
                        brakes_curve_norm.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_zero_val_f16", String.Empty))
                    {
                        brakes_zero_val_f16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_rvs_initial_brake_fr16", String.Empty))
                    {
                        brakes_rvs_initial_brake_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_rvs_val_f16", String.Empty))
                    {
                        brakes_rvs_val_f16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_freq_hi_u16", String.Empty))
                    {
                        brakes_freq_hi_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("brakes_freq_lo_u16", String.Empty))
                    {
                        brakes_freq_lo_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region BOOST
                    if (nav.MoveToChild("boost_start_10rpm_u16", String.Empty))
                    {
                        boost_start_10rpm_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_end_10rpm_u16", String.Empty))
                    {
                        boost_end_10rpm_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_timing_max_fr16", String.Empty))
                    {
                        boost_timing_max_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_ctrl_by_thrtl_u8", String.Empty))
                    {
                        boost_ctrl_by_thrtl_u8.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_speed_u8", String.Empty))
                    {
                        boost_speed_u8.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_start_thr_fr16", String.Empty))
                    {
                        boost_start_thr_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("boost_thr_time_u16", String.Empty))
                    {
                        boost_thr_time_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region TURBO
                    if (nav.MoveToChild("turbo_timing_fr16", String.Empty))
                    {
                        turbo_timing_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_delay_ms_u16", String.Empty))
                    {
                        turbo_delay_ms_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_act_method_u8", String.Empty))
                    {
                        turbo_act_method_u8.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_start_rpm_u16", String.Empty))
                    {
                        turbo_start_rpm_u16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_eng_tim_per_100_ms_fr16", String.Empty))
                    {
                        turbo_eng_tim_per_100_ms_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("turbo_diseng_tim_per_100_ms_fr16", String.Empty))
                    {
                        turbo_diseng_tim_per_100_ms_fr16.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    #region Tables
                    if (nav.MoveToChild("IsCustomThrottleCurve", String.Empty))
                    {
                        IsCustomThrottleCurve.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("IsCustomBrakesCurve", String.Empty))
                    {
                        IsCustomBrakesCurve.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("tbl_fwd_curve_coef", String.Empty))
                    {
                        tbl_fwd_curve_coef.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    if (nav.MoveToChild("tbl_brk_curve_coef", String.Empty))
                    {
                        tbl_brk_curve_coef.LoadValue(nav);
                        nav.MoveToParent();
                    }
                    #endregion

                    // Leaves the root element; the navigator is not used after this.
                    nav.MoveToParent();
                }

                // Runs outside the root check, so a file with no motor_type_is_modify element, or
                // with a different root, still ends with motor_type_is_modify set to true rather
                // than keeping the configuration's previous state.
                if (!motor_type_is_modify_check)
                {
                    motor_type_is_modify.Value = true;
                }
            }
        }


        /// <summary />
        /// Writes the Parameter values of the configuration descriptor to an XML file.
        /// </summary />
        /// <param name="filePath"> Path of the XML file to create. </param>
        public void SaveValuesXml(String filePath = "", String description = "")
        {
            // The same default path rule as LoadValuesXml; the description argument also defaults
            // to empty.
            if (String.IsNullOrWhiteSpace(filePath))
                filePath = Templates.Template.CURRENT;
            // Recorded before the file is created, matching LoadValuesXml.
            Current = filePath;

            // The file is created or overwritten; disposal flushes and closes it even if a
            // SaveValue call throws.
            using (XmlWriter w = XmlWriter.Create(filePath))
            {
                w.WriteStartDocument();
                w.WriteWhitespace("\r\n");
                w.WriteStartElement(String.Empty, "ConfigurationValues", String.Empty);
                w.WriteWhitespace("\r\n");

                #region THROTTLE
                w.WriteWhitespace("\r\n\t");
                // The Description element is filled from the description argument, not from the
                // Description parameter, so whatever the configuration's Description holds is not
                // written here.
                w.WriteStartElement(String.Empty, "Description", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                // A null or empty description leaves the element with only whitespace inside it.
                if (!String.IsNullOrEmpty(description))
                {
                    w.WriteValue(description);
                }
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                // The THROTTLE heading is written after Description, so Description sits before
                // the first section label.
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("THROTTLE");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_clr_on_loss_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_clr_on_loss_u8.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_zero_before_rvs_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_zero_before_rvs_u8.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_stick_reverse_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_stick_reverse_u8.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_rvs_max_val_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_rvs_max_val_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_fwd_max_val_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_fwd_max_val_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_fwd_curve_i16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_fwd_curve_i16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "thrtl_curve_norm", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                thrtl_curve_norm.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                #endregion

                #region MTR
                // motor_type_is_modify is written without a heading, directly after the throttle
                // elements; its element name here must match the name LoadValuesXml looks for.
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "motor_type_is_modify", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                motor_type_is_modify.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                #endregion

                #region PUNCH
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_start_rot_val_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_start_rot_val_u8.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                // The blank-line pair comes after punch_start_rot_val_u8 and before the PUNCH
                // heading, so in the file that element appears ahead of its section label.
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");

                w.WriteWhitespace("\r\n\t");
                w.WriteComment("PUNCH");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_ppc_per_ms_1st_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_ppc_per_ms_1st_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_ppc_per_ms_2nd_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_ppc_per_ms_2nd_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_sw_point_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_sw_point_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "punch_rump_rvs_ppc_per_ms_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                punch_rump_rvs_ppc_per_ms_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region PWM
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("PWM");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "pwm_mode", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                pwm_mode.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "pwm_freq_hi_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                pwm_freq_hi_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "pwm_freq_lo_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                pwm_freq_lo_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region MTR
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("MTR");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "mtr_check_mt_con_ms", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                mtr_check_mt_con_ms.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "mtr_start_min_val", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                mtr_start_min_val.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "mtr_angle_advance", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                mtr_angle_advance.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region BAT
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("BAT");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "err_max_pwr_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                err_max_pwr_f16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                // As in the metadata file, fun_ctl is saved under the BAT heading here.
                w.WriteStartElement(String.Empty, "fun_ctl", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                fun_ctl.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_ms", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_ms.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_U_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_U_hi.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_U_lo", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_U_lo.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_I_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_I_hi.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_TMTR_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_TMTR_hi.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_ovf_TDEV_hi", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_ovf_TDEV_hi.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                #endregion

                #region BAT Cutoff
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_cutoff_U_f", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_cutoff_U_f.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_cutoff_spd_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_cutoff_spd_f16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "bat_cutoff_time_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                bat_cutoff_time_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region BRAKES
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("BRAKES");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_standstil_val_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_standstil_val_f16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_on_thrtl_loss_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_on_thrtl_loss_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_curve_i16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_curve_i16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_curve_norm", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_curve_norm.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_zero_val_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_zero_val_f16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_rvs_initial_brake_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_rvs_initial_brake_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_rvs_val_f16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_rvs_val_f16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_freq_hi_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_freq_hi_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "brakes_freq_lo_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                brakes_freq_lo_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region BOOST
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("BOOST");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_start_10rpm_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_start_10rpm_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_end_10rpm_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_end_10rpm_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_timing_max_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_timing_max_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_ctrl_by_thrtl_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_ctrl_by_thrtl_u8.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_speed_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_speed_u8.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_start_thr_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_start_thr_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "boost_thr_time_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                boost_thr_time_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region TURBO
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("TURBO");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_timing_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_timing_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_delay_ms_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_delay_ms_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_act_method_u8", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_act_method_u8.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_start_rpm_u16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_start_rpm_u16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_eng_tim_per_100_ms_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_eng_tim_per_100_ms_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "turbo_diseng_tim_per_100_ms_fr16", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                turbo_diseng_tim_per_100_ms_fr16.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                #region Tables
                // The curve flags and both curve tables are written last, in the same order
                // LoadValuesXml reads them.
                w.WriteWhitespace("\r\n\t");
                w.WriteComment("Tables");
                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "IsCustomThrottleCurve", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                IsCustomThrottleCurve.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "IsCustomBrakesCurve", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                IsCustomBrakesCurve.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "tbl_fwd_curve_coef", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                tbl_fwd_curve_coef.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();

                w.WriteWhitespace("\r\n\t");
                w.WriteStartElement(String.Empty, "tbl_brk_curve_coef", String.Empty);
                w.WriteWhitespace("\r\n\t\t");
                tbl_brk_curve_coef.SaveValue(w);
                w.WriteWhitespace("\r\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
                w.WriteWhitespace("\r\n");
                #endregion

                w.WriteWhitespace("\r\n");
                // Closes the ConfigurationValues root; WriteEndDocument completes the document
                // before disposal writes it out.
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }
    }
}
