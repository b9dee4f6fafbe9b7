/*
 * Checks that every service registered by RegisterNewsMngExtendComponents resolves in a TestHost
 * scope. The separate ServiceCollection is never built; it only lists the registered types, so its
 * connection string is never opened.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.NewsMng.ExtendBusiness.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void EveryRegisteredServiceResolves()
        {
            var registered = new ServiceCollection().RegisterNewsMngExtendComponents(new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["NewsExtendDBSettings:ConnectionString"] = "Data Source=x" }).Build());
            using var host = new TestHost();
            using var scope = host.Scope();

            foreach (var descriptor in registered)
            {
                Assert.NotNull(scope.ServiceProvider.GetRequiredService(descriptor.ServiceType));
            }
        }
    }
}
