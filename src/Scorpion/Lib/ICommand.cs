/*
 * Contract for a read or write command aimed at an address, with a step and size, that builds its
 * request bytes and accepts response bytes.
 */
using System;

namespace Scorpion.Lib
{
    /// <summary>
    /// The type code sits in the top byte of a 32-bit word: 0x55 for read, 0xD5 for write.
    /// </summary>
    public enum CommandType : uint
    {
        RD = 0x55000000,
        WR = 0xD5000000
    }

    public interface ICommand
    {
        uint Address { get; }
        byte Increment { get; }
        short Size { get; }
        CommandType Type { get; }
        byte[] GetRequest();
        void SetResponse(byte[] data);
    }
}
