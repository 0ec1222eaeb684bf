namespace MiviTra.Utility
{
  using System;
  using System.Resources;

  /// <summary>
  /// Exception whose message is taken from the resources by its reason code.
  /// </summary>
  internal class UtilException : Exception
  {
    internal const string RevisionString = "$Revision:   1.15.6.0  $";  

    /// <summary>
    /// The reason for this exception.
    /// </summary>
    UtilExceptionReason reasonCode;

    /// <summary>
    /// Constructor based on a reason.
    /// </summary>
    /// <param name="reason">[in] The reason code returned from the exception.</param>
    internal UtilException ( UtilExceptionReason reason ) : base(LookupMessage(reason))
    {
      reasonCode = reason;
    }

    /// <summary>
    /// Constructor based on Exception.
    /// </summary>
    /// <param name="reason">[in] The reason code returned from the exception.</param>
    /// <param name="ex">[in] The exception to wrap.</param>
    internal UtilException ( UtilExceptionReason reason, Exception ex ) : base(LookupMessage(reason), ex)
    {
      reasonCode = reason;
    }  

    /// <summary>
    /// Constructor based on a reason and a text to insert.
    /// </summary>
    /// <param name="reason">[in] The reason code returned from the exception.</param>
    /// <param name="message">[in] The text to insert into the message</param>
    internal UtilException ( UtilExceptionReason reason, string message ) : base(LookupMessage(reason,message))
    {
      reasonCode = reason;
    }
    
    internal UtilExceptionReason Reason
    {
      get {  return reasonCode;  }
    }
    
    /// <summary>
    /// Overload to add inserts
    /// </summary>
    /// <param name="reason">top level reason</param>
    /// <param name="text">string to insert into reason</param>
    /// <returns>string with the output text</returns>
    static string LookupMessage ( UtilExceptionReason reason, string text ) 
    {
      // The resource text must contain a {0} placeholder to take the inserted text. A missing
      // resource comes back as null, and Format then throws ArgumentNullException.
      return string.Format (LookupMessage(reason), text);
    }
    
    /// <summary>
    /// Returns the message associated with the reason
    /// </summary>
    /// <param name="reason">top level reason</param>
    /// <returns>string with the output text</returns>
    internal static string LookupMessage ( UtilExceptionReason reason ) 
    {
      // get the name of the value
      string name = reason.ToString();
        
      // get the string from the resource manager
      string returnValue = resourceManager.GetString(name);
      
      // Returns null when the resource holds no entry named after the reason, for example when a
      // reason has no string of its own.
      return returnValue;
    }

    /// <summary>
    /// Resource lookup uses the reason's enum member name as the key, so renaming an enum member
    /// breaks its message unless the resource entry is renamed too.
    /// </summary>
    private static ResourceManager resourceManager = new ResourceManager("JalroNia.Utility.UtilityStrings", typeof(UtilException).Assembly);
  }

  internal abstract class UtilityBase
  {
    internal const string RevisionString = "$Revision:   1.4.7.0  $";

    internal UtilityBase()
    {
    }
  }
}
