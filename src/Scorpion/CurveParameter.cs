/*
 * Keeps a Curve parameter as a float list in a Value child element. Loading reads that element's
 * text as floats, pads the list with zeros up to the size given at construction, and passes the
 * array to the Curve. Saving writes the Curve's array back into a new Value element.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Scorpion
{
	public class CurveParameter : Parameter<Curve>
	{
		private readonly int _size;

		public CurveParameter(ConfigurationDescriptor owner, string propertyName, Func<Curve> getValue, Action<Curve> setValue, Func<bool> checkAvailability, int size) :
			base(owner,propertyName,getValue,setValue,checkAvailability,new Curve())
		{
			_size = size;
		}

		/// <exception cref="System.ArgumentNullException"><paramref name="navigator"/> is <see langword="null"/>.</exception>
		public override void LoadValue(XPathNavigator navigator) {
			if (navigator == null) throw new ArgumentNullException("navigator");

			if (navigator.MoveToChild("Value", string.Empty)) {
				var list = ((float[])navigator.ValueAs(typeof(float[]))).ToList();

				// Only short lists are padded. With a size of 5, a stored list of 3 floats gains
				// two 0 entries, and a list of 7 is kept whole.
				if (list.Count < _size) {
					list.AddRange(new float[_size - list.Count]);
				}

				Value.SetSource(list.ToArray());
				
				// Returns to the parameter element so the caller's navigator position is
				// unchanged.
				navigator.MoveToParent();
			}
		}

		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <see langword="null"/>.</exception>
		public override void SaveValue(XmlWriter writer) {
			if (writer == null) throw new ArgumentNullException("writer");

			writer.WriteStartElement(string.Empty, "Value", string.Empty);
			writer.WriteValue(Value.ToArray());
			writer.WriteEndElement();
		}
	}
}
