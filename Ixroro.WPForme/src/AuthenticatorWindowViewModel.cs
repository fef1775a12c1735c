/*
 * Holds the generated code and client identifier shown by the authenticator window; each setter
 * hands the value, backing field and property name to SetProperty from BindableBase.
 */
using Ixroro.WPF;
namespace Ixroro.WPForme
{
    public class AuthenticatorWindowViewModel : BindableBase
    {
        private string _generatedCode;
        public string GeneratedCode {
            get { return _generatedCode; }
            set { SetProperty(value, ref _generatedCode, "GeneratedCode"); }
        }

        private string _identifiantClient;
        public string IdentifiantClient
        {
            get { return _identifiantClient; }
            set { SetProperty(value, ref _identifiantClient, "IdentifiantClient"); }
        }

    }
}
