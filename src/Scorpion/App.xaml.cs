using System.IO;
using System.Windows;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Scorpion.Templates;

namespace Scorpion
{
    /// <summary>
    /// The configurator's start: the templates folder and the error log, then the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Template.Init();

            // What TraceHelper logs goes to a file beside the templates.
            var appender = new FileAppender
            {
                File = Path.Combine(Template.DIR, "Scorpion.log"),
                Layout = new PatternLayout("%date %-5level %logger - %message%newline%exception"),
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
        }
    }
}
