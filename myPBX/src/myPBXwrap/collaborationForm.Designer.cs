namespace myPBXwrap
{
    partial class CollaborationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel collabPanel;
        private System.Windows.Forms.Panel applicationIcon;
        private System.Windows.Forms.ComboBox applicationSelector;
        private System.Windows.Forms.ComboBox participantSelector;
        private System.Windows.Forms.Button controlButton;
        private System.Windows.Forms.Button uncontrolButton;
        private System.Windows.Forms.Button shareButton;
        private System.Windows.Forms.Button unshareButton;
        private System.Windows.Forms.Panel controls;
        private System.Windows.Forms.Panel controlsPart;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebcamForm));
            this.collabPanel = new System.Windows.Forms.Panel();
            this.applicationIcon = new System.Windows.Forms.Panel();
            this.participantSelector = new System.Windows.Forms.ComboBox();
            this.controlButton = new System.Windows.Forms.Button();
            this.uncontrolButton = new System.Windows.Forms.Button();
            this.applicationSelector = new System.Windows.Forms.ComboBox();
            this.shareButton = new System.Windows.Forms.Button();
            this.unshareButton = new System.Windows.Forms.Button();
            this.controls = new System.Windows.Forms.Panel();
            this.controlsPart = new System.Windows.Forms.Panel();
            this.controls.SuspendLayout();
            this.controlsPart.SuspendLayout();
            this.SuspendLayout();
            // 
            // collabPanel
            // 
            this.collabPanel.Location = new System.Drawing.Point(10, 50);
            this.collabPanel.Name = "collabPanel";
            this.collabPanel.Size = new System.Drawing.Size(355, 240);
            this.collabPanel.BackgroundImage = myPBXwrap.Properties.ResourcesIcons.mypbx10_background;
            this.collabPanel.TabIndex = 0;
            // 
            // applicationIcon
            // 
            this.applicationIcon.Location = new System.Drawing.Point(10, 10);
            this.applicationIcon.Name = "applicationIcon";
            this.applicationIcon.Size = new System.Drawing.Size(32, 32);
            this.applicationIcon.BackgroundImage = myPBXwrap.Properties.ResourcesIcons.mypbx10_background;
            this.applicationIcon.TabIndex = 1;

            this.applicationSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.applicationSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.applicationSelector.Location = new System.Drawing.Point(0, 0);
            this.applicationSelector.Name = "applicationSelector";
            this.applicationSelector.Size = new System.Drawing.Size(320, 21);
            this.applicationSelector.TabIndex = 2;
            this.applicationSelector.SelectedIndexChanged += new System.EventHandler(this.applicationSelector_SelectedIndexChanged);
            this.applicationSelector.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.applicationSelector.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBox1_DrawItem);

            this.controls.BackColor = System.Drawing.Color.Transparent;
            this.controls.Controls.Add(applicationSelector);
            this.controls.Location = new System.Drawing.Point(45, 15);
            this.controls.Name = "controls";
            this.controls.Size = new System.Drawing.Size(320, 21);
            this.controls.TabIndex = 3;

            // 
            // shareButton
            // 
            this.shareButton.Location = new System.Drawing.Point(8, 297);
            this.shareButton.Name = "shareButton";
            this.shareButton.Size = new System.Drawing.Size(80, 21);
            this.shareButton.TabIndex = 4;
            this.shareButton.Text = "Share";
            this.shareButton.UseVisualStyleBackColor = true;
            this.shareButton.BackColor = System.Windows.Forms.Button.DefaultBackColor;
            this.shareButton.Click += new System.EventHandler(this.shareButton_Click);
            // 
            // unshareButton
            //
            this.unshareButton.Location = new System.Drawing.Point(8, 297);
            this.unshareButton.Name = "unshareButton";
            this.unshareButton.Size = new System.Drawing.Size(80, 21);
            this.unshareButton.TabIndex = 5;
            this.unshareButton.Text = "Unshare";
            this.unshareButton.UseVisualStyleBackColor = true;
            this.unshareButton.BackColor = System.Windows.Forms.Button.DefaultBackColor;
            this.unshareButton.Click += new System.EventHandler(this.unshareButton_Click);

            this.participantSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.participantSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.participantSelector.Location = new System.Drawing.Point(0, 0);
            this.participantSelector.Name = "participantSelector";
            this.participantSelector.Size = new System.Drawing.Size(200, 21);
            this.participantSelector.TabIndex = 6;
            this.participantSelector.SelectedIndexChanged += new System.EventHandler(this.participantSelector_SelectedIndexChanged);

            this.controlsPart.BackColor = System.Drawing.Color.Transparent;
            this.controlsPart.Controls.Add(participantSelector);
            this.controlsPart.Location = new System.Drawing.Point(10, 335);
            this.controlsPart.Name = "controlsPart";
            this.controlsPart.Size = new System.Drawing.Size(200, 21);
            this.controlsPart.TabIndex = 7;
            this.controlsPart.Visible = false;
            // 
            // controlButton
            // 
            this.controlButton.Location = new System.Drawing.Point(220, 335);
            this.controlButton.Name = "controlButton";
            this.controlButton.Size = new System.Drawing.Size(140, 21);
            this.controlButton.TabIndex = 8;
            this.controlButton.Text = "Give Control";
            this.controlButton.UseVisualStyleBackColor = true;
            this.controlButton.BackColor = System.Windows.Forms.Button.DefaultBackColor;
            this.controlButton.Click += new System.EventHandler(this.controlButton_Click);
            this.controlButton.Visible = false;
            // 
            // uncontrolButton
            // 
            this.uncontrolButton.Location = new System.Drawing.Point(220, 335);
            this.uncontrolButton.Name = "uncontrolButton";
            this.uncontrolButton.Size = new System.Drawing.Size(140, 21);
            this.uncontrolButton.TabIndex = 9;
            this.uncontrolButton.Text = "Remove Control";
            this.uncontrolButton.UseVisualStyleBackColor = true;
            this.uncontrolButton.BackColor = System.Windows.Forms.Button.DefaultBackColor;
            this.uncontrolButton.Click += new System.EventHandler(this.uncontrolButton_Click);
            this.uncontrolButton.Visible = false;



            // 
            // CollaborationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = myPBXwrap.Properties.ResourcesIcons.mypbx10_background;
            this.ClientSize = new System.Drawing.Size(380, 370);
            this.Controls.Add(applicationIcon);
            this.Controls.Add(controls);
            this.Controls.Add(collabPanel);
            this.Controls.Add(shareButton);
            this.Controls.Add(unshareButton);
            this.Controls.Add(this.controlsPart);
            this.Controls.Add(this.controlButton);
            this.Controls.Add(this.uncontrolButton);

            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CollaborationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Application Sharing";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CollaborationForm_FormClosing);
            this.LocationChanged += new System.EventHandler(this.CollaborationForm_LocationOrSizeChanged);
            this.SizeChanged += new System.EventHandler(this.CollaborationForm_LocationOrSizeChanged);
            this.controlsPart.ResumeLayout(false);
            this.controls.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
