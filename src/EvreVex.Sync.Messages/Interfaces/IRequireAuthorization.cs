namespace EvreVex.Sync.Messages.Interfaces
{
    /// <summary>
    /// Requires a save token passthrough to the underlying feature services call.
    /// </summary>
    public interface IRequireAuthorization
    {
        /// <summary>
        /// Each CreateFailureEvent shown copies this token into the failure event it creates.
        /// </summary>
        string Jwt { get; set; }
    }
}
