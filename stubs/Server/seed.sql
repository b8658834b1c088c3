-- Seed of the stand-in for the back-end server: the SQLite data a new database file starts from.
-- Column names are spelled as the app reads them (its rows are case-sensitive dictionaries).
-- Codes and ids compare without regard to case, as on the SQL Server the app was written for.
-- Dates are text 'yyyy/MM/dd HH:mm:ss' (what GETDATE() becomes).
-- USERS.PassWord holds Common.Encrypt(password, "ENCRYPTION_KEY_PLACEHOLDER"), as Aid.ChangePassword
-- writes it (AES-256-CBC, random IV first, Base64): manager / mg1234, resident / rs1234.

-- Users and companies ------------------------------------------------------------------------

CREATE TABLE USERS (
    USERID   TEXT PRIMARY KEY COLLATE NOCASE,
    USERNAME TEXT,
    PassWord TEXT,
    REGID    TEXT,                      -- FCM token of the user's phone
    YN_STOP  TEXT NOT NULL DEFAULT 'N'  -- 'Y': stopped (Login2 refuses, fn_ChkUserValid answers 'N')
);

CREATE TABLE CO1_CMP (
    NO_COMP TEXT PRIMARY KEY COLLATE NOCASE,
    NM_CMPS TEXT,
    NO_NOD  TEXT COLLATE NOCASE
);

-- Terms of a company (SC_DCTP='law'): shown once before its menu when the user has not agreed yet.
CREATE TABLE CO1_LAWB (
    NO_COMP TEXT COLLATE NOCASE,
    SC_DCTP TEXT,
    GN_MEMO TEXT
);

-- The user's membership of a company and what the user is there.
CREATE TABLE SY0_USERD3 (
    NO_USER    TEXT COLLATE NOCASE,
    NO_COMP    TEXT COLLATE NOCASE,
    NO_EMP     TEXT,
    NO_UNIT    TEXT,
    NO_BUILD   TEXT,
    NO_ARCH    TEXT,
    NO_HOUSE   TEXT,
    NO_CUST    TEXT,
    DT_AGREE   TEXT,
    YN_OFFLINE TEXT NOT NULL DEFAULT 'N',
    Badge      INTEGER NOT NULL DEFAULT 0,
    YN_NSHOW   TEXT NOT NULL DEFAULT 'N',
    PRIMARY KEY (NO_USER, NO_COMP)
);

-- Data databases a user may pick (dbid), per company.
CREATE TABLE USERDBS (
    NO_COMP    TEXT COLLATE NOCASE,
    USERID     TEXT COLLATE NOCASE,
    ID         TEXT,
    YN_Default TEXT,
    YN_USE     TEXT
);

CREATE TABLE SY0_DATABASE (
    NO_COMP TEXT COLLATE NOCASE,
    ID      TEXT,
    Name    TEXT
);

-- Codes per company: 'DateFormat' (GN_CTRL = display format, YN_FLAG='Y' = dates saved as yyyyMMdd), 'SIGN' phrases.
CREATE TABLE SY0_CODED (
    NO_COMP  TEXT COLLATE NOCASE,
    NO_CODE  TEXT COLLATE NOCASE,
    GN_CTRL  TEXT,
    YN_FLAG  TEXT,
    NO_SEQ   TEXT,
    NM_TEXT  TEXT,
    NO_ORDER INTEGER
);

-- Sessions and logs ----------------------------------------------------------------------------

-- One session per user: the device key (uk) handed out by Login2, the device info and address.
CREATE TABLE Mobile_Session (
    USERID   TEXT PRIMARY KEY COLLATE NOCASE,
    UK       TEXT,
    DEVICE   TEXT,
    IP       TEXT,
    DT_LOGIN TEXT DEFAULT (strftime('%Y/%m/%d %H:%M:%S','now','localtime')),
    DT_SEEN  TEXT DEFAULT (strftime('%Y/%m/%d %H:%M:%S','now','localtime'))
);

CREATE TABLE SY0_LOG (
    ProID   TEXT,
    Action  TEXT,
    UserID  TEXT COLLATE NOCASE,
    NO_COMP TEXT COLLATE NOCASE,
    Log1    TEXT,
    DT_LOG  TEXT DEFAULT (strftime('%Y/%m/%d %H:%M:%S','now','localtime'))
);

CREATE TABLE UserLoginLog (
    UserID TEXT COLLATE NOCASE,
    Type   TEXT,
    DT_LOG TEXT DEFAULT (strftime('%Y/%m/%d %H:%M:%S','now','localtime'))
);

-- Exceptions the app reports (WriteError).
CREATE TABLE SY0_ERROR (
    UserID   TEXT,
    NO_COMP  TEXT,
    ProID    TEXT,
    Msg      TEXT,
    DT_ERROR TEXT DEFAULT (strftime('%Y/%m/%d %H:%M:%S','now','localtime'))
);

-- Addresses and settings -----------------------------------------------------------------------

-- GetUrl: Type -> Url; a relative Url is taken from the server's own base address (…/login/).
CREATE TABLE Mobile_Url (
    Type TEXT PRIMARY KEY COLLATE NOCASE,
    Url  TEXT
);

-- LinkUrl: base of the report/HtmlView web part (its pages come with a later issue).
CREATE TABLE Mobile_Settings (
    LinkUrl TEXT
);

-- Files ------------------------------------------------------------------------------------------

CREATE TABLE SY0_UploadFile (
    GUID      TEXT PRIMARY KEY COLLATE NOCASE,
    FileName  TEXT,
    NO_COMP   TEXT COLLATE NOCASE,
    ProID     TEXT,
    DT_UPLOAD TEXT DEFAULT (strftime('%Y/%m/%d %H:%M:%S','now','localtime'))
);

CREATE TABLE SY0_Panorama (
    guid    TEXT COLLATE NOCASE,
    title   TEXT,
    file    TEXT,
    origin  TEXT,
    NO_COMP TEXT COLLATE NOCASE
);

-- Approval flow ----------------------------------------------------------------------------------

CREATE TABLE SYS_FLOWDATAS (ProID TEXT, LISTID TEXT COLLATE NOCASE);
CREATE TABLE WFlow (id TEXT PRIMARY KEY COLLATE NOCASE, path TEXT);
CREATE TABLE WFComment (id TEXT PRIMARY KEY COLLATE NOCASE, flow_id TEXT COLLATE NOCASE);
CREATE TABLE WorkFlowTask (InstanceID TEXT COLLATE NOCASE);

-- Community: buildings, stairs, households, customers, door cards -----------------------------

CREATE TABLE ST1_BUDM (NO_COMP TEXT COLLATE NOCASE, NO_BUILD TEXT COLLATE NOCASE, NM_BUILDS TEXT);
CREATE TABLE ST1_ARCH (NO_COMP TEXT COLLATE NOCASE, NO_BUILD TEXT COLLATE NOCASE, NO_ARCH TEXT COLLATE NOCASE, NM_ARCH TEXT);
CREATE TABLE ST1_HS (
    NO_COMP   TEXT COLLATE NOCASE,
    NO_BUILD  TEXT COLLATE NOCASE,
    NO_ARCH   TEXT COLLATE NOCASE,
    NO_HOUSE  TEXT COLLATE NOCASE,
    NM_HOUSE  TEXT,
    NO_CUSTO  TEXT COLLATE NOCASE,  -- owner
    NO_CUSTR  TEXT COLLATE NOCASE,  -- tenant
    SC_WHOPAY TEXT                  -- '1' owner pays, '2' tenant pays
);
CREATE TABLE CO1_CUST (NO_COMP TEXT COLLATE NOCASE, NO_CUST TEXT COLLATE NOCASE, NM_CUSTS TEXT);
CREATE TABLE ST1_DRCARD (
    NO_COMP  TEXT COLLATE NOCASE,
    NO_BUILD TEXT COLLATE NOCASE,
    NO_ARCH  TEXT COLLATE NOCASE,
    NO_CUST  TEXT COLLATE NOCASE,
    NO_CARD  TEXT,
    YN_STOP  TEXT
);

-- Data -------------------------------------------------------------------------------------------

INSERT INTO CO1_CMP (NO_COMP, NM_CMPS, NO_NOD) VALUES ('C01', '綠園社區', 'N01');

INSERT INTO USERS (USERID, USERNAME, PassWord) VALUES
    ('manager',  '王大明', 'PQo5zDoggP6paH7Z7E79fzT+MsR4Nl14AZaAZdICrh4='),   -- mg1234
    ('resident', '林小美', 'tZSAtiDJUVIolvsaKLlMR/uC8yp9ESVdYA0Dc0F/OWk=');   -- rs1234

INSERT INTO SY0_USERD3 (NO_USER, NO_COMP, NO_EMP, NO_UNIT, NO_BUILD, NO_ARCH, NO_HOUSE, NO_CUST, Badge) VALUES
    ('manager',  'C01', 'E001', 'ADM', NULL, NULL, NULL, NULL, 0),
    ('resident', 'C01', NULL, NULL, 'A', 'A1', '3F', 'K001', 2);

INSERT INTO SY0_CODED (NO_COMP, NO_CODE, GN_CTRL, YN_FLAG, NO_SEQ, NM_TEXT, NO_ORDER) VALUES
    ('C01', 'DateFormat', 'yyyy/MM/dd', 'N', NULL, NULL, 1);

INSERT INTO ST1_BUDM (NO_COMP, NO_BUILD, NM_BUILDS) VALUES ('C01', 'A', 'A棟');
INSERT INTO ST1_ARCH (NO_COMP, NO_BUILD, NO_ARCH, NM_ARCH) VALUES ('C01', 'A', 'A1', 'A1梯');
INSERT INTO ST1_HS (NO_COMP, NO_BUILD, NO_ARCH, NO_HOUSE, NM_HOUSE, NO_CUSTO, NO_CUSTR, SC_WHOPAY) VALUES
    ('C01', 'A', 'A1', '3F', '3樓', 'K001', NULL, '1');
INSERT INTO CO1_CUST (NO_COMP, NO_CUST, NM_CUSTS) VALUES ('C01', 'K001', '林小美');
INSERT INTO ST1_DRCARD (NO_COMP, NO_BUILD, NO_ARCH, NO_CUST, NO_CARD, YN_STOP) VALUES ('C01', 'A', 'A1', 'K001', '0012345678', 'N');

INSERT INTO Mobile_Url (Type, Url) VALUES
    ('', ''),
    ('FlowData', 'Mobile/Flow/FlowData.aspx'),
    ('FlowHistory', 'Mobile/Flow/FlowHistory.aspx');

INSERT INTO Mobile_Settings (LinkUrl) VALUES ('');
