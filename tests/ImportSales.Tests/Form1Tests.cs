/*
 * Drives Form1 inside the test process: Start builds and shows it, and Get, Text and Connect reach
 * its private fields by reflection, so each test sets controls, clicks buttons and reads results
 * as a user would. Modal windows block the calling thread, so WinForms timers close message boxes
 * and answer the file dialog from inside their own message loops. The tests cover filling the
 * setup panel from config.ini, the dealer, user and password checks, the CSV and xlsx preview
 * grid, writing opportunities to the database and saving config.ini on close, with Setup supplying
 * files, database rows and fresh dealer ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using WindowsApplication3;
using Xunit;

namespace ImportSales.Tests
{
    // Form1 as the program builds it, with its controls reached by name.
    public class Form1Tests
    {
        /// <summary>
        /// Reads a private instance field by name and casts it; a wrong name makes GetField return
        /// null so the GetValue call throws, and a wrong T throws on the cast.
        /// </summary>
        static T Get<T>(Form1 form, string name) =>
            (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        static string Text(Form1 form, string name) => Get<Control>(form, name).Text;

        /// <summary>
        /// Overwrites the form's private connect field, so the checks that run after it open their
        /// connections with this string instead of the configured one.
        /// </summary>
        static void Connect(Form1 form, string connect) =>
            typeof(Form1).GetField("connect", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, connect);

        /// <summary>
        /// Show raises the form's load and DoEvents handles the messages still queued, so the
        /// controls already hold what config.ini gave them when the test reads them.
        /// </summary>
        static Form1 Start()
        {
            var form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        // Runs action while a timer closes each message box that it shows; returns their captions.
        static List<string> ClosingMessageBoxes(System.Action action)
        {
            var captions = new List<string>();
            // A WinForms timer ticks on this thread, and a shown message box runs its own message
            // loop, so ticks still arrive while action is blocked inside it.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms first, because closing one removes it from the
                // collection being enumerated.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                {
                    captions.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            // The finally stops the timer even when action throws, such as a failed assertion
            // inside it, so it doesn't go on closing windows during later tests.
            try { action(); }
            finally { timer.Stop(); }
            return captions;
        }

        /// <summary>
        /// Skips the grid's placeholder row for new entries; the cast expects each cell to hold a
        /// string or null.
        /// </summary>
        static List<string[]> Grid(Form1 form) =>
            Get<DataGridView>(form, "dataGridView1").Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToList();

        static string SeedDealer()
        {
            string dealer = Setup.NewDealer();
            Setup.Query("etaltator", "insert into dealer values (@p0, @p1)", dealer, "Main Motors");
            Setup.Query("etaltator", "insert into security values (@p0, @p1, @p2)", dealer, "ann", "secret");
            return dealer;
        }

        [Fact]
        public void Start_FillsTheSetupPanelFromConfigIniAndSignsIn()
        {
            string dealer = SeedDealer();
            // The password goes into config.ini as Base64 of bytes protected for the current
            // Windows user with no extra entropy, which the form must unprotect to show the plain
            // text in textBox3.
            string password = System.Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("secret"), null, DataProtectionScope.CurrentUser));
            Setup.WriteIni("Name=" + dealer, "UserName=ann", "Password=" + password, "Showroom=", "LOC=sales.csv");
            using (var form = Start())
            {
                Assert.Equal(new[] { dealer, "ann", "secret", "sales.csv" }, new[] { "textBox1", "textBox2", "textBox3", "label2" }.Select(n => Text(form, n)));
                Assert.Equal("Main Motors", Text(form, "id1"));
                // OK in id3 shows the whole sign-in chain ran on start, and that is what enables
                // button3.
                Assert.Equal("OK", Text(form, "id3"));
                Assert.True(Get<Button>(form, "button3").Enabled);
            }
        }

        [Fact]
        public void SignIn_ChecksDealerThenUserThenPassword()
        {
            string dealer = SeedDealer();
            Setup.WriteIni();
            using (var form = Start())
            {
                // A pool of one connection: each check must give it back for the next.
                Connect(form, System.Configuration.ConfigurationManager.ConnectionStrings["connect"].ConnectionString + ";Max Pool Size=1;Connect Timeout=2");
                // If any check kept its connection, the next would wait on the one-connection
                // pool, time out after two seconds and show an error box, whose caption would make
                // this list non-empty.
                Assert.Empty(ClosingMessageBoxes(() =>
                {
                    // Each Text assignment raises the box's change event at once, so the check it
                    // starts has finished before the next assertion.
                    Get<TextBox>(form, "textBox1").Text = dealer;
                    Assert.Equal("Main Motors", Text(form, "id1"));
                    Assert.True(Get<TextBox>(form, "textBox2").Enabled);

                    Get<TextBox>(form, "textBox2").Text = "bob";
                    Assert.Equal("User ID does not exist", Text(form, "id2"));
                    Assert.False(Get<TextBox>(form, "textBox3").Enabled);
                    Get<TextBox>(form, "textBox2").Text = "ann";
                    Assert.True(Get<TextBox>(form, "textBox3").Enabled);

                    Get<TextBox>(form, "textBox3").Text = "wrong";
                    // The expected message keeps the form's trailing space and must match exactly.
                    Assert.Equal("Password do not exist ", Text(form, "id3"));
                    Assert.False(Get<Button>(form, "button3").Enabled);
                    Get<TextBox>(form, "textBox3").Text = "secret";
                    Assert.Equal("OK", Text(form, "id3"));
                    Assert.True(Get<Button>(form, "button3").Enabled);
                }));
            }
        }

        [Fact]
        public void SignIn_DatabaseFailureShowsTheSqlErrorMessageBox()
        {
            Setup.WriteIni();
            using (var form = Start())
            {
                Connect(form, "Data Source=localhost;User ID=import;Password=import;Initial Catalog=nosuchcatalog");
                // The dealer check is the first to open a connection; the failure shows one box
                // captioned Error and leaves the user box disabled.
                Assert.Equal(new[] { "Error" }, ClosingMessageBoxes(() => Get<TextBox>(form, "textBox1").Text = "D1"));
                Assert.False(Get<TextBox>(form, "textBox2").Enabled);
            }
        }

        [Fact]
        public void Browse_PutsTheChosenFileIntoTheLabelAndItsTooltip()
        {
            Setup.WriteIni();
            string chosen = Setup.TempFile("chosen.csv", "");
            using (var form = Start())
            {
                var dialog = Get<OpenFileDialog>(form, "openFileDialog1");
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    // Mono's file dialog: its file name box and its Open button.
                    var fileName = typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Ticks return until the name box exists and is visible; the timer then stops
                    // before typing, so the path is entered and Open clicked only once.
                    if (!(fileName?.GetValue(dialog) is ComboBox box) || !box.Visible) return;
                    timer.Stop();
                    box.Text = chosen;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
                };
                timer.Start();
                var browse = Get<Button>(form, "button3");
                // No user or password is configured, so sign-in never enables the browse button;
                // it is enabled directly, since PerformClick does nothing on a disabled button.
                browse.Enabled = true;
                browse.PerformClick();
                var label = Get<Label>(form, "label2");
                Assert.Equal(chosen, label.Text);
                // Calling the protected OnMouseMove raises MouseMove as a pointer over the label
                // would; the tooltip is checked only after it.
                typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(label, new object[] { new MouseEventArgs(MouseButtons.None, 0, 1, 1, 0) });
                Assert.Equal(chosen, Get<ToolTip>(form, "toolTip1").GetToolTip(label));
            }
        }

        [Fact]
        public void Preview_Csv_OneRowPerOpportunity()
        {
            Setup.WriteIni("Name=D1");
            using (var form = Start())
            {
                // No header line here, so both lines become rows: 300 over a count of 3 gives
                // three rows of 100, and 50 over 2 gives two of 25, five in all, each a ten-minute
                // window after the line's time.
                Get<Label>(form, "label2").Text = Setup.TempFile("preview.csv", "1,\"E7\",12/13/2026 09:00,300,3\n2,E8,12/14/2026 10:30,50,2\n");
                Get<Button>(form, "button1").PerformClick();
                var rows = Grid(form);
                Assert.Equal(5, rows.Count);
                // The last column counts from 1 within each line, so the second E7 row shows 2 and
                // the first E8 row 1; the quotes around E7 are gone.
                Assert.Equal(new[] { "D1", "1", "E7", "12/13/2026 09:10:00", "12/13/2026 09:20:00", "100", "2" }, rows[1]);
                Assert.Equal(new[] { "D1", "2", "E8", "12/14/2026 10:30:00", "12/14/2026 10:40:00", "25", "1" }, rows[3]);
                Assert.True(Get<GroupBox>(form, "import").Visible);
            }
        }

        [Fact]
        public void Preview_Xlsx_OneRowPerOpportunity()
        {
            Setup.WriteIni("Name=D1");
            using (var form = Start())
            {
                Get<Label>(form, "label2").Text = Setup.DataFile("sales.xlsx");
                // Any message box the click shows is closed so the click returns; its captions are
                // not checked.
                ClosingMessageBoxes(() => Get<Button>(form, "button1").PerformClick());
                var rows = Grid(form);
                Assert.Equal(5, rows.Count);
                // Excel dates come through WorksheetFunction.Text with a two-digit year and no
                // time, so start and end read alike; the third E7 row carries 3.
                Assert.Equal(new[] { "D1", "1", "E7", "12/13/26", "12/13/26", "100", "3" }, rows[2]);
                Assert.Equal(new[] { "D1", "2", "E8", "12/14/26", "12/14/26", "25", "1" }, rows[3]);
                Assert.True(Get<GroupBox>(form, "import").Visible);
            }
        }

        [Fact]
        public void Preview_WithNoFileDoesNothing()
        {
            Setup.WriteIni();
            using (var form = Start())
            {
                // With no LOC in config.ini label2 is empty, so the click neither fills the grid
                // nor leaves the setup group.
                Get<Button>(form, "button1").PerformClick();
                Assert.Empty(Grid(form));
                Assert.True(Get<GroupBox>(form, "setup").Visible);
            }
        }

        [Fact]
        public void Import_WritesThePreviewedOpportunities()
        {
            string dealer = Setup.NewDealer();
            Setup.WriteIni("Name=" + dealer);
            using (var form = Start())
            {
                Get<Label>(form, "label2").Text = Setup.TempFile("import.csv", "1,E7,12/13/2026 09:00,300,3\n2,E8,12/14/2026 10:30,50,2\n");
                Get<Button>(form, "button1").PerformClick();
                Get<Button>(form, "button4").PerformClick();
                Assert.False(form.Visible);
            }
            // Unlike the grid's last column, cust_id runs on across lines from 1 to 5, and each
            // row keeps its 100 or 25 share.
            Assert.Equal(new[]
            {
                "1|E7|12/13/2026 09:00:00|12/13/2026 09:10:00|100|1",
                "1|E7|12/13/2026 09:10:00|12/13/2026 09:20:00|100|2",
                "1|E7|12/13/2026 09:20:00|12/13/2026 09:30:00|100|3",
                "2|E8|12/14/2026 10:30:00|12/14/2026 10:40:00|25|4",
                "2|E8|12/14/2026 10:40:00|12/14/2026 10:50:00|25|5",
            }, Setup.Opportunities("etaltator", dealer));
        }

        [Fact]
        public void Import_ShowsTheErrorThatEndsIt()
        {
            string dealer = Setup.NewDealer();
            Setup.WriteIni("Name=" + dealer);
            using (var form = Start())
            {
                // emp_id takes 50 characters at most: the second line fails in the database.
                Get<Label>(form, "label2").Text = Setup.TempFile("import.csv", "1,E7,12/13/2026 09:00,300,1\n2," + new string('E', 51) + ",12/14/2026 10:30,50,1\n");
                Get<Button>(form, "button1").PerformClick();
                // One box only: the failure on the second line ends the import with a single
                // message, and the form still hides.
                Assert.Single(ClosingMessageBoxes(() => Get<Button>(form, "button4").PerformClick()));
                Assert.False(form.Visible);
            }
            // The first line's row stays written: 300 over a count of 1 is one row of 300.
            Assert.Equal(new[] { "1|E7|12/13/2026 09:00:00|12/13/2026 09:10:00|300|1" }, Setup.Opportunities("etaltator", dealer));
        }

        [Fact]
        public void Cancel_Exits()
        {
            Setup.WriteIni();
            using (var form = Start())
            {
                Get<Button>(form, "button2").PerformClick();
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void Close_SavesConfigIniForTheNextStart()
        {
            Setup.WriteIni();
            using (var form = Start())
            {
                Get<Label>(form, "label2").Text = "chosen.xlsx";
                Get<TextBox>(form, "textBox3").Text = "secret";
                form.Close();
            }
            // The password is saved in protected form, not as plain text.
            Assert.DoesNotContain("secret", System.IO.File.ReadAllText(Setup.Ini));
            // A second form reads the saved file back and shows the path and the unprotected
            // password again.
            using (var form = Start())
                Assert.Equal(new[] { "chosen.xlsx", "secret" }, new[] { "label2", "textBox3" }.Select(n => Text(form, n)));
        }
    }
}
