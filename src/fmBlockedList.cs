/*
 * Lists the items the tray has received, each as a line of time, action type and path, and opens a
 * permission request for a line when it is double-clicked. The Load handler fills the list box and
 * the private list together, so an index selected in the box finds that line's action JSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PritaVio
{
    public partial class fmBlockedList : Form
    {
        // The action JSON of each listed line, in the order of the list.
        private List<string> BlockedItems = new List<string>();

        public fmBlockedList()
        {
            InitializeComponent();
        }

        private void fmBlockedList_Load(object sender, EventArgs e)
        {
            try
            {
                if (System.IO.File.Exists(Program.ApplicationPath + "icon.ico"))
                    this.Icon = new Icon(Program.ApplicationPath + "icon.ico");
                else
                    this.Icon = PritaVio.Properties.Resources.trayicon;
            }
            catch
            { }

            // Program.BlockedItems is a stack, so it lists the newest item first.
            foreach (var data in Program.BlockedItems)
            {
                var ta = JsonConvert.DeserializeObject<EvroRiaAction>(data);
                lstBlockedItems.Items.Add(ta.datetime + "   " + ta.actionType + "   " + ta.fullpath);
                BlockedItems.Add(data);
            }
        }

        private void lstBlockedItems_DoubleClick(object sender, EventArgs e)
        {
            // Nothing selected gives -1; without this guard the list lookup below would throw.
            if (lstBlockedItems.SelectedIndex < 0)
                return;

            // The dialog gets the raw action JSON rather than the list text, and is shown without
            // blocking the list.
            var f = new fmRequestPermission(BlockedItems[lstBlockedItems.SelectedIndex]);
            f.Show();
        }
    }
}
