/*
 * Defines the Entity Framework object context for the document index and the three entity classes
 * it maps: Documents, IndexHistory and Setup. The context exposes each entity set through an
 * ObjectSet that is created on first use and cached in a private field. Its AddTo methods queue
 * new entities under the matching set name, and FullTextSearch runs a model function whose rows
 * come back as Documents. Each entity keeps its values in private fields and wraps assignments in
 * ReportPropertyChanging and ReportPropertyChanged around a SetValidValue check, so the context's
 * change tracker knows what SaveChanges must write.
 */
namespace Cyvanor.Pritenia.Outlook.AddIn.Apps.PriteniaSearch.EntityModel
{
    using System;
    using System.Data.Objects;
    using System.Data.EntityClient;

    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;

    #region Contexts
    
    /// <summary>
    /// Entity Framework ObjectContext for the document index. The container name must match
    /// "PriteniaDocIndexEntities" in the model metadata for the sets and functions below to resolve.
    /// </summary>
    public class PriteniaDocIndexEntities : ObjectContext
    {
        /// <summary>
        /// Reads the connection string named PriteniaDocIndexEntities from the application
        /// configuration.
        /// </summary>
        public PriteniaDocIndexEntities()
            : base("name=PriteniaDocIndexEntities", "PriteniaDocIndexEntities")
        {
            // All three constructors set this the same way, so a context behaves alike however it
            // was built; with it on, related data loads when first accessed instead of needing an
            // explicit load.
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Takes either a full EntityClient connection string (metadata, provider and provider
        /// connection string) or a "name=" reference to a configured one; the second base argument
        /// fixes the default container used to resolve set and function names.
        /// </summary>
        public PriteniaDocIndexEntities(string connectionString)
            : base(connectionString, "PriteniaDocIndexEntities")
        {            
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Builds the context over an EntityConnection the caller has already created; the
        /// container name is fixed as in the other constructors.
        /// </summary>
        public PriteniaDocIndexEntities(EntityConnection connection)
            : base(connection, "PriteniaDocIndexEntities")
        {           
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Query root for the Documents set; it is an IQueryable&lt;Documents&gt;, so LINQ over it,
        /// including the FullTextSearch extension, is sent to the database when enumerated.
        /// </summary>
        public ObjectSet<Documents> Documents
        {
            get
            {
                // The first read creates the set and later reads return the same instance, so all
                // callers on one context share it.
                if ((_Documents == null))
                {
                    // The name must match the entity set name in the model; CreateObjectSet looks
                    // it up in the default container given to the base constructor, and a mismatch
                    // fails only at run time.
                    _Documents = CreateObjectSet<Documents>("Documents");
                }
                return _Documents;
            }
        }
        /// <summary>
        /// Cache for the Documents property; it stays null until that property is first read.
        /// </summary>
        private ObjectSet<Documents> _Documents;

        /// <summary>
        /// Same create-once cache as Documents, for the IndexHistory set.
        /// </summary>
        public ObjectSet<IndexHistory> IndexHistory
        {
            get
            {
                if ((_IndexHistory == null))
                {
                    _IndexHistory = CreateObjectSet<IndexHistory>("IndexHistory");
                }
                return _IndexHistory;
            }
        }
        private ObjectSet<IndexHistory> _IndexHistory;

        /// <summary>
        /// Same create-once cache as Documents, for the Setup set.
        /// </summary>
        public ObjectSet<Setup> Setup
        {
            get
            {
                if ((_Setup == null))
                {
                    _Setup = CreateObjectSet<Setup>("Setup");
                }
                return _Setup;
            }
        }
        private ObjectSet<Setup> _Setup;
        #region AddTo Methods
    
        /// <summary>
        /// Attaches a new entity to this context in the Added state; nothing reaches the database
        /// until SaveChanges is called on the same context.
        /// </summary>
        public void AddToDocuments(Documents documents)
        {
            // The set name is a plain string, so a typo here compiles and fails only when the
            // method runs.
            base.AddObject("Documents", documents);
        }

        /// <summary>
        /// Adds an IndexHistory entity in the Added state, as AddToDocuments does for documents.
        /// </summary>
        public void AddToIndexHistory(IndexHistory indexHistory)
        {
            base.AddObject("IndexHistory", indexHistory);
        }
    
        /// <summary>
        /// Adds a Setup entity in the Added state; it is written on the next SaveChanges.
        /// </summary>
        public void AddToSetup(Setup setup)
        {
            base.AddObject("Setup", setup);
        }

        #endregion
        /// <summary>
        /// Runs the model function FullTextSearch with one Criteria argument and turns each
        /// returned row into a Documents entity tracked by this context, using the default merge
        /// option (AppendOnly), so rows already tracked keep their current values. The Search
        /// window passes its text box contents here and copies the result into a list; an
        /// ObjectResult can be enumerated only once.
        /// </summary>
        public ObjectResult<Documents> FullTextSearch(string criteria)
        {
            ObjectParameter criteriaParameter;
            // An ObjectParameter built from a value takes its type from that value, so for null
            // the string type is given explicitly below, and the argument is sent as a database
            // null.
            if (criteria != null)
            {
                criteriaParameter = new ObjectParameter("Criteria", criteria);
            }
            else
            {
                criteriaParameter = new ObjectParameter("Criteria", typeof(string));
            }
            // "FullTextSearch" and "Criteria" must match the function import and its parameter
            // name in the model.
            return base.ExecuteFunction<Documents>("FullTextSearch", criteriaParameter);
        }

        /// <summary>
        /// Same call with an explicit merge option: OverwriteChanges replaces tracked entities'
        /// values with those from the database, and NoTracking returns entities not attached to the
        /// context.
        /// </summary>
        public ObjectResult<Documents> FullTextSearch(string criteria, MergeOption mergeOption)
        {
            ObjectParameter criteriaParameter;
            if (criteria != null)
            {
                criteriaParameter = new ObjectParameter("Criteria", criteria);
            }
            else
            {
                criteriaParameter = new ObjectParameter("Criteria", typeof(string));
            }
            return base.ExecuteFunction<Documents>("FullTextSearch", mergeOption, criteriaParameter);
        }

    }

    #endregion

    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="PriteniaDocIndexModel", Name="Documents")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Documents : EntityObject
    {
        /// <summary>
        /// Create a new Documents object.
        /// </summary>
        /// <param name="client">Initial value of the Client property.</param>
        /// <param name="matter">Initial value of the Matter property.</param>
        /// <param name="path">Initial value of the Path property.</param>
        /// <param name="fileName">Initial value of the FileName property.</param>
        /// <param name="extension">Initial value of the Extension property.</param>
        /// <param name="rawContent">Initial value of the RawContent property.</param>
        /// <param name="length">Initial value of the Length property.</param>
        /// <param name="binContent">Initial value of the BinContent property.</param>
        public static Documents CreateDocuments(global::System.String client, global::System.String matter, global::System.String path, global::System.String fileName, global::System.String extension, global::System.String rawContent, global::System.Int32 length, global::System.Byte[] binContent)
        {
            // Sets each non-nullable property, so an entity built here meets the model's required
            // columns; CreateDate, LastAccess and LastWrite stay null. A null string or byte array
            // argument makes the matching setter throw.
            Documents documents = new Documents();
            documents.Client = client;
            documents.Matter = matter;
            documents.Path = path;
            documents.FileName = fileName;
            documents.Extension = extension;
            documents.RawContent = rawContent;
            documents.Length = length;
            // Goes through the BinContent setter, which rejects null.
            documents.BinContent = binContent;
            return documents;
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Client
        {
            get
            {
                return _Client;
            }
            set
            {
                // Client is one of four key properties, with Matter, Path and FileName. This
                // equality check lets an equal value be assigned without calling
                // ReportPropertyChanging, which rejects key changes on an entity that is already
                // tracked.
                if (_Client != value)
                {
                    ReportPropertyChanging("Client");
                    // The false argument marks the value as required: SetValidValue throws a
                    // ConstraintException for null instead of storing it.
                    _Client = StructuralObject.SetValidValue(value, false, "Client");
                    ReportPropertyChanged("Client");
                }
            }
        }
        private global::System.String _Client;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Matter
        {
            get
            {
                return _Matter;
            }
            set
            {
                if (_Matter != value)
                {
                    ReportPropertyChanging("Matter");
                    // Same key handling as Client: equal values skip change reporting and null is
                    // rejected.
                    _Matter = StructuralObject.SetValidValue(value, false, "Matter");
                    ReportPropertyChanged("Matter");
                }
            }
        }
        private global::System.String _Matter;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Path
        {
            get
            {
                return _Path;
            }
            set
            {
                if (_Path != value)
                {
                    ReportPropertyChanging("Path");
                    // Path is part of the key, handled like Client.
                    _Path = StructuralObject.SetValidValue(value, false, "Path");
                    ReportPropertyChanged("Path");
                }
            }
        }
        private global::System.String _Path;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                if (_FileName != value)
                {
                    ReportPropertyChanging("FileName");
                    // FileName is the last of the four key parts, handled like Client.
                    _FileName = StructuralObject.SetValidValue(value, false, "FileName");
                    ReportPropertyChanged("FileName");
                }
            }
        }
        private global::System.String _FileName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Extension
        {
            get
            {
                return _Extension;
            }
            set
            {
                // Setters for properties outside the key have no equality check, so they report a
                // change on every assignment, even of an equal value.
                ReportPropertyChanging("Extension");
                // Null is rejected, as for all required string properties.
                _Extension = StructuralObject.SetValidValue(value, false, "Extension");
                ReportPropertyChanged("Extension");
            }
        }
        private global::System.String _Extension;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String RawContent
        {
            get
            {
                return _RawContent;
            }
            set
            {
                ReportPropertyChanging("RawContent");
                // RawContent is required, so null throws here.
                _RawContent = StructuralObject.SetValidValue(value, false, "RawContent");
                ReportPropertyChanged("RawContent");
            }
        }
        private global::System.String _RawContent;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> CreateDate
        {
            get
            {
                return _CreateDate;
            }
            set
            {
                ReportPropertyChanging("CreateDate");
                // This nullable overload takes no required flag and accepts null, in line with
                // IsNullable=true on the property.
                _CreateDate = StructuralObject.SetValidValue(value, "CreateDate");
                ReportPropertyChanged("CreateDate");
            }
        }
        private Nullable<global::System.DateTime> _CreateDate;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastAccess
        {
            get
            {
                return _LastAccess;
            }
            set
            {
                ReportPropertyChanging("LastAccess");
                // Nullable date, handled like CreateDate.
                _LastAccess = StructuralObject.SetValidValue(value, "LastAccess");
                ReportPropertyChanged("LastAccess");
            }
        }
        private Nullable<global::System.DateTime> _LastAccess;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastWrite
        {
            get
            {
                return _LastWrite;
            }
            set
            {
                ReportPropertyChanging("LastWrite");
                // Nullable date, handled like CreateDate.
                _LastWrite = StructuralObject.SetValidValue(value, "LastWrite");
                ReportPropertyChanged("LastWrite");
            }
        }
        private Nullable<global::System.DateTime> _LastWrite;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Length
        {
            get
            {
                return _Length;
            }
            set
            {
                ReportPropertyChanging("Length");
                // Int32 is a value type, so there is no null to reject; any integer, zero
                // included, is stored.
                _Length = StructuralObject.SetValidValue(value, "Length");
                ReportPropertyChanged("Length");
            }
        }
        private global::System.Int32 _Length;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte[] BinContent
        {
            get
            {
                // For byte arrays, GetValidValue returns a copy, so changing the returned array
                // does not change the tracked value; each read of a large content allocates a new
                // array.
                return StructuralObject.GetValidValue(_BinContent);
            }
            set
            {
                ReportPropertyChanging("BinContent");
                // Required column: a null array throws a ConstraintException.
                _BinContent = StructuralObject.SetValidValue(value, false, "BinContent");
                ReportPropertyChanged("BinContent");
            }
        }
        private global::System.Byte[] _BinContent;

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="PriteniaDocIndexModel", Name="IndexHistory")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class IndexHistory : EntityObject
    {
        /// <summary>
        /// Create a new IndexHistory object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="lastIndex">Initial value of the LastIndex property.</param>
        /// <param name="numFiles">Initial value of the NumFiles property.</param>
        public static IndexHistory CreateIndexHistory(global::System.Int32 id, global::System.DateTime lastIndex, global::System.Int32 numFiles)
        {
            // The factory fills all three required properties; LastIndex must be passed because a
            // DateTime left unset holds DateTime.MinValue.
            IndexHistory indexHistory = new IndexHistory();
            indexHistory.Id = id;
            indexHistory.LastIndex = lastIndex;
            indexHistory.NumFiles = numFiles;
            return indexHistory;
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Id is the single key of IndexHistory; the equality check works as it does for
                // Documents.Client.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    // Int32 key: there is no null check, and any value, zero included, is
                    // accepted.
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Int32 _Id;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastIndex
        {
            get
            {
                return _LastIndex;
            }
            set
            {
                ReportPropertyChanging("LastIndex");
                // Not nullable: an IndexHistory built without the factory and never assigned keeps
                // DateTime.MinValue here.
                _LastIndex = StructuralObject.SetValidValue(value, "LastIndex");
                ReportPropertyChanged("LastIndex");
            }
        }
        private global::System.DateTime _LastIndex;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 NumFiles
        {
            get
            {
                return _NumFiles;
            }
            set
            {
                ReportPropertyChanging("NumFiles");
                // Any integer is accepted; the setter checks no range.
                _NumFiles = StructuralObject.SetValidValue(value, "NumFiles");
                ReportPropertyChanged("NumFiles");
            }
        }
        private global::System.Int32 _NumFiles;

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="PriteniaDocIndexModel", Name="Setup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Setup : EntityObject
    {
        /// <summary>
        /// Create a new Setup object.
        /// </summary>
        /// <param name="primaryKey">Initial value of the PrimaryKey property.</param>
        /// <param name="pritenia_Documents_Root_Folder">Initial value of the Pritenia_Documents_Root_Folder property.</param>
        public static Setup CreateSetup(global::System.String primaryKey, global::System.String pritenia_Documents_Root_Folder)
        {
            // Both properties are required, so a null argument makes the matching setter throw.
            Setup setup = new Setup();
            setup.PrimaryKey = primaryKey;
            setup.Pritenia_Documents_Root_Folder = pritenia_Documents_Root_Folder;
            return setup;
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String PrimaryKey
        {
            get
            {
                return _PrimaryKey;
            }
            set
            {
                // PrimaryKey is the single key of Setup and is handled like Documents.Client.
                if (_PrimaryKey != value)
                {
                    ReportPropertyChanging("PrimaryKey");
                    _PrimaryKey = StructuralObject.SetValidValue(value, false, "PrimaryKey");
                    ReportPropertyChanged("PrimaryKey");
                }
            }
        }
        private global::System.String _PrimaryKey;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Pritenia_Documents_Root_Folder
        {
            get
            {
                return _Pritenia_Documents_Root_Folder;
            }
            set
            {
                // Reports a change on every assignment; a null folder is rejected with a
                // ConstraintException.
                ReportPropertyChanging("Pritenia_Documents_Root_Folder");
                _Pritenia_Documents_Root_Folder = StructuralObject.SetValidValue(value, false, "Pritenia_Documents_Root_Folder");
                ReportPropertyChanged("Pritenia_Documents_Root_Folder");
            }
        }
        private global::System.String _Pritenia_Documents_Root_Folder;

        #endregion

    }

    #endregion

}
