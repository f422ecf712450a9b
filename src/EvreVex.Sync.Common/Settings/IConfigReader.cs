/*
 * Returns the string value of a configuration setting looked up by name.
 */
namespace EvreVex.Sync.Common.Settings
{
    public interface IConfigReader
    {
        string GetSetting(string name);
    }
}
