using System;

namespace MiviTra.Common {
    /// <summary>
    /// Subclasses supply Clone and ReAthenticationInfoDefined. CurrentUserAffinityTimeout and Lru
    /// are plain stored values with no validation.
    /// </summary>
    internal abstract class CommonReAuthenticationInfo : ICloneable {
        private int m_currentUserAffinityTimeout;
        private long m_lru;

        internal abstract bool ReAthenticationInfoDefined { get; }

        /// <summary>
        /// used as part of identifying re-authentication pool
        /// </summary>
        internal int CurrentUserAffinityTimeout {
            get {
                return m_currentUserAffinityTimeout;
            }
            set {
                m_currentUserAffinityTimeout = value;
            }
        }

        /// <summary>
        /// used for determining when the re-authentication sessions in the 
        /// connection pool were used last
        /// </summary>
        internal long Lru {
            get {
                return m_lru;
            }
            set {
                m_lru = value;
            }
        }

        protected CommonReAuthenticationInfo() {}

        public abstract Object Clone();
    }
}
