/*
 * Keeps a numeric and a text setting; each setter first calls session.a with code 101 or 109 and
 * the value, and stores the value only if that call returns.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    internal class SessionState
    {
        private ServerSession session;
        private int numericSetting;
        private int reservedValue1;
        private string textSetting;
        private string textSettingSnapshot;
        private int reservedValue2;
        private int reservedValue3;
        private int reservedValue4;
        private int reservedValue5;

        public virtual int NumericSetting { get { return numericSetting; } set { session.a((short) 101, (int) value); numericSetting = value; } }

        /// <summary>
        /// Reading the snapshot copies the current text setting into it, so at each read it equals
        /// TextSetting.
        /// </summary>
        public virtual string TextSettingSnapshot { get { textSettingSnapshot = textSetting; return textSettingSnapshot; } }
        public virtual string TextSetting { get { return textSetting; } set { session.a((short) 109, (string) value); textSetting = value; } }

        public SessionState(ServerSession w)
        {
            session = w;
        }
    }
}
