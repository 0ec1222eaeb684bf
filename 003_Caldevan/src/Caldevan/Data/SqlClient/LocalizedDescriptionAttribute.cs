/*
 * Turns a resource key into localized description text: the key passed to the constructor is
 * looked up through MessageLookup on the first read of Description, and the result replaces the
 * stored text.
 */
using System;
using System.ComponentModel;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Provides a description for the property, event, or extender.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.All)]
    internal sealed class LocalizedDescriptionAttribute : System.ComponentModel.DescriptionAttribute {
        private bool _ResDLL;
        public LocalizedDescriptionAttribute(string name) : base(name) {}
        override public string Description 
        {
            get {
                // The flag makes the lookup run once; later reads return the already translated
                // text instead of translating it again.
                if (!_ResDLL) {
                    _ResDLL = true;
                    DescriptionValue = MessageLookup.GetLocalizedString(base.Description);
                }
                return base.Description;
            }
        }
    }
}
