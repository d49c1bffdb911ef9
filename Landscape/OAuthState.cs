using System.ComponentModel;
using Landscape.Data;

namespace Landscape
{
    /// <summary>
    /// The state of the log-on screen's OAuth (Google) sign-in: the token of the signed-in account, or null.
    /// </summary>
    public class OAuthState : INotifyPropertyChanged
    {
        private OAuthToken _token;

        public event PropertyChangedEventHandler PropertyChanged;

        public OAuthToken Token
        {
            get { return _token; }
            set
            {
                _token = value;
                // IsSigned is derived from _token, so every assignment announces both names; there
                // is no equality check, so assigning the same token still notifies.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Token"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSigned"));
            }
        }

        public bool IsSigned
        {
            get { return _token != null; }
        }
    }
}
