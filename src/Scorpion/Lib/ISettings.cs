/*
 * Observable settings that can be reset to defaults or copied from another instance.
 */
using System.ComponentModel;

namespace Scorpion.Lib
{
    public interface ISettings : INotifyPropertyChanged
    {
        void Default();
        void CopyFrom(ISettings source);
    }
}
