/*
 * Reports this service's status to a monitoring service every five minutes on a background loop
 * until stopped. The constructor gathers the fixed report fields once: the tenant from the
 * OrganizationName setting, a host name from environment variables, and the Service Bus endpoint
 * from its connection string. Each report then adds the running assembly's name and version. Start
 * launches the loop, and Stop cancels the shared token, which ends both the wait between reports
 * and the loop condition.
 */
using log4net;
using PelsaVik.Services.Monitoring.Contracts.Resources;
using PelsaVik.Services.Monitoring.SDK.Shared;
using EvreVex.Sync.Common.Settings;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;

namespace EvreVex.Sync.IntegrationService
{
    public class ServiceStatusMonitor
    {
        private readonly ILog _log;
        private readonly IEnvironmentReader _environmentReader;
        /// <summary>
        /// Start and Stop share this token, and once cancelled it is never reset, so a stopped
        /// monitor cannot be started again.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly MonitoringServiceClient _client;
        private readonly string _tenantId;
        private string _serverName;
        private string _serviceBusName;

        public ServiceStatusMonitor(ILog log, IEnvironmentReader environmentReader, MonitoringServiceClient client)
        {
            _log = log;
            _environmentReader = environmentReader;
            _client = client;
            _tenantId = WebConfigurationManager.AppSettings["OrganizationName"];
            // Joins host and DNS domain, and TrimEnd drops the dot left when the domain is empty;
            // for example "HOST" and "" give "HOST." and then "HOST".
            _serverName = string.Format("{0}.{1}",
                environmentReader.GetEnvironmentVariable("COMPUTERNAME"),
                environmentReader.GetEnvironmentVariable("USERDNSDOMAIN")).TrimEnd('.');

            var connectionString = WebConfigurationManager.AppSettings["Microsoft.ServiceBus.ConnectionString"];
            var connectionArray = connectionString.Split(';');
            // Every ';'-separated segment, even an empty one, must contain '='. Only the text
            // between the first '=' and any second '=' is kept as the value, and a repeated key
            // makes ToDictionary throw. A missing Endpoint key throws at the next line.
            var dictionaryFromArray = connectionArray.Select(value => value.Split('=')).ToDictionary(split => split[0], split => split[1]);
            _serviceBusName = dictionaryFromArray["Endpoint"];

        }

        public void Start()
        {
            Task.Run(() => RunReportingLoop(), _cancellation.Token);
            _log.Debug("Service status monitor started");
        }

        private async void RunReportingLoop()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    // A failed report is only logged, so the loop tries again on each later cycle.
                    await ReportStatus();
                }
                catch (Exception e)
                {
                    _log.Error("Error while trying to report status to monitoring service", e);
                }
                try
                {
                    // Cancelling the token ends this wait early, and the while condition then sees
                    // the cancellation and exits.
                    await Task.Delay(TimeSpan.FromMinutes(5), _cancellation.Token);
                }
                catch (TaskCanceledException)
                {
                    // Stop was called; the loop ends.
                }
            }

            _log.Debug("Service status monitor stopped");
        }

        private Task ReportStatus()
        {
            var name = Assembly.GetExecutingAssembly().GetName();

            var resource = new ServiceStatusResource()
            {
                TenantId = _tenantId,
                ServiceName = name.Name,
                ServerName = _serverName,
                Version = name.Version,
                Properties = new JObject(new JProperty("serviceBusConnectionName", _serviceBusName))
            };

            return _client.ServiceStatus.UpdateAsync(resource);
        }

        public void Stop()
        {
            _log.Debug("Service status monitor stopping");
            _cancellation.Cancel();
        }
    }
}
