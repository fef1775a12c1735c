/*
 * Serializable configuration of a workstation: its authorisation, its list of block records and a
 * login with password, all set once through the constructor and then exposed as read-only
 * properties.
 */
using Ixroro.SVC.WCF;
using System.Collections.Generic;

namespace Ixroro.SVC.Manager
{
    [System.Serializable()]
    public class PosteConfig
    {
        AutorisationPoste _autorisationPoste = new AutorisationPoste();
        List<BlockLog> _blockLogs = new List<BlockLog>();
        string _login = "";
        string _password = "";

        public PosteConfig(AutorisationPoste autorisation, List<BlockLog> blocks, string login, string password)
        {
            _autorisationPoste = autorisation;
            // The list reference is stored as passed, not copied, so changes made through
            // BlockLogs also show up in the caller's list.
            _blockLogs = blocks;
            _login = login;
            _password = password;
        }

        public AutorisationPoste AutorisationPoste { get { return _autorisationPoste; } }
        public List<BlockLog> BlockLogs { get { return _blockLogs; } }
        public string Login { get { return _login; } }
        public string Password { get { return _password; } }
    }
}
