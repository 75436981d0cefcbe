/*
 * Drives Form1 through its controls, not through its methods: each test puts a path into
 * txtFileLocation, clicks a button with PerformClick and reads the message left in lblInfo. The
 * results are then checked in the CSV and HTML files under Results and Logs and in two PostgreSQL
 * tables, read through Npgsql. The constructor writes the sample log to a temp file, empties both
 * tables, shows the form and points it at the test database. Dispose closes the form and deletes
 * the temp file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImgReader;
using Npgsql;
using Xunit;

// The tests share one database and one Results folder: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImgReader.Tests
{
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Must name the same database that the constructor types into txtDatabase, or the queries
        /// would check a different store from the one the form writes to.
        /// </summary>
        const string ConnString = "Server=localhost;Port=2284;User Id=operator;Password=x;Database=imgreader_test;";

        // Page hits of two applications in January and February 2021, a 404 hit, a user seen once
        // with admin=true, and two logins with a :mmm fraction.
        const string Log =
            "2021-01-05 10:00:00|127.0.0.1|200|GET|http://127.0.0.1:9000/app/viewer|alice@corp.example|user|1|Chrome|Viewer\n" +
            "2021-01-06 11:00:00|127.0.0.1|200|GET|http://localhost:9000/domains/list|carol@corp.example|user|2|Firefox|Archive\n" +
            "2021-02-03 09:30:00|127.0.0.1|200|GET|http://127.0.0.1:9002/app/viewer|carol@corp.example|user|3|Firefox|Viewer\n" +
            "2021-02-04 09:30:00|127.0.0.1|404|GET|http://127.0.0.1:9000/app/missing|alice@corp.example|user|4|Chrome|Viewer\n" +
            "2021-02-05 08:00:00|127.0.0.1|200|GET|http://127.0.0.1:9000/app/setup?admin=true|bob@corp.example|admin|5|Chrome|Viewer\n" +
            "2021-02-06 08:00:00|127.0.0.1|200|GET|http://127.0.0.1:9000/app/viewer|bob@corp.example|user|6|Chrome|Archive\n" +
            "2021-01-05 10:11:12:345 | 127.0.0.1 | INFO | LOGIN_SUCCESS | alice@corp.example\n" +
            "2021-02-03 09:29:59:001 | 127.0.0.1 | INFO | LOGIN_SUCCESS | carol@corp.example\n";

        readonly string results = Path.Combine(Application.StartupPath, "Results");
        readonly string logs = Path.Combine(Application.StartupPath, "Logs");
        /// <summary>
        /// GetTempFileName creates an empty file; the constructor fills it with Log and Dispose
        /// removes it.
        /// </summary>
        readonly string logFile = Path.GetTempFileName();
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own form.
        /// </summary>
        readonly Form1 form = new Form1();

        public Form1Tests()
        {
            Directory.CreateDirectory(results);
            Directory.CreateDirectory(logs);
            File.WriteAllText(logFile, Log);
            // Emptying both tables makes every test start with no stored maxima, so the first run
            // inserts all new rows.
            Query("TRUNCATE imgreporting.\"AuditLogRaw\", imgreporting.\"AuditLogRawLogin\"");
            // Button.PerformClick only raises Click when the button can be selected, which needs a
            // visible form.
            form.Show();
            form.Controls["txtDatabase"].Text = "imgreader_test";
        }

        public void Dispose()
        {
            form.Dispose();
            File.Delete(logFile);
        }

        /// <summary>
        /// Returns one string per row, with the column values joined by commas in table order. A
        /// TRUNCATE yields no rows, so it returns an empty array.
        /// </summary>
        static string[] Query(string sql)
        {
            using (var conn = new NpgsqlConnection(ConnString))
            {
                conn.Open();
                using (var reader = new NpgsqlCommand(sql, conn).ExecuteReader())
                {
                    var rows = new System.Collections.Generic.List<string>();
                    while (reader.Read())
                        rows.Add(string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                    return rows.ToArray();
                }
            }
        }

        /// <summary>
        /// Relies on the click handler finishing synchronously, so lblInfo already holds the
        /// outcome when it is read.
        /// </summary>
        string Click(string button, string file)
        {
            form.Controls["txtFileLocation"].Text = file;
            ((Button)form.Controls[button]).PerformClick();
            return form.Controls["lblInfo"].Text;
        }

        [Fact]
        public void ProcessDataWritesCsvsAndInsertsOnlyNewRows()
        {
            // The expected CSV keeps only the first three hits: the 404 hit and both hits of the
            // user whose URL carried admin=true are dropped.
            Assert.Equal("Processing Successful!", Click("button1", logFile));

            Assert.Equal(new[] {
                "DateTime,IP,HttpStatus,HttpMethod,URL,UserEmail,Role,Id,Browser,Application",
                "2021-01-05 10:00:00,127.0.0.1,200,GET,http://127.0.0.1:9000/app/viewer,alice@corp.example,user,1,Chrome,Viewer",
                "2021-01-06 11:00:00,127.0.0.1,200,GET,http://localhost:9000/domains/list,carol@corp.example,user,2,Firefox,Archive",
                "2021-02-03 09:30:00,127.0.0.1,200,GET,http://127.0.0.1:9002/app/viewer,carol@corp.example,user,3,Firefox,Viewer" },
                File.ReadAllLines(Path.Combine(results, "appdata.csv")));
            // Spaces around the pipes are trimmed, but the :mmm fraction stays in the CSV text.
            Assert.Equal(new[] {
                "DateTime,IP,Status,Login,UserEmail",
                "2021-01-05 10:11:12:345,127.0.0.1,INFO,LOGIN_SUCCESS,alice@corp.example",
                "2021-02-03 09:29:59:001,127.0.0.1,INFO,LOGIN_SUCCESS,carol@corp.example" },
                File.ReadAllLines(Path.Combine(results, "logindata.csv")));

            // In the table the datetime column comes last, so each row here ends with the
            // timestamp.
            string[] hits = {
                "127.0.0.1,200,GET,http://127.0.0.1:9000/app/viewer,alice@corp.example,user,1,Chrome,Viewer,2021-01-05 10:00:00",
                "127.0.0.1,200,GET,http://localhost:9000/domains/list,carol@corp.example,user,2,Firefox,Archive,2021-01-06 11:00:00",
                "127.0.0.1,200,GET,http://127.0.0.1:9002/app/viewer,carol@corp.example,user,3,Firefox,Viewer,2021-02-03 09:30:00" };
            // The stored login time drops the fraction: 10:11:12:345 becomes 10:11:12.
            string[] logins = {
                "127.0.0.1,INFO,LOGIN_SUCCESS,alice@corp.example,2021-01-05 10:11:12",
                "127.0.0.1,INFO,LOGIN_SUCCESS,carol@corp.example,2021-02-03 09:29:59" };
            Assert.Equal(hits, Query("SELECT * FROM imgreporting.\"AuditLogRaw\" ORDER BY datetime"));
            Assert.Equal(logins, Query("SELECT * FROM imgreporting.\"AuditLogRawLogin\" ORDER BY datetime"));

            // A second run on the same log finds every entry at or before the stored maxima.
            Assert.Equal("Processing Successful!", Click("button1", logFile));
            Assert.Equal(hits, Query("SELECT * FROM imgreporting.\"AuditLogRaw\" ORDER BY datetime"));
            Assert.Equal(logins, Query("SELECT * FROM imgreporting.\"AuditLogRawLogin\" ORDER BY datetime"));
        }

        [Fact]
        public void JobsReportMissingFileAndUnreachableDatabase()
        {
            Assert.Equal("Please select file location", Click("button1", ""));

            // A connection on port 1 is expected to fail, so the click must report an error
            // instead of success.
            form.Controls["txtPort"].Text = "1";
            string message = Click("button1", logFile);
            Assert.NotEqual("Processing Successful!", message);
            Assert.NotEmpty(message);
            // Logs is never cleared, so the test only requires that some *_log.txt file starts
            // with the message.
            Assert.Contains(Directory.GetFiles(logs, "*_log.txt"), f => File.ReadAllText(f).StartsWith(message));
            Assert.Equal(message, Click("btnReport", logFile));
        }

        [Fact]
        public void SelectFilePutsTheChosenFileIntoFileLocation()
        {
            // Reflection reaches the private dialog and raises its FileOk event through OnFileOk
            // without showing it. The form's handler then copies FileName into txtFileLocation.
            var dialog = (OpenFileDialog)typeof(Form1).GetField("openFileDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            dialog.FileName = logFile;
            typeof(FileDialog).GetMethod("OnFileOk", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { new CancelEventArgs() });
            Assert.Equal(logFile, form.Controls["txtFileLocation"].Text);
        }

        [Fact]
        public void GenerateReportWritesMonthsApplicationsAndUsers()
        {
            // The report reads what the processing step stored, so that step runs first.
            Click("button1", logFile);
            Assert.Equal("Data generated Successful!", Click("btnReport", logFile));

            string page = File.ReadAllText(Path.Combine(results, "LogReport.html"));
            // Months are listed in order with indexes 0 and 1.
            Assert.Contains("<option value=\"0\">Jan 2021</option><option value=\"1\">Feb 2021</option></select>", page);
            // The counts come from the three kept hits: Viewer has 2 and Archive has 1.
            Assert.Contains("var piedata = [{ name:\"Viewer\", y:2},{ name:\"Archive\", y:1}];", page);
            Assert.Contains("var ticksAU = [\"Viewer\",\"Archive\"];", page);
            Assert.Contains("var dataAU = [2,1];", page);
            Assert.Contains("<td>alice@corp.example</td>", page);
            Assert.Contains("<td>carol@corp.example</td>", page);
            // The user dropped during processing must not appear anywhere in the page.
            Assert.DoesNotContain("bob@corp.example", page);
        }
    }
}
