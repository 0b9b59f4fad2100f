/*
 * Maps the controller's configuration block to bindable properties and back. FromBinary walks the
 * Layout table in order and adds up each field's Size to get its offset. It decodes the bytes with
 * Read and assigns the property of the same name by reflection. ToBinary makes the same walk with
 * Write over a copy of the bytes first read. Since both passes go through the public setters and
 * getters, every name in Layout must match a property whose type Read can produce. The two curves
 * are watched through their Changed events, so editing a point reaches PropertyChanged and
 * IsModified as well.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Scorpion.Lib;

// ReSharper disable InconsistentNaming

namespace Scorpion
{
    /// <summary>
    ///     Configuration of the controller: the 598-byte block at 0x020000 of the controller's memory.
    /// </summary>
    /// <remarks>
    ///     A setter that changes its value raises PropertyChanged with the member's own name and marks
    ///     the configuration modified; setting the value already held raises nothing. A change of a
    ///     point of a curve counts as a change of the curve.
    /// </remarks>
    public class Configuration : INotifyPropertyChanged
    {
        /// <summary>
        /// The fields of Layout take 591 bytes, with the two curves alone taking 2 × 202. The
        /// remaining 7 bytes are the reserved tail, which FromBinary keeps in _data and ToBinary
        /// writes back unchanged.
        /// </summary>
        public const ushort SizeOf = 598;

        /// <summary>
        /// Inside this class this enum's name hides System.Text.Encoding, which is why Read and
        /// Write spell out System.Text.Encoding.ASCII.
        /// </summary>
        private enum Encoding { U8, U16, I16, U32, F32, Q15, Text, Curve }

        /// <summary>
        /// One entry of Layout holds the property it is bound to and how its bytes are coded. Its
        /// offset is not stored; it comes only from the sizes of the entries before it.
        /// </summary>
        private class Field
        {
            public readonly string Name;
            public readonly Encoding Encoding;

            public Field(string name, Encoding encoding)
            {
                Name = name;
                Encoding = encoding;
            }

            /// <summary>
            /// Gives the bytes the field takes in the block; the default of 2 covers U16, I16 and
            /// Q15. Changing a size shifts the offset of every later field.
            /// </summary>
            public int Size
            {
                get
                {
                    switch (Encoding)
                    {
                        case Encoding.U8: return 1;
                        case Encoding.U32:
                        case Encoding.F32: return 4;
                        case Encoding.Text: return TextSize;
                        case Encoding.Curve: return CurvePoints * 2;
                        default: return 2;
                    }
                }
            }
        }

        /// <summary>
        /// Both constants are shared by Field.Size and by Read and Write. A curve takes 101 × 2 =
        /// 202 bytes, and changing either value moves every later field.
        /// </summary>
        private const int TextSize = 32;
        private const int CurvePoints = 101;

        /// <summary>
        ///     The layout of the block, field after field from offset 0, little-endian like
        ///     <see cref="State"/>. U8: one byte (a flag is 0 or 1); U16, I16, U32: integers; F32: an
        ///     IEEE single; Q15: a signed 16-bit fraction (<see cref="MathHelper"/>); Text: 32 bytes of
        ///     ASCII padded with zeros; Curve: 101 points, each an unsigned 16-bit count of hundredths.
        ///     The bytes after the last field are reserved and kept as they were read.
        /// </summary>
        private static readonly Field[] Layout =
        {
            new Field("Description", Encoding.Text),
            new Field("version", Encoding.U16),
            new Field("SerialNumber", Encoding.U32),
            new Field("thrtl_clr_on_loss_u8", Encoding.U8),
            new Field("thrtl_zero_before_rvs_u8", Encoding.U8),
            new Field("thrtl_stick_reverse_u8", Encoding.U8),
            new Field("thrtl_rvs_max_val_fr16", Encoding.Q15),
            new Field("thrtl_fwd_max_val_fr16", Encoding.Q15),
            new Field("thrtl_fwd_curve_i16", Encoding.I16),
            new Field("thrtl_curve_norm", Encoding.F32),
            new Field("motor_type", Encoding.U16),
            new Field("punch_start_rot_val_u8", Encoding.U8),
            new Field("punch_rump_ppc_per_ms_1st_fr16", Encoding.Q15),
            new Field("punch_rump_ppc_per_ms_2nd_fr16", Encoding.Q15),
            new Field("punch_rump_sw_point_fr16", Encoding.Q15),
            new Field("punch_rump_rvs_ppc_per_ms_fr16", Encoding.Q15),
            new Field("pwm_mode", Encoding.U8),
            new Field("fun_ctl", Encoding.U8),
            new Field("pwm_freq_hi_u16", Encoding.U16),
            new Field("pwm_freq_lo_u16", Encoding.U16),
            new Field("mtr_check_mt_con_ms", Encoding.U16),
            new Field("mtr_start_min_val", Encoding.F32),
            new Field("mtr_angle_advance", Encoding.F32),
            new Field("err_max_pwr_f16", Encoding.Q15),
            new Field("bat_ovf_ms", Encoding.U16),
            new Field("bat_ovf_U_hi", Encoding.F32),
            new Field("bat_ovf_U_lo", Encoding.F32),
            new Field("bat_ovf_I_hi", Encoding.F32),
            new Field("bat_ovf_TMTR_hi", Encoding.F32),
            new Field("bat_ovf_TDEV_hi", Encoding.F32),
            new Field("bat_cutoff_U_f", Encoding.F32),
            new Field("bat_cutoff_spd_f16", Encoding.Q15),
            new Field("bat_cutoff_time_u16", Encoding.U16),
            new Field("brakes_standstil_val_f16", Encoding.Q15),
            new Field("brakes_on_thrtl_loss_fr16", Encoding.Q15),
            new Field("brakes_curve_i16", Encoding.I16),
            new Field("brakes_curve_norm", Encoding.F32),
            new Field("brakes_zero_val_f16", Encoding.Q15),
            new Field("brakes_rvs_initial_brake_fr16", Encoding.Q15),
            new Field("brakes_rvs_val_f16", Encoding.Q15),
            new Field("brakes_freq_hi_u16", Encoding.U16),
            new Field("brakes_freq_lo_u16", Encoding.U16),
            new Field("boost_start_10rpm_u16", Encoding.U16),
            new Field("boost_end_10rpm_u16", Encoding.U16),
            new Field("boost_timing_max_fr16", Encoding.Q15),
            new Field("boost_ctrl_by_thrtl_u8", Encoding.U8),
            new Field("boost_speed_u8", Encoding.U8),
            new Field("boost_start_thr_fr16", Encoding.Q15),
            new Field("boost_thr_time_u16", Encoding.U16),
            new Field("turbo_timing_fr16", Encoding.Q15),
            new Field("turbo_delay_ms_u16", Encoding.U16),
            new Field("turbo_act_method_u8", Encoding.U8),
            new Field("turbo_start_rpm_u16", Encoding.U16),
            new Field("turbo_eng_tim_per_100_ms_fr16", Encoding.Q15),
            new Field("turbo_diseng_tim_per_100_ms_fr16", Encoding.Q15),
            new Field("V3", Encoding.F32),
            new Field("KV", Encoding.F32),
            new Field("KI", Encoding.F32),
            new Field("VOffset", Encoding.F32),
            new Field("IOffset", Encoding.F32),
            new Field("RP0", Encoding.F32),
            new Field("B0", Encoding.U16),
            new Field("RP1", Encoding.F32),
            new Field("B1", Encoding.U16),
            new Field("IsCustomThrottleCurve", Encoding.U8),
            new Field("IsCustomBrakesCurve", Encoding.U8),
            new Field("tbl_fwd_curve_coef", Encoding.Curve),
            new Field("tbl_brk_curve_coef", Encoding.Curve),
        };

        /// <summary>
        /// Holds the bytes last given to FromBinary, so ToBinary can start from them. For a
        /// configuration built with the constructor it holds zeros, so the reserved tail is written
        /// as zeros.
        /// </summary>
        private byte[] _data = new byte[SizeOf];

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot make the call fail.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Every plain property setter shares this. The caller's member name arrives as
        /// propertyName, so the name raised is the property's own.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // This is object.Equals, so value types compare by value after boxing and two null
            // strings count as equal. An equal value returns before anything is raised.
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
            // This runs after the property notice, so a listener of that notice still sees
            // IsModified's previous value.
            IsModified = true;
        }

        private bool _isModified;

        /// <summary>
        ///     Gets whether a value changed since the configuration was read from or written to the
        ///     controller.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                // This raises PropertyChanged on every assignment, even of the value already held,
                // unlike the setters that go through Set.
                _isModified = value;
                OnPropertyChanged();
            }
        }

        private string _Description = "";
        public string Description { get { return _Description; } set { Set(ref _Description, value); } }

        private ushort _version;
        public ushort version { get { return _version; } set { Set(ref _version, value); } }

        private uint _SerialNumber;
        public uint SerialNumber { get { return _SerialNumber; } set { Set(ref _SerialNumber, value); } }

        private bool _thrtl_clr_on_loss_u8;
        /// <summary>
        /// Flags coded as U8 are bool for some properties but byte for others, such as
        /// thrtl_zero_before_rvs_u8. Read converts with Convert.ChangeType, so for a bool 0 becomes
        /// false and any other byte true; Write turns true back into 1.
        /// </summary>
        public bool thrtl_clr_on_loss_u8 { get { return _thrtl_clr_on_loss_u8; } set { Set(ref _thrtl_clr_on_loss_u8, value); } }

        private byte _thrtl_zero_before_rvs_u8;
        public byte thrtl_zero_before_rvs_u8 { get { return _thrtl_zero_before_rvs_u8; } set { Set(ref _thrtl_zero_before_rvs_u8, value); } }

        private bool _thrtl_stick_reverse_u8;
        public bool thrtl_stick_reverse_u8 { get { return _thrtl_stick_reverse_u8; } set { Set(ref _thrtl_stick_reverse_u8, value); } }

        private float _thrtl_rvs_max_val_fr16;
        public float thrtl_rvs_max_val_fr16 { get { return _thrtl_rvs_max_val_fr16; } set { Set(ref _thrtl_rvs_max_val_fr16, value); } }

        private float _thrtl_fwd_max_val_fr16;
        public float thrtl_fwd_max_val_fr16 { get { return _thrtl_fwd_max_val_fr16; } set { Set(ref _thrtl_fwd_max_val_fr16, value); } }

        private short _thrtl_fwd_curve_i16;
        public short thrtl_fwd_curve_i16 { get { return _thrtl_fwd_curve_i16; } set { Set(ref _thrtl_fwd_curve_i16, value); } }

        private float _thrtl_curve_norm;
        public float thrtl_curve_norm { get { return _thrtl_curve_norm; } set { Set(ref _thrtl_curve_norm, value); } }

        private ushort _motor_type;
        public ushort motor_type { get { return _motor_type; } set { Set(ref _motor_type, value); } }

        private byte _punch_start_rot_val_u8;
        public byte punch_start_rot_val_u8 { get { return _punch_start_rot_val_u8; } set { Set(ref _punch_start_rot_val_u8, value); } }

        private float _punch_rump_ppc_per_ms_1st_fr16;
        public float punch_rump_ppc_per_ms_1st_fr16 { get { return _punch_rump_ppc_per_ms_1st_fr16; } set { Set(ref _punch_rump_ppc_per_ms_1st_fr16, value); } }

        private float _punch_rump_ppc_per_ms_2nd_fr16;
        public float punch_rump_ppc_per_ms_2nd_fr16 { get { return _punch_rump_ppc_per_ms_2nd_fr16; } set { Set(ref _punch_rump_ppc_per_ms_2nd_fr16, value); } }

        private float _punch_rump_sw_point_fr16;
        public float punch_rump_sw_point_fr16 { get { return _punch_rump_sw_point_fr16; } set { Set(ref _punch_rump_sw_point_fr16, value); } }

        private float _punch_rump_rvs_ppc_per_ms_fr16;
        public float punch_rump_rvs_ppc_per_ms_fr16 { get { return _punch_rump_rvs_ppc_per_ms_fr16; } set { Set(ref _punch_rump_rvs_ppc_per_ms_fr16, value); } }

        private byte _pwm_mode;
        public byte pwm_mode { get { return _pwm_mode; } set { Set(ref _pwm_mode, value); } }

        private byte _fun_ctl;
        public byte fun_ctl { get { return _fun_ctl; } set { Set(ref _fun_ctl, value); } }

        private ushort _pwm_freq_hi_u16;
        public ushort pwm_freq_hi_u16 { get { return _pwm_freq_hi_u16; } set { Set(ref _pwm_freq_hi_u16, value); } }

        private ushort _pwm_freq_lo_u16;
        public ushort pwm_freq_lo_u16 { get { return _pwm_freq_lo_u16; } set { Set(ref _pwm_freq_lo_u16, value); } }

        private ushort _mtr_check_mt_con_ms;
        public ushort mtr_check_mt_con_ms { get { return _mtr_check_mt_con_ms; } set { Set(ref _mtr_check_mt_con_ms, value); } }

        private float _mtr_start_min_val;
        public float mtr_start_min_val { get { return _mtr_start_min_val; } set { Set(ref _mtr_start_min_val, value); } }

        private float _mtr_angle_advance;
        public float mtr_angle_advance { get { return _mtr_angle_advance; } set { Set(ref _mtr_angle_advance, value); } }

        private float _err_max_pwr_f16;
        public float err_max_pwr_f16 { get { return _err_max_pwr_f16; } set { Set(ref _err_max_pwr_f16, value); } }

        private ushort _bat_ovf_ms;
        public ushort bat_ovf_ms { get { return _bat_ovf_ms; } set { Set(ref _bat_ovf_ms, value); } }

        private float _bat_ovf_U_hi;
        public float bat_ovf_U_hi { get { return _bat_ovf_U_hi; } set { Set(ref _bat_ovf_U_hi, value); } }

        private float _bat_ovf_U_lo;
        public float bat_ovf_U_lo { get { return _bat_ovf_U_lo; } set { Set(ref _bat_ovf_U_lo, value); } }

        private float _bat_ovf_I_hi;
        public float bat_ovf_I_hi { get { return _bat_ovf_I_hi; } set { Set(ref _bat_ovf_I_hi, value); } }

        private float _bat_ovf_TMTR_hi;
        public float bat_ovf_TMTR_hi { get { return _bat_ovf_TMTR_hi; } set { Set(ref _bat_ovf_TMTR_hi, value); } }

        private float _bat_ovf_TDEV_hi;
        public float bat_ovf_TDEV_hi { get { return _bat_ovf_TDEV_hi; } set { Set(ref _bat_ovf_TDEV_hi, value); } }

        private float _bat_cutoff_U_f;
        public float bat_cutoff_U_f { get { return _bat_cutoff_U_f; } set { Set(ref _bat_cutoff_U_f, value); } }

        private float _bat_cutoff_spd_f16;
        public float bat_cutoff_spd_f16 { get { return _bat_cutoff_spd_f16; } set { Set(ref _bat_cutoff_spd_f16, value); } }

        private ushort _bat_cutoff_time_u16;
        public ushort bat_cutoff_time_u16 { get { return _bat_cutoff_time_u16; } set { Set(ref _bat_cutoff_time_u16, value); } }

        private float _brakes_standstil_val_f16;
        public float brakes_standstil_val_f16 { get { return _brakes_standstil_val_f16; } set { Set(ref _brakes_standstil_val_f16, value); } }

        private float _brakes_on_thrtl_loss_fr16;
        public float brakes_on_thrtl_loss_fr16 { get { return _brakes_on_thrtl_loss_fr16; } set { Set(ref _brakes_on_thrtl_loss_fr16, value); } }

        private short _brakes_curve_i16;
        public short brakes_curve_i16 { get { return _brakes_curve_i16; } set { Set(ref _brakes_curve_i16, value); } }

        private float _brakes_curve_norm;
        public float brakes_curve_norm { get { return _brakes_curve_norm; } set { Set(ref _brakes_curve_norm, value); } }

        private float _brakes_zero_val_f16;
        public float brakes_zero_val_f16 { get { return _brakes_zero_val_f16; } set { Set(ref _brakes_zero_val_f16, value); } }

        private float _brakes_rvs_initial_brake_fr16;
        public float brakes_rvs_initial_brake_fr16 { get { return _brakes_rvs_initial_brake_fr16; } set { Set(ref _brakes_rvs_initial_brake_fr16, value); } }

        private float _brakes_rvs_val_f16;
        public float brakes_rvs_val_f16 { get { return _brakes_rvs_val_f16; } set { Set(ref _brakes_rvs_val_f16, value); } }

        private ushort _brakes_freq_hi_u16;
        public ushort brakes_freq_hi_u16 { get { return _brakes_freq_hi_u16; } set { Set(ref _brakes_freq_hi_u16, value); } }

        private ushort _brakes_freq_lo_u16;
        public ushort brakes_freq_lo_u16 { get { return _brakes_freq_lo_u16; } set { Set(ref _brakes_freq_lo_u16, value); } }

        /// <summary>
        /// A property can be wider than its encoding. This uint lives in a 2-byte U16 slot, and
        /// Read's Convert.ChangeType widens the decoded ushort to uint.
        /// </summary>
        private uint _boost_start_10rpm_u16;
        public uint boost_start_10rpm_u16 { get { return _boost_start_10rpm_u16; } set { Set(ref _boost_start_10rpm_u16, value); } }

        private uint _boost_end_10rpm_u16;
        public uint boost_end_10rpm_u16 { get { return _boost_end_10rpm_u16; } set { Set(ref _boost_end_10rpm_u16, value); } }

        private float _boost_timing_max_fr16;
        public float boost_timing_max_fr16 { get { return _boost_timing_max_fr16; } set { Set(ref _boost_timing_max_fr16, value); } }

        private byte _boost_ctrl_by_thrtl_u8;
        public byte boost_ctrl_by_thrtl_u8 { get { return _boost_ctrl_by_thrtl_u8; } set { Set(ref _boost_ctrl_by_thrtl_u8, value); } }

        private byte _boost_speed_u8;
        public byte boost_speed_u8 { get { return _boost_speed_u8; } set { Set(ref _boost_speed_u8, value); } }

        private float _boost_start_thr_fr16;
        public float boost_start_thr_fr16 { get { return _boost_start_thr_fr16; } set { Set(ref _boost_start_thr_fr16, value); } }

        private ushort _boost_thr_time_u16;
        public ushort boost_thr_time_u16 { get { return _boost_thr_time_u16; } set { Set(ref _boost_thr_time_u16, value); } }

        private float _turbo_timing_fr16;
        public float turbo_timing_fr16 { get { return _turbo_timing_fr16; } set { Set(ref _turbo_timing_fr16, value); } }

        private ushort _turbo_delay_ms_u16;
        public ushort turbo_delay_ms_u16 { get { return _turbo_delay_ms_u16; } set { Set(ref _turbo_delay_ms_u16, value); } }

        private byte _turbo_act_method_u8;
        public byte turbo_act_method_u8 { get { return _turbo_act_method_u8; } set { Set(ref _turbo_act_method_u8, value); } }

        /// <summary>
        /// Likewise, this int is held in a 2-byte U16 slot.
        /// </summary>
        private int _turbo_start_rpm_u16;
        public int turbo_start_rpm_u16 { get { return _turbo_start_rpm_u16; } set { Set(ref _turbo_start_rpm_u16, value); } }

        private float _turbo_eng_tim_per_100_ms_fr16;
        public float turbo_eng_tim_per_100_ms_fr16 { get { return _turbo_eng_tim_per_100_ms_fr16; } set { Set(ref _turbo_eng_tim_per_100_ms_fr16, value); } }

        private float _turbo_diseng_tim_per_100_ms_fr16;
        public float turbo_diseng_tim_per_100_ms_fr16 { get { return _turbo_diseng_tim_per_100_ms_fr16; } set { Set(ref _turbo_diseng_tim_per_100_ms_fr16, value); } }

        private float _V3;
        public float V3 { get { return _V3; } set { Set(ref _V3, value); } }

        private float _KV;
        public float KV { get { return _KV; } set { Set(ref _KV, value); } }

        private float _KI;
        public float KI { get { return _KI; } set { Set(ref _KI, value); } }

        private float _VOffset;
        public float VOffset { get { return _VOffset; } set { Set(ref _VOffset, value); } }

        private float _IOffset;
        public float IOffset { get { return _IOffset; } set { Set(ref _IOffset, value); } }

        private float _RP0;
        public float RP0 { get { return _RP0; } set { Set(ref _RP0, value); } }

        private ushort _B0;
        public ushort B0 { get { return _B0; } set { Set(ref _B0, value); } }

        private float _RP1;
        public float RP1 { get { return _RP1; } set { Set(ref _RP1, value); } }

        private ushort _B1;
        public ushort B1 { get { return _B1; } set { Set(ref _B1, value); } }

        private bool _IsCustomThrottleCurve;
        public bool IsCustomThrottleCurve { get { return _IsCustomThrottleCurve; } set { Set(ref _IsCustomThrottleCurve, value); } }

        private bool _IsCustomBrakesCurve;
        public bool IsCustomBrakesCurve { get { return _IsCustomBrakesCurve; } set { Set(ref _IsCustomBrakesCurve, value); } }

        /// <summary>
        /// The curve is created here so a configuration made by the constructor has curves to
        /// watch; FromBinary replaces both through their setters.
        /// </summary>
        private Curve _tbl_fwd_curve_coef = new Curve();
        public Curve tbl_fwd_curve_coef { get { return _tbl_fwd_curve_coef; } set { SetCurve(ref _tbl_fwd_curve_coef, value); } }

        private Curve _tbl_brk_curve_coef = new Curve();
        public Curve tbl_brk_curve_coef { get { return _tbl_brk_curve_coef; } set { SetCurve(ref _tbl_brk_curve_coef, value); } }

        /// <summary>
        /// Subscribes to the initial curves. SetCurve moves the subscription whenever a curve is
        /// replaced, so the curve each property currently holds is the one watched.
        /// </summary>
        public Configuration()
        {
            _tbl_fwd_curve_coef.Changed += OnFwdCurveChanged;
            _tbl_brk_curve_coef.Changed += OnBrkCurveChanged;
        }

        /// <summary>
        /// Editing a point inside the forward curve leaves the property's reference unchanged, so
        /// Set would see no change. This handler therefore raises the notice and sets the modified
        /// mark itself.
        /// </summary>
        private void OnFwdCurveChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(tbl_fwd_curve_coef));
            IsModified = true;
        }

        private void OnBrkCurveChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(tbl_brk_curve_coef));
            IsModified = true;
        }

        /// <summary>
        /// The value must not be null, because its Changed event is subscribed before Set compares
        /// anything.
        /// </summary>
        private void SetCurve(ref Curve field, Curve value, [CallerMemberName] string propertyName = null)
        {
            // Any property name other than tbl_fwd_curve_coef selects the brake handler, so this
            // method fits only the two curve setters.
            EventHandler handler = propertyName == nameof(tbl_fwd_curve_coef) ? (EventHandler)OnFwdCurveChanged : OnBrkCurveChanged;
            // Unsubscribing the old curve first stops edits to a curve no longer held from marking
            // this configuration modified. When the same instance is set again, the -= and +=
            // leave one subscription, and Set then raises nothing.
            field.Changed -= handler;
            value.Changed += handler;
            Set(ref field, value, propertyName);
        }

        /// <summary>
        ///     Reads a configuration from the block as the controller holds it.
        /// </summary>
        public static Configuration FromBinary(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            // Only a block of exactly SizeOf bytes is accepted, so every offset computed from
            // Layout, up to 591, stays inside the array.
            if (data.Length != SizeOf)
                throw new ArgumentException("Not a valid length of the data.");

            // The clone keeps this configuration apart from the caller's array and preserves the
            // reserved tail for ToBinary.
            var result = new Configuration { _data = (byte[])data.Clone() };
            int offset = 0;
            foreach (var field in Layout)
            {
                // GetProperty finds the public property with this exact name. A Layout name with
                // no such property gives null, and the next line then throws.
                var property = typeof(Configuration).GetProperty(field.Name);
                // Assigning through the setter runs Set or SetCurve. Each value that differs from
                // the default therefore raises PropertyChanged and sets IsModified during the
                // load. For the curves this also moves the Changed subscription from the
                // constructor's curves to the decoded ones.
                property.SetValue(result, Read(field.Encoding, data, offset, property.PropertyType));
                // Offsets add up in Layout order. For example, Description is at 0, version at 32,
                // SerialNumber at 34 and the first flag at 38.
                offset += field.Size;
            }

            // Clears the marks the setters left while decoding, so a freshly read configuration
            // counts as unmodified; this also raises PropertyChanged for IsModified.
            result.IsModified = false;
            return result;
        }

        /// <summary>
        ///     Writes the configuration as the block of exactly <see cref="SizeOf"/> bytes.
        /// </summary>
        public byte[] ToBinary()
        {
            // Working on a copy leaves _data as it was read, so ToBinary can be called any number
            // of times. Bytes that no field covers come from the last read.
            var data = (byte[])_data.Clone();
            int offset = 0;
            foreach (var field in Layout)
            {
                // Values are taken through the public getters in Layout order, at the same offsets
                // FromBinary used.
                Write(field.Encoding, typeof(Configuration).GetProperty(field.Name).GetValue(this), data, offset);
                offset += field.Size;
            }

            return data;
        }

        /// <summary>
        /// type is the target property's type, used only by the integer encodings. Text, Curve, Q15
        /// and F32 return string, Curve and float regardless of it, so the property must accept
        /// those.
        /// </summary>
        private static object Read(Encoding encoding, byte[] data, int offset, Type type)
        {
            switch (encoding)
            {
                case Encoding.Text:
                    // Reads all 32 bytes and drops only trailing zero bytes. A 32-character name
                    // with no padding is therefore read whole, while a short name loses its zero
                    // padding.
                    return System.Text.Encoding.ASCII.GetString(data, offset, TextSize).TrimEnd('\0');
                case Encoding.Curve:
                    var curve = new Curve();
                    // Each point is stored as a count of hundredths, so a stored 1000 is read as
                    // 10.0 and a stored 0 as 0.0.
                    curve.SetSource(Enumerable.Range(0, CurvePoints).Select(i => BitConverter.ToUInt16(data, offset + i * 2) / 100f).ToArray());
                    return curve;
                case Encoding.Q15:
                    // Both directions of the Q15 coding go through MathHelper: Fraction2Float here
                    // and Float2Fraction in Write.
                    return MathHelper.Fraction2Float(BitConverter.ToInt16(data, offset));
                case Encoding.F32:
                    return BitConverter.ToSingle(data, offset);
                case Encoding.U8:
                    // Convert.ChangeType turns the byte into the property's type: byte, bool (any
                    // nonzero byte is true) or a wider integer.
                    return Convert.ChangeType(data[offset], type);
                case Encoding.I16:
                    return Convert.ChangeType(BitConverter.ToInt16(data, offset), type);
                case Encoding.U16:
                    return Convert.ChangeType(BitConverter.ToUInt16(data, offset), type);
                default:
                    // The default case is U32, the only encoding not handled above.
                    return Convert.ChangeType(BitConverter.ToUInt32(data, offset), type);
            }
        }

        /// <summary>
        /// Encodes one value and copies its bytes into data at offset. Each case yields the field's
        /// Size in bytes, except a curve holding a number of points other than 101.
        /// </summary>
        private static void Write(Encoding encoding, object value, byte[] data, int offset)
        {
            byte[] bytes;
            switch (encoding)
            {
                case Encoding.Text:
                    bytes = new byte[TextSize];
                    // ASCII encoding turns characters outside ASCII into '?', and text longer than
                    // 32 bytes is cut. The zeros of the new array pad shorter text, and a null
                    // description is written as 32 zero bytes.
                    System.Text.Encoding.ASCII.GetBytes((string)value ?? "").Take(TextSize).ToArray().CopyTo(bytes, 0);
                    break;
                case Encoding.Curve:
                    // Points are multiplied by 100 and rounded: 10.004 gives 1000.4, stored as
                    // 1000, and halves go to the even count, so 0.125 gives 12. A curve with fewer
                    // than 101 points leaves the rest of its 202-byte slot as it was in the copy
                    // of _data; extra points are dropped by Take.
                    bytes = ((Curve)value).Take(CurvePoints).SelectMany(v => BitConverter.GetBytes((ushort)Math.Round(v * 100))).ToArray();
                    break;
                case Encoding.Q15:
                    // The float from the property goes through MathHelper.Float2Fraction, the
                    // counterpart of Fraction2Float in Read.
                    bytes = BitConverter.GetBytes(MathHelper.Float2Fraction((float)value));
                    break;
                case Encoding.F32:
                    bytes = BitConverter.GetBytes((float)value);
                    break;
                case Encoding.U8:
                    // Convert.ToInt64 accepts each property type used here, including bool (true
                    // becomes 1), before the cast down to the field's width.
                    bytes = new[] { (byte)Convert.ToInt64(value) };
                    break;
                case Encoding.I16:
                    bytes = BitConverter.GetBytes((short)Convert.ToInt64(value));
                    break;
                case Encoding.U16:
                    bytes = BitConverter.GetBytes((ushort)Convert.ToInt64(value));
                    break;
                default:
                    // As in Read, the default case is U32, stored as 4 bytes.
                    bytes = BitConverter.GetBytes((uint)Convert.ToInt64(value));
                    break;
            }

            // data is the copy of the whole block, long enough for any field, since Layout ends at
            // byte 591 of 598.
            bytes.CopyTo(data, offset);
        }
    }
}
