// Example: the library's Windows Forms DB controls on one form; the button checks the fields and
// shows the connection strings. Run (after the build, on an X display or under xvfb-run -a):
//   csharp -r:torsatraCommon/bin/Debug/net48/torsatra.Common.dll -r:System.Windows.Forms torsatraCommon/examples/DbControls.cs
using System.Windows.Forms;
using torsatra.Common.Ctrls.DBType;

var form = new Form { Text = "DB controls", Width = 420, Height = 370 };
var sql = new SqlserverDatabaseCtrl();
var oracle = new OracleDatabaseCtrl { Top = 150 };
var show = new Button { Text = "Connection strings", Top = 290, Width = 150 };
show.Click += (s, e) => MessageBox.Show(sql.ValidateChildren() && oracle.ValidateChildren()
    ? sql.GetConnectionString() + "\n" + oracle.GetConnectionString() : "Fill in the marked fields.");
form.Controls.AddRange(new Control[] { sql, oracle, show });
Application.Run(form);
