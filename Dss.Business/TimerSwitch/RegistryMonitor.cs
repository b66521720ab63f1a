/*
 * Watches one registry key by comparing text snapshots of its value names, values and subkey
 * names. Start takes the first snapshot as the baseline. Each poll re-reads the key; a differing
 * snapshot becomes the new baseline, so one change raises RegChanged once. Polls run on
 * System.Threading.Timer callbacks, so both events arrive on thread-pool threads.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Dss.Business.TimerSwitch
{
    /// <summary>
    /// Bit flags that can be combined; for example, Key | Value is 5.
    /// </summary>
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }

    /// <summary>
    /// 注册表监听：经托管的注册表接口定时读取键的值与子键，有变化时触发 RegChanged；键不存在时触发 Error（错误码 2）并停止监听
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        private const int PollInterval = 500;
        private readonly RegistryHive _hive;
        private readonly string _subKey;
        private Timer _timer;
        private string _snapshot;

        public RegistryMonitor(RegistryHive hive, string subKey)
        {
            _hive = hive;
            _subKey = subKey;
        }

        public event EventHandler RegChanged;

        public event ErrorEventHandler Error;

        public void Start()
        {
            // When the key is missing, Error is raised before Start returns and no timer is
            // created.
            _snapshot = ReadSnapshot();
            if (_snapshot == null)
            {
                RaiseKeyMissing();
                return;
            }

            _timer = new Timer(Poll, null, PollInterval, PollInterval);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Poll(object state)
        {
            var snapshot = ReadSnapshot();
            if (snapshot == null)
            {
                // The timer is stopped before Error is raised, so no further polls follow the
                // missing-key report.
                Dispose();
                RaiseKeyMissing();
            }
            else if (snapshot != _snapshot)
            {
                _snapshot = snapshot;
                RegChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseKeyMissing()
        {
            // Native error 2 is the Win32 "file not found" code, which handlers can test through
            // NativeErrorCode.
            Error?.Invoke(this, new ErrorEventArgs(new Win32Exception(2)));
        }

        private string ReadSnapshot()
        {
            using (var key = RegistryKey.OpenBaseKey(_hive, RegistryView.Default).OpenSubKey(_subKey))
            {
                if (key == null)
                {
                    return null;
                }

                // Example: values A=1 and B=x with a subkey S give "A=1\nB=x\nS". Any changed
                // value, or any added or removed name, changes the string.
                var values = key.GetValueNames().Select(name => name + "=" + key.GetValue(name));
                return string.Join("\n", values.Concat(key.GetSubKeyNames()));
            }
        }
    }
}
