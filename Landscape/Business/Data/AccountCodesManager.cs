/*
 * Manages account code data for editing. On construction it clones a data context, begins a
 * transaction on that context's connection, and loads organisations and VAT categories into
 * observable collections sorted by name. Each create and delete method for categories, codes and
 * maps stages its change and submits straight away. Those writes build up until CommitChanges
 * commits the transaction and begins another. ImportAccountCodes copies codes from another SQL
 * Server database into one category, and Dispose closes the cloned context's connection.
 */
namespace Landscape.Business.Data {
    using Landscape;
    using Landscape.Data;
    using Landscape.Helper.ThreadedCollections.old;
    using System;
    using System.Collections.ObjectModel;
    using System.Data.SqlClient;
    using System.Linq;

    public class AccountCodesManager : LightBindingSource, IDisposable {
        LandscapeDBDataContext _Context;
        ObservableCollection<Landscape.Data.Organisation> _Organisations;
        ObservableCollection<Landscape.Data.VatCategory> _VatCategories;

        public AccountCodesManager() {
            Initialise();
        }

        [PropIDAttribute((int)Props.Context)]
        public LandscapeDBDataContext Context {
            get { return _Context; }
            set {
                // The comparison is by reference, so assigning the same object again returns early
                // and raises no change notification.
                if (_Context == value) return;
                _Context = value;
                OnChange((int)Props.Context, value);
            }
        }

        [PropIDAttribute((int)Props.Organisations)]
        public ObservableCollection<Landscape.Data.Organisation> Organisations {
            get { return _Organisations; }
            set {
                if (_Organisations == value) return;
                _Organisations = value;
                OnChange((int)Props.Organisations, value);
            }
        }

        [PropIDAttribute((int)Props.VatCategories)]
        public ObservableCollection<Landscape.Data.VatCategory> VatCategories {
            get { return _VatCategories; }
            set {
                if (_VatCategories == value) return;
                _VatCategories = value;
                OnChange((int)Props.VatCategories, value);
            }
        }

        /// <summary>
        /// These IDs are passed to both PropIDAttribute and OnChange, so a property's attribute and
        /// its notification must use the same value.
        /// </summary>
        public enum Props {
            Context = 39488874, Organisations = 39488875, VatCategories = 39488876
        }

        private void Initialise() {
            // Every later submit runs on this cloned context's connection, with the transaction
            // begun on the next line set on the context.
            Context = Connection.CloneContext();
            Context.Transaction = Context.Connection.BeginTransaction();
            Organisations = new ObservableCollection<Organisation>();
            // Both lists are filled by enumerating the query once, so they are name-ordered
            // snapshots that do not pick up rows added later unless rebuilt.
            var organisations = from o in Context.Organisations orderby o.oName ascending select o;
            foreach (var item in organisations) {
                Organisations.Add(item);
            }
            VatCategories = new ObservableCollection<VatCategory>();
            var vatCats = from v in Context.VatCategories orderby v.vcName ascending select v;
            foreach (var item in vatCats) {
                VatCategories.Add(item);
            }
        }

        public void SubmitChanges() {
            Connection.SubmitChanges(Context);
        }
        /// <summary>
        /// Submits first, then commits and immediately begins a new transaction so that later edits
        /// are again made inside one; with no transaction set, only the submit happens.
        /// </summary>
        public void CommitChanges() {
            SubmitChanges();
            if (Context.Transaction != null) {
                Context.Transaction.Commit();
                Context.Transaction = Context.Connection.BeginTransaction();
            }

        }

        #region Account Code Categories
        public AccountCodeCategory CreateAccountCodeCategory(string catName) {
            AccountCodeCategory acc = new AccountCodeCategory();
            // A new category gets a fresh Guid key and starts as neither income nor a cash item;
            // it is submitted at once rather than waiting for CommitChanges.
            acc.accID = Guid.NewGuid();
            acc.accName = catName;
            acc.accIsIncome = false;
            acc.accIsCashItem = false;
            Context.InsertOnSubmit(acc);
            SubmitChanges();
            return acc;
        }

        public void DeleteAccountCodeCategory(AccountCodeCategory acc) {
            acc.DeleteOnSubmit(Context);
            SubmitChanges();
        }
        #endregion

        #region Account Codes
        /// <summary>
        /// The code starts inactive, neither cash nor income, with acIncludeInTrafficLights 0, and
        /// is submitted before it is returned.
        /// </summary>
        public AccountCode CreateAccountCode(AccountCodeCategory category, AccountCode parent, string acCode) {
            AccountCode ac = new AccountCode();
            ac.acID = System.Guid.NewGuid();
            ac.AccountCodeCategory = category;
            ac.AccountCode1 = parent;
            ac.acAccCode = acCode;
            ac.acIsActive = false;
            ac.acIsCashItem = false;
            ac.acIsIncome = false;
            ac.acIncludeInTrafficLights = 0;
            Context.InsertOnSubmit(ac);
            SubmitChanges();
            return ac;
        }

        public void DeleteAccountCode(AccountCode code) {
            code.DeleteOnSubmit(Context);
            SubmitChanges();
        }
        #endregion

        #region Account Code Maps


        public AccountCodeMap CreateAccountCodeMap(AccountCode code, string mapName) {
            AccountCodeMap map = new AccountCodeMap();
            map.AccountCode = code;
            map.acmMapCode = mapName;
            Context.InsertOnSubmit(map);

            SubmitChanges();
            return map;
        }

        public void DeleteAccountCodeMap(AccountCodeMap map) {
            map.DeleteOnSubmit(Context);
            SubmitChanges();
        }

        /// <summary>
        /// Builds a new collection on every call from the maps whose acmAccountCodeID equals the
        /// code's acID; it does not follow later inserts or deletes.
        /// </summary>
        public ObservableCollection<AccountCodeMap> GetMaps(AccountCode code) {
            ObservableCollection<AccountCodeMap> maps = new ObservableCollection<AccountCodeMap>();
            foreach (var m in Context.AccountCodeMaps.Filter(m => m.acmAccountCodeID == code.acID)) {
                maps.Add(m);
            }
            return maps;
        }

        #endregion

        /// <summary>
        /// Returns without doing anything when either argument is null or empty. Any exception is
        /// written to the log and not rethrown, so a caller cannot tell from the call whether the
        /// import succeeded.
        /// </summary>
        public void ImportAccountCodes(string serverName, string databaseName) {
            try {
                if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(databaseName)) {
                    return;
                }
                var connectionBuilder = new SqlConnectionStringBuilder {
                    ApplicationName = "DRABETROLandscape",
                    DataSource = serverName,
                    InitialCatalog = databaseName,
                    Password = "<password>",
                    UserID = "<user>"
                };
                string sqlConnectionString = connectionBuilder.ConnectionString;

                string commandString = "SELECT acID, acCategoryID, acAccCode, acAccCodeDesc from AccountCodes";
                // Looks up a category whose name contains Sequel. If none is found, one is created
                // and submitted before the read loop, so every imported code can reference it.
                var cat = Context.AccountCodeCategories.SingleEntity(acc => acc.accName.Contains("Sequel"));
                if (cat == null) {
                    cat = AccountCodeCategory.Create("Sequel", true, true, Context);
                    Connection.SubmitChanges(Context, true);

                }

                using (SqlConnection connection = new SqlConnection(sqlConnectionString)) {
                    SqlCommand command = new SqlCommand(commandString, connection);
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read()) {
                        // Rows whose acID already exists in this context's AccountCodes are
                        // skipped, so a second run after a successful one adds nothing twice; the
                        // source acID is passed on to AccountCode.Create.
                        var ac = Context.AccountCodes.Any(d => d.acID == (System.Guid)reader[0]);
                        if (ac == false) {
                            // import
                            string desc = "";
                            if (reader[3] != null) {
                                desc = reader[3].ToString();
                            }
                            if (reader[2] != null) {
                                var tmp = AccountCode.Create((System.Guid)reader[0], cat, null, reader[2].ToString(), desc, Context);
                            }

                        }
                    }
                    reader.Close();

                }
                // All imported codes are submitted together after the reader closes; if the
                // connection or query fails, the catch skips this submit.
                Connection.SubmitChanges(Context, false);

            } catch (Exception ex) {
                LandscapeHelper.DebugOnlyBase.Break();
                Converter.WriteToLog(() => ex.ToString());
            }
        }


        /// <summary>
        /// Closes the connection of the context cloned in Initialise; nothing here commits the open
        /// transaction, so work not committed through CommitChanges is not committed by disposing.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            if (Context != null) {
                Context.CloseConnection();
            }
        }

    }
}
