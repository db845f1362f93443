namespace wxocr
{
    partial class Form1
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
            this.btnRunOCR = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnRunOCR
            // 
            this.btnRunOCR.Location = new System.Drawing.Point(47, 17);
            this.btnRunOCR.Name = "btnRunOCR";
            this.btnRunOCR.Size = new System.Drawing.Size(122, 23);
            this.btnRunOCR.TabIndex = 0;
            this.btnRunOCR.Text = "OCR2剪切板";
            this.btnRunOCR.UseVisualStyleBackColor = true;
            this.btnRunOCR.Visible = false;
            this.btnRunOCR.Click += new System.EventHandler(this.btnRunOCR_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(217, 74);
            this.Controls.Add(this.btnRunOCR);
            this.Name = "Form1";
            this.Text = "WXOCR";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnRunOCR;
    }
}
