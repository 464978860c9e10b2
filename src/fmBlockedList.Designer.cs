namespace PritaVio
{
    partial class fmBlockedList
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lstBlockedItems = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lstBlockedItems
            // 
            this.lstBlockedItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstBlockedItems.HorizontalScrollbar = true;
            this.lstBlockedItems.Name = "lstBlockedItems";
            this.lstBlockedItems.TabIndex = 0;
            this.lstBlockedItems.DoubleClick += new System.EventHandler(this.lstBlockedItems_DoubleClick);
            // 
            // fmBlockedList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 300);
            this.Controls.Add(this.lstBlockedItems);
            this.Name = "fmBlockedList";
            this.Text = "Blocked Items";
            this.Load += new System.EventHandler(this.fmBlockedList_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox lstBlockedItems;
    }
}
