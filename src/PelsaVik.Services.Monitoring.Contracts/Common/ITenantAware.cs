namespace PelsaVik.Services.Common
{
    /// <summary>
    ///  Something that belongs to one tenant.
    /// </summary>
    public interface ITenantAware
    {
        string TenantId { get; }
    }
}
