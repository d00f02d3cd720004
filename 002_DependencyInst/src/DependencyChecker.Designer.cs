namespace DependencyInst {
    partial class DependencyChecker {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.UserMessagePrompt = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // UserMessagePrompt
            // 
            this.UserMessagePrompt.AutoSize = true;
            this.UserMessagePrompt.Location = new System.Drawing.Point(27, 32);
            this.UserMessagePrompt.Name = "UserMessagePrompt";
            this.UserMessagePrompt.Size = new System.Drawing.Size(54, 13);
            this.UserMessagePrompt.TabIndex = 0;
            this.UserMessagePrompt.Text = "Loading...";
            // 
            // DependencyChecker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 79);
            this.Controls.Add(this.UserMessagePrompt);
            this.Name = "DependencyChecker";
            this.Text = "DependencyChecker";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label UserMessagePrompt;
    }
}
