/*
 * Checks AppConfig against an MCI module JSON and two INI files written into a fresh folder. xUnit
 * builds a new instance for every test, so the constructor rewrites the files and calls
 * AppConfig.Init before each one.
 */
using System;
using System.IO;
using Win.AppConfig;
using Xunit;

namespace TimerBootShutdown.Tests
{
    public class AppConfigTests
    {
        private class ExtraConfig : ConfigBase
        {
            public ExtraConfig(string path, Guid id, int priority)
                : base(path, "Extra")
            {
                Id = id;
                Priority = priority;
            }

            public override Guid Id { get; }

            public override int Priority { get; }
        }

        private readonly string _folder = Programs.NewFolder();

        public AppConfigTests()
        {
            // MciClr's ModuleLoader looks for modules in the folder this variable names, so
            // ModuleName "test.module" resolves to test.module.json here.
            Environment.SetEnvironmentVariable("MCI_MODULE_FOLDER", _folder);
            File.WriteAllText(Path.Combine(_folder, "test.module.json"),
                "{\"strings\": {\"both\": \"mci\", \"title\": \"res_title\"}, \"resources\": {\"res_title\": \"定时开关机\"}}");
            // The key both is in all three sources, and local is in both INI files with its own
            // value under [Other], so each assertion shows which source answered.
            File.WriteAllText(Path.Combine(_folder, "local.ini"), "[Local]\nboth=local\nlocal=local\n[Other]\nlocal=other\n");
            File.WriteAllText(Path.Combine(_folder, "custom.ini"), "[Custom]\nboth=custom\nlocal=custom\ncustom=custom\n");
            AppConfig.Init(new ConfigInfo
            {
                ModuleName = "test.module",
                LocalConfigPath = Path.Combine(_folder, "local.ini"),
                DefaultLocalConfigSection = "Local",
                CustomConfigPath = Path.Combine(_folder, "custom.ini"),
                DefaultCustomConfigSection = "Custom"
            });
        }

        [Fact]
        public void SettingsComeFromMciOverLocalOverCustom()
        {
            // Without a section, the expected order is the module, then local.ini's [Local], then
            // custom.ini's [Custom]; an absent key gives the default.
            Assert.Equal("mci", AppConfig.GetSettingValue("both", "none"));
            Assert.Equal("local", AppConfig.GetSettingValue("local", "none"));
            Assert.Equal("custom", AppConfig.GetSettingValue("custom", "none"));
            Assert.Equal("none", AppConfig.GetSettingValue("absent", "none"));

            // With section Other, local.ini's [Other] answers for local, while both still comes
            // from the module, whose strings have no sections.
            Assert.Equal("other", AppConfig.GetSettingValue("local", "none", "Other"));
            Assert.Equal("mci", AppConfig.GetSettingValue("both", "none", "Other"));
        }

        [Fact]
        public void ResourceValueComesFromTheMciModule()
        {
            // A two-step lookup is expected: title maps to res_title in the module's strings, then
            // res_title to its text in resources; an unknown key gives an empty string.
            Assert.Equal("定时开关机", AppConfig.GetResourceValue("title"));
            Assert.Equal(string.Empty, AppConfig.GetResourceValue("absent"));
        }

        [Fact]
        public void SetSettingValueWritesTheConfigOfTheGuid()
        {
            // Each write goes to the file of the Guid named: number goes to custom.ini's [Custom]
            // and to local.ini's [Other]. [Local] has no number, so the first read falls through
            // to custom's 42.
            AppConfig.SetSettingValue(AppConfig.ConfigGuid.CustomConfigGuid, "number", 42);
            AppConfig.SetSettingValue(AppConfig.ConfigGuid.LocalConfigGuid, "number", 7, "Other");

            Assert.Equal(42, AppConfig.GetSettingValue("number", 0));
            Assert.Equal(7, AppConfig.GetSettingValue("number", 0, "Other"));
            Assert.Throws<ArgumentOutOfRangeException>(() => AppConfig.SetSettingValue(Guid.NewGuid(), "number", 1));
        }

        [Fact]
        public void NewConfigFilesAreWrittenAsUnicode()
        {
            var path = Path.Combine(_folder, "new.ini");
            var id = Guid.NewGuid();
            AppConfig.AddConfig(new ExtraConfig(path, id, 12));

            AppConfig.SetSettingValue(id, "key", "值");

            // The expected text has CRLF line ends, and a first byte of 0xFF is the start of the
            // UTF-16 little-endian byte order mark.
            Assert.Equal("[Extra]\r\nkey=值\r\n", File.ReadAllText(path));
            Assert.Equal(0xFF, File.ReadAllBytes(path)[0]);
            Assert.Equal("值", AppConfig.GetSettingValue("key", "none"));
        }

        [Fact]
        public void AddConfigRefusesAnIdInUse()
        {
            Assert.Throws<InvalidOperationException>(() => AppConfig.AddConfig(new ExtraConfig(Path.Combine(_folder, "extra.ini"), AppConfig.ConfigGuid.LocalConfigGuid, 20)));
        }

        [Fact]
        public void CallsBeforeInitThrow()
        {
            // This goes through Programs.InDomain because this instance's constructor has already
            // called Init; the same read is expected to throw InvalidOperationException there.
            Assert.Throws<InvalidOperationException>(() => Programs.InDomain(Programs.Bin, () => AppConfig.GetSettingValue("key", "none")));
        }
    }
}
