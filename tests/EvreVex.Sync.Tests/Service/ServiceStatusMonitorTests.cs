/*
 * Runs ServiceStatusMonitor inside a separate AppDomain through Reporter, with a fake HTTP
 * handler, a fake environment reader and an in-memory log appender. Report starts the monitor,
 * waits for its first status post, stops it and waits for the stop log. It then returns that
 * post's body as a string across the domain boundary, and the test parses it after unloading the
 * domain.
 */
using System;
using System.Linq;
using System.Threading;
using EvreVex.Sync.IntegrationService;
using EvreVex.Sync.Tests.Common;
using EvreVex.Sync.Tests.Monitoring;
using log4net;
using log4net.Appender;
using log4net.Config;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Monitoring.SDK.Shared;
using PelsaVik.Services.Monitoring.SDK.Shared.Authentication;
using Xunit;

namespace EvreVex.Sync.Tests.Service
{
    public class ServiceStatusMonitorTests
    {
        // Once System.Web has started in a domain, unhosted Mono reads appSettings from machine.config,
        // so the monitor runs in a domain of its own over the test's App.config.
        public class Reporter : MarshalByRefObject
        {
            public string Report()
            {
                var handler = new MonitoringServiceClientTests.FakeHandler();
                // A zero retry delay keeps a failed send from slowing the test.
                var client = new MonitoringServiceClient(handler, new Config { BaseUrl = "http://monitoring.test/monitoring/", RetryDelay = TimeSpan.Zero });
                client.UseJWT("the.jwt");
                var environment = new NetworkFileStorageSettingsTests.Reader();
                environment.Values["COMPUTERNAME"] = "SYNC01";
                environment.Values["USERDNSDOMAIN"] = "evrevex.example";
                var memory = new MemoryAppender();
                // Sending log output to the memory appender lets the test wait for the monitor's
                // stop message.
                BasicConfigurator.Configure(memory);
                var monitor = new ServiceStatusMonitor(LogManager.GetLogger("test"), environment, client);

                monitor.Start();
                // Waits up to 10 seconds for the first post. If none arrives, the code goes on and
                // Sent[0] fails after stopping.
                SpinWait.SpinUntil(() => handler.Sent.Count > 0, 10000);
                monitor.Stop();
                // Stop is followed by a wait for the loop's own stop message; if it does not
                // appear within 10 seconds, the test fails with a timeout.
                if (!SpinWait.SpinUntil(() => memory.GetEvents().Any(e => e.RenderedMessage == "Service status monitor stopped"), 10000))
                {
                    throw new TimeoutException("The monitor did not stop");
                }

                return handler.Sent[0].Body;
            }
        }

        [Fact]
        public void Start_reports_the_service_server_tenant_version_and_bus_and_Stop_ends_the_loop()
        {
            // The new domain copies the current setup information, so it uses the same base
            // directory and configuration file.
            var domain = AppDomain.CreateDomain("monitor", null, AppDomain.CurrentDomain.SetupInformation);
            var reporter = (Reporter)domain.CreateInstanceAndUnwrap(typeof(Reporter).Assembly.FullName, typeof(Reporter).FullName);

            var status = JObject.Parse(reporter.Report());
            AppDomain.Unload(domain);

            Assert.Equal("EvreVex.Sync.IntegrationService", (string)status["serviceName"]);
            // Server name is COMPUTERNAME, a dot, then USERDNSDOMAIN: "SYNC01" and
            // "evrevex.example" give "SYNC01.evrevex.example".
            Assert.Equal("SYNC01.evrevex.example", (string)status["serverName"]);
            Assert.Equal("evrevex", (string)status["tenantId"]);
            Assert.Equal(typeof(ServiceStatusMonitor).Assembly.GetName().Version.ToString(), (string)status["version"]);
            Assert.Equal("/var/lib/evrevex-sync/bus", (string)status["properties"]["serviceBusConnectionName"]);
        }
    }
}
