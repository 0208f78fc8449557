-- Sample data for the README's try and the tests; dates are relative to the current date.
-- Company 1: month closed 4 days ago, flexible hours for employees with their own flag
-- (FlexibleFlag 2), half day on, day shift 09:00-18:00, yesterday a holiday.
-- Company 2: its only employee has no shift.
INSERT INTO TA_Tbl_Company VALUES (1, 'Sample Company'), (2, 'Company Without Shifts');
INSERT INTO TA_Tbl_ApprovalSettings VALUES (1, false);
INSERT INTO TA_Tbl_ShiftSettings VALUES (1, 1, current_date - 4, true, 2, true, 1, 1.5, 'Both', true, 10, 10, 15, 15);
INSERT INTO TA_Tbl_OTSettings VALUES (1, NULL, 30, 600, 15);
INSERT INTO TA_Tbl_Shift VALUES (1, 'Day', '09:00', '18:00');
INSERT INTO TA_Tbl_Holiday VALUES (1, current_date - 1);
-- 1: non-flexible and OT-eligible; 2: flexible; 3: no punches; 4: comp-off eligible, week-off 2 days ago.
INSERT INTO TA_Tbl_Employee VALUES
    (1, 'E001', 'Arun', 1, 1, extract(dow FROM current_date), false, true, false, NULL),
    (2, 'E002', 'Bala', 1, 1, extract(dow FROM current_date), true, true, false, NULL),
    (3, 'E003', 'Chitra', 1, 1, extract(dow FROM current_date), false, true, false, NULL),
    (4, 'E004', 'Deepa', 1, 1, extract(dow FROM current_date - 2), false, true, true, NULL),
    (5, 'E005', 'Ezhil', 2, NULL, 0, false, false, false, NULL);
INSERT INTO TA_Tbl_PunchDetails (Employee_Id, PunchTime) VALUES
    (1, current_date - 3 + time '09:10'), (1, current_date - 3 + time '17:55'),
    (1, current_date - 2 + time '08:30'), (1, current_date - 2 + time '19:47'),
    (2, current_date - 3 + time '09:10'), (2, current_date - 3 + time '17:55'),
    (2, current_date - 2 + time '09:00'), (2, current_date - 2 + time '12:30'),
    (4, current_date - 2 + time '08:00'), (4, current_date - 2 + time '19:00'),
    (4, current_date - 1 + time '10:00'), (4, current_date - 1 + time '14:30'),
    (5, current_date - 1 + time '09:00'), (5, current_date - 1 + time '18:00');
