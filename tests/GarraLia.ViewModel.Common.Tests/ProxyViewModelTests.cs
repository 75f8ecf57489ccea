using System.ComponentModel;
using System.Runtime.Serialization;
using GarraLia.ViewModel.Common.ConfigurationModel;
using Xunit;

namespace GarraLia.ViewModel.Common.Tests
{
    public class ProxyViewModelTests
    {
        [Fact]
        public void NoProxyChoice_ReachesTheModelThroughItsBinding()
        {
            // Built without the constructor, which reads the stored settings through the service.
            var vm = (ProxyViewModel)FormatterServices.GetUninitializedObject(typeof(ProxyViewModel));
            vm.UseProxy = true;

            // A binding finds its property the way TypeDescriptor does.
            var dontUseProxy = TypeDescriptor.GetProperties(vm).Find("DontUseProxy", false);
            Assert.NotNull(dontUseProxy);
            dontUseProxy.SetValue(vm, true);

            Assert.False(vm.UseProxy);
            Assert.True(vm.Dirty);
        }
    }
}
