using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Amastock.Tests
{
    /// <summary>
    /// Runs a program's Main as Windows starts it, on an STA thread in the given folder. Each message box is closed
    /// and its text kept; every other open window is handed to onWindow, with the texts so far, while no message box is open.
    /// </summary>
    static class Windows
    {
        public static List<string> Run(Assembly program, string folder, Action<Form, List<string>> onWindow = null)
        {
            List<string> messages = new List<string>();
            Exception error = null;
            // Mono's message box is a MessageBoxForm that keeps its text in msgbox_text.
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Thread thread = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    List<Form> forms = Application.OpenForms.Cast<Form>().ToList();
                    List<Form> boxes = forms.Where(f => text.DeclaringType.IsInstanceOfType(f)).ToList();
                    boxes.ForEach(f => { messages.Add((string)text.GetValue(f)); f.Close(); });
                    if (boxes.Count == 0 && onWindow != null) forms.ForEach(f => onWindow(f, messages));
                };
                timer.Start();
                try { program.EntryPoint.Invoke(null, null); } catch (Exception e) { error = e; }
                timer.Stop();
            });
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            bool ended = thread.Join(60000);
            Environment.CurrentDirectory = previous;
            Assert.True(ended, "the program did not end");
            if (error != null) throw error;
            return messages;
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Ends the Amastock.exe that was started in folder; false when none was started there.
        /// </summary>
        public static bool EndTool(string folder)
        {
            for (int wait = 0; wait < 50; wait++, Thread.Sleep(100))
            {
                foreach (string proc in Directory.GetDirectories("/proc").Where(p => Path.GetFileName(p).All(char.IsDigit)))
                {
                    byte[] cwd = new byte[4096];
                    int length = readlink(proc + "/cwd", cwd, cwd.Length);
                    if (length > 0 && Encoding.UTF8.GetString(cwd, 0, length) == folder && File.ReadAllText(proc + "/cmdline").Contains("Amastock.exe"))
                    {
                        Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill();
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
