/*
 * Holds a user id and a read-only SecureString password, and rejects bad values before storing
 * them.
 */
using System.Security;

namespace Core.Common
{
    public abstract class CommonCredential
    {
        private SecureString securePassword;
        private string userId;

        public System.Security.SecureString Password
        {
            get { return this.securePassword; }
        }

        public string UserId
        {
            get { return this.userId; }
        }

        public CommonCredential(string userId, System.Security.SecureString password)
        {
            // ValidateInputs is virtual and runs from this constructor, so a derived override
            // executes before the derived class's own constructor body.
            ValidateInputs(userId, password);

            this.userId = userId;
            this.securePassword = password;
        }

        protected virtual void ValidateInputs(string userId, System.Security.SecureString password)
        {
            // A user id that is null, empty or only whitespace is rejected.
            if (string.IsNullOrEmpty(userId) || CommonHelpers.IsNullOrWhitespace(userId))
            {
                throw CommonHelper.NewArgumentNullException("user id");
            }

            if (password == null)
            {
                throw CommonHelper.NewArgumentNullException("password");
            }

            // A password that is still writable is rejected, so only a SecureString already made
            // read-only is ever stored.
            if(!password.IsReadOnly())
            {
                throw CommonHelper.MustBeReadOnly("password");
            }
        }
    }
}
