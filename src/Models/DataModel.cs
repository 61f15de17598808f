/*
 * Maps the database for Entity Framework 6 code-first through two DbContext classes and a set of
 * plain entity classes with no behaviour. Each context opens its own named connection string.
 * BlockDetail, FilePlan and FolderView are mapped in both contexts, and every other entity belongs
 * to one context only. Keys come from EF's convention of a property named Id or ID, and EF treats
 * an int key of that kind as generated by the database.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Application.Dal.DataModel
{
    // The two contexts share one database (Schema.sql); tables are named after the entity classes.
    public class BSDMSEntities : DbContext
    {
        /// <summary>
        /// The name= form makes EF take the connection string of that name from the configuration
        /// file and throw when it is absent, instead of creating a database by convention.
        /// </summary>
        public BSDMSEntities() : base("name=BSDMSEntities") { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this line EF would look for tables called BlockDetails, FolderViews and so
            // on, while the tests' SQL writes to BlockDetail, FolderView, FilePlan and
            // FolderMaster. JALNOZAEntities repeats the removal because each context builds its
            // own model.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public virtual DbSet<FolderView> FolderViews { get; set; }
        public virtual DbSet<DocumentTypeMaster> DocumentTypeMasters { get; set; }
        public virtual DbSet<PlansTypeMaster> PlansTypeMasters { get; set; }
        /// <summary>
        /// The property name of a set has no bearing on the table name; the entity class
        /// Department_Master gives the table its name.
        /// </summary>
        public virtual DbSet<Department_Master> Department_Master { get; set; }
        public virtual DbSet<MajorSubjectMaster> MajorSubjectMasters { get; set; }
        public virtual DbSet<Subject> Subjects { get; set; }
        public virtual DbSet<BlockDetail> BlockDetails { get; set; }
        public virtual DbSet<FilePlan> FilePlans { get; set; }
        public virtual DbSet<CustomerOrder> CustomerOrders { get; set; }
        public virtual DbSet<TransactionTable> TransactionTables { get; set; }
        public virtual DbSet<FolderMaster> FolderMasters { get; set; }
    }

    public class JALNOZAEntities : DbContext
    {
        public JALNOZAEntities() : base("name=JALNOZAEntities") { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public virtual DbSet<Section_Master> Section_Master { get; set; }
        public virtual DbSet<DocumentUpload> DocumentUploads { get; set; }
        /// <summary>
        /// This is the same table as BSDMSEntities.BlockDetails. Each context tracks its own
        /// copies, so a change made through one context shows in the other only after SaveChanges
        /// and a fresh query.
        /// </summary>
        public virtual DbSet<BlockDetail> BlockDetails { get; set; }
        public virtual DbSet<FilePlan> FilePlans { get; set; }
        public virtual DbSet<FolderView> FolderViews { get; set; }
        public virtual DbSet<UserDocument> UserDocuments { get; set; }
        public virtual DbSet<UserFileDetail> UserFileDetails { get; set; }
        public virtual DbSet<UserFolderDetail> UserFolderDetails { get; set; }
    }

    public class DocumentTypeMaster
    {
        public int ID { get; set; }
        public string DocumentTypeName { get; set; }
        public string Description { get; set; }
        public bool? IsGlobal { get; set; }
        public bool? IsShared { get; set; }
        public string Department { get; set; }
        public string Preservation { get; set; }
        public string DMY { get; set; }
    }

    public class PlansTypeMaster
    {
        public int Id { get; set; }
        public string Period { get; set; }
        /// <summary>
        /// The plan-type test sends 499 as a JSON number and reads it back as 499m.
        /// </summary>
        public decimal? Price { get; set; }
        public string Type { get; set; }
        public string StorageCapacity { get; set; }
    }

    public class Department_Master
    {
        public int Id { get; set; }
        /// <summary>
        /// Did, like SId, MajorId and MinorId, is a number kept apart from the key Id. The
        /// master-data tests post it and read it back, and they expect row Ids to differ between
        /// nodes.
        /// </summary>
        public int? Did { get; set; }
        public string DepartmentName { get; set; }
        public int? UserId { get; set; }
    }

    public class Section_Master
    {
        public int Id { get; set; }
        public int? SId { get; set; }
        public string SectionName { get; set; }
        public int? UserId { get; set; }
    }

    public class MajorSubjectMaster
    {
        public int Id { get; set; }
        public int? MajorId { get; set; }
        public string MajorSubject { get; set; }
        public int? UserId { get; set; }
    }

    public class Subject
    {
        public int ID { get; set; }
        public int? MinorId { get; set; }
        /// <summary>
        /// C# forbids a member with the same name as its enclosing class, so the property is called
        /// Subject1 and this attribute keeps the column named Subject. JSON bodies and LINQ use
        /// Subject1.
        /// </summary>
        [Column("Subject")]
        public string Subject1 { get; set; }
        public int? UserId { get; set; }
    }

    public class FolderView
    {
        public int ID { get; set; }
        /// <summary>
        /// Holds the file plan's ID as text, not its name. The tests insert FileplanName '8100' for
        /// the FilePlan with ID 8100 named 'Village 8100', and 'Registers' under '7001'.
        /// </summary>
        public string FileplanName { get; set; }
        public string FolderName { get; set; }
        public string Description { get; set; }
        public int? ParentId { get; set; }
        /// <summary>
        /// The katha test expects ParentGroup 0 to mark a root folder of its plan: Registers, with
        /// 0, is listed and Scans, with 1, is not.
        /// </summary>
        public int? ParentGroup { get; set; }
        public int? UserId { get; set; }
    }

    public class FolderMaster
    {
        public int Id { get; set; }
        public string FolderName { get; set; }
        public int? UserId { get; set; }
    }

    public class DocumentUpload
    {
        public int ID { get; set; }
        public string FolderId { get; set; }
        public string FolderName { get; set; }
        public string Keyword { get; set; }
        public string FileId { get; set; }
        public string FileplanName { get; set; }
        public string Filename { get; set; }
        public string Filesize { get; set; }
        public string Filetype { get; set; }
        public string Length { get; set; }
    }

    public class BlockDetail
    {
        public int Id { get; set; }
        public int? BlockId { get; set; }
        public int? ChainId { get; set; }
        public string Data { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public int? FileId { get; set; }
        public string FolderId { get; set; }
        public string file { get; set; }
        public int? UserID { get; set; }
        /// <summary>
        /// The tests read true here after ChangeStatus with Status false or after DeleteFile, and
        /// false after ChangeStatus with Status true.
        /// </summary>
        public bool? IsEnabled { get; set; }
        public string Description { get; set; }
        public string PreviousHash { get; set; }
        public string Hash { get; set; }
        public string Nonce { get; set; }
        public string Difficulty { get; set; }
        public string TimeRequired { get; set; }
        public string UserName { get; set; }
    }

    public class FilePlan
    {
        public int ID { get; set; }
        public string FileId { get; set; }
        public string FileplanName { get; set; }
        /// <summary>
        /// Answered as FileRefID in Returndetails; the inward test reads 'REF-8700' there.
        /// </summary>
        public string FileReferenceId { get; set; }
        public string FileplanType { get; set; }
        public string Section { get; set; }
        public string Subject { get; set; }
        public string Year { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string Department { get; set; }
        public string Description { get; set; }
    }

    public class UserDocument
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int? FolderId { get; set; }
        public string FolderName { get; set; }
        public int? FileId { get; set; }
        public string FileName { get; set; }
        public string ChatFile { get; set; }
        public DateTime? UplodedDate { get; set; }
    }

    public class UserFileDetail
    {
        public int Id { get; set; }
        /// <summary>
        /// This UserId is text, unlike the int UserId of UserDocument, so matching an int user id
        /// against it needs a conversion.
        /// </summary>
        public string UserId { get; set; }
        public string FileName { get; set; }
    }

    public class UserFolderDetail
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string FolderName { get; set; }
    }

    public class CustomerOrder
    {
        public int Id { get; set; }
        public string CustomerId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? GST { get; set; }
        public decimal? Total { get; set; }
        public int? PlanType { get; set; }
        public string OrderId { get; set; }
        public DateTime? OrderedDate { get; set; }
        public bool? IsPaid { get; set; }
    }

    public class TransactionTable
    {
        public int Id { get; set; }
        public string OrderId { get; set; }
        public bool? IsPaid { get; set; }
    }
}
