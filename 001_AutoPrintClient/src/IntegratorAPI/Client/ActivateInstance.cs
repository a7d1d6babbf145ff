/*
 * A dialog that collects a user, password and PIN and, on OK, passes them to
 * AutoPrintMethods.Activate. If any field is empty or Activate throws, a message box is shown and
 * the dialog stays open. Once Activate returns, the user name is stored for UserName and the form
 * closes with DialogResult.OK. Cancel or Escape closes it with DialogResult.Cancel through the
 * designer's CancelButton setting.
 */
using System;
using System.Windows.Forms;
using Zennerel.AutoPrint.Library;

namespace Zennerel.AutoPrint.Client
{
    /// <summary>
    /// Asks for the user, password and PIN and activates this instance through the web service.
    /// </summary>
    public class ActivateInstance : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblPIN;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtPIN;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Stays "" unless activation succeeded, so UserName means something only after ShowDialog
        /// returned OK.
        /// </summary>
        private string m_UserName = "";

        public string UserName
        {
            get { return m_UserName; }
        }

        public ActivateInstance()
        {
            InitializeComponent();

            // The button colours are set after InitializeComponent because the buttons exist only
            // once it has run.
            this.BackColor = AutoPrintBrand.BackColor;
            this.btnOk.BackColor = AutoPrintBrand.ButtonEnabledColor;
            this.btnCancel.BackColor = AutoPrintBrand.ButtonEnabledColor;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUser = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblPIN = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtPIN = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUser
            // 
            this.lblUser.Location = new System.Drawing.Point(12, 15);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(70, 16);
            this.lblUser.TabIndex = 0;
            this.lblUser.Text = "User";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(12, 43);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(70, 16);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "Password";
            // 
            // lblPIN
            // 
            this.lblPIN.Location = new System.Drawing.Point(12, 71);
            this.lblPIN.Name = "lblPIN";
            this.lblPIN.Size = new System.Drawing.Size(70, 16);
            this.lblPIN.TabIndex = 4;
            this.lblPIN.Text = "PIN";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(88, 12);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(180, 20);
            this.txtUser.TabIndex = 1;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(88, 40);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(180, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // txtPIN
            // 
            this.txtPIN.Location = new System.Drawing.Point(88, 68);
            this.txtPIN.Name = "txtPIN";
            this.txtPIN.Size = new System.Drawing.Size(180, 20);
            this.txtPIN.TabIndex = 5;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(112, 104);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(193, 104);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            // 
            // ActivateInstance
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 141);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPIN);
            this.Controls.Add(this.txtPIN);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivateInstance";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Activate AutoPrint";
            this.ResumeLayout(false);

        }
        #endregion

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // Only empty text is refused here; a field holding just spaces still reaches the web
            // service.
            if (txtUser.Text == string.Empty || txtPassword.Text == string.Empty || txtPIN.Text == string.Empty)
            {
                System.Windows.Forms.MessageBox.Show("The User, Password and PIN must all be entered to activate AutoPrint.");
                return;
            }

            // A local, as the form has it: under Mono, new AutoPrintMethods().Activate(...) skips the remoting proxy.
            AutoPrintMethods import_api = new AutoPrintMethods();
            try
            {
                import_api.Activate(txtUser.Text, txtPassword.Text, txtPIN.Text);
            }
            catch (Exception ex)
            {
                // Returning without setting DialogResult keeps the dialog open so the user can
                // correct the input and press OK again.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return;
            }

            m_UserName = txtUser.Text;
            // btnOk has no DialogResult of its own, so the form closes only here, after Activate
            // has returned.
            this.DialogResult = DialogResult.OK;
        }
    }
}
