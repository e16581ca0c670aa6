/*
 * Test fixture that builds and starts two in-process web apps on loopback. Port 0 lets the OS pick
 * a free port: the StatsSite app starts first, then the service under test. The order matters
 * because the service reads the SITE_URL environment variable, whose address is only known once
 * the first app has started and bound it. Tests call Status for the status code alone, or Get for
 * a JSON body that must come back 200.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace HLTVAPI1.Tests
{
    /// <summary>
    /// Starts the site's stand-in and the service as the README does, each on a free loopback
    /// port, with SITE_URL pointing the service at the stand-in.
    /// </summary>
    public class Site : IDisposable
    {
        private readonly WebApplication statsSite;
        private readonly IWebHost service;
        private readonly HttpClient client;

        public Site()
        {
            statsSite = StatsSite.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            statsSite.Start();
            // This is set before the service is built so its configuration sees the bound address;
            // being process-wide, it applies to the whole test process.
            Environment.SetEnvironmentVariable("SITE_URL", statsSite.Urls.First());
            service = Program.CreateWebHostBuilder(new[] { "--urls", "http://127.0.0.1:0" }).Build();
            service.Start();
            // The service's real address is read from its server features after Start, since port
            // 0 is only resolved then.
            client = new HttpClient { BaseAddress = new Uri(service.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First()) };
        }

        public async Task<HttpStatusCode> Status(string path) => (await client.GetAsync(path)).StatusCode;

        public async Task<JsonElement> Get(string path)
        {
            var response = await client.GetAsync(path);
            var body = await response.Content.ReadAsStringAsync();
            // A non-200 response fails the test with the path, the numeric code and the body in
            // the message, so the parse below runs only on success.
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {body}");
            return JsonDocument.Parse(body).RootElement;
        }

        /// <summary>
        /// Disposal runs in reverse order of creation; the StatsSite app is disposed asynchronously
        /// and waited on to completion.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
            service.Dispose();
            statsSite.DisposeAsync().AsTask().Wait();
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
