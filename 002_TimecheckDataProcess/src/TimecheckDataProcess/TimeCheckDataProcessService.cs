/*
 * Runs as a Windows service that processes attendance records on a timer. Each pass loads the
 * licence package version, then takes the companies one at a time. For each company it reads the
 * shift settings and has stored procedures fill a queue of unprocessed records. It then works out
 * each record's status, hours, late and early minutes, overtime and comp-off, and writes them back
 * with notice rows. Last it updates leave balances. Per-company values live in shared fields that
 * timer_Elapsed and ProcessData set before the later calls read them, so the order of calls
 * matters. Failures go to the event log.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Threading;
using System.Timers;
using System.Data.OleDb;
using Settings;
using Cryptographys;


namespace TimecheckDataProcess
{
    public partial class TimeCheckDataProcessService : ServiceBase
    {
        /// <summary>
        /// Fires on a thread-pool thread. The interval is set in the constructor, and timer_Elapsed
        /// stops and restarts the timer around each pass.
        /// </summary>
        public System.Timers.Timer timer;
        string gstrCompanyId;
        /// <summary>
        /// The company being processed. timer_Elapsed sets it for each company row, and every
        /// stored-procedure call and notice that follows reads it, so none of them may run before
        /// it is set.
        /// </summary>
        int gintCompanyId;
        private System.ComponentModel.IContainer components;
        private System.Diagnostics.EventLog eventLog1;
        /// <summary>
        /// One data-access instance serves every database call in the service.
        /// </summary>
        DataFunction objDatafunction = new DataFunction();
        DateTime dtmPermissionFromDateTime, dtmPermissionToDateTime;
        /// <summary>
        /// The date passed to FillMissedOutEmployees. ProcessData fills it from the company's
        /// MonthClosure_EndDate, or with today's date as yyyy-MM-dd when the company has no
        /// settings row.
        /// </summary>
        string gstrDefaultMonthClosureDate = string.Empty;
        /// <summary>
        /// Holds "Approved" or an empty string, from GetOverTimeApprovalStatus. HoursCalculation
        /// stores it only on records that still have overtime after the settings are applied.
        /// </summary>
        string gStrOverTimeStatus = string.Empty;
        System.Data.DataTable dtPermission = new System.Data.DataTable();
        System.Data.DataTable dtPermissionEndtime = new System.Data.DataTable();
        System.Data.DataTable dtPermissionEndtimeFlexi1 = new System.Data.DataTable();
        System.Data.DataTable dtPermissionEndtimeFlexi2 = new System.Data.DataTable();
        System.Data.DataTable dtPermissionEndtimeFlexi3 = new System.Data.DataTable();
        string strLeaveDay = string.Empty;
        /// <summary>
        /// Set only when the licence query returns a row: the decrypted version string is split on
        /// dots. With no row, the previous values stay.
        /// </summary>
        string[] strPackageID; string PackageVersion = string.Empty;
        /// <summary>
        /// HoursCalculation loads the overtime settings into this table just before
        /// ApplyOverTimeSettings reads it, so ApplyOverTimeSettings depends on that load happening
        /// first.
        /// </summary>
        System.Data.DataTable dtOvertime = new System.Data.DataTable();
        /// <summary>
        /// Overtime minutes for the record in hand. HoursCalculation resets them at the start of
        /// each record so one record's values cannot carry into the next.
        /// </summary>
        double NormalOTmins = 0;
        double Spec_OTmins1 = 0;
        double Spec_OTmins2 = 0;
        /// <summary>
        /// The same three overtime totals, rendered as "HH:mm" by ToHours.
        /// </summary>
        string strspecialOT1 = "00:00";
        string strspecialOT2 = "00:00";
        string strNormalOT = "00:00";
        /// <summary>
        /// Per-record fields that ProcessData sets from each queue row. HoursCalculation reads
        /// empName for the notices.
        /// </summary>
        int empId=0;
        string empCodeID = string.Empty;
        string empName = string.Empty;
        int EmpShiftId = 0;
        string shiftDate = string.Empty;
        /// <summary>
        /// Marked volatile because OnStop writes it on the service-control thread while the timer
        /// callback reads it in its finally block on a pool thread.
        /// </summary>
        volatile bool gblnServiceStopped = false;



        public TimeCheckDataProcessService()
        {

            InitializeComponent();
            timer = new System.Timers.Timer();
            // 1000 × 180 = 180,000 ms, a three-minute wait between passes.
            timer.Interval = (1000 * 180);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);

            // Registers the event source and its log on first run. eventLog1 is then pointed at
            // that same source and log.
            if (!System.Diagnostics.EventLog.SourceExists("TC3.3.3DataProcessLogSource"))
            {
                System.Diagnostics.EventLog.CreateEventSource("TC3.3.3DataProcessLogSource", "TC3.3.3DataProcessLog");
            }
            eventLog1.Source = "TC3.3.3DataProcessLogSource";
            eventLog1.Log = "TC3.3.3DataProcessLog";



        }



        /// <summary>
        /// StackFrame(1, true) is the caller's frame, so the message names the method that hit the
        /// error. File name and line are filled only when debug symbols are deployed; otherwise the
        /// name is empty and the line is 0. The line number also becomes the event ID.
        /// </summary>
        public void WriteErrorToEventLog(string applicationName, string msg)
        {

            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1, true);
            int iLine = sf.GetFileLineNumber();
            string strMsg = sf.GetFileName() + "\r\n";
            strMsg += "Line: " + iLine.ToString() + "\r\n";
            strMsg += msg;
            if (!System.Diagnostics.EventLog.SourceExists("TC3.3.3DataProcessLogSource"))
            {
                System.Diagnostics.EventLog.CreateEventSource("TC3.3.3DataProcessLogSource", "TC3.3.3DataProcessLog");
            }
            System.Diagnostics.EventLog.WriteEntry("TC3.3.3DataProcessLogSource", strMsg, System.Diagnostics.EventLogEntryType.Error, iLine);
        }



        /// <summary>
        /// Clears the stop flag before starting, so a service that was stopped and started again
        /// resumes its passes.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            gblnServiceStopped = false;
            timer.Start();
        }

        /// <summary>
        /// The flag is set before Stop. A pass ending between the two lines then skips its restart
        /// in the finally block.
        /// </summary>
        protected override void OnStop()
        {
            gblnServiceStopped = true;
            timer.Stop();
        }
        /// <summary>
        /// Reads the first licence row, decrypts its PackageVersion and splits it on dots.
        /// </summary>
        private void getPackageDetails()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            dt = objDatafunction.ExeQuery("Proc_TA_SelectTA_Tbl_LIC_Details", "TA_Tbl_LIC_Details");
            if (dt.Rows.Count > 0)
            {
                PackageVersion = Cryptography.Decrypt(Convert.ToString(dt.Rows[0]["PackageVersion"]));
                strPackageID = PackageVersion.Split('.');
            }
        }

        private void timer_Elapsed(object source, ElapsedEventArgs e)
        {
            try
            {
                // The timer is stopped for the whole pass so a slow run cannot overlap a second
                // Elapsed callback. The finally block restarts it unless OnStop ran meanwhile, so the
                // next pass begins 180 seconds after this one ends, not on a fixed schedule.
                timer.Stop();
                // Culture is set on every pass because Elapsed can run on a different pool thread
                // each time. With en-US and MM/dd/yyyy, every date parse and format in the pass
                // reads month first.
                System.Globalization.CultureInfo objCI = new System.Globalization.CultureInfo("en-us");
                objCI.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy";
                Thread.CurrentThread.CurrentCulture = objCI;
                // Package details are refreshed on each pass, before any company is processed.
                getPackageDetails();
                DataTable dt = objDatafunction.SelectCompanyDetails("Proc_Ta_GettingCompanyDetailsForService");
                foreach (System.Data.DataRow dr in dt.Rows)
                {


                    gintCompanyId = Convert.ToInt32(dr["CompanyId"]);



                    // The approval status is worked out once per company, before ProcessData,
                    // because every record of that company uses it.
                    gStrOverTimeStatus = GetOverTimeApprovalStatus(gintCompanyId, "OTApproval");

                    ProcessData();


                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("DataProcess", "Function : Timer_Elapsed(Proc.Name:Proc_Ta_GettingCompanyDetailsForService)\r\n" + ex.ToString());
            }
            finally
            {
                if (!gblnServiceStopped)
                {
                    timer.Start();
                }
            }
        }


        /// <summary>
        /// Returns "Approved" when the company has no settings row or when the strModule column is
        /// false. It returns an empty string when the column is true. Any error, such as a null
        /// column that Convert.ToBoolean cannot convert, is logged and also gives an empty string.
        /// </summary>
        public string GetOverTimeApprovalStatus(int intCompanyId, string strModule)
        {
            System.Data.DataTable Loc_dt = new System.Data.DataTable();
            string RetStr = string.Empty;
            try
            {
                OleDbParameter prmCompanyId = new OleDbParameter("@CompanyId", intCompanyId);


                OleDbParameter[] ProParms = { prmCompanyId };
                Loc_dt = objDatafunction.SelectDatas(ProParms, "Proc_Ta_GetOverTimeApprovalStatusForService");
                if (Loc_dt.Rows.Count > 0)
                {
                    if (!Convert.ToBoolean(Loc_dt.Rows[0][strModule]))
                    {
                        RetStr = "Approved";
                    }
                }
                else
                {
                    RetStr = "Approved";
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("DataProcess", "Function : GetOverTimeApprovalStatus(Proc.Name:Proc_Ta_GetOverTimeApprovalStatusForService(" + intCompanyId + ")\r\n Error : " + ex.ToString());
            }
            return RetStr;
        }
        /// <summary>
        /// For one company: reads its shift settings, queues its records, works through each queued
        /// record, then updates leave balances. Settings columns that are null or empty keep the
        /// defaults declared below.
        /// </summary>
        private void ProcessData()
        {
            try
            {
                string strIsFlexible = "False";
                string strIsHalfDayAttendance = "False";
                long lngShiftSettingId = 0;
                int FlexibleFlag = 0;
                int intEarlyEntry = 0;
                int intEarlyExit = 0;
                int intLateEntry = 0;
                int intLateExit = 0;
                System.Data.DataTable loc_dt = new System.Data.DataTable();
                string otOption = string.Empty;
                string strOTRoundoffEnable = string.Empty;
                double WeekOffOT = 0.00;
                double HolidayOT = 0.00;

                gstrDefaultMonthClosureDate = string.Empty;

                OleDbParameter PCompany = new OleDbParameter("@CompanyId", gintCompanyId);


                OleDbParameter[] _ProParms = { PCompany };
                loc_dt = objDatafunction.SelectDatas(_ProParms, "Proc_Ta_GetBasicShiftSettingDetailsForService");
                if (loc_dt.Rows.Count > 0)
                {
                    // Convert.ToString turns a null closure date into an empty string, and that is
                    // what FillMissedOutEmployees receives.
                    gstrDefaultMonthClosureDate = Convert.ToString(loc_dt.Rows[0]["MonthClosure_EndDate"]);
                    if (loc_dt.Rows[0]["IsFlexible"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["IsFlexible"]) != string.Empty)
                    {
                        strIsFlexible = Convert.ToString(loc_dt.Rows[0]["IsFlexible"]);
                        // FlexibleFlag is read only for a flexible company. Otherwise it stays 0,
                        // and AllowFlexibleHours is never called.
                        if (strIsFlexible == "True" && loc_dt.Rows[0]["FlexibleFlag"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["FlexibleFlag"]) != string.Empty)
                        {
                            FlexibleFlag = int.Parse(Convert.ToString(loc_dt.Rows[0]["FlexibleFlag"]));
                        }
                    }
                    if (loc_dt.Rows[0]["HalfDayAttendance"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["HalfDayAttendance"]) != string.Empty)
                    {
                        strIsHalfDayAttendance = Convert.ToString(loc_dt.Rows[0]["HalfDayAttendance"]);
                    }
                    if (loc_dt.Rows[0]["WeekOffOT"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["WeekOffOT"]) != string.Empty)
                    {
                        WeekOffOT = Convert.ToDouble(loc_dt.Rows[0]["WeekOffOT"]);
                    }
                    if (loc_dt.Rows[0]["HolidayOT"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["HolidayOT"]) != string.Empty)
                    {
                        HolidayOT = Convert.ToDouble(loc_dt.Rows[0]["HolidayOT"]);
                    }
                    if (loc_dt.Rows[0]["otOption"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["otOption"]) != string.Empty)
                    {
                        otOption = Convert.ToString(loc_dt.Rows[0]["otOption"]);
                    }
                    if (loc_dt.Rows[0]["ShiftSettingId"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["ShiftSettingId"]) != string.Empty)
                    {
                        lngShiftSettingId = long.Parse(Convert.ToString(loc_dt.Rows[0]["ShiftSettingId"]));
                    }
                    if (loc_dt.Rows[0]["OTRoundoffEnable"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["OTRoundoffEnable"]) != string.Empty)
                    {
                        strOTRoundoffEnable = Convert.ToString(loc_dt.Rows[0]["OTRoundoffEnable"]);
                    }
                    if (loc_dt.Rows[0]["LateExit"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["LateExit"]) != string.Empty)
                    {
                        // Convert.ToInt16 throws on values outside the short range. The outer
                        // catch then logs the error and the company is skipped for this pass.
                        intLateExit = Convert.ToInt16(loc_dt.Rows[0]["LateExit"]);
                    }
                    if (loc_dt.Rows[0]["EarlyExit"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["EarlyExit"]) != string.Empty)
                    {
                        intEarlyExit = Convert.ToInt16(loc_dt.Rows[0]["EarlyExit"]);
                    }
                    if (loc_dt.Rows[0]["LateEntry"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["LateEntry"]) != string.Empty)
                    {
                        intLateEntry = Convert.ToInt16(loc_dt.Rows[0]["LateEntry"]);
                    }
                    if (loc_dt.Rows[0]["EarlyEntry"] != DBNull.Value && Convert.ToString(loc_dt.Rows[0]["EarlyEntry"]) != string.Empty)
                    {
                        intEarlyEntry = Convert.ToInt16(loc_dt.Rows[0]["EarlyEntry"]);
                    }
                }
                else
                {
                    // With no settings row, the closure date is today and every other setting
                    // keeps its default: not flexible, no overtime multipliers, zero tolerances.
                    gstrDefaultMonthClosureDate = DateTime.Now.ToString("yyyy-MM-dd");
                }

                // Order matters. Both fill procedures must run before the queue is read, or their
                // records wait a pass. FillMissedOutEmployees needs the closure date set above.
                FillTempProcessTable();
                FillMissedOutEmployees();
                DataTable dt = objDatafunction.SelectCompanyDetails("Proc_Ta_GettingUnProcessedDataForService");
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    // The fields are set before the calculation because HoursCalculation reads
                    // empName for notices.
                    empCodeID = Convert.ToString(dr["Employee_Code_Id"]);
                    empId = Convert.ToInt32(dr["Employee_Id"]);
                    shiftDate = Convert.ToString(dr["Date"]);
                    empName = Convert.ToString(dr["Employee_FirstName"]);
                    bool IsFlexible = false;
                    string allowFlexibleHour = "False"; string AllowOT = "False";
                    string AllowCompOff = "False";
                    if (dr["IsFlexible"] != DBNull.Value && Convert.ToString(dr["IsFlexible"]) != string.Empty)
                    {
                        allowFlexibleHour = Convert.ToString(dr["IsFlexible"]);
                    }
                    // In a company that is not flexible, every employee is non-flexible whatever
                    // the row's own flag says.
                    if (strIsFlexible == "True")
                    { IsFlexible = AllowFlexibleHours(FlexibleFlag, allowFlexibleHour); }
                    if (dr["OT_Eligible"] != DBNull.Value && Convert.ToString(dr["OT_Eligible"]) != string.Empty)
                    {
                        AllowOT = Convert.ToString(dr["OT_Eligible"]);
                    }
                    if (dr["CompOff_Eligible"] != DBNull.Value && Convert.ToString(dr["CompOff_Eligible"]) != string.Empty)
                    {
                        AllowCompOff = Convert.ToString(dr["CompOff_Eligible"]);
                    }
                    string Emp_Level = string.Empty;
                    if (dr["LevelId"] != DBNull.Value && Convert.ToString(dr["LevelId"]) != string.Empty)
                    {
                        Emp_Level = Convert.ToString(dr["LevelId"]);
                    }
                    
                    if (!IsFlexible)
                    {
                        try
                        {
                            NonFlexibleHoursCalculation(long.Parse(Convert.ToString(dr["Process_Rec_ID"])),
                                int.Parse(Convert.ToString(dr["Employee_Id"])), Convert.ToString(dr["Employee_Code_Id"]),
                                Convert.ToString(dr["Date"]), Convert.ToString(dr["InTime"]),
                                AllowOT, Convert.ToString(dr["Status"]), WeekOffOT,
                                HolidayOT, otOption, lngShiftSettingId,
                                strOTRoundoffEnable, Emp_Level,
                                AllowCompOff, intEarlyEntry, intLateExit);
                        }
                        catch (Exception ex)
                        {
                            // Apostrophes are removed from the message before it is stored with
                            // the record.
                            string errorMessage = ex.Message.Replace("'", "");
                            OleDbParameter PRecordId = new OleDbParameter("@Process_Rec_ID", long.Parse(Convert.ToString(dr["Process_Rec_ID"])));
                            OleDbParameter PErrorMessage = new OleDbParameter("@errorMessage", errorMessage);


                            OleDbParameter[] _ParmsErrorHandle = { PRecordId, PErrorMessage };
                            // Hands the failed record and its message to the skip procedure, then
                            // logs the full exception with the record, employee and date.
                            objDatafunction.SP_Execute(_ParmsErrorHandle, "Proc_Ta_SkipErroredDataForService");
                            WriteErrorToEventLog("DataProcess", "function : NonFlexibleHoursCalculation(); ProcessRecID : " + dr["Process_Rec_ID"].ToString() + "; EmployeeId : " + dr["Employee_Id"].ToString() + "; Date : " + dr["Date"].ToString() + "; Error : " + ex.ToString());

                            // Leaves ProcessData only. timer_Elapsed still goes on to the next
                            // company.
                            return;
                        }
                    }
                    else
                    {
                        try
                        {

                            FlexibleHoursCalculation(long.Parse(Convert.ToString(dr["Process_Rec_ID"])),
                                int.Parse(Convert.ToString(dr["Employee_Id"])), Convert.ToString(dr["Employee_Code_Id"]),
                                Convert.ToString(dr["Date"]), Convert.ToString(dr["InTime"]),
                                AllowOT,Convert.ToString(dr["Status"]), WeekOffOT,
                                HolidayOT, otOption, lngShiftSettingId,
                                strOTRoundoffEnable, strIsHalfDayAttendance, Emp_Level,
                                AllowCompOff, intLateEntry, intEarlyExit,intEarlyEntry,intLateExit);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = ex.Message.Replace("'", "");
                            OleDbParameter PRecordId = new OleDbParameter("@Process_Rec_ID", long.Parse(Convert.ToString(dr["Process_Rec_ID"])));
                            OleDbParameter PErrorMessage = new OleDbParameter("@errorMessage", errorMessage);


                            OleDbParameter[] _ParmsErrorHandle = { PRecordId, PErrorMessage };
                            objDatafunction.SP_Execute(_ParmsErrorHandle, "Proc_Ta_SkipErroredDataForService");
                            WriteErrorToEventLog("DataProcess", "function : FlexibleHoursCalculation(); ProcessRecID : " + dr["Process_Rec_ID"].ToString() + "; EmployeeId : " + dr["Employee_Id"].ToString() + "; Date : " + dr["Date"].ToString() + "; Error : " + ex.ToString());
                            // Same early return as the non-flexible branch: the rest of this
                            // company's rows and UpdateBLLeave wait for the next timer pass.
                            return;
                            
                        }
                    }
                }
                
                
                // Reached only when every queued record was processed without an exception.
                UpdateBLLeave();
            }
            catch (Exception ex)
            { WriteErrorToEventLog("DataProcess", "Function : ProcessData" + ex.ToString()); }
        }

        /// <summary>
        /// Moves the company's new punches into process records and queues the company's
        /// unprocessed records. Errors reach ProcessData's catch, so a failed fill stops the
        /// company's pass before the queue is read.
        /// </summary>
        private void FillTempProcessTable()
        {
            OleDbParameter PCompany = new OleDbParameter("@CompanyId", gintCompanyId);
            OleDbParameter[] _ProParms = { PCompany };
            objDatafunction.SP_Execute(_ProParms, "Proc_Ta_FillTempProcessTableForService");
        }

        /// <summary>
        /// Adds and queues an absent record for each day after the month closure without one.
        /// </summary>
        private void FillMissedOutEmployees()
        {
            OleDbParameter PCompany = new OleDbParameter("@CompanyId", gintCompanyId);
            // Passed as a string: a date, or empty when the settings column was null.
            OleDbParameter PMonthClosureDate = new OleDbParameter("@MonthClosureDate", gstrDefaultMonthClosureDate);
            OleDbParameter[] _ProParms = { PCompany, PMonthClosureDate };
            objDatafunction.SP_Execute(_ProParms, "Proc_Ta_FillMissedOutEmployeesForService");
        }

        /// <summary>
        /// Adds the comp-off of the company's processed records to the employees' leave balance.
        /// </summary>
        private void UpdateBLLeave()
        {
            OleDbParameter PCompany = new OleDbParameter("@CompanyId", gintCompanyId);
            OleDbParameter[] _ProParms = { PCompany };
            objDatafunction.SP_Execute(_ProParms, "Proc_Ta_UpdateBLLeaveForService");
        }

        /// <summary>
        /// FlexibleFlag 1 makes every employee of the company flexible; any other value leaves it
        /// to the employee's own flag.
        /// </summary>
        private bool AllowFlexibleHours(int FlexibleFlag, string allowFlexibleHour)
        {
            // Examples: flag 1 with employee "False" gives true; flag 2 with "True" gives true;
            // flag 0 with "False" gives false. The comparison is case-sensitive, so "true" does
            // not match.
            return FlexibleFlag == 1 || allowFlexibleHour == "True";
        }

        /// <summary>
        /// Any minute after the shift start is late and any minute before its end is early exit.
        /// </summary>
        private void NonFlexibleHoursCalculation(long lngProcessRecId, int intEmpId, string strEmpCodeId, string strDate, string strInTime,
            string AllowOT, string strStatus, double WeekOffOT, double HolidayOT, string otOption, long lngShiftSettingId,
            string strOTRoundoffEnable, string Emp_Level, string AllowCompOff, int intEarlyEntry, int intLateExit)
        {
            // Passes "False" for half days and 0 for both late-entry and early-exit tolerances.
            // Early-entry and late-exit tolerances still gate overtime.
            HoursCalculation(lngProcessRecId, intEmpId, strEmpCodeId, strDate, strInTime, AllowOT, strStatus, WeekOffOT, HolidayOT,
                otOption, lngShiftSettingId, strOTRoundoffEnable, "False", Emp_Level, AllowCompOff, 0, 0, intEarlyEntry, intLateExit);
        }

        /// <summary>
        /// Late entry and early exit count only beyond the company's tolerances, and a short day
        /// becomes a half day when the company allows half-day attendance.
        /// </summary>
        private void FlexibleHoursCalculation(long lngProcessRecId, int intEmpId, string strEmpCodeId, string strDate, string strInTime,
            string AllowOT, string strStatus, double WeekOffOT, double HolidayOT, string otOption, long lngShiftSettingId,
            string strOTRoundoffEnable, string strIsHalfDayAttendance, string Emp_Level, string AllowCompOff,
            int intLateEntry, int intEarlyExit, int intEarlyEntry, int intLateExit)
        {
            // Passes the company's half-day flag and all four tolerances on unchanged.
            HoursCalculation(lngProcessRecId, intEmpId, strEmpCodeId, strDate, strInTime, AllowOT, strStatus, WeekOffOT, HolidayOT,
                otOption, lngShiftSettingId, strOTRoundoffEnable, strIsHalfDayAttendance, Emp_Level, AllowCompOff,
                intLateEntry, intEarlyExit, intEarlyEntry, intLateExit);
        }

        /// <summary>
        /// Works out one record's status, hours, overtime and comp-off against the employee's
        /// shift, stores them and writes the notices not yet written. A record without shift
        /// details throws, and ProcessData skips it.
        /// </summary>
        private void HoursCalculation(long lngProcessRecId, int intEmpId, string strEmpCodeId, string strDate, string strInTime,
            string AllowOT, string strStatus, double WeekOffOT, double HolidayOT, string otOption, long lngShiftSettingId,
            string strOTRoundoffEnable, string strIsHalfDayAttendance, string Emp_Level, string AllowCompOff,
            int intLateEntry, int intEarlyExit, int intEarlyEntry, int intLateExit)
        {
            OleDbParameter PRecordId = new OleDbParameter("@Process_Rec_ID", lngProcessRecId);
            OleDbParameter[] _ProParms = { PRecordId };
            // The detail row supplies ShiftId, DayType, StartTime, EndTime and OutTime.
            System.Data.DataTable loc_dt = objDatafunction.SelectDatas(_ProParms, "Proc_Ta_GetProcessRecordDetailsForService");
            if (loc_dt.Rows.Count == 0)
            {
                throw new Exception("No shift details for the record; assign a shift to the employee.");
            }
            EmpShiftId = Convert.ToInt32(loc_dt.Rows[0]["ShiftId"]);
            string strDayType = Convert.ToString(loc_dt.Rows[0]["DayType"]);
            // StartTime and EndTime must come back as TimeSpan values, or the cast throws and
            // ProcessData skips the record. They are added to the record's date.
            DateTime dtmShiftStart = Convert.ToDateTime(strDate).Date + (TimeSpan)loc_dt.Rows[0]["StartTime"];
            DateTime dtmShiftEnd = Convert.ToDateTime(strDate).Date + (TimeSpan)loc_dt.Rows[0]["EndTime"];
            // For example, a 09:00 to 18:00 shift gives 540 minutes.
            double ShiftMins = (dtmShiftEnd - dtmShiftStart).TotalMinutes;
            // An absent record has no punches.
            bool blnPunched = strStatus != "A";
            // An absent record takes the shift start as its in-time, and its worked minutes are 0.
            DateTime dtmIn = blnPunched ? Convert.ToDateTime(strInTime) : dtmShiftStart;
            // With no out punch, out equals in, so worked minutes are 0. For example, in at 09:10
            // against an 18:00 end gives 530 early-exit minutes if that beats the tolerance.
            DateTime dtmOut = loc_dt.Rows[0]["OutTime"] == DBNull.Value ? dtmIn : Convert.ToDateTime(loc_dt.Rows[0]["OutTime"]);
            double WorkedMins = blnPunched ? (dtmOut - dtmIn).TotalMinutes : 0;
            double LateMins = 0, EarlyExitMins = 0, CompOff = 0;
            string strAbsentFN = "No", strAbsentAN = "No";
            NormalOTmins = 0; Spec_OTmins1 = 0; Spec_OTmins2 = 0;

            // "W" is a working day. Every other day type takes the else branch.
            if (strDayType == "W")
            {
                strStatus = blnPunched ? "P" : "A";
                if (blnPunched)
                {
                    // The tolerance only decides whether lateness counts; once passed, the whole
                    // lateness is recorded. For example, tolerance 10 and in at 09:15 for a 09:00
                    // start records 15 minutes, not 5.
                    if ((dtmIn - dtmShiftStart).TotalMinutes > intLateEntry)
                    { LateMins = (dtmIn - dtmShiftStart).TotalMinutes; }
                    if ((dtmShiftEnd - dtmOut).TotalMinutes > intEarlyExit)
                    { EarlyExitMins = (dtmShiftEnd - dtmOut).TotalMinutes; }
                    // For example, with a 540-minute shift, 240 worked minutes is under 270, so
                    // the day is "HD". An in-time after the 13:30 midpoint marks the forenoon
                    // absent; otherwise the afternoon is marked absent.
                    if (strIsHalfDayAttendance == "True" && WorkedMins < ShiftMins / 2)
                    {
                        strStatus = "HD";
                        if (dtmIn > dtmShiftStart.AddMinutes(ShiftMins / 2)) { strAbsentFN = "Yes"; } else { strAbsentAN = "Yes"; }
                    }
                    // The whole stay past the shift end counts once it beats the tolerance. For
                    // example, end 18:00, out 19:05, tolerance 15 gives 65 minutes.
                    if ((dtmOut - dtmShiftEnd).TotalMinutes > intLateExit)
                    { NormalOTmins = (dtmOut - dtmShiftEnd).TotalMinutes; }
                    // Early arrival counts as overtime only when otOption is exactly "Both".
                    if (otOption == "Both" && (dtmShiftStart - dtmIn).TotalMinutes > intEarlyEntry)
                    { NormalOTmins += (dtmShiftStart - dtmIn).TotalMinutes; }
                }
                else
                {
                    // No punches: both halves of the day are absent.
                    strAbsentFN = "Yes"; strAbsentAN = "Yes";
                }
            }
            else
            {
                // "WO" for a week-off, "H" for a holiday.
                strStatus = strDayType;
                // For example, 480 worked minutes at a multiplier of 1.5 gives 720. Only "WO"
                // feeds the first special total; any other non-working type uses the holiday rate.
                if (strDayType == "WO") { Spec_OTmins1 = WorkedMins * WeekOffOT; } else { Spec_OTmins2 = WorkedMins * HolidayOT; }
                if (AllowCompOff == "True")
                { CompOff = WorkedMins >= ShiftMins ? 1 : (WorkedMins >= ShiftMins / 2 ? 0.5 : 0); }
            }

            // Only the exact string "True" allows overtime. Any other value zeroes all three
            // totals.
            if (AllowOT == "True")
            {
                OleDbParameter PShiftSettingId = new OleDbParameter("@ShiftSettingId", lngShiftSettingId);
                OleDbParameter PLevelId = new OleDbParameter("@LevelId", Emp_Level);
                OleDbParameter[] _OTParms = { PShiftSettingId, PLevelId };
                // Loaded into the shared table right before the three Apply calls read it.
                dtOvertime = objDatafunction.SelectDatas(_OTParms, "Proc_Ta_GetOverTimeSettingsForService");
                NormalOTmins = ApplyOverTimeSettings(NormalOTmins, strOTRoundoffEnable);
                Spec_OTmins1 = ApplyOverTimeSettings(Spec_OTmins1, strOTRoundoffEnable);
                Spec_OTmins2 = ApplyOverTimeSettings(Spec_OTmins2, strOTRoundoffEnable);
            }
            else
            {
                NormalOTmins = 0; Spec_OTmins1 = 0; Spec_OTmins2 = 0;
            }
            strNormalOT = ToHours(NormalOTmins);
            strspecialOT1 = ToHours(Spec_OTmins1);
            strspecialOT2 = ToHours(Spec_OTmins2);
            // The approval status is stored only when some overtime minutes remain after the
            // settings are applied.
            string strOTStatus = (NormalOTmins > 0 || Spec_OTmins1 > 0 || Spec_OTmins2 > 0) ? gStrOverTimeStatus : "";
            string strLateHrs = ToHours(LateMins);
            string strEarlyExitHrs = ToHours(EarlyExitMins);

            OleDbParameter PShiftId = new OleDbParameter("@ShiftId", EmpShiftId);
            OleDbParameter PStatus = new OleDbParameter("@Status", strStatus);
            OleDbParameter PWorkedHrs = new OleDbParameter("@WorkedHrs", ToHours(WorkedMins));
            OleDbParameter PLateHrs = new OleDbParameter("@LateHrs", strLateHrs);
            OleDbParameter PEarlyExitHrs = new OleDbParameter("@EarlyExitHrs", strEarlyExitHrs);
            OleDbParameter PNormalOT = new OleDbParameter("@NormalOT", strNormalOT);
            OleDbParameter PSpecialOT1 = new OleDbParameter("@SpecialOT1", strspecialOT1);
            OleDbParameter PSpecialOT2 = new OleDbParameter("@SpecialOT2", strspecialOT2);
            OleDbParameter POTStatus = new OleDbParameter("@OTStatus", strOTStatus);
            OleDbParameter PCompOff = new OleDbParameter("@CompOff", CompOff);
            OleDbParameter[] _UpdateParms = { PRecordId, PShiftId, PStatus, PWorkedHrs, PLateHrs, PEarlyExitHrs, PNormalOT, PSpecialOT1, PSpecialOT2, POTStatus, PCompOff };
            // The record is updated before the notices are written. A failure here throws before
            // any notice exists.
            objDatafunction.SP_Execute(_UpdateParms, "Proc_Ta_UpdateProcessedDataForService");

            // Each notice is written once: only when its check finds none for the date and shift.
            if (strStatus == "P" && LateMins > 0 && GetIndividualEmailNotification(intEmpId, strEmpCodeId, strDate, empName, gintCompanyId,
                "Yes", strLateHrs, "No", "No", "No", "00:00", "LateEntry", 0, "", EmpShiftId).Rows.Count == 0)
            {
                InsertIndividualEmailNotification(intEmpId, strEmpCodeId, strDate, empName, gintCompanyId,
                    "Yes", strLateHrs, "No", "No", "No", "00:00", "LateEntry", 0, "", EmpShiftId, strStatus);
            }
            if (strStatus == "P" && EarlyExitMins > 0 && GetIndividualEmailNotification(intEmpId, strEmpCodeId, strDate, empName, gintCompanyId,
                "No", "00:00", "No", "No", "Yes", strEarlyExitHrs, "EarlyExit", 0, "", EmpShiftId).Rows.Count == 0)
            {
                InsertIndividualEmailNotification(intEmpId, strEmpCodeId, strDate, empName, gintCompanyId,
                    "No", "00:00", "No", "No", "Yes", strEarlyExitHrs, "EarlyExit", 0, "", EmpShiftId, strStatus);
            }
            // Absent and half-day records share one check, by employee, date and shift. The FN and
            // AN flags say which halves were missed.
            if ((strStatus == "A" || strStatus == "HD") && GetEmailAbsentRecords(intEmpId, strDate, EmpShiftId).Rows.Count == 0)
            {
                InsertIndividualEmailNotification(intEmpId, strEmpCodeId, strDate, empName, gintCompanyId,
                    "No", "00:00", strAbsentFN, strAbsentAN, "No", "00:00", "Absent", 0, "", EmpShiftId, strStatus);
            }
        }

        /// <summary>
        /// Passes overtime minutes through each row of dtOvertime: below MinOTMins it is 0, it is
        /// capped at a MaxOTMins over 0, and with round-off on it is rounded down to RoundOffMins.
        /// </summary>
        private double ApplyOverTimeSettings(double OTmins, string strOTRoundoffEnable)
        {
            // Rows are applied in turn, so each row works on the result of the one before. With no
            // rows, the minutes come back unchanged.
            foreach (System.Data.DataRow dr in dtOvertime.Rows)
            {
                double MinOTMins = Convert.ToDouble(dr["MinOTMins"]);
                double MaxOTMins = Convert.ToDouble(dr["MaxOTMins"]);
                double RoundOffMins = Convert.ToDouble(dr["RoundOffMins"]);
                if (OTmins < MinOTMins) { OTmins = 0; }
                if (MaxOTMins > 0 && OTmins > MaxOTMins) { OTmins = MaxOTMins; }
                if (strOTRoundoffEnable == "True" && RoundOffMins > 0) { OTmins = Math.Floor(OTmins / RoundOffMins) * RoundOffMins; }
            }
            return OTmins;
        }

        /// <summary>
        /// Minutes as "HH:mm"; 90 minutes give "01:30".
        /// </summary>
        private string ToHours(double Mins)
        {
            // Fractional minutes are cut off, not rounded: 65.7 gives "01:05". Totals of 100 hours
            // or more print three hour digits, so 6000 gives "100:00".
            return ((int)(Mins / 60)).ToString("00") + ":" + ((int)(Mins % 60)).ToString("00");
        }
    }
}
