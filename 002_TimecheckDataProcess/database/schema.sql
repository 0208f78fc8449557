-- Tables and procedures of the service, for PostgreSQL, which stands in for SQL Server here.
-- Each procedure is a function of the same name; parameters come in the callers' order.

CREATE TABLE TA_Tbl_LIC_Details (PackageVersion text);
CREATE TABLE TA_Tbl_Company (CompanyId int PRIMARY KEY, CompanyName text);
CREATE TABLE TA_Tbl_ApprovalSettings (CompanyId int, OTApproval boolean);
CREATE TABLE TA_Tbl_ShiftSettings (ShiftSettingId bigint PRIMARY KEY, CompanyId int, MonthClosure_EndDate date,
    IsFlexible boolean, FlexibleFlag int, HalfDayAttendance boolean, WeekOffOT numeric, HolidayOT numeric, otOption text,
    OTRoundoffEnable boolean, LateExit int, EarlyExit int, LateEntry int, EarlyEntry int);
CREATE TABLE TA_Tbl_OTSettings (ShiftSettingId bigint, LevelId int, MinOTMins int, MaxOTMins int, RoundOffMins int);
CREATE TABLE TA_Tbl_Shift (ShiftId int PRIMARY KEY, ShiftName text, StartTime time, EndTime time);
CREATE TABLE TA_Tbl_Employee (Employee_Id int PRIMARY KEY, Employee_Code_Id text, Employee_FirstName text, CompanyId int,
    ShiftId int, WeekOff int, IsFlexible boolean, OT_Eligible boolean, CompOff_Eligible boolean, LevelId int);
CREATE TABLE TA_Tbl_Holiday (CompanyId int, HolidayDate date);
CREATE TABLE TA_Tbl_PunchDetails (Employee_Id int, PunchTime timestamp, IsMoved boolean DEFAULT false);
CREATE TABLE TA_Tbl_ProcessData (Process_Rec_ID bigserial PRIMARY KEY, Employee_Id int, Date date, InTime timestamp,
    OutTime timestamp, Status text, IsProcessed boolean DEFAULT false, ErrorMessage text, ShiftId int, WorkedHrs text,
    LateHrs text, EarlyExitHrs text, NormalOT text, SpecialOT1 text, SpecialOT2 text, OTStatus text, CompOff numeric,
    IsBLUpdated boolean DEFAULT false, UNIQUE (Employee_Id, Date));
CREATE TABLE TA_Tbl_TempProcess (Process_Rec_ID bigint);
CREATE TABLE TA_Tbl_LeaveBalance (Employee_Id int, LeaveType text, Balance numeric);
CREATE TABLE TA_Tbl_IndividualEmployeeEmailNotification (Id serial PRIMARY KEY, EmpId int, EmployeeCodeID text,
    ShiftDate date, EmployeeName text, CompanyId int, LateEntry text, LateHrs text, AbsentFN text, AbsentAN text,
    EarlyExit text, EarlyExitHrs text, ReportType text, IsFlag int, Reason text, ShiftId int, Status text);

CREATE FUNCTION Proc_TA_SelectTA_Tbl_LIC_Details() RETURNS TABLE (PackageVersion text) AS $$
    SELECT PackageVersion FROM TA_Tbl_LIC_Details;
$$ LANGUAGE sql;

CREATE FUNCTION Proc_Ta_GettingCompanyDetailsForService() RETURNS TABLE (CompanyId int) AS $$
    SELECT CompanyId FROM TA_Tbl_Company ORDER BY CompanyId;
$$ LANGUAGE sql;

CREATE FUNCTION Proc_Ta_GetOverTimeApprovalStatusForService(p_CompanyId int) RETURNS TABLE (OTApproval boolean) AS $$
    SELECT OTApproval FROM TA_Tbl_ApprovalSettings WHERE CompanyId = p_CompanyId;
$$ LANGUAGE sql;

CREATE FUNCTION Proc_Ta_GetBasicShiftSettingDetailsForService(p_CompanyId int) RETURNS SETOF TA_Tbl_ShiftSettings AS $$
    SELECT * FROM TA_Tbl_ShiftSettings WHERE CompanyId = p_CompanyId;
$$ LANGUAGE sql;

CREATE FUNCTION Proc_Ta_GettingUnProcessedDataForService() RETURNS TABLE (Process_Rec_ID bigint, Employee_Id int,
    Employee_Code_Id text, Date date, Employee_FirstName text, IsFlexible boolean, OT_Eligible boolean,
    CompOff_Eligible boolean, LevelId int, InTime timestamp, Status text) AS $$
    SELECT d.Process_Rec_ID, d.Employee_Id, e.Employee_Code_Id, d.Date, e.Employee_FirstName, e.IsFlexible,
        e.OT_Eligible, e.CompOff_Eligible, e.LevelId, d.InTime, d.Status
    FROM TA_Tbl_TempProcess t JOIN TA_Tbl_ProcessData d ON d.Process_Rec_ID = t.Process_Rec_ID
        JOIN TA_Tbl_Employee e ON e.Employee_Id = d.Employee_Id
    WHERE NOT d.IsProcessed AND d.ErrorMessage IS NULL ORDER BY d.Process_Rec_ID;
$$ LANGUAGE sql;

CREATE FUNCTION Proc_Ta_SkipErroredDataForService(p_Process_Rec_ID bigint, p_errorMessage text) RETURNS void AS $$
    UPDATE TA_Tbl_ProcessData SET ErrorMessage = p_errorMessage WHERE Process_Rec_ID = p_Process_Rec_ID;
$$ LANGUAGE sql;

-- Tag I inserts a notice; S returns the employee's notices of that date, shift and report type;
-- AS those of that date and shift with report type 'Absent'. AS sends CompanyId and IsFlag as ''.
CREATE FUNCTION Proc_TA_InsertIndividualEmployeeEmailNotification(p_tag text, p_empId int, p_employeeCodeID text,
    p_shiftDate date, p_EmployeeName text, p_CompanyId text, p_LateEntry text, p_LateHrs text, p_AbsentFN text,
    p_AbsentAN text, p_EarlyExit text, p_EarlyExitHrs text, p_ReportType text, p_IsFlag text, p_Reason text,
    p_ShiftId int, p_Status text DEFAULT '') RETURNS SETOF TA_Tbl_IndividualEmployeeEmailNotification AS $$
    INSERT INTO TA_Tbl_IndividualEmployeeEmailNotification (EmpId, EmployeeCodeID, ShiftDate, EmployeeName, CompanyId,
        LateEntry, LateHrs, AbsentFN, AbsentAN, EarlyExit, EarlyExitHrs, ReportType, IsFlag, Reason, ShiftId, Status)
    SELECT p_empId, p_employeeCodeID, p_shiftDate, p_EmployeeName, p_CompanyId::int, p_LateEntry, p_LateHrs, p_AbsentFN,
        p_AbsentAN, p_EarlyExit, p_EarlyExitHrs, p_ReportType, p_IsFlag::int, p_Reason, p_ShiftId, p_Status
    WHERE p_tag = 'I';
    SELECT * FROM TA_Tbl_IndividualEmployeeEmailNotification
    WHERE p_tag IN ('S', 'AS') AND EmpId = p_empId AND ShiftDate = p_shiftDate AND ShiftId = p_ShiftId
        AND ReportType = CASE p_tag WHEN 'AS' THEN 'Absent' ELSE p_ReportType END;
$$ LANGUAGE sql;

-- Moves the company's new punches into one record per employee and date, then queues the
-- company's records that are not processed yet.
CREATE FUNCTION Proc_Ta_FillTempProcessTableForService(p_CompanyId int) RETURNS void AS $$
    DELETE FROM TA_Tbl_TempProcess;
    INSERT INTO TA_Tbl_ProcessData (Employee_Id, Date, InTime, OutTime, Status, IsProcessed)
    SELECT p.Employee_Id, p.PunchTime::date, min(p.PunchTime), max(p.PunchTime), 'P', false
    FROM TA_Tbl_PunchDetails p JOIN TA_Tbl_Employee e ON e.Employee_Id = p.Employee_Id
    WHERE e.CompanyId = p_CompanyId
    GROUP BY p.Employee_Id, p.PunchTime::date HAVING bool_or(NOT p.IsMoved)
    ON CONFLICT (Employee_Id, Date) DO UPDATE SET InTime = EXCLUDED.InTime, OutTime = EXCLUDED.OutTime, Status = 'P',
        IsProcessed = false, ErrorMessage = NULL;
    UPDATE TA_Tbl_PunchDetails p SET IsMoved = true FROM TA_Tbl_Employee e
    WHERE e.Employee_Id = p.Employee_Id AND e.CompanyId = p_CompanyId AND NOT p.IsMoved;
    INSERT INTO TA_Tbl_TempProcess SELECT d.Process_Rec_ID
    FROM TA_Tbl_ProcessData d JOIN TA_Tbl_Employee e ON e.Employee_Id = d.Employee_Id
    WHERE e.CompanyId = p_CompanyId AND NOT d.IsProcessed AND d.ErrorMessage IS NULL;
$$ LANGUAGE sql;

-- Adds an absent record, and queues it, for each day after the month closure up to yesterday
-- that has none.
CREATE FUNCTION Proc_Ta_FillMissedOutEmployeesForService(p_CompanyId int, p_MonthClosureDate date) RETURNS void AS $$
    WITH added AS (
        INSERT INTO TA_Tbl_ProcessData (Employee_Id, Date, Status, IsProcessed)
        SELECT e.Employee_Id, g.day::date, 'A', false
        FROM TA_Tbl_Employee e CROSS JOIN generate_series(p_MonthClosureDate + 1, current_date - 1, interval '1 day') g(day)
        WHERE e.CompanyId = p_CompanyId
        ON CONFLICT (Employee_Id, Date) DO NOTHING
        RETURNING Process_Rec_ID)
    INSERT INTO TA_Tbl_TempProcess SELECT Process_Rec_ID FROM added;
$$ LANGUAGE sql;

-- No row when the employee has no shift.
CREATE FUNCTION Proc_Ta_GetProcessRecordDetailsForService(p_Process_Rec_ID bigint) RETURNS TABLE (ShiftId int,
    StartTime time, EndTime time, OutTime timestamp, DayType text) AS $$
    SELECT s.ShiftId, s.StartTime, s.EndTime, d.OutTime,
        CASE WHEN EXISTS (SELECT 1 FROM TA_Tbl_Holiday h WHERE h.CompanyId = e.CompanyId AND h.HolidayDate = d.Date) THEN 'H'
            WHEN extract(dow FROM d.Date) = e.WeekOff THEN 'WO' ELSE 'W' END
    FROM TA_Tbl_ProcessData d JOIN TA_Tbl_Employee e ON e.Employee_Id = d.Employee_Id
        JOIN TA_Tbl_Shift s ON s.ShiftId = e.ShiftId
    WHERE d.Process_Rec_ID = p_Process_Rec_ID;
$$ LANGUAGE sql;

-- An employee without a level ('') gets the rows without one.
CREATE FUNCTION Proc_Ta_GetOverTimeSettingsForService(p_ShiftSettingId bigint, p_LevelId text) RETURNS TABLE (
    MinOTMins int, MaxOTMins int, RoundOffMins int) AS $$
    SELECT MinOTMins, MaxOTMins, RoundOffMins FROM TA_Tbl_OTSettings
    WHERE ShiftSettingId = p_ShiftSettingId AND coalesce(LevelId::text, '') = p_LevelId;
$$ LANGUAGE sql;

CREATE FUNCTION Proc_Ta_UpdateProcessedDataForService(p_Process_Rec_ID bigint, p_ShiftId int, p_Status text,
    p_WorkedHrs text, p_LateHrs text, p_EarlyExitHrs text, p_NormalOT text, p_SpecialOT1 text, p_SpecialOT2 text,
    p_OTStatus text, p_CompOff numeric) RETURNS void AS $$
    UPDATE TA_Tbl_ProcessData SET ShiftId = p_ShiftId, Status = p_Status, WorkedHrs = p_WorkedHrs, LateHrs = p_LateHrs,
        EarlyExitHrs = p_EarlyExitHrs, NormalOT = p_NormalOT, SpecialOT1 = p_SpecialOT1, SpecialOT2 = p_SpecialOT2,
        OTStatus = p_OTStatus, CompOff = p_CompOff, IsProcessed = true
    WHERE Process_Rec_ID = p_Process_Rec_ID;
$$ LANGUAGE sql;

-- Adds the comp-off of the company's processed records not counted yet to each employee's
-- 'CompOff' balance, then marks them counted.
CREATE FUNCTION Proc_Ta_UpdateBLLeaveForService(p_CompanyId int) RETURNS void AS $$
    WITH earned AS (
        SELECT d.Employee_Id, sum(d.CompOff) AS CompOff
        FROM TA_Tbl_ProcessData d JOIN TA_Tbl_Employee e ON e.Employee_Id = d.Employee_Id
        WHERE e.CompanyId = p_CompanyId AND d.IsProcessed AND NOT d.IsBLUpdated AND d.CompOff > 0
        GROUP BY d.Employee_Id),
    added AS (
        INSERT INTO TA_Tbl_LeaveBalance (Employee_Id, LeaveType, Balance)
        SELECT Employee_Id, 'CompOff', CompOff FROM earned
        WHERE NOT EXISTS (SELECT 1 FROM TA_Tbl_LeaveBalance b WHERE b.Employee_Id = earned.Employee_Id AND b.LeaveType = 'CompOff'))
    UPDATE TA_Tbl_LeaveBalance b SET Balance = b.Balance + earned.CompOff FROM earned
    WHERE b.Employee_Id = earned.Employee_Id AND b.LeaveType = 'CompOff';
    UPDATE TA_Tbl_ProcessData d SET IsBLUpdated = true FROM TA_Tbl_Employee e
    WHERE e.Employee_Id = d.Employee_Id AND e.CompanyId = p_CompanyId AND d.IsProcessed AND NOT d.IsBLUpdated;
$$ LANGUAGE sql;
