namespace Scorpion
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Globalization;
    using global::System.Reflection;
    using global::System.Xml.XPath;

    /// <summary>
    /// Класс описывает конфигурационный параметр (номер, имя, описание, единица измерения, видимость, только для чтения).
    /// Класс содержит методы загрузки и сохранения метаданных и значения параметра в XML.
    /// </summary>
    /// <typeparam name="T">Тип хранимой величины</typeparam>
    public class Parameter<T> : INotifyPropertyChanged
    {

        #region Constructors

        /// <summary>
        /// Owner, getValue and setValue must be non-null and propertyName non-empty.
        /// checkAvailability is called on every read and write of Value. The parameter starts
        /// unmodified, with Value equal to defaultValue while the configuration is unavailable.
        /// </summary>
        public Parameter(ConfigurationDescriptor owner, string propertyName, Func<T> getValue, Action<T> setValue, Func<bool> checkAvailability, T defaultValue = default(T))
        {
            // Проверяем получаемые параметры.
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            if (getValue == null)
            {
                throw new ArgumentNullException("getValue");
            }

            if (setValue == null)
            {
                throw new ArgumentNullException("setValue");
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            // Устанавливаем свойства.
            this.Owner = owner;
            this.PropertyName = propertyName;
            this.Name = propertyName;
            this.Description = string.Empty;
            this.Unit = string.Empty;
            // Number, Name, Description, Unit, Visible and ReadOnly keep these values until
            // LoadMetaData finds the matching element.
            this.Number = "0Z";
            this.Visible = true;
            this.ReadOnly = false;
            this.DefaultValue = defaultValue;
            this._value = this.DefaultValue;
            this._getValue = getValue;
            this._setValue = setValue;
            this._checkAvailability = checkAvailability;

            // Устанавливаем значение, что параметр не изменен.
            this._isModified = false;

            // Подписываем методы на событие изменения конфигурации.
            this.Owner.ConfigurationChanged += (sender, args) =>
                {
                    // After the configuration changes, listeners re-read Value through the new
                    // configuration and this parameter counts as unmodified again.
                    this.OnPropertyChanged("Value");
                    this.OnPropertyChanged("FormattedValue");
                    this.IsModified = false;
                };

            this.Owner.ParameterValueChanged += (sender, args) =>
            {
                // The configuration reports changes by property name, so only notifications for
                // this parameter's PropertyName refresh its bindings.
                if (args.PropertyName == this.PropertyName)
                {
                    this.OnPropertyChanged("Value");
                    this.OnPropertyChanged("FormattedValue");
                }

                if (args.PropertyName == "IsModified")
                {
                    // Once the configuration as a whole reports no unsaved changes, the local flag
                    // is cleared to match; this handler never sets it.
                    if (this.IsModified && !this.Owner.Configuration.IsModified)
                    {
                        this.IsModified = false;
                    }
                }
            };

            // Получаем методы
            Type type = typeof(T);
            // Finds a public ToString(string) overload on T, such as the one on int or double.
            // bool has none, so FormattedValue falls back to plain ToString for it.
            this._formatValueMethod = type.GetMethod("ToString", new[] { typeof(string) });
        } 
        #endregion

        #region Events

        /// <summary>
        /// Свойство, с помощью которого, мы узнаем, что значение изменилось. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает событие PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Свойство, возвращающее дескриптор конфигурации.
        /// </summary>
        public ConfigurationDescriptor Owner
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее имя свойства, которое определено типом конфигурации.
        /// </summary>
        public string PropertyName
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее имя конфигурационного параметра.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее описание конфигурационного параметра.
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее значение, равное true, если описание конфигурационного параметра задано.
        /// </summary>
        public bool IsDescription
        {
            get
            {
                return !string.IsNullOrEmpty(this.Description);
            }
        }

        /// <summary>
        /// Свойство, возвращающее единицу измерения конфигурационного параметра.
        /// </summary>
        public string Unit
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее порядковый номер конфигурационного параметра.
        /// </summary>
        public string Number
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее значение результат того, будет ли показан конфигурационный параметр.
        /// </summary>
        public bool Visible
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее значение результат того, является ли конфигурационный параметр только для чтения.
        /// </summary>
        public bool ReadOnly
        {
            get;
            private set;
        }

        /// <summary>
        /// Свойство, возвращающее или задающее значение конфигурационного параметра по умолчанию.
        /// </summary>
        public T DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// Поле, хранящее значение, когда конфигурация недоступна
        /// </summary>
        private T _value;

        /// <summary>
        /// Свойство, возвращающее или задающее текущее значение конфигурационного параметра.
        /// </summary>
        public virtual T Value
        {
            get
            {
                // While the configuration is unavailable, reads and writes go to the local field,
                // which starts at DefaultValue, and IsModified is never set.
                if (!this._checkAvailability())
                {
                    return this._value;
                }
                
                return this._getValue();
            }

            set
            {
                if (this._checkAvailability())
                {
                    // This branch raises no Value or FormattedValue notification itself. It marks
                    // the parameter modified even when the value is unchanged.
                    this._setValue(value);
                    this.IsModified = true;
                }
                else
                {
                    this._value = value;
                    this.OnPropertyChanged("Value");
                    this.OnPropertyChanged("FormattedValue");
                }
            }
        }

        /// <summary>
        /// Поле, показывающее, было ли изменено значение
        /// </summary>
        private bool _isModified;

        /// <summary>
        /// Свойство, возвращающее или задающее значение, равное true, если значение конфигурационного параметра было изменено, иначе false.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this._isModified;
            }

            set
            {
                this._isModified = value;
                this.OnPropertyChanged("IsModified");
            }
        }

        /// <summary>
        /// Свойство, которое возвращает и задает отформатированную строку со значением конфигурационного параметра.
        /// </summary>
        public string FormattedValue
        {
            get
            {
                // Переводим данное в строку, а затем форматируем ее.
                if (this._formatValueMethod != null && !string.IsNullOrEmpty(this.FormatString))
                {
                    // The format string is applied by T's own ToString(string) using the current
                    // culture; for example, 3.14159 with "F2" gives "3.14" under an English
                    // culture.
                    return (string)this._formatValueMethod.Invoke(this.Value, new object[] { this.FormatString });
                }
                else
                {
                    return this.Value.ToString();
                }
            }

            set
            {
                // Для float и double заменяем разделители дробной части на разделитель текущей культуры.
                if ((typeof(T) == typeof(float)) || (typeof(T) == typeof(double)))
                {
                    // Both '.' and ',' become the current culture's decimal separator, the one that
                    // Convert.ChangeType parses with, so "1,5" and "1.5" parse alike. Text with a
                    // thousands separator, such as "1,000.5", ends up with two separators and fails
                    // to convert.
                    value = value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }

                // Starting from the current value means unconvertible input writes the existing
                // value back instead of throwing.
                T updatedValue = this.Value;

                // Conversion failures of any kind are swallowed here, including enum targets,
                // which Convert.ChangeType does not support.
                try
                {
                    // Конвертируем наше значение в тип Т
                    updatedValue = (T)Convert.ChangeType(value, typeof(T));
                }
                catch
                {
                }

                // The assignment runs even after a failed conversion, so with the configuration
                // available the parameter is still marked modified.
                this.Value = updatedValue;
            }
        }

        /// <summary>
        /// Свойство, возвращающее или задающее строку форматирования значения конфигурационного параметра.
        /// </summary>
        public string FormatString
        {
            get;
            set;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Метод, который используется для загрузки метаданных из XML
        /// </summary>
        /// <param name="navigator">Навигатор XML</param>
        public virtual void LoadMetaData(XPathNavigator navigator)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            // Every element is optional, and a missing one keeps the current value. Each
            // successful MoveToChild is paired with MoveToParent so the next lookup starts again
            // from the parameter's element.
            if (navigator.MoveToChild("Number", string.Empty))
            {
                this.Number = navigator.Value;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("Name", string.Empty))
            {
                this.Name = navigator.Value;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("Description", string.Empty))
            {
                this.Description = navigator.Value;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("Unit", string.Empty))
            {
                this.Unit = navigator.Value;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("Visible", string.Empty))
            {
                // ValueAsBoolean accepts the XML forms "true", "false", "1" and "0" and throws on
                // other text.
                this.Visible = navigator.ValueAsBoolean;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("ReadOnly", string.Empty))
            {
                this.ReadOnly = navigator.ValueAsBoolean;
                navigator.MoveToParent();
            }

            if (navigator.MoveToChild("DefaultValue", string.Empty))
            {
                if (typeof(T).IsEnum)
                {
                    // Enums are read by member name, matching how SaveMetaData writes them; an
                    // unknown name makes Enum.Parse throw.
                    this.DefaultValue = (T)Enum.Parse(typeof(T), navigator.Value);
                }
                else
                {
                    // Other types are parsed from XML Schema text, independent of the current
                    // culture, so a double reads as "2.5".
                    this.DefaultValue = (T)navigator.ValueAs(typeof(T));
                }

                navigator.MoveToParent();
            }
        }

        /// <summary>
        /// Writes the same elements LoadMetaData reads, inside an element the caller has already
        /// opened. The inserted whitespace only indents the output; element lookups on load skip
        /// it.
        /// </summary>
        public virtual void SaveMetaData(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new System.ArgumentNullException("writer");
            }

            writer.WriteStartElement(string.Empty, "Number", string.Empty);
            writer.WriteValue(this.Number);
            writer.WriteEndElement();
            writer.WriteStartElement(string.Empty, "Name", string.Empty);
            writer.WriteValue(this.Name);
            writer.WriteEndElement();
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "Description", string.Empty);
            writer.WriteValue(this.Description);
            writer.WriteEndElement();
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "Unit", string.Empty);
            writer.WriteValue(this.Unit);
            writer.WriteEndElement();
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "Visible", string.Empty);
            writer.WriteValue(this.Visible);
            writer.WriteEndElement();
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "ReadOnly", string.Empty);
            writer.WriteValue(this.ReadOnly);
            writer.WriteEndElement();
            writer.WriteWhitespace("\r\n\t\t");
            writer.WriteStartElement(string.Empty, "DefaultValue", string.Empty);
            if (typeof(T).IsEnum)
            {
                writer.WriteValue(this.DefaultValue.ToString());
            }
            else if (this.DefaultValue != null)
            {
                // A null default on a reference type leaves the DefaultValue element empty; for a
                // string parameter this loads back as an empty string, not null.
                writer.WriteValue(this.DefaultValue);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Загружаем значение из XML.
        /// </summary>
        /// <param name="navigator">Навигатор XML; значение приводится к типу параметра и устанавливается.</param>
        public virtual void LoadValue(XPathNavigator navigator)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            // Without a Value element the current value is kept. Assigning Value goes through the
            // setter, so with the configuration available a load marks the parameter modified.
            if (navigator.MoveToChild("Value", string.Empty))
            {
                if (typeof(T).IsEnum)
                {
                    this.Value = (T)Enum.Parse(typeof(T), navigator.Value);
                }
                else
                {
                    // A byte parameter also accepts boolean text, storing 1 for true and 0 for
                    // false.
                    if ((typeof(T) == typeof(byte)) && ((navigator.Value.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase)) || (navigator.Value.Equals(bool.FalseString, StringComparison.InvariantCultureIgnoreCase))))
                    {
                        var value = (bool)navigator.ValueAs(typeof(bool));
                        this.Value = (T)Convert.ChangeType(value ? (byte)1 : (byte)0, typeof(T));
                    }
                    else
                    {
                        this.Value = (T)navigator.ValueAs(typeof(T));
                    }
                }

                navigator.MoveToParent();
            }
        }


        /// <summary>
        /// Сохраняем значение в XML.
        /// </summary>
        /// <param name="writer"></param>
        public virtual void SaveValue(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new System.ArgumentNullException("writer");
            }

            writer.WriteStartElement(string.Empty, "Value", string.Empty);
            if (typeof(T).IsEnum)
            {
                // Enums are written by name so LoadValue can read them back with Enum.Parse.
                writer.WriteValue(this.Value.ToString());
            }
            else
            {
                // For a reference type, Value must not be null here.
                writer.WriteValue(this.Value);
            }

            writer.WriteEndElement();
        }
        #endregion

        #region Variables

        private readonly Func<T> _getValue;

        private readonly Action<T> _setValue;

        private readonly Func<bool> _checkAvailability;

        private readonly MethodInfo _formatValueMethod;

        #endregion
    }
}
