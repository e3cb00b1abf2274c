/*
 * Checks how data source settings become typed database connections and back again. A data source
 * builds a generic Connection. DBConnectionBase.CreateNew turns that into a SQL Server or Oracle
 * connection object, and ToConnection with the StringUtil helpers turns it back into a connect
 * string. Across that round trip the objects must stay equal, database names must come out trimmed
 * and upper-cased, and values containing semicolons must be quoted. The factory and central-site
 * helpers are checked for which type they yield and when they yield nothing.
 */
using System;
using System.Data.Common;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class DbConnectionTests
    {
        /// <summary>
        /// With WindowsAuth 0 the SQL login and its password are used. With 1 the connect string
        /// switches to integrated security, and the reported user and password come from the
        /// Windows account fields instead. User names come out upper-cased: sa becomes SA and
        /// dom\svc becomes DOM\SVC, while passwords keep their case.
        /// </summary>
        [Theory]
        [InlineData(0, "Data Source=db1;Initial Catalog=SALES;User Id=SA;Password=\"P@s;s\";", "SA", "P@s;s")]
        [InlineData(1, "Data Source=db1;Initial Catalog=SALES;Integrated Security=True;", "DOM\\SVC", "w1n")]
        public void TurnsSqlServerSettingsIntoAConnectString(short windowsAuth, string expected, string user, string password)
        {
            // The catalog name is lower case with a trailing space, and the expected SALES shows
            // it is trimmed and upper-cased on the way to the typed connection.
            var source = new DataSourceMSSQL { ServerName = "db1", CatalogName = "sales ", WindowAuth = windowsAuth, UserName = "sa", UserPassword = "P@s;s", WindowsUserName = "dom\\svc", WindowsUserPassword = "w1n" };
            var db = (DBConnectionSQLServer)DBConnectionBase.CreateNew(source.CreateDACConnection());
            Assert.Equal(windowsAuth == 1, db.WindowsAuthentication);
            Assert.False(db.UseCurrentUser);
            Assert.Equal(user, DBConnectionBase.GetDatabaseUser(db));
            Assert.Equal(password, DBConnectionBase.GetDatabaseUserPassword(db));
            Assert.Equal("SALES", DBConnectionBase.GetDatabaseName(db));

            Connection conn = DBConnectionBase.ToConnection(db);
            Assert.Equal(windowsAuth == 1, conn.Impersonate);
            // The password holds a semicolon, so it must be wrapped in double quotes, or a
            // connection string parser would end the value at the semicolon.
            Assert.Equal(expected, StringUtil.GetMSSqlServerConnectString(conn.Settings));
            // With integrated security the string has no Password key at all, so the SqlClient
            // builder reports an empty password. With a SQL login the quoted value parses back
            // intact.
            Assert.Equal(windowsAuth == 1 ? "" : "P@s;s", new System.Data.SqlClient.SqlConnectionStringBuilder(expected).Password);
            // The object rebuilt from the generic Connection must compare equal to the one it came
            // from.
            Assert.True(db.Equals(DBConnectionBase.CreateNew(conn)));
            // ToConnection yields null for a MySQL typed connection, so its callers must handle
            // null.
            Assert.Null(DBConnectionBase.ToConnection(new DBConnectionMySQL()));
        }

        /// <summary>
        /// UseServiceName 0 puts the SID into CONNECT_DATA and 1 puts the service name there. The
        /// unused one is still set on the source but must not appear in the descriptor.
        /// </summary>
        [Theory]
        [InlineData(0, "(SID=ORCL)")]
        [InlineData(1, "(SERVICE_NAME=orcl.local)")]
        public void TurnsOracleSettingsIntoAConnectString(short useServiceName, string connectData)
        {
            var source = new DataSourceOracle { ServerName = "ora1", Port = 1522, SID = "ORCL", ServiceName = "orcl.local", UseServiceName = useServiceName, UserName = "scott", UserPassword = "ti;ger" };
            var db = (DBConnectionOracle)DBConnectionBase.CreateNew(source.CreateDACConnection());
            Assert.Equal(useServiceName == 0, db.IsSID);
            // For Oracle the reported database name is the upper-cased user, not a catalog.
            Assert.Equal("SCOTT", DBConnectionBase.GetDatabaseName(db));

            Connection conn = DBConnectionBase.ToConnection(db);
            string connectString = StringUtil.GetOracleConnectString(conn.Settings);
            Assert.Equal("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=ora1)(PORT=1522))(CONNECT_DATA=" + connectData + "));User Id=SCOTT;Password=\"ti;ger\";",
                connectString);
            // The general DbConnectionStringBuilder must also read the quoted password back with
            // its semicolon.
            Assert.Equal("ti;ger", new DbConnectionStringBuilder { ConnectionString = connectString }["Password"]);
            var copy = (DBConnectionOracle)DBConnectionBase.CreateNew(conn);
            Assert.True(db.Equals(copy));
            // Changing only the port breaks equality, so Port takes part in Equals.
            copy.Port = 1521;
            Assert.False(db.Equals(copy));
        }

        [Fact]
        public void OnlyTheDbaSysUserGetsSysdba()
        {
            // Only the user sys with IsDBA set gets the DBA Privilege setting. Renaming the user
            // drops the key even though IsDBA stays true.
            var db = new DBConnectionOracle { Host = "ora1", User = "sys", Password = "x", IsDBA = true };
            Assert.Equal("SYSDBA", DBConnectionBase.ToConnection(db).Settings["DBA Privilege"]);
            db.User = "scott";
            Assert.False(DBConnectionBase.ToConnection(db).Settings.ContainsKey("DBA Privilege"));
            // The pattern is false whether CreateNew returns something other than an Oracle
            // connection or an Oracle connection without IsDBA. Either way, a connection rebuilt
            // from non-sys settings never comes back as a DBA.
            Assert.False(DBConnectionBase.CreateNew(DBConnectionBase.ToConnection(db)) is DBConnectionOracle copy && copy.IsDBA);
        }

        /// <summary>
        /// Each database type maps to one connection class. Only EXISTING_MSSQL starts with Windows
        /// authentication on, SQLEXPRESS does not, and COMMON yields the base class itself.
        /// </summary>
        [Theory]
        [InlineData(NDBDatabasetype.EXISTING_ORACLE, typeof(DBConnectionOracle), false)]
        [InlineData(NDBDatabasetype.EXISTING_MSSQL, typeof(DBConnectionSQLServer), true)]
        [InlineData(NDBDatabasetype.SQLEXPRESS, typeof(DBConnectionSQLServer), false)]
        [InlineData(NDBDatabasetype.COMMON, typeof(DBConnectionBase), false)]
        public void CreatesTheConnectionKindOfADatabaseType(NDBDatabasetype kind, Type type, bool windowsAuth)
        {
            DBConnectionBase db = DBConnectionBase.CreateDBConnection(kind);
            Assert.IsType(type, db);
            // Results that are not SQL Server connections have no WindowsAuthentication, so the
            // null-conditional falls back to false.
            Assert.Equal(windowsAuth, (db as DBConnectionSQLServer)?.WindowsAuthentication ?? false);
        }

        [Fact]
        public void OtherDatabasesGetSettingsButNoTypedConnection()
        {
            // MySQL still gets a generic Connection, with its port stored as the text 3306 under
            // the lower-case key port. CreateNew returns null for it.
            Connection mysql = new DataSourceMySQL { ServerName = "my1", Port = 3306, CatalogName = "inv", UserName = "u", UserPassword = "p" }.CreateDACConnection();
            Assert.Equal(ConnectionType.MySQL, mysql.Type);
            Assert.Equal("3306", mysql.Settings["port"]);
            Assert.Null(DBConnectionBase.CreateNew(mysql));
            var mysqlDb = new DBConnectionMySQL();
            Assert.False(mysqlDb.Equals(mysqlDb));

            // An unsupported DataBaseType throws NotImplementedException. An Oracle source whose
            // DataBaseType says MsSqlServer fails with InvalidCastException, so DataBaseType and
            // the source class must agree.
            Assert.Throws<NotImplementedException>(() => new BaseDataSource { DataBaseType = "API" }.CreateDACConnection());
            Assert.Throws<InvalidCastException>(() => new DataSourceOracle { DataBaseType = "MsSqlServer" }.CreateDACConnection());
        }

        [Fact]
        public void CentralSiteConnectsOnlyWithAHost()
        {
            // A site with no host yields no connection at all.
            Assert.Null(CentralSite.CreateConnection(new CentralSite()));
            var site = new CentralSite { Conn_Host = "db2", Conn_Catalog = "central", Conn_User = "sa", Conn_Password = "pw", Conn_IsWindowsAuth = false };
            Connection conn = CentralSite.CreateConnection(site);
            // Unlike the data-source path, the central site keeps case as given and writes the key
            // User ID. Its password, which has no semicolon, is left unquoted.
            Assert.Equal("Data Source=db2;Initial Catalog=central;User ID=sa;Password=pw;", StringUtil.GetMSSqlServerConnectString(conn.Settings));
            Assert.Equal("pw", ((DBConnectionSQLServer)DBConnectionBase.CreateNew(conn)).Password);
        }
    }
}
