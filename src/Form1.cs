/*
 * Windows form that loads a pipe-separated application log into two PostgreSQL tables and two CSV
 * files, then builds an HTML report from those tables. Process Data reads the chosen file and
 * drops every line that mentions an address found on an admin=true line. It writes app-request and
 * login-success lines to the CSVs and inserts only lines newer than the latest datetime already
 * stored in each table. Generate Report runs eight SELECTs in one batch, and each result set's
 * position in the DataSet decides where it lands on the page. That handler shares the
 * strHTMLBuilder field with CreateHTML, so it resets the field before CreateHTML appends to it.
 * Connection details are read from the text boxes on every click, and each outcome goes to lblInfo
 * and to a timestamped text file under Logs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using System.ComponentModel;
using System.Threading;
using System.Drawing;

namespace ImgReader
{
    /// <summary>
    /// Every handler runs synchronously on the UI thread, so database round trips and file reads
    /// block the window until the handler returns.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Holds the whole report page while btnReport_Click runs; CreateHTML appends table markup
        /// to it, so it must be assigned before the first CreateHTML call, and it is replaced on
        /// each report run so pages do not pile up.
        /// </summary>
        StringBuilder strHTMLBuilder;

        /// <summary>
        /// Collects the inline script for the report's head; its finished text is copied into
        /// strHTMLBuilder in one step, so everything it needs must be appended before that copy.
        /// </summary>
        StringBuilder strHTMLChartBuilder;

        private System.Windows.Forms.TextBox txtSchema;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtDatabase;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtServer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox txtFileLocation;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button btnReport;
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Designer container; InitializeComponent leaves it null, so the null check in Dispose
        /// skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Controls and event wiring exist only after InitializeComponent, so it must run before
        /// any handler can fire.
        /// </summary>
        public Form1()
        {
            InitializeComponent();            
        }

        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                DataSet ds = new DataSet();
                var connString = String.Format("Server={0};Port={1};" +
                "User Id={2};Password={3};Database={4};",
                "dbserver.example", "2284", "operator", "YOUR_PASSWORD", "postgres");
               
                using (var conn = new NpgsqlConnection(connString))
                {
                    conn.Open();
                    NpgsqlDataAdapter da = new NpgsqlDataAdapter("SELECT MAX(datetime) from imgreporting.\"LoginInfoRaw\";", conn);
                    ds.Reset();
                    da.Fill(ds);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                label1.Text = ex.Message;
            }
        }

        /// <summary>
        /// Process Data handler. It reads the stored maxima first, then filters and parses the
        /// whole file in memory, writes both CSVs, and only then sends the INSERT statements, so a
        /// parse failure anywhere in the file stops the run before any file or row is written.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Timestamped progress notes, written to the Logs file on both success and failure, so
            // a failed run still shows how far it got.
            StringBuilder strLog = new StringBuilder();
            try
            {
                // An empty path skips all work, but the end of the try block still writes a log
                // file, which is then empty.
                if (txtFileLocation.Text.Length > 0)
                {
                    lblInfo.Visible = false;
                    // Built fresh from the text boxes on each click, so edited server or
                    // credential values take effect on the next run; CommandTimeout=300 allows
                    // each command up to 300 seconds.
                    var connString = String.Format("Server={0};Port={1};" +
                    "User Id={2};Password={3};Database={4};CommandTimeout=300;",
                    txtServer.Text, txtPort.Text, txtUser.Text, txtPassword.Text, txtDatabase.Text);

                    // Collects every INSERT, each ending in ';|' so that the '|' can later split
                    // them back into single statements.
                    StringBuilder strInsertQueryAudit = new StringBuilder();
                    string fileText = File.ReadAllText(txtFileLocation.Text);
                    DataSet ds = new DataSet();

                    // Latest datetime already stored in AuditLogRaw and AuditLogRawLogin; lines at
                    // or before these values are not inserted again, which lets the same growing
                    // log be processed repeatedly.
                    string lastTimeStamp = "";
                    string lastTimeStampLogin = "";
                    using (var conn = new NpgsqlConnection(connString))
                    {
                        strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + ": Connection Open with Command Timeout:" + conn.CommandTimeout.ToString() + "\n");
                        conn.Open();                        
                        // Both SELECTs go in one batch; Fill puts each result in its own DataTable
                        // in statement order, so Tables[0] holds the audit maximum and Tables[1]
                        // the login maximum.
                        NpgsqlDataAdapter da = new NpgsqlDataAdapter("SELECT MAX(datetime) from imgreporting.\"AuditLogRaw\";" +
                            "SELECT MAX(datetime) from imgreporting.\"AuditLogRawLogin\";", conn);
                        ds.Reset();
                        da.Fill(ds);
                        // MAX over an empty table yields one row holding NULL, whose ToString is
                        // empty, so the check below swaps in the early fallback stamp and every
                        // line then counts as newer.
                        lastTimeStamp = ds.Tables[0].Rows[0][0].ToString();
                        if (lastTimeStamp.Length == 0)
                        {
                            lastTimeStamp = "1900-01-01 00:00:00";
                        }
                        lastTimeStampLogin = ds.Tables[1].Rows[0][0].ToString();
                        if (lastTimeStampLogin.Length == 0)
                        {
                            lastTimeStampLogin = "1900-01-01 00:00:00";
                        }
                        conn.Close();
                    }

                    // Lines flagged admin=true supply the addresses to exclude; the regex below
                    // pulls every email-shaped token out of them.
                    string[] adminLogRow = File.ReadAllLines(txtFileLocation.Text).Where(x => x.Contains("admin=true")).ToArray();
                    string strAdminLogRows = string.Concat(adminLogRow);
                    Regex rx = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);
                    MatchCollection matches = rx.Matches(strAdminLogRows);
                    List<string> strEmails = new List<string>();
                    foreach (Match match in matches)
                    {
                        strEmails.Add(match.Value);
                    }

                    // Distinct keeps the per-line Any check below from testing the same address
                    // more than once.
                    strEmails = strEmails.Distinct().ToList();

                    string[] lines = File.ReadAllLines(txtFileLocation.Text);
                    // A line is dropped if it contains any collected address as a substring, so
                    // every line for that user goes, not only the admin=true ones; an address also
                    // removes lines holding a longer address that ends with it. With no flagged
                    // lines the list is empty and every line is kept.
                    string[] nonAdminLines = lines.Where(item => !strEmails.Any(searchString => item.Contains(searchString))).ToArray();

                    StringBuilder stringBuilder = new StringBuilder();
                    // Header columns follow the ten pipe fields in file order; each value is
                    // joined with commas exactly as it appears.
                    stringBuilder.Append("DateTime,IP,HttpStatus,HttpMethod,URL,UserEmail,Role,Id,Browser,Application\n");

                    StringBuilder stringBuilderLogin = new StringBuilder();
                    stringBuilderLogin.Append("DateTime,IP,Status,Login,UserEmail\n");

                    // Maximum is the filtered line count; Value is set to the counter before it is
                    // incremented, so it runs from 0 to one less than Maximum, and an empty file
                    // leaves the loop unrun.
                    progressBar1.Value = 0;
                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = nonAdminLines.Length;

                    progressBar1.Step = 1;
                    progressBar1.Visible = true;
                    int cnt = 0;
                    foreach (string item in nonAdminLines)
                    {
                        progressBar1.Value = cnt;
                        cnt++;

                        // Only successful GET requests to these six host, port and path prefixes
                        // count as application hits; Contains matches the text anywhere in the
                        // line.
                        if (item.Contains("200|GET|http://127.0.0.1:9000/app") ||
                            item.Contains("200|GET|http://localhost:9000/app") ||
                            item.Contains("200|GET|http://localhost:9000/domains") ||
                            item.Contains("200|GET|http://127.0.0.1:9002/app") ||
                            item.Contains("200|GET|http://127.0.0.1:9000/domain")||
                             item.Contains("200|GET|http://127.0.0.1:9002/domain"))
                        {
                            string[] allData = item.Split('|');
                            // A matched line that does not split into exactly ten fields is left
                            // out of both the CSV and the inserts, but the newline below is still
                            // added for it.
                            if (allData.Length == 10)
                            {
                                stringBuilder.Append(allData[0] + ","+ allData[1] + "," + allData[2] + "," + allData[3] + "," + allData[4] + "," + allData[5] + 
                                    "," + allData[6] + "," + allData[7] + "," + allData[8] + "," + allData[9]);

                                // Strict comparison: a line stamped exactly at the stored maximum
                                // is treated as already loaded. Both strings are parsed with the
                                // current culture, and a stamp that cannot be parsed throws and
                                // ends the run in the catch.
                                if (Convert.ToDateTime(allData[0]) > Convert.ToDateTime(lastTimeStamp))                                
                                { 
                                    // Values go in table column order with the timestamp last;
                                    // EscapeSql doubles quotes, and the URL is cut to 255
                                    // characters, so a 300-character URL keeps its first 255.
                                    strInsertQueryAudit.Append("INSERT INTO imgreporting.\"AuditLogRaw\" VALUES('" + EscapeSql(allData[1]) + "','" + EscapeSql(allData[2]) +
                                    "','" + EscapeSql(allData[3]) + "','" + EscapeSql(allData[4].Substring(0, Math.Min(255,allData[4].Length))) + "','" + EscapeSql(allData[5]) + "','" + EscapeSql(allData[6]) + "','" + EscapeSql(allData[7]) +
                                    "','" + EscapeSql(allData[8]) + "','" + EscapeSql(allData[9]) + "','" + EscapeSql(allData[0]) + "');|");
                                }
                            }
                            stringBuilder.Append("\n");
                        }

                        // Login lines are recognised by the INFO and LOGIN_SUCCESS fields standing
                        // side by side; this test is separate from the app-hit test above, so one
                        // line could feed both outputs.
                        if (item.Contains("| INFO | LOGIN_SUCCESS |"))
                        {
                            string[] allData = item.Split('|');
                            // Exactly five fields are required; each is trimmed because the
                            // markers carry spaces around the pipes.
                            if (allData.Length == 5)
                            {
                                stringBuilderLogin.Append(allData[0].Trim() + "," + allData[1].Trim() + "," + allData[2].Trim() + "," + allData[3].Trim() + "," + allData[4].Trim());

                                // A stamp with a fourth colon-separated part loses that part, so
                                // one ending in 10:15:30:123 becomes one ending in 10:15:30;
                                // stamps with any other part count pass through unchanged.
                                string secondTimeStamp = allData[0].Trim();
                                string[] timeStampParts = secondTimeStamp.Split(':');
                                if (timeStampParts.Length == 4)
                                {
                                    secondTimeStamp = timeStampParts[0] + ":" + timeStampParts[1] + ":" + timeStampParts[2];
                                }

                                // Same strict newer-than rule, checked against the login table's
                                // maximum; the shortened stamp is also the value stored in the
                                // datetime column.
                                if (Convert.ToDateTime(secondTimeStamp) > Convert.ToDateTime(lastTimeStampLogin))
                                {
                                    strInsertQueryAudit.Append("INSERT INTO imgreporting.\"AuditLogRawLogin\" VALUES('" + EscapeSql(allData[1].Trim()) + "','" + EscapeSql(allData[2].Trim()) +
                                  "','" + EscapeSql(allData[3].Trim()) + "','" + EscapeSql(allData[4].Trim()) + "','" + EscapeSql(secondTimeStamp) + "');|");
                                    
                                }
                            }
                            stringBuilderLogin.Append("\n");
                        }
                    }

                    // Drops the final '|' so the split below yields no empty last piece: 'A;|B;|'
                    // becomes 'A;|B;' and splits into 'A;' and 'B;'.
                    if (strInsertQueryAudit.Length > 1)
                        strInsertQueryAudit = strInsertQueryAudit.Remove(strInsertQueryAudit.Length - 1, 1);

                    strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + ": Writing data to CSV\n");

                    // The build creates the Results folder under the startup path; WriteAllText
                    // does not create it, and a missing folder ends in the catch block. Both CSVs
                    // are rewritten in full from the whole log on every run, unlike the database,
                    // which only gets newer rows.
                    File.WriteAllText(Application.StartupPath + "/Results/appdata.csv", stringBuilder.ToString());                   
                    File.WriteAllText(Application.StartupPath + "/Results/logindata.csv", stringBuilderLogin.ToString());

                    if (strInsertQueryAudit.Length > 1)
                    {
                        // Splitting on '|' works because every inserted value came from a field of
                        // a line already split on '|', so no value can contain that character.
                        string[] strQuery = strInsertQueryAudit.ToString().Split('|');
                        foreach (string st in strQuery)
                        {
                            // Each statement gets its own connection and no transaction spans
                            // them, so if one fails the earlier rows stay in the table and the
                            // next run picks up after their maximum datetime.
                            using (var conn = new NpgsqlConnection(connString))
                            {
                                conn.Open();
                                var cmd = new NpgsqlCommand(st, conn);
                                cmd.ExecuteNonQuery();
                                conn.Close();
                            }
                        }
                    }
                    
                    lblInfo.Visible = true;
                    lblInfo.Text = "Processing Successful!";
                    lblInfo.ForeColor = Color.Green;
                    strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + ": Processing Successful\n");
                }
                else
                {
                    lblInfo.Visible = true;
                    lblInfo.Text = "Please select file location";
                    lblInfo.ForeColor = Color.Red;
                }
                // The log file name has second resolution, so two runs in the same second
                // overwrite each other's log. The build creates the Logs folder.
                File.WriteAllText(Application.StartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.txt", strLog.ToString());
            }
            catch (Exception ex)
            {
                // Written from the catch block, so the notes gathered up to the failure are saved
                // along with the exception message before lblInfo shows it.
                File.WriteAllText(Application.StartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.txt", ex.Message + Environment.NewLine + strLog.ToString());
                lblInfo.Visible = true;
                lblInfo.Text = ex.Message;
                lblInfo.ForeColor = Color.Red;
            }
        }

        private void button1_Click_Working(object sender, EventArgs e)
        {
            StringBuilder strLog = new StringBuilder();
            try
            {
                if (txtFileLocation.Text.Length > 0)
                {
                    lblInfo.Visible = false;
                    var connString = String.Format("Server={0};Port={1};" +
                    "User Id={2};Password={3};Database={4};CommandTimeout=300;",
                    txtServer.Text, txtPort.Text, txtUser.Text, txtPassword.Text, txtDatabase.Text);

                    StringBuilder stringBuilder = new StringBuilder();
                    StringBuilder strInsertQuery = new StringBuilder();
                    string startResp = "<saml2p:Response";
                    string endResp = "</saml2p:Response>";
                    string filePath = File.ReadAllText(txtFileLocation.Text);
                    int numStart = filePath.IndexOf(startResp);
                    int numEnd = filePath.IndexOf(endResp);
                    string strTemp = filePath.Remove(0, numStart);
                    string strnew = strTemp.Remove(numEnd);
                    IEnumerable<string> s = filePath.Split(new[] { "<saml2p:Response", "</saml2p:Response>" }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim(' '));
                    IEnumerable<string> authResponses = filePath.Split(new[] { "AuthNResponse;" }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim(' '));
                    List<string> lstTemp = new List<string>();
                    List<string> lstInsert = new List<string>();
                    DataSet ds = new DataSet();
                    string lastTimesTamp = "";

                    using (var conn = new NpgsqlConnection(connString))
                    {
                        conn.Open();
                        strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + " Connection Open\n" +
                            "with Command Timeout:" + conn.CommandTimeout.ToString() + "\n");
                        NpgsqlDataAdapter da = new NpgsqlDataAdapter("SELECT MAX(datetime) from imgreporting.\"LoginInfoRaw\";", conn);
                        
                        ds.Reset();
                        da.Fill(ds);
                        lastTimesTamp = ds.Tables[0].Rows[0][0].ToString();
                        conn.Close();
                        strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + " Connection Closed\n");
                    }

                    foreach (string str in authResponses)
                    {
                        
                        bool insertRecord = false;

                        string placeholder = "";
                        string userEmail = "";
                        foreach (Match match in Regex.Matches(str, "saml2:Assertion((.*?)IssueInstant=\"(.*?))\" Version"))
                        {
                            placeholder = match.Groups[3].Value;
                        }
                        
                        if (lastTimesTamp.Length > 0 && placeholder.Length > 0)
                        {
                            if (Convert.ToDateTime(placeholder) > Convert.ToDateTime(lastTimesTamp))
                            {
                                insertRecord = true;
                            }
                        }
                        else
                        {
                            insertRecord = true;
                        }

                        foreach (Match match in Regex.Matches(str, "<saml2:NameID Format=\"urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified\">(.*?)</saml2:NameID>"))
                        {
                            userEmail = match.Groups[1].Value;
                        }


                        if (userEmail == "user11@corp.example" || userEmail.Length == 0)
                        {
                            insertRecord = false;
                        }

                        if (insertRecord)
                        {
                            foreach (Match match in Regex.Matches(str, "saml2p:Response((.*?)ID=\"id(.*?))\" InResponseTo"))
                            {
                                strInsertQuery.Append("INSERT INTO imgreporting.\"LoginInfoRaw\" VALUES('");
                                string placeholderPId = match.Groups[3].Value;
                                stringBuilder.Append(placeholderPId + ",");
                                strInsertQuery.Append(EscapeSql(placeholderPId) + "','");
                                stringBuilder.Append(str.Split(';')[0] + ",");
                                strInsertQuery.Append(EscapeSql(str.Split(';')[0]) + "','");
                            }

                            stringBuilder.Append(userEmail + ",");
                            strInsertQuery.Append(EscapeSql(userEmail) + "','");
                            stringBuilder.Append(placeholder + "\n");
                            strInsertQuery.Append(EscapeSql(placeholder) + "');\n");
                        }
                    }

                    File.WriteAllText(Application.StartupPath + "/result.csv", stringBuilder.ToString());

                    lblInfo.Text = "Executing Query with Lenght: " + strInsertQuery.Length.ToString();
                    strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + " Executing Query with Lenght: " + strInsertQuery.Length.ToString() + "\n");
                    if (strInsertQuery.Length > 1)
                    {
                        string[] strQuery = strInsertQuery.ToString().Split(';');
                        
                        foreach (string st in strQuery)
                        {
                            
                            using (var conn = new NpgsqlConnection(connString))
                            {
                                conn.Open();
                                strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + " Connection open for Insert\n");
                                var cmd = new NpgsqlCommand(st, conn);
                                var r = cmd.ExecuteNonQuery();
                                conn.Close();
                                strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + " Connection closed\n");
                            }
                        }
                    }                                        
                    lblInfo.Visible = true;
                    lblInfo.Text = "Processing Successful!";
                    lblInfo.ForeColor = Color.Green;
                }
                else
                {
                    lblInfo.Visible = true;
                    lblInfo.Text = "Please select file location";
                    lblInfo.ForeColor = Color.Red;
                }
                File.WriteAllText(DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.txt", strLog.ToString());
            }
            catch (Exception ex)
            {
                File.WriteAllText(DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.txt", (ex.InnerException ?? ex).ToString() + Environment.NewLine + strLog.ToString());
                lblInfo.Visible = true;
                lblInfo.Text = ex.Message;
                lblInfo.ForeColor = Color.Red;
            }

        }

        /// <summary>
        /// Raised when the user confirms a file; the path goes into txtFileLocation, which Process
        /// Data reads, and the user can still edit it there.
        /// </summary>
        private void openFileDialog1_FileOk(object sender, CancelEventArgs e)
        {
            txtFileLocation.Text = openFileDialog1.FileName;
        }

        /// <summary>
        /// The dialog result is ignored because the FileOk handler copies the path; cancelling
        /// leaves txtFileLocation unchanged, and the filter offers only *.log files.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "log files (*.log)|*.log";
            openFileDialog1.ShowDialog();
        }

        /// <summary>
        /// Generate Report handler. It fetches eight result sets, builds the inline script from
        /// some of them and the page markup from others, then writes the page and a log; a failure
        /// before the final write leaves any earlier report file as it was.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            StringBuilder strLog = new StringBuilder();
            try
            {
                var connString = String.Format("Server={0};Port={1};" +
                "User Id={2};Password={3};Database={4};CommandTimeout=300;",
                txtServer.Text, txtPort.Text, txtUser.Text, txtPassword.Text, txtDatabase.Text);
                // Every query drops the same twelve useremail values, and every query on
                // AuditLogRaw also drops rows whose application is UNKNOWN, so all report figures
                // share that filter.
                DataSet ds = new DataSet();
                // Fill stores these statements as Tables[0] to Tables[7] in order: 0 logins per
                // user and day, 1 hits per user, application and day, 2 the same grouped by
                // application first, 3 hits per application and month, 4 hits per application, 5
                // every hit row with its URL, 6 distinct users per application, 7 distinct users
                // per application and month. Adding, removing or reordering a statement shifts
                // every index used below.
                string sql = @"SELECT useremail AS ""User"", date_trunc('day',TO_TIMESTAMP(datetime,'YYYY-MM-DD')) as ""Day"",count(*) as ""No Of Logins""
                from imgreporting.""AuditLogRawLogin"" WHERE useremail NOT IN('cast', 'admin', 'user01@corp.example', 'user02@corp.example', 'user03@corp.example', 'user04@corp.example',
                'user05@corp.example', 'user06@corp.example', 'user07@corp.example', 'user08@corp.example', 'user09@corp.example', 'user10@corp.example') GROUP BY useremail, ""Day"" order by 2 desc;
                SELECT useremail AS ""User"", application AS ""Application"", date_trunc('day',TO_TIMESTAMP(datetime,'YYYY-MM-DD')) as ""Day"",count(*) as ""No Of Hits""
                from imgreporting.""AuditLogRaw"" WHERE useremail NOT IN('cast', 'admin', 'user01@corp.example', 'user02@corp.example', 'user03@corp.example', 'user04@corp.example',
                'user05@corp.example', 'user06@corp.example', 'user07@corp.example', 'user08@corp.example', 'user09@corp.example', 'user10@corp.example') AND application != 'UNKNOWN' GROUP BY useremail, application, ""Day"" order by 2 desc;
                SELECT application, useremail, date_trunc('day',TO_TIMESTAMP(datetime,'YYYY-MM-DD')) as ""Day"",count(*) as ""No Of Hits""
                from imgreporting.""AuditLogRaw"" WHERE useremail NOT IN('cast', 'admin', 'user01@corp.example', 'user02@corp.example', 'user03@corp.example', 'user04@corp.example',
                'user05@corp.example', 'user06@corp.example', 'user07@corp.example', 'user08@corp.example', 'user09@corp.example', 'user10@corp.example') AND application != 'UNKNOWN' GROUP BY application, useremail, ""Day"" order by 2 desc;
                SELECT application, to_char(TO_TIMESTAMP(datetime,'YYYY-MM'),'YYYY-MM') as ""Month"",count(*) as ""NoOfUsers""
                from imgreporting.""AuditLogRaw"" WHERE useremail NOT IN('cast','admin','user01@corp.example','user02@corp.example','user03@corp.example','user04@corp.example',
                'user05@corp.example','user06@corp.example','user07@corp.example','user08@corp.example','user09@corp.example', 'user10@corp.example') AND application != 'UNKNOWN' GROUP BY application, ""Month""
                order by 2;
                SELECT application, count(*) as ""NoOfUsers""
                from imgreporting.""AuditLogRaw"" WHERE useremail NOT IN('cast','admin','user01@corp.example','user02@corp.example','user03@corp.example','user04@corp.example',
                'user05@corp.example','user06@corp.example','user07@corp.example','user08@corp.example','user09@corp.example', 'user10@corp.example') AND application != 'UNKNOWN' GROUP BY application
                order by 1 desc;
                SELECT application AS ""Application"", useremail AS ""User"", date_trunc('day',TO_TIMESTAMP(datetime,'YYYY-MM-DD')) as ""Day"", appurl AS ""URL""
                from imgreporting.""AuditLogRaw"" WHERE useremail NOT IN('cast','admin','user01@corp.example','user02@corp.example','user03@corp.example','user04@corp.example',
                'user05@corp.example','user06@corp.example','user07@corp.example','user08@corp.example','user09@corp.example', 'user10@corp.example') AND application != 'UNKNOWN' 
                order by 1;
                SELECT application, COUNT(DISTINCT UserEmail)
                from imgreporting.""AuditLogRaw"" WHERE useremail NOT IN('cast','admin','user01@corp.example','user02@corp.example','user03@corp.example','user04@corp.example',
                'user05@corp.example','user06@corp.example','user07@corp.example','user08@corp.example','user09@corp.example', 'user10@corp.example') AND application != 'UNKNOWN' GROUP BY application
                order by 1 desc;
                SELECT application, date_trunc('day',TO_TIMESTAMP(datetime,'YYYY-MM')) as ""Month"", COUNT(DISTINCT UserEmail)
                from imgreporting.""AuditLogRaw"" WHERE useremail NOT IN('cast','admin','user01@corp.example','user02@corp.example','user03@corp.example','user04@corp.example',
                'user05@corp.example','user06@corp.example','user07@corp.example','user08@corp.example','user09@corp.example', 'user10@corp.example') AND application != 'UNKNOWN' GROUP BY application, ""Month""
                order by 2; ";

                using (var conn = new NpgsqlConnection(connString))
                {
                    strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + ": Connection Open\n");
                    conn.Open();
                    NpgsqlDataAdapter da = new NpgsqlDataAdapter(sql, conn);
                    ds.Reset();
                    da.Fill(ds);
                    conn.Close();
                    strLog.Append(DateTime.Now.ToString("yyyyMMddHHmmss") + ": Connection Closed\n");
                }

                // The bar is filled only by the PerformStep loop after the page is built, so it
                // goes from empty to full at the end of a successful run.
                progressBar1.Value = 0;
                progressBar1.Minimum = 0;
                progressBar1.Maximum = 100;

                progressBar1.Step = 1;

                progressBar1.Visible = true;
                Thread.Sleep(ds.Tables.Count);

                // Distinct months of Tables[3] feed the month dropdown; option i must select group
                // i of the data and ticks arrays, which holds because both are built from the same
                // rows in query order, sorted by month.
                DataView viewMonth = new DataView(ds.Tables[3]);
                DataTable tableMonths = viewMonth.ToTable(true, "Month");
                // Replaced on every run so a second click does not append to the previous page;
                // the CreateHTML calls below depend on this assignment.
                strHTMLBuilder = new StringBuilder();

                Dictionary<string, List<string>> diMonthWiseData = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> diUniqueMonthWiseData = new Dictionary<string, List<string>>();
                DataTable dtDayData = ds.Tables[3];
                DataTable dtDayDataUnique = ds.Tables[7];

                for (int i = 0; i < dtDayData.Rows.Count; i++)
                {
                    string strUsedDate = Convert.ToDateTime(dtDayData.Rows[i][1].ToString()).ToString("MMM yy");
                    List<string> lst = new List<string>();
                    lst.Add(dtDayData.Rows[i][0].ToString() + "|" + dtDayData.Rows[i][2].ToString());

                    if (diMonthWiseData.ContainsKey(strUsedDate))
                    {
                        lst = diMonthWiseData[strUsedDate];
                        lst.Add(dtDayData.Rows[i][0].ToString() + "|" + dtDayData.Rows[i][2].ToString());
                        diMonthWiseData[strUsedDate] = lst;
                    }
                    else
                    {
                        diMonthWiseData.Add(strUsedDate, lst);
                    }
                }

                for (int i = 0; i < dtDayDataUnique.Rows.Count; i++)
                {
                    string strUsedDate = Convert.ToDateTime(dtDayDataUnique.Rows[i][1].ToString()).ToString("MMM yy");
                    List<string> lst = new List<string>();
                    lst.Add(dtDayDataUnique.Rows[i][0].ToString() + "|" + dtDayDataUnique.Rows[i][2].ToString());

                    if (diUniqueMonthWiseData.ContainsKey(strUsedDate))
                    {
                        lst = diUniqueMonthWiseData[strUsedDate];
                        lst.Add(dtDayDataUnique.Rows[i][0].ToString() + "|" + dtDayDataUnique.Rows[i][2].ToString());
                        diUniqueMonthWiseData[strUsedDate] = lst;
                    }
                    else
                    {
                        diUniqueMonthWiseData.Add(strUsedDate, lst);
                    }
                }

                // Rebuilt on every run; its whole text becomes the content of one script element
                // in the page head.
                strHTMLChartBuilder = new StringBuilder();
                strHTMLChartBuilder.Append("<script type='text/javascript'>");
                // The ready callback opened here stays open through the draw function and is
                // closed by the '});' at the end of that block, so every var appended in between
                // is local to it. DataTable() turns each CreateHTML table into a sortable, paged
                // grid, and tabs() turns the #tabs div into tabs.
                strHTMLChartBuilder.Append("$(document).ready(function () { $('.table').DataTable(); $('#tabs').tabs();");

                StringBuilder data = new StringBuilder();
                StringBuilder ticks = new StringBuilder();
                StringBuilder data1 = new StringBuilder();
                StringBuilder ticks1 = new StringBuilder();
                StringBuilder dataUnique = new StringBuilder();
                StringBuilder ticksUnique = new StringBuilder();

                data.Append("var data = [");
                ticks.Append("var ticks = [");

                data1.Append("var data1 = [");
                ticks1.Append("var ticks1 = [");

                dataUnique.Append("var dataAU = [");
                ticksUnique.Append("var ticksAU = [");

                foreach (KeyValuePair<string, List<string>> item in diMonthWiseData)
                {
                    data.Append("[");
                    ticks.Append("[");
                    string strData = "";
                    string strTicks = "";
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        string[] strVal = item.Value[i].Split('|');
                        strData = strData + "[" + i.ToString() + ", " + strVal[1] + "],";
                        strTicks = strTicks + "[" + i.ToString() + ", \"" + strVal[0] + "\"],";
                    }
                    strData = strData.Remove(strData.Length - 1);
                    strTicks = strTicks.Remove(strTicks.Length - 1);
                    data.Append(strData + "],");
                    ticks.Append(strTicks + "],");
                }


                foreach (KeyValuePair<string, List<string>> item in diUniqueMonthWiseData)
                {
                    data1.Append("[");
                    ticks1.Append("[");
                    string strData1 = "";
                    string strTicks1 = "";
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        string[] strVal = item.Value[i].Split('|');
                        strData1 = strData1 + "[" + i.ToString() + ", " + strVal[1] + "],";
                        strTicks1 = strTicks1 + "[" + i.ToString() + ", \"" + strVal[0] + "\"],";
                    }
                    strData1 = strData1.Remove(strData1.Length - 1);
                    strTicks1 = strTicks1.Remove(strTicks1.Length - 1);
                    data1.Append(strData1 + "],");
                    ticks1.Append(strTicks1 + "],");
                }
                // Tables[6] has one row per application, with the name in column 0 and its
                // distinct-user count in column 1; both arrays get one entry per row, so index i
                // of ticksAU labels index i of dataAU.
                DataTable dtDayDataUnique1 = ds.Tables[6];

                for (int i = 0; i < dtDayDataUnique1.Rows.Count; i++)
                {
                    // Counts are written as bare numbers, while names go through JsString because
                    // they sit inside double quotes.
                    dataUnique.Append(dtDayDataUnique1.Rows[i][1] + ",");
                    ticksUnique.Append("\"" + JsString(dtDayDataUnique1.Rows[i][0]) + "\",");

                }

                // When Tables[6] has no rows the builder holds only the opening text, so Remove
                // cuts the '[' and the page's script gets "var ticksAU = ];", which does not parse.
                strHTMLChartBuilder.Append(ticksUnique.ToString().Remove(ticksUnique.Length - 1) + "];");


                // Emits data and ticks from hits per application and month, and data1 and ticks1
                // from distinct users per application and month; draw() indexes these arrays by
                // the dropdown value, so the names passed here must match the ones used there.
                strHTMLChartBuilder.Append(CreateMonthWiseData(ds.Tables[3], "data", "ticks"));
                strHTMLChartBuilder.Append(CreateMonthWiseData(ds.Tables[7], "data1", "ticks1"));


                // dataAU is declared after ticksAU, and both come before the Chart.js code below
                // reads them.
                strHTMLChartBuilder.Append(dataUnique.ToString().Remove(dataUnique.Length - 1) + "];");

                // Bar chart on the myChart canvas, with ticksAU as its labels and dataAU as its
                // single dataset.
                strHTMLChartBuilder.Append(@"
                var ctx = document.getElementById(""myChart"").getContext(""2d"");
                var labels = [];
                var values = [];

                for(var i=0;i<=labels;i++){
                    labels.push(""Label""+i)
                    values.push(Math.random()*10)
                }  
debugger;
                console.log(labels);
                console.log(values);
console.log(ticksAU);
console.log(dataAU);
              var chart = new Chart(ctx, {
                
                type: ""bar"",
	
                
                data: {
                  labels: ticksAU,
                  datasets: [
                    {         		  
                      backgroundColor: ""rgb(255, 99, 132)"",
                      label: ""Unique Users"",
                      data: dataAU,
                    },
                  ],
                },
                                  
                options: {                  
		            scales: { 
		            yAxes: [{
		              scaleLabel: {
			            display: true,
			            labelString: 'No of Unique Users',	
		              }
		            }]
		            }     		
	            },
              });


              function getVals() {
                
                var parent = this.parentNode;
                var slides = parent.getElementsByTagName(""input"");
                var min = parseFloat(slides[0].value);
                var max = parseFloat(slides[1].value);
                
                if (min > max) {
                  var tmp = max;
                  max = min;
                  min = tmp;}

                    var label = [];
                    var value = [];

                    label = JSON.parse(JSON.stringify(labels)).slice(min, max);

                    
                    value = JSON.parse(JSON.stringify(values)).slice(min, max);
                    chart.data.labels = label;
                    chart.data.datasets[0].data = value;
                    chart.update();

                var displayElement = parent.getElementsByClassName(""rangeValues"")[0];
                displayElement.innerHTML = ""Min : "" + min + "" Max : "" + max;
              }

              
              var sliderSections = document.getElementsByClassName(""range-slider"");
              for (var x = 0; x < sliderSections.length; x++) {
                var sliders = sliderSections[x].getElementsByTagName(""input"");
                for (var y = 0; y < sliders.length; y++) {
                  if (sliders[y].type === ""range"") {
                    sliders[y].oninput = getVals;
                    sliders[y].max=JSON.parse(JSON.stringify(labels)).length;
                    
                    sliders[y].oninput();
                  }
                }
              } 
              ");


                // Pie slices from Tables[4], one per application, with y set to that application's
                // hit count; the pie's point.percentage shows each slice's share of the total.
                StringBuilder pieData = new StringBuilder();
                pieData.Append("var piedata = [");
                for (int i = 0; i < ds.Tables[4].Rows.Count; i++)
                {
                    pieData.Append("{ name:\"" + JsString(WebUtility.HtmlEncode(Convert.ToString(ds.Tables[4].Rows[i][0]))) + "\", y:" + ds.Tables[4].Rows[i][1] + "},");
                }
                strHTMLChartBuilder.Append(pieData.ToString().Remove(pieData.Length - 1) + "];");

                // Pie chart in the #container div; the tooltip and the data labels both show each
                // slice's share to one decimal place.
                strHTMLChartBuilder.Append(@"
		        Highcharts.chart('container', {
				chart: {
					plotBackgroundColor: null,
					plotBorderWidth: null,
					plotShadow: false,
					type: 'pie'
					},
					
					tooltip: {
						pointFormat: '{series.name}: <b>{point.percentage:.1f}%</b>'
					},
					accessibility: {
						point: {
							valueSuffix: '%'
						}
					},
					plotOptions: {
						pie: {
							allowPointSelect: true,
							cursor: 'pointer',
							dataLabels: {
								enabled: true,
								format: '<b>{point.name}</b>: {point.percentage:.1f} %'
							}
						}
					},
					series: [{
						name: 'Users',
						colorByPoint: true,
						data: piedata,
					}]
				});
                ");

                // Redraws both month charts when another month is chosen; the option value is that
                // month's index into the data, ticks and data1 arrays.
                strHTMLChartBuilder.Append("$(\"#month\").change(function() {" +
                "\r\n                draw($('option:selected', this).val()); });");

                // First draw uses the dropdown's current value, which is the first option's index
                // '0' unless another option is selected.
                strHTMLChartBuilder.Append("draw($(\"#month\").val());");

                // draw plots hits for the chosen month in #flot-placeholder and distinct users in
                // #flot-placeholder1; both plots share these options, so both x axes take their
                // labels from ticks[month].
                strHTMLChartBuilder.Append("function draw(month){" +
                      @"
                      var options = {
                       series: {
                        bars: {
                         show: true,
                        }
                       },
                       bars: {
                        align: ""center"",

                                    barWidth: 0.5

                                },
                       xaxis:
                                {
                                axisLabel: ""Application"",
                        axisLabelUseCanvas: true,
                        axisLabelFontSizePixels: 12,
                        axisLabelFontFamily: 'Verdana, Arial',
                        axisLabelPadding: 20,
                        ticks: ticks[month]

                                },
                       yaxis:
                                {
                                axisLabel: ""No of Hits"",
                        axisLabelUseCanvas: true,
                        axisLabelFontSizePixels: 12,
                        axisLabelFontFamily: 'Verdana, Arial',
                        axisLabelPadding: 3,

                        tickFormatter: function(v, axis) {
                                        return v;
                                    }
                                },
                       legend:
                                {
                                noColumns: 1,
                        labelBoxBorderColor: ""#000000"",
                        position: ""nw""


                                },
                       grid:
                                {
                                hoverable: true,
                        borderWidth: 1,        
                        backgroundColor: { colors: [""#ffffff"", ""#EDF5FF""] }
                                }
                            };
                

                      var dataset1 = [{ label: ""Users in "" + $(""#month option:selected"").text(), data: data[month] }];
                $.plot($(""#flot-placeholder""), dataset1, options); 
                $(""#flot-placeholder"").UseTooltip();

                      var dataset2 = [{ label: ""Unique Users in "" + $(""#month option:selected"").text(), data: data1[month] }];
                $.plot($(""#flot-placeholder1""), dataset2, options); 
                $(""#flot-placeholder1"").UseTooltip();
                
                      }
                      });");

                // Defined at script top level, outside the ready callback, so $.fn.UseTooltip
                // already exists when draw calls it. The hover handler rebuilds the tooltip only
                // when the hovered series or point changes, and it reads the x label from the axis
                // ticks.
                strHTMLChartBuilder.Append(@"

          var previousPoint = null, previousLabel = null;
	        $.fn.UseTooltip = function () {
		        $(this).bind(""plothover"", function (event, pos, item) {

                    if (item)
                        {
                            if ((previousLabel != item.series.label) || (previousPoint != item.dataIndex))
                            {
                                previousPoint = item.dataIndex;
                                previousLabel = item.series.label;
					        $(""#tooltip"").remove();

                                var x = item.datapoint[0];
                                var y = item.datapoint[1];

                                var color = item.series.color;
                                showTooltip(item.pageX,
                                        item.pageY,
                                        color,
                                        ""<strong>"" + item.series.label + ""</strong><br>"" + item.series.xaxis.ticks[x].label + "" : <strong>"" + y + ""</strong>"");
                            }
                        }
                        else
                        {
				        $(""#tooltip"").remove();
                            previousPoint = null;
                        }
                    });
                };

                function showTooltip(x, y, color, contents)
                {
		        $('<div id=""tooltip"">' + contents + '</div>').css({
                    position: 'absolute',
			        display: 'none',
			        top: y - 40,
			        left: x - 120,
			        border: '2px solid ' + color,
			        padding: '3px',
			        'font-size': '9px',
			        'border-radius': '5px',
			        'background-color': '#fff',
			        'font-family': 'Verdana, Arial, Helvetica, Tahoma, sans-serif',
			        opacity: 0.9
                    
                }).appendTo(""body"").fadeIn(200);
                }
            </script>");

                // Page head: styles first, then library scripts, then the generated script, with
                // each file referenced by a relative path.
                strHTMLBuilder.Append("<!DOCTYPE html>");
                strHTMLBuilder.Append("<html lang=\"en\">");
                strHTMLBuilder.Append("<head>");
                strHTMLBuilder.Append("<title>Imaging Data</title>");
                strHTMLBuilder.Append("<meta charset=\"utf-8\"><meta name = \"viewport\" content = \"width=device-width, initial-scale=1\">");
                strHTMLBuilder.Append("<link rel = \"stylesheet\" href = \"../Content/jquery-ui.min.css\">");
                strHTMLBuilder.Append("<link rel = \"stylesheet\" href = \"../Content/bootstrap.min.css\">");
                strHTMLBuilder.Append("<link rel = \"stylesheet\" href = \"../Content/example.css\">");
                strHTMLBuilder.Append("<link rel = \"stylesheet\" href = \"../Content/pie_style.css\">");
                strHTMLBuilder.Append("<link rel = \"stylesheet\" href = \"../Content/jquery.dataTables.min.css\">");

                // Inline CSS colours the table headers, hides the flot legend boxes, and defines
                // the .red row class that CreateHTML can apply.
                strHTMLBuilder.Append(@"<style id='compiled-css' type='text/css'> .table>thead:first-child>tr:first-child>th { background-color: #AAAAAA !important; } .table-bordered { border : none !important} .table>thead th:first-child { border-top-left-radius : 18px; } 
                        .red { background-color: #dc3545 !important; color: white;} .ui-widget-header { background: #AAAAAA !important } .ui-widget.ui-widget-content, .ui-widget-content { border : none !important;}.legend{visibility:hidden;}</style>");

                strHTMLBuilder.Append(" <script src = \"../Scripts/jquery.min.js\"></script>" +
                    "<script src = \"../Scripts/jquery-ui.min.js\"></script>" +
                    "<script src = \"../Scripts/bootstrap.min.js\"></script>" +
                    "<script src = \"../Scripts/jquery.flot.min.js\"></script>" +
                    "<script src = \"../Scripts/jquery.flot.time.js\"></script>" +

                    "<script src = \"../Scripts/jshashtable-2.1.js\"></script>" +
                    "<script src = \"../Scripts/jquery.numberformatter-1.2.3.min.js\"></script>" +
                    "<script src = \"../Scripts/jquery.flot.symbol.js\"></script>" +
                    "<script src = \"../Scripts/jquery.flot.axislabels.js\"></script>" +
                    "<script src = \"../Scripts/jquery.flot.pie.js\"></script>" +
                    "<script src = \"../Scripts/highcharts.js\"></script>" +
                    "<script src = \"../Scripts/exporting.js\"></script>" +
                    "<script src = \"../Scripts/export-data.js\"></script>" +
                    "<script src = \"../Scripts/accessibility.js\"></script>" +

                    "<script src = \"../Scripts/fusion/fusioncharts.accessibility.js\"></script>" +
                    "<script src = \"../Scripts/fusion/fusioncharts.charts.js\"></script>" +
                    "<script src = \"../Scripts/fusion/fusioncharts.js\"></script>" +
                    "<script src = \"../Scripts/fusion/fusioncharts.theme.fusion.js\"></script>" +
                    "<script src = \"../Scripts/fusion/fusioncharts.theme.accessibility.js\"></script>" +

                    "<script>var __basePath = './';</script>" +
                    "<script src = \"../Scripts/chart.js\"></script>" +
                    "<script src = \"../Scripts/jquery.dataTables.min.js\"></script>");

                // Placed after every library script tag because the generated script calls $ at
                // once and the chart libraries on document ready.
                strHTMLBuilder.Append(strHTMLChartBuilder.ToString());

                strHTMLBuilder.Append("</head>");
                strHTMLBuilder.Append("<body>");

                // Tab headers; the href targets must match the tabs-1 to tabs-5 div ids written
                // below for jQuery UI tabs to link them.
                strHTMLBuilder.Append(@"<div id=""tabs""><ul><li><a href=""#tabs-1"">Charts</a></li>
                        <li><a href=""#tabs-2"">Data by User</a></li><li><a href=""#tabs-3"">Data by Application</a></li>
                        <li><a href=""#tabs-4"">Login Data</a></li><li><a href=""#tabs-5"">All Data</a></li></ul>");


                strHTMLBuilder.Append("<div id=\"tabs-1\">" +
                    "<br/>" +
                    "<div style=\"margin-left:480px; font-weight:bold\">Application Usage % - Overall</div>");
                // This div id must match the 'container' id passed to Highcharts.chart in the
                // script.
                strHTMLBuilder.Append(@"<figure class=""highcharts-figure"">
										<div id=""container""></div></figure>");
                strHTMLBuilder.Append("<br>");
                // Holds the myChart canvas that the Chart.js code reads; the inner 1800px width
                // inside an overflow-x auto wrapper lets that chart scroll sideways.
                strHTMLBuilder.Append(@"
                    <div id = ""content"">
                        <div class=""demo-container"">
                            <div style=""margin-left:400px; font-weight:bold"">No of Unique Users per Application - Overall</div><br/>
				          
                            <div style=""width: 100%; overflow-x: auto; overflow-y: hidden"">
                            <div style=""width: 1800px; height: 500px"">
                            <canvas id=""myChart"" height=""300"" width=""0""></canvas>
                            </div>
                            </div>
				            <br/>
                            <div style=""margin-left:520px; font-weight:bold"">No of hits per Application</div><br/>");

                // Option values are row indices 0 to n-1, matching draw's array indexing; only the
                // visible text is the reformatted month.
                strHTMLBuilder.Append("<select id='month'>");
                for (int i = 0; i < tableMonths.Rows.Count; i++)
                {

                    // The 'yyy' specifier pads the year to at least three digits, so four-digit
                    // years print in full.
                    string strMonth = Convert.ToDateTime(tableMonths.Rows[i][0].ToString()).ToString("MMM yyy");
                    strHTMLBuilder.Append("<option value=\"" + i.ToString() + "\">" + strMonth + "</option>");
                }
                strHTMLBuilder.Append("</select>");

                strHTMLBuilder.Append(@"
                              <div id = ""flot-placeholder"" style=""width:1300px;height:300px;margin:0 auto;""></div>
                  <br/>
                              <div style=""margin-left:500px; font-weight:bold"">No of unique hits per Application</div><br/>
                              <div id = ""flot-placeholder1"" style=""width:1300px;height:300px;margin:0 auto""></div>
                  <br/>
                 </div>
                </div>");


                strHTMLBuilder.Append("</div>");

                // Tables 1, 2, 0 and 5 fill tabs 2 to 5; CreateHTML appends straight into
                // strHTMLBuilder, so each call must sit between the opening and closing tags of
                // its div.
                strHTMLBuilder.Append("<div id=\"tabs-2\">");
                CreateHTML(ds.Tables[1], "");
                strHTMLBuilder.Append("</div>");

                strHTMLBuilder.Append("<div id=\"tabs-3\">");
                CreateHTML(ds.Tables[2], "");
                strHTMLBuilder.Append("</div>");

                strHTMLBuilder.Append("<div id=\"tabs-4\">");
                CreateHTML(ds.Tables[0], "");
                strHTMLBuilder.Append("</div>");

                strHTMLBuilder.Append("<div id=\"tabs-5\">");
                CreateHTML(ds.Tables[5], "");
                strHTMLBuilder.Append("</div>");
                strHTMLBuilder.Append("</div>");

                strHTMLBuilder.Append("</body>");
                strHTMLBuilder.Append("</html>");
                // Fills the bar: 100 steps of 1, starting from 0, reach the Maximum of 100.
                for (int i = 0; i < progressBar1.Maximum; i++) progressBar1.PerformStep();
                // Written beside the CSVs, under the startup path, where ../Scripts and ../Content
                // resolve.
                File.WriteAllText(Application.StartupPath + "/Results/LogReport.html", strHTMLBuilder.ToString());
                File.WriteAllText(Application.StartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.txt", strLog.ToString());
                lblInfo.Visible = true;
                lblInfo.Text = "Data generated Successful!";
                lblInfo.ForeColor = Color.Green;
            }
            catch (Exception ex)
            {
                File.WriteAllText(Application.StartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.txt", ex.Message + Environment.NewLine + strLog.ToString());
                lblInfo.Visible = true;
                lblInfo.Text = ex.Message;
                lblInfo.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Appends a heading and then a table to strHTMLBuilder, which must already be assigned.
        /// Column names come straight from the query aliases, and each cell goes through
        /// Convert.ToString and then HTML encoding, so NULL cells show as empty.
        /// </summary>
        private void CreateHTML(DataTable dt, string Header)
        {

            strHTMLBuilder.Append("<h3>" + Header + "</h3></br>");

            if (Header == "Dead Code Percentage")
            {
                if (dt.Rows.Count > 0)
                {
                    object val = dt.Rows[0][0];
                    strHTMLBuilder.Append(@"<div class=""progress"" style =""background-color:#4CCD7B;height:25px;"">");

                    strHTMLBuilder.Append("<div class=\"progress-bar\" role=\"progressbar\" aria-valuenow=\"" + (val?.ToString()) + "\" aria-valuemin=\"0\" aria-valuemax=\"100\" style =\"width:" + (val?.ToString()) + "%;background-color:#CB4B4B;line-height: 25px;\">");
                    strHTMLBuilder.Append("<label style=\"margin-left:4px\">" + (val?.ToString()) + "%</label>");

                    strHTMLBuilder.Append("</div></div>");
                }
            }
            else
            {
                // The 'table' class is what the page's $('.table').DataTable() call picks up.
                strHTMLBuilder.Append("<table class=\"table table-striped table-bordered table-hover\">");
                strHTMLBuilder.Append("<thead>");
                //Add the Header row for HTML Table TH.
                strHTMLBuilder.Append("<tr>");
                foreach (DataColumn column in dt.Columns)
                {
                    strHTMLBuilder.Append("<th>");
                    strHTMLBuilder.Append(column.ColumnName);
                    strHTMLBuilder.Append("</th>");
                }
                strHTMLBuilder.Append("</tr>");
                strHTMLBuilder.Append("</thead>");

                strHTMLBuilder.Append("<tbody>");
                //Add the Data rows.
                foreach (DataRow row in dt.Rows)
                {
                    if (Header == "Health Factor Variation" && (Convert.ToDecimal(row[4]) >= 5 || Convert.ToDecimal(row[4]) <= -5))
                    {
                        strHTMLBuilder.Append("<tr class='red'>");
                    }
                    else
                    {
                        strHTMLBuilder.Append("<tr>");
                    }

                    foreach (DataColumn column in dt.Columns)
                    {
                        strHTMLBuilder.Append("<td>");
                        // Encoding stops characters such as '<' in log-derived values like URLs
                        // and names from being read as markup, so '<b>' becomes '&lt;b&gt;'.
                        strHTMLBuilder.Append(WebUtility.HtmlEncode(Convert.ToString(row[column.ColumnName])));
                        strHTMLBuilder.Append("</td>");
                    }
                    strHTMLBuilder.Append("</tr>");
                }

                strHTMLBuilder.Append("</tbody>");
                strHTMLBuilder.Append("</table>");
            }
        }

        /// <summary>
        /// Turns rows of (label, month, value) into two JavaScript variables: data holds one array
        /// per month of [index, value] pairs, and ticks holds the matching [index, "label"] pairs.
        /// Rows (appX, Mar, 5), (appY, Mar, 3) and (appX, Apr, 2) give data = [[[0, 5],[1, 3]],[[0,
        /// 2]]] and ticks = [[[0, "appX"],[1, "appY"]],[[0, "appX"]]], with months in the order
        /// first met in the rows.
        /// </summary>
        private string CreateMonthWiseData(DataTable dtData, string data, string ticks)
        {
            Dictionary<string, List<string>> diAppMonthWiseData = new Dictionary<string, List<string>>();

            StringBuilder strData = new StringBuilder();
            StringBuilder strTicks = new StringBuilder();
            strData.Append("var " + data + " = [");
            strTicks.Append("var " + ticks + " = [");

            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                // Months are keyed as 'MMM yy', so rows from different days of one month join the
                // same group.
                string strUsedDate = Convert.ToDateTime(dtData.Rows[i][1].ToString()).ToString("MMM yy");
                List<string> lst = new List<string>();
                lst.Add(dtData.Rows[i][0].ToString() + "|" + dtData.Rows[i][2].ToString());

                // A key is created together with its first entry, so every group holds at least
                // one pair and the trailing-comma Remove below always has a comma to cut.
                if (diAppMonthWiseData.ContainsKey(strUsedDate))
                {
                    lst = diAppMonthWiseData[strUsedDate];
                    lst.Add(dtData.Rows[i][0].ToString() + "|" + dtData.Rows[i][2].ToString());
                    diAppMonthWiseData[strUsedDate] = lst;
                }
                else
                {
                    diAppMonthWiseData.Add(strUsedDate, lst);
                }
            }

            foreach (KeyValuePair<string, List<string>> item in diAppMonthWiseData)
            {
                strData.Append("[");
                strTicks.Append("[");
                string strAll = "";
                string strTicksAll = "";
                for (int i = 0; i < item.Value.Count; i++)
                {
                    // Splits at the last pipe because only the value is known to contain none, so
                    // 'A|B|12' gives the label 'A|B' and the value '12'.
                    int sep = item.Value[i].LastIndexOf('|');
                    string[] strVal = { item.Value[i].Substring(0, sep), item.Value[i].Substring(sep + 1) };
                    strAll = strAll + "[" + i.ToString() + ", " + strVal[1] + "],";
                    // Labels are HTML-encoded and then escaped for a double-quoted JavaScript
                    // string, while values are written as bare numbers.
                    strTicksAll = strTicksAll + "[" + i.ToString() + ", \"" + JsString(WebUtility.HtmlEncode(strVal[0])) + "\"],";
                }
                strAll = strAll.Remove(strAll.Length - 1);
                strTicksAll = strTicksAll.Remove(strTicksAll.Length - 1);
                strData.Append(strAll + "],");
                strTicks.Append(strTicksAll + "],");
            }

            // On an empty table both builders hold only the opening text, so Remove cuts the '['
            // and the script gets "var data = ];".
            return strData.ToString().Remove(strData.Length - 1) + "];" + strTicks.ToString().Remove(strTicks.Length - 1) + "];";

        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the surrounding '...' literal,
        /// turning it's into it''s; null comes back as null, which the string concatenation treats
        /// as empty, giving ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        private static string JsString(object value)
        {
            string s = Convert.ToString(value) ?? "";
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c < 0x20 || c == '"' || c == '\'' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Releases the designer container when disposing explicitly, then lets Form dispose the
        /// controls it owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls, fills the connection boxes with defaults, and wires
        /// Select File, Process Data, Generate Report and the dialog's FileOk to their handlers;
        /// SuspendLayout and ResumeLayout keep layout from running after every property change.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtSchema = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtDatabase = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.txtFileLocation = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnReport = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // txtSchema
            // 
            this.txtSchema.Location = new System.Drawing.Point(356, 253);
            this.txtSchema.Name = "txtSchema";
            this.txtSchema.ReadOnly = true;
            this.txtSchema.Size = new System.Drawing.Size(164, 26);
            this.txtSchema.TabIndex = 28;
            this.txtSchema.Text = "imgreporting";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(249, 253);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(68, 20);
            this.label5.TabIndex = 27;
            this.label5.Text = "Schema";
            // 
            // txtDatabase
            // 
            this.txtDatabase.Location = new System.Drawing.Point(356, 210);
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new System.Drawing.Size(164, 26);
            this.txtDatabase.TabIndex = 26;
            this.txtDatabase.Text = "postgres";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(249, 210);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(79, 20);
            this.label6.TabIndex = 25;
            this.label6.Text = "Database";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(356, 171);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(164, 26);
            this.txtPassword.TabIndex = 24;
            this.txtPassword.Text = "YOUR_PASSWORD";
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(249, 171);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(78, 20);
            this.label7.TabIndex = 23;
            this.label7.Text = "Password";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(356, 128);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(164, 26);
            this.txtUser.TabIndex = 22;
            this.txtUser.Text = "operator";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(249, 128);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 20);
            this.label4.TabIndex = 21;
            this.label4.Text = "User";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(356, 85);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(164, 26);
            this.txtPort.TabIndex = 20;
            this.txtPort.Text = "2284";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(249, 85);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 20);
            this.label3.TabIndex = 19;
            this.label3.Text = "Port";
            // 
            // txtServer
            // 
            this.txtServer.Location = new System.Drawing.Point(356, 46);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(164, 26);
            this.txtServer.TabIndex = 18;
            this.txtServer.Text = "localhost";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(249, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 20);
            this.label2.TabIndex = 17;
            this.label2.Text = "Server";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(588, 356);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(160, 37);
            this.button2.TabIndex = 33;
            this.button2.Text = "Select File";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // txtFileLocation
            // 
            this.txtFileLocation.Location = new System.Drawing.Point(275, 358);
            this.txtFileLocation.Name = "txtFileLocation";
            this.txtFileLocation.Size = new System.Drawing.Size(296, 26);
            this.txtFileLocation.TabIndex = 32;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(154, 358);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(103, 20);
            this.label1.TabIndex = 31;
            this.label1.Text = "File Location:";
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(312, 325);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(45, 20);
            this.lblInfo.TabIndex = 30;
            this.lblInfo.Text = "Info: ";
            this.lblInfo.Visible = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(316, 418);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(160, 34);
            this.button1.TabIndex = 29;
            this.button1.Text = "Process Data";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // btnReport
            // 
            this.btnReport.Location = new System.Drawing.Point(588, 418);
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(160, 34);
            this.btnReport.TabIndex = 34;
            this.btnReport.Text = "Generate Report";
            this.btnReport.UseVisualStyleBackColor = true;
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(301, 295);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(243, 27);
            this.progressBar1.TabIndex = 35;
            this.progressBar1.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(823, 566);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnReport);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.txtFileLocation);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtSchema);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtDatabase);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtServer);
            this.Controls.Add(this.label2);
            this.Name = "Form1";
            this.Text = "Imaging Log Reader";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
