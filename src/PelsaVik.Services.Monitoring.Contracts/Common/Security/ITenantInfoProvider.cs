/*
 * Contract for looking up a tenant's trusted information by id.
 */
namespace PelsaVik.Services.Common.Security
{
    public interface ITenantInfoProvider
    {
        ITenantInfo GetTenantInfo(string tenantId);
    }
}
