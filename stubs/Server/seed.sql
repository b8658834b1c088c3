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

-- Settings tables that drive the programs (issue 6) ---------------------------------------------
-- Enum columns hold member names (ProType, ControlType, QueryType, DefaultType, ListType, OrderBy, FnType);
-- flags are '1'/'0' text. Mobile_Language: one column per Settings.Language (zh_TW, zh_CN, en_US);
-- field labels join on ProID+PageID+Field, a program's name is the row PageID='SYS_MENU', Field='SYS_MENU'.
-- fn_getUserProPermissions(user, proid) reads Mobile_Permission (a user without a row gets all 'N').

CREATE TABLE IF NOT EXISTS Mobile_ProgramSettings (
    ProID         TEXT PRIMARY KEY COLLATE NOCASE,
    ProName       TEXT,
    ProType       TEXT,              -- Single, MasterDetail, MasterDetail2, View, ViewDetail, MasterDetailView, Report, Chart, ...
    TableName     TEXT,
    BodyTableName TEXT,
    IsSingleRow   TEXT,
    Path          TEXT,
    Command       TEXT,              -- JSON, e.g. {"afterSave":["refreshList"]}
    Icon          TEXT,
    ListIcon      TEXT,
    GroupID       TEXT COLLATE NOCASE,
    SortNo        INTEGER,
    Visible       TEXT,
    CountSql      TEXT,
    JavaScript TEXT, CellCount TEXT, Separate TEXT, ToolBar TEXT, IsLock TEXT, Width TEXT, Creator TEXT,
    FormHeight TEXT, IsDeteleDetail TEXT, Other1 TEXT, Other2 TEXT, PerType TEXT, IsGroup TEXT
);

CREATE TABLE IF NOT EXISTS Mobile_FieldSettings (
    ProID          TEXT COLLATE NOCASE,
    PageID         TEXT,             -- Head, Body, Query, Chart
    Field          TEXT,
    Name           TEXT,
    IsKey          TEXT,
    ControlType    TEXT,
    DisplayField   TEXT,
    ValueField     TEXT,
    TableName      TEXT,
    SqlScript      TEXT,
    StoreID TEXT, Script TEXT,
    SortNo         INTEGER,
    QueryType      TEXT,             -- None, Equal, Between, UnEqual, Like, NotLike, In
    ColSpan TEXT, RowSpan TEXT,
    Visible        TEXT,
    IsShowGrid     TEXT,
    DataType TEXT,
    IsAllowBlank   TEXT,
    DefaultType    TEXT,
    DefaultValue   TEXT,
    DefaultState TEXT, FnName TEXT,
    FnType         TEXT,
    IsReadOnly     TEXT,
    Width TEXT,
    OrderBy        TEXT,             -- None, Asc, Desc
    ChangeBy       TEXT,
    Page TEXT, LeftJoin TEXT,
    IsVirtualField TEXT,
    Mode TEXT, MaxLength TEXT, Precision TEXT, Other TEXT,
    Height TEXT, Color TEXT, Command TEXT, IsShowTag TEXT, Format TEXT, VerifyType TEXT,
    PRIMARY KEY (ProID, PageID, Field)
);

CREATE TABLE IF NOT EXISTS Mobile_PageSettings (
    ProID      TEXT COLLATE NOCASE,
    PageID     TEXT,
    PageName   TEXT,
    ClickSql   TEXT,
    QuerySql   TEXT,
    ListType   TEXT,                 -- Normal, Card
    Permission TEXT,                 -- comma list: 1 new, 2 edit, 3 delete (empty: none)
    PRIMARY KEY (ProID, PageID)
);

CREATE TABLE IF NOT EXISTS Mobile_FieldMap (
    ProID           TEXT COLLATE NOCASE,
    "From"          TEXT,
    "To"            TEXT,
    Field1          TEXT,
    Field2          TEXT,
    IsOnlyValueTran TEXT
);

CREATE TABLE IF NOT EXISTS Mobile_Language (
    ProID  TEXT COLLATE NOCASE,
    PageID TEXT,
    Field  TEXT,
    zh_TW  TEXT,
    zh_CN  TEXT,
    en_US  TEXT
);

CREATE TABLE IF NOT EXISTS Mobile_Permission (
    USERID  TEXT COLLATE NOCASE,
    ProID   TEXT COLLATE NOCASE,
    YN_ADD  TEXT NOT NULL DEFAULT 'N',
    YN_UPD  TEXT NOT NULL DEFAULT 'N',
    YN_DEL  TEXT NOT NULL DEFAULT 'N',
    YN_REV  TEXT NOT NULL DEFAULT 'N',
    YN_DADD TEXT NOT NULL DEFAULT 'N',
    YN_DUPD TEXT NOT NULL DEFAULT 'N',
    YN_DDEL TEXT NOT NULL DEFAULT 'N',
    PRIMARY KEY (USERID, ProID)
);

-- Companies, terms, look and data databases of the company choice (issue 4) -----------------------
-- manager belongs to a second company, C02, whose terms (CO1_LAWB) come before its menu until agreed.
-- SP_Mobile_Theme reads Mobile_Theme (SC_TYPE = its first argument), SP_GetAppImg reads SY0_APPIMG
-- (SC_TYPE '05' sign-in background, '06' menu logo); GN_PATH is a SY0_UploadFile GUID whose file the
-- server writes into its file store (<db>.files/) when it creates the database.

CREATE TABLE IF NOT EXISTS Mobile_Theme (
    SC_TYPE          TEXT,
    NO_COMP          TEXT COLLATE NOCASE,
    AppTheme         TEXT,
    AppTitleTheme    TEXT,
    AppBtnTheme      TEXT,
    AppMenuFontTheme TEXT,
    GN_PATH          TEXT
);

CREATE TABLE IF NOT EXISTS SY0_APPIMG (
    NO_COMP TEXT COLLATE NOCASE,
    SC_TYPE TEXT,
    GN_PATH TEXT
);

INSERT INTO CO1_CMP (NO_COMP, NM_CMPS, NO_NOD) VALUES ('C02', '藍天大廈', 'N02');
INSERT INTO SY0_USERD3 (NO_USER, NO_COMP, NO_EMP, NO_UNIT) VALUES ('manager', 'C02', 'E101', 'ADM');
INSERT INTO CO1_LAWB (NO_COMP, SC_DCTP, GN_MEMO) VALUES
    ('C02', 'law', '<h3>藍天大廈 使用條款</h3><p>使用本服務即表示同意管理委員會的個人資料使用規定。</p>');
INSERT INTO SY0_CODED (NO_COMP, NO_CODE, GN_CTRL, YN_FLAG, NO_SEQ, NM_TEXT, NO_ORDER) VALUES
    ('C02', 'DateFormat', 'dd/MM/yyyy', 'N', NULL, NULL, 1);

INSERT INTO SY0_UploadFile (GUID, FileName, NO_COMP, ProID) VALUES
    ('5b0e7c1a-3f52-4d8e-9c61-0a2f4e7b0105', 'C01_signin.png', 'C01', 'AppImg'),
    ('5b0e7c1a-3f52-4d8e-9c61-0a2f4e7b0106', 'C01_logo.png', 'C01', 'AppImg'),
    ('5b0e7c1a-3f52-4d8e-9c61-0a2f4e7b01b0', 'C01_background.png', 'C01', 'AppImg');
INSERT INTO SY0_APPIMG (NO_COMP, SC_TYPE, GN_PATH) VALUES
    ('C01', '05', '5b0e7c1a-3f52-4d8e-9c61-0a2f4e7b0105'),
    ('C01', '06', '5b0e7c1a-3f52-4d8e-9c61-0a2f4e7b0106');
INSERT INTO Mobile_Theme (SC_TYPE, NO_COMP, AppTheme, AppTitleTheme, AppBtnTheme, AppMenuFontTheme, GN_PATH) VALUES
    ('1', 'C01', '255,240,248,240', '255,46,125,50', '255,102,187,106', '255,33,33,33', '5b0e7c1a-3f52-4d8e-9c61-0a2f4e7b01b0');

INSERT INTO SY0_DATABASE (NO_COMP, ID, Name) VALUES ('C01', 'DB1', '綠園正式資料庫'), ('C01', 'DB2', '綠園測試資料庫');
INSERT INTO USERDBS (NO_COMP, USERID, ID, YN_Default, YN_USE) VALUES
    ('C01', 'manager', 'DB1', 'Y', 'Y'),
    ('C01', 'manager', 'DB2', 'N', 'Y');

-- program P_REPAIR (ProType Single) and P_REPAIR_V (ProType View, Card list) on ST1_REPAIR (issue 6) ------
-- 報修單: list of 45 repair requests of C01 (20 a page), query by date range (Between) and text (Like),
-- form with an auto-numbered key (AutoID 'R' -> R<yyyyMMdd><nnn>), today's date, a category selector,
-- required date and text, a cost number and session defaults. manager: new/edit/delete; resident: new only.

CREATE TABLE IF NOT EXISTS ST1_REPAIRTYPE (NO_TYPE TEXT PRIMARY KEY COLLATE NOCASE, NM_TYPE TEXT);
CREATE TABLE IF NOT EXISTS ST1_REPAIR (
    NO_REPAIR TEXT PRIMARY KEY COLLATE NOCASE,
    NO_COMP   TEXT COLLATE NOCASE,
    DT_REPAIR TEXT NOT NULL,
    NO_TYPE   TEXT COLLATE NOCASE,
    GN_DESC   TEXT NOT NULL,
    QT_COST   NUMERIC,
    NO_USER   TEXT COLLATE NOCASE
);

INSERT INTO ST1_REPAIRTYPE (NO_TYPE, NM_TYPE) VALUES ('W', '水電'), ('D', '門窗'), ('P', '公設'), ('O', '其他');
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 45),
     d(i, dt) AS (SELECT i, date('2024-01-01', '+' || (i * 4) || ' days') FROM n)
INSERT INTO ST1_REPAIR (NO_REPAIR, NO_COMP, DT_REPAIR, NO_TYPE, GN_DESC, QT_COST, NO_USER)
SELECT 'R' || replace(dt, '-', '') || '001', 'C01', replace(dt, '-', '/'),
       substr('WDPO', i % 4 + 1, 1),
       CASE i % 4 WHEN 0 THEN '廚房水管漏水' WHEN 1 THEN '大門門鎖故障' WHEN 2 THEN '電梯按鈕失靈' ELSE '中庭路燈不亮' END || ' ' || i,
       (i * 150) % 2000, 'manager'
FROM d;

INSERT INTO Mobile_ProgramSettings (ProID, ProName, ProType, TableName, IsSingleRow, SortNo, Visible) VALUES
    ('P_REPAIR', '報修單', 'Single', 'ST1_REPAIR', '0', 1, '1'),
    ('P_REPAIR_V', '報修查詢', 'View', 'ST1_REPAIR', '0', 2, '1');
INSERT INTO Mobile_Language (ProID, PageID, Field, zh_TW, zh_CN, en_US) VALUES
    ('P_REPAIR', 'SYS_MENU', 'SYS_MENU', '報修單', '报修单', 'Repair requests'),
    ('P_REPAIR_V', 'SYS_MENU', 'SYS_MENU', '報修查詢', '报修查询', 'Repair lookup');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission) VALUES
    ('P_REPAIR', 'Head', '報修單', 'Normal', '1,2,3'),
    ('P_REPAIR_V', 'Head', '報修查詢', 'Card', '');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
                                  DefaultType, DefaultValue, QueryType, OrderBy, ValueField, DisplayField, TableName, IsReadOnly) VALUES
    ('P_REPAIR', 'Head', 'NO_REPAIR', '單號', 'TextBox', 1, '1', '1', '0', '1', 'AutoID', 'R', NULL, 'Desc', NULL, NULL, NULL, NULL),
    ('P_REPAIR', 'Head', 'DT_REPAIR', '報修日', 'DateField', 2, '0', '1', '0', '1', 'ToDay', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_REPAIR', 'Head', 'NO_TYPE', '類別', 'Selector', 3, '0', '1', '1', '1', NULL, NULL, NULL, NULL, 'NO_TYPE', 'NM_TYPE', 'ST1_REPAIRTYPE', NULL),
    ('P_REPAIR', 'Head', 'GN_DESC', '說明', 'TextBox', 4, '0', '1', '0', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_REPAIR', 'Head', 'QT_COST', '費用', 'NumberField', 5, '0', '1', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_REPAIR', 'Head', 'NO_USER', '登錄人', 'TextBox', 6, '0', '0', '1', '1', 'Session', 'NO_USER', NULL, NULL, NULL, NULL, NULL, '1,2'),
    ('P_REPAIR', 'Head', 'NO_COMP', '公司', 'TextBox', 7, '0', '0', '1', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_REPAIR', 'Query', 'DT_REPAIR', '報修日', 'DateField', 1, '0', '0', '1', '1', NULL, NULL, 'Between', NULL, NULL, NULL, NULL, NULL),
    ('P_REPAIR', 'Query', 'GN_DESC', '說明', 'TextBox', 2, '0', '0', '1', '1', NULL, NULL, 'Like', NULL, NULL, NULL, NULL, NULL),
    ('P_REPAIR', 'Query', 'NO_COMP', '公司', 'TextBox', 3, '0', '0', '1', '0', 'Session', 'NO_COMP', 'Equal', NULL, NULL, NULL, NULL, NULL);
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
                                  DefaultType, DefaultValue, QueryType, OrderBy, ValueField, DisplayField, TableName, IsReadOnly)
SELECT 'P_REPAIR_V', PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
       DefaultType, DefaultValue, QueryType, OrderBy, ValueField, DisplayField, TableName, IsReadOnly
FROM Mobile_FieldSettings WHERE ProID = 'P_REPAIR';
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES
    ('manager', 'P_REPAIR', 'Y', 'Y', 'Y'),
    ('manager', 'P_REPAIR_V', 'N', 'N', 'N'),
    ('resident', 'P_REPAIR', 'Y', 'N', 'N');

-- The home screen: menu, badges, banners, a waiting approval (issue 5) -------------------------------
-- Mobile_Menu: one row a tile; ParentID '' is the root, a group's rows name it as their ParentID. A row whose
-- MenuID is a Mobile_ProgramSettings ProID is that program (its ProType, and name/icons unless given here),
-- listed for users with a Mobile_Permission row for it; a row with a ClickUrl is a link (relative: under the
-- server); any other row is a group, listed when something under it is. Icon: a drawable id number, a
-- SY0_UploadFile GUID or empty; badge: CountSql (run by the app) when given, else Count.
-- SY0_AD: the banners of SP_ShowAD (GN_FILE1 a SY0_UploadFile GUID, GN_URL opened on a tap).
-- Flow 'Waiting': WorkFlowTask rows with Status 'Waiting' for the receiver, of WFComment documents.

CREATE TABLE IF NOT EXISTS Mobile_Menu (
    MenuID          TEXT COLLATE NOCASE,
    ParentID        TEXT COLLATE NOCASE NOT NULL DEFAULT '',
    Name            TEXT,
    Icon            TEXT,
    ListIcon        TEXT,
    ClickUrl        TEXT,
    BackgroundColor TEXT,              -- 'a,r,g,b'
    Count           INTEGER,
    CountSql        TEXT,
    SortNo          INTEGER
);

CREATE TABLE IF NOT EXISTS SY0_AD (
    NO_COMP  TEXT COLLATE NOCASE,
    NO_SEQ   INTEGER,
    GN_TITLE TEXT,
    GN_FILE1 TEXT,
    GN_URL   TEXT,
    DT_START TEXT,
    DT_END   TEXT
);

ALTER TABLE WFComment ADD COLUMN NO_COMP TEXT COLLATE NOCASE;
ALTER TABLE WFComment ADD COLUMN Title TEXT;
ALTER TABLE WFComment ADD COLUMN Sender TEXT COLLATE NOCASE;
ALTER TABLE WFComment ADD COLUMN DT_SEND TEXT;
ALTER TABLE WFComment ADD COLUMN KeyValue TEXT;
ALTER TABLE WFComment ADD COLUMN ExStatus TEXT;
ALTER TABLE WorkFlowTask ADD COLUMN ReceiveID TEXT COLLATE NOCASE;
ALTER TABLE WorkFlowTask ADD COLUMN Status TEXT;

-- A program of each other ProType; the list kinds show ST1_REPAIR with the fields of P_REPAIR.
INSERT INTO Mobile_ProgramSettings (ProID, ProName, ProType, TableName, Path, SortNo, Visible) VALUES
    ('P_DISPATCH', '派工單', 'MasterDetail', 'ST1_REPAIR', NULL, 3, '1'),
    ('P_DISPATCH2', '派工作業', 'MasterDetail2', 'ST1_REPAIR', NULL, 4, '1'),
    ('P_DISPATCH_VD', '派工明細查詢', 'ViewDetail', 'ST1_REPAIR', NULL, 5, '1'),
    ('P_DISPATCH_MV', '派工單查詢', 'MasterDetailView', 'ST1_REPAIR', NULL, 6, '1'),
    ('P_BOARD', '社區資料', 'OneForm', 'ST1_REPAIR', NULL, 7, '1'),
    ('P_GALLERY', '報修相簿', 'Picture', 'ST1_REPAIR', NULL, 8, '1'),
    ('P_FEE_RPT', '報修費用報表', 'Report', NULL, NULL, 9, '1'),
    ('P_REPAIR_SRPT', '報修統計', 'SimpleReport', NULL, NULL, 10, '1'),
    ('P_REPAIR_CHART', '報修趨勢', 'Chart', NULL, NULL, 11, '1'),
    ('P_SITE', '社區網頁', 'HtmlView', NULL, NULL, 12, '1'),
    ('P_NOTICE', '社區公告', 'MobileHtml', NULL, 'Mobile/Notice.aspx', 13, '1'),
    ('P_GROUPBUY', '團購訂購', 'Order', NULL, 'Mobile/GroupBuy.aspx', 14, '1');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission, QuerySql)
SELECT ProID, 'Head', ProName, 'Normal', '1,2,3', NULL FROM Mobile_ProgramSettings
WHERE ProID IN ('P_DISPATCH', 'P_DISPATCH2', 'P_DISPATCH_VD', 'P_DISPATCH_MV', 'P_BOARD', 'P_GALLERY', 'P_FEE_RPT',
                'P_REPAIR_SRPT', 'P_REPAIR_CHART', 'P_SITE', 'P_NOTICE', 'P_GROUPBUY');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission, QuerySql) VALUES
    ('P_REPAIR_CHART', 'Chart', '報修趨勢', NULL, NULL,
     'SELECT substr(DT_REPAIR,1,7) AS YM, COUNT(*) AS CNT FROM ST1_REPAIR WHERE NO_COMP=''@@NO_COMP#s@@'' GROUP BY substr(DT_REPAIR,1,7)');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
                                  DefaultType, DefaultValue, QueryType, OrderBy, ValueField, DisplayField, TableName, IsReadOnly)
SELECT p.ProID, f.PageID, f.Field, f.Name, f.ControlType, f.SortNo, f.IsKey, f.IsShowGrid, f.IsAllowBlank, f.Visible,
       f.DefaultType, f.DefaultValue, f.QueryType, f.OrderBy, f.ValueField, f.DisplayField, f.TableName, f.IsReadOnly
FROM Mobile_FieldSettings f, Mobile_ProgramSettings p
WHERE f.ProID = 'P_REPAIR' AND (p.TableName = 'ST1_REPAIR' AND p.ProID NOT IN ('P_REPAIR', 'P_REPAIR_V')
                                OR f.PageID = 'Query' AND p.ProID IN ('P_FEE_RPT', 'P_REPAIR_SRPT'));
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL, YN_DADD, YN_DUPD, YN_DDEL)
SELECT 'manager', ProID, 'Y', 'Y', 'Y', 'Y', 'Y', 'Y' FROM Mobile_ProgramSettings
WHERE ProID IN ('P_DISPATCH', 'P_DISPATCH2', 'P_BOARD', 'P_GALLERY', 'P_FEE_RPT', 'P_REPAIR_SRPT', 'P_REPAIR_CHART',
                'P_SITE', 'P_NOTICE', 'P_GROUPBUY', 'P_DISPATCH_VD', 'P_DISPATCH_MV');
INSERT INTO Mobile_Permission (USERID, ProID) VALUES ('resident', 'P_NOTICE'), ('resident', 'P_GROUPBUY');

INSERT INTO SY0_UploadFile (GUID, FileName, NO_COMP, ProID) VALUES
    ('9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0001', 'icon_repair.png', 'C01', 'P_REPAIR'),
    ('9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0a01', 'banner_1.png', 'C01', 'AD'),
    ('9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0a02', 'banner_2.png', 'C01', 'AD');

-- Root: three groups, the notices (a badge of 3) and a link; under 住戶服務 a badge from CountSql (repairs without a cost).
INSERT INTO Mobile_Menu (MenuID, ParentID, Name, Icon, ListIcon, ClickUrl, BackgroundColor, Count, CountSql, SortNo) VALUES
    ('G_SERVICE', '', '住戶服務', '2130837517', NULL, NULL, NULL, NULL,
     'SELECT COUNT(*) FROM ST1_REPAIR WHERE NO_COMP=''@@NO_COMP#s@@'' AND IFNULL(QT_COST,0)=0', 1),
    ('G_WORK', '', '工務管理', '2130837517', NULL, NULL, NULL, 0, NULL, 2),
    ('G_REPORT', '', '報表查詢', '2130837517', NULL, NULL, NULL, 0, NULL, 3),
    ('P_NOTICE', '', NULL, NULL, NULL, NULL, NULL, 3, NULL, 4),
    ('L_SITE', '', '管委會網站', NULL, NULL, 'Mobile/Committee.aspx', '255,225,240,255', 0, NULL, 5),
    ('P_REPAIR', 'G_SERVICE', NULL, '9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0001', '9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0001', NULL, NULL, 0, NULL, 1),
    ('P_REPAIR_V', 'G_SERVICE', NULL, NULL, NULL, NULL, NULL, NULL,
     'SELECT COUNT(*) FROM ST1_REPAIR WHERE NO_COMP=''@@NO_COMP#s@@'' AND IFNULL(QT_COST,0)=0', 2),
    ('P_GROUPBUY', 'G_SERVICE', NULL, NULL, NULL, NULL, NULL, 0, NULL, 3),
    ('P_DISPATCH', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 1),
    ('P_DISPATCH2', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 2),
    ('P_DISPATCH_VD', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 3),
    ('P_DISPATCH_MV', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 4),
    ('P_BOARD', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 5),
    ('P_GALLERY', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 6),
    ('P_FEE_RPT', 'G_REPORT', NULL, NULL, NULL, NULL, NULL, 0, NULL, 1),
    ('P_REPAIR_SRPT', 'G_REPORT', NULL, NULL, NULL, NULL, NULL, 0, NULL, 2),
    ('P_REPAIR_CHART', 'G_REPORT', NULL, NULL, NULL, NULL, NULL, 0, NULL, 3),
    ('P_SITE', 'G_REPORT', NULL, NULL, NULL, NULL, NULL, 0, NULL, 4);

INSERT INTO SY0_AD (NO_COMP, NO_SEQ, GN_TITLE, GN_FILE1, GN_URL, DT_START, DT_END) VALUES
    ('C01', 1, '社區停水公告', '9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0a01',
     'https://www.portal.example/login/Mobile/AD.aspx?no_comp=C01&seq=@@NO_SEQ#r@@', '2024/01/01', NULL),
    ('C01', 2, '中秋晚會', '9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0a02', NULL, '2024/01/01', NULL);

-- resident asked for the cost of repair R20240105001; it waits for manager.
INSERT INTO WFlow (id, path) VALUES ('F_REPAIR_COST', 'RepairCost.xaml');
INSERT INTO WFComment (id, flow_id, NO_COMP, Title, Sender, DT_SEND, KeyValue, ExStatus) VALUES
    ('7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201', 'F_REPAIR_COST', 'C01', '報修費用核准 R20240105001', 'resident',
     '2024/06/03 09:30:00', 'R20240105001', NULL);
INSERT INTO SYS_FLOWDATAS (ProID, LISTID) VALUES ('P_REPAIR', '7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201');
INSERT INTO WorkFlowTask (InstanceID, ReceiveID, Status) VALUES ('7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201', 'manager', 'Waiting');

-- The chart program of the menu: its axis and series fields (issue 5) ---------------------------------
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, Visible) VALUES
    ('P_REPAIR_CHART', 'Chart', 'YM', '月份', 'TextBox', 1, '1', '0', '1'),
    ('P_REPAIR_CHART', 'Chart', 'CNT', '件數', 'NumberField', 2, '0', '1', '1');

-- The banners belong to C02 (issue 5): C01's menu shows its logo (SP_GetAppImg '06') instead -----------
UPDATE SY0_AD SET NO_COMP = 'C02', GN_URL = replace(GN_URL, 'no_comp=C01', 'no_comp=C02');
UPDATE SY0_UploadFile SET NO_COMP = 'C02' WHERE ProID = 'AD';

-- Master-detail: dispatch lines under a repair request (issue 8) ----------------------------------------
-- The four 派工 programs keep ST1_REPAIR as their head and take ST1_DISPATCH as their lines (BodyTableName),
-- with a Body page 派工明細 and its fields. Mobile_FieldMap: Head.NO_REPAIR -> Body.NO_REPAIR is the foreign
-- key that picks a head's lines (and deletes them with a MasterDetail head); Head.DT_REPAIR -> Body.DT_WORK
-- is only copied into a new line (IsOnlyValueTran). A line's NO_LINE is a Sql default: the head's last + 1.
-- 派工作業 (MasterDetail2) has a head button 加派巡檢 whose adddetail command adds a line at once.
-- 派工明細查詢 (ViewDetail) and 派工單查詢 (MasterDetailView) are read-only.
CREATE TABLE IF NOT EXISTS ST1_DISPATCH (
    NO_REPAIR TEXT COLLATE NOCASE NOT NULL,
    NO_LINE   INTEGER NOT NULL,
    DT_WORK   TEXT,
    GN_ITEM   TEXT NOT NULL,
    NM_WORKER TEXT,
    QT_HOURS  NUMERIC,
    PRIMARY KEY (NO_REPAIR, NO_LINE)
);
INSERT INTO ST1_DISPATCH (NO_REPAIR, NO_LINE, DT_WORK, GN_ITEM, NM_WORKER, QT_HOURS) VALUES
    ('R20240629001', 1, '2024/06/29', '拆下舊門鎖', '王師傅', 1),
    ('R20240629001', 2, '2024/06/30', '安裝新門鎖', '王師傅', 2),
    ('R20240625001', 1, '2024/06/25', '更換水管接頭', '李師傅', 3);
UPDATE Mobile_ProgramSettings SET BodyTableName = 'ST1_DISPATCH'
WHERE ProID IN ('P_DISPATCH', 'P_DISPATCH2', 'P_DISPATCH_VD', 'P_DISPATCH_MV');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission)
SELECT ProID, 'Body', '派工明細', 'Normal', CASE WHEN ProType IN ('MasterDetail', 'MasterDetail2') THEN '1,2,3' ELSE '' END
FROM Mobile_ProgramSettings WHERE BodyTableName = 'ST1_DISPATCH';
UPDATE Mobile_PageSettings SET Permission = '' WHERE PageID = 'Head' AND ProID IN ('P_DISPATCH_VD', 'P_DISPATCH_MV');
UPDATE Mobile_Permission SET YN_ADD = 'N', YN_UPD = 'N', YN_DEL = 'N', YN_DADD = 'N', YN_DUPD = 'N', YN_DDEL = 'N'
WHERE ProID IN ('P_DISPATCH_VD', 'P_DISPATCH_MV');
WITH f(Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, DefaultType, DefaultValue, OrderBy, IsReadOnly) AS (VALUES
    ('NO_REPAIR', '單號', 'TextBox', 1, '1', '0', '1', NULL, NULL, NULL, '1,2'),
    ('NO_LINE', '項次', 'TextBox', 2, '1', '1', '0', 'Sql',
     'SELECT ISNULL(MAX(NO_LINE),0)+1 FROM ST1_DISPATCH WHERE NO_REPAIR=''@@NO_REPAIR#r@@''', 'Asc', '1,2'),
    ('DT_WORK', '工作日', 'DateField', 3, '0', '1', '1', NULL, NULL, NULL, NULL),
    ('GN_ITEM', '工作項目', 'TextBox', 4, '0', '1', '0', NULL, NULL, NULL, NULL),
    ('NM_WORKER', '師傅', 'TextBox', 5, '0', '1', '1', NULL, NULL, NULL, NULL),
    ('QT_HOURS', '工時', 'NumberField', 6, '0', '1', '1', NULL, NULL, NULL, NULL))
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
                                  DefaultType, DefaultValue, OrderBy, IsReadOnly)
SELECT p.ProID, 'Body', f.Field, f.Name, f.ControlType, f.SortNo, f.IsKey, f.IsShowGrid, f.IsAllowBlank, '1',
       f.DefaultType, f.DefaultValue, f.OrderBy, f.IsReadOnly
FROM f, Mobile_ProgramSettings p WHERE p.BodyTableName = 'ST1_DISPATCH';
INSERT INTO Mobile_FieldMap (ProID, "From", "To", Field1, Field2, IsOnlyValueTran)
SELECT ProID, 'Head', 'Body', 'NO_REPAIR', 'NO_REPAIR', '0' FROM Mobile_ProgramSettings WHERE BodyTableName = 'ST1_DISPATCH'
UNION ALL
SELECT ProID, 'Head', 'Body', 'DT_REPAIR', 'DT_WORK', '1' FROM Mobile_ProgramSettings WHERE BodyTableName = 'ST1_DISPATCH';
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible, Command) VALUES
    ('P_DISPATCH2', 'Head', 'BTN_PATROL', '加派巡檢', 'CommandButton', 8, '0', '0', '1', '1',
     '{"adddetail":{"NO_LINE":"sql:SELECT ISNULL(MAX(NO_LINE),0)+1 FROM ST1_DISPATCH WHERE NO_REPAIR=''@@NO_REPAIR#r@@''","GN_ITEM":"現場巡檢","NM_WORKER":"NO_USER","DT_WORK":"local:datetime|yyyy/MM/dd"}}');

-- Reports and the chart (issue 11) ----------------------------------------------------------------------
-- The report programs list ST1_REPAIR (MyWebs/Spec/Link.aspx shows their grid Head fields, NumberFields
-- totalled); the chart is queried on a date range (defaults 'start|end') and draws counts and costs a month.
-- Mobile_Settings.LinkUrl is set to the server's own address when it starts.
UPDATE Mobile_ProgramSettings SET TableName = 'ST1_REPAIR' WHERE ProID IN ('P_FEE_RPT', 'P_REPAIR_SRPT');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
                                  ValueField, DisplayField, TableName, OrderBy)
SELECT p.ProID, 'Head', f.Field, f.Name, f.ControlType, f.SortNo, f.IsKey, f.IsShowGrid, f.IsAllowBlank, f.Visible,
       f.ValueField, f.DisplayField, f.TableName, CASE f.Field WHEN 'NO_REPAIR' THEN 'Asc' END
FROM Mobile_FieldSettings f, Mobile_ProgramSettings p
WHERE f.ProID = 'P_REPAIR' AND f.PageID = 'Head' AND f.IsShowGrid = '1' AND p.ProID IN ('P_FEE_RPT', 'P_REPAIR_SRPT');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
                                  DefaultValue, QueryType) VALUES
    ('P_REPAIR_CHART', 'Query', 'DT_REPAIR', '報修日', 'DateField', 1, '0', '0', '1', '1', '2024/01/01|2024/06/30', 'Between'),
    ('P_REPAIR_CHART', 'Chart', 'COST', '費用', 'NumberField', 3, '0', '1', '1', '1', NULL, NULL);
UPDATE Mobile_PageSettings SET QuerySql =
    'SELECT substr(DT_REPAIR,1,7) AS YM, COUNT(*) AS CNT, SUM(IFNULL(QT_COST,0)) AS COST FROM ST1_REPAIR WHERE NO_COMP=''@@NO_COMP#s@@'''
    || ' AND DT_REPAIR>=''@@DT_REPAIR_b#r@@'' AND DT_REPAIR<=''@@DT_REPAIR_e#te@@'' GROUP BY substr(DT_REPAIR,1,7)'
WHERE ProID = 'P_REPAIR_CHART' AND PageID = 'Chart';

-- Parcels: a form with a field of each control type (issue 7) ---------------------------------------------
-- 包裹登記 (P_PARCEL, Single, ST1_PARCEL): household (CustSelector) -> its phone (Phone, Sql default); type
-- (ComboBox) -> fee, shelf (Selector of the type, 10 a page) and amount; count x fee -> amount (read-only, Sql
-- default with #n); tracking number checked 'Unique' by Handler/Verify.aspx, read-only once saved; picked (CheckBox)
-- -> pick time (DateText) and a runsql message; handler (UserSelector); buttons: UrlButton, SqlButton,
-- CommandButton (checksql, changefields, share), CommandButton (openprogram P_REPAIR from the arrival day), Special.
-- Buttons are virtual fields. CO1_CUST.GN_TEL: a household's phone.

ALTER TABLE CO1_CUST ADD COLUMN GN_TEL TEXT;
UPDATE CO1_CUST SET GN_TEL = '0912345678' WHERE NO_CUST = 'K001';
INSERT INTO ST1_BUDM (NO_COMP, NO_BUILD, NM_BUILDS) VALUES ('C01', 'B', 'B棟');
INSERT INTO ST1_ARCH (NO_COMP, NO_BUILD, NO_ARCH, NM_ARCH) VALUES ('C01', 'B', 'B1', 'B1梯');
INSERT INTO ST1_HS (NO_COMP, NO_BUILD, NO_ARCH, NO_HOUSE, NM_HOUSE, NO_CUSTO, NO_CUSTR, SC_WHOPAY) VALUES
    ('C01', 'B', 'B1', '5F', '5樓', 'K002', 'K003', '2');
INSERT INTO CO1_CUST (NO_COMP, NO_CUST, NM_CUSTS, GN_TEL) VALUES ('C01', 'K002', '王小華', '0922000111'), ('C01', 'K003', '陳大同', '0933222444');

CREATE TABLE IF NOT EXISTS ST1_PARCELTYPE (NO_TYPE TEXT PRIMARY KEY COLLATE NOCASE, NM_TYPE TEXT, QT_FEE NUMERIC);
CREATE TABLE IF NOT EXISTS ST1_SHELF (NO_COMP TEXT COLLATE NOCASE, NO_TYPE TEXT COLLATE NOCASE, NO_SHELF TEXT COLLATE NOCASE, NM_SHELF TEXT);
CREATE TABLE IF NOT EXISTS ST1_PARCELTAG (NO_TAG TEXT PRIMARY KEY COLLATE NOCASE, NM_TAG TEXT);
CREATE TABLE IF NOT EXISTS ST1_PARCEL (
    NO_PARCEL TEXT PRIMARY KEY COLLATE NOCASE,
    NO_COMP   TEXT COLLATE NOCASE,
    NO_CUST   TEXT COLLATE NOCASE,
    GN_PHONE  TEXT,
    GN_NAME   TEXT NOT NULL,
    NO_TRACK  TEXT,
    NO_TYPE   TEXT COLLATE NOCASE,
    NO_SHELF  TEXT COLLATE NOCASE,
    QT_COUNT  NUMERIC,
    QT_FEE    NUMERIC,
    QT_AMT    NUMERIC,
    DT_RECV   TEXT,
    TM_RECV   TEXT,
    DT_LIMIT  TEXT,               -- yyyyMMdd (DateField2, shown as a ROC year)
    GN_TAGS   TEXT,               -- NO_TAG list 'a,b'
    NO_USER   TEXT COLLATE NOCASE,
    YN_PICK   TEXT,
    DT_PICK   TEXT,
    GN_SIGN   TEXT,               -- SY0_UploadFile GUID of the signature
    GN_MEMO   TEXT
);

INSERT INTO ST1_PARCELTYPE (NO_TYPE, NM_TYPE, QT_FEE) VALUES ('N', '一般', 0), ('R', '冷藏', 30), ('L', '大型', 50);
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 12)
INSERT INTO ST1_SHELF (NO_COMP, NO_TYPE, NO_SHELF, NM_SHELF) SELECT 'C01', 'N', printf('A%02d', i), printf('一般櫃 A%02d', i) FROM n;
INSERT INTO ST1_SHELF (NO_COMP, NO_TYPE, NO_SHELF, NM_SHELF) VALUES ('C01', 'R', 'C01', '冰箱 C01'), ('C01', 'R', 'C02', '冰箱 C02'), ('C01', 'L', 'L01', '大件區 L01');
INSERT INTO ST1_PARCELTAG (NO_TAG, NM_TAG) VALUES ('F', '易碎'), ('U', '急件'), ('V', '貴重'), ('C', '代收');
INSERT INTO ST1_PARCEL (NO_PARCEL, NO_COMP, NO_CUST, GN_PHONE, GN_NAME, NO_TRACK, NO_TYPE, NO_SHELF, QT_COUNT, QT_FEE, QT_AMT,
                        DT_RECV, TM_RECV, NO_USER, YN_PICK, DT_PICK) VALUES
    ('P20240601001', 'C01', 'K001', '0912345678', '林小美', 'T0001', 'N', 'A01', 1, 0, 0, '2024/06/01', '10:15', 'manager', 'Y', '2024/06/01 18:30:00'),
    ('P20240603001', 'C01', 'K001', '0912345678', '林小美', 'T0002', 'R', 'C01', 2, 30, 60, '2024/06/03', '09:40', 'manager', 'N', NULL);

INSERT INTO Mobile_ProgramSettings (ProID, ProName, ProType, TableName, IsSingleRow, SortNo, Visible) VALUES
    ('P_PARCEL', '包裹登記', 'Single', 'ST1_PARCEL', '0', 15, '1');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission) VALUES ('P_PARCEL', 'Head', '包裹登記', 'Normal', '1,2,3');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible, IsVirtualField,
                                  DefaultType, DefaultValue, ValueField, DisplayField, TableName, SqlScript, ChangeBy, FnType, IsReadOnly,
                                  Height, Command, VerifyType, QueryType, OrderBy) VALUES
    ('P_PARCEL', 'Head', 'NO_PARCEL', '單號', 'TextBox', 1, '1', '1', '0', '1', '0', 'AutoID', 'P', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'Desc'),
    ('P_PARCEL', 'Head', 'NO_CUST', '住戶', 'CustSelector', 2, '0', '1', '0', '1', '0', NULL, NULL, 'NO_CUST', 'NM_CUSTS', 'CO1_CUST', NULL, 'GN_PHONE', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'GN_PHONE', '電話', 'Phone', 3, '0', '0', '1', '1', '0', 'Sql',
     'SELECT GN_TEL FROM CO1_CUST WHERE NO_COMP=''@@NO_COMP#s@@'' AND NO_CUST=''@@NO_CUST#r@@''', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'GN_NAME', '收件人', 'TextBox', 4, '0', '1', '0', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'NO_TRACK', '追蹤號', 'TextBox', 5, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, '2', NULL, NULL, 'Unique', NULL, NULL),
    ('P_PARCEL', 'Head', 'NO_TYPE', '類型', 'ComboBox', 6, '0', '0', '1', '1', '0', NULL, NULL, 'NO_TYPE', 'NM_TYPE', 'ST1_PARCELTYPE', NULL, 'QT_FEE,NO_SHELF,QT_AMT', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'NO_SHELF', '儲位', 'Selector', 7, '0', '1', '1', '1', '0', NULL, NULL, 'NO_SHELF', 'NM_SHELF', 'ST1_SHELF',
     'SELECT NO_SHELF, NM_SHELF FROM ST1_SHELF WHERE NO_COMP=''@@NO_COMP#s@@'' AND NO_TYPE=''@@NO_TYPE#e@@'' ORDER BY NO_SHELF', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'QT_COUNT', '件數', 'NumberField', 8, '0', '0', '1', '1', '0', NULL, '1', NULL, NULL, NULL, NULL, 'QT_AMT', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'QT_FEE', '單件費', 'NumberField', 9, '0', '0', '1', '1', '0', 'Sql',
     'SELECT QT_FEE FROM ST1_PARCELTYPE WHERE NO_TYPE=''@@NO_TYPE#r@@''', NULL, NULL, NULL, NULL, 'QT_AMT', 'KeyDown', NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'QT_AMT', '代收金額', 'NumberField', 10, '0', '1', '1', '1', '0', 'Sql', 'SELECT @@QT_COUNT#n@@ * @@QT_FEE#n@@',
     NULL, NULL, NULL, NULL, NULL, NULL, '1,2', NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'DT_RECV', '到件日', 'DateField', 11, '0', '1', '0', '1', '0', 'ToDay', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'TM_RECV', '到件時間', 'TimeField', 12, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'DT_LIMIT', '領取期限', 'DateField2', 13, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'GN_TAGS', '標記', 'MultiSelector', 14, '0', '0', '1', '1', '0', NULL, NULL, 'NO_TAG', 'NM_TAG', 'ST1_PARCELTAG', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'NO_USER', '經辦人', 'UserSelector', 15, '0', '0', '1', '1', '0', 'Session', 'NO_USER', 'USERID', 'USERNAME', 'USERS',
     'SELECT u.USERID, u.USERNAME FROM USERS u JOIN SY0_USERD3 d ON d.NO_USER=u.USERID WHERE d.NO_COMP=''@@NO_COMP#s@@''', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'YN_PICK', '已領取', 'CheckBox', 16, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, 'DT_PICK', NULL, NULL, NULL,
     '{"runsql":"SELECT ''@@GN_NAME#r@@ 已領取包裹'' WHERE ''@@YN_PICK#r@@''=''Y''"}', NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'DT_PICK', '領取時間', 'DateText', 17, '0', '0', '1', '1', '0', 'Sql',
     'SELECT CASE WHEN ''@@YN_PICK#r@@''=''Y'' THEN GETDATE() ELSE '''' END', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'GN_SIGN', '簽收', 'Signature', 18, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'GN_MEMO', '備註', 'TextArea', 19, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, '120', NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'BTN_TRACK', '物流查詢', 'UrlButton', 20, '0', '0', '1', '1', '1', NULL, NULL, NULL, NULL, NULL,
     'Mobile/Track.aspx?no=@@NO_TRACK#r@@', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'BTN_COUNT', '待領件數', 'SqlButton', 21, '0', '0', '1', '1', '1', NULL, NULL, NULL, NULL, NULL,
     'SELECT ''@@NO_CUST#r@@ 尚有 '' + CAST(COUNT(*) AS varchar) + '' 件待領'' FROM ST1_PARCEL WHERE NO_COMP=''@@NO_COMP#s@@'' AND NO_CUST=''@@NO_CUST#r@@'' AND ISNULL(YN_PICK,''N'')<>''Y''',
     NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'BTN_NOTIFY', '通知住戶', 'CommandButton', 22, '0', '0', '1', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL,
     '{"checksql":"SELECT ''請先選擇住戶'' WHERE ''@@NO_CUST#r@@''=''''","changefields":{"GN_MEMO":"SELECT ''已通知 '' + NM_CUSTS FROM CO1_CUST WHERE NO_COMP=''@@NO_COMP#s@@'' AND NO_CUST=''@@NO_CUST#r@@''"},"share":["NO_PARCEL","GN_NAME","NO_SHELF"]}',
     NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'BTN_REPAIR', '同期報修', 'CommandButton', 23, '0', '0', '1', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL,
     '{"openprogram":{"proid":"P_REPAIR","values":{"DT_REPAIR_b":"DT_RECV"}}}', NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'BTN_BATCH', '批次領取', 'Special', 24, '0', '0', '1', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Head', 'NO_COMP', '公司', 'TextBox', 25, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PARCEL', 'Query', 'NO_COMP', '公司', 'TextBox', 1, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'Equal', NULL);
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES ('manager', 'P_PARCEL', 'Y', 'Y', 'Y');
INSERT INTO Mobile_Menu (MenuID, ParentID, Name, Icon, ListIcon, ClickUrl, BackgroundColor, Count, CountSql, SortNo) VALUES
    ('P_PARCEL', 'G_SERVICE', NULL, NULL, NULL, NULL, NULL, 0, NULL, 4);

-- The picked parcel was signed for (issue 7): its signature is a file of the store ---------------------------
INSERT INTO SY0_UploadFile (GUID, FileName, NO_COMP, ProID) VALUES ('3c9a51e2-7d40-4b18-a6f2-5e0b8c1d0701', 'sign_P20240601001.png', 'C01', 'P_PARCEL');
UPDATE ST1_PARCEL SET GN_SIGN = '3c9a51e2-7d40-4b18-a6f2-5e0b8c1d0701' WHERE NO_PARCEL = 'P20240601001';

-- Approvals: roles, a two-step flow, phrases, history (issue 10) -----------------------------------------------
-- WFlow path '<FlowName>.xaml' is named by a FlowButton field's DefaultValue; Title heads its documents (the record's
-- keys after it). WFlowStep: its steps from SeqId 1, each for one user (USERID) or the members of a role (GROUPID);
-- step 0 is the applicant. Roles per company: WFGroup, members WFGroupUser (Flow 'Role': the user's, to submit as;
-- 'RoleList': the company's, to notify or add as signers). A document (WFComment) is at step SeqID, State
-- Running/Approved/Rejected; WorkFlowTask.Type Approve/Plus/Notify, Status Waiting/Done/Closed; WFHistory: each action.
-- 報修單 (P_REPAIR) gets the FlowButton 費用核准 (GN_FLOW keeps the CommentID), resident may submit (YN_REV):
-- step 1 管理員審核 (role G_MGR: manager), step 2 主委核准 (chair / ch1234, 陳主委). The waiting item of issue 5 is at step 1.
CREATE TABLE IF NOT EXISTS WFGroup (NO_COMP TEXT COLLATE NOCASE, GROUPID TEXT COLLATE NOCASE, GROUPNAME TEXT);
CREATE TABLE IF NOT EXISTS WFGroupUser (NO_COMP TEXT COLLATE NOCASE, GROUPID TEXT COLLATE NOCASE, USERID TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS WFlowStep (flow_id TEXT COLLATE NOCASE, SeqId INTEGER, SeqName TEXT, GROUPID TEXT COLLATE NOCASE, USERID TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS WFHistory (
    CommentID TEXT COLLATE NOCASE,
    SeqId     INTEGER,
    SeqName   TEXT,
    USERID    TEXT COLLATE NOCASE,
    Action    TEXT,
    Memo      TEXT,
    Signature TEXT,               -- SY0_UploadFile GUID
    FilePath  TEXT,               -- SY0_UploadFile GUID
    DT_ACT    TEXT
);
ALTER TABLE WFlow ADD COLUMN Title TEXT;
ALTER TABLE WFComment ADD COLUMN SeqID INTEGER;
ALTER TABLE WFComment ADD COLUMN State TEXT;
ALTER TABLE WFComment ADD COLUMN Role TEXT;
ALTER TABLE WorkFlowTask ADD COLUMN SeqID INTEGER;
ALTER TABLE WorkFlowTask ADD COLUMN Type TEXT;
ALTER TABLE ST1_REPAIR ADD COLUMN GN_FLOW TEXT;

INSERT INTO USERS (USERID, USERNAME, PassWord) VALUES ('chair', '陳主委', 'Y8AFnkW8970nZNBY8tz+SWd2vVHBLLXdWyE0LF6c8XU=');   -- ch1234
INSERT INTO SY0_USERD3 (NO_USER, NO_COMP, NO_EMP, NO_UNIT) VALUES ('chair', 'C01', 'E002', 'COM');
INSERT INTO WFGroup (NO_COMP, GROUPID, GROUPNAME) VALUES ('C01', 'G_COM', '管委會'), ('C01', 'G_MGR', '管理員'), ('C01', 'G_RES', '住戶');
INSERT INTO WFGroupUser (NO_COMP, GROUPID, USERID) VALUES ('C01', 'G_COM', 'chair'), ('C01', 'G_MGR', 'manager'), ('C01', 'G_RES', 'resident');
UPDATE WFlow SET Title = '報修費用核准' WHERE id = 'F_REPAIR_COST';
INSERT INTO WFlowStep (flow_id, SeqId, SeqName, GROUPID, USERID) VALUES
    ('F_REPAIR_COST', 1, '管理員審核', 'G_MGR', NULL),
    ('F_REPAIR_COST', 2, '主委核准', NULL, 'chair');
INSERT INTO SY0_CODED (NO_COMP, NO_CODE, GN_CTRL, YN_FLAG, NO_SEQ, NM_TEXT, NO_ORDER) VALUES
    ('C01', 'SIGN', NULL, 'Y', '01', '同意', 1),
    ('C01', 'SIGN', NULL, 'N', '02', '請補充報價單後再送', 2),
    ('C01', 'SIGN', NULL, 'N', '03', '費用過高，不同意', 3);

INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible, IsVirtualField, DefaultValue) VALUES
    ('P_REPAIR', 'Head', 'GN_FLOW', '費用核准', 'FlowButton', 8, '0', '0', '1', '1', '0', 'RepairCost');
UPDATE Mobile_Permission SET YN_REV = 'Y' WHERE USERID = 'resident' AND ProID = 'P_REPAIR';

UPDATE WFComment SET SeqID = 1, State = 'Running', Role = 'G_RES' WHERE id = '7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201';
UPDATE WorkFlowTask SET SeqID = 1, Type = 'Approve' WHERE InstanceID = '7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201';
UPDATE ST1_REPAIR SET GN_FLOW = '7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201' WHERE NO_REPAIR = 'R20240105001';
INSERT INTO WFHistory (CommentID, SeqId, SeqName, USERID, Action, Memo, DT_ACT) VALUES
    ('7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201', 0, '申請人', 'resident', '送出', '門鎖更換費用 150 元，請核准', '2024/06/03 09:30:00');

-- Patrols: photos, a picture, attachments and a signature (issue 9) ---------------------------------------------
-- 巡檢紀錄 (P_PATROL, Single, ST1_PATROL): a photo (Camere, scaled to Format 'WxH,q' before UploadImage), the floor
-- plan (Image, a SY0_UploadFile GUID; new records get the default plan), one attachment (FileUpload), several
-- (FileUploadMultiple, 'guid|guid'), a panorama (FileUpload in Mode Panorama: a SY0_Panorama row) and the
-- patroller's signature (Signature). Every file column holds SY0_UploadFile GUIDs of the server's file store.
CREATE TABLE IF NOT EXISTS ST1_PATROL (
    NO_PATROL TEXT PRIMARY KEY COLLATE NOCASE,
    NO_COMP   TEXT COLLATE NOCASE,
    DT_PATROL TEXT NOT NULL,
    GN_DESC   TEXT NOT NULL,
    GN_PHOTO  TEXT,
    GN_PLAN   TEXT,
    GN_FILE   TEXT,
    GN_FILES  TEXT,
    GN_PANO   TEXT,
    GN_SIGN   TEXT
);
INSERT INTO SY0_UploadFile (GUID, FileName, NO_COMP, ProID) VALUES ('5b7e0d43-2c19-4f8a-9e61-d0a4c3b2f901', 'plan_B1.png', 'C01', 'P_PATROL');
INSERT INTO ST1_PATROL (NO_PATROL, NO_COMP, DT_PATROL, GN_DESC, GN_PLAN) VALUES
    ('C20240605001', 'C01', '2024/06/05', 'B1 機房巡檢', '5b7e0d43-2c19-4f8a-9e61-d0a4c3b2f901');
INSERT INTO Mobile_ProgramSettings (ProID, ProName, ProType, TableName, IsSingleRow, SortNo, Visible) VALUES
    ('P_PATROL', '巡檢紀錄', 'Single', 'ST1_PATROL', '0', 16, '1');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission) VALUES ('P_PATROL', 'Head', '巡檢紀錄', 'Normal', '1,2,3');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible,
                                  DefaultType, DefaultValue, QueryType, OrderBy, Mode, Format, Height) VALUES
    ('P_PATROL', 'Head', 'NO_PATROL', '單號', 'TextBox', 1, '1', '1', '0', '1', 'AutoID', 'C', NULL, 'Desc', NULL, NULL, NULL),
    ('P_PATROL', 'Head', 'DT_PATROL', '巡檢日', 'DateField', 2, '0', '1', '0', '1', 'ToDay', NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PATROL', 'Head', 'GN_DESC', '說明', 'TextBox', 3, '0', '1', '0', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PATROL', 'Head', 'GN_PHOTO', '現場照片', 'Camere', 4, '0', '0', '1', '1', NULL, NULL, NULL, NULL, NULL, '640X480,80', NULL),
    ('P_PATROL', 'Head', 'GN_PLAN', '平面圖', 'Image', 5, '0', '0', '1', '1', NULL, '5b7e0d43-2c19-4f8a-9e61-d0a4c3b2f901', NULL, NULL, NULL, NULL, '150'),
    ('P_PATROL', 'Head', 'GN_FILE', '巡檢表', 'FileUpload', 6, '0', '0', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PATROL', 'Head', 'GN_FILES', '其他附件', 'FileUploadMultiple', 7, '0', '0', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PATROL', 'Head', 'GN_PANO', '機房全景', 'FileUpload', 8, '0', '0', '1', '1', NULL, NULL, NULL, NULL, 'Panorama', NULL, NULL),
    ('P_PATROL', 'Head', 'GN_SIGN', '巡檢簽名', 'Signature', 9, '0', '0', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_PATROL', 'Head', 'NO_COMP', '公司', 'TextBox', 10, '0', '0', '1', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL, NULL),
    ('P_PATROL', 'Query', 'NO_COMP', '公司', 'TextBox', 1, '0', '0', '1', '0', 'Session', 'NO_COMP', 'Equal', NULL, NULL, NULL, NULL);
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES ('manager', 'P_PATROL', 'Y', 'Y', 'Y');
INSERT INTO Mobile_Menu (MenuID, ParentID, Name, Icon, ListIcon, ClickUrl, BackgroundColor, Count, CountSql, SortNo) VALUES
    ('P_PATROL', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 7);

-- chair / ch1234: the password as Common.Encrypt writes it (issue 10)
UPDATE USERS SET PassWord = '3MYj3V8U/e4UkwieOyN2ApL7AAM2psNs15zKri0nJfQ=' WHERE USERID = 'chair';

-- Meter readings: scanning, NFC cards, location and payment codes (issue 13) -----------------------------------
-- 抄表作業 (P_METER, Single, ST1_METER): 住戶卡 (virtual TextBox: an NFC card's 10-digit number; ChangeBy NO_CUST,
-- whose Sql default is the card's household in ST1_DRCARD, then a runsql message); 錶號 (QRCodeText; its changefields
-- command brings the meter's last reading); 位置 (Position Map: GoogleMap.html), 定位 (Position Button: the device's
-- position into 位置), 地址 (Position Address: Handler/Common.aspx Location, the nearest building of ST1_BUDM by
-- GN_LAT/GN_LNG), 全螢幕地圖 (CommandButton opengooglemap), 繳費條碼 (PayCode: title*/code*/memo* of an unpaid reading).
ALTER TABLE ST1_BUDM ADD COLUMN GN_LAT NUMERIC;
ALTER TABLE ST1_BUDM ADD COLUMN GN_LNG NUMERIC;
ALTER TABLE ST1_BUDM ADD COLUMN GN_ADDR TEXT;
UPDATE ST1_BUDM SET GN_LAT = 25.0330, GN_LNG = 121.5654, GN_ADDR = '台北市信義區綠園路1號' WHERE NO_COMP = 'C01' AND NO_BUILD = 'A';
UPDATE ST1_BUDM SET GN_LAT = 25.0352, GN_LNG = 121.5681, GN_ADDR = '台北市信義區綠園路9號' WHERE NO_COMP = 'C01' AND NO_BUILD = 'B';
INSERT INTO ST1_DRCARD (NO_COMP, NO_BUILD, NO_ARCH, NO_CUST, NO_CARD, YN_STOP) VALUES ('C01', 'B', 'B1', 'K003', '3300106756', 'N');
CREATE TABLE IF NOT EXISTS ST1_METER (
    NO_METER TEXT PRIMARY KEY COLLATE NOCASE,
    NO_COMP  TEXT COLLATE NOCASE,
    NO_CUST  TEXT COLLATE NOCASE,
    NO_QR    TEXT,                -- the meter's code (QR label)
    QT_LAST  NUMERIC,
    QT_READ  NUMERIC,
    QT_AMT   NUMERIC,
    GN_POS   TEXT,                -- 'lat,lng'
    GN_ADDR  TEXT,
    YN_PAID  TEXT
);
INSERT INTO ST1_METER (NO_METER, NO_COMP, NO_CUST, NO_QR, QT_LAST, QT_READ, QT_AMT, GN_POS, GN_ADDR, YN_PAID) VALUES
    ('M20240501001', 'C01', 'K001', 'WM-A-3F', 1200, 1250, 250, '25.0330,121.5654', '台北市信義區綠園路1號', 'Y'),
    ('M20240601001', 'C01', 'K001', 'WM-A-3F', 1250, 1310, 300, '25.0330,121.5654', '台北市信義區綠園路1號', 'N');
INSERT INTO Mobile_ProgramSettings (ProID, ProName, ProType, TableName, IsSingleRow, SortNo, Visible) VALUES
    ('P_METER', '抄表作業', 'Single', 'ST1_METER', '0', 17, '1');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission) VALUES ('P_METER', 'Head', '抄表作業', 'Normal', '1,2,3');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible, IsVirtualField,
                                  DefaultType, DefaultValue, SqlScript, ChangeBy, Mode, Format, Command, QueryType, OrderBy) VALUES
    ('P_METER', 'Head', 'NO_METER', '單號', 'TextBox', 1, '1', '1', '0', '1', '0', 'AutoID', 'M', NULL, NULL, NULL, NULL, NULL, NULL, 'Desc'),
    ('P_METER', 'Head', 'GN_CARD', '住戶卡', 'TextBox', 2, '0', '0', '1', '1', '1', NULL, NULL, NULL, 'NO_CUST', NULL, NULL,
     '{"runsql":"SELECT ''已讀取 '' + NM_CUSTS + '' 的住戶卡'' FROM CO1_CUST WHERE NO_COMP=''@@NO_COMP#s@@'' AND NO_CUST=''@@NO_CUST#r@@''"}', NULL, NULL),
    ('P_METER', 'Head', 'NO_CUST', '住戶', 'TextBox', 3, '0', '1', '1', '1', '0', 'Sql',
     'SELECT NO_CUST FROM ST1_DRCARD WHERE NO_COMP=''@@NO_COMP#s@@'' AND NO_CARD=''@@GN_CARD#r@@'' AND ISNULL(YN_STOP,''N'')=''N''', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_METER', 'Head', 'NO_QR', '錶號', 'QRCodeText', 4, '0', '1', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL,
     '{"changefields":{"QT_LAST":"SELECT QT_READ FROM ST1_METER WHERE NO_COMP=''@@NO_COMP#s@@'' AND NO_QR=''@@NO_QR#r@@'' ORDER BY NO_METER DESC"}}', NULL, NULL),
    ('P_METER', 'Head', 'QT_LAST', '上期度數', 'NumberField', 5, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_METER', 'Head', 'QT_READ', '本期度數', 'NumberField', 6, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_METER', 'Head', 'QT_AMT', '金額', 'NumberField', 7, '0', '1', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_METER', 'Head', 'GN_POS', '位置', 'Position', 8, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, 'Map', NULL, NULL, NULL, NULL),
    ('P_METER', 'Head', 'BTN_LOC', '定位', 'Position', 9, '0', '0', '1', '1', '1', NULL, NULL, NULL, NULL, 'Button', 'GN_POS', NULL, NULL, NULL),
    ('P_METER', 'Head', 'GN_ADDR', '地址', 'Position', 10, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, 'Address', NULL, NULL, NULL, NULL),
    ('P_METER', 'Head', 'BTN_MAP', '全螢幕地圖', 'CommandButton', 11, '0', '0', '1', '1', '1', NULL, NULL, NULL, NULL, NULL, NULL, '{"opengooglemap":"GN_POS"}', NULL, NULL),
    ('P_METER', 'Head', 'BTN_PAY', '繳費條碼', 'PayCode', 12, '0', '0', '1', '1', '1', NULL, NULL,
     'SELECT ''繳費單號'' AS title1, NO_METER AS code1, ''應繳金額 '' + CAST(QT_AMT AS varchar) + '' 元'' AS title2, ''*'' + CAST(QT_AMT AS varchar) + ''*'' AS code2, ''錶號 '' + NO_QR + ''\n請於超商出示條碼繳費'' AS memo1 FROM ST1_METER WHERE NO_METER=''@@NO_METER#r@@'' AND ISNULL(YN_PAID,''N'')<>''Y''',
     NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_METER', 'Head', 'NO_COMP', '公司', 'TextBox', 13, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_METER', 'Query', 'NO_COMP', '公司', 'TextBox', 1, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL, NULL, 'Equal', NULL);
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES ('manager', 'P_METER', 'Y', 'Y', 'Y');
INSERT INTO Mobile_Menu (MenuID, ParentID, Name, Icon, ListIcon, ClickUrl, BackgroundColor, Count, CountSql, SortNo) VALUES
    ('P_METER', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 8);

-- Cameras: a live stream in a form (issue 15) -----------------------------------------------------------------
-- 監視畫面 (P_CCTV, Single, ST1_CCTV): a camera's place and its stream (VideoView, Height 400; GN_URL is an rtsp or
-- http address that the LibVLC stand-in keeps and never contacts) and the camera's page (UrlButton, leaves the form).
CREATE TABLE IF NOT EXISTS ST1_CCTV (
    NO_CAM  TEXT PRIMARY KEY COLLATE NOCASE,
    NO_COMP TEXT COLLATE NOCASE,
    NM_CAM  TEXT NOT NULL,
    GN_URL  TEXT
);
INSERT INTO ST1_CCTV (NO_CAM, NO_COMP, NM_CAM, GN_URL) VALUES
    ('CAM01', 'C01', '大廳', 'rtsp://cam.invalid:554/live/lobby'),
    ('CAM02', 'C01', '停車場', 'http://cam.invalid/live/parking.m3u8');
INSERT INTO Mobile_ProgramSettings (ProID, ProName, ProType, TableName, IsSingleRow, SortNo, Visible) VALUES
    ('P_CCTV', '監視畫面', 'Single', 'ST1_CCTV', '0', 17, '1');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission) VALUES ('P_CCTV', 'Head', '監視畫面', 'Normal', '1,2,3');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible, IsVirtualField,
                                  DefaultType, DefaultValue, SqlScript, QueryType, OrderBy, Height) VALUES
    ('P_CCTV', 'Head', 'NO_CAM', '編號', 'TextBox', 1, '1', '1', '0', '1', '0', NULL, NULL, NULL, NULL, 'Asc', NULL),
    ('P_CCTV', 'Head', 'NM_CAM', '位置', 'TextBox', 2, '0', '1', '0', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_CCTV', 'Head', 'GN_URL', '即時影像', 'VideoView', 3, '0', '0', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, '400'),
    ('P_CCTV', 'Head', 'BTN_PAGE', '攝影機資訊', 'UrlButton', 4, '0', '0', '1', '1', '1', NULL, NULL, 'Mobile/Cctv.aspx?cam=@@NO_CAM#r@@', NULL, NULL, NULL),
    ('P_CCTV', 'Head', 'NO_COMP', '公司', 'TextBox', 5, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL),
    ('P_CCTV', 'Query', 'NO_COMP', '公司', 'TextBox', 1, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, 'Equal', NULL, NULL);
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES ('manager', 'P_CCTV', 'Y', 'Y', 'Y');
INSERT INTO Mobile_Menu (MenuID, ParentID, Name, Icon, ListIcon, ClickUrl, BackgroundColor, Count, CountSql, SortNo) VALUES
    ('P_CCTV', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 8);

-- Server instructions and the update package (issue 17) ---------------------------------------------------------
-- Mobile_IntervalCheck: what SP_AppCommonDatas 'IntervalCheck' answers the home screen's poll, the first active row
-- for the company and user ('' = all): type 1 sign-out, 2 message then update (while a newer version is kept),
-- 3 message, 4 open program proid, 5 open url; 0 only keeps the poll going. interval: seconds to the next poll.
CREATE TABLE IF NOT EXISTS Mobile_IntervalCheck (
    ID        INTEGER PRIMARY KEY,
    NO_COMP   TEXT COLLATE NOCASE,
    NO_USER   TEXT COLLATE NOCASE,
    type      TEXT,
    msg       TEXT,
    proid     TEXT,
    url       TEXT,
    interval  INTEGER,
    YN_ACTIVE TEXT DEFAULT 'N'
);
INSERT INTO Mobile_IntervalCheck (ID, NO_COMP, NO_USER, type, msg, proid, url, interval, YN_ACTIVE) VALUES
    (1, '', '', '0', NULL, NULL, NULL, 600, 'Y'),
    (2, 'C01', 'manager', '1', NULL, NULL, NULL, 0, 'N'),
    (3, 'C01', '', '2', '有新版本，請更新', NULL, NULL, 0, 'N'),
    (4, 'C01', '', '3', '今晚22:00停水，請預先儲水', NULL, NULL, 0, 'N'),
    (5, 'C01', 'manager', '4', NULL, 'P_REPAIR', NULL, 0, 'N'),
    (6, 'C01', '', '5', NULL, NULL, 'Template/MobileUserSettings.html', 0, 'N');
-- Mobile_AppVersion: the versions kept of the app's package, each a SY0_UploadFile file (served at .../Download/<FileName>).
CREATE TABLE IF NOT EXISTS Mobile_AppVersion (
    PackageName TEXT COLLATE NOCASE,
    VersionName TEXT,
    GUID        TEXT COLLATE NOCASE
);
INSERT INTO SY0_UploadFile (GUID, FileName, NO_COMP, ProID) VALUES ('5b7e0c42-1a9d-4f3e-b6c8-0d2e4f6a1701', 'TalreVio_1.1.apk', '', 'APP');
INSERT INTO Mobile_AppVersion (PackageName, VersionName, GUID) VALUES ('com.talrevio.app', '1.1', '5b7e0c42-1a9d-4f3e-b6c8-0d2e4f6a1701');

-- Offline work (issue 16): Mobile_OffLine drives OffLine.Down for users whose YN_OFFLINE is 'Y' ------------
-- DataType Update (DT_TRN newer than the device's last download: download again), Pro (ProIDs: settings,
-- permissions, defaults, selector data), GetDatas (Sql -> the record file <ProIDs><PageID>ProgramDatas),
-- DataTableLite (Sql -> the local SQLite table TableName). MOBILE_MENUMAP/MENUNOD: per-company/node menu names.
-- field / fd1234: a C01 staff member who may work offline, with full rights on P_REPAIR.
CREATE TABLE IF NOT EXISTS Mobile_OffLine (
    No        INTEGER PRIMARY KEY,
    SortNo    INTEGER,
    DataType  TEXT,
    DT_TRN    TEXT,
    TableName TEXT,
    Sql       TEXT,
    ProIDs    TEXT,
    PageID    TEXT
);
CREATE TABLE IF NOT EXISTS MOBILE_MENUMAP (NO_COMP TEXT COLLATE NOCASE, MenuID TEXT COLLATE NOCASE, Name TEXT, Icon TEXT, ListIcon TEXT);
CREATE TABLE IF NOT EXISTS MOBILE_MENUNOD (NO_NOD TEXT COLLATE NOCASE, MenuID TEXT COLLATE NOCASE, Name TEXT, Icon TEXT, ListIcon TEXT);
INSERT INTO Mobile_OffLine (No, SortNo, DataType, DT_TRN, TableName, Sql, ProIDs, PageID) VALUES
    (1, 1, 'Update', '2024/01/01 00:00:00', NULL, NULL, NULL, NULL),
    (2, 2, 'Pro', NULL, NULL, NULL, 'P_REPAIR', NULL),
    (3, 3, 'GetDatas', NULL, NULL, 'SELECT * FROM ST1_REPAIR WHERE NO_COMP=''@@NO_COMP#s@@''', 'P_REPAIR', 'Head'),
    (4, 4, 'DataTableLite', NULL, 'ST1_REPAIRTYPE', 'SELECT NO_TYPE, NM_TYPE FROM ST1_REPAIRTYPE', NULL, NULL);
INSERT INTO USERS (USERID, USERNAME, PassWord) VALUES ('field', '張外勤', 'R+s0a/WXJg+dwBB70R6prctLMy4uKhRkW6wsFNh0XEg=');   -- fd1234
INSERT INTO SY0_USERD3 (NO_USER, NO_COMP, NO_EMP, NO_UNIT, YN_OFFLINE) VALUES ('field', 'C01', 'E003', 'ADM', 'Y');
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES ('field', 'P_REPAIR', 'Y', 'Y', 'Y');

-- No poll is kept going unless asked for: a sleeping poll keeps the device busy (issue 17)
UPDATE Mobile_IntervalCheck SET YN_ACTIVE = 'N' WHERE ID = 1;

-- Face recognition (issue 14) ----------------------------------------------------------------------------------
-- handler/mobile.aspx GetFaceApi names the face service served by this server (FaceService.cs) with FaceApi_Key's key
-- and the size (pixels) pictures are halved down to. The service keeps its face lists (FaceApi_List), their faces
-- (FaceApi_Face, searchable once the list is trained) and detected faces (FaceApi_Detected), each by its print.
-- The back end keeps the companies whose face list was created (SY0_FACELIST) and each user's face (SY0_USERFACE).
-- 人臉打卡 (P_CHECKIN, Single, ST1_CHECKIN): 本人打卡 (FaceButton: verifies the signed-in user's face, then its
-- changefields fill 人員/姓名 from the session); 辨識人員 (FaceButton, Mode FindSimilar: 人員/姓名 from the matched user).
CREATE TABLE IF NOT EXISTS FaceApi_Key (SubscriptionKey TEXT, SizeLimit INTEGER);
CREATE TABLE IF NOT EXISTS FaceApi_List (ListID TEXT PRIMARY KEY COLLATE NOCASE, Name TEXT);
CREATE TABLE IF NOT EXISTS FaceApi_Face (PersistedFaceID TEXT PRIMARY KEY COLLATE NOCASE, ListID TEXT COLLATE NOCASE, Print BLOB, Trained INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS FaceApi_Detected (FaceID TEXT PRIMARY KEY COLLATE NOCASE, Print BLOB);
CREATE TABLE IF NOT EXISTS SY0_FACELIST (NO_COMP TEXT PRIMARY KEY COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS SY0_USERFACE (NO_COMP TEXT COLLATE NOCASE, NO_USER TEXT COLLATE NOCASE, FaceID TEXT, PRIMARY KEY (NO_COMP, NO_USER));
INSERT INTO FaceApi_Key (SubscriptionKey, SizeLimit) VALUES ('7f3e9a21c04b4d58b6e2a9d1c3f50e14', 1600);
CREATE TABLE IF NOT EXISTS ST1_CHECKIN (
    NO_CHECK TEXT PRIMARY KEY COLLATE NOCASE,
    NO_COMP  TEXT COLLATE NOCASE,
    NO_USER  TEXT COLLATE NOCASE,
    NM_USER  TEXT
);
INSERT INTO Mobile_ProgramSettings (ProID, ProName, ProType, TableName, IsSingleRow, SortNo, Visible) VALUES
    ('P_CHECKIN', '人臉打卡', 'Single', 'ST1_CHECKIN', '0', 18, '1');
INSERT INTO Mobile_PageSettings (ProID, PageID, PageName, ListType, Permission) VALUES ('P_CHECKIN', 'Head', '人臉打卡', 'Normal', '1,2,3');
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible, IsVirtualField,
                                  DefaultType, DefaultValue, Mode, Command, QueryType, OrderBy) VALUES
    ('P_CHECKIN', 'Head', 'NO_CHECK', '單號', 'TextBox', 1, '1', '1', '0', '1', '0', 'AutoID', 'F', NULL, NULL, NULL, 'Desc'),
    ('P_CHECKIN', 'Head', 'BTN_VERIFY', '本人打卡', 'FaceButton', 2, '0', '0', '1', '1', '1', NULL, NULL, NULL,
     '{"changefields":{"NO_USER":"@@NO_USER#s@@","NM_USER":"SELECT USERNAME FROM USERS WHERE USERID=''@@NO_USER#s@@''"}}', NULL, NULL),
    ('P_CHECKIN', 'Head', 'BTN_FIND', '辨識人員', 'FaceButton', 3, '0', '0', '1', '1', '1', NULL, NULL, 'FindSimilar',
     '{"fields":{"NO_USER":"USERID","NM_USER":"USERNAME"}}', NULL, NULL),
    ('P_CHECKIN', 'Head', 'NO_USER', '人員', 'TextBox', 4, '0', '1', '0', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_CHECKIN', 'Head', 'NM_USER', '姓名', 'TextBox', 5, '0', '1', '1', '1', '0', NULL, NULL, NULL, NULL, NULL, NULL),
    ('P_CHECKIN', 'Head', 'NO_COMP', '公司', 'TextBox', 6, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, NULL, NULL, NULL),
    ('P_CHECKIN', 'Query', 'NO_COMP', '公司', 'TextBox', 1, '0', '0', '1', '0', '0', 'Session', 'NO_COMP', NULL, NULL, 'Equal', NULL);
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES ('manager', 'P_CHECKIN', 'Y', 'Y', 'Y');
INSERT INTO Mobile_Menu (MenuID, ParentID, Name, Icon, ListIcon, ClickUrl, BackgroundColor, Count, CountSql, SortNo) VALUES
    ('P_CHECKIN', 'G_WORK', NULL, NULL, NULL, NULL, NULL, 0, NULL, 10);

-- Offline work (issue 16): the master-detail program P_DISPATCH offline too (head and lines), for field ------
UPDATE Mobile_OffLine SET ProIDs = 'P_REPAIR,P_DISPATCH' WHERE No = 2;
INSERT INTO Mobile_OffLine (No, SortNo, DataType, DT_TRN, TableName, Sql, ProIDs, PageID) VALUES
    (5, 5, 'GetDatas', NULL, NULL, 'SELECT * FROM ST1_REPAIR WHERE NO_COMP=''@@NO_COMP#s@@''', 'P_DISPATCH', 'Head'),
    (6, 6, 'GetDatas', NULL, NULL, 'SELECT d.* FROM ST1_DISPATCH d JOIN ST1_REPAIR r ON r.NO_REPAIR=d.NO_REPAIR WHERE r.NO_COMP=''@@NO_COMP#s@@''', 'P_DISPATCH', 'Body');
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL, YN_DADD, YN_DUPD, YN_DDEL) VALUES ('field', 'P_DISPATCH', 'Y', 'Y', 'Y', 'Y', 'Y', 'Y');

-- A web part in a form (issue 12): 監視畫面's camera page, an HtmlView field (virtual) that loads LinkUrl's
-- MyWebs/Spec/Link.ashx?TYPE=Mobile_HtmlView with the record's key values.
INSERT INTO Mobile_FieldSettings (ProID, PageID, Field, Name, ControlType, SortNo, IsKey, IsShowGrid, IsAllowBlank, Visible, IsVirtualField, Height) VALUES
    ('P_CCTV', 'Head', 'GN_INFO', '說明', 'HtmlView', 6, '0', '0', '1', '1', '1', '200');

-- Offline work (issue 16): the patrols program P_PATROL offline too (photos and files queued), for field --------
UPDATE Mobile_OffLine SET ProIDs = 'P_REPAIR,P_DISPATCH,P_PATROL' WHERE No = 2;
INSERT INTO Mobile_OffLine (No, SortNo, DataType, DT_TRN, TableName, Sql, ProIDs, PageID) VALUES
    (7, 7, 'GetDatas', NULL, NULL, 'SELECT * FROM ST1_PATROL WHERE NO_COMP=''@@NO_COMP#s@@''', 'P_PATROL', 'Head');
INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD, YN_UPD, YN_DEL) VALUES ('field', 'P_PATROL', 'Y', 'Y', 'Y');
