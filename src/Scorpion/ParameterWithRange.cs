/*
 * Adds optional lower and upper bounds to a comparable parameter and stores them with its
 * metadata. The Value setter checks each new value against the bounds that are enabled and drops
 * it if it falls outside them. Loading and saving go through virtual range methods, so a derived
 * class can change how bounds are stored while the base metadata is still handled first. The
 * bounds check returns both the nearest allowed value and whether the original fit, so callers can
 * clamp instead of drop.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace Scorpion {
    public class ParameterWithRange<T> : Parameter<T> where T : IComparable {
        public ParameterWithRange(ConfigurationDescriptor owner, string propertyName, Func<T> getValue, Action<T> setValue, Func<bool> checkAvailability)
            : base(owner, propertyName, getValue, setValue, checkAvailability, default(T)) {
            // Both flags start off, so no bounds apply until metadata turns them on.
            IsMinimum = IsMaximum = false;
        }

        public T Minimum { get; set; }
        public virtual T Maximum { get; set; }
        public bool IsMinimum { get; set; }
        public bool IsMaximum { get; set; }

        public override T Value {
            get => base.Value;
            set {
                // An out-of-range value is ignored, not clamped. With IsMaximum set and Maximum
                // 10, assigning 12 gives (10, false), so the old value stays and base.Value is not
                // called.
                if (!ValueInBoundaries(value, Minimum, Maximum).originIsInBoundaries)
                    return;
                base.Value = value;
            }
        }

        protected virtual ValueInBoundariesRes ValueInBoundaries(T value, T min, T max) {
            // The lower bound is checked first, so a value below an enabled Minimum reports
            // Minimum even if Maximum is also enabled. A disabled bound is never compared.
            if (IsMinimum && (value.CompareTo(min) < 0))
                return new ValueInBoundariesRes(min, false);
            if (IsMaximum && (value.CompareTo(max) > 0))
                return new ValueInBoundariesRes(max, false);

            return new ValueInBoundariesRes(value, true);
        }

        /// <summary>
        /// A pair of the value to use (the input, or the bound it crossed) and whether the input
        /// already lay within the bounds.
        /// </summary>
        protected class ValueInBoundariesRes : Tuple<T, bool> {
            public ValueInBoundariesRes(T one, bool two) : base(one, two) {}
            public T Value {
                get { return Item1; }
            }

            public bool originIsInBoundaries {
                get { return Item2; }
            }
        }
        public override void LoadMetaData(XPathNavigator navigator) {
            if (navigator == null) throw new ArgumentNullException("navigator");

            base.LoadMetaData(navigator);
            // Base metadata comes first, then the virtual range step, which TimingParameter
            // replaces to read its extra maxima.
            LoadRangeMetaData(navigator);
        }

        protected virtual void LoadRangeMetaData(XPathNavigator navigator) {
            // Enum bounds are read by name or number, since ValueAs cannot convert to an enum.
            if (navigator.MoveToChild("Minimum", string.Empty)) {
                Minimum = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), navigator.Value) : (T)navigator.ValueAs(typeof(T));
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("Maximum", string.Empty)) {
                Maximum = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), navigator.Value) : (T)navigator.ValueAs(typeof(T));
                navigator.MoveToParent();
            }

            // A missing flag element leaves the flag as it was, which is false after construction.
            if (navigator.MoveToChild("IsMinimum", string.Empty)) {
                IsMinimum = navigator.ValueAsBoolean;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("IsMaximum", string.Empty)) {
                IsMaximum = navigator.ValueAsBoolean;
                navigator.MoveToParent();
            }
        }



        public override void SaveMetaData(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");

            base.SaveMetaData(writer);
            SaveRangeMetaData(writer);
        }
        /// <summary>
        /// All four elements are written even when the flags are off, so the stored bounds survive
        /// a load and save cycle.
        /// </summary>
        protected virtual void SaveRangeMetaData(XmlWriter writer) {
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "Minimum", string.Empty);
            writer.WriteValue(Minimum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "Maximum", string.Empty);
            writer.WriteValue(Maximum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "IsMinimum", string.Empty);
            writer.WriteValue(IsMinimum);
            writer.WriteEndElement();

            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "IsMaximum", string.Empty);
            writer.WriteValue(IsMaximum);
            writer.WriteEndElement();
        }

    }
}
