namespace Dss.Api.Interface
{
    /// <summary>
    /// Read-only path properties; ClearTempFolder is the only member that acts rather than reports.
    /// </summary>
    public interface IAppPath
    {
        string AppConfig { get; }

        string LogFolder { get; }

        string TempFolder { get; }

        /// <summary>
        /// The folder where language files are stored.
        /// </summary>
        string LanguageFolder { get; }

        string MyouCacheFolder { get; }

        /// <summary>
        /// The folder where DSS products are installed.
        /// </summary>
        string ProductFamilyFolder { get; }

        string ApplicationDataFolder { get; }

        string ApplicationStartupPath { get; }

        void ClearTempFolder();
    }
}
