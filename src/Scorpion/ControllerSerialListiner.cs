/*
 * Probes each port name that SerialPortSettings reports by opening a SerialConnection on it and
 * sending a GetCfg request, and keeps ports that answer with a non-null result as
 * ControllerSerialInfo entries. Ports are tried one after another, and an exception on any port is
 * logged so the search moves on to the next.
 */
namespace Scorpion
{
    using Lib;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    ///Serial connetion devices search. 
    /// </summary>
    public class ControllerSerialListiner : IControllerListiner
    {
        #region IDevicesListiner Implementation

        /// <summary>
        /// Searchs for the avaliable devices.
        /// </summary>
        /// <returns> Found avaliable devices. </returns>
        public async Task<IEnumerable<IControllerInfo>> SearchAsync()
        {
            var controllers = new List<ControllerSerialInfo>();

            foreach (var port in SerialPortSettings.PortNames)
            {
                try
                {
                    // The probing connection is disposed after each port, so it is not kept open.
                    using (var connection = new SerialConnection())
                    {
                        ((SerialPortSettings)connection.Settings).PortName = port;
                        await connection.OpenAsync();
                        var cfg = await connection.DoAsync(new GetCfg());
                        // An empty device description falls back to the default controller name in
                        // ControllerSerialInfo.
                        if (cfg.Result != null)
                            controllers.Add(new ControllerSerialInfo(port, cfg.Result.Description));
                    }
                }
                catch (Exception ex)
                {
                    TraceHelper.LogError(this, ex.Message, ex);
                }
            }

            // Empty when no port answers.
            return controllers;
        }

        #endregion IDevicesListiner Implementation
    }
}
