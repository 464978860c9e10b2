/*
 * A small dialog lets the user type an override code, writes it as plain text to a fixed file
 * under ProgramData, and closes. On load it takes its icon from the application folder if one is
 * there, and otherwise from the embedded resources.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PritaVio
{
    public partial class fmOverride : Form
    {
        public fmOverride()
        {
            InitializeComponent();
        }

        private void btnOverride_Click(object sender, EventArgs e)
        {
            // Empty and one-character entries are refused, so only codes of two or more characters
            // are written.
            if (txtOverrideCode.Text.Length > 1)
            {
                try
                {
                    System.IO.File.WriteAllText(@"c:\programdata\evroria\override.txt", txtOverrideCode.Text);
                    // The dialog closes only after the write succeeds. A failed write keeps it
                    // open and shows the exception message.
                    Close();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            }
            else
                MessageBox.Show("Please enter an override code");
        }

        private void fmOverride_Load(object sender, EventArgs e)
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
        }
    }
}
