/*
 * Tests the program end to end. The executable is started under mono in both a normal and a
 * portable layout, a generated WAV file is reported through mediainfo, and exclusions are added
 * and removed through the real buttons. Each test instance gets its own temporary folder, used as
 * appdata so that the exclusion file lands there. Dispose deletes the folder afterwards. The UI
 * tests call OpenReport first. Tests that need Form4 arm OnDialog before clicking the button,
 * because ShowDialog blocks until that dialog closes. A final test checks that every resource key
 * gives text.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The windows share one X display and one thread's message loop at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FFBatch_Mediainfo.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A random name is drawn for each instance, so tests never share an exclusion file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private Form1 form1;

        public ProgramTests() => Directory.CreateDirectory(this.dir);

        public void Dispose()
        {
            this.form1?.Dispose();
            Directory.Delete(this.dir, true);
        }

        // Program.Main, started as a user starts it, opens Form1, which creates the exclusion
        // file in the profile folder.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Start_opens_main_window_in_profile_folder(bool portable)
        {
            // xunit runs a shadow copy of the test's assemblies; the program is started from the build folder.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFBatch_Mediainfo.exe");
            // Without portable.ini next to the build's executable, the file goes under
            // appdata\FFMediaInfo.
            string expected = Path.Combine(this.dir, "FFMediaInfo", "excluded_fields.txt");
            if (portable)
            {
                // The executable, its config and the System.*.dll files are copied beside
                // portable.ini, so that Application.StartupPath is this folder.
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(exe), "System.*.dll").Concat(new[] { exe, exe + ".config" }))
                    File.Copy(file, Path.Combine(this.dir, Path.GetFileName(file)));
                exe = Path.Combine(this.dir, Path.GetFileName(exe));
                File.WriteAllText(Path.Combine(this.dir, "portable.ini"), string.Empty);
                expected = Path.Combine(this.dir, "excluded_fields.txt");
            }
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true };
            // appdata is replaced only in the child's environment.
            startInfo.EnvironmentVariables["appdata"] = this.dir;
            // This lets mono resolve the backslash paths that Form1 builds.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(startInfo))
            {
                // The loop polls every 100 ms, at most 300 times, for up to 30 seconds. It stops
                // once the file appears or the process dies.
                for (int index = 0; index < 300 && !File.Exists(expected) && !process.HasExited; ++index)
                    Thread.Sleep(100);
                // A process that is still running means the window is open. If it has exited, its
                // stderr becomes the failure message.
                Assert.False(process.HasExited, process.HasExited ? process.StandardError.ReadToEnd() : null);
                // The window never closes by itself, so the process has to be ended.
                process.Kill();
            }
            Assert.Equal(new[] { "Excluded report fields" }, File.ReadAllLines(expected));
        }

        [Fact]
        public void Report_lists_fields_by_category()
        {
            this.OpenReport();
            // The WAV written in OpenReport is PCM, so the same field name carries different
            // values in the General and Audio groups.
            Assert.Equal("Wave", this.Find("Format", "General").SubItems[1].Text);
            Assert.Equal("PCM", this.Find("Format", "Audio").SubItems[1].Text);
        }

        [Fact]
        public void Remove_hides_selected_fields()
        {
            this.OpenReport();
            this.Find("Duration", "General").Selected = true;
            this.Find("Bit rate", "Audio").Selected = true;
            Click(this.form1, "btn_remove");
            string[] lines = File.ReadAllLines(this.form1.rep);
            // The file holds the header line plus the two new entries.
            Assert.Equal(3, lines.Length);
            Assert.Contains("Duration---General", lines);
            Assert.Contains("Bit rate---Audio", lines);
            Assert.Null(this.Find("Duration", "General"));
            Assert.Null(this.Find("Bit rate", "Audio"));
            // Duration is excluded only for General, so it still shows under Audio.
            Assert.NotNull(this.Find("Duration", "Audio"));
        }

        // Through Form1's Edit exclusions button, with dark mode on.
        [Fact]
        public void Include_selected_rewrites_file_and_report_shows_fields_again()
        {
            this.OpenReport();
            // The exclusions are written straight to the file, and the rebuild picks them up.
            File.WriteAllLines(this.form1.rep, new[] { this.form1.rep_name, "Duration---General", "Bit rate---Audio", "Format---Audio" });
            this.form1.BuildReport(this.form1.media_file);
            ((CheckBox)this.form1.Controls["chk_dark_mode"]).Checked = true;
            Form4 form4 = null;
            string[] groups = null;
            OnDialog(dialog =>
            {
                form4 = dialog;
                // Form4's items are recorded as "field/group"; the item text is the category.
                groups = dialog.LB1.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text + "/" + item.Group?.Name).OrderBy(s => s).ToArray();
                foreach (ListViewItem item in dialog.LB1.Items)
                    item.Checked = item.Text == "Audio";
                Click(dialog, "btn_include");
            });
            Click(this.form1, "btn_edit_excl");
            Assert.Equal(new[] { "Bit rate/Audio", "Duration/General", "Format/Audio" }, groups);
            Assert.False(form4.cancel);
            // Only the unchecked entry remains after the header.
            Assert.Equal(new[] { this.form1.rep_name, "Duration---General" }, File.ReadAllLines(this.form1.rep));
            Assert.NotNull(this.Find("Bit rate", "Audio"));
            Assert.NotNull(this.Find("Format", "Audio"));
            Assert.Null(this.Find("Duration", "General"));
            // Dark mode set on Form1 before the dialog opened reaches Form4 through its dark flag.
            Assert.Equal(Color.FromArgb(64, 64, 64).ToArgb(), this.form1.BackColor.ToArgb());
            Assert.Equal(Color.FromArgb(64, 64, 64).ToArgb(), form4.BackColor.ToArgb());
        }

        [Fact]
        public void Include_with_nothing_checked_then_close_leaves_file()
        {
            this.OpenReport();
            string[] lines = { this.form1.rep_name, "Bit rate---Audio" };
            File.WriteAllLines(this.form1.rep, lines);
            Form4 form4 = null;
            OnDialog(dialog =>
            {
                form4 = dialog;
                Click(dialog, "btn_include");
                Click(dialog, "btn_close");
            });
            Click(this.form1, "btn_edit_excl");
            // Closing Form4 after an include with nothing checked still counts as a cancel, and
            // Form1 skips the rebuild.
            Assert.True(form4.cancel);
            Assert.Equal(lines, File.ReadAllLines(this.form1.rep));
        }

        [Theory]
        [InlineData(typeof(Properties.Strings))]
        [InlineData(typeof(FFBatch.Properties.Strings2))]
        public void Every_key_gives_text(Type strings)
        {
            // Every internal static string property is read, and each must give text that is not
            // empty in the current culture.
            PropertyInfo[] keys = strings.GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).ToArray();
            Assert.NotEmpty(keys);
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty((string)key.GetValue(null)), key.Name));
        }

        // Shows Form1 with its profile folder under this test's appdata, and reports a small WAV
        // file written here.
        private void OpenReport()
        {
            // This sets appdata for this process, so Form1_Load, running in-process, creates the
            // exclusion file in the test folder.
            Environment.SetEnvironmentVariable("appdata", this.dir);
            this.form1 = new Form1();
            // Show raises Load, which sets rep, and BuildReport needs rep to be set.
            this.form1.Show();
            string wav = Path.Combine(this.dir, "tone.wav");
            using (BinaryWriter writer = new BinaryWriter(File.Create(wav)))
            {
                // This writes a minimal PCM WAV file: a RIFF size of 36 header bytes plus the
                // data, a 16-byte fmt chunk, format 1, one channel, 8000 Hz, 16000 bytes/s (8000 ×
                // 2), 2-byte blocks and 16 bits. It then writes 1600 zero bytes, which is 800
                // samples or 0.1 s.
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + 1600);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(1600);
                writer.Write(new byte[1600]);
            }
            this.form1.BuildReport(wav);
        }

        private ListViewItem Find(string field, string category) =>
            this.form1.LB1.Items.Cast<ListViewItem>().SingleOrDefault(item => item.Text == field && item.Group == this.form1.LB1.Groups[category]);

        /// <summary>
        /// The button is looked up by its Name among the form's direct children.
        /// </summary>
        private static void Click(Form form, string button) => ((Button)form.Controls[button]).PerformClick();

        // Acts on Form4 once Form1 has opened it as a dialog.
        private static void OnDialog(Action<Form4> action)
        {
            // A WinForms timer ticks on the UI thread, and the modal loop of ShowDialog keeps it
            // ticking. It checks every 50 ms for a visible Form4 and is disposed before the action
            // runs, so the action runs once.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form4 form4 = Application.OpenForms.OfType<Form4>().FirstOrDefault(form => form.Visible);
                if (form4 == null)
                    return;
                timer.Dispose();
                action(form4);
            };
            timer.Start();
        }
    }
}
