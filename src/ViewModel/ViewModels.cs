/*
 * Plain request and answer shapes with no behaviour. SearchVM, KathaId, FileInfo and FileStatus
 * match the JSON bodies the tests post to the search, katha, documents and change-status
 * endpoints. NodeInfo, A_U_Management and UserDetails match the records of the user-management
 * service. FileData has no members.
 */
namespace DMS.DAL.ViewModel
{
    // A node of the network, as the user-management service lists it.
    public class NodeInfo
    {
        public string NodeIP { get; set; }
    }

    public class A_U_Management
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class FileData
    {
    }

    public class UserDetails
    {
        public string Accountid { get; set; }
    }

    public class KathaId
    {
        /// <summary>
        /// The katha test sends a file plan's FileplanName here, for example "7001".
        /// </summary>
        public string RegId { get; set; }
    }

    public class FileInfo
    {
        public string FileplanName { get; set; }
        public int UserId { get; set; }
    }

    public class FileStatus
    {
        public int Id { get; set; }
        public bool? Status { get; set; }
    }

    public class SearchVM
    {
        public string Value { get; set; }
        public int UserId { get; set; }
    }
}
