/*
 * Drives the SQL Server and Oracle connection controls on a real shown form through validation and
 * connection-string building, reading each field's error text through subclasses that reach the
 * protected error provider. The test first leaves one required field empty in each control, then
 * fills it and checks the full strings, then switches SQL Server to Windows authentication and
 * Oracle to SID addressing. The order matters, because every later assertion depends on the field
 * values and the check and radio states set before it.
 */
using System.Windows.Forms;
using torsatra.Common.Ctrls.DBType;
using Xunit;

namespace SOLDERA.Tests.Common
{
    /// <summary>
    /// The Windows Forms DB controls on a form (Mono's System.Windows.Forms on the display that
    /// test.sh starts with Xvfb).
    /// </summary>
    public class DbControlsTests
    {
        /// <summary>
        /// Subclassing gives access to the protected errorProvider1; Error returns the message the
        /// provider currently holds for the given control.
        /// </summary>
        private class SqlServer : SqlserverDatabaseCtrl
        {
            public string Error(Control control) { return errorProvider1.GetError(control); }
        }

        private class Oracle : OracleDatabaseCtrl
        {
            public string Error(Control control) { return errorProvider1.GetError(control); }
        }

        [Fact]
        public void EmptyRequiredFieldsAreRefusedAndFilledOnesGiveTheConnectionStrings()
        {
            using (var form = new Form())
            {
                var sql = new SqlServer();
                // Top = 140 places the Oracle control below the SQL Server one so the two do not
                // overlap on the form.
                var oracle = new Oracle { Top = 140 };
                form.Controls.Add(sql);
                form.Controls.Add(oracle);
                // Showing the form creates the controls before their fields are filled and
                // validated.
                form.Show();
                sql.txSQLDatasource.Text = "db1";
                sql.txtSQLCatalog.Text = "sales";
                sql.txtSQLUID.Text = "sa";
                oracle.textBoxHost.Text = "ora1";
                oracle.txtSQLUID.Text = "scott";
                // Both passwords contain a semicolon, so the expected strings below wrap them in
                // double quotes to keep them from splitting the key-value list.
                oracle.txtSQLPassword.Text = "ti;ger";

                Assert.False(sql.ValidateChildren());
                Assert.False(oracle.ValidateChildren());
                Assert.Equal("You must enter a Password", sql.Error(sql.txtSQLPassword));
                Assert.Equal("You must enter a SERVICE Name ...", oracle.Error(oracle.textBoxServiceName));

                sql.txtSQLPassword.Text = "Pa;55";
                oracle.textBoxServiceName.Text = "orcl";
                Assert.True(sql.ValidateChildren() && oracle.ValidateChildren());
                // Port 1433 and Connect Timeout=30 appear although neither was set here, so they
                // come from the control itself.
                Assert.Equal("Data Source=db1,1433;Initial Catalog=sales;User ID=sa;Password=\"Pa;55\";Persist Security Info=False;Connect Timeout=30;",
                    sql.GetConnection().ConnectionString);
                // The Oracle string is a full TCP descriptor with port 1521 and the service name
                // rather than an alias.
                Assert.Equal("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=ora1)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=orcl)));User Id=scott;Password=\"ti;ger\";",
                    oracle.GetConnection().ConnectionString);

                // Checking Windows authentication disables the user and password boxes and
                // replaces both in the string with Integrated Security=True.
                sql.wacheckBox.Checked = true;
                Assert.False(sql.txtSQLUID.Enabled || sql.txtSQLPassword.Enabled);
                Assert.Equal("Data Source=db1,1433;Initial Catalog=sales;Integrated Security=True;", sql.GetConnectionString());
                Assert.Equal(sql.GetConnectionString(), sql.GetConnection().ConnectionString);
                // Choosing SID swaps which box is enabled, so the still-empty SID box now fails
                // validation while the filled service name no longer counts.
                oracle.rbSID.Checked = true;
                Assert.True(oracle.textBoxSID.Enabled && !oracle.textBoxServiceName.Enabled);
                Assert.False(oracle.ValidateChildren());
                Assert.Equal("You must enter a SID Name ...", oracle.Error(oracle.textBoxSID));
                oracle.textBoxSID.Text = "ORCL";
                Assert.True(oracle.ValidateChildren());
                Assert.Contains("(CONNECT_DATA=(SID=ORCL))", oracle.GetConnectionString());
                Assert.Contains("(CONNECT_DATA=(SID=ORCL))", oracle.GetConnection().ConnectionString);
            }
        }
    }
}
