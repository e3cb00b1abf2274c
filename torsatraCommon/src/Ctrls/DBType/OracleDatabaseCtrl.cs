/*
 * Windows Forms user control that gathers Oracle connection settings (host, port, SID or service
 * name, user ID and password) and turns them into an OracleConnection. Each field is checked by
 * its Validating handler, which flags an empty value on errorProvider1 and copies the trimmed text
 * into the base class properties or the two private SID/service fields. GetConnectionString reads
 * those stored values rather than the text boxes, so a field only counts once its Validating event
 * has run. GetConnection hands out a cached connection that is rebuilt when the string changes,
 * while Test opens a throwaway one and turns known ORA errors into short messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OracleClient;
using System.Drawing;
using System.Windows.Forms;
using torsatra.Common.Util;

namespace torsatra.Common.Ctrls.DBType
{
    /// <summary>
    /// 输入连接oracle数据库的信息
    /// </summary>
    public class OracleDatabaseCtrl : BDTypeCtrl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblHost;
        public System.Windows.Forms.TextBox txtSQLPassword;
        public System.Windows.Forms.Label lblPwd;
        public System.Windows.Forms.TextBox txtSQLUID;
        public System.Windows.Forms.Label lblUserID;
        public System.Windows.Forms.TextBox textBoxServiceName;
        public System.Windows.Forms.RadioButton rbServiceName;
        public System.Windows.Forms.RadioButton rbSID;
        public System.Windows.Forms.NumericUpDown numericPORT;
        public System.Windows.Forms.Label lblPort;
        public System.Windows.Forms.TextBox textBoxSID;
        public System.Windows.Forms.TextBox textBoxHost;
        /// <summary>
        /// Key and value of the last connection string entry: "SID" or "SERVICE_NAME" and the
        /// trimmed name. Only the Validating handler of the text box whose radio button is checked
        /// sets them, and they stay empty until that handler runs.
        /// </summary>
        private string SIDorService = "";
        private string SIDorServiceName = "";

        public OracleDatabaseCtrl()
            : base()
        {
            InitializeComponent();
            // Checking this radio button fires rbServiceName_CheckedChanged, which disables
            // textBoxSID, so the control starts in service-name mode.
            rbServiceName.Checked = true;
            numericPORT.Value = GetDefaultPort();
            // A non-empty Catalog already held by the base class is shown in the user ID box.
            if (!string.IsNullOrEmpty(this.Catalog))
            {
                txtSQLUID.Text = this.Catalog;
            }
        }

        public override int GetDefaultPort()
        {
            return 1521;
        }

		/// <summary>
		/// Both radio handlers run the same code, so whichever button changes, each text box is
		/// enabled exactly when its own button is checked.
		/// </summary>
		private void rbSID_CheckedChanged(object sender, EventArgs e)
		{
            textBoxServiceName.Enabled = rbServiceName.Checked;
            textBoxSID.Enabled = rbSID.Checked;
		}

		private void rbServiceName_CheckedChanged(object sender, EventArgs e)
		{
            textBoxServiceName.Enabled = rbServiceName.Checked;
            textBoxSID.Enabled = rbSID.Checked;
		}

		private void textBoxHost_Validating(object sender, CancelEventArgs e)
		{
			BDTypeCtrl.TextBoxValidatingNull(sender, e, this.errorProvider1, "You must enter a host name ...");
			HostName = textBoxHost.Text.Trim();
		}

		private void textBoxSID_Validating(object sender, CancelEventArgs e)
		{
			if (rbSID.Checked)
			{
				TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a SID Name ...");
				// Catalog gets the prefixed form, for example SID=ORCL, while the connection
				// string uses the separate key and name pair set below.
				Catalog  = "SID=" + textBoxSID.Text.Trim();
                SIDorService = "SID";
                SIDorServiceName = textBoxSID.Text.Trim();
			}
		}

		private void textBoxServiceName_Validating(object sender, CancelEventArgs e)
		{
			if (rbServiceName.Checked)
			{
				TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a SERVICE Name ...");
				Catalog = "SERVICE_NAME=" + textBoxServiceName.Text.Trim();
                SIDorService = "SERVICE_NAME";
                SIDorServiceName = textBoxServiceName.Text.Trim();
			}
		}

		private void txtSQLUID_Validating(object sender, CancelEventArgs e)
		{
			BDTypeCtrl.TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a user ID ...");
			this.UserID = txtSQLUID.Text.Trim();
		}

		private void txtSQLPassword_Validating(object sender, CancelEventArgs e)
		{
			BDTypeCtrl.TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a password ...");
			this.Password = txtSQLPassword.Text.Trim();
		}

		private void numericPORT_Validating(object sender, CancelEventArgs e)
		{
			// Text is tested first because a cleared box leaves Text empty.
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
					// Port is assigned only here, and the value goes through its string form, so
					// 1521m becomes "1521" and then 1521.
					this.Port = Convert.ToInt32(numericPORT.Value.ToString());
				}
			}
		}

        /// <summary>
        /// 获取连接字符串
        /// </summary>
        public string GetConnectionString()
        {
            // Example: user app, host db1, port 1521 and service name orcl give the entries User
            // Id=app, Password, HOST=db1, PORT=1521 and SERVICE_NAME=orcl, which
            // StringUtil.GetOracleConnectString assembles.
            var dict = new Dictionary<string, string>
            {
                {"User Id",UserID},
                {"Password",Password},
                {"HOST",HostName},
                {"PORT",Port.ToString()},
                {SIDorService,SIDorServiceName}
            };
            var strConn = StringUtil.GetOracleConnectString(dict);
            return strConn;
        }


		/// <summary>
		/// 创建连接
		/// </summary>
        public override IDbConnection GetConnection()
		{
			string strConn = GetConnectionString();
            // The connection is cached and created again when the connection string changes.
            if (_connection == null || strConn != _cachedConnectionString)
            {
                _connection = new OracleConnection(strConn);
                _cachedConnectionString = strConn;
            }
            return _connection;
		}


        ///<summary>
        ///测试数据库信息
        ///</summary>
        public override string Test()
        {
            // Returns an empty string when the connection opens, and otherwise the message text
            // from "ERROR:" onward or a shorter wording for a known ORA code.
            string msg = string.Empty;
            // A separate connection is opened and disposed here, so the cached _connection field
            // is left untouched.
            using (IDbConnection _connection = new OracleConnection(GetConnectionString()))
            {
                try
                {
                    _connection.Open();
                    return msg;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    // The search ignores case because both sides are upper-cased. Example: a
                    // message containing "Error: ORA-12541: ..." is cut to start at "Error:" and
                    // is then replaced by the unreachable-host text.
                    int index = error.ToUpper().IndexOf("ERROR:");
                    if (index != -1)
                    {
                        msg = error.Substring(index);
                        if (msg.ToUpper().IndexOf("ORA-12541:") != -1)
                            msg = "The hostname is not reachable.";
                        else if (msg.ToUpper().IndexOf("ORA-12514:") != -1)
                            msg = "The Server Name may be incorrect.";
                        else if (msg.ToUpper().IndexOf("ORA-12505:") != -1)
                            msg = "The SID may be incorrect.";
                        else if (msg.ToUpper().IndexOf("ORA-01017:") != -1 || msg.ToUpper().IndexOf("ORA-01031") != -1)
                            msg = "The DBA username or password is incorrect.";
                        // Unknown ORA codes come back as the cut message, and messages without
                        // "ERROR:" are rethrown to the caller.
                        return msg;
                    }
                    else
                        throw ex;
                }
            }
        }


		#region IDisposable 成员
		/// <summary>
		/// Disposes the designer's component container before the base class cleans up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region 组件设计器生成的代码
		/// <summary> 
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.textBoxServiceName = new System.Windows.Forms.TextBox();
            this.rbServiceName = new System.Windows.Forms.RadioButton();
            this.rbSID = new System.Windows.Forms.RadioButton();
            this.numericPORT = new System.Windows.Forms.NumericUpDown();
            this.lblPort = new System.Windows.Forms.Label();
            this.textBoxSID = new System.Windows.Forms.TextBox();
            this.lblHost = new System.Windows.Forms.Label();
            this.textBoxHost = new System.Windows.Forms.TextBox();
            this.txtSQLPassword = new System.Windows.Forms.TextBox();
            this.lblPwd = new System.Windows.Forms.Label();
            this.txtSQLUID = new System.Windows.Forms.TextBox();
            this.lblUserID = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPORT)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxServiceName
            // 
            this.textBoxServiceName.Location = new System.Drawing.Point(98, 51);
            this.textBoxServiceName.Name = "textBoxServiceName";
            this.textBoxServiceName.Size = new System.Drawing.Size(216, 20);
            this.textBoxServiceName.TabIndex = 3;
            this.textBoxServiceName.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxServiceName_Validating);
            // 
            // rbServiceName
            // 
            this.rbServiceName.AutoSize = true;
            this.rbServiceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rbServiceName.Location = new System.Drawing.Point(3, 53);
            this.rbServiceName.Name = "rbServiceName";
            this.rbServiceName.Size = new System.Drawing.Size(92, 17);
            this.rbServiceName.TabIndex = 22;
            this.rbServiceName.TabStop = true;
            this.rbServiceName.Text = "Service Name";
            this.rbServiceName.UseVisualStyleBackColor = true;
            this.rbServiceName.CheckedChanged += new System.EventHandler(this.rbServiceName_CheckedChanged);
            // 
            // rbSID
            // 
            this.rbSID.AutoSize = true;
            this.rbSID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rbSID.Location = new System.Drawing.Point(3, 28);
            this.rbSID.Name = "rbSID";
            this.rbSID.Size = new System.Drawing.Size(43, 17);
            this.rbSID.TabIndex = 20;
            this.rbSID.TabStop = true;
            this.rbSID.Text = "SID";
            this.rbSID.UseVisualStyleBackColor = true;
            this.rbSID.CheckedChanged += new System.EventHandler(this.rbSID_CheckedChanged);
            // 
            // numericPORT
            // 
            this.numericPORT.Location = new System.Drawing.Point(264, 3);
            this.numericPORT.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericPORT.Name = "numericPORT";
            this.numericPORT.Size = new System.Drawing.Size(50, 20);
            this.numericPORT.TabIndex = 1;
            this.numericPORT.Value = new decimal(new int[] {
            1521,
            0,
            0,
            0});
            this.numericPORT.Validating += new System.ComponentModel.CancelEventHandler(this.numericPORT_Validating);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPort.Location = new System.Drawing.Point(229, 8);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 26;
            this.lblPort.Text = "Port:";
            // 
            // textBoxSID
            // 
            this.textBoxSID.Location = new System.Drawing.Point(98, 28);
            this.textBoxSID.Name = "textBoxSID";
            this.textBoxSID.Size = new System.Drawing.Size(216, 20);
            this.textBoxSID.TabIndex = 2;
            this.textBoxSID.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxSID_Validating);
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHost.Location = new System.Drawing.Point(3, 7);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(63, 13);
            this.lblHost.TabIndex = 23;
            this.lblHost.Text = "Host Name:";
            // 
            // textBoxHost
            // 
            this.textBoxHost.Location = new System.Drawing.Point(98, 4);
            this.textBoxHost.Name = "textBoxHost";
            this.textBoxHost.Size = new System.Drawing.Size(125, 20);
            this.textBoxHost.TabIndex = 0;
            this.textBoxHost.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxHost_Validating);
            // 
            // txtSQLPassword
            // 
            this.txtSQLPassword.Location = new System.Drawing.Point(98, 99);
            this.txtSQLPassword.Name = "txtSQLPassword";
            this.txtSQLPassword.PasswordChar = '*';
            this.txtSQLPassword.Size = new System.Drawing.Size(216, 20);
            this.txtSQLPassword.TabIndex = 5;
            this.txtSQLPassword.Validating += new System.ComponentModel.CancelEventHandler(this.txtSQLPassword_Validating);
            // 
            // lblPwd
            // 
            this.lblPwd.AutoSize = true;
            this.lblPwd.Location = new System.Drawing.Point(3, 103);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Size = new System.Drawing.Size(56, 13);
            this.lblPwd.TabIndex = 40;
            this.lblPwd.Text = "Password:";
            // 
            // txtSQLUID
            // 
            this.txtSQLUID.Location = new System.Drawing.Point(98, 74);
            this.txtSQLUID.Name = "txtSQLUID";
            this.txtSQLUID.Size = new System.Drawing.Size(216, 20);
            this.txtSQLUID.TabIndex = 4;
            this.txtSQLUID.Validating += new System.ComponentModel.CancelEventHandler(this.txtSQLUID_Validating);
            // 
            // lblUserID
            // 
            this.lblUserID.AutoSize = true;
            this.lblUserID.Location = new System.Drawing.Point(3, 78);
            this.lblUserID.Name = "lblUserID";
            this.lblUserID.Size = new System.Drawing.Size(46, 13);
            this.lblUserID.TabIndex = 39;
            this.lblUserID.Text = "User ID:";
            // 
            // OracleDatabaseCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtSQLPassword);
            this.Controls.Add(this.lblPwd);
            this.Controls.Add(this.txtSQLUID);
            this.Controls.Add(this.lblUserID);
            this.Controls.Add(this.textBoxServiceName);
            this.Controls.Add(this.rbServiceName);
            this.Controls.Add(this.rbSID);
            this.Controls.Add(this.numericPORT);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.textBoxSID);
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.textBoxHost);
            this.Name = "OracleDatabaseCtrl";
            this.Size = new System.Drawing.Size(329, 124);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPORT)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
