using System;
using System.Threading.Tasks;
using Scorpion.StandIns;
using Xunit;

namespace Scorpion.Tests
{
    public class ControllerTests
    {
        [Fact]
        public async Task Smoke()
        {
            var device = new ControllerStandIn(new Configuration { Description = "Bench", V3 = 3.3f, KV = 10 }.ToBinary());
            var controller = new Controller { Connection = device };
            await controller.OpenAsync();
            ControllerManager.Controller = controller;
            Assert.Equal("Bench", ControllerManager.ConfigurationDescriptor.Description.Value);
            await Task.Delay(700);
            Assert.NotEmpty(controller.SoftLog);
            await controller.CloseAsync();
        }
    }
}
