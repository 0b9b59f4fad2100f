namespace Scorpion {
	/// <summary>
	/// This class represent a command which is issues to a controller
	/// </summary>
	public abstract class ControllerCmd : Lib.Command {
		/// <summary>
		/// This property holds the metadata for the controller
		/// </summary>
		public Controller Controller { get; set; }
	}
}
