using System.Collections.Generic;
using System.Threading.Tasks;
using Scorpion.Lib;

namespace Scorpion
{
    /// <summary>
    /// A controller found by a search: its description, and a way to build the controller.
    /// </summary>
    public interface IControllerInfo : IDeviceInfo<Controller>
    {
    }

    /// <summary>
    /// Searches for controllers.
    /// </summary>
    public interface IControllerListiner : IDevicesListiner<IControllerInfo, Controller>
    {
    }
}
