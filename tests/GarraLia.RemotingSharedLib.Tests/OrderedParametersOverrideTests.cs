using GarraLia.RemotingSharedLib.Unity;
using Unity;
using Xunit;

namespace GarraLia.RemotingSharedLib.Tests
{
    public class OrderedParametersOverrideTests
    {
        public class Crypto
        {
        }

        public class Repository
        {
            public Repository(string path, Crypto crypto, Crypto fromContainer)
            {
                Path = path;
                CryptoService = crypto;
                FromContainer = fromContainer;
            }

            public string Path { get; }
            public Crypto CryptoService { get; }
            public Crypto FromContainer { get; }
        }

        [Fact]
        public void ValuesFillConstructorParametersInOrderThenTheContainerTakesOver()
        {
            var container = new UnityContainer();
            var shared = new Crypto();
            container.RegisterInstance(shared);
            var given = new Crypto();

            var repository = container.Resolve<Repository>(new OrderedParametersOverride(@"C:\db", given));

            Assert.Equal(@"C:\db", repository.Path);
            Assert.Same(given, repository.CryptoService);
            Assert.Same(shared, repository.FromContainer);
        }
    }
}
