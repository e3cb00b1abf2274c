using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace torsatra.Common.Ctrls.DBType
{
    /// <summary>
    /// Base of the database connection input controls: the values they collect, the error
    /// provider they report to, and the connection they build and test.
    /// </summary>
    public abstract class BDTypeCtrl : UserControl
    {
        protected IDbConnection _connection;
        protected string _cachedConnectionString;
        protected ErrorProvider errorProvider1;

        protected BDTypeCtrl()
        {
            errorProvider1 = new ErrorProvider();
            errorProvider1.ContainerControl = this;
            Port = GetDefaultPort();
        }

        public string Catalog { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string HostName { get; set; }
        public int Port { get; set; }
        public bool IntegratedSecurity { get; set; }

        /// <summary>
        /// Marks an empty text box with the message and cancels the move out of it; clears the mark otherwise.
        /// </summary>
        public static void TextBoxValidatingNull(object sender, CancelEventArgs e, ErrorProvider errorProvider, string message)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text.Trim()))
            {
                e.Cancel = true;
                errorProvider.SetError(textBox, message);
            }
            else
            {
                errorProvider.SetError(textBox, null);
            }
        }

        public virtual int GetDefaultPort()
        {
            return 0;
        }

        public abstract IDbConnection GetConnection();

        /// <summary>
        /// Opens the connection; returns "" on success, else the error text.
        /// </summary>
        public virtual string Test()
        {
            using (IDbConnection connection = GetConnection())
            {
                try
                {
                    connection.Open();
                    return "";
                }
                catch (System.Exception ex)
                {
                    return ex.Message;
                }
            }
        }
    }
}
