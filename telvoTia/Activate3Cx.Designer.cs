namespace telvoTia
{
	partial class Activate3Cx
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Activate3Cx));
			Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle1 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
			Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle2 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
			this.label1 = new Gizmox.WebGUI.Forms.Label();
			this.groupBox1 = new Gizmox.WebGUI.Forms.GroupBox();
			this.label2 = new Gizmox.WebGUI.Forms.Label();
			this.pictureBox1 = new Gizmox.WebGUI.Forms.PictureBox();
			this.label10 = new Gizmox.WebGUI.Forms.Label();
			this.label9 = new Gizmox.WebGUI.Forms.Label();
			this.licKeyLabel = new Gizmox.WebGUI.Forms.Label();
			this.upgradeInsLabel = new Gizmox.WebGUI.Forms.Label();
			this.label12 = new Gizmox.WebGUI.Forms.Label();
			this.supportLabel = new Gizmox.WebGUI.Forms.Label();
			this.productLabel = new Gizmox.WebGUI.Forms.Label();
			this.versNumberLabel = new Gizmox.WebGUI.Forms.Label();
			this.label4 = new Gizmox.WebGUI.Forms.Label();
			this.label3 = new Gizmox.WebGUI.Forms.Label();
			this.groupBox2 = new Gizmox.WebGUI.Forms.GroupBox();
			this.licenseLabel = new Gizmox.WebGUI.Forms.Label();
			this.licKeyTextBox = new Gizmox.WebGUI.Forms.TextBox();
			this.groupBox3 = new Gizmox.WebGUI.Forms.GroupBox();
			this.countryLabel = new Gizmox.WebGUI.Forms.Label();
			this.emailLabel = new Gizmox.WebGUI.Forms.Label();
			this.phoneLabel = new Gizmox.WebGUI.Forms.Label();
			this.contactLabel = new Gizmox.WebGUI.Forms.Label();
			this.companyLabel = new Gizmox.WebGUI.Forms.Label();
			this.countryComboBox = new Gizmox.WebGUI.Forms.ComboBox();
			this.emailTextBox = new Gizmox.WebGUI.Forms.TextBox();
			this.phoneTextBox = new Gizmox.WebGUI.Forms.TextBox();
			this.contactTextBox = new Gizmox.WebGUI.Forms.TextBox();
			this.companyTextBox = new Gizmox.WebGUI.Forms.TextBox();
			this.freeVersButton = new Gizmox.WebGUI.Forms.Button();
			this.activateButton = new Gizmox.WebGUI.Forms.Button();
			this.cancelButton = new Gizmox.WebGUI.Forms.Button();
			this.panel1 = new Gizmox.WebGUI.Forms.Panel();
			this.phonePictureBox = new Gizmox.WebGUI.Forms.PictureBox();
			this.resellerGroupBox = new Gizmox.WebGUI.Forms.GroupBox();
			this.ressellerTextBox = new Gizmox.WebGUI.Forms.TextBox();
			this.ressellerLabel = new Gizmox.WebGUI.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label1.Location = new System.Drawing.Point(27, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(843, 15);
			this.label1.TabIndex = 0;
			resources.ApplyResources(this.label1, "label1");
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left)
				| Gizmox.WebGUI.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.pictureBox1);
			this.groupBox1.Controls.Add(this.label10);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.licKeyLabel);
			this.groupBox1.Controls.Add(this.upgradeInsLabel);
			this.groupBox1.Controls.Add(this.label12);
			this.groupBox1.Controls.Add(this.supportLabel);
			this.groupBox1.Controls.Add(this.productLabel);
			this.groupBox1.Controls.Add(this.versNumberLabel);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
			this.groupBox1.Location = new System.Drawing.Point(5, 27);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(853, 166);
			this.groupBox1.TabIndex = 1;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			// 
			// label2
			// 
			this.label2.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left)
				| Gizmox.WebGUI.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(28, 125);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(766, 25);
			this.label2.TabIndex = 0;
			resources.ApplyResources(this.label2, "label2");
			// 
			// pictureBox1
			// 
			iconResourceHandle1.File = "info.gif";
			this.pictureBox1.Image = iconResourceHandle1;
			this.pictureBox1.Location = new System.Drawing.Point(6, 125);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(16, 16);
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.TabIndex = 1;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(6, 61);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(391, 14);
			this.label10.TabIndex = 0;
			resources.ApplyResources(this.label10, "label10");
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(6, 82);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(391, 14);
			this.label9.TabIndex = 0;
			resources.ApplyResources(this.label9, "label9");
			// 
			// licKeyLabel
			// 
			this.licKeyLabel.Location = new System.Drawing.Point(403, 102);
			this.licKeyLabel.Name = "licKeyLabel";
			this.licKeyLabel.Size = new System.Drawing.Size(391, 14);
			this.licKeyLabel.TabIndex = 0;
			resources.ApplyResources(this.licKeyLabel, "licKeyLabel");
			// 
			// upgradeInsLabel
			// 
			this.upgradeInsLabel.Location = new System.Drawing.Point(403, 82);
			this.upgradeInsLabel.Name = "upgradeInsLabel";
			this.upgradeInsLabel.Size = new System.Drawing.Size(391, 14);
			this.upgradeInsLabel.TabIndex = 0;
			resources.ApplyResources(this.upgradeInsLabel, "upgradeInsLabel");
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(6, 102);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(391, 14);
			this.label12.TabIndex = 0;
			resources.ApplyResources(this.label12, "label12");
			// 
			// supportLabel
			// 
			this.supportLabel.Location = new System.Drawing.Point(403, 61);
			this.supportLabel.Name = "supportLabel";
			this.supportLabel.Size = new System.Drawing.Size(391, 14);
			this.supportLabel.TabIndex = 0;
			resources.ApplyResources(this.supportLabel, "supportLabel");
			// 
			// productLabel
			// 
			this.productLabel.Location = new System.Drawing.Point(403, 19);
			this.productLabel.Name = "productLabel";
			this.productLabel.Size = new System.Drawing.Size(391, 14);
			this.productLabel.TabIndex = 0;
			resources.ApplyResources(this.productLabel, "productLabel");
			// 
			// versNumberLabel
			// 
			this.versNumberLabel.Location = new System.Drawing.Point(403, 40);
			this.versNumberLabel.Name = "versNumberLabel";
			this.versNumberLabel.Size = new System.Drawing.Size(391, 14);
			this.versNumberLabel.TabIndex = 0;
			resources.ApplyResources(this.versNumberLabel, "versNumberLabel");
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(6, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(391, 14);
			this.label4.TabIndex = 0;
			resources.ApplyResources(this.label4, "label4");
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(6, 19);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(391, 14);
			this.label3.TabIndex = 0;
			resources.ApplyResources(this.label3, "label3");
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left)
				| Gizmox.WebGUI.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.licenseLabel);
			this.groupBox2.Controls.Add(this.licKeyTextBox);
			this.groupBox2.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
			this.groupBox2.Location = new System.Drawing.Point(5, 209);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(853, 49);
			this.groupBox2.TabIndex = 2;
			resources.ApplyResources(this.groupBox2, "groupBox2");
			// 
			// licenseLabel
			// 
			this.licenseLabel.Location = new System.Drawing.Point(6, 19);
			this.licenseLabel.Name = "licenseLabel";
			this.licenseLabel.Size = new System.Drawing.Size(391, 14);
			this.licenseLabel.TabIndex = 0;
			resources.ApplyResources(this.licenseLabel, "licenseLabel");
			// 
			// licKeyTextBox
			// 
			this.licKeyTextBox.Location = new System.Drawing.Point(406, 16);
			this.licKeyTextBox.Name = "licKeyTextBox";
			this.licKeyTextBox.Size = new System.Drawing.Size(250, 20);
			this.licKeyTextBox.TabIndex = 1;
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left)
				| Gizmox.WebGUI.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.Add(this.countryLabel);
			this.groupBox3.Controls.Add(this.emailLabel);
			this.groupBox3.Controls.Add(this.phoneLabel);
			this.groupBox3.Controls.Add(this.contactLabel);
			this.groupBox3.Controls.Add(this.companyLabel);
			this.groupBox3.Controls.Add(this.countryComboBox);
			this.groupBox3.Controls.Add(this.emailTextBox);
			this.groupBox3.Controls.Add(this.phoneTextBox);
			this.groupBox3.Controls.Add(this.contactTextBox);
			this.groupBox3.Controls.Add(this.companyTextBox);
			this.groupBox3.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
			this.groupBox3.Location = new System.Drawing.Point(5, 274);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(853, 141);
			this.groupBox3.TabIndex = 3;
			resources.ApplyResources(this.groupBox3, "groupBox3");
			// 
			// countryLabel
			// 
			this.countryLabel.Location = new System.Drawing.Point(6, 112);
			this.countryLabel.Name = "countryLabel";
			this.countryLabel.Size = new System.Drawing.Size(391, 14);
			this.countryLabel.TabIndex = 0;
			resources.ApplyResources(this.countryLabel, "countryLabel");
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point(6, 65);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size(391, 14);
			this.emailLabel.TabIndex = 0;
			resources.ApplyResources(this.emailLabel, "emailLabel");
			// 
			// phoneLabel
			// 
			this.phoneLabel.Location = new System.Drawing.Point(6, 88);
			this.phoneLabel.Name = "phoneLabel";
			this.phoneLabel.Size = new System.Drawing.Size(391, 14);
			this.phoneLabel.TabIndex = 0;
			resources.ApplyResources(this.phoneLabel, "phoneLabel");
			// 
			// contactLabel
			// 
			this.contactLabel.Location = new System.Drawing.Point(6, 42);
			this.contactLabel.Name = "contactLabel";
			this.contactLabel.Size = new System.Drawing.Size(391, 14);
			this.contactLabel.TabIndex = 0;
			resources.ApplyResources(this.contactLabel, "contactLabel");
			// 
			// companyLabel
			// 
			this.companyLabel.Location = new System.Drawing.Point(6, 19);
			this.companyLabel.Name = "companyLabel";
			this.companyLabel.Size = new System.Drawing.Size(391, 14);
			this.companyLabel.TabIndex = 0;
			resources.ApplyResources(this.companyLabel, "companyLabel");
			// 
			// countryComboBox
			// 
			this.countryComboBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.Fixed3D;
			this.countryComboBox.DropDownStyle = Gizmox.WebGUI.Forms.ComboBoxStyle.DropDownList;
			this.countryComboBox.DropDownWidth = 250;
			this.countryComboBox.Location = new System.Drawing.Point(406, 108);
			this.countryComboBox.Name = "countryComboBox";
			this.countryComboBox.Size = new System.Drawing.Size(250, 21);
			this.countryComboBox.TabIndex = 6;
			// 
			// emailTextBox
			// 
			this.emailTextBox.Location = new System.Drawing.Point(406, 62);
			this.emailTextBox.Name = "emailTextBox";
			this.emailTextBox.Size = new System.Drawing.Size(250, 20);
			this.emailTextBox.TabIndex = 4;
			// 
			// phoneTextBox
			// 
			this.phoneTextBox.Location = new System.Drawing.Point(406, 85);
			this.phoneTextBox.Name = "phoneTextBox";
			this.phoneTextBox.Size = new System.Drawing.Size(250, 20);
			this.phoneTextBox.TabIndex = 5;
			// 
			// contactTextBox
			// 
			this.contactTextBox.Location = new System.Drawing.Point(406, 39);
			this.contactTextBox.Name = "contactTextBox";
			this.contactTextBox.Size = new System.Drawing.Size(250, 20);
			this.contactTextBox.TabIndex = 3;
			// 
			// companyTextBox
			// 
			this.companyTextBox.Location = new System.Drawing.Point(406, 16);
			this.companyTextBox.Name = "companyTextBox";
			this.companyTextBox.Size = new System.Drawing.Size(250, 20);
			this.companyTextBox.TabIndex = 2;
			// 
			// freeVersButton
			// 
			this.freeVersButton.Location = new System.Drawing.Point(54, 5);
			this.freeVersButton.Name = "freeVersButton";
			this.freeVersButton.Size = new System.Drawing.Size(89, 23);
			this.freeVersButton.TabIndex = 10;
			resources.ApplyResources(this.freeVersButton, "freeVersButton");
			this.freeVersButton.Click += new System.EventHandler(this.freeVersButton_Click);
			// 
			// activateButton
			// 
			this.activateButton.Location = new System.Drawing.Point(149, 5);
			this.activateButton.Name = "activateButton";
			this.activateButton.Size = new System.Drawing.Size(89, 23);
			this.activateButton.TabIndex = 11;
			resources.ApplyResources(this.activateButton, "activateButton");
			this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(244, 5);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(89, 23);
			this.cancelButton.TabIndex = 12;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.activateButton);
			this.panel1.Controls.Add(this.freeVersButton);
			this.panel1.Controls.Add(this.cancelButton);
			this.panel1.Location = new System.Drawing.Point(515, 487);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(343, 31);
			this.panel1.TabIndex = 9;
			// 
			// phonePictureBox
			// 
			iconResourceHandle2.File = "Activate_License-16x16.png";
			this.phonePictureBox.Image = iconResourceHandle2;
			this.phonePictureBox.Location = new System.Drawing.Point(5, 5);
			this.phonePictureBox.Name = "phonePictureBox";
			this.phonePictureBox.Size = new System.Drawing.Size(16, 16);
			resources.ApplyResources(this.phonePictureBox, "phonePictureBox");
			this.phonePictureBox.TabIndex = 0;
			// 
			// resellerGroupBox
			// 
			this.resellerGroupBox.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left)
				| Gizmox.WebGUI.Forms.AnchorStyles.Right)));
			this.resellerGroupBox.Controls.Add(this.ressellerTextBox);
			this.resellerGroupBox.Controls.Add(this.ressellerLabel);
			this.resellerGroupBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
			this.resellerGroupBox.Location = new System.Drawing.Point(5, 432);
			this.resellerGroupBox.Name = "resellerGroupBox";
			this.resellerGroupBox.Size = new System.Drawing.Size(853, 49);
			this.resellerGroupBox.TabIndex = 7;
			resources.ApplyResources(this.resellerGroupBox, "resellerGroupBox");
			// 
			// ressellerTextBox
			// 
			this.ressellerTextBox.Location = new System.Drawing.Point(406, 16);
			this.ressellerTextBox.Name = "ressellerTextBox";
			this.ressellerTextBox.Size = new System.Drawing.Size(250, 20);
			this.ressellerTextBox.TabIndex = 8;
			// 
			// ressellerLabel
			// 
			this.ressellerLabel.Location = new System.Drawing.Point(6, 19);
			this.ressellerLabel.Name = "ressellerLabel";
			this.ressellerLabel.Size = new System.Drawing.Size(391, 14);
			this.ressellerLabel.TabIndex = 0;
			resources.ApplyResources(this.ressellerLabel, "ressellerLabel");
			// 
			// Activate3Cx
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.resellerGroupBox);
			this.Controls.Add(this.phonePictureBox);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Size = new System.Drawing.Size(886, 557);
			this.ResumeLayout(false);

		}

		private Gizmox.WebGUI.Forms.Label label1;
		private Gizmox.WebGUI.Forms.GroupBox groupBox1;
		private Gizmox.WebGUI.Forms.Label label4;
		private Gizmox.WebGUI.Forms.Label label3;
		private Gizmox.WebGUI.Forms.Label label10;
		private Gizmox.WebGUI.Forms.Label label9;
		private Gizmox.WebGUI.Forms.Label upgradeInsLabel;
		private Gizmox.WebGUI.Forms.Label supportLabel;
		private Gizmox.WebGUI.Forms.Label productLabel;
		private Gizmox.WebGUI.Forms.Label versNumberLabel;
		private Gizmox.WebGUI.Forms.Label licKeyLabel;
		private Gizmox.WebGUI.Forms.Label label12;
		private Gizmox.WebGUI.Forms.GroupBox groupBox2;
		private Gizmox.WebGUI.Forms.TextBox licKeyTextBox;
		private Gizmox.WebGUI.Forms.Label licenseLabel;
		private Gizmox.WebGUI.Forms.GroupBox groupBox3;
		private Gizmox.WebGUI.Forms.Label companyLabel;
		private Gizmox.WebGUI.Forms.ComboBox countryComboBox;
		private Gizmox.WebGUI.Forms.Label countryLabel;
		private Gizmox.WebGUI.Forms.Label emailLabel;
		private Gizmox.WebGUI.Forms.TextBox emailTextBox;
		private Gizmox.WebGUI.Forms.TextBox phoneTextBox;
		private Gizmox.WebGUI.Forms.Label phoneLabel;
		private Gizmox.WebGUI.Forms.Label contactLabel;
		private Gizmox.WebGUI.Forms.TextBox contactTextBox;
		private Gizmox.WebGUI.Forms.TextBox companyTextBox;
		private Gizmox.WebGUI.Forms.Button freeVersButton;
		private Gizmox.WebGUI.Forms.Button activateButton;
		private Gizmox.WebGUI.Forms.Button cancelButton;
		private Gizmox.WebGUI.Forms.Panel panel1;
		private Gizmox.WebGUI.Forms.PictureBox phonePictureBox;
		private Gizmox.WebGUI.Forms.Label label2;
		private Gizmox.WebGUI.Forms.PictureBox pictureBox1;
		private Gizmox.WebGUI.Forms.GroupBox resellerGroupBox;
		private Gizmox.WebGUI.Forms.TextBox ressellerTextBox;
		private Gizmox.WebGUI.Forms.Label ressellerLabel;
	}
}
