/*
 * Provides shared descriptive fields for sensor model objects and reports every property
 * assignment through INotifyPropertyChanged. Each setter stores the new value, then calls
 * NotifyPropertyChanged with its own property name. Events are raised even when the assigned value
 * equals the old one.
 */
using System;
using System.ComponentModel;


namespace EvKit.SensorInfrastructure.Models
{
  public class Base :INotifyPropertyChanged
  {
    #region Properties

    DateTime _created;
    DateTime _updated;
    String _name;
    String _doc;
    String _type;
    String _value_type;
    Guid _id;
    String _fBitPos;
    String _style;
    /// <summary>
    /// Created and Updated get the same local time source and Id gets a fresh Guid. These
    /// assignments go through the setters, but no handler can be attached yet, so nobody is
    /// notified.
    /// </summary>
    public Base()
    {
      Created = DateTime.Now;
      Updated = DateTime.Now;
      Id      = Guid.NewGuid();
    }

    public DateTime Created
    {
      get { return _created; }
      set { _created = value; NotifyPropertyChanged("Created"); }
    }

    public DateTime Updated
    {
      get { return _updated; }
      set { _updated = value; NotifyPropertyChanged("Updated"); }
    }
    
    public String Name
    {
      get { return _name; }
      set { _name = value; NotifyPropertyChanged("Name"); }
    }

    public String FBitPos
    {
      get { return _fBitPos; }
      set { _fBitPos = value; NotifyPropertyChanged("FBitPos"); }
    }

    public String Doc
    {
      get { return _doc; }
      set { _doc = value; NotifyPropertyChanged("Doc"); }
    }

    public String Type
    {
      get { return _type; }
      set { _type = value; NotifyPropertyChanged("Type"); }
    }

    public String ValueType
    {
      get { return _value_type; }
      set { _value_type = value; NotifyPropertyChanged("ValueType"); }
    }

    public Guid Id
    {
      get { return _id; }
      set { _id = value; NotifyPropertyChanged("Id"); }
    }

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;
    
    protected void NotifyPropertyChanged(String propertyName)
    {
      // The null-conditional call skips raising when no handler is subscribed. Listeners identify
      // the change only by this string, so callers must pass the exact property name.
      PropertyChanged?.Invoke( this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
