using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DradaTra.Tests
{
    /// <summary>
    /// Starts the service stand-in on the port the default settings name, once for the tests that
    /// talk to it.
    /// </summary>
    public class ServiceFixture
    {
        /// <summary>
        /// The stand-in's store, to read what the service was told.
        /// </summary>
        public static JObject Store;

        public ServiceFixture()
        {
            var store = Store = JObject.Parse(File.ReadAllText("data.json"));
            new Thread(() => new DradaTraServer.Program(store).Run(8765)) { IsBackground = true }.Start();
            Thread.Sleep(500);
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
