namespace Scorpion
{
    using Lib;
    using Properties;

    /// <summary>
    /// Deice info based on the serial connection.
    /// </summary>
    public class ControllerSerialInfo : IControllerInfo
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerSerialInfo"/> class.
        /// </summary>
        /// <param name="portName"> The port name. </param>
        /// <param name="controllerName"> The controller name. </param>
        public ControllerSerialInfo(string portName, string controllerName)
        {
            // An empty port name is rejected along with null, both as ArgumentNullException, since
            // no connection can be built without a port.
            if (string.IsNullOrEmpty(portName))
                throw new System.ArgumentNullException(nameof(portName));

            // A missing controller name falls back to the configured default, so the label always
            // has a name part.
            if (string.IsNullOrEmpty(controllerName))
                controllerName = Settings.Default.DefaultControllerName;
            // For example, controller "Probe" on port "COM3" gives "Probe (COM3)".
            Description = $"{controllerName} ({portName})";
            PortName = portName;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Device description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Connection port name.
        /// </summary>
        public string PortName { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the new controller.
        /// </summary>
        /// <returns>
        /// Created serial connection controller.
        /// </returns>
        public Controller Create()
        {
            // Each call builds a new, unopened controller; the port is the only setting taken from
            // this entry.
            var result = new Controller { Connection = new SerialConnection() };
            ((SerialPortSettings)result.Connection.Settings).PortName = PortName;
            return result;
        }

        #endregion Methods
    }
}
