using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elnerex.UsageLog.Common;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the process-wide SettingsManager and the forms of one process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elnerex.Tests
{
    /// <summary>
    /// Keeps the values of the product's registry keys and puts them back on Dispose, so no test
    /// leaves a value behind. It also drops SettingsManager's cached instance at both ends, so the
    /// next GetSettings reads the registry as a new process would.
    /// </summary>
    internal sealed class RegistrySnapshot : IDisposable
    {
        public static readonly RegistryKey Hkcu = Registry.CurrentUser;
        public static readonly RegistryKey Hklm = Registry.LocalMachine;

        private readonly List<Tuple<RegistryKey, string, Dictionary<string, Tuple<object, RegistryValueKind>>>> _saved =
            new List<Tuple<RegistryKey, string, Dictionary<string, Tuple<object, RegistryValueKind>>>>();

        public RegistrySnapshot()
        {
            Save(Hkcu, Constants.MmSettingsKeyName);
            Save(Hkcu, Constants.WinStartUpApplns);
            Save(Hklm, Constants.MmSettingsKeyName);
            Save(Hklm, Constants.MmInstallerKeyName);
            ResetSettingsManager();
        }

        public static void Set(RegistryKey hive, string key, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey subKey = hive.CreateSubKey(key))
            {
                subKey.SetValue(name, value, kind);
            }
        }

        public static void Delete(RegistryKey hive, string key, params string[] names)
        {
            using (RegistryKey subKey = hive.CreateSubKey(key))
            {
                foreach (string name in names)
                {
                    subKey.DeleteValue(name, false);
                }
            }
        }

        public static object Get(RegistryKey hive, string key, string name)
        {
            using (RegistryKey subKey = hive.OpenSubKey(key))
            {
                return subKey == null ? null : subKey.GetValue(name);
            }
        }

        /// <summary>
        /// The library keeps one SettingsManager per process; this makes the next GetSettings a new
        /// one without changing the library.
        /// </summary>
        public static void ResetSettingsManager()
        {
            typeof(SettingsManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        private void Save(RegistryKey hive, string key)
        {
            Dictionary<string, Tuple<object, RegistryValueKind>> values = new Dictionary<string, Tuple<object, RegistryValueKind>>();
            using (RegistryKey subKey = hive.CreateSubKey(key))
            {
                foreach (string name in subKey.GetValueNames())
                {
                    values[name] = Tuple.Create(subKey.GetValue(name), subKey.GetValueKind(name));
                }
            }
            _saved.Add(Tuple.Create(hive, key, values));
        }

        public void Dispose()
        {
            foreach (var saved in _saved)
            {
                using (RegistryKey subKey = saved.Item1.CreateSubKey(saved.Item2))
                {
                    foreach (string name in subKey.GetValueNames().Where(n => !saved.Item3.ContainsKey(n)))
                    {
                        subKey.DeleteValue(name);
                    }
                    foreach (var value in saved.Item3)
                    {
                        subKey.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
                    }
                }
            }
            ResetSettingsManager();
        }
    }

    /// <summary>
    /// Answers the modal dialogs and message boxes that the code under test shows, on whatever
    /// thread shows them: a poller finds each visible form and runs the answer on the form's own
    /// thread. The default answer closes the form. An answer returns false to leave a form alone.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly Func<Form, bool> _answer;
        private readonly Thread _poller;
        private volatile bool _stopped;

        /// <summary>
        /// The caption of each form answered, in order.
        /// </summary>
        public readonly List<string> Answered = new List<string>();

        public DialogAnswerer(Func<Form, bool> answer = null)
        {
            _answer = answer ?? (form => { form.Close(); return true; });
            _poller = new Thread(Poll);
            _poller.IsBackground = true;
            _poller.Start();
        }

        private void Poll()
        {
            while (!_stopped)
            {
                Thread.Sleep(200);
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                foreach (Form form in forms)
                {
                    if (!form.IsHandleCreated || !form.Visible)
                    {
                        continue;
                    }
                    try
                    {
                        IAsyncResult result = form.BeginInvoke((MethodInvoker)delegate
                        {
                            if (form.Visible && _answer(form))
                            {
                                lock (Answered)
                                {
                                    Answered.Add(form.Text);
                                }
                            }
                        });
                        result.AsyncWaitHandle.WaitOne(2000);
                    }
                    catch (Exception)
                    {
                        // The form closed between the look and the answer.
                    }
                }
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _poller.Join();
        }
    }
}
