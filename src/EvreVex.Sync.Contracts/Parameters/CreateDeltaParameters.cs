namespace EvreVex.Sync.Contracts.Parameters
{
    /// <summary>
    ///  Contains parameters for creating a geodatabase sync delta.
    /// </summary>
    public class CreateDeltaParameters
    {
        /// <summary>
        /// The arcgis online refresh token.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(AuthenticationConstants.EsriAuthenticationRefreshToken)]
        public string EsriAuthenticationRefreshToken { get; set; }
    }
}
