/*
 * Bindable model of one sensor's description: the Sad, Style, AddressSize and AddressOrder strings
 * plus its register list. Every setter raises a change notification through
 * Base.NotifyPropertyChanged. Registers is created on first read, so reading it never returns
 * null. RegistersCount starts at -1, so until a count is assigned it reports the live size of
 * Registers.
 */
using EvKit.SensorInfrastructure.Models;
using System.Collections.ObjectModel;

namespace EvKit.SensorInfrastructure.Models
{
    public class SensorDetails : Base
    {
        private string _sad;
        private string _style;
        private string _addressSize;
        private string _addressOrder;
        private ObservableCollection<SensorParameter> _registers;
        private int _registersCount;

        public SensorDetails()
        {
            RegistersCount = -1;
        }

        public string Sad
        {
            get
            {
                return _sad;
            }
            set
            {
                _sad = value;
                NotifyPropertyChanged("Sad");
            }
        }

        public string Style
        {
            get
            {
                return _style;
            }
            set
            {
                _style = value;
                NotifyPropertyChanged("Style");
            }
        }

        public string AddressSize
        {
            get
            {
                return _addressSize;
            }
            set
            {
                _addressSize = value;
                NotifyPropertyChanged("AddressSize");
            }
        }

        public string AddressOrder
        {
            get
            {
                return _addressOrder;
            }
            set
            {
                _addressOrder = value;
                NotifyPropertyChanged("AddressOrder");
            }
        }

        public ObservableCollection<SensorParameter> Registers
        {
            get
            {
                if (_registers == null)
                    _registers = new ObservableCollection<SensorParameter>();

                return _registers;
            }
            set
            {
                // Assigning the same instance raises no notification. Assigning null stores null
                // and notifies, and the next get silently replaces it with a new empty collection.
                if (_registers != value)
                {
                    _registers = value;
                    NotifyPropertyChanged("Registers");
                }
            }
        }
        public int RegistersCount
        {
            get
            {
                // The fallback count is read from Registers on each get, without notification.
                // Setting a negative value re-enables the fallback.
                if (_registersCount < 0)
                    return Registers.Count;
                return _registersCount;
            }
            set
            {
                // Notifies on every assignment, even an unchanged value. Once a non-negative count
                // such as 5 is set, it is reported regardless of how many registers the collection
                // holds.
                _registersCount = value;
                NotifyPropertyChanged("RegistersCount");
            }
        }
    }
}
