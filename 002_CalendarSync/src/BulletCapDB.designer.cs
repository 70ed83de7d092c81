/*
 * LINQ to SQL entity classes that map rows of the Emp, TaskExternalLink, CalendarImport and
 * TaskRes tables to objects a DataContext can query, track and write back. Every column setter
 * follows the same steps: it skips equal values, raises PropertyChanging, stores the field, then
 * raises PropertyChanged with the property's name. Raising PropertyChanging first lets a tracking
 * context keep the original values before the change. Emp and TaskRe also hold association
 * references (Ress, Task, CapUseds) whose setters update both sides of the link and copy the key
 * column. Once a reference has been loaded or assigned, the matching key column can no longer be
 * set directly.
 */
#pragma warning disable 1591

namespace CalendarSync
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// EmpId is both the primary key and the foreign key to Ress.RessID, so each Emp row shares its
	/// key with exactly one Ress row.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Emp")]
	public class Emp : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One static instance is reused for every PropertyChanging raise on Emp. Its empty
		/// property name tells listeners only that the object is about to change, not which column.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _EmpId;
		
		private string _EmpName;
		
		private string _DomainLoginName;
		
		/// <summary>
		/// Stays unloaded until the context loads the related Ress or code assigns one;
		/// HasLoadedOrAssignedValue reports which state it is in.
		/// </summary>
		private EntityRef<Ress> _Ress;

		public Emp()
		{
			// Starting from the default value marks the reference as neither loaded nor assigned,
			// so the first Ress assignment always passes the check in the Ress setter.
			this._Ress = default(EntityRef<Ress>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EmpId", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int EmpId
		{
			get
			{
				return this._EmpId;
			}
			set
			{
				// Assigning the value already held raises no events, so the entity is not reported
				// as changed.
				if ((this._EmpId != value))
				{
					// After Ress has been loaded or assigned, even as null, changing the key here
					// would leave the column and the reference disagreeing, so it throws. Change
					// the link through the Ress property instead.
					if (this._Ress.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					// Raised before the field is written, so a listener that copies original
					// values still sees the old key.
					this.SendPropertyChanging();
					this._EmpId = value;
					this.SendPropertyChanged("EmpId");
				}
			}
		}
		
		/// <summary>
		/// The mapping declares the column non-null, but this setter itself accepts null and does
		/// not check the 255-character limit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EmpName", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string EmpName
		{
			get
			{
				return this._EmpName;
			}
			set
			{
				if ((this._EmpName != value))
				{
					this.SendPropertyChanging();
					this._EmpName = value;
					this.SendPropertyChanged("EmpName");
				}
			}
		}
		
		/// <summary>
		/// Optional column of up to 50 characters; the setter enforces neither null nor length.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DomainLoginName", DbType="NVarChar(50)")]
		public string DomainLoginName
		{
			get
			{
				return this._DomainLoginName;
			}
			set
			{
				if ((this._DomainLoginName != value))
				{
					this.SendPropertyChanging();
					this._DomainLoginName = value;
					this.SendPropertyChanged("DomainLoginName");
				}
			}
		}
		
		/// <summary>
		/// IsForeignKey marks Emp as the side that stores the key: EmpId holds the RessID of the
		/// linked Ress.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Ress_Emp", Storage="_Ress", ThisKey="EmpId", OtherKey="RessID", IsForeignKey=true)]
		public Ress Ress
		{
			get
			{
				return this._Ress.Entity;
			}
			set
			{
				Ress previousValue = this._Ress.Entity;
				// Runs when a different Ress is given, or when the reference was never loaded. The
				// second case means assigning null to a fresh Emp still records an assignment and
				// resets EmpId to 0.
				if (((previousValue != value) 
							|| (this._Ress.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The old link is cleared on this side before the old Ress is told, so this
					// object no longer points at it while that side drops its Emp.
					if ((previousValue != null))
					{
						this._Ress.Entity = null;
						previousValue.Emp = null;
					}
					this._Ress.Entity = value;
					if ((value != null))
					{
						// Sets the back pointer and copies the key straight into the field. For a
						// Ress with RessID 42, EmpId becomes 42 without going through the EmpId
						// setter, so nothing throws and no EmpId events fire.
						value.Emp = this;
						this._EmpId = value.RessID;
					}
					else
					{
						// Removing the Ress sets the key to 0, because the non-nullable int column
						// cannot hold null.
						this._EmpId = default(int);
					}
					this.SendPropertyChanged("Ress");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raises the event only when someone has subscribed; with no listeners it does nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike the changing event, each call builds new arguments that carry the name of the
		/// property that changed.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>
	/// Links a task and a resource to an event id in an outside calendar. Its columns are plain
	/// values with no associations, so TaskId, ResourceId and CapUsedRecId are not checked against
	/// other rows here.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TaskExternalLink")]
	public class TaskExternalLink : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _TaskId;
		
		private string _EventId;
		
		private int _ResourceId;
		
		private System.Nullable<int> _CapUsedRecId;

		public TaskExternalLink()
		{
		}
		
		/// <summary>
		/// The value comes from the database identity: it is 0 on a new object and is read back
		/// after the insert because of AutoSync.OnInsert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskId", DbType="Int NOT NULL")]
		public int TaskId
		{
			get
			{
				return this._TaskId;
			}
			set
			{
				if ((this._TaskId != value))
				{
					this.SendPropertyChanging();
					this._TaskId = value;
					this.SendPropertyChanged("TaskId");
				}
			}
		}
		
		/// <summary>
		/// Limited to 255 characters here, while CalendarImport.EventId is NVarChar(MAX). An id
		/// that fits a CalendarImport row can therefore be too long for this column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventId", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string EventId
		{
			get
			{
				return this._EventId;
			}
			set
			{
				if ((this._EventId != value))
				{
					this.SendPropertyChanging();
					this._EventId = value;
					this.SendPropertyChanged("EventId");
				}
			}
		}
		
		/// <summary>
		/// Required here, unlike the nullable ResourceId in CalendarImport, so a link always names
		/// a resource, with 0 as the unset default.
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
					this.SendPropertyChanging();
					this._ResourceId = value;
					this.SendPropertyChanged("ResourceId");
				}
			}
		}
		
		/// <summary>
		/// The lifted != on Nullable&lt;int&gt; treats null and 5 as different and null and null as
		/// equal. Clearing or setting the value therefore raises events only on a real change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CapUsedRecId", DbType="Int")]
		public System.Nullable<int> CapUsedRecId
		{
			get
			{
				return this._CapUsedRecId;
			}
			set
			{
				if ((this._CapUsedRecId != value))
				{
					this.SendPropertyChanging();
					this._CapUsedRecId = value;
					this.SendPropertyChanged("CapUsedRecId");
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

	/// <summary>
	/// One queued calendar entry. The DoCreate, DoUpdate and DoDelete flags say what should happen
	/// to the outside event, and the Is… flags with their optional ids say what kind of source
	/// record it came from. Nothing in this class stops several flags from being set at once.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CalendarImport")]
	public class CalendarImport : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _RecordId;
		
		private string _EventId;
		
		private System.Nullable<int> _ResourceId;
		
		private string _Subject;
		
		private string _Body;
		
		private System.Nullable<System.DateTime> _StartDate;
		
		private System.Nullable<System.DateTime> _EndDate;
		
		private string _Location;
		
		private bool _IsPrivat;
		
		private bool _DoDelete;
		
		private bool _DoCreate;
		
		private bool _DoUpdate;
		
		private System.Nullable<System.DateTime> _AppointmentCreated;
		
		private bool _AllDay;
		
		private bool _IsTask;
		
		private System.Nullable<int> _TaskId;
		
		private bool _IsRepeating;
		
		private bool _IsFennoRel;
		
		private System.Nullable<int> _Priority;
		
		private bool _IsAbsence;
		
		private System.Nullable<int> _AbsenceId;
		
		private bool _IsPipelineActivity;
		
		private System.Nullable<int> _PipelineActivityId;

		public CalendarImport()
		{
		}
		
		/// <summary>
		/// Identity key assigned by the database on insert. It is 0 until the row has been
		/// submitted.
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
				if ((this._RecordId != value))
				{
					this.SendPropertyChanging();
					this._RecordId = value;
					this.SendPropertyChanged("RecordId");
				}
			}
		}
		
		/// <summary>
		/// Required and unbounded in length; an empty string is accepted because the setter only
		/// compares values.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventId", DbType="NVarChar(MAX) NOT NULL", CanBeNull=false)]
		public string EventId
		{
			get
			{
				return this._EventId;
			}
			set
			{
				if ((this._EventId != value))
				{
					this.SendPropertyChanging();
					this._EventId = value;
					this.SendPropertyChanged("EventId");
				}
			}
		}
		
		/// <summary>
		/// Nullable, so a queued entry may name no resource at all, unlike a TaskExternalLink.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceId", DbType="Int")]
		public System.Nullable<int> ResourceId
		{
			get
			{
				return this._ResourceId;
			}
			set
			{
				if ((this._ResourceId != value))
				{
					this.SendPropertyChanging();
					this._ResourceId = value;
					this.SendPropertyChanged("ResourceId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Subject", DbType="NVarChar(MAX)")]
		public string Subject
		{
			get
			{
				return this._Subject;
			}
			set
			{
				if ((this._Subject != value))
				{
					this.SendPropertyChanging();
					this._Subject = value;
					this.SendPropertyChanged("Subject");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Body", DbType="NVarChar(MAX)")]
		public string Body
		{
			get
			{
				return this._Body;
			}
			set
			{
				if ((this._Body != value))
				{
					this.SendPropertyChanging();
					this._Body = value;
					this.SendPropertyChanged("Body");
				}
			}
		}
		
		/// <summary>
		/// Both dates are optional, and nothing here checks that EndDate falls on or after
		/// StartDate.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StartDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> StartDate
		{
			get
			{
				return this._StartDate;
			}
			set
			{
				if ((this._StartDate != value))
				{
					this.SendPropertyChanging();
					this._StartDate = value;
					this.SendPropertyChanged("StartDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EndDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> EndDate
		{
			get
			{
				return this._EndDate;
			}
			set
			{
				if ((this._EndDate != value))
				{
					this.SendPropertyChanging();
					this._EndDate = value;
					this.SendPropertyChanged("EndDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Location", DbType="NVarChar(MAX)")]
		public string Location
		{
			get
			{
				return this._Location;
			}
			set
			{
				if ((this._Location != value))
				{
					this.SendPropertyChanging();
					this._Location = value;
					this.SendPropertyChanged("Location");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsPrivat", DbType="Bit NOT NULL")]
		public bool IsPrivat
		{
			get
			{
				return this._IsPrivat;
			}
			set
			{
				if ((this._IsPrivat != value))
				{
					this.SendPropertyChanging();
					this._IsPrivat = value;
					this.SendPropertyChanged("IsPrivat");
				}
			}
		}
		
		/// <summary>
		/// Bit columns map to non-nullable bools, so a new object starts with every action flag
		/// false until it is set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DoDelete", DbType="Bit NOT NULL")]
		public bool DoDelete
		{
			get
			{
				return this._DoDelete;
			}
			set
			{
				if ((this._DoDelete != value))
				{
					this.SendPropertyChanging();
					this._DoDelete = value;
					this.SendPropertyChanged("DoDelete");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DoCreate", DbType="Bit NOT NULL")]
		public bool DoCreate
		{
			get
			{
				return this._DoCreate;
			}
			set
			{
				if ((this._DoCreate != value))
				{
					this.SendPropertyChanging();
					this._DoCreate = value;
					this.SendPropertyChanged("DoCreate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DoUpdate", DbType="Bit NOT NULL")]
		public bool DoUpdate
		{
			get
			{
				return this._DoUpdate;
			}
			set
			{
				if ((this._DoUpdate != value))
				{
					this.SendPropertyChanging();
					this._DoUpdate = value;
					this.SendPropertyChanged("DoUpdate");
				}
			}
		}
		
		/// <summary>
		/// Nullable timestamp that is never filled in automatically; it stays null unless code
		/// assigns it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AppointmentCreated", DbType="DateTime")]
		public System.Nullable<System.DateTime> AppointmentCreated
		{
			get
			{
				return this._AppointmentCreated;
			}
			set
			{
				if ((this._AppointmentCreated != value))
				{
					this.SendPropertyChanging();
					this._AppointmentCreated = value;
					this.SendPropertyChanged("AppointmentCreated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AllDay", DbType="Bit NOT NULL")]
		public bool AllDay
		{
			get
			{
				return this._AllDay;
			}
			set
			{
				if ((this._AllDay != value))
				{
					this.SendPropertyChanging();
					this._AllDay = value;
					this.SendPropertyChanged("AllDay");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsTask", DbType="Bit NOT NULL")]
		public bool IsTask
		{
			get
			{
				return this._IsTask;
			}
			set
			{
				if ((this._IsTask != value))
				{
					this.SendPropertyChanging();
					this._IsTask = value;
					this.SendPropertyChanged("IsTask");
				}
			}
		}
		
		/// <summary>
		/// Plain optional column with no association to a Task row, and nothing ties it to the
		/// IsTask flag.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskId", DbType="Int")]
		public System.Nullable<int> TaskId
		{
			get
			{
				return this._TaskId;
			}
			set
			{
				if ((this._TaskId != value))
				{
					this.SendPropertyChanging();
					this._TaskId = value;
					this.SendPropertyChanged("TaskId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsRepeating", DbType="Bit NOT NULL")]
		public bool IsRepeating
		{
			get
			{
				return this._IsRepeating;
			}
			set
			{
				if ((this._IsRepeating != value))
				{
					this.SendPropertyChanging();
					this._IsRepeating = value;
					this.SendPropertyChanged("IsRepeating");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsFennoRel", DbType="Bit NOT NULL")]
		public bool IsFennoRel
		{
			get
			{
				return this._IsFennoRel;
			}
			set
			{
				if ((this._IsFennoRel != value))
				{
					this.SendPropertyChanging();
					this._IsFennoRel = value;
					this.SendPropertyChanged("IsFennoRel");
				}
			}
		}
		
		/// <summary>
		/// Optional integer with no range check in the setter.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Priority", DbType="Int")]
		public System.Nullable<int> Priority
		{
			get
			{
				return this._Priority;
			}
			set
			{
				if ((this._Priority != value))
				{
					this.SendPropertyChanging();
					this._Priority = value;
					this.SendPropertyChanged("Priority");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsAbsence", DbType="Bit NOT NULL")]
		public bool IsAbsence
		{
			get
			{
				return this._IsAbsence;
			}
			set
			{
				if ((this._IsAbsence != value))
				{
					this.SendPropertyChanging();
					this._IsAbsence = value;
					this.SendPropertyChanged("IsAbsence");
				}
			}
		}
		
		/// <summary>
		/// Optional, like PipelineActivityId below; each pairs with its bool flag only by
		/// convention, and the setters do not enforce that pairing.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AbsenceId", DbType="Int")]
		public System.Nullable<int> AbsenceId
		{
			get
			{
				return this._AbsenceId;
			}
			set
			{
				if ((this._AbsenceId != value))
				{
					this.SendPropertyChanging();
					this._AbsenceId = value;
					this.SendPropertyChanged("AbsenceId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsPipelineActivity", DbType="Bit NOT NULL")]
		public bool IsPipelineActivity
		{
			get
			{
				return this._IsPipelineActivity;
			}
			set
			{
				if ((this._IsPipelineActivity != value))
				{
					this.SendPropertyChanging();
					this._IsPipelineActivity = value;
					this.SendPropertyChanged("IsPipelineActivity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PipelineActivityId", DbType="Int")]
		public System.Nullable<int> PipelineActivityId
		{
			get
			{
				return this._PipelineActivityId;
			}
			set
			{
				if ((this._PipelineActivityId != value))
				{
					this.SendPropertyChanging();
					this._PipelineActivityId = value;
					this.SendPropertyChanged("PipelineActivityId");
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

	/// <summary>
	/// Row of dbo.TaskRes, exposed under the name TaskRe. It belongs to one Task through TaskId and
	/// owns the CapUsed rows whose RefId equals its TaskResId.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TaskRes")]
	public class TaskRe : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _TaskResId;
		
		private int _TaskId;
		
		private System.Nullable<int> _ResId;
		
		/// <summary>
		/// Collection of child CapUsed rows. Its attach and detach callbacks keep each child's
		/// TaskRe reference in step with membership.
		/// </summary>
		private EntitySet<CapUsed> _CapUseds;
		
		private EntityRef<Task> _Task;

		public TaskRe()
		{
			// Passing attach_CapUseds and detach_CapUseds means an Add or Remove on CapUseds also
			// sets or clears that CapUsed's TaskRe.
			this._CapUseds = new EntitySet<CapUsed>(new Action<CapUsed>(this.attach_CapUseds), new Action<CapUsed>(this.detach_CapUseds));
			this._Task = default(EntityRef<Task>);
		}
		
		/// <summary>
		/// Database identity, read back after insert; before that it is 0. CapUsed.RefId refers to
		/// this value.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskResId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int TaskResId
		{
			get
			{
				return this._TaskResId;
			}
			set
			{
				if ((this._TaskResId != value))
				{
					this.SendPropertyChanging();
					this._TaskResId = value;
					this.SendPropertyChanged("TaskResId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskId", DbType="Int NOT NULL")]
		public int TaskId
		{
			get
			{
				return this._TaskId;
			}
			set
			{
				if ((this._TaskId != value))
				{
					// As with Emp.EmpId, the key cannot change once Task has been loaded or
					// assigned; reassign Task instead.
					if (this._Task.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._TaskId = value;
					this.SendPropertyChanged("TaskId");
				}
			}
		}
		
		/// <summary>
		/// Optional plain column with no association, so any value is accepted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResId", DbType="Int")]
		public System.Nullable<int> ResId
		{
			get
			{
				return this._ResId;
			}
			set
			{
				if ((this._ResId != value))
				{
					this.SendPropertyChanging();
					this._ResId = value;
					this.SendPropertyChanged("ResId");
				}
			}
		}
		
		/// <summary>
		/// One-to-many link matching TaskResId to CapUsed.RefId. The setter replaces the set's
		/// contents through Assign, which fires detach for rows removed and attach for rows added.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="TaskRe_CapUsed", Storage="_CapUseds", ThisKey="TaskResId", OtherKey="RefId")]
		public EntitySet<CapUsed> CapUseds
		{
			get
			{
				return this._CapUseds;
			}
			set
			{
				this._CapUseds.Assign(value);
			}
		}
		
		/// <summary>
		/// TaskRe holds the foreign key: TaskId stores the key of the owning Task.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Task_TaskRe", Storage="_Task", ThisKey="TaskId", OtherKey="TaskId", IsForeignKey=true)]
		public Task Task
		{
			get
			{
				return this._Task.Entity;
			}
			set
			{
				Task previousValue = this._Task.Entity;
				// Also runs when nothing was loaded yet, so a first assignment of null still marks
				// the reference as assigned and resets TaskId to 0.
				if (((previousValue != value) 
							|| (this._Task.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Task.Entity = null;
						// The old Task's collection is updated after this side is cleared, so the
						// old parent stops listing this row.
						previousValue.TaskRes.Remove(this);
					}
					this._Task.Entity = value;
					if ((value != null))
					{
						// Adds this row to the new parent's TaskRes and copies its key. A Task
						// with TaskId 7 sets TaskId to 7 without calling the guarded TaskId
						// setter.
						value.TaskRes.Add(this);
						this._TaskId = value.TaskId;
					}
					else
					{
						this._TaskId = default(int);
					}
					this.SendPropertyChanged("Task");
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
		
		/// <summary>
		/// Runs when a CapUsed is added to CapUseds. It raises changing on this row, then points
		/// the child at this TaskRe so both sides agree.
		/// </summary>
		private void attach_CapUseds(CapUsed entity)
		{
			this.SendPropertyChanging();
			entity.TaskRe = this;
		}
		
		/// <summary>
		/// Runs when a CapUsed leaves the set and clears the child's TaskRe reference, the reverse
		/// of attach_CapUseds.
		/// </summary>
		private void detach_CapUseds(CapUsed entity)
		{
			this.SendPropertyChanging();
			entity.TaskRe = null;
		}
	}
	
	/// <summary>
	/// Row of dbo.Task. It owns the TaskRes rows whose TaskId equals its own.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Task")]
	public class Task : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _TaskId;
		
		private EntitySet<TaskRe> _TaskRes;

		public Task()
		{
			this._TaskRes = new EntitySet<TaskRe>(new Action<TaskRe>(this.attach_TaskRes), new Action<TaskRe>(this.detach_TaskRes));
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int TaskId
		{
			get
			{
				return this._TaskId;
			}
			set
			{
				if ((this._TaskId != value))
				{
					this.SendPropertyChanging();
					this._TaskId = value;
					this.SendPropertyChanged("TaskId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Task_TaskRe", Storage="_TaskRes", ThisKey="TaskId", OtherKey="TaskId")]
		public EntitySet<TaskRe> TaskRes
		{
			get
			{
				return this._TaskRes;
			}
			set
			{
				this._TaskRes.Assign(value);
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
		
		private void attach_TaskRes(TaskRe entity)
		{
			this.SendPropertyChanging();
			entity.Task = this;
		}
		
		private void detach_TaskRes(TaskRe entity)
		{
			this.SendPropertyChanging();
			entity.Task = null;
		}
	}

	/// <summary>
	/// Row of dbo.CapUsed: the hours a resource spends on a task resource line from DayDate on.
	/// It belongs to one TaskRe through RefId.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CapUsed")]
	public class CapUsed : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _RecId;
		
		private System.Nullable<int> _ResId;
		
		private System.Nullable<System.DateTime> _DayDate;
		
		private decimal _HrsUsed;
		
		private int _RefId;
		
		private EntityRef<TaskRe> _TaskRe;

		public CapUsed()
		{
			this._TaskRe = default(EntityRef<TaskRe>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RecId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int RecId
		{
			get
			{
				return this._RecId;
			}
			set
			{
				if ((this._RecId != value))
				{
					this.SendPropertyChanging();
					this._RecId = value;
					this.SendPropertyChanged("RecId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResId", DbType="Int")]
		public System.Nullable<int> ResId
		{
			get
			{
				return this._ResId;
			}
			set
			{
				if ((this._ResId != value))
				{
					this.SendPropertyChanging();
					this._ResId = value;
					this.SendPropertyChanged("ResId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DayDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> DayDate
		{
			get
			{
				return this._DayDate;
			}
			set
			{
				if ((this._DayDate != value))
				{
					this.SendPropertyChanging();
					this._DayDate = value;
					this.SendPropertyChanged("DayDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HrsUsed", DbType="Decimal(18,2) NOT NULL")]
		public decimal HrsUsed
		{
			get
			{
				return this._HrsUsed;
			}
			set
			{
				if ((this._HrsUsed != value))
				{
					this.SendPropertyChanging();
					this._HrsUsed = value;
					this.SendPropertyChanged("HrsUsed");
				}
			}
		}
		
		/// <summary>
		/// The TaskResId of the owning TaskRe; once TaskRe has been loaded or assigned, change the
		/// link through TaskRe instead.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RefId", DbType="Int NOT NULL")]
		public int RefId
		{
			get
			{
				return this._RefId;
			}
			set
			{
				if ((this._RefId != value))
				{
					if (this._TaskRe.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._RefId = value;
					this.SendPropertyChanged("RefId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="TaskRe_CapUsed", Storage="_TaskRe", ThisKey="RefId", OtherKey="TaskResId", IsForeignKey=true)]
		public TaskRe TaskRe
		{
			get
			{
				return this._TaskRe.Entity;
			}
			set
			{
				TaskRe previousValue = this._TaskRe.Entity;
				if (((previousValue != value) 
							|| (this._TaskRe.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._TaskRe.Entity = null;
						previousValue.CapUseds.Remove(this);
					}
					this._TaskRe.Entity = value;
					if ((value != null))
					{
						value.CapUseds.Add(this);
						this._RefId = value.TaskResId;
					}
					else
					{
						this._RefId = default(int);
					}
					this.SendPropertyChanged("TaskRe");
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

	/// <summary>
	/// Links an absence (RessFerie row) of a resource on one day to an event id in an outside
	/// calendar.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AbsenceExternalLink")]
	public class AbsenceExternalLink : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private string _EventId;
		
		private int _RessFerieId;
		
		private int _ResourceId;
		
		private System.DateTime _DayDate;

		public AbsenceExternalLink()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventId", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string EventId
		{
			get
			{
				return this._EventId;
			}
			set
			{
				if ((this._EventId != value))
				{
					this.SendPropertyChanging();
					this._EventId = value;
					this.SendPropertyChanged("EventId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessFerieId", DbType="Int NOT NULL")]
		public int RessFerieId
		{
			get
			{
				return this._RessFerieId;
			}
			set
			{
				if ((this._RessFerieId != value))
				{
					this.SendPropertyChanging();
					this._RessFerieId = value;
					this.SendPropertyChanged("RessFerieId");
				}
			}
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
					this.SendPropertyChanging();
					this._ResourceId = value;
					this.SendPropertyChanged("ResourceId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DayDate", DbType="DateTime NOT NULL")]
		public System.DateTime DayDate
		{
			get
			{
				return this._DayDate;
			}
			set
			{
				if ((this._DayDate != value))
				{
					this.SendPropertyChanging();
					this._DayDate = value;
					this.SendPropertyChanged("DayDate");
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

	/// <summary>
	/// Links a resource activity of a resource to an event id in an outside calendar.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ResourceActivityExternalLink")]
	public class ResourceActivityExternalLink : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private string _EventId;
		
		private int _RessourceActivityId;
		
		private int _ResourceId;

		public ResourceActivityExternalLink()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventId", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string EventId
		{
			get
			{
				return this._EventId;
			}
			set
			{
				if ((this._EventId != value))
				{
					this.SendPropertyChanging();
					this._EventId = value;
					this.SendPropertyChanged("EventId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessourceActivityId", DbType="Int NOT NULL")]
		public int RessourceActivityId
		{
			get
			{
				return this._RessourceActivityId;
			}
			set
			{
				if ((this._RessourceActivityId != value))
				{
					this.SendPropertyChanging();
					this._RessourceActivityId = value;
					this.SendPropertyChanged("RessourceActivityId");
				}
			}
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
					this.SendPropertyChanging();
					this._ResourceId = value;
					this.SendPropertyChanged("ResourceId");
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
}
#pragma warning restore 1591
