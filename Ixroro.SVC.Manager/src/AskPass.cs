using Ixroro.WPF;

namespace Ixroro.SVC.Manager
{
    /// <summary>
    /// Verrou des droits : demande le mot de passe du client (c:\euro\client.xml).
    /// </summary>
    public class AskPass : PromptWindow
    {
        public AskPass() : base("Droits", "Mot de passe du client :", "Déverrouiller", isPassword: true)
        {
        }

        public bool RetVal
        {
            get
            {
                var password = new Ixroro.Configuration.Conf().Client.Password;
                return !string.IsNullOrEmpty(password) && Response == password;
            }
        }
    }
}
