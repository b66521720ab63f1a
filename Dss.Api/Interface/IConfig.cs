namespace Dss.Api.Interface
{
    /// <summary>
    /// Configuration reading and writing service.
    /// </summary>
    public interface IConfig
    {
        void Write(string section, string key, string value);

        /// <summary>
        /// Values are strings addressed by section and key; callers convert other types.
        /// </summary>
        string Read(string section, string key);
    }
}
