-- Core database: the protocols and subjects that ConsentDb keeps, and the grant tables it reads.
-- Columns are in the order that the program reads by index.
CREATE TABLE consent (
	id int IDENTITY(1,1) PRIMARY KEY,
	irb nvarchar(50),
	study nvarchar(255),
	GrantNo nvarchar(50),
	investigator nvarchar(100),
	irbdate datetime,
	nihdate datetime,
	Status nvarchar(20),
	DateClosed datetime,
	Enrollment int
);

CREATE TABLE consentsubjects (
	id int IDENTITY(1,1) PRIMARY KEY,
	irb nvarchar(50),
	study nvarchar(255),
	Name nvarchar(100),
	PDate datetime,
	Age int,
	Gender nvarchar(20),
	Ethnicity nvarchar(50),
	Status nvarchar(20),
	Sample nvarchar(50),
	Comment nvarchar(2000),
	IrbId int,
	Race nvarchar(50),
	Reason nvarchar(2000)
);

CREATE TABLE certification (
	idno nvarchar(50),
	type int,
	name nvarchar(100),
	projectid int
);

CREATE TABLE projects (
	projectid int,
	piname nvarchar(100),
	status int,
	grantid int,
	projecttitle nvarchar(255)
);

CREATE TABLE grants (
	grantid int,
	grantno nvarchar(50),
	status int
);
