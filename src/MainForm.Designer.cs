namespace ExcelMoaddiyan;

partial class MainForm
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        toolStrip = new System.Windows.Forms.ToolStrip();
        lblWorkspace = new System.Windows.Forms.ToolStripLabel();
        cmbWorkspace = new System.Windows.Forms.ToolStripComboBox();
        btnRefreshWorkspaces = new System.Windows.Forms.ToolStripButton();
        btnLogout = new System.Windows.Forms.ToolStripButton();
        status = new System.Windows.Forms.StatusStrip();
        lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
        lblSpring = new System.Windows.Forms.ToolStripStatusLabel();
        lblDuration = new System.Windows.Forms.ToolStripStatusLabel();
        lblMapping = new System.Windows.Forms.Label();
        cmbMapping = new System.Windows.Forms.ComboBox();
        btnRefreshMappings = new System.Windows.Forms.Button();
        btnAddMapping = new System.Windows.Forms.Button();
        btnImportExcel = new System.Windows.Forms.Button();
        lblIgnoreTopRows = new System.Windows.Forms.Label();
        numIgnoreTopRows = new System.Windows.Forms.NumericUpDown();
        lblNotice = new System.Windows.Forms.Label();
        numMaxInvoiceSave = new System.Windows.Forms.NumericUpDown();
        lblMaxInvoiceSave = new System.Windows.Forms.Label();
        toolStrip.SuspendLayout();
        status.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)numIgnoreTopRows).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numMaxInvoiceSave).BeginInit();
        SuspendLayout();
        // 
        // toolStrip
        // 
        toolStrip.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { lblWorkspace, cmbWorkspace, btnRefreshWorkspaces, btnLogout });
        toolStrip.Location = new System.Drawing.Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Size = new System.Drawing.Size(761, 25);
        toolStrip.TabIndex = 0;
        toolStrip.Text = "نوار ابزار";
        // 
        // lblWorkspace
        // 
        lblWorkspace.Name = "lblWorkspace";
        lblWorkspace.Size = new System.Drawing.Size(45, 22);
        lblWorkspace.Text = "شرکت:";
        // 
        // cmbWorkspace
        // 
        cmbWorkspace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cmbWorkspace.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        cmbWorkspace.Name = "cmbWorkspace";
        cmbWorkspace.Size = new System.Drawing.Size(200, 25);
        cmbWorkspace.SelectedIndexChanged += cmbWorkspace_SelectedIndexChanged;
        // 
        // btnRefreshWorkspaces
        // 
        btnRefreshWorkspaces.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        btnRefreshWorkspaces.Image = (System.Drawing.Image)resources.GetObject("btnRefreshWorkspaces.Image");
        btnRefreshWorkspaces.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnRefreshWorkspaces.Name = "btnRefreshWorkspaces";
        btnRefreshWorkspaces.Size = new System.Drawing.Size(56, 22);
        btnRefreshWorkspaces.Text = "به‌روزآوری";
        btnRefreshWorkspaces.Click += btnRefreshWorkspaces_Click;
        // 
        // btnLogout
        // 
        btnLogout.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        btnLogout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        btnLogout.Image = (System.Drawing.Image)resources.GetObject("btnLogout.Image");
        btnLogout.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnLogout.Name = "btnLogout";
        btnLogout.Size = new System.Drawing.Size(86, 22);
        btnLogout.Text = "خروج از حساب";
        btnLogout.Click += btnLogout_Click;
        // 
        // status
        // 
        status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { lblStatus, lblSpring, lblDuration });
        status.Location = new System.Drawing.Point(0, 262);
        status.Name = "status";
        status.Size = new System.Drawing.Size(761, 22);
        status.TabIndex = 2;
        status.Text = "statusStrip1";
        // 
        // lblStatus
        // 
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new System.Drawing.Size(32, 17);
        lblStatus.Text = "آماده";
        // 
        // lblSpring
        // 
        lblSpring.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        lblSpring.Name = "lblSpring";
        lblSpring.Size = new System.Drawing.Size(626, 17);
        lblSpring.Spring = true;
        // 
        // lblDuration
        // 
        lblDuration.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        lblDuration.Name = "lblDuration";
        lblDuration.Size = new System.Drawing.Size(57, 17);
        lblDuration.Text = "00:00:00";
        // 
        // lblMapping
        // 
        lblMapping.AutoSize = true;
        lblMapping.Location = new System.Drawing.Point(12, 40);
        lblMapping.Name = "lblMapping";
        lblMapping.Size = new System.Drawing.Size(121, 14);
        lblMapping.TabIndex = 3;
        lblMapping.Text = "تنظیمات ورود از اکسل:";
        // 
        // cmbMapping
        // 
        cmbMapping.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cmbMapping.FormattingEnabled = true;
        cmbMapping.Location = new System.Drawing.Point(139, 37);
        cmbMapping.Name = "cmbMapping";
        cmbMapping.Size = new System.Drawing.Size(500, 22);
        cmbMapping.TabIndex = 4;
        cmbMapping.SelectedIndexChanged += cmbMapping_SelectedIndexChanged;
        // 
        // btnRefreshMappings
        // 
        btnRefreshMappings.Location = new System.Drawing.Point(645, 37);
        btnRefreshMappings.Name = "btnRefreshMappings";
        btnRefreshMappings.Size = new System.Drawing.Size(75, 23);
        btnRefreshMappings.TabIndex = 5;
        btnRefreshMappings.Text = "به‌روزآوری";
        btnRefreshMappings.UseVisualStyleBackColor = true;
        btnRefreshMappings.Click += btnRefreshMappings_Click;
        // 
        // btnAddMapping
        // 
        btnAddMapping.Location = new System.Drawing.Point(726, 37);
        btnAddMapping.Name = "btnAddMapping";
        btnAddMapping.Size = new System.Drawing.Size(26, 23);
        btnAddMapping.TabIndex = 6;
        btnAddMapping.Text = "+";
        btnAddMapping.UseVisualStyleBackColor = true;
        btnAddMapping.Click += btnAddMapping_Click;
        // 
        // btnImportExcel
        // 
        btnImportExcel.Location = new System.Drawing.Point(9, 169);
        btnImportExcel.Name = "btnImportExcel";
        btnImportExcel.Size = new System.Drawing.Size(740, 47);
        btnImportExcel.TabIndex = 7;
        btnImportExcel.Text = "انتخاب فایل اکسل و ورود اطلاعات";
        btnImportExcel.UseVisualStyleBackColor = true;
        btnImportExcel.Click += btnImportExcel_Click;
        // 
        // lblIgnoreTopRows
        // 
        lblIgnoreTopRows.AutoSize = true;
        lblIgnoreTopRows.Location = new System.Drawing.Point(12, 68);
        lblIgnoreTopRows.Name = "lblIgnoreTopRows";
        lblIgnoreTopRows.Size = new System.Drawing.Size(181, 14);
        lblIgnoreTopRows.TabIndex = 8;
        lblIgnoreTopRows.Text = "تعداد سطور صرف نظر شده از ابتدا:";
        // 
        // numIgnoreTopRows
        // 
        numIgnoreTopRows.Location = new System.Drawing.Point(199, 66);
        numIgnoreTopRows.Name = "numIgnoreTopRows";
        numIgnoreTopRows.Size = new System.Drawing.Size(120, 22);
        numIgnoreTopRows.TabIndex = 9;
        // 
        // lblNotice
        // 
        lblNotice.AutoSize = true;
        lblNotice.Location = new System.Drawing.Point(12, 97);
        lblNotice.Name = "lblNotice";
        lblNotice.Size = new System.Drawing.Size(311, 14);
        lblNotice.TabIndex = 10;
        lblNotice.Text = "اطلاعات از برگهٔ اول فایل و به تعداد کل ردیف‌ها وارد می‌شود.";
        // 
        // numMaxInvoiceSave
        // 
        numMaxInvoiceSave.Location = new System.Drawing.Point(234, 124);
        numMaxInvoiceSave.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
        numMaxInvoiceSave.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        numMaxInvoiceSave.Name = "numMaxInvoiceSave";
        numMaxInvoiceSave.Size = new System.Drawing.Size(85, 22);
        numMaxInvoiceSave.TabIndex = 12;
        numMaxInvoiceSave.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // lblMaxInvoiceSave
        // 
        lblMaxInvoiceSave.AutoSize = true;
        lblMaxInvoiceSave.Location = new System.Drawing.Point(12, 126);
        lblMaxInvoiceSave.Name = "lblMaxInvoiceSave";
        lblMaxInvoiceSave.Size = new System.Drawing.Size(216, 14);
        lblMaxInvoiceSave.TabIndex = 11;
        lblMaxInvoiceSave.Text = "حداکثر ذخیرهٔ صورتحساب در هر فراخوانی:";
        // 
        // MainForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(761, 284);
        Controls.Add(numMaxInvoiceSave);
        Controls.Add(lblMaxInvoiceSave);
        Controls.Add(lblNotice);
        Controls.Add(numIgnoreTopRows);
        Controls.Add(lblIgnoreTopRows);
        Controls.Add(btnImportExcel);
        Controls.Add(btnAddMapping);
        Controls.Add(btnRefreshMappings);
        Controls.Add(cmbMapping);
        Controls.Add(lblMapping);
        Controls.Add(status);
        Controls.Add(toolStrip);
        Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        Name = "MainForm";
        RightToLeft = System.Windows.Forms.RightToLeft.Yes;
        RightToLeftLayout = true;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "تدبیر مؤدیان - ورود از اکسل";
        Load += MainForm_Load;
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        status.ResumeLayout(false);
        status.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)numIgnoreTopRows).EndInit();
        ((System.ComponentModel.ISupportInitialize)numMaxInvoiceSave).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }


    private System.Windows.Forms.ToolStrip toolStrip;
    private System.Windows.Forms.ToolStripLabel lblWorkspace;
    private System.Windows.Forms.ToolStripComboBox cmbWorkspace;
    private System.Windows.Forms.ToolStripButton btnLogout;
    private System.Windows.Forms.StatusStrip status;
    private System.Windows.Forms.ToolStripStatusLabel lblStatus;
    private System.Windows.Forms.ToolStripButton btnRefreshWorkspaces;
    private System.Windows.Forms.Label lblMapping;
    private System.Windows.Forms.ComboBox cmbMapping;
    private System.Windows.Forms.Button btnRefreshMappings;
    private System.Windows.Forms.Button btnAddMapping;
    private System.Windows.Forms.Button btnImportExcel;
    private System.Windows.Forms.Label lblIgnoreTopRows;
    private System.Windows.Forms.NumericUpDown numIgnoreTopRows;
    private System.Windows.Forms.Label lblNotice;
    private System.Windows.Forms.NumericUpDown numMaxInvoiceSave;
    private System.Windows.Forms.Label lblMaxInvoiceSave;
    private System.Windows.Forms.ToolStripStatusLabel lblSpring;
    private System.Windows.Forms.ToolStripStatusLabel lblDuration;

    #endregion
}
