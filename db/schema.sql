-- The module's tables in the database "uniform". Each table is named after the class whose
-- objects it holds, and each column after a public field or read-write property of that class.
CREATE TABLE SAPApplication (
	SubID varchar(20) PRIMARY KEY,
	APPNO varchar(20) NOT NULL UNIQUE,
	APP_TITLE varchar(60),
	APP_FORENAME varchar(60),
	APP_SURNAME varchar(60),
	APP_ADD1 varchar(100),
	APP_ADD2 varchar(100),
	APP_ADD3 varchar(100),
	APP_ADD4 varchar(100),
	APP_POSTCODE varchar(8),
	APP_TEL varchar(30),
	APP_FAX varchar(30),
	APP_EMAIL varchar(100),
	AGE_TITLE varchar(60),
	AGE_FORENAME varchar(60),
	AGE_SURNAME varchar(60),
	AGE_ADD1 varchar(100),
	AGE_ADD2 varchar(100),
	AGE_ADD3 varchar(100),
	AGE_ADD4 varchar(100),
	AGE_POSTCODE varchar(8),
	AGE_TEL varchar(30),
	AGE_FAX varchar(30),
	AGE_EMAIL varchar(100),
	LOC_ADD1 varchar(100),
	LOC_ADD2 varchar(100),
	LOC_ADD3 varchar(100),
	LOC_ADD4 varchar(100),
	LOC_POSTCODE varchar(8),
	LOC_TEL varchar(30),
	LOC_FAX varchar(30),
	LOC_EMAIL varchar(100),
	WORK_DESC varchar(2000),
	PRESENT_USE text,
	DATETIMERECEIVED timestamp,
	BCSPSTAT varchar(6),
	NUMBER_STOREYS numeric,
	COMMENCEMENT_DATE timestamp,
	WORK_DATE timestamp,
	APPLICATION_TYPE text,
	SAP text,
	APP_NAME varchar(60),
	APP_ADDRESS varchar(240),
	AGE_NAME varchar(60),
	AGE_ADDRESS varchar(240),
	LOC_ADDRESS varchar(240),
	USE varchar(60),
	LANTAC char(1),
	FIREACT char(1),
	CONSENT char(1),
	EST_COST numeric,
	ADD_INFO varchar(2000),
	NEW_BUILDING char(1),
	PREVIOUS_USE varchar(60),
	SERVICES_WATER varchar(60),
	SERVICES_FOUL varchar(60),
	SERVICES_SURFACE_WATER varchar(60),
	PLANNING_PERMISSION char(1),
	PLANNING_NUMBER varchar(20),
	GLAZING_TYPE varchar(60),
	GLAZING_GAP varchar(60),
	GLAZING_GAP_GAS varchar(60)
);

CREATE TABLE ApplicationLogItem (
	KeyVal text,
	RefVal text,
	Details text,
	Description text,
	Status text,
	CreatedDate timestamp,
	SysID text,
	Subsys text
);

CREATE TABLE AuditRecord (
	EntityName text,
	ReferenceValue text,
	UniqueIdentifier text,
	ScreenName text,
	UserName text,
	Action text,
	AuditDate timestamp
);

-- One row for each generated key column: its value is Prefix followed by NextNumber.
CREATE TABLE PrimaryKey (
	TableName text,
	ColumnName text,
	Prefix text NOT NULL,
	NextNumber bigint NOT NULL,
	PRIMARY KEY (TableName, ColumnName)
);

INSERT INTO PrimaryKey VALUES ('SAPApplication', 'SubID', 'SAP', 1), ('SAPApplication', 'APPNO', 'BC/SAP/', 1);
