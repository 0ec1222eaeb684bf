/*
 * Keeps a local copy of session attribute values and pushes each change to the owning session
 * before caching it. Mode and Name are write-through: each setter calls the session first and then
 * stores the value, so their getters return the last value that was passed in.
 */
namespace Caldevan.Data.SqlClient.Connector
{
    #region using
    #endregion

    /// <summary>
    /// Holds session attributes and forwards changes to the session.
    /// </summary>
    internal partial class AttributeSink
    {
        #region Variable Initialization
        private Session _session;
        private int _mode;
        private int _option;
        private string _name;
        private string _currentName;
        private int _first;
        private int _second;
        private int _third;
        private int _fourth;
        #endregion

        #region Property accessors
        public virtual int Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // The session is called before the field is updated, so if SetAttribute throws,
                // _mode keeps its old value.
                _session.SetAttribute(101, value);
                _mode = value;
            }
        }

        public virtual string CurrentName
        {
            get
            {
                // Refreshes _currentName from _name on every read, so the result always equals
                // Name.
                _currentName = _name;
                return _currentName;
            }
        }

        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _session.SetAttribute(109, value);
                _name = value;
            }
        }
        #endregion

        #region Constructor
        public AttributeSink(Session session)
        {
            _session = session;
        }
        #endregion
    }
}
