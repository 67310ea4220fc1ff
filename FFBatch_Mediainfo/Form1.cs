/*
 * Shows mediainfo's report for a chosen media file in a grouped list, and keeps a per-user text
 * file of fields to leave out of it. Form1_Load localizes the texts, adds the six groups and makes
 * sure the exclusion file exists, so it must run before BuildReport, which reads that file.
 * BuildReport runs mediainfo, parses its output and fills LB1. Remove appends the selected fields
 * to the file and rebuilds. Edit exclusions hands the file path, its header line and the dark-mode
 * state to Form4, then rebuilds unless Form4 reports cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace FFBatch_Mediainfo
{
    /// <summary>
    /// The main window. Lists the fields that mediainfo reads from a media file, grouped by
    /// category, leaving out the fields stored in the exclusion file at rep.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Full path of the exclusion file; it stays empty until Form1_Load sets it.
        /// </summary>
        public string rep = string.Empty;
        // The first line of the exclusion file. Form4 lists no line that contains it.
        public string rep_name = "Excluded report fields";
        /// <summary>
        /// The last file passed to BuildReport; while empty, closing Form4 does not rebuild the
        /// report.
        /// </summary>
        public string media_file = string.Empty;
        private IContainer components;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button btn_browse;
        private Button btn_remove;
        private Button btn_edit_excl;
        private CheckBox chk_dark_mode;
        /// <summary>
        /// Each item holds the field name, its value as sub-item 1, and its category as Tag.
        /// </summary>
        public ListView LB1;

        public Form1() => this.InitializeComponent();

        /// <summary>
        /// Colors the control and then every descendant, depth first, so nested containers are
        /// covered too.
        /// </summary>
        public void UpdateColor(Control myControl, Color back, Color fore)
        {
            myControl.BackColor = back;
            myControl.ForeColor = fore;
            foreach (Control control in myControl.Controls)
                this.UpdateColor(control, back, fore);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // These texts replace any that ApplyResources set in InitializeComponent.
            this.Text = Properties.Strings.ResourceManager.GetString("title", CultureInfo.CurrentCulture);
            this.btn_browse.Text = Properties.Strings.ResourceManager.GetString("browse", CultureInfo.CurrentCulture);
            this.btn_remove.Text = Properties.Strings.ResourceManager.GetString("remove", CultureInfo.CurrentCulture);
            this.btn_edit_excl.Text = Properties.Strings.ResourceManager.GetString("edit_excl", CultureInfo.CurrentCulture);
            this.chk_dark_mode.Text = Properties.Strings.ResourceManager.GetString("dark_mode", CultureInfo.CurrentCulture);
            // Invariant keys, matched against mediainfo's section names; the titles are the
            // texts of the same keys in lower case, as in Form4.
            foreach (string key in new string[6] { "General", "Video", "Audio", "Text", "Menu", "Image" })
                this.LB1.Groups.Add(key, Properties.Strings.ResourceManager.GetString(key.ToLowerInvariant(), CultureInfo.CurrentCulture));
            // The exclusion file lives in the profile folder that Program.Main uses.
            string path = File.Exists(Application.StartupPath + "\\portable.ini") ? Application.StartupPath : Path.Combine(Environment.GetEnvironmentVariable("appdata"), "FFMediaInfo");
            // Has no effect when the folder already exists.
            Directory.CreateDirectory(path);
            this.rep = Path.Combine(path, "excluded_fields.txt");
            // Only the first run writes the file, with the header line alone; an existing file is
            // kept as it is.
            if (!File.Exists(this.rep))
                File.WriteAllLines(this.rep, new string[1] { this.rep_name });
        }

        /// <summary>
        /// Lists the fields of the file as mediainfo reads them. A line without " : " opens a
        /// section whose first word is the category ("Audio #2" is Audio); each "Name : value"
        /// line is a field of that category, left out when the exclusion file holds
        /// "Name---category".
        /// </summary>
        public void BuildReport(string file)
        {
            this.media_file = file;
            // The file is read again on each call, so entries added by Remove or changed in Form4
            // take effect on the next rebuild.
            List<string> excluded = new List<string>(File.ReadAllLines(this.rep));
            Process process = new Process();
            process.StartInfo.FileName = "mediainfo";
            process.StartInfo.Arguments = "\"" + file + "\"";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            // Reading all output before WaitForExit keeps mediainfo from blocking on a full pipe.
            // Dropping empty entries stops blank lines, which lack " : ", from being read as
            // section headers with an empty category.
            string[] lines = process.StandardOutput.ReadToEnd().Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            process.WaitForExit();
            this.LB1.Items.Clear();
            // Fields that come before any header keep this empty category and so stay ungrouped.
            string category = string.Empty;
            foreach (string line in lines)
            {
                // For example, "Bit rate : 128 kb/s" gives index 8, the field "Bit rate", and the
                // value read from index 11, "128 kb/s". Trim removes any padding before the colon.
                int index = line.IndexOf(" : ");
                if (index < 0)
                {
                    category = line.Trim().Split(' ')[0];
                    continue;
                }
                string field = line.Substring(0, index).Trim();
                // The match is exact and case-sensitive. Because the key holds the category and
                // not the section, one entry hides the field in every section of that category,
                // such as "Audio #1" and "Audio #2".
                if (excluded.Contains(field + "---" + category))
                    continue;
                ListViewItem item = new ListViewItem(field);
                item.SubItems.Add(line.Substring(index + 3).Trim());
                // Tag keeps the category even for ungrouped items, so Remove can rebuild the same
                // key.
                item.Tag = category;
                // A category matching none of the six keys leaves the item ungrouped.
                item.Group = this.LB1.Groups[category];
                this.LB1.Items.Add(item);
            }
        }

        private void btn_browse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                    this.BuildReport(openFileDialog.FileName);
            }
        }

        private void btn_remove_Click(object sender, EventArgs e)
        {
            // With nothing selected the file is left untouched.
            if (this.LB1.SelectedItems.Count == 0)
                return;
            List<string> entries = new List<string>();
            foreach (ListViewItem selectedItem in this.LB1.SelectedItems)
                entries.Add(selectedItem.Text + "---" + selectedItem.Tag);
            // Each selected item adds one "field---category" line.
            File.AppendAllLines(this.rep, entries);
            // Running mediainfo again redraws the list without the fields just excluded.
            this.BuildReport(this.media_file);
        }

        private void btn_edit_excl_Click(object sender, EventArgs e)
        {
            Form4 form4 = new Form4();
            form4.rep = this.rep;
            form4.rep_name = this.rep_name;
            // Only the flag is passed on; Form4 uses it to color itself.
            form4.dark = this.chk_dark_mode.Checked;
            form4.ShowDialog(this);
            if (!form4.cancel && this.media_file.Length > 0)
                this.BuildReport(this.media_file);
        }

        private void chk_dark_mode_CheckedChanged(object sender, EventArgs e)
        {
            // The list gets a lighter gray than the rest of the form, as in Form4.
            if (this.chk_dark_mode.Checked)
            {
                // Form and list share the white text. Only the list's back color is changed
                // afterwards.
                this.UpdateColor(this, Color.FromArgb(64, 64, 64), Color.White);
                this.LB1.BackColor = Color.FromArgb(118, 118, 118);
            }
            else
            {
                // UpdateColor gave the list Control colors too, so the list gets its Window colors
                // back.
                this.UpdateColor(this, SystemColors.Control, SystemColors.ControlText);
                this.LB1.BackColor = SystemColors.Window;
                this.LB1.ForeColor = SystemColors.WindowText;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources reads each control's layout and texts from the form's resource file. The
        /// Load handler is wired here, and Form1_Load then relies on these controls existing.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.LB1 = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.btn_browse = new Button();
            this.btn_remove = new Button();
            this.btn_edit_excl = new Button();
            this.chk_dark_mode = new CheckBox();
            this.SuspendLayout();
            this.LB1.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2 });
            this.LB1.FullRowSelect = true;
            this.LB1.GridLines = true;
            this.LB1.HeaderStyle = ColumnHeaderStyle.None;
            this.LB1.HideSelection = false;
            resources.ApplyResources(this.LB1, "LB1");
            this.LB1.Name = "LB1";
            this.LB1.UseCompatibleStateImageBehavior = false;
            this.LB1.View = View.Details;
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            resources.ApplyResources(this.btn_browse, "btn_browse");
            this.btn_browse.Name = "btn_browse";
            this.btn_browse.UseVisualStyleBackColor = true;
            this.btn_browse.Click += new EventHandler(this.btn_browse_Click);
            resources.ApplyResources(this.btn_remove, "btn_remove");
            this.btn_remove.Name = "btn_remove";
            this.btn_remove.UseVisualStyleBackColor = true;
            this.btn_remove.Click += new EventHandler(this.btn_remove_Click);
            resources.ApplyResources(this.btn_edit_excl, "btn_edit_excl");
            this.btn_edit_excl.Name = "btn_edit_excl";
            this.btn_edit_excl.UseVisualStyleBackColor = true;
            this.btn_edit_excl.Click += new EventHandler(this.btn_edit_excl_Click);
            resources.ApplyResources(this.chk_dark_mode, "chk_dark_mode");
            this.chk_dark_mode.Name = "chk_dark_mode";
            this.chk_dark_mode.UseVisualStyleBackColor = true;
            this.chk_dark_mode.CheckedChanged += new EventHandler(this.chk_dark_mode_CheckedChanged);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.chk_dark_mode);
            this.Controls.Add(this.btn_edit_excl);
            this.Controls.Add(this.btn_remove);
            this.Controls.Add(this.btn_browse);
            this.Controls.Add(this.LB1);
            this.Name = "Form1";
            this.Load += new EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
