using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using PRILALIO.Backend;
using Xunit;

namespace PRILALIO.SDK.Tests
{
    // Starts the backend stand-in on the Local address once for the tests of the collection.
    public class BackendFixture : IAsyncLifetime
    {
        private WebApplication app;

        public async Task InitializeAsync()
        {
            app = BackendServer.Create();
            await app.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }
    }

    [CollectionDefinition("Backend")]
    public class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }
}
