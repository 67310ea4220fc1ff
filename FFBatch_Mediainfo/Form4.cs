/*
 * Shows a checklist dialog of media-info fields read from the text file at rep, grouped by stream
 * category, and lets the user pick entries to remove from that file. The caller sets rep, rep_name
 * and dark before showing the form. Form4_Load reads the file, builds the grouped ListView and
 * applies dark colours if asked. btn_include_Click rewrites the file without the checked entries
 * and clears cancel, so after the form closes the caller can tell from cancel whether the file
 * changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace FFBatch_Mediainfo
{
    public class Form4 : Form
    {
        public bool dark;
        /// <summary>
        /// Stays true unless btn_include_Click wrote entries back, so closing by button or Esc
        /// reads as no change.
        /// </summary>
        public bool cancel = true;
        public bool is_portable;
        /// <summary>
        /// Path of the list file, where each line holds a field name and a category joined by
        /// "---".
        /// </summary>
        public string rep = string.Empty;
        /// <summary>
        /// Any line containing this text is skipped when filling LB1.
        /// </summary>
        public string rep_name = string.Empty;
        private IContainer components;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Label lbl_title;
        private Button btn_include;
        private Button btn_close;
        public ListView LB1;

        public Form4() => this.InitializeComponent();

        /// <summary>
        /// Recursively paints the control and every child dark grey with white text; Form4_Load
        /// calls it for each top-level control.
        /// </summary>
        public void UpdateColorDark(Control myControl)
        {
            myControl.BackColor = Color.FromArgb(64, 64, 64);
            myControl.ForeColor = Color.White;
            foreach (Control control in myControl.Controls)
                this.UpdateColorDark(control);
        }

        private void Form4_Load(object sender, EventArgs e)
        {
            this.btn_include.Text = Properties.Strings.ResourceManager.GetString("include_sel", CultureInfo.CurrentCulture);
            this.btn_close.Text = Properties.Strings.ResourceManager.GetString("close_window", CultureInfo.CurrentCulture);
            this.lbl_title.Text = Properties.Strings.ResourceManager.GetString("excl_list", CultureInfo.CurrentCulture);
            this.LB1.Columns[1].Text = Properties.Strings.ResourceManager.GetString("field", CultureInfo.CurrentCulture);
            this.LB1.Columns[0].Text = Properties.Strings.ResourceManager.GetString("categ", CultureInfo.CurrentCulture);
            // Localised headers and fixed keys share positions, so group_titles[i] is meant to
            // label the group matched by group_keys[i].
            string[] group_titles = new string[6]
            {
        Properties.Strings.ResourceManager.GetString("general", CultureInfo.CurrentCulture),
        Properties.Strings.ResourceManager.GetString("video", CultureInfo.CurrentCulture),
        Properties.Strings.ResourceManager.GetString("audio", CultureInfo.CurrentCulture),
        Properties.Strings.ResourceManager.GetString("text", CultureInfo.CurrentCulture),
        Properties.Strings.ResourceManager.GetString("menu", CultureInfo.CurrentCulture),
        Properties.Strings.ResourceManager.GetString("image", CultureInfo.CurrentCulture)
            };
            string[] group_keys = new string[6]
            {
        "General",
        "Video",
        "Audio",
        "Text",
        "Menu",
        "Image"
            };
            this.LB1.Groups.Add(group_keys[0], group_titles[0]);
            this.LB1.Groups.Add(group_keys[1], group_titles[1]);
            this.LB1.Groups.Add(group_keys[2], group_titles[2]);
            this.LB1.Groups.Add(group_keys[3], group_titles[3]);
            this.LB1.Groups.Add(group_keys[4], group_titles[4]);
            this.LB1.Groups.Add(group_keys[4], group_titles[5]);
            // The whole file is read at load time, so a missing rep throws here.
            string[] lines = File.ReadAllLines(this.rep);
            for (int index = 0; index < lines.Length; ++index)
            {
                if (!lines[index].Contains(this.rep_name))
                {
                    ListViewItem item = new ListViewItem(lines[index]);
                    // The category after "---" becomes the first column and the field before it
                    // the second. For "Duration---General", IndexOf gives 8, so Text is
                    // Substring(11, 7) = "General" and the sub-item is "Duration". A line without
                    // "---" makes IndexOf return -1 and the second Substring throws.
                    item.Text = lines[index].Substring(lines[index].IndexOf("---") + 3, lines[index].Length - lines[index].IndexOf("---") - 3);
                    item.SubItems.Add(lines[index].Substring(0, lines[index].IndexOf("---")));
                    this.LB1.Items.Add(item);
                    item.UseItemStyleForSubItems = false;
                    // A category matching none of the six keys stays ungrouped with no image.
                    if (item.Text == group_keys[0])
                    {
                        item.ImageIndex = 2;
                        item.Group = this.LB1.Groups[0];
                    }
                    if (item.Text == group_keys[1])
                    {
                        item.Group = this.LB1.Groups[1];
                        item.ImageIndex = 0;
                    }
                    if (item.Text == group_keys[2])
                    {
                        item.Group = this.LB1.Groups[2];
                        item.ImageIndex = 1;
                    }
                    if (item.Text == group_keys[3])
                    {
                        item.Group = this.LB1.Groups[3];
                        item.ImageIndex = 5;
                    }
                    if (item.Text == group_keys[4])
                    {
                        item.ImageIndex = 6;
                        item.Group = this.LB1.Groups[4];
                    }
                    if (item.Text == group_keys[5])
                    {
                        item.ImageIndex = 4;
                        item.Group = this.LB1.Groups[5];
                    }
                }
            }
            // In light mode the designer colours are kept.
            if (!this.dark)
                return;
            foreach (Control control in this.Controls)
                this.UpdateColorDark(control);
            this.BackColor = Color.FromArgb(64, 64, 64);
            // Set after the recursive pass so the list ends up a lighter grey than the rest of the
            // form.
            this.LB1.BackColor = Color.FromArgb(118, 118, 118);
        }

        private void btn_include_Click(object sender, EventArgs e)
        {
            // With nothing checked the file is left untouched and cancel stays true.
            if (this.LB1.CheckedItems.Count == 0)
                return;
            this.cancel = false;
            List<string> lines = new List<string>();
            foreach (string line in File.ReadLines(this.rep))
                lines.Add(line);
            foreach (ListViewItem checkedItem in this.LB1.CheckedItems)
            {
                // Rebuilds the file's "field---category" line from the two columns so it can be
                // matched exactly.
                string entry = checkedItem.SubItems[1].Text + "---" + checkedItem.Text;
                this.LB1.Items.Remove(checkedItem);
                // The scan starts at index 1, so the file's first line is never removed.
                for (int index = 1; index < lines.Count; ++index)
                {
                    if (lines[index] == entry)
                        lines.RemoveAt(index);
                }
            }
            // Overwrites rep with the remaining lines before the form closes.
            File.WriteAllLines(this.rep, lines);
            this.Close();
        }

        private void btn_close_Click(object sender, EventArgs e) => this.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, and btn_close is also the CancelButton, so Esc closes the form the
        /// same way.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form4));
            this.LB1 = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.lbl_title = new Label();
            this.btn_include = new Button();
            this.btn_close = new Button();
            this.SuspendLayout();
            this.LB1.AllowDrop = true;
            this.LB1.CheckBoxes = true;
            this.LB1.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2 });
            this.LB1.FullRowSelect = true;
            this.LB1.GridLines = true;
            this.LB1.HeaderStyle = ColumnHeaderStyle.None;
            this.LB1.HideSelection = false;
            resources.ApplyResources(this.LB1, "LB1");
            this.LB1.Name = "LB1";
            this.LB1.ShowItemToolTips = true;
            this.LB1.Sorting = SortOrder.Ascending;
            this.LB1.UseCompatibleStateImageBehavior = false;
            this.LB1.View = View.Details;
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            resources.ApplyResources(this.lbl_title, "lbl_title");
            this.lbl_title.Name = "lbl_title";
            resources.ApplyResources(this.btn_include, "btn_include");
            this.btn_include.Name = "btn_include";
            this.btn_include.UseVisualStyleBackColor = true;
            this.btn_include.Click += new EventHandler(this.btn_include_Click);
            this.btn_close.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.btn_close, "btn_close");
            this.btn_close.Name = "btn_close";
            this.btn_close.UseVisualStyleBackColor = true;
            this.btn_close.Click += new EventHandler(this.btn_close_Click);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btn_close;
            this.Controls.Add(this.btn_close);
            this.Controls.Add(this.btn_include);
            this.Controls.Add(this.lbl_title);
            this.Controls.Add(this.LB1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form4";
            this.Load += new EventHandler(this.Form4_Load);
            this.ResumeLayout(false);
        }
    }
}
