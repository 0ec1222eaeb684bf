using System;
using System.Data.Common;

namespace Caldevan.Data.Common {
    /// <summary>
    /// Provides an interface to delegate event notifications to.
    /// </summary>
    public interface IDbEventCallBack {
        /// <summary>
        /// Event callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs"><see cref="EventArgs"/></param>
        void CallBack(Object sender, EventArgs eventArgs);
    }
}
