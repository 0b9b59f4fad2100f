namespace Scorpion
{

    using global::System;
    using global::System.ComponentModel;

    /// <summary>
    /// Class NamedValue
    /// </summary>
    public class NamedValue<T> : INotifyPropertyChanged
        where T : IComparable
    {
        #region Constructors

        /// <summary>
        /// The handler captures this preset, so the owner keeps it alive as long as the owner
        /// lives. Any change of the owner's Value re-raises IsActive so a bound selector updates.
        /// </summary>
        public NamedValue(Parameter<T> owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            this.Owner = owner;
            this.Owner.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Value")
                    {
                        this.OnPropertyChanged("IsActive");
                    }
                };
        } 
        #endregion

        #region Events

        /// <summary>
        /// Aparece, cuando se cambia la propiedad del objeto.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Metodo que lanza el evento de cambio de la propiedad.
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad.</param>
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

        public Parameter<T> Owner
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            set;
        }

        public T Value
        {
            get;
            set;
        }

        public bool IsActive
        {
            get
            {
                // Compares the preset with the owner's live value; for a reference type, a null
                // preset Value cannot be compared here.
                return this.Value.CompareTo(this.Owner.Value) == 0;
            }

            set
            {
                // Only selecting applies the preset; setting false leaves the owner unchanged.
                if (value)
                {
                    this.Owner.Value = this.Value;
                }
            }
        } 
        #endregion

        #region Methods

        /// <summary>
        /// Метод, переопределяет базовый, и возвращает Имя объекта (Name)
        /// </summary>
        /// <returns>Имя объекта (Name)</returns>
        public override string ToString()
        {
            return this.Name;
        }

        #endregion
    }
}
