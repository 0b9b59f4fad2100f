/*
 * Base for device commands: subclasses give an address, a size and request bytes, and parse the
 * response bytes.
 */
namespace Scorpion.Lib {
	public abstract class Command : ICommand {
		public abstract uint Address { get; }
		public virtual byte Increment { get { return 1; } }
		public abstract short Size { get; }
		/// <summary>
		/// Masks Address to its top byte, so 0x55020400 gives 0x55000000.
		/// </summary>
		public CommandType Type { get { return ((CommandType)(Address & 0xFF000000)); } }
		public abstract byte[] GetRequest();
		public abstract void SetResponse(byte[] data);
	}
}
