/*
 * Mirrors a column mapping collection held by another object, reached only through reflection,
 * while keeping a local list of DbBulkCopyColumnMapping wrappers in step with it. Each member
 * looks up the matching public method on the wrapped object's runtime type the first time it is
 * called, caches the MethodInfo in a field, and invokes it through InvokeHelper. Calls that change
 * the collection change both the local list and the wrapped collection, so positions must stay
 * aligned for the indexer to pair them. Count and Capacity come from the wrapped object alone,
 * while enumeration and CopyTo read only the local list.
 */
namespace Caldevan.Data.Common
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Reflection;

  public class DbBulkCopyColumnMappingCollection : ICollection
  {
    /// <summary>
    /// Local wrappers, kept at the same positions as the items in the wrapped collection;
    /// enumeration, CopyTo and SyncRoot use this list.
    /// </summary>
    private List<DbBulkCopyColumnMapping> collection;
    /// <summary>
    /// Cached method lookups, each filled on first use by GetMethodInfo and reused for the life of
    /// this instance.
    /// </summary>
    private MethodInfo getItemInfo;
    private MethodInfo getCapacityInfo;
    private MethodInfo setCapacityInfo;
    private MethodInfo getCountInfo;
    /// <summary>
    /// Each of the five Add overloads caches its own lookup because each resolves a different Add
    /// signature on the wrapped type.
    /// </summary>
    private MethodInfo addInfo1;
    private MethodInfo addInfo2;
    private MethodInfo addInfo3;
    private MethodInfo addInfo4;
    private MethodInfo addInfo5;
    private MethodInfo clearInfo;
    private MethodInfo containsInfo;
    private MethodInfo indexOfInfo;
    private MethodInfo insertInfo;
    private MethodInfo removeInfo;
    private MethodInfo removeAtInfo;
    /// <summary>
    /// The wrapped collection and its runtime type; GetMethodInfo searches that type for every
    /// method this class invokes.
    /// </summary>
    private object internalValue;
    private Type type;

    internal DbBulkCopyColumnMappingCollection(object value)
    {
      internalValue = value;
      if (internalValue != null)
        type = internalValue.GetType();
      this.collection = new List<DbBulkCopyColumnMapping>();
    }

    public DbBulkCopyColumnMapping this[int index]
    {
      get 
        { 
          DbBulkCopyColumnMapping item = collection[index];
          
          // With a wrapped collection present, the local item is rebound to the wrapped item at
          // the same index, so index 2 returns the local wrapper at 2, now holding the wrapped
          // object at 2.
          if (internalValue != null)
          {
            if (this.getItemInfo == null)
              this.getItemInfo = this.GetMethodInfo("get_Item", new Type[]{typeof(int)});
             
            item.Internal = this.InvokeHelper(this.getItemInfo,new object[]{index});
          }           
          return item;
        }
    }

    public int Capacity
    {
      get 
        { 
          if (this.getCapacityInfo == null)
            this.getCapacityInfo = this.GetMethodInfo("get_Capacity",new Type[]{});
            
          return (int) this.InvokeHelper(this.getCapacityInfo,new object[]{});
        }
      set 
        { 
          if (this.setCapacityInfo == null)
            this.setCapacityInfo = this.GetMethodInfo("set_Capacity",new Type[]{typeof(int)});
             
          this.InvokeHelper(this.setCapacityInfo,new object[]{value}); 
        }
    }

    public int Count
    {
      get 
        { 
          if (this.getCountInfo == null)
            this.getCountInfo = this.GetMethodInfo("get_Count",new Type[]{});
            
          // Counted from the wrapped collection, not the local list.
          return (int)this.InvokeHelper(this.getCountInfo,new object[]{});
        } 
    }

    public DbBulkCopyColumnMapping Add(DbBulkCopyColumnMapping bulkCopyColumnMapping)
    {
      // A mapping without an internal object gets one built against the wrapped collection before
      // it is passed to the wrapped Add.
      if (bulkCopyColumnMapping.Internal == null)
        bulkCopyColumnMapping.CreateInternal(this.Internal);
        
      Type type = null;        
      if (bulkCopyColumnMapping.Internal != null)
        type = bulkCopyColumnMapping.Internal.GetType();
         
      // The lookup uses the first mapping's internal type and is then reused, so later mappings go
      // to that same Add method.
      if (this.addInfo1 == null && type != null)
        this.addInfo1 = this.GetMethodInfo("Add",new Type[]{type});
      
      this.collection.Add(bulkCopyColumnMapping);
      
      // If no internal object could be made, the mapping is stored only locally.
      if(this.addInfo1 != null)  
        this.InvokeHelper(this.addInfo1,new object[]{bulkCopyColumnMapping.Internal});
          
      return bulkCopyColumnMapping;
    }
    
    public DbBulkCopyColumnMapping Add(string sourceColumn, string destinationColumn)
    {
      if (this.addInfo2 == null)
        this.addInfo2 = this.GetMethodInfo("Add",new Type[]{typeof(string), typeof(string)});
        
      // The wrapped Add builds the mapping itself, and its return value becomes the Internal of a
      // new local wrapper.
      DbBulkCopyColumnMapping item = new DbBulkCopyColumnMapping(this.InvokeHelper(this.addInfo2,new object[]{sourceColumn, destinationColumn}));

      this.collection.Add(item);  
      
      return item;
    }
    
    public DbBulkCopyColumnMapping Add(int sourceColumnIndex, string destinationColumn)
    {
      if (this.addInfo3 == null)
        this.addInfo3 = this.GetMethodInfo("Add",new Type[]{typeof(int), typeof(string)});

      DbBulkCopyColumnMapping item = new DbBulkCopyColumnMapping(this.InvokeHelper(this.addInfo3,new object[]{sourceColumnIndex, destinationColumn}));

      this.collection.Add(item);  
      
      return item;
    }
    
    public DbBulkCopyColumnMapping Add(string sourceColumn, int destinationColumnIndex)
    {
      if (this.addInfo4 == null)
        this.addInfo4 = this.GetMethodInfo("Add",new Type[]{typeof(string), typeof(int)});

      DbBulkCopyColumnMapping item = new DbBulkCopyColumnMapping(this.InvokeHelper(this.addInfo4,new object[]{sourceColumn, destinationColumnIndex}));
      
      this.collection.Add(item);  
      
      return item;
    }
    
    public DbBulkCopyColumnMapping Add(int sourceColumnIndex, int destinationColumnIndex)
    {
      if (this.addInfo5 == null)
        this.addInfo5 = this.GetMethodInfo("Add",new Type[]{typeof(int), typeof(int)});

      DbBulkCopyColumnMapping item = new DbBulkCopyColumnMapping(this.InvokeHelper(this.addInfo5,new object[]{sourceColumnIndex, destinationColumnIndex}));
      
      this.collection.Add(item);  
      
      return item;
    }
    
    public void Clear()
    {
      if (this.clearInfo == null)
        this.clearInfo = this.GetMethodInfo("Clear", new Type[]{});

      // Both sides are emptied so indexes stay matched.
      this.collection.Clear();
            
      this.InvokeHelper(this.clearInfo, new object[]{});
    }

    public bool Contains(DbBulkCopyColumnMapping value)
    {
      // A mapping with an internal object is checked against the wrapped collection; any other
      // falls back to the local list.
      if (value.Internal != null)
      {
        if (this.containsInfo == null)
          this.containsInfo = this.GetMethodInfo("Contains", new Type[]{value.Internal.GetType()});
          
        return (bool)this.InvokeHelper(this.containsInfo, new object[]{value.Internal});
      }       
         
      return this.collection.Contains(value);
    }

    public void CopyTo(DbBulkCopyColumnMapping[] array, int index)
    {
      this.collection.CopyTo(array, index);
    }

    public int IndexOf(DbBulkCopyColumnMapping value)
    {
      // Same split as Contains: the wrapped collection answers when an internal object exists.
      if (value.Internal != null)
      {
        if (this.indexOfInfo == null)
          this.indexOfInfo = this.GetMethodInfo("IndexOf", new Type[]{value.Internal.GetType()});
          
        return (int)this.InvokeHelper(this.indexOfInfo, new object[]{value.Internal});
      }
         
      return this.collection.IndexOf(value);
    }

    public void Insert(int index, DbBulkCopyColumnMapping value)
    {
      if (value.Internal == null)
        value.CreateInternal(this.Internal);
        
      Type type = null;        
      if (value.Internal != null)
        type = value.Internal.GetType();
         
      // As with Add, the Insert lookup is fixed by the first internal type seen.
      if (this.insertInfo == null && type != null)
        this.insertInfo = this.GetMethodInfo("Insert",new Type[]{typeof(int),type});
      
      this.collection.Insert(index, value);
      
      if(this.insertInfo != null)
        this.InvokeHelper(this.insertInfo, new object[]{index, value.Internal});
      
    }
    
    public void Remove(DbBulkCopyColumnMapping value)
    {
      // The wrapped copy is removed first, then the local one, keeping both sides aligned.
      if (value.Internal != null)
      {
        if (this.removeInfo == null)
          this.removeInfo = this.GetMethodInfo("Remove",new Type[]{value.Internal.GetType()});
          
        this.InvokeHelper(this.removeInfo,new object[]{value.Internal});   
      }
      
      this.collection.Remove(value);
    }

    public void RemoveAt(int index)
    {
      if (this.removeAtInfo == null)
        this.removeAtInfo = this.GetMethodInfo("RemoveAt",new Type[]{typeof(int)});

      // The same index is removed from both lists, which matches the same item only if they were
      // aligned beforehand.
      this.collection.RemoveAt(index);
      this.InvokeHelper(this.removeAtInfo,new object[]{index});
    }

    public object Internal
    {
      get { return this.internalValue;  }
      set { this.internalValue = value; }
    }

    public MethodInfo GetMethodInfo(string name, params Type[] types)
    {
      MethodInfo methodInfo = null;
      
      // An empty types array, as passed by the parameterless getters and Clear, looks the method
      // up by name alone.
      if (types.Length > 0)
        methodInfo = this.type.GetMethod(name, types);
      else
        methodInfo = this.type.GetMethod(name);
        
      // A missing method throws the exception built by DCEM.MethodNotSupported, naming the type
      // and the method.
      if (methodInfo == null)
        throw DCEM.MethodNotSupported(this.type.ToString(), name);
        
      return methodInfo;
    }
 
    public object InvokeHelper(MethodInfo method, params object[] args)
    {
      try
      {
        // Static methods are invoked without a target; all others run against the wrapped object.
        if (method.IsStatic)
          return method.Invoke(null, args);
        return  method.Invoke(this.internalValue, args);
      }    
      catch (TargetInvocationException e)
      {
        // Rethrows the exception raised inside the invoked method instead of the reflection
        // wrapper around it.
        throw e.InnerException;
      }
    }

    void ICollection.CopyTo(System.Array array, int index)
    {
      // The cast throws InvalidCastException unless the array is a DbBulkCopyColumnMapping array.
      this.CopyTo((DbBulkCopyColumnMapping[]) array, index);
    }
    
    int ICollection.Count
    {
      get { return this.Count; }
    }
    
    bool ICollection.IsSynchronized
    {
      get { return false; }
    }
    
    object ICollection.SyncRoot
    {
      get { return this.collection; }
    }

    /// <summary>
    /// Enumerates the local wrappers, whose Internal values are not rebound as the indexer does.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return (IEnumerator) this.collection.GetEnumerator();
    }
  }
}
