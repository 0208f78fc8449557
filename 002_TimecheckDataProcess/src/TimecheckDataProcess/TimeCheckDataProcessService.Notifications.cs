/*
 * Part of the service class: sets up the service and disposes its components, and wraps one stored
 * procedure, Proc_TA_InsertIndividualEmployeeEmailNotification, that stores and reads individual
 * employee email notification rows. The stored procedure's @tag selects the action: "I" inserts a
 * row, "S" returns rows matching the given values, and "AS" returns absent records. Every call
 * goes through the shared objDatafunction field, and each method builds its own OleDb parameter
 * array in a fixed order. Exceptions from the two notification methods are rethrown to the caller,
 * and the absent-records query has no handler.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Net.Mail;
using Cryptographys;

namespace TimecheckDataProcess
{
    public partial class TimeCheckDataProcessService : ServiceBase
    {
        /// <summary>
        /// Inside the eventLog1 BeginInit/EndInit pair, this sets the flags that let the service
        /// control manager send pause/continue, power, session-change and shutdown events, and sets
        /// the service name.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            // 
            // TimeCheckDataProcessService
            // 

            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "TimeCheckDataProcessService";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();

        }

        /// <summary>
        /// Managed components are disposed only when disposing is true and the container exists;
        /// the base class always gets the call.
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
        /// Inserts one notification row with tag "I", passing all seventeen values, including
        /// status. Late, absent and early-exit details travel as strings, while the employee,
        /// company, flag and shift identifiers are integers.
        /// </summary>
        private void InsertIndividualEmailNotification(int empId, string empCodeID, string shiftDate, string empName, int companyId, string lateEntry, string strLateInTime, string absentFN, string absentAN, string earlyExit, string earlyExitHrs, string reportType, int isFlag, string reason, int ShiftId, string status)
        {
            try
            {
                System.Data.OleDb.OleDbParameter paraTag = new System.Data.OleDb.OleDbParameter("@tag", "I");
                System.Data.OleDb.OleDbParameter paraEmpId = new System.Data.OleDb.OleDbParameter("@empId", empId);
                System.Data.OleDb.OleDbParameter paraEmpCode = new System.Data.OleDb.OleDbParameter("@employeeCodeID", empCodeID);
                System.Data.OleDb.OleDbParameter paraShiftDate = new System.Data.OleDb.OleDbParameter("@shiftDate", shiftDate);
                System.Data.OleDb.OleDbParameter paraEmpName = new System.Data.OleDb.OleDbParameter("@EmployeeName", empName);
                System.Data.OleDb.OleDbParameter paraCompId = new System.Data.OleDb.OleDbParameter("@CompanyId", companyId);
                System.Data.OleDb.OleDbParameter paraLateEntry = new System.Data.OleDb.OleDbParameter("@LateEntry", lateEntry);
                System.Data.OleDb.OleDbParameter paraLateHrs = new System.Data.OleDb.OleDbParameter("@LateHrs", strLateInTime);
                System.Data.OleDb.OleDbParameter paraAbsentAN = new System.Data.OleDb.OleDbParameter("@AbsentAN", absentAN);
                System.Data.OleDb.OleDbParameter paraAbsentFN = new System.Data.OleDb.OleDbParameter("@AbsentFN", absentFN);
                System.Data.OleDb.OleDbParameter paraEarlyExit = new System.Data.OleDb.OleDbParameter("@EarlyExit", earlyExit);
                System.Data.OleDb.OleDbParameter paraEarlyExitHrs = new System.Data.OleDb.OleDbParameter("@EarlyExitHrs", earlyExitHrs);
                System.Data.OleDb.OleDbParameter paraReportType = new System.Data.OleDb.OleDbParameter("@ReportType", reportType);              
                System.Data.OleDb.OleDbParameter paraIsFlag = new System.Data.OleDb.OleDbParameter("@IsFlag", isFlag);
                System.Data.OleDb.OleDbParameter paraReason = new System.Data.OleDb.OleDbParameter("@Reason", reason);
                System.Data.OleDb.OleDbParameter paraShiftId = new System.Data.OleDb.OleDbParameter("@ShiftId", ShiftId);
                System.Data.OleDb.OleDbParameter paraStatus = new System.Data.OleDb.OleDbParameter("@Status", status);

                // OleDb binds parameters by position, not by name, so this array order is what the
                // procedure receives. Note that AbsentFN comes before AbsentAN here, unlike the
                // order in which they are created.
                System.Data.OleDb.OleDbParameter[] param = new System.Data.OleDb.OleDbParameter[] { paraTag, paraEmpId, paraEmpCode, paraShiftDate, paraEmpName, paraCompId, paraLateEntry,
                paraLateHrs, paraAbsentFN, paraAbsentAN, paraEarlyExit, paraEarlyExitHrs, paraReportType, paraIsFlag, paraReason, paraShiftId, paraStatus};

                // Runs the procedure without reading results; any failure reaches the catch and is
                // rethrown to the caller.
                objDatafunction.SP_Execute(param, "Proc_TA_InsertIndividualEmployeeEmailNotification");
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private DataTable GetIndividualEmailNotification(int empId, string empCodeID, string shiftDate, string empName, int companyId, string lateEntry, string strLateInTime, string absentFN, string absentAN, string earlyExit, string earlyExitHrs, string reportType, int isFlag, string reason, int ShiftId)
        {
            DataTable IndividualEmailNotificationTable = new DataTable();
            try
            {
                System.Data.OleDb.OleDbParameter paraTag = new System.Data.OleDb.OleDbParameter("@tag", "S");
                System.Data.OleDb.OleDbParameter paraEmpId = new System.Data.OleDb.OleDbParameter("@empId", empId);
                System.Data.OleDb.OleDbParameter paraEmpCode = new System.Data.OleDb.OleDbParameter("@employeeCodeID", empCodeID);
                System.Data.OleDb.OleDbParameter paraShiftDate = new System.Data.OleDb.OleDbParameter("@shiftDate", shiftDate);
                System.Data.OleDb.OleDbParameter paraEmpName = new System.Data.OleDb.OleDbParameter("@EmployeeName", empName);
                System.Data.OleDb.OleDbParameter paraCompId = new System.Data.OleDb.OleDbParameter("@CompanyId", companyId);
                System.Data.OleDb.OleDbParameter paraLateEntry = new System.Data.OleDb.OleDbParameter("@LateEntry", lateEntry);
                System.Data.OleDb.OleDbParameter paraLateHrs = new System.Data.OleDb.OleDbParameter("@LateHrs", strLateInTime);
                System.Data.OleDb.OleDbParameter paraAbsentAN = new System.Data.OleDb.OleDbParameter("@AbsentAN", absentAN);
                System.Data.OleDb.OleDbParameter paraAbsentFN = new System.Data.OleDb.OleDbParameter("@AbsentFN", absentFN);
                System.Data.OleDb.OleDbParameter paraEarlyExit = new System.Data.OleDb.OleDbParameter("@EarlyExit", earlyExit);
                System.Data.OleDb.OleDbParameter paraEarlyExitHrs = new System.Data.OleDb.OleDbParameter("@EarlyExitHrs", earlyExitHrs);
                System.Data.OleDb.OleDbParameter paraReportType = new System.Data.OleDb.OleDbParameter("@ReportType", reportType);
                System.Data.OleDb.OleDbParameter paraIsFlag = new System.Data.OleDb.OleDbParameter("@IsFlag", isFlag);
                System.Data.OleDb.OleDbParameter paraReason = new System.Data.OleDb.OleDbParameter("@Reason", reason);
                System.Data.OleDb.OleDbParameter paraShiftId = new System.Data.OleDb.OleDbParameter("@ShiftId", ShiftId);                

                System.Data.OleDb.OleDbParameter[] param = new System.Data.OleDb.OleDbParameter[] { paraTag, paraEmpId, paraEmpCode, paraShiftDate, paraEmpName, paraCompId, paraLateEntry,
                paraLateHrs, paraAbsentFN, paraAbsentAN, paraEarlyExit, paraEarlyExitHrs, paraReportType, paraIsFlag, paraReason, paraShiftId};

                // The empty table created above is replaced by the procedure's result; it is
                // returned as is only if nothing throws.
                IndividualEmailNotificationTable = objDatafunction.SelectDatas(param, "Proc_TA_InsertIndividualEmployeeEmailNotification");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return IndividualEmailNotificationTable;
        }

        /// <summary>
        /// Fetches absent records with tag "AS" and report type "Absent" for one employee, shift
        /// date and shift. Apart from those, only the shift ID comes from the caller. Every other
        /// field is sent as an empty string.
        /// </summary>
        private DataTable GetEmailAbsentRecords(int empId, string shiftDate,int inShiftId)
        {
            System.Data.OleDb.OleDbParameter paraTag = new System.Data.OleDb.OleDbParameter("@tag", "AS");
            System.Data.OleDb.OleDbParameter paraEmpId = new System.Data.OleDb.OleDbParameter("@empId", empId);
            // The employee code comes from the class field empCodeID, not from a parameter, so the
            // caller must set that field before calling.
            System.Data.OleDb.OleDbParameter paraEmpCode = new System.Data.OleDb.OleDbParameter("@employeeCodeID", empCodeID);
            System.Data.OleDb.OleDbParameter paraShiftDate = new System.Data.OleDb.OleDbParameter("@shiftDate", shiftDate);
            System.Data.OleDb.OleDbParameter paraEmpName = new System.Data.OleDb.OleDbParameter("@EmployeeName", "");
            // CompanyId and IsFlag are sent here as empty strings, while the other two methods
            // pass integers for them.
            System.Data.OleDb.OleDbParameter paraCompId = new System.Data.OleDb.OleDbParameter("@CompanyId", "");
            System.Data.OleDb.OleDbParameter paraLateEntry = new System.Data.OleDb.OleDbParameter("@LateEntry", "");
            System.Data.OleDb.OleDbParameter paraLateHrs = new System.Data.OleDb.OleDbParameter("@LateHrs", "");
            System.Data.OleDb.OleDbParameter paraAbsentAN = new System.Data.OleDb.OleDbParameter("@AbsentAN", "");
            System.Data.OleDb.OleDbParameter paraAbsentFN = new System.Data.OleDb.OleDbParameter("@AbsentFN", "");
            System.Data.OleDb.OleDbParameter paraEarlyExit = new System.Data.OleDb.OleDbParameter("@EarlyExit", "");
            System.Data.OleDb.OleDbParameter paraEarlyExitHrs = new System.Data.OleDb.OleDbParameter("@EarlyExitHrs", "");
            System.Data.OleDb.OleDbParameter paraReportType = new System.Data.OleDb.OleDbParameter("@ReportType", "Absent");
            System.Data.OleDb.OleDbParameter paraIsFlag = new System.Data.OleDb.OleDbParameter("@IsFlag", "");
            System.Data.OleDb.OleDbParameter paraReason = new System.Data.OleDb.OleDbParameter("@Reason", "");
            System.Data.OleDb.OleDbParameter paraShiftId = new System.Data.OleDb.OleDbParameter("@ShiftId", inShiftId);
            System.Data.OleDb.OleDbParameter paraStatus = new System.Data.OleDb.OleDbParameter("@Status", "");

            System.Data.OleDb.OleDbParameter[] param = new System.Data.OleDb.OleDbParameter[] { paraTag, paraEmpId, paraEmpCode, paraShiftDate, paraEmpName, paraCompId, paraLateEntry,
                paraLateHrs, paraAbsentFN, paraAbsentAN, paraEarlyExit, paraEarlyExitHrs, paraReportType, paraIsFlag, paraReason, paraShiftId, paraStatus};

           // Any exception from the query propagates directly, since this method has no try block.
           return objDatafunction.SelectDatas(param, "Proc_TA_InsertIndividualEmployeeEmailNotification");
        }
    }
}
