/*
 * Enumerations for a controller's operating state, reset causes and error conditions, each stored
 * in one byte and carrying a Description attribute with display text. ResetCause and
 * ControllerError are flag sets, so one byte can hold several causes or errors at once.
 */
namespace Scorpion
{
	/// <summary>
	/// Plain values 0–6 rather than flags, so a value names exactly one mode.
	/// </summary>
	public enum WorkingMode : byte
	{
		[System.ComponentModel.Description("Ok")]
		Ok = 0,
		[System.ComponentModel.Description("Working error")]
		Error = 1,
		[System.ComponentModel.Description("Calibration mode")]
		Calibration = 2,
		[System.ComponentModel.Description("Update firmware")]
		FirmwareUpdate = 3,
		[System.ComponentModel.Description("Switch ON")]
		SwitchOn = 4,
		[System.ComponentModel.Description("Configuration")]
		Configuration = 5,
		[System.ComponentModel.Description("Switch OFF")]
		SwitchOff = 6

	}

	/// <summary>
	/// Named bits occupy only 0x08–0x80; None is zero, meaning no bit is set.
	/// </summary>
	[System.Flags]
	public enum ResetCause : byte
	{
		[System.ComponentModel.Description("SoftwareReset")]
		SoftwareReset = 0x80,
		[System.ComponentModel.Description("COPTimeoutReset")]
		COPTimeoutReset = 0x40,
		[System.ComponentModel.Description("COPLossOfRoterenieReset")]
		COPLossOfRoterenieReset = 0x20,
		[System.ComponentModel.Description("ExternalReset")]
		ExternalReset = 0x10,
		[System.ComponentModel.Description("PowerOnReset")]
		PowerOnReset = 0x08,
		[System.ComponentModel.Description("None")]
		None = 0x00
	}

	/// <summary>
	/// The named members cover all eight bits, so any byte splits into named flags, e.g. 0x06 =
	/// OverCurrent | DeviceOverHeat.
	/// </summary>
	[System.Flags]
	public enum ControllerError : byte
	{
		[System.ComponentModel.Description("None")]
		None = 0x00,
		[System.ComponentModel.Description("Voltage error")]
		VoltageError = 0x01,
		[System.ComponentModel.Description("Over current")]
		OverCurrent = 0x02,
		[System.ComponentModel.Description("Device overheat")]
		DeviceOverHeat = 0x04,
		[System.ComponentModel.Description("Motor overheat")]
		MotorOverHeat = 0x08,
		[System.ComponentModel.Description("Throttle stick disconnected")]
		ThrottleStickDisconnected = 0x10,
		[System.ComponentModel.Description("Voltage cutoff is on")]
		VoltageCutoffIsOn = 0x20,
		[System.ComponentModel.Description("Internal flash error")]
		InternalFlashError = 0x40,
		[System.ComponentModel.Description("SensorLess")]
		SensorLess = 0x80
	}
}
