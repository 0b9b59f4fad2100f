/*
 * Objects that expose settings, configurators that apply a described change to one, and providers
 * that search for configurators asynchronously.
 */
namespace Scorpion.Lib
{
    public interface IConfigurable
    {
        ISettings Settings { get; }
    }

    /// <summary>
    /// Contravariant in T, so a configurator for a base type also works for a derived type.
    /// </summary>
    public interface IConfigurator<in T> where T : IConfigurable
    {
        string Description { get; }
        void Configure(T configurable);
    }

	public interface IConfiguratorProvider<T> where T : IConfigurable
	{
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IConfigurator<T>>> SearchAcync();
	}
}
