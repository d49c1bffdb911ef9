using System;
using System.Data.Linq.Mapping;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Landscape.Business.Data;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using DRABETRO.BL.Core;
using ProValLS.BusinessRules;

namespace Landscape.PerformanceChecker
{
    /// <summary>
    /// The command-line tools of the performance checker: "createdatabaseandquit" creates the program's database,
    /// "runtests" opens and recalculates the timer test appraisals and logs how long each took.
    /// </summary>
    public static class PerformanceChecker
    {
        /// <summary>
        /// Builds the connection string both commands use, with MultipleActiveResultSets on.
        /// </summary>
        private static string ConnectionString(string database, string server, string username, string userpassword)
        {
            return new fcSqlConnectionString { Database = database, Server = server, UserName = username, Password = userpassword, MultipleActiveResultSets = true }.ConnectionString;
        }

        /// <summary>
        /// Creates the database with the tables of the program's data, unless it exists.
        /// </summary>
        public static void CreateDatabase(string database, string server, string username, string userpassword)
        {
            using (var context = new LandscapeDBDataContext(ConnectionString(database, server, username, userpassword)))
            {
                // the context reaches its tables through CachedTable, which the mapping does not see: name them to it
                foreach (var type in typeof(LandscapeDBDataContext).Assembly.GetTypes().Where(t => t.IsDefined(typeof(TableAttribute), false)))
                    context.Mapping.GetTable(type);
                // The database is created only when it is absent, so an existing database and its
                // data are left alone and a second run changes nothing.
                if (!context.DatabaseExists())
                    context.CreateDatabase();
            }
            Converter.WriteToLog(() => string.Format("Performance checker: database {0} on {1} created", database, server));
        }

        /// <summary>
        /// Logs the user on and, if the user's organisation holds a valid ProVal licence with a seat for the user, opens and
        /// recalculates each timer test appraisal, logging how long it took. Refuses (UnauthorizedAccessException) otherwise.
        /// </summary>
        public static void PerformTest(string database, string server, string username, string userpassword)
        {
            // This must run first, because Users and the appraisal query below both read
            // Connection.Context.
            Connection.Initialise(ConnectionString(database, server, username, userpassword));
            using (var users = new Users(Connection.Context))
            {
                User user = users.LogOn(username, userpassword, null, null);
                if (user == null)
                    throw new UnauthorizedAccessException(string.Format("{0} could not log on to {1} on {2}", username, database, server));
                // The licence is checked before any appraisal opens, so an unlicensed user times
                // nothing.
                string refusal = LicenceRefusal(user);
                if (refusal != null)
                    throw new UnauthorizedAccessException(refusal);
            }

            // Deleted appraisals are skipped. ToList reads the whole list before the first
            // appraisal loads, so no loading happens while the query is still being read.
            foreach (var appraisal in Connection.Context.Appraisals.Where(a => a.IsTimerTestAppraisal && !a.aDeleted).ToList())
            {
                // The time covers the load, the wait for every calculation it starts, and the
                // disposal, because the watch stops after the using block.
                var watch = Stopwatch.StartNew();
                using (cBusinessAppraisal businessAppraisal = cBusinessAppraisal.Load(appraisal, appraisal.aID, true, true))
                {
                    WaitForCalculations();
                }
                watch.Stop();
                Converter.WriteToLog(() => string.Format("Performance checker: {0} opened and recalculated in {1} ms", appraisal.aName, watch.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// The licence check of the log-on screen (Login.CheckLicense), without taking a free seat: null when one of the
        /// user's organisations holds a readable, unexpired ProVal licence in its own name in which the user holds a seat.
        /// </summary>
        private static string LicenceRefusal(User user)
        {
            // The message of the last licence tried is returned. If the user has no sites, or no
            // organisation holds a non-empty key, this default stands.
            string refusal = string.Format("{0} holds no ProVal LS licence", user.uName);
            foreach (UserSite site in user.UserSites)
            {
                // Products with a missing or empty licence key are skipped.
                foreach (LicensedProduct product in site.Site.Organisation.LicensedProducts.Where(lp => lp.lpLicense != null && lp.lpLicense.Length > 0))
                {
                    // Each failing test records its reason and moves on. The first licence that is
                    // readable, names ProVal, matches the organisation name (case ignored), is
                    // unexpired and gives the user a full or read-only seat returns null at once.
                    DRABETROCustomerLicence lic = LicenseHelper.GetLicence(product);
                    if (lic == null)
                        refusal = string.Format("The license key for {0} could not be read\n{1}", site.Site.Organisation.oName, LicenseHelper.LastException);
                    else if (!lic.Core.Product.ToLower().Contains("proval"))
                        refusal = string.Format("This license is for {0} not ProVal LS.", lic.Core.Product);
                    else if (!lic.Core.Organisation.Equals(site.Site.Organisation.oName, StringComparison.InvariantCultureIgnoreCase))
                        refusal = string.Format("The organisation name ({0}) does not match the license key ({1})", site.Site.Organisation.oName, lic.Core.Organisation);
                    else if (lic.Core.ExpiryDate < DateTime.Now)
                        refusal = string.Format("This license expired on {0}.", lic.Core.ExpiryDate);
                    else if (!lic.FullUserLicenses.Contains(user.uID) && !lic.ReadOnlyUserLicenses.Contains(user.uID))
                        refusal = string.Format("{0} holds no seat of the {1} licence", user.uName, lic.Core.Organisation);
                    else
                        return null;
                }
            }
            return refusal;
        }

        private static void WaitForCalculations()
        {
            // There is no time-out: this returns only once the job pool is idle and no binding
            // source has calculations left.
            while (JobPool._IsCalculating || LightBindingSource.CalculationsRemaining > 0)
            {
                // let the calculations that report to this (the UI) thread's dispatcher run
                CalculatorBase.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
                // The 10 ms pause stops the loop spinning between checks.
                Thread.Sleep(10);
            }
        }
    }
}
