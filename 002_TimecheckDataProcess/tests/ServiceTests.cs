/*
 * Runs the service's timer-driven pass against a database rebuilt from schema.sql and sample.sql
 * for every test, then compares rows of the result tables as '|'-joined strings. xUnit builds a
 * new ServiceTests for each test, so the constructor reloads the data and points the event log at
 * a fresh folder. Parallel runs are disabled because all tests share one database.
 * CryptographyTests checks the round trip and the short-key case.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Npgsql;
using Xunit;
using Cryptographys;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimecheckDataProcess.Tests
{
    /// <summary>
    /// Runs the service's passes on the sample data, which each test loads anew into the tests'
    /// own database, with the event log written as files to a folder of the test's own.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each test its own log folder, so log checks see only that test's entries.
        /// </summary>
        readonly string logDir = Path.Combine(Path.GetTempPath(), "timecheck-eventlog-" + Guid.NewGuid());
        readonly TimeCheckDataProcessService service;

        public ServiceTests()
        {
            // The variable is process-wide, so each test replaces the folder the previous one
            // used.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logDir);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Dropping public with CASCADE removes every table left by earlier tests; the schema
            // and sample data then load in one batch.
            Query("DROP SCHEMA public CASCADE; CREATE SCHEMA public;\n" + File.ReadAllText(Path.Combine(dir, "schema.sql"))
                + File.ReadAllText(Path.Combine(dir, "sample.sql")));
            service = new TimeCheckDataProcessService();
        }

        public void Dispose()
        {
            // The timer is stopped before disposal so it cannot start another pass.
            service.timer.Stop();
            service.Dispose();
        }

        /// <summary>Lets the service's timer run one pass, then stops it.</summary>
        void RunPass()
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // Handlers of a multicast event run in the order they were added, so this one runs
                // after any handler the service attached earlier and sets done only once that
                // handler returns.
                ElapsedEventHandler afterPass = (s, e) => { service.timer.Stop(); done.Set(); };
                service.timer.Elapsed += afterPass;
                service.timer.Interval = 1000;
                service.timer.Start();
                // The two-minute bound turns a hung pass into a failed test rather than a blocked
                // run.
                Assert.True(done.Wait(TimeSpan.FromMinutes(2)));
                // Removing the handler keeps a second RunPass from stacking handlers on the same
                // timer.
                service.timer.Elapsed -= afterPass;
            }
        }

        static DataTable Query(string sql)
        {
            DataTable dt = new DataTable();
            using (NpgsqlConnection con = new NpgsqlConnection(Cryptography.GetDecryptedConnectionString()))
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(sql, con))
            {
                da.Fill(dt);
            }
            return dt;
        }

        /// <summary>One line a row: the columns joined by '|'.</summary>
        static string[] Lines(string sql)
        {
            // string.Join renders DBNull as an empty string, which is why an empty OTStatus shows
            // as "||" in the expected rows.
            return Query(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        static string[] Notices()
        {
            // In PostgreSQL, date minus date is an integer day count, so a notice for yesterday
            // shows 1.
            return Lines("SELECT EmpId, current_date - ShiftDate, ReportType, LateHrs, EarlyExitHrs, AbsentFN, AbsentAN, Status"
                + " FROM TA_Tbl_IndividualEmployeeEmailNotification ORDER BY EmpId, ShiftDate, ReportType");
        }

        [Fact]
        public void PassTurnsPunchesIntoAttendanceNoticesAndCompOffBalance()
        {
            RunPass();

            // Employee, days ago, status, worked, late, early exit, normal OT, special OT 1 and 2, OT status, comp-off.
            Assert.Equal(new[] {
                "1|3|P|08:45|00:10|00:05|00:00|00:00|00:00||0",
                "1|2|P|11:17|00:00|00:00|02:15|00:00|00:00|Approved|0",
                "1|1|H|00:00|00:00|00:00|00:00|00:00|00:00||0",
                "2|3|P|08:45|00:00|00:00|00:00|00:00|00:00||0",
                "2|2|HD|03:30|00:00|05:30|00:00|00:00|00:00||0",
                "2|1|H|00:00|00:00|00:00|00:00|00:00|00:00||0",
                "3|3|A|00:00|00:00|00:00|00:00|00:00|00:00||0",
                "3|2|A|00:00|00:00|00:00|00:00|00:00|00:00||0",
                "3|1|H|00:00|00:00|00:00|00:00|00:00|00:00||0",
                "4|3|A|00:00|00:00|00:00|00:00|00:00|00:00||0",
                "4|2|WO|11:00|00:00|00:00|00:00|10:00|00:00|Approved|1",
                "4|1|H|04:30|00:00|00:00|00:00|00:00|06:45|Approved|0.5" },
                Lines("SELECT d.Employee_Id, current_date - d.Date, Status, WorkedHrs, LateHrs, EarlyExitHrs, NormalOT, SpecialOT1,"
                    + " SpecialOT2, OTStatus, CompOff FROM TA_Tbl_ProcessData d JOIN TA_Tbl_Employee e ON e.Employee_Id = d.Employee_Id"
                    + " WHERE e.CompanyId = 1 ORDER BY d.Employee_Id, d.Date"));
            // Employee 1's day 3 has both late (00:10) and early exit (00:05), which gives two
            // rows. A half day gives only AbsentAN Yes, a full absence both Yes, and holidays give
            // no notice.
            Assert.Equal(new[] {
                "1|3|EarlyExit|00:00|00:05|No|No|P",
                "1|3|LateEntry|00:10|00:00|No|No|P",
                "2|2|Absent|00:00|00:00|No|Yes|HD",
                "3|3|Absent|00:00|00:00|Yes|Yes|A",
                "3|2|Absent|00:00|00:00|Yes|Yes|A",
                "4|3|Absent|00:00|00:00|Yes|Yes|A" }, Notices());
            // Employee 4 earns 1 for the week-off day and 0.5 for the holiday work: 1 + 0.5 = 1.5.
            Assert.Equal(new[] { "4|CompOff|1.5" }, Lines("SELECT * FROM TA_Tbl_LeaveBalance"));

            // Company 2's employee has no shift: his record is skipped with its error, and logged.
            DataRow skipped = Query("SELECT Process_Rec_ID, IsProcessed, ErrorMessage FROM TA_Tbl_ProcessData WHERE Employee_Id = 5").Rows[0];
            Assert.False((bool)skipped["IsProcessed"]);
            Assert.Contains("shift", Convert.ToString(skipped["ErrorMessage"]));
            Assert.Contains(Directory.GetFiles(logDir, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText),
                entry => entry.Contains("ProcessRecID : " + skipped["Process_Rec_ID"]));
        }

        [Fact]
        public void ProcessingRecordsAgainWritesNoNoticeTwice()
        {
            RunPass();
            string[] first = Notices();
            // Clearing IsProcessed makes the second pass process every record again.
            Query("UPDATE TA_Tbl_ProcessData SET IsProcessed = false");
            RunPass();

            // The count proves the first pass wrote notices, so the equality below is not between
            // two empty arrays.
            Assert.Equal(6, first.Length);
            Assert.Equal(first, Notices());
        }

        [Fact]
        public void OverTimeIsApprovedUnlessTheCompanyRequiresApproval()
        {
            Assert.Equal("Approved", service.GetOverTimeApprovalStatus(2, "OTApproval"));
            Assert.Equal("Approved", service.GetOverTimeApprovalStatus(1, "OTApproval"));
            // The update sets the flag on every row, so company 1 now needs approval and its
            // status is empty.
            Query("UPDATE TA_Tbl_ApprovalSettings SET OTApproval = true");
            Assert.Equal("", service.GetOverTimeApprovalStatus(1, "OTApproval"));
        }
    }

    public class CryptographyTests
    {
        [Fact]
        public void DesEncryptThenDecryptGivesTheTextBack()
        {
            string text = "Host=127.0.0.1;Database=timecheck";
            Assert.Equal(text, Cryptography.Decrypt(Cryptography.Encrypt(text, "ENCRYPTION_KEY"), "ENCRYPTION_KEY"));
        }

        [Fact]
        public void KeyShorterThanEightCharactersGivesEmptyString()
        {
            // A key of five characters gives an empty string instead of an exception.
            Assert.Equal(string.Empty, Cryptography.Encrypt("text", "short"));
        }
    }
}
