/*
 * Returns the string value of the environment variable with the given name.
 */
namespace EvreVex.Sync.Common.Settings
{
    public interface IEnvironmentReader
    {
        string GetEnvironmentVariable(string variable);
    }
}
