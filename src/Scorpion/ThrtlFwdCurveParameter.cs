/*
 * Shifts a 16-bit throttle curve value by 16 each time the owner's modify motor-type flag changes:
 * up when the flag turns on, down when it turns off.
 */
using System;

namespace Scorpion {
    public class ThrtlFwdCurveParameter : ParameterWithPresetsAndRange<Int16> {
        private const Int16 adjustAmount = 16;
        public ThrtlFwdCurveParameter(ConfigurationDescriptor owner, string propertyName, Func<Int16> getValue, Action<Int16> setValue, Func<bool> checkAvailability) :
            base(owner, propertyName, getValue, setValue, checkAvailability) {
            // The handler is detached before a configuration change and reattached afterwards, so
            // motor-type changes that happen while a configuration is applied do not shift the
            // value.
            Owner.ConfigurationChangedBefore += (sender, args) => {
                    Owner.motor_type_is_modify.PropertyChanged -= OnMotorTypeChanged;
            };
            Owner.ConfigurationChangedAfter += (sender, args) => {
                    Owner.motor_type_is_modify.PropertyChanged += OnMotorTypeChanged;
            };
        }

        private void OnMotorTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args) {
            if (args.PropertyName == "Value") {
                if (Owner.motor_type_is_modify.Value) {
                    // The sum goes through the range setter, so 100 becomes 116, and a result past
                    // an enabled bound is dropped.
                    Value = (Int16)(Value + adjustAmount);
                } else {
                    Value = (Int16)(Value - adjustAmount);
                }
            }
        }
    }
}
