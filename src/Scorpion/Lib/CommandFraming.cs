using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Scorpion.Properties;

namespace Scorpion.Lib
{
    /// <summary>
    /// How a command travels over a connection.
    /// </summary>
    /// <remarks>
    /// Request: the address (4 bytes, big-endian, its top byte the command type), the increment
    /// (1 byte: the bytes that make up one address step) and the size (2 bytes, big-endian), then,
    /// for a write, the size's bytes of data. Reply: a status byte (0 when the command was carried
    /// out), then, for a read, the size's bytes of data.
    /// </remarks>
    public static class CommandFraming
    {
        public const byte StatusOk = 0;

        private static byte[] GetHeader(ICommand cmd)
        {
            return new[]
            {
                (byte)(cmd.Address >> 24), (byte)(cmd.Address >> 16), (byte)(cmd.Address >> 8), (byte)cmd.Address,
                cmd.Increment, (byte)(cmd.Size >> 8), (byte)cmd.Size
            };
        }

        /// <summary>
        /// Sends the command, reads its reply and hands the reply's data to the command.
        /// </summary>
        public static async Task<T> DoAsync<T>(this IConnection connection, T cmd) where T : ICommand
        {
            var request = new List<byte>(GetHeader(cmd));
            if (cmd.Type == CommandType.WR)
                request.AddRange(cmd.GetRequest());
            await connection.SendAsync(request.ToArray()).ConfigureAwait(false);

            byte[] status = await ReadAsync(connection, 1).ConfigureAwait(false);
            if (status[0] != StatusOk)
                throw new Exception(string.Format("The controller refused the command at 0x{0:X8} (status {1}).", cmd.Address, status[0]));

            cmd.SetResponse(cmd.Type == CommandType.RD ? await ReadAsync(connection, cmd.Size).ConfigureAwait(false) : new byte[0]);
            return cmd;
        }

        /// <summary>
        /// Reads exactly count bytes; a receive gives at most 255 bytes, and a short one means the
        /// reply timed out.
        /// </summary>
        private static async Task<byte[]> ReadAsync(IConnection connection, int count)
        {
            var result = new List<byte>(count);
            while (result.Count < count)
            {
                byte want = (byte)Math.Min(255, count - result.Count);
                byte[] part = await connection.ReciveAsync(want).ConfigureAwait(false);
                result.AddRange(part);
                if (part.Length < want)
                    throw new TimeoutException(Resources.CannotReadPort);
            }

            return result.ToArray();
        }
    }
}
