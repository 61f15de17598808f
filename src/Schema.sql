-- The database of both contexts (BSDMSEntities, JALNOZAEntities), one table per entity class.
CREATE TABLE DocumentTypeMaster (ID INTEGER PRIMARY KEY, DocumentTypeName text, Description text, IsGlobal bit, IsShared bit, Department text, Preservation text, DMY text);
CREATE TABLE PlansTypeMaster (Id INTEGER PRIMARY KEY, Period text, Price decimal, Type text, StorageCapacity text);
CREATE TABLE Department_Master (Id INTEGER PRIMARY KEY, Did integer, DepartmentName text, UserId integer);
CREATE TABLE Section_Master (Id INTEGER PRIMARY KEY, SId integer, SectionName text, UserId integer);
CREATE TABLE MajorSubjectMaster (Id INTEGER PRIMARY KEY, MajorId integer, MajorSubject text, UserId integer);
CREATE TABLE Subject (ID INTEGER PRIMARY KEY, MinorId integer, Subject text, UserId integer);
CREATE TABLE FolderView (ID INTEGER PRIMARY KEY, FileplanName text, FolderName text, Description text, ParentId integer, ParentGroup integer, UserId integer);
CREATE TABLE FolderMaster (Id INTEGER PRIMARY KEY, FolderName text, UserId integer);
CREATE TABLE DocumentUpload (ID INTEGER PRIMARY KEY, FolderId text, FolderName text, Keyword text, FileId text, FileplanName text, Filename text, Filesize text, Filetype text, Length text);
CREATE TABLE BlockDetail (Id INTEGER PRIMARY KEY, BlockId integer, ChainId integer, Data text, DocumentName text, DocumentType text, FileId integer, FolderId text, file text, UserID integer, IsEnabled bit, Description text, PreviousHash text, Hash text, Nonce text, Difficulty text, TimeRequired text, UserName text);
CREATE TABLE FilePlan (ID INTEGER PRIMARY KEY, FileId text, FileplanName text, FileReferenceId text, FileplanType text, Section text, Subject text, Year text, CreatedOn datetime, Department text, Description text);
CREATE TABLE UserDocument (Id INTEGER PRIMARY KEY, UserId integer NOT NULL, FolderId integer, FolderName text, FileId integer, FileName text, ChatFile text, UplodedDate datetime);
CREATE TABLE UserFileDetail (Id INTEGER PRIMARY KEY, UserId text, FileName text);
CREATE TABLE UserFolderDetail (Id INTEGER PRIMARY KEY, UserId text, FolderName text);
CREATE TABLE CustomerOrder (Id INTEGER PRIMARY KEY, CustomerId text, Amount decimal, GST decimal, Total decimal, PlanType integer, OrderId text, OrderedDate datetime, IsPaid bit);
CREATE TABLE TransactionTable (Id INTEGER PRIMARY KEY, OrderId text, IsPaid bit);
