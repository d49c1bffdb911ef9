/*
 * Shows the database sessions opened under a given program name, refreshed every five seconds, and
 * closes itself once fewer than two remain. A background thread queries sys.sysprocesses, keeps
 * rows for the current database, attaches the matching User by machine name and posts the list to
 * the UI thread. There SetUsers reconciles the list into the bound Users collection. The window
 * closes only through paths that set DoClose, and btnCancel_Click also records in ShutAppDown that
 * the user chose to close the application.
 */
namespace Landscape {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using LandscapeHelper.International;
    using Landscape.Data;
    using LandscapeHelper;
    using MessageBox = LandscapeHelper.International.MessageBox;

    public partial class wListLogOnUsers : Window {
        public wListLogOnUsers() {
            this.InitializeComponent();
            this.Initialise();
        }

        private void Initialise() {
            // A background thread, so the endless polling loop does not keep the process alive.
            Thread thread = new Thread(this.setUsers) {
                Name = "User Setter",
                IsBackground = true
            };
            thread.Start();
        }

        private void setUsers(object state) {
            try {
                // The loop has no exit condition; it ends only when an exception is caught below
                // or the process ends.
                while (true) {
                    // Grouping collapses the rows to one per distinct database, login and host
                    // combination, so several connections from one machine count once.
                    IEnumerable<vwLogon> users =
                        Connection.Context.ExecuteQuery<vwLogon>(@"
Select			DB_NAME(dbid) as DBName, 
				loginame as LoginName,
				hostname as HostName
from		    sys.sysprocesses
where			dbid > 0 and program_name = 'RalriNex'
group by		DB_NAME(dbid), loginame, hostname");

                    List<vwLogon> newusers = new List<vwLogon>();
                    // Database names are compared case-insensitively; each kept row gets the User
                    // whose machine name equals its host name after trimming and lowercasing.
                    foreach (vwLogon user in users)
                        if (string.Equals(user.DBName, Connection.DatabaseName, StringComparison.InvariantCultureIgnoreCase)) {
                            User u = Connection.Context.Users.SingleEntity(uss => uss.uMachineName.Trim().ToLower() == user.HostName.Trim().ToLower());
                            user.CurrentUser = u;
                            newusers.Add(user);
                        }

                    SetUsersDelegate delegat = this.SetUsers;
                    // BeginInvoke queues the update without waiting, so this thread goes straight
                    // to its five-second sleep.
                    this.Dispatcher.BeginInvoke(delegat, newusers);

                    LandscapeHelper.Helper.Sleep(5 * 1000);
                }
            }
            catch (Exception e) {
                DebugOnlyBase.Break(e);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Reconciles Users with the new list instead of replacing it, so
        /// unchanged rows stay in place. With Users {A, B} and a new list {B, C}, C is added, B is
        /// matched and kept, and A is left in the snapshot and removed.
        /// </summary>
        private void SetUsers(List<vwLogon> users) {
            // With fewer than two sessions the window closes, DoClose being set first so the
            // Closing handler allows it; the reconciliation below still runs.
            if (users.Count < 2) {
                this.DoClose = true;
                this.Close();
            }

            if (this.Users == null)
                this.Users = new ObservableCollection<vwLogon>();
            // Snapshot of the current rows; each row matched in the loop is taken out of it, so
            // whatever remains is stale.
            List<vwLogon> collection = this.Users.ToList();

            foreach (vwLogon user in users) {
                // Rows match on database, host and login name together, not by reference.
                vwLogon existing = LandscapeHelper.Helper.GetFirst(this.Users.Where(use => use.DBName == user.DBName && use.HostName == user.HostName && use.LoginName == user.LoginName));

                if (existing == null)
                    this.Users.Add(user);

                else
                    collection.Remove(existing);
            }

            foreach (vwLogon user in collection)
                this.Users.Remove(user);
        }

        public ObservableCollection<vwLogon> Users {
            get { return (ObservableCollection<vwLogon>)this.GetValue(UsersProperty); }
            set { this.SetValue(UsersProperty, value); }
        }

        public static readonly DependencyProperty UsersProperty
            = DependencyProperty.Register("Users", typeof(ObservableCollection<vwLogon>), typeof(wListLogOnUsers), new UIPropertyMetadata(null));

        public bool ShutAppDown = false;
        /// <summary>
        /// Closing is refused unless this is set, so the title-bar close button does nothing; only
        /// the two cancel buttons and the auto-close in SetUsers set it.
        /// </summary>
        private bool DoClose = false;

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel"));
            // Only a Yes answer closes the window, and ShutAppDown is then set for whoever opened
            // the window to read.
            if (MessageBox.Show("Cancelling this operation will close the application.", "DRABETRO ProVal LS", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                this.ShutAppDown = true;
                this.DoClose = true;
                this.Close();
            }
        }

        private void btnForceLogoff_Click(object sender, RoutedEventArgs e) {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnForceLogoff"));
            MessageBox.Show("TODO: LogOff all users");
        }

        private void UserControl_Closing(object sender, CancelEventArgs e) {
            if (!this.DoClose)
                e.Cancel = true;
        }

        /// <summary>
        /// Closes the window without setting ShutAppDown.
        /// </summary>
        private void btnCancel2_Click(object sender, RoutedEventArgs e) {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel2"));
            this.DoClose = true;
            this.Close();
        }

        private delegate void SetUsersDelegate(List<vwLogon> users);
    }
}
