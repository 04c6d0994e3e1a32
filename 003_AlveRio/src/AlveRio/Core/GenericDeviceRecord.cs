/*
 * Holds one device's serial number, business unit and portal lookup results as a bindable object.
 * The four portal-related setters raise PropertyChanged under their own property name so bound
 * views refresh.
 */
using Microsoft.Identity.Client;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlveRio.Core
{
    public class GenericDeviceRecord : INotifyPropertyChanged
    {
        private bool _isDeviceInfoFetchedFromPortal;
        public bool IsDeviceInfoFetchedFromPortal
        {
            get { return _isDeviceInfoFetchedFromPortal; }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                _isDeviceInfoFetchedFromPortal = value;
                OnPropertyChanged();
            }
        }

        private bool _isDeviceOnPortal;
        public bool IsDeviceOnPortal
        {
            get { return _isDeviceOnPortal; }
            set
            {
                _isDeviceOnPortal = value;
                OnPropertyChanged();
            }
        }

        private string _assignedOperatorName;
        public string AssignedOperatorName
        {
            get { return _assignedOperatorName; }
            set
            {
                _assignedOperatorName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These auto-properties raise no change notification, so bound views won't see later
        /// changes to them.
        /// </summary>
        public string SerialNumber { get; set; }
        public string BusinessUnit { get; set; }

        private string _deviceStatusOnPortal;

        public string DeviceStatusOnPortal
        {
            get { return _deviceStatusOnPortal; }
            set
            {
                _deviceStatusOnPortal = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyname with the caller's name, e.g. "IsDeviceOnPortal" when
        /// called from that setter.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyname = null)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
