namespace telvoTia
{
    public partial class LoginForm
	{
		#region Member objects

		private Gizmox.WebGUI.Forms.Panel panel1;
		private Gizmox.WebGUI.Forms.Panel panel3;
		private Gizmox.WebGUI.Forms.Panel panel2;
		private Gizmox.WebGUI.Forms.Label versionLabel;
		private Gizmox.WebGUI.Forms.Label userNameLabel;
		private Gizmox.WebGUI.Forms.TextBox passwordTextBox;
		private Gizmox.WebGUI.Forms.TextBox userNameTextBox;
		private Gizmox.WebGUI.Forms.Label passLabel;
		private Gizmox.WebGUI.Forms.Button LoginButton;
        private Gizmox.WebGUI.Forms.LinkLabel linkLabel1;
        private Gizmox.WebGUI.Forms.PictureBox pictureBox2;
        private Gizmox.WebGUI.Forms.Label label6;
        private Gizmox.WebGUI.Forms.ComboBox languageComboBox;
        private Gizmox.WebGUI.Forms.ToolTip toolTip1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#endregion

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle1 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            this.panel1 = new Gizmox.WebGUI.Forms.Panel();
            this.versionLabel = new Gizmox.WebGUI.Forms.Label();
            this.languageComboBox = new Gizmox.WebGUI.Forms.ComboBox();
            this.label6 = new Gizmox.WebGUI.Forms.Label();
            this.LoginButton = new Gizmox.WebGUI.Forms.Button();
            this.passwordTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.userNameTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.passLabel = new Gizmox.WebGUI.Forms.Label();
            this.userNameLabel = new Gizmox.WebGUI.Forms.Label();
            this.panel3 = new Gizmox.WebGUI.Forms.Panel();
            this.linkLabel1 = new Gizmox.WebGUI.Forms.LinkLabel();
            this.panel2 = new Gizmox.WebGUI.Forms.Panel();
            this.pictureBox2 = new Gizmox.WebGUI.Forms.PictureBox();
            this.toolTip1 = new Gizmox.WebGUI.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;
            this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel1.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.versionLabel);
            this.panel1.Controls.Add(this.languageComboBox);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.LoginButton);
            this.panel1.Controls.Add(this.passwordTextBox);
            this.panel1.Controls.Add(this.userNameTextBox);
            this.panel1.Controls.Add(this.passLabel);
            this.panel1.Controls.Add(this.userNameLabel);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Location = new System.Drawing.Point(285, 218);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(420, 258);
            this.panel1.TabIndex = 0;
            // 
            // versionLabel
            // 
            this.versionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.versionLabel.Location = new System.Drawing.Point(97, 64);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(302, 14);
            this.versionLabel.TabIndex = 0;
            this.versionLabel.Text = "3CX Phone System Hotel Application v";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // languageComboBox
            // 
            this.languageComboBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.Fixed3D;
            this.languageComboBox.DropDownStyle = Gizmox.WebGUI.Forms.ComboBoxStyle.DropDownList;
            this.languageComboBox.DropDownWidth = 265;
            this.languageComboBox.KeyFilter = Gizmox.WebGUI.Forms.KeyFilter.EnterKey;
            this.languageComboBox.Location = new System.Drawing.Point(97, 92);
            this.languageComboBox.Name = "languageComboBox";
            this.languageComboBox.Size = new System.Drawing.Size(265, 21);
            this.languageComboBox.TabIndex = 0;
            this.languageComboBox.Text = "comboBox1";
            this.languageComboBox.KeyDown += new Gizmox.WebGUI.Forms.KeyEventHandler(this.EnterKeyDown);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(31, 93);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(69, 18);
            this.label6.TabIndex = 2;
            this.label6.Text = "Language:";
            // 
            // LoginButton
            // 
            this.LoginButton.KeyFilter = Gizmox.WebGUI.Forms.KeyFilter.EnterKey;
            this.LoginButton.Location = new System.Drawing.Point(97, 178);
            this.LoginButton.Name = "LoginButton";
            this.LoginButton.Size = new System.Drawing.Size(80, 23);
            this.LoginButton.TabIndex = 3;
            this.LoginButton.Text = "Login";
            this.toolTip1.SetToolTip(this.LoginButton, "Click here to Login");
            this.LoginButton.Click += new System.EventHandler(this.LoginButton_Click);
            this.LoginButton.KeyDown += new Gizmox.WebGUI.Forms.KeyEventHandler(this.EnterKeyDown);
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.KeyFilter = Gizmox.WebGUI.Forms.KeyFilter.EnterKey;
            this.passwordTextBox.Location = new System.Drawing.Point(97, 149);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(265, 20);
            this.passwordTextBox.TabIndex = 2;
            this.passwordTextBox.EnterKeyDown += new Gizmox.WebGUI.Forms.KeyEventHandler(this.EnterKeyDown);
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.KeyFilter = Gizmox.WebGUI.Forms.KeyFilter.EnterKey;
            this.userNameTextBox.Location = new System.Drawing.Point(97, 121);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new System.Drawing.Size(265, 20);
            this.userNameTextBox.TabIndex = 1;
            this.userNameTextBox.EnterKeyDown += new Gizmox.WebGUI.Forms.KeyEventHandler(this.EnterKeyDown);
            // 
            // passLabel
            // 
            this.passLabel.Location = new System.Drawing.Point(31, 151);
            this.passLabel.Name = "passLabel";
            this.passLabel.Size = new System.Drawing.Size(69, 18);
            this.passLabel.TabIndex = 2;
            this.passLabel.Text = "Password:";
            // 
            // userNameLabel
            // 
            this.userNameLabel.Location = new System.Drawing.Point(31, 123);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(69, 18);
            this.userNameLabel.TabIndex = 2;
            this.userNameLabel.Text = "User Name:";
            // 
            // panel3
            // 
            this.panel3.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;
            this.panel3.BackColor = System.Drawing.Color.LightGray;
            this.panel3.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.None;
            this.panel3.Controls.Add(this.linkLabel1);
            this.panel3.Dock = Gizmox.WebGUI.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 228);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(420, 30);
            this.panel3.TabIndex = 10;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(8, 6);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(197, 18);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.Text = "© 2010 Copyright Contoso Telephony";
            this.toolTip1.SetToolTip(this.linkLabel1, "© 2010 Copyright Contoso Telephony");
            // 
            // panel2
            // 
            this.panel2.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.None;
            this.panel2.Controls.Add(this.pictureBox2);
            this.panel2.Dock = Gizmox.WebGUI.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(420, 61);
            this.panel2.TabIndex = 0;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(244)))), ((int)(((byte)(249)))));
            this.pictureBox2.Cursor = Gizmox.WebGUI.Forms.Cursors.Hand;
            iconResourceHandle1.File = "logo.gif";
            this.pictureBox2.Image = iconResourceHandle1;
            this.pictureBox2.Location = new System.Drawing.Point(8, 7);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(113, 46);
            this.pictureBox2.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 5;
            this.toolTip1.SetToolTip(this.pictureBox2, "3CX Phone System");
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // LoginForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel1);
            this.Size = new System.Drawing.Size(944, 678);
            this.Text = "3CX Phone System Hotel Application - Login";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
