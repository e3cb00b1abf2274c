/*
 * Windows Forms user control that gathers SQL Server connection settings: server name, database
 * name, and either a SQL login or Windows authentication. TextChanged handlers copy each box into
 * the base class properties on every edit, while Validating handlers only flag empty fields on
 * errorProvider1. GetConnectionString builds a key/value dictionary from those properties and
 * passes it to StringUtil.GetMSSqlServerConnectString. GetConnection caches a SqlConnection built
 * from that string, and Test opens a separate one and turns known SqlException numbers into
 * localized Resource messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using torsatra.Common.I18N;
using torsatra.Common.Util;

namespace torsatra.Common.Ctrls.DBType
{
    public class SqlserverDatabaseCtrl : BDTypeCtrl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// When checked, the login boxes are disabled, their Validating checks are skipped, and
        /// GetConnectionString uses integrated security.
        /// </summary>
        public System.Windows.Forms.CheckBox wacheckBox;
        public System.Windows.Forms.NumericUpDown numericPORT;
        public System.Windows.Forms.Label lbPort;
        public System.Windows.Forms.TextBox txtSQLPassword;
        public System.Windows.Forms.Label lbPwd;
        public System.Windows.Forms.TextBox txtSQLUID;
        public System.Windows.Forms.Label lblUserID;
        public System.Windows.Forms.TextBox txtSQLCatalog;
        public System.Windows.Forms.Label lbCatalog;
        public System.Windows.Forms.TextBox txSQLDatasource;
        public System.Windows.Forms.Label lbDatasource;

        public SqlserverDatabaseCtrl()
        {
            InitializeComponent();
            numericPORT.Value = GetDefaultPort();
            // Assigning the text fires txtSQLCatalog_TextChanged, which writes the same value back
            // to Catalog.
            if (!string.IsNullOrEmpty(this.Catalog))
            {
                txtSQLCatalog.Text = this.Catalog;
            }
        }

        public override int GetDefaultPort()
        {
            return 1433;
        }

        private void wacheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bool isClosed = !wacheckBox.Checked;
            txtSQLUID.Enabled = isClosed;
            txtSQLPassword.Enabled = isClosed;
            // IntegratedSecurity is the flag GetConnectionString reads to choose between its two
            // credential branches.
            IntegratedSecurity = wacheckBox.Checked;
        }

        private void txtSQLUID_Validating(object sender, CancelEventArgs e)
        {
            if (wacheckBox.Checked == false)
            {
                // The message is built from the label minus its last character: "User ID:" gives
                // "You must enter a User ID". The label must therefore end in one character to
                // drop, as the colon here does.
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a " + lblUserID.Text.Trim().Substring(0, lblUserID.Text.Trim().Length - 1));
            }
        }

        private void txSQLDatasource_Validating(object sender, CancelEventArgs e)
        {
            TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a " + lbDatasource.Text.Trim().Substring(0, lbDatasource.Text.Trim().Length - 1));
        }

        private void txtSQLCatalog_Validating(object sender, CancelEventArgs e)
        {
            TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a " + lbCatalog.Text.Trim().Substring(0, lbCatalog.Text.Trim().Length - 1));
        }

        /// <summary>
        /// The password is required only for a SQL login, like the user ID above.
        /// </summary>
        private void txtSQLPassword_Validating(object sender, CancelEventArgs e)
        {
            if (wacheckBox.Checked == false)
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a " + lbPwd.Text.Trim().Substring(0, lbPwd.Text.Trim().Length - 1));
        }

        private void txSQLDatasource_TextChanged(object sender, EventArgs e)
        {
            // HostName takes the raw text on every keystroke, without trimming.
            HostName = this.txSQLDatasource.Text;
            // A backslash, as in server\instance, disables the port box, and a plain server name
            // enables it. The designer keeps the box and its label hidden, so this changes only
            // its enabled state.
            if (HostName.IndexOf('\\') >=0)
            {
                this.numericPORT.Enabled = false;
            }
            else
            {
                this.numericPORT.Enabled = true;
            }
        }

        private void txtSQLCatalog_TextChanged(object sender, EventArgs e)
        {
            // Catalog, UserID and Password are updated here on every edit, so GetConnectionString
            // reflects the boxes even before any validation.
            Catalog = txtSQLCatalog.Text;
        }

        private void txtSQLUID_TextChanged(object sender, EventArgs e)
        {
            UserID = txtSQLUID.Text;
        }

        private void txtSQLPassword_TextChanged(object sender, EventArgs e)
        {
            Password = txtSQLPassword.Text;
        }

        private void numericPORT_ValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The designer sets Port to 1433, and it otherwise changes only when this check passes. A
        /// cleared box or a negative value sets e.Cancel, which keeps focus on the box.
        /// </summary>
        private void numericPORT_Validating(object sender, CancelEventArgs e)
        {
            NumericUpDown numeric = (NumericUpDown)sender;
            if (String.IsNullOrEmpty(numeric.Text))
            {
                errorProvider1.SetError(numeric, "You must enter a port number...");
                e.Cancel = true;
            }
            else
            {
                if (numeric.Value < 0)
                {
                    errorProvider1.SetError(numeric, "Invalid number.");
                    e.Cancel = true;
                }
                else
                {
                    errorProvider1.SetError(numeric, null);
                    this.Port = Convert.ToInt32(numericPORT.Value);
                }

            }
        }

        /// <summary>
        /// The connection is cached and created again when the connection string changes. Test
        /// builds a fresh connection on every call instead.
        /// </summary>
        public override IDbConnection GetConnection()
        {
            string strConn = GetConnectionString();
            if (_connection == null || strConn != _cachedConnectionString)
            {
                _connection = new SqlConnection(strConn);
                _cachedConnectionString = strConn;
            }
            return _connection;
        }


        /// <summary>
        /// 获取连接字符串
        /// </summary>
        public string GetConnectionString()
        {
            // With Windows authentication the dictionary holds Data Source, Initial Catalog, PORT
            // and Integrated Security=True. A SQL login instead adds User ID, Password, Persist
            // Security Info and Connect Timeout=30.
            var dict = new Dictionary<string, string>();
            dict.Add("Data Source", HostName);
            dict.Add("Initial Catalog", Catalog);
            dict.Add("PORT", Port.ToString());
            bool haveWindowsAuth = IntegratedSecurity;
            if (haveWindowsAuth)
            {
                dict.Add("Integrated Security", "True");
            }
            else
            {
                dict.Add("User ID", UserID);
                dict.Add("Password", Password);
                // This branch runs only when IntegratedSecurity is false, so the value added here
                // is always "False".
                dict.Add("Persist Security Info", Convert.ToBoolean(IntegratedSecurity).ToString());
                dict.Add("Connect Timeout", "30");
            }
            var strConn = StringUtil.GetMSSqlServerConnectString(dict);
            return strConn;
        }


        /// <summary>
        /// Uses its own connection, disposed by the using block, and returns an empty string on
        /// success or a resource message for a recognised SqlException number.
        /// </summary>
        public override string Test()
        {
            string strConn = string.Empty;
            strConn = GetConnectionString();
            using (SqlConnection _connection = new SqlConnection(strConn))
            {
                try
                {
                    _connection.Open();
                    return "";
                }
                catch (SqlException ex)
                {
                    return ProcessSqlException(ex);
                }
                catch (Exception ex)
                {
                    // Any other exception type goes back to the caller.
                    throw ex;
                }
            }
        }

        //同一个用户的密码修改后会导致错误：18456
        private string ProcessSqlException(SqlException se)
        {
            // Looks up se.Number; for example, 4060 returns Resource.SqlserverDatabaseNotExist. A
            // number not in the table raises a new exception whose text is
            // Resource.SqlserverTestError formatted with the original message, with se kept as the
            // inner exception.
            Dictionary<int, String> dictionary = new Dictionary<int, String>();
            dictionary.Add(10060, Resource.SqlserverNotReachable);
            dictionary.Add(10061, Resource.SqlserverPorIncorrect);
            dictionary.Add(18452, Resource.SqlserverLoginFailed);
            dictionary.Add(18456, Resource.SqlserveUserPwdIncorrect);
            dictionary.Add(4060, Resource.SqlserverDatabaseNotExist);
            if (dictionary.ContainsKey(se.Number))
                return dictionary[se.Number];
            else
                throw new Exception(String.Format(Resource.SqlserverTestError, se.Message), se);
        }

        /// <summary>
        /// Disposes the designer's component container, then lets the base class finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码
        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.wacheckBox = new System.Windows.Forms.CheckBox();
            this.numericPORT = new System.Windows.Forms.NumericUpDown();
            this.lbPort = new System.Windows.Forms.Label();
            this.txtSQLPassword = new System.Windows.Forms.TextBox();
            this.lbPwd = new System.Windows.Forms.Label();
            this.txtSQLUID = new System.Windows.Forms.TextBox();
            this.lblUserID = new System.Windows.Forms.Label();
            this.txtSQLCatalog = new System.Windows.Forms.TextBox();
            this.lbCatalog = new System.Windows.Forms.Label();
            this.txSQLDatasource = new System.Windows.Forms.TextBox();
            this.lbDatasource = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPORT)).BeginInit();
            this.SuspendLayout();
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            // 
            // wacheckBox
            // 
            this.wacheckBox.AutoSize = true;
            this.wacheckBox.Location = new System.Drawing.Point(82, 113);
            this.wacheckBox.Name = "wacheckBox";
            this.wacheckBox.Size = new System.Drawing.Size(166, 18);
            this.wacheckBox.TabIndex = 4;
            this.wacheckBox.Text = "Use Windows Authentication";
            this.wacheckBox.UseVisualStyleBackColor = true;
            this.wacheckBox.CheckedChanged += new System.EventHandler(this.wacheckBox_CheckedChanged);
            // 
            // numericPORT
            // 
            this.numericPORT.Enabled = false;
            this.numericPORT.Location = new System.Drawing.Point(267, 115);
            this.numericPORT.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericPORT.Name = "numericPORT";
            this.numericPORT.Size = new System.Drawing.Size(38, 20);
            this.numericPORT.TabIndex = 1;
            this.numericPORT.Value = new decimal(new int[] {
            1433,
            0,
            0,
            0});
            this.numericPORT.Visible = false;
            this.numericPORT.ValueChanged += new System.EventHandler(this.numericPORT_ValueChanged);
            this.numericPORT.Validating += new System.ComponentModel.CancelEventHandler(this.numericPORT_Validating);
            // 
            // lbPort
            // 
            this.lbPort.AutoSize = true;
            this.lbPort.Enabled = false;
            this.lbPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbPort.Location = new System.Drawing.Point(4, 117);
            this.lbPort.Name = "lbPort";
            this.lbPort.Size = new System.Drawing.Size(29, 13);
            this.lbPort.TabIndex = 59;
            this.lbPort.Text = "Port:";
            this.lbPort.Visible = false;
            // 
            // txtSQLPassword
            // 
            this.txtSQLPassword.Location = new System.Drawing.Point(90, 87);
            this.txtSQLPassword.Name = "txtSQLPassword";
            this.txtSQLPassword.PasswordChar = '*';
            this.txtSQLPassword.Size = new System.Drawing.Size(215, 20);
            this.txtSQLPassword.TabIndex = 3;
            this.txtSQLPassword.TextChanged += new System.EventHandler(this.txtSQLPassword_TextChanged);
            this.txtSQLPassword.Validating += new System.ComponentModel.CancelEventHandler(this.txtSQLPassword_Validating);
            // 
            // lbPwd
            // 
            this.lbPwd.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbPwd.Location = new System.Drawing.Point(4, 88);
            this.lbPwd.Name = "lbPwd";
            this.lbPwd.Size = new System.Drawing.Size(72, 29);
            this.lbPwd.TabIndex = 57;
            this.lbPwd.Text = "Password:";
            // 
            // txtSQLUID
            // 
            this.txtSQLUID.Location = new System.Drawing.Point(90, 59);
            this.txtSQLUID.Name = "txtSQLUID";
            this.txtSQLUID.Size = new System.Drawing.Size(215, 20);
            this.txtSQLUID.TabIndex = 2;
            this.txtSQLUID.TextChanged += new System.EventHandler(this.txtSQLUID_TextChanged);
            this.txtSQLUID.Validating += new System.ComponentModel.CancelEventHandler(this.txtSQLUID_Validating);
            // 
            // lblUserID
            // 
            this.lblUserID.AutoSize = true;
            this.lblUserID.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUserID.Location = new System.Drawing.Point(4, 62);
            this.lblUserID.Name = "lblUserID";
            this.lblUserID.Size = new System.Drawing.Size(45, 14);
            this.lblUserID.TabIndex = 56;
            this.lblUserID.Text = "User ID:";
            // 
            // txtSQLCatalog
            // 
            this.txtSQLCatalog.Location = new System.Drawing.Point(90, 31);
            this.txtSQLCatalog.Name = "txtSQLCatalog";
            this.txtSQLCatalog.Size = new System.Drawing.Size(215, 20);
            this.txtSQLCatalog.TabIndex = 1;
            this.txtSQLCatalog.TextChanged += new System.EventHandler(this.txtSQLCatalog_TextChanged);
            this.txtSQLCatalog.Validating += new System.ComponentModel.CancelEventHandler(this.txtSQLCatalog_Validating);
            // 
            // lbCatalog
            // 
            this.lbCatalog.AutoSize = true;
            this.lbCatalog.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCatalog.Location = new System.Drawing.Point(4, 34);
            this.lbCatalog.Name = "lbCatalog";
            this.lbCatalog.Size = new System.Drawing.Size(86, 14);
            this.lbCatalog.TabIndex = 53;
            this.lbCatalog.Text = "Database Name:";
            // 
            // txSQLDatasource
            // 
            this.txSQLDatasource.Location = new System.Drawing.Point(90, 3);
            this.txSQLDatasource.Name = "txSQLDatasource";
            this.txSQLDatasource.Size = new System.Drawing.Size(215, 20);
            this.txSQLDatasource.TabIndex = 0;
            this.txSQLDatasource.TextChanged += new System.EventHandler(this.txSQLDatasource_TextChanged);
            this.txSQLDatasource.Validating += new System.ComponentModel.CancelEventHandler(this.txSQLDatasource_Validating);
            // 
            // lbDatasource
            // 
            this.lbDatasource.AutoSize = true;
            this.lbDatasource.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDatasource.Location = new System.Drawing.Point(4, 6);
            this.lbDatasource.Name = "lbDatasource";
            this.lbDatasource.Size = new System.Drawing.Size(73, 14);
            this.lbDatasource.TabIndex = 51;
            this.lbDatasource.Text = "Server Name:";
            // 
            // SqlserverDatabaseCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wacheckBox);
            this.Controls.Add(this.numericPORT);
            this.Controls.Add(this.lbPort);
            this.Controls.Add(this.txtSQLPassword);
            this.Controls.Add(this.lbPwd);
            this.Controls.Add(this.txtSQLUID);
            this.Controls.Add(this.lblUserID);
            this.Controls.Add(this.txtSQLCatalog);
            this.Controls.Add(this.lbCatalog);
            this.Controls.Add(this.txSQLDatasource);
            this.Controls.Add(this.lbDatasource);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "SqlserverDatabaseCtrl";
            this.Port = 1433;
            this.Size = new System.Drawing.Size(317, 134);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPORT)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
