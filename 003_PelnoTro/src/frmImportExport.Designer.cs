namespace PelnoTro
{
    partial class frmImportExport
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.Windows.Forms.TabPage tabImport = new System.Windows.Forms.TabPage();
            this.lstImportRules = new PelnoTro.ucImportOptionRules();
            this.cmbResharing = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbPermission = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnImportBrowse = new System.Windows.Forms.Button();
            this.txtImportFile = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabExport = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkTasks = new System.Windows.Forms.CheckBox();
            this.chkCharts = new System.Windows.Forms.CheckBox();
            this.chkTabStyles = new System.Windows.Forms.CheckBox();
            this.chkXTabSettings = new System.Windows.Forms.CheckBox();
            this.chkUserSurveySettings = new System.Windows.Forms.CheckBox();
            this.chkPackages = new System.Windows.Forms.CheckBox();
            this.chkWeighitngs = new System.Windows.Forms.CheckBox();
            this.chkPortfolios = new System.Windows.Forms.CheckBox();
            this.chkProfiles = new System.Windows.Forms.CheckBox();
            this.chkSubPops = new System.Windows.Forms.CheckBox();
            this.chkVariables = new System.Windows.Forms.CheckBox();
            this.cmbUsers = new System.Windows.Forms.ComboBox();
            this.cmbSurveys = new System.Windows.Forms.ComboBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnAction = new System.Windows.Forms.Button();
            tabImport.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabExport.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabImport
            // 
            tabImport.Controls.Add(this.lstImportRules);
            tabImport.Controls.Add(this.cmbResharing);
            tabImport.Controls.Add(this.label2);
            tabImport.Controls.Add(this.cmbPermission);
            tabImport.Controls.Add(this.label1);
            tabImport.Controls.Add(this.btnImportBrowse);
            tabImport.Controls.Add(this.txtImportFile);
            tabImport.Location = new System.Drawing.Point(4, 22);
            tabImport.Name = "tabImport";
            tabImport.Padding = new System.Windows.Forms.Padding(3);
            tabImport.Size = new System.Drawing.Size(495, 481);
            tabImport.TabIndex = 1;
            tabImport.Text = "Import";
            tabImport.UseVisualStyleBackColor = true;
            // 
            // lstImportRules
            // 
            this.lstImportRules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lstImportRules.Location = new System.Drawing.Point(10, 46);
            this.lstImportRules.Name = "lstImportRules";
            this.lstImportRules.Size = new System.Drawing.Size(461, 389);
            this.lstImportRules.TabIndex = 5;
            // 
            // cmbResharing
            // 
            this.cmbResharing.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbResharing.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbResharing.FormattingEnabled = true;
            this.cmbResharing.Items.AddRange(new object[] {
            "Cannot share",
            "Can share"});
            this.cmbResharing.Location = new System.Drawing.Point(138, 454);
            this.cmbResharing.Name = "cmbResharing";
            this.cmbResharing.Size = new System.Drawing.Size(117, 21);
            this.cmbResharing.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(7, 438);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(342, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "If item already exist for different user, share it with the following options::";
            // 
            // cmbPermission
            // 
            this.cmbPermission.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbPermission.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPermission.FormattingEnabled = true;
            this.cmbPermission.Items.AddRange(new object[] {
            "View only",
            "Can edit",
            "Is owner"});
            this.cmbPermission.Location = new System.Drawing.Point(10, 454);
            this.cmbPermission.Name = "cmbPermission";
            this.cmbPermission.Size = new System.Drawing.Size(115, 21);
            this.cmbPermission.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Importation file:";
            // 
            // btnImportBrowse
            // 
            this.btnImportBrowse.Location = new System.Drawing.Point(396, 18);
            this.btnImportBrowse.Name = "btnImportBrowse";
            this.btnImportBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnImportBrowse.TabIndex = 1;
            this.btnImportBrowse.Text = "Browse";
            this.btnImportBrowse.UseVisualStyleBackColor = true;
            this.btnImportBrowse.Click += new System.EventHandler(this.btnImportBrowse_Click);
            // 
            // txtImportFile
            // 
            this.txtImportFile.Location = new System.Drawing.Point(91, 20);
            this.txtImportFile.Name = "txtImportFile";
            this.txtImportFile.ReadOnly = true;
            this.txtImportFile.Size = new System.Drawing.Size(299, 20);
            this.txtImportFile.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabExport);
            this.tabControl1.Controls.Add(tabImport);
            this.tabControl1.Location = new System.Drawing.Point(15, 83);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(503, 507);
            this.tabControl1.TabIndex = 0;
            // 
            // tabExport
            // 
            this.tabExport.Controls.Add(this.groupBox1);
            this.tabExport.Location = new System.Drawing.Point(4, 22);
            this.tabExport.Name = "tabExport";
            this.tabExport.Padding = new System.Windows.Forms.Padding(3);
            this.tabExport.Size = new System.Drawing.Size(495, 481);
            this.tabExport.TabIndex = 0;
            this.tabExport.Text = "Export";
            this.tabExport.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.chkTasks);
            this.groupBox1.Controls.Add(this.chkCharts);
            this.groupBox1.Controls.Add(this.chkTabStyles);
            this.groupBox1.Controls.Add(this.chkXTabSettings);
            this.groupBox1.Controls.Add(this.chkUserSurveySettings);
            this.groupBox1.Controls.Add(this.chkPackages);
            this.groupBox1.Controls.Add(this.chkWeighitngs);
            this.groupBox1.Controls.Add(this.chkPortfolios);
            this.groupBox1.Controls.Add(this.chkProfiles);
            this.groupBox1.Controls.Add(this.chkSubPops);
            this.groupBox1.Controls.Add(this.chkVariables);
            this.groupBox1.Location = new System.Drawing.Point(6, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(474, 303);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Items to export";
            // 
            // chkTasks
            // 
            this.chkTasks.AutoSize = true;
            this.chkTasks.Location = new System.Drawing.Point(20, 273);
            this.chkTasks.Name = "chkTasks";
            this.chkTasks.Size = new System.Drawing.Size(105, 17);
            this.chkTasks.TabIndex = 11;
            this.chkTasks.Text = "Scheduled tasks";
            this.chkTasks.UseVisualStyleBackColor = true;
            this.chkTasks.CheckedChanged += new System.EventHandler(this.chkTasks_CheckedChanged);
            // 
            // chkCharts
            // 
            this.chkCharts.AutoSize = true;
            this.chkCharts.Checked = true;
            this.chkCharts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCharts.Location = new System.Drawing.Point(20, 227);
            this.chkCharts.Name = "chkCharts";
            this.chkCharts.Size = new System.Drawing.Size(191, 17);
            this.chkCharts.TabIndex = 10;
            this.chkCharts.Text = "Chart templates (found in portfolios)";
            this.chkCharts.UseVisualStyleBackColor = true;
            this.chkCharts.CheckedChanged += new System.EventHandler(this.chkCharts_CheckedChanged);
            // 
            // chkTabStyles
            // 
            this.chkTabStyles.AutoSize = true;
            this.chkTabStyles.Checked = true;
            this.chkTabStyles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkTabStyles.Location = new System.Drawing.Point(20, 203);
            this.chkTabStyles.Name = "chkTabStyles";
            this.chkTabStyles.Size = new System.Drawing.Size(174, 17);
            this.chkTabStyles.TabIndex = 9;
            this.chkTabStyles.Text = "Table styles (found in portfolios)";
            this.chkTabStyles.UseVisualStyleBackColor = true;
            this.chkTabStyles.CheckedChanged += new System.EventHandler(this.chkTabStyles_CheckedChanged);
            // 
            // chkXTabSettings
            // 
            this.chkXTabSettings.AutoSize = true;
            this.chkXTabSettings.Checked = true;
            this.chkXTabSettings.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkXTabSettings.Location = new System.Drawing.Point(20, 180);
            this.chkXTabSettings.Name = "chkXTabSettings";
            this.chkXTabSettings.Size = new System.Drawing.Size(201, 17);
            this.chkXTabSettings.TabIndex = 8;
            this.chkXTabSettings.Text = "Cross-tab settings (found in portfolios)";
            this.chkXTabSettings.UseVisualStyleBackColor = true;
            this.chkXTabSettings.CheckedChanged += new System.EventHandler(this.chkXTabSettings_CheckedChanged);
            // 
            // chkUserSurveySettings
            // 
            this.chkUserSurveySettings.AutoSize = true;
            this.chkUserSurveySettings.Checked = true;
            this.chkUserSurveySettings.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUserSurveySettings.Location = new System.Drawing.Point(20, 250);
            this.chkUserSurveySettings.Name = "chkUserSurveySettings";
            this.chkUserSurveySettings.Size = new System.Drawing.Size(125, 17);
            this.chkUserSurveySettings.TabIndex = 7;
            this.chkUserSurveySettings.Text = "User/Survey settings";
            this.chkUserSurveySettings.UseVisualStyleBackColor = true;
            this.chkUserSurveySettings.CheckedChanged += new System.EventHandler(this.chkUserSurveySettings_CheckedChanged);
            // 
            // chkPackages
            // 
            this.chkPackages.AutoSize = true;
            this.chkPackages.Checked = true;
            this.chkPackages.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPackages.Location = new System.Drawing.Point(20, 157);
            this.chkPackages.Name = "chkPackages";
            this.chkPackages.Size = new System.Drawing.Size(74, 17);
            this.chkPackages.TabIndex = 6;
            this.chkPackages.Text = "Packages";
            this.chkPackages.UseVisualStyleBackColor = true;
            this.chkPackages.CheckedChanged += new System.EventHandler(this.chkPackages_CheckedChanged);
            // 
            // chkWeighitngs
            // 
            this.chkWeighitngs.AutoSize = true;
            this.chkWeighitngs.Checked = true;
            this.chkWeighitngs.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkWeighitngs.Location = new System.Drawing.Point(20, 87);
            this.chkWeighitngs.Name = "chkWeighitngs";
            this.chkWeighitngs.Size = new System.Drawing.Size(79, 17);
            this.chkWeighitngs.TabIndex = 5;
            this.chkWeighitngs.Text = "Weightings";
            this.chkWeighitngs.UseVisualStyleBackColor = true;
            this.chkWeighitngs.CheckedChanged += new System.EventHandler(this.chkWeighitngs_CheckedChanged);
            // 
            // chkPortfolios
            // 
            this.chkPortfolios.AutoSize = true;
            this.chkPortfolios.Checked = true;
            this.chkPortfolios.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPortfolios.Location = new System.Drawing.Point(20, 110);
            this.chkPortfolios.Name = "chkPortfolios";
            this.chkPortfolios.Size = new System.Drawing.Size(69, 17);
            this.chkPortfolios.TabIndex = 4;
            this.chkPortfolios.Text = "Portfolios";
            this.chkPortfolios.UseVisualStyleBackColor = true;
            this.chkPortfolios.CheckedChanged += new System.EventHandler(this.chkPortfolios_CheckedChanged);
            // 
            // chkProfiles
            // 
            this.chkProfiles.AutoSize = true;
            this.chkProfiles.Checked = true;
            this.chkProfiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkProfiles.Location = new System.Drawing.Point(20, 133);
            this.chkProfiles.Name = "chkProfiles";
            this.chkProfiles.Size = new System.Drawing.Size(120, 17);
            this.chkProfiles.TabIndex = 3;
            this.chkProfiles.Text = "Profiles of questions";
            this.chkProfiles.UseVisualStyleBackColor = true;
            this.chkProfiles.CheckedChanged += new System.EventHandler(this.chkProfiles_CheckedChanged);
            // 
            // chkSubPops
            // 
            this.chkSubPops.AutoSize = true;
            this.chkSubPops.Checked = true;
            this.chkSubPops.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSubPops.Location = new System.Drawing.Point(20, 40);
            this.chkSubPops.Name = "chkSubPops";
            this.chkSubPops.Size = new System.Drawing.Size(102, 17);
            this.chkSubPops.TabIndex = 2;
            this.chkSubPops.Text = "Sub-populations";
            this.chkSubPops.UseVisualStyleBackColor = true;
            this.chkSubPops.CheckedChanged += new System.EventHandler(this.chkSubPops_CheckedChanged);
            // 
            // chkVariables
            // 
            this.chkVariables.AutoSize = true;
            this.chkVariables.Checked = true;
            this.chkVariables.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkVariables.Location = new System.Drawing.Point(20, 63);
            this.chkVariables.Name = "chkVariables";
            this.chkVariables.Size = new System.Drawing.Size(69, 17);
            this.chkVariables.TabIndex = 1;
            this.chkVariables.Text = "Variables";
            this.chkVariables.UseVisualStyleBackColor = true;
            this.chkVariables.CheckedChanged += new System.EventHandler(this.chkVariables_CheckedChanged);
            // 
            // cmbUsers
            // 
            this.cmbUsers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbUsers.FormattingEnabled = true;
            this.cmbUsers.Location = new System.Drawing.Point(15, 12);
            this.cmbUsers.Name = "cmbUsers";
            this.cmbUsers.Size = new System.Drawing.Size(484, 21);
            this.cmbUsers.TabIndex = 3;
            this.cmbUsers.SelectedIndexChanged += new System.EventHandler(this.cmbUsers_SelectedIndexChanged);
            // 
            // cmbSurveys
            // 
            this.cmbSurveys.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSurveys.Enabled = false;
            this.cmbSurveys.FormattingEnabled = true;
            this.cmbSurveys.Location = new System.Drawing.Point(15, 45);
            this.cmbSurveys.Name = "cmbSurveys";
            this.cmbSurveys.Size = new System.Drawing.Size(484, 21);
            this.cmbSurveys.TabIndex = 0;
            this.cmbSurveys.SelectedIndexChanged += new System.EventHandler(this.cmbSurveys_SelectedIndexChanged);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(443, 606);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 6;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnAction
            // 
            this.btnAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAction.Location = new System.Drawing.Point(362, 606);
            this.btnAction.Name = "btnAction";
            this.btnAction.Size = new System.Drawing.Size(75, 23);
            this.btnAction.TabIndex = 7;
            this.btnAction.Text = "Export";
            this.btnAction.UseVisualStyleBackColor = true;
            this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
            // 
            // frmImportExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(530, 641);
            this.Controls.Add(this.cmbUsers);
            this.Controls.Add(this.cmbSurveys);
            this.Controls.Add(this.btnAction);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmImportExport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SyvonixVista Tool ";
            tabImport.ResumeLayout(false);
            tabImport.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabExport.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabExport;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox chkXTabSettings;
        private System.Windows.Forms.CheckBox chkUserSurveySettings;
        private System.Windows.Forms.CheckBox chkPackages;
        private System.Windows.Forms.CheckBox chkWeighitngs;
        private System.Windows.Forms.CheckBox chkPortfolios;
        private System.Windows.Forms.CheckBox chkProfiles;
        private System.Windows.Forms.CheckBox chkSubPops;
        private System.Windows.Forms.CheckBox chkVariables;
        private System.Windows.Forms.ComboBox cmbSurveys;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnAction;
        private System.Windows.Forms.CheckBox chkCharts;
        private System.Windows.Forms.CheckBox chkTabStyles;
        private System.Windows.Forms.CheckBox chkTasks;
        private System.Windows.Forms.ComboBox cmbUsers;
        private System.Windows.Forms.Button btnImportBrowse;
        private System.Windows.Forms.TextBox txtImportFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbResharing;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbPermission;
        private ucImportOptionRules lstImportRules;
    }
}
