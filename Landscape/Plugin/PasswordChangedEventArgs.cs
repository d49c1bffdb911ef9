/*
 * Extends a lock event with a password. It copies the appraisal, Handled and parent value from an
 * existing LockEventArgs.
 */
namespace Landscape.Plugin
{
    using System;

    public class PasswordChangedEventArgs : LockEventArgs
    {
        private String _Password;

        /// <summary>
        /// Handled is copied as a value, so setting it later on either object does not change the
        /// other.
        /// </summary>
        public PasswordChangedEventArgs(LockEventArgs e, String password)
            : base(e.Appraisal, e.Handled, e.ParentValue)
        {
            _Password = password;
        }

        public virtual String Password
        {
            get
            {
                return _Password;
            }
        }
    }
}
