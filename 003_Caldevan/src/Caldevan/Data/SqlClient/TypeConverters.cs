using System;
using System.Security;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient {
    /// <summary>
    /// Type converter for the retry mode values.
    /// </summary>
    internal sealed class EncryptConverter : EnumTypeConverter {
        /// <summary>
        /// The constructor is public, so the framework can create an instance. The
        /// conversion itself comes from EnumTypeConverter.
        /// </summary>
        public EncryptConverter() : base(typeof(PsqlRetryMode)) { }
    }
    /// <summary>
    /// Type converter for the log level values.
    /// </summary>
    internal sealed class EncryptionConverter : EnumTypeConverter {
        /// <summary>
        /// Each converter here only passes its enum type to EnumTypeConverter, which does the
        /// conversion.
        /// </summary>
        public EncryptionConverter() : base(typeof(PsqlLogLevel)) { }
    }
    /// <summary>
    /// Type converter for the special value modes.
    /// </summary>
    internal sealed class PvTranslateConverter : EnumTypeConverter {
        public PvTranslateConverter() : base(typeof(SpecialValueMode)) { }
    }
    /// <summary>
    /// Type converter for the date format kinds.
    /// </summary>
    internal sealed class TimestampConverter : EnumTypeConverter {
        public TimestampConverter() : base(typeof(DateFormatKind)) { }
    }
    /// <summary>
    /// Type converter for the time kinds.
    /// </summary>
    internal sealed class TimeTypeConverter : EnumTypeConverter {
        public TimeTypeConverter() : base(typeof(TimeKind)) { }
    }

    /// <summary>
    /// Pairs a user id with a password held as a SecureString; storing and handling both is left to
    /// CommonCredential.
    /// </summary>
    public sealed class PsqlCredential : CommonCredential {
        /// <summary>
        /// Creates a new Credential object.
        /// </summary>
        public PsqlCredential(string userId, SecureString password) : base(userId, password) {
        }
    }
}
