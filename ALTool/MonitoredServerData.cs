/*
 * Wraps one monitored server's state from the service as display text for WPF binding. Init copies
 * the raw enum and error values and then raises change notifications. The getters turn those
 * values into readable strings and a single combined State on each read. Init can be called again
 * on the same instance to refresh it, so bound views update in place.
 */
using System;
using System.ComponentModel;
using ALTool.ALService;
using ALTool.Properties;

namespace ALTool
{
	internal class MonitoredServerData : INotifyPropertyChanged
	{
		private ConnectionStates connectionState;
		private string connectionStateError;
		private string auditStateError;
		private AuditStates auditState;
		private ManagedObjectTypes type;
		private PropertyChangedEventHandler propertyChanged;

		private readonly object csLock = new object();

		public MonitoredServerData(MonitoredServerState ms)
		{
			Init(ms);
		}

		public void Init(MonitoredServerState ms)
		{
			Name = ms.Name;
			Domain = ms.Domain;
			connectionState = ms.ConnectionState;
			// An empty error text becomes "Error", and leading or trailing CR and LF are trimmed,
			// so the ConnectionState column shows a single non-empty line.
			connectionStateError = String.IsNullOrEmpty(ms.ConnectionStateError) ? "Error" : ms.ConnectionStateError.Trim('\r', '\n');
			auditState = ms.AuditState;
			type = ms.Type;
			auditStateError = ms.AuditStateError;
			// Notifications are raised only after every field is assigned, so each handler reads a
			// consistent snapshot of the state.
			RaiseOnPropertyChanged("ConnectionState");
			RaiseOnPropertyChanged("AuditState");
			RaiseOnPropertyChanged("State");
			RaiseOnPropertyChanged("AuditStateError");
			RaiseOnPropertyChanged("Type");
			RaiseOnPropertyChanged("Name");
			RaiseOnPropertyChanged("Domain");
		}

		public String Name { get; private set; }

		public String Domain { get; private set; }

		public String ConnectionState
		{
			get
			{
				switch(connectionState)
				{
					case ConnectionStates.ReadingLog:
						return "Reading log";
					case ConnectionStates.Error:
						return connectionStateError;
					default:
						return connectionState.ToString();
				}
			}
		}

		public CommonState State
		{
			get
			{
				// Ok needs both audit enabled and connection Ok. A connection Error wins over any
				// audit state, and every other mix (for example connection Ok with audit Disabled)
				// is a Warning.
				if(auditState == AuditStates.Enabled && connectionState == ConnectionStates.Ok)
					return CommonState.Ok;
				else if(connectionState == ConnectionStates.Error)
					return CommonState.Error;
				else
					return CommonState.Warning;
			}
		}

		public String AuditState
		{
			get
			{
				switch(auditState)
				{
					case AuditStates.ILDisabled:
						return Resources.ILDisabled;
					case AuditStates.Disabled:
						return Resources.AuditDisabled;
					case AuditStates.Error:
						return auditStateError;
					default:
						// This falls back to "Unknown" when the enum's name is an empty string.
						return auditState.ToString() != String.Empty ? auditState.ToString() : "Unknown";
				}
			}
		}

        public String Type
        {
            get
            {
                switch(type)
                {
                    case ManagedObjectTypes.AllDomainControllers:
                        return "Domain/All DCs";
                    case ManagedObjectTypes.PDCOnly:
                        return "Domain/PDC Only";
                    default:
                        return type.ToString();
                }
            }
        }

		#region Нотифицирующие штуки
		/// <summary>
		/// Adding and removing handlers take the same lock as raising them, so the handler list
		/// cannot change while it is being invoked.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				lock(csLock)
					propertyChanged += value;
			}
			remove
			{
				lock(csLock)
					propertyChanged -= value;
			}
		}

		/// <summary>
		/// Handlers run while csLock is held, so a handler that waits on another thread which is
		/// subscribing to this object can deadlock.
		/// </summary>
		public void RaiseOnPropertyChanged(String property)
		{
			lock(csLock)
			{
				if(propertyChanged != null)
				{
					propertyChanged(this, new PropertyChangedEventArgs(property));
				}
			}
		}
		#endregion
	}
}
