namespace SolreTro.Contracts.GeodatabaseEntities
{
    // ReSharper disable InconsistentNaming
    /// <summary>
    /// http://desktop.arcgis.com/en/arcmap/10.3/manage-data/geodatabases/geodatabase-item-types483.htm
    /// </summary>
    public static class GdbItemTypes
    {
        // Workspace
        public const string Workspace = "{C673FE0F-7280-404F-8532-20755DD8FC06}";

        // XML Workspace Document - table is not present in database

        // Domains
        public const string CodedValueDomain = "{8C368B12-A12E-4C7E-9638-C9C64E69E98F}";
        /// <summary>
        /// The values keep their braces and upper case, so an ordinal string comparison with a GUID
        /// in another form or case will not match.
        /// </summary>
        public const string RangeDomain = "{C29DA988-8C3E-45F7-8B5C-18E51EE7BEB4}";

        // Feature Class Info
        public const string FeatureClassInfo = "{70737809-852C-4A03-9E22-2CECEA5B9BFA}";

        // Sync
        public const string SyncReplica = "{5B966567-FB87-4DDE-938B-B4B37423539D}";
        /// <summary>
        /// These are kept as strings, not Guid, so they compare directly with string fields such as
        /// GdbItem.Type.
        /// </summary>
        public const string SyncDataset = "{D86502F9-9758-45C6-9D23-6DD1A0107B47}";
    }
}
