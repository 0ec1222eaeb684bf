using System;

// DataCommon ReflectionHelper Class Implementation

#region Using Directives

using System.Collections.Generic;
using System.Reflection;

#endregion Using Directives

namespace Caldevan.Data.Common
{
    #region ReflectionHelper

    /// <summary>
    /// This class is used to make reflection porter calls easier at the expense of performance
    /// </summary>
    internal class ReflectionHelper
    {
        #region Fields

        private Object m_target;
        private Dictionary<String, MethodInfo> m_methods;

        #endregion Fields

        #region Properties

        public Object Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public Type TargetType
        {
            get { return (m_target == null) ? null : m_target.GetType(); }
        }

        public String TargetNamespace
        {
            get { return TargetType.Namespace; }
        }

        #endregion Properties

        #region Non-Public Members

        private void ProbeTarget()
        {
            // Only public methods are found, since GetMethods is called with no binding flags.
            MethodInfo[] methods = TargetType.GetMethods();
            m_methods = new Dictionary<String, MethodInfo>(methods.Length);

            foreach (MethodInfo method in methods)
            {
                // Keyed by name alone, so for overloads the last one returned wins and the others
                // cannot be reached.
                m_methods[method.Name] = method;
            }
        }

        #endregion Non-Public Members

        #region Public Members

        /// <summary>
        /// The target must not be null: the probe reads its type at construction, and a later
        /// change to Target does not refresh the method table.
        /// </summary>
        public ReflectionHelper(Object target)
        {
            m_target = target;
            ProbeTarget();
        }

        /// <summary>
        /// Invoke a method on the target by name
        /// </summary>
        /// <param name="name">Name of the method to be invoked</param>
        /// <param name="args">Argument set for target method</param>
        public Object Invoke(String name, params Object[] args)
        {
            try
            {
                // An unknown name throws KeyNotFoundException; arguments must fit the single
                // stored overload.
                return m_methods[name].Invoke(Target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the exception raised inside the called method so callers see it, not
                // the reflection wrapper; its original stack trace is lost.
                throw e.InnerException;
            }
        }

        #endregion Public Members
    }

    #endregion ReflectionHelper
}
