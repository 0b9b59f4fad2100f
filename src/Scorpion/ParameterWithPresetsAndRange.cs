/*
 * Adds a list of named preset values to a range-limited parameter and round-trips that list
 * through the metadata XML. Loading and saving first let the range class handle Minimum, Maximum
 * and their flags, then handle a PresetValues element holding one PresetValue per preset, each
 * with a Name and a Value. Enum values are stored by name, and other types go through the XML
 * typed-value conversion. Every MoveToChild is paired with a MoveToParent, so the navigator ends
 * on the element it started on.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.XPath;

namespace Scorpion {
    public class ParameterWithPresetsAndRange<T> : ParameterWithRange<T> where T : IComparable {
        public ParameterWithPresetsAndRange(ConfigurationDescriptor owner, string propertyName, Func<T> getValue, Action<T> setValue, Func<bool> checkAvailability)
            : base(owner, propertyName, getValue, setValue, checkAvailability) {
            // The setter is public, so callers may swap in another collection, and loading appends
            // to whatever collection is current.
            PresetValues = new Collection<NamedValue<T>>();
        }

        public Collection<NamedValue<T>> PresetValues {
            get; set;
        }

        public override void LoadMetaData(XPathNavigator navigator) {
            if (navigator == null) throw new ArgumentNullException("navigator");

            // The range bounds are read before the presets, and the navigator is back on the
            // parameter element when control returns here.
            base.LoadMetaData(navigator);

            if (navigator.MoveToChild("PresetValues", string.Empty)) {
                if (navigator.MoveToChild("PresetValue", string.Empty)) {
                    // The loop moves on to the next PresetValue sibling only, so comments and other
                    // nodes among the presets are passed over.
                    do {
                        // A preset is added even if its Name or Value child is missing, and it
                        // keeps whatever the NamedValue constructor set.
                        var preset = new NamedValue<T>(this);

                        if (navigator.MoveToChild("Name", string.Empty)) {
                            preset.Name = navigator.Value;
                            navigator.MoveToParent();
                        }

                        if (navigator.MoveToChild("Value", string.Empty)) {
                            if (typeof(T).IsEnum) {
                                // Enum.Parse accepts the member name that SaveMetaData writes, and
                                // also a numeric string.
                                preset.Value = (T)Enum.Parse(typeof(T), navigator.Value);
                            }
                            else {
                                preset.Value = (T)navigator.ValueAs(typeof(T));
                            }
                            navigator.MoveToParent();
                        }

                        PresetValues.Add(preset);
                    } while (navigator.MoveToNext("PresetValue", string.Empty));

                    // Returns from the last PresetValue to PresetValues, then the outer
                    // MoveToParent returns to the parameter element.
                    navigator.MoveToParent();
                }

                navigator.MoveToParent();
            }
        }


        /// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <see langword="null"/>.</exception>
        public override void SaveMetaData(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");

            base.SaveMetaData(writer);

            // The tabs and line breaks only lay out the file, one level deeper per nesting;
            // readers ignore them.
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "PresetValues", string.Empty);
            // An empty collection still writes an empty PresetValues element, which loads back as
            // no presets.
            foreach (var preset in PresetValues) {
                writer.WriteWhitespace("\r\n\t\t\t");
                writer.WriteStartElement(string.Empty, "PresetValue", string.Empty);

                writer.WriteWhitespace("\r\n\t\t\t\t");
                writer.WriteStartElement(string.Empty, "Name", string.Empty);
                writer.WriteValue(preset.Name);
                writer.WriteEndElement();

                writer.WriteWhitespace("\r\n\t\t\t\t");
                writer.WriteStartElement(string.Empty, "Value", string.Empty);
                if (typeof(T).IsEnum) {
                    // ToString gives the member name, which the Enum.Parse call in LoadMetaData
                    // reads back.
                    writer.WriteValue(preset.Value.ToString());
                }
                else {
                    writer.WriteValue(preset.Value);
                }
                writer.WriteEndElement();

                writer.WriteWhitespace("\r\n\t\t\t");
                writer.WriteEndElement();
            }
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteEndElement();
        }
    }
}
