namespace IxsaDex
{
    partial class MainWindow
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
            this.components = new System.ComponentModel.Container();
            this.tabs = new System.Windows.Forms.TabControl();
            this.invoicesTab = new System.Windows.Forms.TabPage();
            this.invoicesBrowser = new System.Windows.Forms.WebBrowser();
            this.invoiceList = new System.Windows.Forms.CheckedListBox();
            this.sendButton = new System.Windows.Forms.Button();
            this.associationTab = new System.Windows.Forms.TabPage();
            this.associationBrowser = new System.Windows.Forms.WebBrowser();
            this.supplierList = new System.Windows.Forms.ListBox();
            this.companyLabel = new System.Windows.Forms.Label();
            this.companyBox = new System.Windows.Forms.ComboBox();
            this.accountLabel = new System.Windows.Forms.Label();
            this.accountBox = new System.Windows.Forms.ComboBox();
            this.departmentLabel = new System.Windows.Forms.Label();
            this.departmentBox = new System.Windows.Forms.ComboBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.pipeChecker = new System.Windows.Forms.Timer(this.components);
            this.tabs.SuspendLayout();
            this.invoicesTab.SuspendLayout();
            this.associationTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.invoicesTab);
            this.tabs.Controls.Add(this.associationTab);
            this.tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabs.Location = new System.Drawing.Point(0, 0);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(584, 461);
            this.tabs.TabIndex = 0;
            // 
            // invoicesTab
            // 
            this.invoicesTab.Controls.Add(this.invoicesBrowser);
            this.invoicesTab.Controls.Add(this.invoiceList);
            this.invoicesTab.Controls.Add(this.sendButton);
            this.invoicesTab.Location = new System.Drawing.Point(4, 22);
            this.invoicesTab.Name = "invoicesTab";
            this.invoicesTab.Size = new System.Drawing.Size(576, 435);
            this.invoicesTab.TabIndex = 0;
            this.invoicesTab.Text = "Invoices";
            // 
            // invoicesBrowser
            // 
            this.invoicesBrowser.Location = new System.Drawing.Point(8, 8);
            this.invoicesBrowser.Name = "invoicesBrowser";
            this.invoicesBrowser.Size = new System.Drawing.Size(560, 140);
            this.invoicesBrowser.TabIndex = 0;
            // 
            // invoiceList
            // 
            this.invoiceList.CheckOnClick = true;
            this.invoiceList.Location = new System.Drawing.Point(8, 156);
            this.invoiceList.Name = "invoiceList";
            this.invoiceList.Size = new System.Drawing.Size(560, 229);
            this.invoiceList.TabIndex = 1;
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(408, 395);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(160, 28);
            this.sendButton.TabIndex = 2;
            this.sendButton.Text = "Send";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // associationTab
            // 
            this.associationTab.Controls.Add(this.associationBrowser);
            this.associationTab.Controls.Add(this.supplierList);
            this.associationTab.Controls.Add(this.companyLabel);
            this.associationTab.Controls.Add(this.companyBox);
            this.associationTab.Controls.Add(this.accountLabel);
            this.associationTab.Controls.Add(this.accountBox);
            this.associationTab.Controls.Add(this.departmentLabel);
            this.associationTab.Controls.Add(this.departmentBox);
            this.associationTab.Controls.Add(this.saveButton);
            this.associationTab.Location = new System.Drawing.Point(4, 22);
            this.associationTab.Name = "associationTab";
            this.associationTab.Size = new System.Drawing.Size(576, 435);
            this.associationTab.TabIndex = 1;
            this.associationTab.Text = "Association";
            // 
            // associationBrowser
            // 
            this.associationBrowser.Location = new System.Drawing.Point(8, 8);
            this.associationBrowser.Name = "associationBrowser";
            this.associationBrowser.Size = new System.Drawing.Size(560, 140);
            this.associationBrowser.TabIndex = 0;
            // 
            // supplierList
            // 
            this.supplierList.Location = new System.Drawing.Point(8, 156);
            this.supplierList.Name = "supplierList";
            this.supplierList.Size = new System.Drawing.Size(220, 264);
            this.supplierList.TabIndex = 1;
            this.supplierList.SelectedIndexChanged += new System.EventHandler(this.supplierList_SelectedIndexChanged);
            // 
            // companyLabel
            // 
            this.companyLabel.AutoSize = true;
            this.companyLabel.Location = new System.Drawing.Point(240, 160);
            this.companyLabel.Name = "companyLabel";
            this.companyLabel.Text = "Account Code";
            // 
            // companyBox
            // 
            this.companyBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.companyBox.Location = new System.Drawing.Point(240, 178);
            this.companyBox.Name = "companyBox";
            this.companyBox.Size = new System.Drawing.Size(328, 21);
            this.companyBox.TabIndex = 2;
            this.companyBox.SelectedIndexChanged += new System.EventHandler(this.companyBox_SelectedIndexChanged);
            // 
            // accountLabel
            // 
            this.accountLabel.AutoSize = true;
            this.accountLabel.Location = new System.Drawing.Point(240, 210);
            this.accountLabel.Name = "accountLabel";
            this.accountLabel.Text = "General Ledger Code";
            // 
            // accountBox
            // 
            this.accountBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.accountBox.Location = new System.Drawing.Point(240, 228);
            this.accountBox.Name = "accountBox";
            this.accountBox.Size = new System.Drawing.Size(328, 21);
            this.accountBox.TabIndex = 3;
            // 
            // departmentLabel
            // 
            this.departmentLabel.AutoSize = true;
            this.departmentLabel.Location = new System.Drawing.Point(240, 260);
            this.departmentLabel.Name = "departmentLabel";
            this.departmentLabel.Text = "Department";
            // 
            // departmentBox
            // 
            this.departmentBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.departmentBox.Location = new System.Drawing.Point(240, 278);
            this.departmentBox.Name = "departmentBox";
            this.departmentBox.Size = new System.Drawing.Size(328, 21);
            this.departmentBox.TabIndex = 4;
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(468, 392);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(100, 28);
            this.saveButton.TabIndex = 5;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // pipeChecker
            // 
            this.pipeChecker.Interval = 1000;
            this.pipeChecker.Tick += new System.EventHandler(this.pipeChecker_Tick);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 461);
            this.Controls.Add(this.tabs);
            this.Name = "MainWindow";
            this.Text = "MainWindow";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainWindow_FormClosed);
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.tabs.ResumeLayout(false);
            this.invoicesTab.ResumeLayout(false);
            this.associationTab.ResumeLayout(false);
            this.associationTab.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage invoicesTab;
        private System.Windows.Forms.WebBrowser invoicesBrowser;
        private System.Windows.Forms.CheckedListBox invoiceList;
        private System.Windows.Forms.Button sendButton;
        private System.Windows.Forms.TabPage associationTab;
        private System.Windows.Forms.WebBrowser associationBrowser;
        private System.Windows.Forms.ListBox supplierList;
        private System.Windows.Forms.Label companyLabel;
        private System.Windows.Forms.ComboBox companyBox;
        private System.Windows.Forms.Label accountLabel;
        private System.Windows.Forms.ComboBox accountBox;
        private System.Windows.Forms.Label departmentLabel;
        private System.Windows.Forms.ComboBox departmentBox;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Timer pipeChecker;
    }
}
