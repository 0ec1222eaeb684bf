/*
 * Holds an object to be reached through reflection and exposes it with its runtime type, which is
 * null when no object is held. The constructor stores the value before calling Initialize, so
 * Initialize can see it.
 */
namespace Caldevan.Data.Common
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;

  internal partial class ReflectedObject
  {
    private object internalValue;
    private Dictionary<string, MethodInfo> methods;
    
    public object Internal
    {
      get {  return this.internalValue;  }
      set {  this.internalValue = value;  }
    }
    
    public Type InternalType
    {
      get 
        { 
          if (this.internalValue != null)
            return this.internalValue.GetType(); 
          
          return null;
        }
    }
                     
    public ReflectedObject(object value) 
    {
      this.internalValue = value;
      this.Initialize();    
    }
  }
}
