-- Schema of the Pharm_Qr database that BrareNex.History_Insert reads and writes.
-- Pharm_User: who may read NCSS codes (User_Qr = 'Y'). Pharm_History: one row per allowed read, in the
-- column order of its positional INSERT: time, hospital number, user code, pharmacy number.
CREATE TABLE [dbo].Pharm_User (
    User_Pncd NVARCHAR(50) NOT NULL,
    User_Qr CHAR(1) NOT NULL
);
CREATE TABLE [dbo].Pharm_History (
    History_Date DATETIME NOT NULL,
    Hospital_No NVARCHAR(50) NOT NULL,
    User_Pncd NVARCHAR(50) NOT NULL,
    Pharm_No NVARCHAR(50) NOT NULL
);
