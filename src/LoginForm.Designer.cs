namespace ExcelMoaddiyan;

partial class LoginForm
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
        lblUsername = new System.Windows.Forms.Label();
        txtUsername = new System.Windows.Forms.TextBox();
        lblPassword = new System.Windows.Forms.Label();
        txtPassword = new System.Windows.Forms.TextBox();
        btnLogin = new System.Windows.Forms.Button();
        SuspendLayout();
        // 
        // lblUsername
        // 
        lblUsername.AutoSize = true;
        lblUsername.Location = new System.Drawing.Point(12, 18);
        lblUsername.Name = "lblUsername";
        lblUsername.Size = new System.Drawing.Size(65, 14);
        lblUsername.TabIndex = 0;
        lblUsername.Text = "نام کاربری:";
        // 
        // txtUsername
        // 
        txtUsername.Location = new System.Drawing.Point(95, 15);
        txtUsername.Name = "txtUsername";
        txtUsername.RightToLeft = System.Windows.Forms.RightToLeft.No;
        txtUsername.Size = new System.Drawing.Size(200, 22);
        txtUsername.TabIndex = 1;
        // 
        // lblPassword
        // 
        lblPassword.AutoSize = true;
        lblPassword.Location = new System.Drawing.Point(12, 50);
        lblPassword.Name = "lblPassword";
        lblPassword.Size = new System.Drawing.Size(52, 14);
        lblPassword.TabIndex = 2;
        lblPassword.Text = "گذرواژه:";
        // 
        // txtPassword
        // 
        txtPassword.Location = new System.Drawing.Point(95, 47);
        txtPassword.Name = "txtPassword";
        txtPassword.RightToLeft = System.Windows.Forms.RightToLeft.No;
        txtPassword.Size = new System.Drawing.Size(200, 22);
        txtPassword.TabIndex = 3;
        txtPassword.UseSystemPasswordChar = true;
        // 
        // btnLogin
        // 
        btnLogin.Location = new System.Drawing.Point(95, 82);
        btnLogin.Name = "btnLogin";
        btnLogin.Size = new System.Drawing.Size(200, 30);
        btnLogin.TabIndex = 4;
        btnLogin.Text = "ورود";
        btnLogin.UseVisualStyleBackColor = true;
        btnLogin.Click += btnLogin_Click;
        // 
        // LoginForm
        // 
        AcceptButton = btnLogin;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(310, 126);
        Controls.Add(btnLogin);
        Controls.Add(txtPassword);
        Controls.Add(lblPassword);
        Controls.Add(txtUsername);
        Controls.Add(lblUsername);
        Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "LoginForm";
        RightToLeft = System.Windows.Forms.RightToLeft.Yes;
        RightToLeftLayout = true;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "ورود به حساب کاربری";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label lblUsername;
    private System.Windows.Forms.TextBox txtUsername;
    private System.Windows.Forms.Label lblPassword;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.Button btnLogin;
}
