/*
 * Limits a comparable parameter to a list of named allowed values read from metadata, and shows
 * the current choice as SelectedValue. SelectedValue finds the entry marked active, and setting it
 * copies that entry's value into Value. Each Value change also raises a SelectedValue change, so
 * anything bound to either one is refreshed. The list is saved as a Values element holding Value
 * entries with Name and Value children, and enums are stored by name.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Scorpion
{
    public class ParameterWithValues<T> : Parameter<T> where T : IComparable
	{
		public ParameterWithValues(ConfigurationDescriptor owner, string propertyName, Func<T> getValue, Action<T> setValue, Func<bool> checkAvailability)
			: base(owner, propertyName, getValue, setValue, checkAvailability, default(T))
		{
			Values = new System.Collections.ObjectModel.Collection<NamedValue<T>>();
		}

		/// <summary>
		/// The setter is private, so the list can be changed but never replaced. Loading appends to
		/// it.
		/// </summary>
		public System.Collections.ObjectModel.Collection<NamedValue<T>> Values{ get; private set;}

		public NamedValue<T> SelectedValue
		{
			// Returns the first entry whose IsActive is true, or null if none is.
			get => Values.FirstOrDefault(v => v.IsActive);
            set
            {
                // An entry that is not in the list does not change Value. The change notice makes
                // bindings read SelectedValue again, so they go back to the active entry.
                if(Values.Contains(value))
                {
                    this.Value = value.Value;
                }
                else
                {
                    OnPropertyChanged("SelectedValue");
                }
            }
		}

        protected override void OnPropertyChanged(string propertyName)
        {
            // A change to Value can change which entry is active, so SelectedValue is announced
            // before Value itself.
            if(propertyName == "Value")
            {
                base.OnPropertyChanged("SelectedValue");
            }
            base.OnPropertyChanged(propertyName);
        }

        public override void LoadMetaData(XPathNavigator navigator)
		{
			if (navigator == null) throw new ArgumentNullException("navigator");

			base.LoadMetaData(navigator);

			
			if(navigator.MoveToChild("Values",string.Empty))
			{
				if(navigator.MoveToChild("Value",string.Empty))
				{
					// An entry lacking a Name or Value child is still added to the list.
					do
					{
						var val = new NamedValue<T>(this);

						if(navigator.MoveToChild("Name",string.Empty))
						{
							val.Name = navigator.Value;
							navigator.MoveToParent();
						}

						if(navigator.MoveToChild("Value",string.Empty))
						{
							if (typeof(T).IsEnum) {
								val.Value = (T)Enum.Parse(typeof(T), navigator.Value);
							} else {
								val.Value = (T)navigator.ValueAs(typeof(T));
							}
							navigator.MoveToParent();
						}

						Values.Add(val);
					}while(navigator.MoveToNext());

					navigator.MoveToParent();
				}

				navigator.MoveToParent();
			}
		}


		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <see langword="null"/>.</exception>
		public override void SaveMetaData(XmlWriter writer) {
			if (writer == null) throw new ArgumentNullException("writer");

			base.SaveMetaData(writer);

			writer.WriteWhitespace("\r\n\t\t");
			writer.WriteStartElement(string.Empty, "Values", string.Empty);
			foreach (var val in Values) {
				writer.WriteWhitespace("\r\n\t\t\t");
				writer.WriteStartElement(string.Empty, "Value", string.Empty);

				writer.WriteWhitespace("\r\n\t\t\t\t");
				writer.WriteStartElement(string.Empty, "Name", string.Empty);
				writer.WriteValue(val.Name);
				writer.WriteEndElement();

				writer.WriteWhitespace("\r\n\t\t\t\t");
				writer.WriteStartElement(string.Empty, "Value", string.Empty);
				if (typeof(T).IsEnum) {
					// ToString gives the member name that Enum.Parse reads back in LoadMetaData.
					writer.WriteValue(val.Value.ToString());
				} else {
					writer.WriteValue(val.Value);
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
