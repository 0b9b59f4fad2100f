/*
 * Discovery and access contracts: a listener finds device descriptors, each descriptor creates a
 * device, and the device runs commands over an assignable connection.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Scorpion.Lib
{
    /// <summary>
    /// Covariant in TDevice, so an info for a derived device also serves as one for its base type.
    /// </summary>
    public interface IDeviceInfo<out TDevice> where TDevice : IDevice
    {
        string Description { get; }
        TDevice Create();
    }

	public interface IDevicesListiner<TDeviceInfo, TDevice> where TDeviceInfo : IDeviceInfo<TDevice> where TDevice : IDevice
    {
        Task<System.Collections.Generic.IEnumerable<TDeviceInfo>> SearchAsync();
    }

    public interface IDevice : INotifyPropertyChanged, IDisposable
    {
        event EventHandler Opened;
        event EventHandler Closed;

        IConnection Connection { get; set; }

        bool IsOpen { get; }
        Task OpenAsync();
        Task CloseAsync();

        /// <summary>
        /// Generic over the command type, so the caller gets back the same type it passed.
        /// </summary>
        Task<T> DoAsync<T>(T cmd) where T: ICommand;
    }
}
