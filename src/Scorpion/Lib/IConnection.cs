/*
 * Byte transport contract with open and close events, settings, and asynchronous send and sized
 * receive.
 */
using System;
using System.Threading.Tasks;

namespace Scorpion.Lib
{
    public interface IConnection : IConfigurable, IDisposable
    {
        event EventHandler Opened;
        event EventHandler Closed;

        bool IsOpen { get; }

        Task OpenAsync();
        Task CloseAsync();

        Task SendAsync(byte[] data);
        /// <summary>
        /// size is a byte, so one receive asks for at most 255 bytes.
        /// </summary>
        Task<byte[]> ReciveAsync(byte size);
    }
}
