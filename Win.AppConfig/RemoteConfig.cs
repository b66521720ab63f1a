/*
 * A read-only source backed by a named module loaded through ModuleLoader, with priority 15 so it
 * answers before both file sources. Loading happens once in the constructor and never throws: any
 * failure leaves the loaded flag false, after which every resource lookup reports not found. A
 * resource value is found in two steps, from key to identifier and from identifier to text.
 */
using MciClr;

namespace Win.AppConfig
{
    using System;

    internal partial class RemoteConfig : IReadableConfig
    {
        private ModuleLoader _moduleLoader;

        private ModuleReader _mciModuleReader;
        private readonly string _moduleName;
        private bool _isMciLoaded;

        public int Priority { get; } = 15;

        public RemoteConfig(string moduleName)
        {
            if (string.IsNullOrEmpty(moduleName))
            {
                throw new ArgumentException("moduleName");
            }

            _moduleName = moduleName;
            Init();
        }

        private void Init()
        {
            try
            {
                if (_isMciLoaded)
                {
                    return;
                }

                _moduleLoader = new ModuleLoader();
                // A name that the loader does not contain leaves the source inert instead of
                // failing construction.
                if (!_moduleLoader.Contains(_moduleName))
                {
                    _isMciLoaded = false;
                    return;

                }

                _mciModuleReader = _moduleLoader.LoadModule(_moduleName);
                if (_mciModuleReader == null)
                {
                    _isMciLoaded = false;
                    return;

                }

                _isMciLoaded = true;
            }
            catch (Exception ex)
            {
                // Errors are logged only if logging is already set up. AppConfig.Init sets it up
                // before it builds this source.
                if (Cvte.IO.Log.IsInitialized)
                {
                    Cvte.IO.Log.Error(string.Format("MCIModule初始化失败{0}", ex));
                }

            }
        }

        public string DefaultSection { get; }

        public bool TryGetSettingValue<T>(string key, string section, T defaultValue, out T returnValue)
        {
            // The section argument is ignored, and the section-less overload answers instead.
            return TryGetSettingValue(key, defaultValue, out returnValue);
        }

        public bool TryGetResourceValue(string key, out string returnValue)
        {
            returnValue = string.Empty;
            if (_isMciLoaded  && _mciModuleReader.Contains(key))
            {
                // The key's string value is used as an identifier for GetResById, and that call's
                // result is the text returned.
                var pattern = _mciModuleReader.GetString(key, string.Empty);

                var value = _mciModuleReader.GetResById(pattern);
                Cvte.IO.Log.Info("Getting " + key + " returns "  + pattern + " with format " + value );

                // Blank text counts as not found, so AppReadableConfig moves on to the next
                // source.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }
                returnValue = value;
                return true;

            }
            return false;
        }
    }
}
