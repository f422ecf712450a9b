/*
 * Supplies tenant metadata from a cache that a background loop refreshes from the tenancy service
 * every five minutes. The constructor blocks until either the first fetch succeeds, signalled
 * through the reset event, or the loop task ends, in which case its exception is rethrown.
 * Construction therefore fails if the first fetch fails. After that, a failed refresh is only
 * logged and the last good value is kept.
 */
using log4net;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK.Shared;
using PelsaVik.Services.Tenancy.SDK;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvreVex.Sync.IntegrationService.Security
{
    public class CacheAsideTenantInfoProvider : ITenantInfoProvider
    {        
        private readonly TenancyServiceClient _tenancyClient;
        private readonly string _tenantId;
        private readonly ManualResetEvent _mre = new ManualResetEvent(false);
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private ITenantInfo _tenant;

        public CacheAsideTenantInfoProvider(CancellationToken token, TenancyServiceClient client, string tenantId)
        {
            _tenancyClient = client;
            _tenantId = tenantId;

            var cacheTask = Task.Run(() => CacheAsideTenantInfo(token));
            // WaitAny returns 1 only when the task finished before the event was set. Either the
            // first fetch threw, or the token was already cancelled, which returns without error
            // and leaves _tenant null.
            if (WaitHandle.WaitAny(new[] { _mre, ((IAsyncResult) cacheTask).AsyncWaitHandle }) == 1)
            {
                cacheTask.GetAwaiter().GetResult();
            }
        }

        private async Task CacheAsideTenantInfo(CancellationToken token)
        {
            var runOnce = false;

            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    _tenant = await GetTenantInfoFromStorageAsync();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    if (!runOnce)
                    {
                        // Unrecoverable if not run at least once.
                        throw;
                    }
                }

                if (!runOnce)
                {
                    _mre.Set();
                    runOnce = true;
                }

                // Cancelling the token during this wait ends the loop.
                await Task.Delay(TimeSpan.FromMinutes(5), token);
            }
        }

        private async Task<ITenantInfo> GetTenantInfoFromStorageAsync()
        {
            Log.Debug("Getting metadata for tenant " + _tenantId);

            var t = await _tenancyClient.Tenants.GetPublicAsync(_tenantId);

            Log.Debug($"Retrieved tenant Metadata: Alias: {t.TenantAlias}, ID: {t.TenantId}, Serivces: {t.Services.Count()}, Apps: {t.Auth0Apps.Count()}, Domain: {t.Auth0Domain}");

            var tenant = new TenantInfo()
            {
                Auth0Apps = t.Auth0Apps,
                Auth0Domain = t.Auth0Domain,
                IsProductionTenant = t.IsProductionTenant,
                Services = t.Services,
                TenantAlias = t.TenantAlias,
                TenantId = t.TenantId
            };

            return tenant;
        }

        public ITenantInfo GetTenantInfo(string tenantId)
        {
            // The tenantId argument is ignored. Every caller gets the one tenant fetched for the
            // id given to the constructor, or null if none was ever fetched.
            return _tenant;
        }
    }
}
