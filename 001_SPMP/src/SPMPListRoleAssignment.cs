/*
 * Defines eight mutable record classes nested in SPManagerPlus, each a flat set of private backing
 * fields exposed through plain get/set properties. No property validates, converts or raises
 * events, so a value reads back exactly as written, and unset members keep the language defaults:
 * null strings, Guid.Empty, 0 and false. The five classes whose names start with SPMP carry Guid
 * webId and siteId values and an isOnPremise flag, while the three starting with ODB carry string
 * ids and no such flag. None defines a constructor, equality or hashing, so instances are built
 * with the implicit parameterless constructor and compare by reference. The nested classes hold no
 * reference to an SPManagerPlus instance, and outside code names them as SPManagerPlus.SPMPFile
 * and so on.
 */
namespace SPMP
{
    using System;

    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Holds one principal's entry against one object identified by id, webId and siteId: the
        /// user's login name, title and principal type, plus roledefinitions as a single string.
        /// Because roledefinitions is one string rather than a collection, several values have to
        /// be joined by whoever writes it and split by whoever reads it, and no separator is fixed
        /// here. A principal with entries on two objects needs two instances.
        /// </summary>
        public class SPMPListRoleAssignment
        {
            /// <summary>
            /// Guid fields cannot be null, so an id that was never assigned is only detectable by
            /// comparing it with Guid.Empty.
            /// </summary>
            private Guid _id;
            private Guid _webId;
            private Guid _siteId;
            /// <summary>
            /// Unlike webId and siteId this is a string, so when unset it reads as null, and
            /// matching it against other farmId values compares text exactly as stored.
            /// </summary>
            private string _farmId;
            private string _title;
            private string _baseType;
            private string _userLoginName;
            private string _userTitle;
            private string _userPrincipalType;
            /// <summary>
            /// Spelled with a lowercase d here but as roleDefinitions in ODBObjectsVsUserSharing,
            /// so code that maps between the two classes by property name has to allow for the
            /// difference.
            /// </summary>
            private string _roledefinitions;
            /// <summary>
            /// Defaults to false, so an instance whose flag is never assigned reads as not
            /// on-premise.
            /// </summary>
            private bool _isOnPremise;

            /// <summary>
            /// Pass-through property: get returns the field and set overwrites it with no checks.
            /// Every property in this file follows this same pattern, so a null, empty or duplicate
            /// value is stored as given.
            /// </summary>
            public Guid id
            {
                get => _id;
                set => _id = value;
            }

            public Guid webId
            {
                get => _webId;
                set => _webId = value;
            }

            public Guid siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string title
            {
                get => _title;
                set => _title = value;
            }

            public string baseType
            {
                get => _baseType;
                set => _baseType = value;
            }

            public string userLoginName
            {
                get => _userLoginName;
                set => _userLoginName = value;
            }

            public string userTitle
            {
                get => _userTitle;
                set => _userTitle = value;
            }

            public string userPrincipalType
            {
                get => _userPrincipalType;
                set => _userPrincipalType = value;
            }

            public string roledefinitions
            {
                get => _roledefinitions;
                set => _roledefinitions = value;
            }

            public bool isOnPremise
            {
                get => _isOnPremise;
                set => _isOnPremise = value;
            }
        }

        /// <summary>
        /// Describes one folder together with its web, site, content database, web application and
        /// farm, its name, parent folder name and url, and two counts. itemCount and filesCount are
        /// independent ints: neither is derived from the other or kept consistent with it, and both
        /// read 0 until set, which cannot be told apart from a folder that really has zero entries.
        /// </summary>
        public class SPMPFolder
        {
            private Guid _webId;
            private Guid _siteId;
            /// <summary>
            /// contentDatabaseId and webApplicationId are strings while webId and siteId are Guid,
            /// so filtering on these two compares text, and formatting such as braces or letter
            /// case has to match between writer and reader.
            /// </summary>
            private string _contentDatabaseId;
            private string _webApplicationId;
            private string _farmId;
            private string _webTitle;
            private string _name;
            /// <summary>
            /// The parent is held only by name, so two different parents that share a name give the
            /// same value here.
            /// </summary>
            private string _parentFolderName;
            private string _serverRelativeUrl;
            /// <summary>
            /// An int, so counts above 2,147,483,647 cannot be stored.
            /// </summary>
            private int _itemCount;
            private int _filesCount;
            private bool _isOnPremise;

            public Guid webId
            {
                get => _webId;
                set => _webId = value;
            }

            public Guid siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string contentDatabaseId
            {
                get => _contentDatabaseId;
                set => _contentDatabaseId = value;
            }

            public string webApplicationId
            {
                get => _webApplicationId;
                set => _webApplicationId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string webTitle
            {
                get => _webTitle;
                set => _webTitle = value;
            }

            public string name
            {
                get => _name;
                set => _name = value;
            }

            public string parentFolderName
            {
                get => _parentFolderName;
                set => _parentFolderName = value;
            }

            public string serverRelativeUrl
            {
                get => _serverRelativeUrl;
                set => _serverRelativeUrl = value;
            }

            public int itemCount
            {
                get => _itemCount;
                set => _itemCount = value;
            }

            public int filesCount
            {
                get => _filesCount;
                set => _filesCount = value;
            }

            public bool isOnPremise
            {
                get => _isOnPremise;
                set => _isOnPremise = value;
            }
        }

        /// <summary>
        /// Describes one file: its place in web, site, content database, web application and farm,
        /// its name, title and url, creation and modification times, length, version data, author,
        /// modifier and check-in fields, and two flags. Every member is set independently.
        /// versionsCount, majorVersion, minorVersion, UIVersion and UIVersionLabel are never
        /// cross-checked, so code added here should not assume that they agree with each other.
        /// </summary>
        public class SPMPFile
        {
            private Guid _webId;
            private Guid _siteId;
            private string _contentDatabaseId;
            private string _webApplicationId;
            private string _farmId;
            private string _name;
            private string _serverRelativeUrl;
            private string _title;
            private string _webTitle;
            /// <summary>
            /// Times are doubles, and nothing in this class fixes their unit or origin, so
            /// timeCreated and timeLastModified only compare meaningfully with values written under
            /// the same convention. Both read 0 when unset.
            /// </summary>
            private double _timeCreated;
            private double _timeLastModified;
            /// <summary>
            /// A long, so lengths above 2,147,483,647 fit here, unlike SPMPDocuments.documentSize,
            /// which is an int.
            /// </summary>
            private long _length;
            private int _majorVersion;
            private int _minorVersion;
            private string _modifiedBy;
            private string _folderName;
            private string _authorLoginName;
            private string _checkInComment;
            private string _contentTag;
            private string _eTag;
            /// <summary>
            /// The text label sits beside the integer UIVersion, and neither is computed from the
            /// other, so a writer has to set both to keep them aligned.
            /// </summary>
            private string _UIVersionLabel;
            private int _UIVersion;
            private int _versionsCount;
            /// <summary>
            /// Defaults to false, so a newly built SPMPFile reports that it does not exist until a
            /// writer sets the flag; readers that filter on isExist skip every instance that was
            /// never marked.
            /// </summary>
            private bool _isExist;
            private bool _isOnPremise;

            public Guid webId
            {
                get => _webId;
                set => _webId = value;
            }

            public Guid siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string contentDatabaseId
            {
                get => _contentDatabaseId;
                set => _contentDatabaseId = value;
            }

            public string webApplicationId
            {
                get => _webApplicationId;
                set => _webApplicationId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string name
            {
                get => _name;
                set => _name = value;
            }

            public string serverRelativeUrl
            {
                get => _serverRelativeUrl;
                set => _serverRelativeUrl = value;
            }

            public string title
            {
                get => _title;
                set => _title = value;
            }

            public string webTitle
            {
                get => _webTitle;
                set => _webTitle = value;
            }

            public double timeCreated
            {
                get => _timeCreated;
                set => _timeCreated = value;
            }

            public double timeLastModified
            {
                get => _timeLastModified;
                set => _timeLastModified = value;
            }

            public long length
            {
                get => _length;
                set => _length = value;
            }

            public int majorVersion
            {
                get => _majorVersion;
                set => _majorVersion = value;
            }

            public int minorVersion
            {
                get => _minorVersion;
                set => _minorVersion = value;
            }

            public string modifiedBy
            {
                get => _modifiedBy;
                set => _modifiedBy = value;
            }

            public string folderName
            {
                get => _folderName;
                set => _folderName = value;
            }

            public string authorLoginName
            {
                get => _authorLoginName;
                set => _authorLoginName = value;
            }

            public string checkInComment
            {
                get => _checkInComment;
                set => _checkInComment = value;
            }

            public string contentTag
            {
                get => _contentTag;
                set => _contentTag = value;
            }

            public string eTag
            {
                get => _eTag;
                set => _eTag = value;
            }

            public string UIVersionLabel
            {
                get => _UIVersionLabel;
                set => _UIVersionLabel = value;
            }

            public int UIVersion
            {
                get => _UIVersion;
                set => _UIVersion = value;
            }

            public int versionsCount
            {
                get => _versionsCount;
                set => _versionsCount = value;
            }

            public bool isExist
            {
                get => _isExist;
                set => _isExist = value;
            }

            public bool isOnPremise
            {
                get => _isOnPremise;
                set => _isOnPremise = value;
            }
        }

        /// <summary>
        /// Pairs one user (userId, email, login name, title) with one group (groupId, groupTitle)
        /// inside one web and site. Only one group fits in each instance, so a user in three groups
        /// is represented by three instances that repeat the same user fields.
        /// </summary>
        public class SPMPUserAndGroup
        {
            private int _userId;
            private Guid _webId;
            private Guid _siteId;
            private string _farmId;
            private string _webTitle;
            private string _webUrl;
            private string _userEmail;
            /// <summary>
            /// Spelled userloginName here but userLoginName in SPMPListRoleAssignment and
            /// ODBObjectsVsUserSharing, which matters to any mapping done by property name.
            /// </summary>
            private string _userloginName;
            private string _userTitle;
            /// <summary>
            /// Reads 0 when no group was assigned; an int has no separate value to mark absence.
            /// </summary>
            private int _groupId;
            private string _groupTitle;
            private bool _isOnPremise;

            public int userId
            {
                get => _userId;
                set => _userId = value;
            }

            public Guid webId
            {
                get => _webId;
                set => _webId = value;
            }

            public Guid siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string webTitle
            {
                get => _webTitle;
                set => _webTitle = value;
            }

            public string webUrl
            {
                get => _webUrl;
                set => _webUrl = value;
            }

            public string userEmail
            {
                get => _userEmail;
                set => _userEmail = value;
            }

            public string userloginName
            {
                get => _userloginName;
                set => _userloginName = value;
            }

            public string userTitle
            {
                get => _userTitle;
                set => _userTitle = value;
            }

            public int groupId
            {
                get => _groupId;
                set => _groupId = value;
            }

            public string groupTitle
            {
                get => _groupTitle;
                set => _groupTitle = value;
            }

            public bool isOnPremise
            {
                get => _isOnPremise;
                set => _isOnPremise = value;
            }
        }

        /// <summary>
        /// Folder record keyed by string ids: folderId names the folder itself and parentFolderId
        /// names its parent, so a tree is rebuilt by matching parentFolderId text to folderId text.
        /// Nothing here normalizes case or format, so a match needs both strings written the same
        /// way, and a null parentFolderId is just the default with no special meaning given here.
        /// subfolderCount and documentCount are stored values, not computed from other instances.
        /// </summary>
        public class ODBFolders
        {
            private string _folderId;
            /// <summary>
            /// A string here but a Guid in the SPMP classes, so joining ODB records to SPMP records
            /// by site needs an explicit conversion, such as Guid.Parse on this value or ToString
            /// on the Guid, with the same textual format on both sides.
            /// </summary>
            private string _siteId;
            private string _farmId;
            private string _parentFolderId;
            private string _folderTitle;
            private string _owner;
            /// <summary>
            /// Stored as a double with no unit or origin fixed here, and 0 when unset; the same
            /// holds for modified.
            /// </summary>
            private double _created;
            private double _modified;
            /// <summary>
            /// modifiedby, editor and owner are three separate strings, and this class does not
            /// make any one of them follow another.
            /// </summary>
            private string _modifiedby;
            private string _editor;
            private string _serverRelativeUrl;
            private int _subfolderCount;
            private int _documentCount;

            public string folderId
            {
                get => _folderId;
                set => _folderId = value;
            }

            public string siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string parentFolderId
            {
                get => _parentFolderId;
                set => _parentFolderId = value;
            }

            public string folderTitle
            {
                get => _folderTitle;
                set => _folderTitle = value;
            }

            public string owner
            {
                get => _owner;
                set => _owner = value;
            }

            public double created
            {
                get => _created;
                set => _created = value;
            }

            public double modified
            {
                get => _modified;
                set => _modified = value;
            }

            public string modifiedby
            {
                get => _modifiedby;
                set => _modifiedby = value;
            }

            public string editor
            {
                get => _editor;
                set => _editor = value;
            }

            public string serverRelativeUrl
            {
                get => _serverRelativeUrl;
                set => _serverRelativeUrl = value;
            }

            public int subfolderCount
            {
                get => _subfolderCount;
                set => _subfolderCount = value;
            }

            public int documentCount
            {
                get => _documentCount;
                set => _documentCount = value;
            }
        }

        /// <summary>
        /// Document record with string documentId, siteId, farmId and parentFolderId, so documents
        /// are placed under folders by matching parentFolderId to an ODBFolders.folderId as text.
        /// The times, people fields, url, size, extension and followedBy value are stored exactly
        /// as set, with no checks between them.
        /// </summary>
        public class ODBDocuments
        {
            private string _documentId;
            private string _siteId;
            private string _farmId;
            private string _parentFolderId;
            private string _documentTitle;
            private string _owner;
            private double _created;
            private double _modified;
            private string _modifiedby;
            private string _editor;
            private string _serverRelativeUrl;
            /// <summary>
            /// A float holds whole numbers exactly only up to 16,777,216. A size of 16,777,217
            /// stored here reads back as 16,777,216, and larger values lose more precision, so this
            /// field is not an exact byte count for large documents.
            /// </summary>
            private float _documentSize;
            private string _fileExtension;
            /// <summary>
            /// A single string, so several followers have to be packed into it and unpacked by the
            /// writer and reader; no format is fixed here.
            /// </summary>
            private string _followedBy;

            public string documentId
            {
                get => _documentId;
                set => _documentId = value;
            }

            public string siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string parentFolderId
            {
                get => _parentFolderId;
                set => _parentFolderId = value;
            }

            public string documentTitle
            {
                get => _documentTitle;
                set => _documentTitle = value;
            }

            public string owner
            {
                get => _owner;
                set => _owner = value;
            }

            public double created
            {
                get => _created;
                set => _created = value;
            }

            public double modified
            {
                get => _modified;
                set => _modified = value;
            }

            public string modifiedby
            {
                get => _modifiedby;
                set => _modifiedby = value;
            }

            public string editor
            {
                get => _editor;
                set => _editor = value;
            }

            public string serverRelativeUrl
            {
                get => _serverRelativeUrl;
                set => _serverRelativeUrl = value;
            }

            public float documentSize
            {
                get => _documentSize;
                set => _documentSize = value;
            }

            public string fileExtension
            {
                get => _fileExtension;
                set => _fileExtension = value;
            }

            public string followedBy
            {
                get => _followedBy;
                set => _followedBy = value;
            }
        }

        /// <summary>
        /// One instance per object and principal pair. objectId and objectType identify what is
        /// shared, parentObjectId links it to its parent, and userLoginName, userTitle,
        /// userPrincipalType and roleDefinitions describe the principal and its access. objectType
        /// is free text, so readers must match its values exactly as written. An object shared with
        /// four principals takes four instances that repeat the object fields.
        /// </summary>
        public class ODBObjectsVsUserSharing
        {
            private string _objectId;
            private string _objectType;
            private string _siteId;
            private string _farmId;
            private string _objectTitle;
            private string _parentObjectId;
            private string _userLoginName;
            private string _userTitle;
            private string _userPrincipalType;
            private string _roleDefinitions;

            public string objectId
            {
                get => _objectId;
                set => _objectId = value;
            }

            public string objectType
            {
                get => _objectType;
                set => _objectType = value;
            }

            public string siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string objectTitle
            {
                get => _objectTitle;
                set => _objectTitle = value;
            }

            public string parentObjectId
            {
                get => _parentObjectId;
                set => _parentObjectId = value;
            }

            public string userLoginName
            {
                get => _userLoginName;
                set => _userLoginName = value;
            }

            public string userTitle
            {
                get => _userTitle;
                set => _userTitle = value;
            }

            public string userPrincipalType
            {
                get => _userPrincipalType;
                set => _userPrincipalType = value;
            }

            public string roleDefinitions
            {
                get => _roleDefinitions;
                set => _roleDefinitions = value;
            }
        }

        /// <summary>
        /// Document record that mixes id types: documentId and farmId are strings, while docLibId,
        /// webId and siteId are Guid. createdDate and modifiedDate are doubles with no unit fixed
        /// here. Size is an int and followedBy a single string, and every value is kept exactly as
        /// assigned.
        /// </summary>
        public class SPMPDocuments
        {
            private string _documentId;
            private Guid _docLibId;
            private Guid _webId;
            private Guid _siteId;
            private string _farmId;
            private string _title;
            private string _owner;
            private double _createdDate;
            private double _modifiedDate;
            private string _modifiedBy;
            private string _editor;
            /// <summary>
            /// A single free-text location, so any parsing into a folder or url is left to whoever
            /// reads it.
            /// </summary>
            private string _documentLocation;
            /// <summary>
            /// An int caps at 2,147,483,647. An unchecked cast from a larger long, such as
            /// SPMPFile.length, wraps around: 3,000,000,000 becomes -1,294,967,296.
            /// </summary>
            private int _documentSize;
            /// <summary>
            /// Free text with no fixed set of values, so filters on it must match the exact string
            /// the writer stored.
            /// </summary>
            private string _documentType;
            private string _followedBy;
            private bool _isOnPremise;

            public string documentId
            {
                get => _documentId;
                set => _documentId = value;
            }

            public Guid docLibId
            {
                get => _docLibId;
                set => _docLibId = value;
            }

            public Guid webId
            {
                get => _webId;
                set => _webId = value;
            }

            public Guid siteId
            {
                get => _siteId;
                set => _siteId = value;
            }

            public string farmId
            {
                get => _farmId;
                set => _farmId = value;
            }

            public string title
            {
                get => _title;
                set => _title = value;
            }

            public string owner
            {
                get => _owner;
                set => _owner = value;
            }

            public double createdDate
            {
                get => _createdDate;
                set => _createdDate = value;
            }

            public double modifiedDate
            {
                get => _modifiedDate;
                set => _modifiedDate = value;
            }

            public string modifiedBy
            {
                get => _modifiedBy;
                set => _modifiedBy = value;
            }

            public string editor
            {
                get => _editor;
                set => _editor = value;
            }

            public string documentLocation
            {
                get => _documentLocation;
                set => _documentLocation = value;
            }

            public int documentSize
            {
                get => _documentSize;
                set => _documentSize = value;
            }

            public string documentType
            {
                get => _documentType;
                set => _documentType = value;
            }

            public string followedBy
            {
                get => _followedBy;
                set => _followedBy = value;
            }

            public bool isOnPremise
            {
                get => _isOnPremise;
                set => _isOnPremise = value;
            }
        }
    }
}
