/*
 * Gives a range-limited parameter with presets two upper bounds, one for stock motors and one for
 * modify motors, picked by the owner's motor-type flag. Each Value assignment also records the
 * value clamped to each class's maximum. When the motor type changes, the active bound is
 * switched, the value remembered for the new type is restored, and the result is clamped to the
 * current range. The metadata keeps the stock bound in the plain Maximum and IsMaximum elements
 * and adds separate modify-class elements.
 */
using System;
using System.Xml;

namespace Scorpion {
    public class TimingParameter<T> : ParameterWithPresetsAndRange<T> where T : IComparable {
        public TimingParameter(ConfigurationDescriptor owner, string propertyName, Func<T> getValue, Action<T> setValue, Func<bool> checkAvailability)
            : base(owner, propertyName, getValue, setValue, checkAvailability) {
            IsModifyClassMaximum = false;

            // The order matters here. The bound for the new motor type is set first, then the
            // remembered value is restored, and only then is that value clamped to the bound that
            // now applies.
            Owner.motor_type_is_modify.PropertyChanged += (sender, args) => {
                if (args.PropertyName == "Value") {
                    updateCurrentBoundary();
                    updateValueAccordingToMotorType();
                    var correctedValue = ValueInBoundaries(Value, Minimum, Maximum);
                    if (!correctedValue.originIsInBoundaries) {
                        setValueWithoutUpdateOfPreviousValues(correctedValue.Value);
                    }
                }
            };

            // Before a configuration change, both remembered values are set to the current value,
            // so the next motor-type switch starts from it.
            Owner.BeforeConfigurationChangedEventFired += (sender,args) => {
                    PreviousModifyValue = Value;
                    PreviousStockValue = Value;
            };
        }

        /// <summary>
        /// Raises a change notice so bindings see the bound switch when the motor type changes.
        /// </summary>
        public override T Maximum { get => base.Maximum; set { base.Maximum = value; OnPropertyChanged("Maximum"); } }
        public T StockClassMaximum { get; set; }
        public T ModifyClassMaximum { get; set; }
        public bool IsStockClassMaximum { get; set; }
        public bool IsModifyClassMaximum { get; set; }

        public T PreviousModifyValue { get; set; }
        public T PreviousStockValue { get; set; }

        /// <summary>
        /// Both remembered values are clamped only when IsMaximum is set. With StockClassMaximum
        /// 20, ModifyClassMaximum 30 and IsMaximum on, assigning 25 stores 25 for modify and 20 for
        /// stock. base.Value may still drop 25 if the current Maximum is 20.
        /// </summary>
        public override T Value {
            get => base.Value;
            set {
                PreviousModifyValue = ValueInBoundaries(value, Minimum, ModifyClassMaximum).Value;
                PreviousStockValue = ValueInBoundaries(value, Minimum, StockClassMaximum).Value;
                base.Value = value;
            }
        }

        /// <summary>
        /// Skips the remembered-value update so that restoring or clamping does not overwrite the
        /// values kept for each motor type.
        /// </summary>
        protected void setValueWithoutUpdateOfPreviousValues(T value) {
            base.Value = value;
        }

        /// <summary>
        /// If the current type's flag is off, Maximum and IsMaximum keep their previous values.
        /// </summary>
        protected void updateCurrentBoundary() {
            if (Owner.motor_type_is_modify.Value) {
                if (IsModifyClassMaximum) {
                    IsMaximum = true;
                    Maximum = ModifyClassMaximum;
                }
            } else
                if (IsStockClassMaximum) {
                IsMaximum = true;
                Maximum = StockClassMaximum;
            }

        }
        protected void updateValueAccordingToMotorType() {
            if (Owner.motor_type_is_modify.Value) {
                // Passes through the range setter, so a remembered value outside the current
                // bounds is dropped here and handled by the clamp that follows in the motor-type
                // handler.
                setValueWithoutUpdateOfPreviousValues(PreviousModifyValue);
            } else {
                setValueWithoutUpdateOfPreviousValues(PreviousStockValue);
            }
        }

        /// <summary>
        /// The Maximum and IsMaximum elements are read into the stock-class fields. Unlike the base
        /// reader, enum values are not parsed by name here.
        /// </summary>
        protected override void LoadRangeMetaData(System.Xml.XPath.XPathNavigator navigator) {
            if (navigator.MoveToChild("Minimum", string.Empty)) {
                Minimum = (T)navigator.ValueAs(typeof(T));
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("Maximum", string.Empty)) {
                StockClassMaximum = (T)navigator.ValueAs(typeof(T));
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("IsMinimum", string.Empty)) {
                IsMinimum = navigator.ValueAsBoolean;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("IsMaximum", string.Empty)) {
                IsStockClassMaximum = navigator.ValueAsBoolean;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("ModifyClassMaximum", string.Empty)) {
                ModifyClassMaximum = (T)navigator.ValueAs(typeof(T));
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("IsModifyClassMaximum", string.Empty)) {
                IsModifyClassMaximum = navigator.ValueAsBoolean;
                navigator.MoveToParent();
            }

            // Applies the bound for the current motor type as soon as the metadata is read.
            updateCurrentBoundary();

        }

        protected override void SaveRangeMetaData(System.Xml.XmlWriter writer) {
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "Minimum", string.Empty);
            writer.WriteValue(Minimum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "Maximum", string.Empty);
            // The stock bound goes into Maximum, so the file keeps the base class's element names
            // and the modify bound sits in its own elements.
            writer.WriteValue(StockClassMaximum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "IsMinimum", string.Empty);
            writer.WriteValue(IsMinimum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "IsMaximum", string.Empty);
            writer.WriteValue(IsStockClassMaximum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "ModifyClassMaximum", string.Empty);
            writer.WriteValue(ModifyClassMaximum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "IsModifyClassMaximum", string.Empty);
            writer.WriteValue(IsModifyClassMaximum);
            writer.WriteEndElement();
        }
    }
}
