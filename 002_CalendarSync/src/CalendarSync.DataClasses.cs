/*
 * LINQ to SQL mapping for the sync tables and database routines. CalendarImportLog and Ress are
 * entity classes whose setters raise the change notifications the context's change tracker uses to
 * detect edits. DataClassesDataContext exposes their tables, plus scalar functions and stored
 * procedures invoked by reflecting on the calling method's attributes. Entities read through a
 * context are tracked by it, and edits reach the database only when that context submits changes.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Reflection;
using System.Linq.Expressions;
using System.ComponentModel;
using System;

namespace CalendarSync
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CalendarImportLog")]
	public partial class CalendarImportLog : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance serves every PropertyChanging event; the empty name tells listeners
		/// something is about to change without naming the property, which is all the LINQ to SQL
		/// change tracker needs to copy original values.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// LINQ to SQL fills these fields directly when loading rows, as named by each column's
		/// Storage, so loading raises no change events; code in this class that writes them
		/// directly would likewise go unnoticed by the change tracker.
		/// </summary>
		private int _RecordId;
		
		private System.DateTime _Created;
		
		private string _Exception;
		
		private string _ExceptionMessage;
		
		private string _MessageText;
		
		private int _ResourceId;
		
		private string _SessionId;
		
    #region Extensibility Method Definitions
    /// <summary>
    /// Hooks for another part of this partial class; when none implements one, calls to it do
    /// nothing and their arguments are not evaluated.
    /// </summary>
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    /// <summary>
    /// Each Changing hook receives the proposed value before it is stored, and each Changed hook
    /// runs after the PropertyChanged event.
    /// </summary>
    partial void OnRecordIdChanging(int value);
    partial void OnRecordIdChanged();
    partial void OnCreatedChanging(System.DateTime value);
    partial void OnCreatedChanged();
    partial void OnExceptionChanging(string value);
    partial void OnExceptionChanged();
    partial void OnExceptionMessageChanging(string value);
    partial void OnExceptionMessageChanged();
    partial void OnMessageTextChanging(string value);
    partial void OnMessageTextChanged();
    partial void OnResourceIdChanging(int value);
    partial void OnResourceIdChanged();
    partial void OnSessionIdChanging(string value);
    partial void OnSessionIdChanged();
    #endregion
		
		/// <summary>
		/// Constructing the entity does not add it to any table; it must be inserted through a
		/// context's CalendarImportLogs to be saved.
		/// </summary>
		public CalendarImportLog()
		{
			OnCreated();
		}
		
		/// <summary>
		/// Identity column: the database assigns the value on insert and AutoSync reads it back
		/// into this property after SubmitChanges, so anything set before insert is not sent.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RecordId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int RecordId
		{
			get
			{
				return this._RecordId;
			}
			set
			{
				// Equal values return at once, so no events fire and the tracker does not mark the
				// row as changed.
				if ((this._RecordId != value))
				{
					// Order matters: PropertyChanging fires before the field changes so the
					// tracker can record the old value, then PropertyChanged fires after it.
					this.OnRecordIdChanging(value);
					this.SendPropertyChanging();
					this._RecordId = value;
					this.SendPropertyChanged("RecordId");
					this.OnRecordIdChanged();
				}
			}
		}
		
		/// <summary>
		/// A non-nullable DateTime over a NOT NULL column, so an unset value goes in as
		/// default(DateTime), which lies below the range SQL Server's DateTime type accepts, and
		/// the insert fails; set it before submitting.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Created", DbType="DateTime NOT NULL")]
		public System.DateTime Created
		{
			get
			{
				return this._Created;
			}
			set
			{
				if ((this._Created != value))
				{
					this.OnCreatedChanging(value);
					this.SendPropertyChanging();
					this._Created = value;
					this.SendPropertyChanged("Created");
					this.OnCreatedChanged();
				}
			}
		}
		
		/// <summary>
		/// Exception, ExceptionMessage and MessageText map to nullable NVarChar(MAX) columns, so
		/// null and text of any length are stored as given.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Exception", DbType="NVarChar(MAX)")]
		public string Exception
		{
			get
			{
				return this._Exception;
			}
			set
			{
				if ((this._Exception != value))
				{
					this.OnExceptionChanging(value);
					this.SendPropertyChanging();
					this._Exception = value;
					this.SendPropertyChanged("Exception");
					this.OnExceptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ExceptionMessage", DbType="NVarChar(MAX)")]
		public string ExceptionMessage
		{
			get
			{
				return this._ExceptionMessage;
			}
			set
			{
				if ((this._ExceptionMessage != value))
				{
					this.OnExceptionMessageChanging(value);
					this.SendPropertyChanging();
					this._ExceptionMessage = value;
					this.SendPropertyChanged("ExceptionMessage");
					this.OnExceptionMessageChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageText", DbType="NVarChar(MAX)")]
		public string MessageText
		{
			get
			{
				return this._MessageText;
			}
			set
			{
				if ((this._MessageText != value))
				{
					this.OnMessageTextChanging(value);
					this.SendPropertyChanging();
					this._MessageText = value;
					this.SendPropertyChanged("MessageText");
					this.OnMessageTextChanged();
				}
			}
		}
		
		/// <summary>
		/// Plain int over a NOT NULL column: an unset value is saved as 0 rather than rejected.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceId", DbType="Int NOT NULL")]
		public int ResourceId
		{
			get
			{
				return this._ResourceId;
			}
			set
			{
				if ((this._ResourceId != value))
				{
					this.OnResourceIdChanging(value);
					this.SendPropertyChanging();
					this._ResourceId = value;
					this.SendPropertyChanged("ResourceId");
					this.OnResourceIdChanged();
				}
			}
		}
		
		/// <summary>
		/// The column is NOT NULL and holds at most 50 characters, so a null or longer session id
		/// makes the insert fail.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SessionId", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SessionId
		{
			get
			{
				return this._SessionId;
			}
			set
			{
				if ((this._SessionId != value))
				{
					this.OnSessionIdChanging(value);
					this.SendPropertyChanging();
					this._SessionId = value;
					this.SendPropertyChanged("SessionId");
					this.OnSessionIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Attached by a context's change tracker when it tracks this object, and open to any other
		/// listener.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Both senders are virtual; an override that skips raising the event hides edits from the
		/// change tracker.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new args object is built per call because, unlike the changing event, it carries the
		/// property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Ress")]
	public partial class Ress : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// The same shared empty-named args as in CalendarImportLog, used for every
		/// PropertyChanging raised by a Ress.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _RessID;
		
		private string _RessNavn;
		
		private short _RessTypeID;
		
		private string _CalendarImportUser;
		
		private string _CalendarImportPassword;
		
		private string _CalendarImportCalendar;
		
		private System.Nullable<System.DateTime> _CalendarImportLastSync;
		
		private System.Nullable<int> _CalendarImportType;
		
		private System.Nullable<int> _CalendarImportSyncAction;
		
		private string _CalenderSyncServerURL;
		
		private System.Nullable<int> _CalendarSyncServerVersion;
		
		private string _CalendarImportLastSyncKey;
		
		private bool _RessAktiv;
		
		private bool _CalenderImportLastSyncSuccessful;
		
		/// <summary>
		/// Nullable here and in the column, so a resource with no offset set reads null;
		/// Setup.Offset is a plain decimal and is not filled from this value.
		/// </summary>
		private System.Nullable<decimal> _CalendarImportTimeZoneOffset;
		
		private int _CalendarImportFailedLoginAttemptCount;
		
		private string _ContactSyncKey;
		
		/// <summary>
		/// Holds the one-to-one link to the Emp row that shares this resource's key; it is loaded
		/// or assigned through the Emp property.
		/// </summary>
		private EntityRef<Emp> _Emp;
		
    #region Extensibility Method Definitions
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnRessIDChanging(int value);
    partial void OnRessIDChanged();
    partial void OnRessNavnChanging(string value);
    partial void OnRessNavnChanged();
    partial void OnRessTypeIDChanging(short value);
    partial void OnRessTypeIDChanged();
    partial void OnCalendarImportUserChanging(string value);
    partial void OnCalendarImportUserChanged();
    partial void OnCalendarImportPasswordChanging(string value);
    partial void OnCalendarImportPasswordChanged();
    partial void OnCalendarImportCalendarChanging(string value);
    partial void OnCalendarImportCalendarChanged();
    partial void OnCalendarImportLastSyncChanging(System.Nullable<System.DateTime> value);
    partial void OnCalendarImportLastSyncChanged();
    partial void OnCalendarImportTypeChanging(System.Nullable<int> value);
    partial void OnCalendarImportTypeChanged();
    partial void OnCalendarImportSyncActionChanging(System.Nullable<int> value);
    partial void OnCalendarImportSyncActionChanged();
    partial void OnCalenderSyncServerURLChanging(string value);
    partial void OnCalenderSyncServerURLChanged();
    partial void OnCalendarSyncServerVersionChanging(System.Nullable<int> value);
    partial void OnCalendarSyncServerVersionChanged();
    partial void OnCalendarImportLastSyncKeyChanging(string value);
    partial void OnCalendarImportLastSyncKeyChanged();
    partial void OnRessAktivChanging(bool value);
    partial void OnRessAktivChanged();
    partial void OnCalenderImportLastSyncSuccessfulChanging(bool value);
    partial void OnCalenderImportLastSyncSuccessfulChanged();
    partial void OnCalendarImportTimeZoneOffsetChanging(System.Nullable<decimal> value);
    partial void OnCalendarImportTimeZoneOffsetChanged();
    partial void OnCalendarImportFailedLoginAttemptCountChanging(int value);
    partial void OnCalendarImportFailedLoginAttemptCountChanged();
    partial void OnContactSyncKeyChanging(string value);
    partial void OnContactSyncKeyChanged();
    #endregion
		
		public Ress()
		{
			// Starting from the default EntityRef leaves the link unloaded, so when the context
			// allows deferred loading, the first read of Emp queries for it.
			this._Emp = default(EntityRef<Emp>);
			OnCreated();
		}
		
		/// <summary>
		/// UpdateCheck.Never keeps this column and most others out of the optimistic concurrency
		/// check, so an UPDATE does not fail when another writer changed them after the row was
		/// read.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int RessID
		{
			get
			{
				return this._RessID;
			}
			set
			{
				if ((this._RessID != value))
				{
					this.OnRessIDChanging(value);
					this.SendPropertyChanging();
					this._RessID = value;
					this.SendPropertyChanged("RessID");
					this.OnRessIDChanged();
				}
			}
		}
		
		/// <summary>
		/// NOT NULL and at most 255 characters; a null or longer name makes an insert or update
		/// fail.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessNavn", DbType="NVarChar(255) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string RessNavn
		{
			get
			{
				return this._RessNavn;
			}
			set
			{
				if ((this._RessNavn != value))
				{
					this.OnRessNavnChanging(value);
					this.SendPropertyChanging();
					this._RessNavn = value;
					this.SendPropertyChanged("RessNavn");
					this.OnRessNavnChanged();
				}
			}
		}
		
		/// <summary>
		/// SmallInt maps to short, so values are limited to -32768 through 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessTypeID", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short RessTypeID
		{
			get
			{
				return this._RessTypeID;
			}
			set
			{
				if ((this._RessTypeID != value))
				{
					this.OnRessTypeIDChanging(value);
					this.SendPropertyChanging();
					this._RessTypeID = value;
					this.SendPropertyChanged("RessTypeID");
					this.OnRessTypeIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportUser", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportUser
		{
			get
			{
				return this._CalendarImportUser;
			}
			set
			{
				if ((this._CalendarImportUser != value))
				{
					this.OnCalendarImportUserChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportUser = value;
					this.SendPropertyChanged("CalendarImportUser");
					this.OnCalendarImportUserChanged();
				}
			}
		}
		
		/// <summary>
		/// Copied as-is by Setup.Ress into Setup.Password, whose getter decrypts it, so this column
		/// is read as the encrypted form.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportPassword", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportPassword
		{
			get
			{
				return this._CalendarImportPassword;
			}
			set
			{
				if ((this._CalendarImportPassword != value))
				{
					this.OnCalendarImportPasswordChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportPassword = value;
					this.SendPropertyChanged("CalendarImportPassword");
					this.OnCalendarImportPasswordChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportCalendar", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportCalendar
		{
			get
			{
				return this._CalendarImportCalendar;
			}
			set
			{
				if ((this._CalendarImportCalendar != value))
				{
					this.OnCalendarImportCalendarChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportCalendar = value;
					this.SendPropertyChanged("CalendarImportCalendar");
					this.OnCalendarImportCalendarChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable, so null is a valid stored value and readers must handle it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportLastSync", DbType="DateTime", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> CalendarImportLastSync
		{
			get
			{
				return this._CalendarImportLastSync;
			}
			set
			{
				if ((this._CalendarImportLastSync != value))
				{
					this.OnCalendarImportLastSyncChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportLastSync = value;
					this.SendPropertyChanged("CalendarImportLastSync");
					this.OnCalendarImportLastSyncChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportType", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CalendarImportType
		{
			get
			{
				return this._CalendarImportType;
			}
			set
			{
				if ((this._CalendarImportType != value))
				{
					this.OnCalendarImportTypeChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportType = value;
					this.SendPropertyChanged("CalendarImportType");
					this.OnCalendarImportTypeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportSyncAction", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CalendarImportSyncAction
		{
			get
			{
				return this._CalendarImportSyncAction;
			}
			set
			{
				if ((this._CalendarImportSyncAction != value))
				{
					this.OnCalendarImportSyncActionChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportSyncAction = value;
					this.SendPropertyChanged("CalendarImportSyncAction");
					this.OnCalendarImportSyncActionChanged();
				}
			}
		}
		
		/// <summary>
		/// Copied into Setup.ServerAddress by Setup.Ress, as CalendarSyncServerVersion below is
		/// copied into Setup.ServerVersion.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalenderSyncServerURL", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalenderSyncServerURL
		{
			get
			{
				return this._CalenderSyncServerURL;
			}
			set
			{
				if ((this._CalenderSyncServerURL != value))
				{
					this.OnCalenderSyncServerURLChanging(value);
					this.SendPropertyChanging();
					this._CalenderSyncServerURL = value;
					this.SendPropertyChanged("CalenderSyncServerURL");
					this.OnCalenderSyncServerURLChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarSyncServerVersion", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CalendarSyncServerVersion
		{
			get
			{
				return this._CalendarSyncServerVersion;
			}
			set
			{
				if ((this._CalendarSyncServerVersion != value))
				{
					this.OnCalendarSyncServerVersionChanging(value);
					this.SendPropertyChanging();
					this._CalendarSyncServerVersion = value;
					this.SendPropertyChanged("CalendarSyncServerVersion");
					this.OnCalendarSyncServerVersionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportLastSyncKey", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportLastSyncKey
		{
			get
			{
				return this._CalendarImportLastSyncKey;
			}
			set
			{
				if ((this._CalendarImportLastSyncKey != value))
				{
					this.OnCalendarImportLastSyncKeyChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportLastSyncKey = value;
					this.SendPropertyChanged("CalendarImportLastSyncKey");
					this.OnCalendarImportLastSyncKeyChanged();
				}
			}
		}
		
		/// <summary>
		/// RessAktiv and CalenderImportLastSyncSuccessful are non-nullable bools over Bit NOT NULL
		/// columns, so a new resource saves false for both unless they are set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessAktiv", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool RessAktiv
		{
			get
			{
				return this._RessAktiv;
			}
			set
			{
				if ((this._RessAktiv != value))
				{
					this.OnRessAktivChanging(value);
					this.SendPropertyChanging();
					this._RessAktiv = value;
					this.SendPropertyChanged("RessAktiv");
					this.OnRessAktivChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalenderImportLastSyncSuccessful", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool CalenderImportLastSyncSuccessful
		{
			get
			{
				return this._CalenderImportLastSyncSuccessful;
			}
			set
			{
				if ((this._CalenderImportLastSyncSuccessful != value))
				{
					this.OnCalenderImportLastSyncSuccessfulChanging(value);
					this.SendPropertyChanging();
					this._CalenderImportLastSyncSuccessful = value;
					this.SendPropertyChanged("CalenderImportLastSyncSuccessful");
					this.OnCalenderImportLastSyncSuccessfulChanged();
				}
			}
		}
		
		/// <summary>
		/// This column has no UpdateCheck.Never, so it keeps the default check: an update fails
		/// with a change conflict if another writer changed the offset after this row was read.
		/// Decimal(4,2) holds two decimal places up to 99.99 either side of zero, so 5.5 fits while
		/// 100 does not.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportTimeZoneOffset", DbType="Decimal(4,2)")]
		public System.Nullable<decimal> CalendarImportTimeZoneOffset
		{
			get
			{
				return this._CalendarImportTimeZoneOffset;
			}
			set
			{
				if ((this._CalendarImportTimeZoneOffset != value))
				{
					this.OnCalendarImportTimeZoneOffsetChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportTimeZoneOffset = value;
					this.SendPropertyChanged("CalendarImportTimeZoneOffset");
					this.OnCalendarImportTimeZoneOffsetChanged();
				}
			}
		}
		
		/// <summary>
		/// Int NOT NULL mapped to int, so it reads 0 for a new row; nothing in this class changes
		/// it on its own.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportFailedLoginAttemptCount", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int CalendarImportFailedLoginAttemptCount
		{
			get
			{
				return this._CalendarImportFailedLoginAttemptCount;
			}
			set
			{
				if ((this._CalendarImportFailedLoginAttemptCount != value))
				{
					this.OnCalendarImportFailedLoginAttemptCountChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportFailedLoginAttemptCount = value;
					this.SendPropertyChanged("CalendarImportFailedLoginAttemptCount");
					this.OnCalendarImportFailedLoginAttemptCountChanged();
				}
			}
		}
		
		/// <summary>
		/// The Exchange sync state of the resource's contacts folder, kept between contact sync
		/// runs; null or empty starts a full sync.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ContactSyncKey", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string ContactSyncKey
		{
			get
			{
				return this._ContactSyncKey;
			}
			set
			{
				if ((this._ContactSyncKey != value))
				{
					this.OnContactSyncKeyChanging(value);
					this.SendPropertyChanging();
					this._ContactSyncKey = value;
					this.SendPropertyChanged("ContactSyncKey");
					this.OnContactSyncKeyChanged();
				}
			}
		}
		
		/// <summary>
		/// One-to-one association joining RessID to EmpId; IsForeignKey=false marks this side as
		/// not the foreign-key member of the link.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Ress_Emp", Storage="_Emp", ThisKey="RessID", OtherKey="EmpId", IsUnique=true, IsForeignKey=false)]
		public Emp Emp
		{
			get
			{
				return this._Emp.Entity;
			}
			set
			{
				Emp previousValue = this._Emp.Entity;
				// Proceeds when a different Emp is assigned, or when the link was never loaded or
				// assigned; the second test lets an assignment go through even when the old and
				// new values are both null, so the link becomes marked as assigned.
				if (((previousValue != value) 
							|| (this._Emp.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The old Emp is detached first and its Ress back-reference cleared, so it
						// does not keep pointing at this resource.
						this._Emp.Entity = null;
						previousValue.Ress = null;
					}
					// After this the link counts as assigned, so if setting value.Ress leads back
					// here with the same Emp, the test above fails and that call does nothing.
					this._Emp.Entity = value;
					if ((value != null))
					{
						// Points the new Emp's Ress at this resource so both sides of the link
						// agree.
						value.Ress = this;
					}
					this.SendPropertyChanged("Emp");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

    [Database(Name = "wbMaster")]
    public partial class DataClassesDataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// Static, so the mapping metadata built from the mapping attributes is shared by every
        /// context instance instead of being rebuilt for each one.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

    #region Extensibility Method Definitions
    partial void OnCreated();
    #endregion

        /// <summary>
        /// Uses the wbMasterConnectionString application setting; Setup opens its contexts through
        /// the string overload with its own ConnectionString instead.
        /// </summary>
        public DataClassesDataContext()
            : base(global::CalendarSync.Properties.Settings.Default.wbMasterConnectionString, mappingSource)
        {
            OnCreated();
        }

        public DataClassesDataContext(string connection)
            : base(connection, mappingSource)
        {
            // Every constructor ends by calling OnCreated, so a hook implemented elsewhere runs
            // however the context is built.
            OnCreated();
        }

        public DataClassesDataContext(System.Data.IDbConnection connection)
            : base(connection, mappingSource)
        {
            OnCreated();
        }

        /// <summary>
        /// These overloads take a caller-supplied MappingSource, which replaces the shared static
        /// one for that context.
        /// </summary>
        public DataClassesDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource)
            : base(connection, mappingSource)
        {
            OnCreated();
        }

        public DataClassesDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource)
            : base(connection, mappingSource)
        {
            OnCreated();
        }

        /// <summary>
        /// Each table property returns the context's Table for that entity; queries run when
        /// enumerated, and inserts or deletes made through it wait for SubmitChanges.
        /// </summary>
        public System.Data.Linq.Table<CalendarImportLog> CalendarImportLogs
        {
            get
            {
                return this.GetTable<CalendarImportLog>();
            }
        }

        public System.Data.Linq.Table<Ress> Resses
        {
            get
            {
                return this.GetTable<Ress>();
            }
        }

        public System.Data.Linq.Table<Emp> Emps
        {
            get
            {
                return this.GetTable<Emp>();
            }
        }

        public System.Data.Linq.Table<TaskExternalLink> TaskExternalLinks
        {
            get
            {
                return this.GetTable<TaskExternalLink>();
            }
        }

        public System.Data.Linq.Table<CalendarImport> CalendarImports
        {
            get
            {
                return this.GetTable<CalendarImport>();
            }
        }

        public System.Data.Linq.Table<TaskRe> TaskRes
        {
            get
            {
                return this.GetTable<TaskRe>();
            }
        }

        public System.Data.Linq.Table<Task> Tasks
        {
            get
            {
                return this.GetTable<Task>();
            }
        }

        public System.Data.Linq.Table<CapUsed> CapUseds
        {
            get
            {
                return this.GetTable<CapUsed>();
            }
        }

        public System.Data.Linq.Table<AbsenceExternalLink> AbsenceExternalLinks
        {
            get
            {
                return this.GetTable<AbsenceExternalLink>();
            }
        }

        public System.Data.Linq.Table<ResourceActivityExternalLink> ResourceActivityExternalLinks
        {
            get
            {
                return this.GetTable<ResourceActivityExternalLink>();
            }
        }

        public System.Data.Linq.Table<CalenderSyncResourceContactList> CalenderSyncResourceContactLists
        {
            get
            {
                return this.GetTable<CalenderSyncResourceContactList>();
            }
        }

        /// <summary>
        /// Scalar function call: LINQ to SQL reads this method's attributes through
        /// GetCurrentMethod, so the method name, parameter types and attributes must stay in step
        /// with the database function.
        /// </summary>
        [global::System.Data.Linq.Mapping.FunctionAttribute(Name = "dbo.GetSysVal", IsComposable = true)]
        public string GetSysVal([global::System.Data.Linq.Mapping.ParameterAttribute(Name = "NameOrNumber", DbType = "NVarChar(255)")] string nameOrNumber)
        {
            // Called outside a query, it runs at once and returns the function's result, or null
            // when the function returns NULL; Setup.CreateAdminUser handles that by treating a
            // null or empty value as 0 for one setting.
            return ((string)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))
                        , nameOrNumber).ReturnValue));
        }

        /// <summary>
        /// Input is declared as NVarChar(1023); CreateAdminUser passes the stored admin password
        /// value through it.
        /// </summary>
        [global::System.Data.Linq.Mapping.FunctionAttribute(Name = "dbo.bsDeEncode", IsComposable = true)]
        public string bsDeEncode([global::System.Data.Linq.Mapping.ParameterAttribute(DbType = "NVarChar(1023)")] string vcString)
        {
            return ((string)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))
                        , vcString).ReturnValue));
        }

        /// <summary>
        /// Table-valued function: the resources whose contacts the user's contact list holds.
        /// </summary>
        [global::System.Data.Linq.Mapping.FunctionAttribute(Name = "dbo.GetUserResourceContactList", IsComposable = true)]
        public System.Linq.IQueryable<GetUserResourceContactListResult> GetUserResourceContactList([global::System.Data.Linq.Mapping.ParameterAttribute(Name = "UID", DbType = "Int")] System.Nullable<int> uID
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "RessId", DbType = "Int")] System.Nullable<int> ressId)
        {
            return this.CreateMethodCallQuery<GetUserResourceContactListResult>(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), uID, ressId);
        }

        /// <summary>
        /// Stored procedure call whose integer result is the procedure's return value, not a row
        /// count or result set. Its SessionId parameter is NVarChar(MAX), while
        /// CalendarImportLog.SessionId holds only 50 characters.
        /// </summary>
        [global::System.Data.Linq.Mapping.FunctionAttribute(Name = "dbo.CalendarImportSync")]
        public int CalendarImportSync([global::System.Data.Linq.Mapping.ParameterAttribute(Name = "UID", DbType = "Int")] System.Nullable<int> uID
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "AgentId", DbType = "Int")] System.Nullable<int> agentId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "SessionId", DbType = "NVarChar(MAX)")] string sessionId)
        {
            // Every parameter is nullable, so a null argument is sent as database NULL.
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))
                , uID, agentId, sessionId);
            return ((int)(result.ReturnValue));
        }

        /// <summary>
        /// Parameters marked ref are sent both in and out: whatever the caller passes goes in, and
        /// the procedure's output replaces it after the call.
        /// </summary>
        [global::System.Data.Linq.Mapping.FunctionAttribute(Name = "dbo.ConversationsAdd")]
        public int ConversationsAdd([global::System.Data.Linq.Mapping.ParameterAttribute(Name = "UID", DbType = "Int")] System.Nullable<int> uID
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "Comment", DbType = "NVarChar(MAX)")] string comment
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "RefType", DbType = "Int")] ref System.Nullable<int> refType
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "RefId", DbType = "Int")] ref System.Nullable<int> refId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "GroupId", DbType = "Int")] ref System.Nullable<int> groupId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "ConversationId", DbType = "Int")] ref System.Nullable<int> conversationId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "IsPrivate", DbType = "Bit")] System.Nullable<bool> isPrivate
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "IsDraft", DbType = "Bit")] System.Nullable<bool> isDraft
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "ResourceList", DbType = "NVarChar(MAX)")] string resourceList
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "IsAutoInserted", DbType = "Bit")] System.Nullable<bool> isAutoInserted
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "CodeComment", DbType = "NVarChar(128)")] string codeComment
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "Add2ConversationIfExists", DbType = "Bit")] System.Nullable<bool> add2ConversationIfExists
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "AuthorShowInInbox", DbType = "Bit")] System.Nullable<bool> authorShowInInbox
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "ConvComId", DbType = "Int")] ref System.Nullable<int> convComId)
        {
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))
                , uID, comment, refType, refId, groupId, conversationId, isPrivate, isDraft, resourceList, isAutoInserted, codeComment, add2ConversationIfExists, authorShowInInbox, convComId);
            // Output values are read back by zero-based position in the argument list: uID is 0
            // and comment is 1, so refType is 2 and the last parameter, convComId, is 13;
            // reordering the parameters means changing these indexes too.
            refType = ((System.Nullable<int>)(result.GetParameterValue(2)));
            refId = ((System.Nullable<int>)(result.GetParameterValue(3)));
            groupId = ((System.Nullable<int>)(result.GetParameterValue(4)));
            conversationId = ((System.Nullable<int>)(result.GetParameterValue(5)));
            convComId = ((System.Nullable<int>)(result.GetParameterValue(13)));
            return ((int)(result.ReturnValue));
        }

        /// <summary>
        /// ConversationsAdd with the start and end of an appointment that the conversation is
        /// about; output values are read back as in the overload above.
        /// </summary>
        [global::System.Data.Linq.Mapping.FunctionAttribute(Name = "dbo.ConversationsAdd")]
        public int ConversationsAdd([global::System.Data.Linq.Mapping.ParameterAttribute(Name = "UID", DbType = "Int")] System.Nullable<int> uID
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "Comment", DbType = "NVarChar(MAX)")] string comment
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "RefType", DbType = "Int")] ref System.Nullable<int> refType
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "RefId", DbType = "Int")] ref System.Nullable<int> refId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "GroupId", DbType = "Int")] ref System.Nullable<int> groupId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "ConversationId", DbType = "Int")] ref System.Nullable<int> conversationId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "IsPrivate", DbType = "Bit")] System.Nullable<bool> isPrivate
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "IsDraft", DbType = "Bit")] System.Nullable<bool> isDraft
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "ResourceList", DbType = "NVarChar(MAX)")] string resourceList
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "IsAutoInserted", DbType = "Bit")] System.Nullable<bool> isAutoInserted
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "CodeComment", DbType = "NVarChar(128)")] string codeComment
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "Add2ConversationIfExists", DbType = "Bit")] System.Nullable<bool> add2ConversationIfExists
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "AuthorShowInInbox", DbType = "Bit")] System.Nullable<bool> authorShowInInbox
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "ConvComId", DbType = "Int")] ref System.Nullable<int> convComId
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "AppointmentStart", DbType = "DateTime")] System.Nullable<System.DateTime> appointmentStart
            , [global::System.Data.Linq.Mapping.ParameterAttribute(Name = "AppointmentEnd", DbType = "DateTime")] System.Nullable<System.DateTime> appointmentEnd)
        {
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))
                , uID, comment, refType, refId, groupId, conversationId, isPrivate, isDraft, resourceList, isAutoInserted, codeComment, add2ConversationIfExists, authorShowInInbox, convComId, appointmentStart, appointmentEnd);
            refType = ((System.Nullable<int>)(result.GetParameterValue(2)));
            refId = ((System.Nullable<int>)(result.GetParameterValue(3)));
            groupId = ((System.Nullable<int>)(result.GetParameterValue(4)));
            conversationId = ((System.Nullable<int>)(result.GetParameterValue(5)));
            convComId = ((System.Nullable<int>)(result.GetParameterValue(13)));
            return ((int)(result.ReturnValue));
        }
    }
	
	/// <summary>
	/// One row a resource: the contact details that contact sync writes to a user's Exchange
	/// contacts. Read only; it has no key, so rows are not tracked for changes.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CalenderSyncResourceContactList")]
	public partial class CalenderSyncResourceContactList
	{
		
		private int _ResourceId;
		
		private string _ResourceName;
		
		private string _PostTitle;
		
		private string _CompanyName;
		
		private string _Email;
		
		private string _Telephone1;
		
		private string _Telephone2;
		
		private string _MobilePhone;
		
		private string _CompanyTelephone;
		
		private string _CompanyAddressLine1;
		
		private string _CompanyPostCode;
		
		private string _CompanyCountry;
		
		private string _WebAddress;
		
		private System.Nullable<System.DateTime> _ResourceLastUpdated;
		
		private int _ResourceTypeId;
		
		public CalenderSyncResourceContactList()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceId", DbType="Int NOT NULL")]
		public int ResourceId
		{
			get
			{
				return this._ResourceId;
			}
			set
			{
				if ((this._ResourceId != value))
				{
					this._ResourceId = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceName", DbType="NVarChar(255)")]
		public string ResourceName
		{
			get
			{
				return this._ResourceName;
			}
			set
			{
				if ((this._ResourceName != value))
				{
					this._ResourceName = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PostTitle", DbType="NVarChar(255)")]
		public string PostTitle
		{
			get
			{
				return this._PostTitle;
			}
			set
			{
				if ((this._PostTitle != value))
				{
					this._PostTitle = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyName", DbType="NVarChar(255)")]
		public string CompanyName
		{
			get
			{
				return this._CompanyName;
			}
			set
			{
				if ((this._CompanyName != value))
				{
					this._CompanyName = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Email", DbType="NVarChar(255)")]
		public string Email
		{
			get
			{
				return this._Email;
			}
			set
			{
				if ((this._Email != value))
				{
					this._Email = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Telephone1", DbType="NVarChar(50)")]
		public string Telephone1
		{
			get
			{
				return this._Telephone1;
			}
			set
			{
				if ((this._Telephone1 != value))
				{
					this._Telephone1 = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Telephone2", DbType="NVarChar(50)")]
		public string Telephone2
		{
			get
			{
				return this._Telephone2;
			}
			set
			{
				if ((this._Telephone2 != value))
				{
					this._Telephone2 = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MobilePhone", DbType="NVarChar(50)")]
		public string MobilePhone
		{
			get
			{
				return this._MobilePhone;
			}
			set
			{
				if ((this._MobilePhone != value))
				{
					this._MobilePhone = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyTelephone", DbType="NVarChar(50)")]
		public string CompanyTelephone
		{
			get
			{
				return this._CompanyTelephone;
			}
			set
			{
				if ((this._CompanyTelephone != value))
				{
					this._CompanyTelephone = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyAddressLine1", DbType="NVarChar(255)")]
		public string CompanyAddressLine1
		{
			get
			{
				return this._CompanyAddressLine1;
			}
			set
			{
				if ((this._CompanyAddressLine1 != value))
				{
					this._CompanyAddressLine1 = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyPostCode", DbType="NVarChar(50)")]
		public string CompanyPostCode
		{
			get
			{
				return this._CompanyPostCode;
			}
			set
			{
				if ((this._CompanyPostCode != value))
				{
					this._CompanyPostCode = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyCountry", DbType="NVarChar(255)")]
		public string CompanyCountry
		{
			get
			{
				return this._CompanyCountry;
			}
			set
			{
				if ((this._CompanyCountry != value))
				{
					this._CompanyCountry = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WebAddress", DbType="NVarChar(255)")]
		public string WebAddress
		{
			get
			{
				return this._WebAddress;
			}
			set
			{
				if ((this._WebAddress != value))
				{
					this._WebAddress = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceLastUpdated", DbType="DateTime")]
		public System.Nullable<System.DateTime> ResourceLastUpdated
		{
			get
			{
				return this._ResourceLastUpdated;
			}
			set
			{
				if ((this._ResourceLastUpdated != value))
				{
					this._ResourceLastUpdated = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceTypeId", DbType="Int NOT NULL")]
		public int ResourceTypeId
		{
			get
			{
				return this._ResourceTypeId;
			}
			set
			{
				if ((this._ResourceTypeId != value))
				{
					this._ResourceTypeId = value;
				}
			}
		}
	}
	
	/// <summary>
	/// A row of the function GetUserResourceContactList.
	/// </summary>
	public partial class GetUserResourceContactListResult
	{
		
		private int _ResourceId;
		
		public GetUserResourceContactListResult()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceId", DbType="Int NOT NULL")]
		public int ResourceId
		{
			get
			{
				return this._ResourceId;
			}
			set
			{
				if ((this._ResourceId != value))
				{
					this._ResourceId = value;
				}
			}
		}
	}
}
