/*
 * Extends the notifying base model with an integer Index and a string Value. Each setter raises a
 * change event named after its property, and the constructor relies entirely on base
 * initialisation.
 */
using System;

namespace EvKit.SensorInfrastructure.Models
{
  public class ItemData : Base
  {
        private Int32 _index;
        private String _value;
  
        public Int32 Index
        {
          get { return _index; }
          set {  _index = value; NotifyPropertyChanged("Index"); }
        }

        public String Value
        {
           get { return _value; }
           set { _value = value; NotifyPropertyChanged("Value"); }
        }   
    
    public ItemData()
    {

    }
    
    
    
  }
}
