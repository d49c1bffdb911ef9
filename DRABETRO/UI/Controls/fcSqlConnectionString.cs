/*
 * Holds a SQL Server connection string as typed properties and converts it to and from the
 * "key=value;" text form. A static reflection map built once by MapAliases links each alias
 * (matched case-insensitively) to its property, to a key for output, and to a default value. The
 * indexer, the ConnectionString parser and ProcessParameters all write through that map, and keys
 * it does not know go into a per-instance extra dictionary. Setters raise Changed through
 * OnChange, and BeginUpdate/EndUpdate fold a batch of changes into a single notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace DRABETRO.UI.Controls {
    /// <summary>
    /// Instances are not shared between threads by the shown code; only the text builder and the
    /// alias maps are static.
    /// </summary>
    public class fcSqlConnectionString {

        #region Setup
        /// <summary>
        /// Handlers get this instance as sender and null event args; during a BeginUpdate/EndUpdate
        /// batch they are called once, at the end.
        /// </summary>
        public EventHandler Changed;

        /// <summary>
        /// ThreadStatic gives each thread its own builder, so SetAddress and the ConnectionString
        /// getter can reuse one buffer without threads overwriting each other; each user clears it
        /// first.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder = null;
        private static StringBuilder threadSafeStringBuilder {
            get {
                if (_threadSafeStringBuilder == null) { _threadSafeStringBuilder = new StringBuilder(); }
                return _threadSafeStringBuilder;
            }
        }

        /// <summary>
        /// Keeps pairs whose key matches no alias, with the raw value as given (a string when it
        /// comes from parsing); ConnectionString's getter does not write these back out.
        /// </summary>
        private Dictionary<string, object> _extra = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);

        private string _applicationName;
        private bool _asynchronousProcessing;
        private string _attachDBFilename;
        private int _connectTimeoutSeconds;
        private int _connectionPoolLifetime;
        private bool _contextConnection;
        private string _currentLanguage;
        private string _address;
        private bool _encrypt;
        private bool _enlist;
        private string _failoverPartnerName;
        private string _databaseName;
        private bool _integratedSecurity;
        private int _loadBalanceTimeout;
        private int _maxPoolSize;
        private int _minPoolSize;
        private bool _multipleActiveResultSets;
        private string _networkLibrary;
        private int _packetSizeBytes;
        private string _password;
        private bool _persistSecurityInfo;
        private bool _pooling;
        private bool _replication;
        private string _transactionBinding;
        private bool _trustServerCertificate;
        private string _typeSystemVersion;
        private string _userID;
        private bool _userInstance;
        private string _workstationID;

        /// <summary>
        /// Empty index-argument array passed to PropertyInfo.GetValue/SetValue, since none of the
        /// mapped properties is indexed.
        /// </summary>
        private static object[] _NullArray = new object[0];

        /// <summary>
        /// The first instance builds the static alias maps, which the indexer, Reset and the
        /// ConnectionString getter all rely on.
        /// </summary>
        public fcSqlConnectionString() {
            if (_Aliases == null) { MapAliases(); }
            Reset();
        }

        /// <summary>
        /// Runs the default constructor first, so the maps exist and defaults are in place before
        /// the text is parsed.
        /// </summary>
        public fcSqlConnectionString(string connectionString)
            : this() {
            ConnectionString = connectionString;
        }
        #endregion

        #region Properties
        #region Addess string properties

        [SqlConnectionPropertyAlias("app"),
        SqlConnectionPropertyAlias("application name")]
        public string ApplicationName {
            get { return _applicationName; }
            // Returning on an equal value keeps OnChange, and so Changed, from firing when nothing
            // changed; most setters below use the same guard.
            set { if (value == _applicationName) { return; } _applicationName = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("async"),
        SqlConnectionPropertyAlias("asynchronous processing")]
        public bool AsynchronousProcessing {
            get { return _asynchronousProcessing; }
            set { if (value == _asynchronousProcessing) { return; } _asynchronousProcessing = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("attachdbfilename"),
        SqlConnectionPropertyAlias("initial file name")]
        public string AttachDBFilename {
            get { return _attachDBFilename; }
            set { if (value == _attachDBFilename) { return; } _attachDBFilename = value; OnChange(); }
        }

        /// <summary>
        /// The DefaultValue here is what Reset assigns and what the ConnectionString getter leaves
        /// out; alias-mapped properties without one default to false, 0 or null.
        /// </summary>
        [SqlConnectionPropertyAlias("connect timeout"),
        SqlConnectionPropertyAlias("connection timeout"),
        SqlConnectionPropertyAlias("timeout"),
        DefaultValue(15)]
        public int ConnectTimeoutSeconds {
            get { return _connectTimeoutSeconds; }
            set { if (value == _connectTimeoutSeconds) { return; } _connectTimeoutSeconds = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("connection lifetime")]
        public int ConnectionPoolLifetime {
            get { return _connectionPoolLifetime; }
            set { if (value == _connectionPoolLifetime) { return; } _connectionPoolLifetime = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("context connection")]
        public bool ContextConnection {
            get { return _contextConnection; }
            set { if (value == _contextConnection) { return; } _contextConnection = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("current language"),
        SqlConnectionPropertyAlias("language")]
        public string CurrentLanguage {
            get { return _currentLanguage; }
            set { if (value == _currentLanguage) { return; } _currentLanguage = value; OnChange(); }
        }

        /// <summary>
        /// Raw data-source text; Server, Protocol, Port and Instance read their part out of it and
        /// rebuild it through SetAddress, e.g. "tcp:srv\inst,1500".
        /// </summary>
        [SqlConnectionPropertyAlias("addr"),
        SqlConnectionPropertyAlias("address"),
        SqlConnectionPropertyAlias("data source"),
        SqlConnectionPropertyAlias("network address"),
        SqlConnectionPropertyAlias("server")]
        public string Address {
            get { return _address; }
            set { if (value == _address) { return; } _address = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("encrypt")]
        public bool Encrypt {
            get { return _encrypt; }
            set { if (value == _encrypt) { return; } _encrypt = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("enlist"),
        DefaultValue(true)]
        public bool Enlist {
            get { return _enlist; }
            set { if (value == _enlist) { return; } _enlist = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("failover partner")]
        public string FailoverPartnerName {
            get { return _failoverPartnerName; }
            set { if (value == _failoverPartnerName) { return; } _failoverPartnerName = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("database"),
        SqlConnectionPropertyAlias("initial catalog")]
        public string Database {
            get { return _databaseName; }
            set { if (value == _databaseName) { return; } _databaseName = value; OnChange(); }
        }

        /// <summary>
        /// Backed by _integratedSecurity; the indexer also accepts "yes" or "sspi" as true and "no"
        /// as false for this and every other bool property.
        /// </summary>
        [SqlConnectionPropertyAlias("trusted_connection")]
        public bool TrustedConnection {
            get { return _integratedSecurity; }
            set { if (value == _integratedSecurity) { return; } _integratedSecurity = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("load balance timeout")]
        public int LoadBalanceTimeout {
            get { return _loadBalanceTimeout; }
            set { if (value == _loadBalanceTimeout) { return; } _loadBalanceTimeout = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("max pool size"),
        DefaultValue(100)]
        public int MaxPoolSize {
            get { return _maxPoolSize; }
            set { if (value == _maxPoolSize) { return; } _maxPoolSize = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("min pool size")]
        public int MinPoolSize {
            get { return _minPoolSize; }
            set { if (value == _minPoolSize) { return; } _minPoolSize = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("multipleactiveresultsets")]
        public bool MultipleActiveResultSets {
            get { return _multipleActiveResultSets; }
            set { if (value == _multipleActiveResultSets) { return; } _multipleActiveResultSets = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("net"),
        SqlConnectionPropertyAlias("network"),
        SqlConnectionPropertyAlias("network library")]
        public string NetworkLibrary {
            get { return _networkLibrary; }
            set { if (value == _networkLibrary) { return; } _networkLibrary = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("packet size"),
        DefaultValue(8192)]
        public int PacketSizeBytes {
            get { return _packetSizeBytes; }
            set { if (value == _packetSizeBytes) { return; } _packetSizeBytes = value; OnChange(); }
        }
        #endregion
        #region Security properties

        [SqlConnectionPropertyAlias("password"),
        SqlConnectionPropertyAlias("pwd")]
        public string Password {
            get { return _password; }
            set { if (value == _password) { return; } _password = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("persist security info"),
        SqlConnectionPropertyAlias("persistsecurityinfo")]
        public bool PersistSecurityInfo {
            get { return _persistSecurityInfo; }
            set { if (value == _persistSecurityInfo) { return; } _persistSecurityInfo = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("pooling"),
        DefaultValue(true)]
        public bool Pooling {
            get { return _pooling; }
            set { if (value == _pooling) { return; } _pooling = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("replication")]
        public bool Replication {
            get { return _replication; }
            set { if (value == _replication) { return; } _replication = value; OnChange(); }
        }

        /// <summary>
        /// Private, so typeof(...).GetProperties() in MapAliases does not return it and neither its
        /// alias nor its default is mapped.
        /// </summary>
        [SqlConnectionPropertyAlias("transaction binding"),
        DefaultValue("implicit unbind")]
        private string TransactionBinding {
            get { return _transactionBinding; }
            set {
                if (value == null) {
                    _transactionBinding = null;
                    return;
                }
                _transactionBinding = value;
                // The value is stored before the check, so on an unrecognised string the field
                // keeps that string and ArgumentException is thrown; unlike the other setters, no
                // Changed is raised.
                if (!this.ImplicitTransactionUnbind && !ExplicitTransactionUnbind) { throw new ArgumentException(); }
            }
        }
        /// <summary>
        /// Compared case-insensitively, so "Implicit Unbind" also reads as true.
        /// </summary>
        public bool ImplicitTransactionUnbind {
            get { return string.Compare(_transactionBinding, "implicit unbind", true) == 0; }
            set {
                if (value) { _transactionBinding = "implicit unbind"; return; }
                // Setting false selects the other mode instead of clearing, so the two flags stay
                // opposite once either is set; neither setter raises Changed.
                this.ExplicitTransactionUnbind = true;
            }
        }
        public bool ExplicitTransactionUnbind {
            get { return string.Compare(_transactionBinding, "explicit unbind", true) == 0; }
            set {
                if (value) { _transactionBinding = "explicit unbind"; return; }
                this.ImplicitTransactionUnbind = true;
            }
        }

        [SqlConnectionPropertyAlias("trustservercertificate")]
        public bool TrustServerCertificate {
            get { return _trustServerCertificate; }
            set { if (value == _trustServerCertificate) { return; } _trustServerCertificate = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("type system version")]
        public string TypeSystemVersion {
            get { return _typeSystemVersion; }
            set { if (value == _typeSystemVersion) { return; } _typeSystemVersion = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("uid"),
        SqlConnectionPropertyAlias("user id")]
        public string UserName {
            get { return _userID; }
            set { if (value == _userID) { return; } _userID = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("user instance")]
        public bool UserInstance {
            get { return _userInstance; }
            set { if (value == _userInstance) { return; } _userInstance = value; OnChange(); }
        }

        [SqlConnectionPropertyAlias("workstation id"),
        SqlConnectionPropertyAlias("wsid")]
        public string WorkstationID {
            get { return _workstationID; }
            set { if (value == _workstationID) { return; } _workstationID = value; OnChange(); }
        }
        #endregion
        #region Derived properties
        /// <summary>
        /// The derived properties below carry no alias, so they are only set by Reset or directly
        /// and never appear as keys; their text lives inside Address.
        /// </summary>
        [DefaultValue("localhost")]
        public string Server {
            get {
                string addr = Address;
                if (addr == null) { return null; }
                // With no ':' IndexOf gives -1, so start is 0 and the whole prefix is used, e.g.
                // "srv,1500" gives "srv".
                int start = addr.IndexOf(':') + 1;
                // Stops at whichever of ',' or '\' comes first, e.g. "tcp:srv\inst,1500" gives
                // "srv".
                int end = addr.IndexOfAny(new char[] { ',', '\\' }, start);
                if (end < 0) { return addr.Substring(start); }
                return addr.Substring(start, end - start);
            }
            set {
                // Each setter reads the other three parts from the current Address and writes the
                // whole address back; a null server becomes an empty name.
                SetAddress(Protocol, value ?? string.Empty, Port, Instance);
            }
        }

        /// <summary>
        /// Null when Address has no ':' prefix, e.g. "tcp:srv" gives "tcp" but "srv" gives null.
        /// </summary>
        [DefaultValue("tcp")]
        public string Protocol {
            get {
                string addr = Address;
                if (addr == null) { return null; }
                int i = addr.IndexOf(':');
                if (i < 0) { return null; }
                return addr.Substring(0, i);
            }
            set {
                SetAddress(value, Server, Port, Instance);
            }
        }

        /// <summary>
        /// 1433 is returned when there is no ',' and is omitted by SetAddress, so the default port
        /// never shows in Address.
        /// </summary>
        [DefaultValue(1433)]
        public int Port {
            get {
                string addr = Address;
                if (addr == null) { return 1433; }
                int i = addr.IndexOf(',');
                if (i < 0) { return 1433; }
                int j = addr.IndexOf('\\', i);
                if (j > i) {
                    addr = addr.Substring(i + 1, j - i - 1);
                } else {
                    addr = addr.Substring(i + 1);
                }
                int port = 1433;
                // TryParse writes 0 on failure, so a non-numeric port such as "srv,abc" reads as
                // 0, not 1433.
                int.TryParse(addr, out port);
                return port;
            }
            set {
                SetAddress(Protocol, Server, value, Instance);
            }
        }

        /// <summary>
        /// Text between '\' and the next ',' or the end, e.g. "tcp:srv\inst,1500" gives "inst";
        /// null without a '\'.
        /// </summary>
        public string Instance {
            get {
                string addr = Address;
                if (addr == null) { return null; }
                int i = addr.IndexOf('\\');
                if (i < 0) { return null; }
                int j = addr.IndexOf(',', i);
                if (j < 0) { return addr.Substring(i + 1); }
                return addr.Substring(i + 1, j - i - 1);
            }
            set {
                SetAddress(Protocol, Server, Port, value);
            }
        }

        /// <summary>
        /// Builds protocol:server\instance,port and assigns it through Address, so Changed fires
        /// only if the text differs; SetAddress("tcp", "srv", 1500, "inst") gives
        /// "tcp:srv\inst,1500".
        /// </summary>
        public void SetAddress(string protocol, string serverNameOrIPaddress, int tcpPort, string serviceInstance) {
            StringBuilder b = threadSafeStringBuilder;
            b.Clear();
            if (protocol != null && protocol.Length > 0) { b.AppendFormat("{0}:", protocol); }
            b.Append(serverNameOrIPaddress);
            if (serviceInstance != null && serviceInstance.Length > 0) { b.AppendFormat(@"\{0}", serviceInstance); }
            // A port of 0, a negative port or 1433 is left out, so Port then reads back as 1433.
            if (tcpPort > 0 && tcpPort != 1433) { b.AppendFormat(",{0}", tcpPort); }
            Address = b.ToString();
        }
        #endregion
        #region Entire connection string
        /// <summary>
        /// The getter walks every alias-mapped property, keyed by the alias recorded for it, and
        /// writes only values that differ from their defaults; the setter replaces the whole state
        /// from text.
        /// </summary>
        public string ConnectionString {
            get {
                StringBuilder b = threadSafeStringBuilder;
                b.Clear();
                foreach (PropertyInfo prop in _Props.Keys) {
                    string key = _Props[prop];
                    // Reads through the indexer, which resolves the alias back to this same
                    // property.
                    object val = this[key];
                    object def = _Defaults[prop];
                    // Null strings are never written, so a property reset to null simply
                    // disappears from the text.
                    if (val == null) { continue; }
                    Type t = val.GetType();
                    if (t == typeof(int)) {
                        int i = (int)val;
                        // Zero is skipped as well as the default, e.g. MaxPoolSize 100 and 0 are
                        // both omitted while 50 writes "<alias>=50;".
                        if (i != 0 && i != (int)def) { b.AppendFormat("{0}={1};", key, i); }
                    } else if (t == typeof(bool)) {
                        bool bt = (bool)val;
                        // Bools are written as lowercase "true"/"false", which the parser reads
                        // back via Convert.ChangeType.
                        if (bt != (bool)def) { b.AppendFormat("{0}={1};", key, (bt ? "true" : "false")); }
                    } else {
                        string s = val.ToString();
                        // Empty strings and values equal to the default ignoring case are skipped.
                        if (string.Compare(s, def as string, true) != 0 && s.Length > 0) {
                            // A value containing ';' is quoted with inner quotes doubled so the
                            // parser does not split it, e.g. a;b"c becomes "a;b""c".
                            if (s.IndexOf(';') >= 0) {
                                b.AppendFormat("{0}=\"{1}\";", key, s.Replace("\"", "\"\""));
                            } else {
                                b.AppendFormat("{0}={1};", key, s);
                            }
                        }
                    }
                }
                return b.ToString();
            }
            set {
                this.BeginUpdate();
                // Reset first, so any key missing from the new text falls back to its default and
                // old extra keys are dropped.
                this.Reset();
                // Null only resets; EndUpdate must still run to balance BeginUpdate and flush a
                // queued Changed.
                if (value == null) { this.EndUpdate(); return; }
                string key = string.Empty;
                string val = string.Empty;
                bool newKey = true;
                bool wasQuoted = false;
                bool wasLastInQuote = false;
                // Character state machine: newKey collects the key up to '=', wasQuoted marks a
                // value opened by '"', and wasLastInQuote means the last char appended was a '"'
                // that may be a closing or doubled quote.
                foreach (char c in value) {
                    if (newKey) {
                        if (c == '=') {
                            newKey = false;
                            val = string.Empty;
                            continue;
                        } else {
                            key += c.ToString();
                            continue;
                        }
                    }
                    if (c == '"') {
                        // A '"' opens quoting only when nothing but whitespace came before it in
                        // the value; that leading whitespace is discarded.
                        if (val.Trim().Length == 0 && !wasQuoted) {
                            wasQuoted = true;
                            val = string.Empty;
                            continue;
                        } else if (wasLastInQuote) {
                            wasLastInQuote = false;
                            continue;
                        } else {
                            // Appended provisionally; if ';' or the end follows, it is treated as
                            // the closing quote and removed.
                            val += c;
                            wasLastInQuote = true;
                            continue;
                        }
                    } else if (c == ';' && (!wasQuoted || wasLastInQuote)) {
                        // Quoted values keep their spaces and only drop the closing quote;
                        // unquoted values are trimmed.
                        if (wasQuoted) { val = val.Substring(0, val.Length - 1); } else { val = val.Trim(); }
                        // Key is trimmed but its case kept; the indexer matches aliases and extra
                        // keys ignoring case.
                        this[key.Trim()] = val;
                        newKey = true;
                        key = string.Empty;
                        wasQuoted = false;
                        wasLastInQuote = false;
                        continue;
                    } else {
                        wasLastInQuote = false;
                        val += c;
                    }
                }
                // Handles a last pair with no trailing ';'; a trailing key with no '=' is
                // discarded.
                if (!newKey) {
                    // A quoted value that was never closed keeps all its text as read.
                    if (wasQuoted && wasLastInQuote) { val = val.Substring(0, val.Length - 1); } else if (!wasQuoted) { val = val.Trim(); }
                    this[key.Trim()] = val;
                }
                this.EndUpdate();
            }
        }
        #endregion
        #region Generic properties
        /// <summary>
        /// Lists the recorded alias of each mapped property, then every extra key; builds the maps
        /// first if no instance has done so.
        /// </summary>
        public IEnumerable<string> Keys {
            get {
                if (_Props == null) { MapAliases(); }
                foreach (PropertyInfo prop in _Props.Keys) {
                    yield return _Props[prop];
                }
                foreach (string key in _extra.Keys) {
                    yield return key;
                }
                yield break;
            }
        }

        /// <summary>
        /// Renders bools lowercase and null as empty text.
        /// </summary>
        private string ToString(object value) {
            if (value == null) { return string.Empty; }
            if (value is bool) { return ((bool)value) ? "true" : "false"; }
            return value.ToString();
        }
        /// <summary>
        /// Falls back to 0 when the text is not an integer.
        /// </summary>
        private int ToInt(object value) {
            if (value is int) { return (int)value; }
            int i = 0;
            int.TryParse(value.ToString(), out i);
            return i;
        }
        /// <summary>
        /// Falls back to false when bool.TryParse cannot read the text.
        /// </summary>
        private bool ToBool(object value) {
            if (value is bool) { return (bool)value; }
            bool b = false;
            bool.TryParse(value.ToString(), out b);
            return b;
        }

        /// <summary>
        /// True for any alias of a mapped property or any key already stored as extra, ignoring
        /// case.
        /// </summary>
        public bool Contains(string key) {
            if (_Aliases.ContainsKey(key)) { return true; }
            return _extra.ContainsKey(key);
        }
        /// <summary>
        /// Aliases win over extra keys; an unknown key reads as null.
        /// </summary>
        public object this[string key] {
            get {
                if (_Aliases.ContainsKey(key)) {
                    // The boxed property value is returned, so an int or bool comes back as int or
                    // bool, not text.
                    return _Aliases[key].GetValue(this, _NullArray);
                } else if (_extra.ContainsKey(key)) {
                    return _extra[key];
                }
                return null;
            }
            set {
                if (_Aliases.ContainsKey(key)) {
                    PropertyInfo prop = _Aliases[key];
                    // Lets the common yes/no/sspi spellings set bool properties, which
                    // Convert.ChangeType would reject.
                    if (prop.PropertyType == typeof(bool) && value is string) {
                        string s = ((string)value).Trim().ToLowerInvariant();
                        if (s == "yes" || s == "sspi") { value = true; } else if (s == "no") { value = false; }
                    }
                    // Converts parser strings to the property type, e.g. "30" to 30; text it
                    // cannot parse, such as "abc" for an int property, throws and leaves the
                    // property unchanged.
                    value = Convert.ChangeType(value, prop.PropertyType);
                    prop.SetValue(this, value, _NullArray);
                    return;
                }
                // Unknown keys are stored as given, replacing any earlier value for the same key
                // ignoring case.
                if (_extra.ContainsKey(key)) {
                    _extra[key] = value;
                } else {
                    _extra.Add(key, value);
                }
                // Raised even when the stored value is the same as before, unlike the mapped
                // setters.
                OnChange();
            }
        }
        #endregion

        #endregion

        #region Helper methods
        /// <summary>
        /// Name sent as the application name: the entry assembly's product or title, taking
        /// whichever of the two GetCustomAttributes returns first.
        /// </summary>
        private string GetApplicationName() {
            Assembly a = Assembly.GetEntryAssembly();
            // No entry assembly gives a null name, which the getter then leaves out of the text.
            if (a == null) { return null; }
            foreach (Attribute attr in a.GetCustomAttributes(true)) {
                if (attr is AssemblyProductAttribute) { return (attr as AssemblyProductAttribute).Product; }
                if (attr is AssemblyTitleAttribute) { return (attr as AssemblyTitleAttribute).Title; }
            }
            // Falls back to the simple assembly name, e.g. "MyApp, Version=..." split on ',' and
            // '=' gives "MyApp".
            return a.FullName.Split(new char[] { ',', '=' })[0];
        }

        /// <summary>
        /// Wrapped in a batch so restoring dozens of properties raises Changed at most once.
        /// </summary>
        public void Reset() {
            this.BeginUpdate();
            // Derived properties with a DefaultValue are in this map too, so their setters run
            // here and rewrite Address from whatever parts it holds at that moment.
            foreach (PropertyInfo prop in _Defaults.Keys) {
                prop.SetValue(this, _Defaults[prop], null);
            }
            _extra.Clear();
            // Set after the defaults so these values from the running process are what a fresh
            // instance reports.
            this.ApplicationName = GetApplicationName();
            WorkstationID = Environment.MachineName;
            this.EndUpdate();
        }

        #endregion

        #region Reflection enhancements - property aliases, default values and mapping these to connection string elements

        /// <summary>
        /// Alias to property, ignoring case by the current culture; shared by every instance.
        /// </summary>
        private static Dictionary<string, PropertyInfo> _Aliases = null;
        /// <summary>
        /// Property to the single alias used when writing the text and listing Keys.
        /// </summary>
        private static Dictionary<PropertyInfo, string> _Props = null;
        /// <summary>
        /// Property to the value Reset assigns and the getter compares against.
        /// </summary>
        private static Dictionary<PropertyInfo, object> _Defaults = null;

        /// <summary>
        /// Builds all three maps in one pass over the public properties; only properties with an
        /// alias or DefaultValue attribute are entered.
        /// </summary>
        private static void MapAliases() {
            _Aliases = new Dictionary<string, PropertyInfo>(StringComparer.CurrentCultureIgnoreCase);
            _Props = new Dictionary<PropertyInfo, string>();
            _Defaults = new Dictionary<PropertyInfo, object>();
            foreach (PropertyInfo p in typeof(fcSqlConnectionString).GetProperties()) {
                bool hasAttribute = false;
                foreach (Attribute attr in p.GetCustomAttributes(false)) {
                    if (attr is SqlConnectionPropertyAliasAttribute) {
                        hasAttribute = true;
                        string name = (attr as SqlConnectionPropertyAliasAttribute).Alias;
                        // Dictionary.Add throws on a repeat, so one alias may not be declared on
                        // two properties.
                        _Aliases.Add(name, p);
                        // Only the first alias returned for a property becomes its output key.
                        if (!_Props.ContainsKey(p)) { _Props.Add(p, name); }
                    } else if (attr is DefaultValueAttribute) {
                        hasAttribute = true;
                        if (!_Defaults.ContainsKey(p)) { _Defaults.Add(p, (attr as DefaultValueAttribute).Value); }
                    }
                }
                // Properties with an attribute but no DefaultValue get the type's zero value, so
                // Reset clears them too.
                if (hasAttribute && !_Defaults.ContainsKey(p)) {
                    if (p.PropertyType == typeof(bool)) {
                        _Defaults.Add(p, false);
                    } else if (p.PropertyType == typeof(int)) {
                        _Defaults.Add(p, 0);
                    } else {
                        _Defaults.Add(p, null);
                    }
                }
            }
        }
        #endregion

        #region Property bags

        /// <summary>
        /// While a batch is open the change is only flagged; the handler runs outside the lock.
        /// </summary>
        protected virtual void OnChange() {
            lock (this) {
                if (_inUpdate > 0) { _hasQueuedUpdates = true; return; }
            }
            if (Changed != null) { Changed(this, null); }
        }

        /// <summary>
        /// Depth of nested BeginUpdate calls; Changed is held back while it is above zero.
        /// </summary>
        private int _inUpdate = 0;
        private bool _hasQueuedUpdates = false;
        public void BeginUpdate() {
            lock (this) {
                // Only the outermost BeginUpdate clears the flag, so changes in nested batches
                // still count.
                if (System.Threading.Interlocked.Increment(ref _inUpdate) == 1) {
                    _hasQueuedUpdates = false;
                }
            }
        }
        public void EndUpdate() {
            lock (this) {
                // The lock is re-entrant for the same thread, so the nested OnChange call takes it
                // again and, with the count at zero, raises Changed.
                if (System.Threading.Interlocked.Decrement(ref _inUpdate) == 0 && _hasQueuedUpdates) { OnChange(); }
            }
        }
        #endregion

        #region Command line parameters
        /// <summary>
        /// Takes arguments such as "server=srv" and sets each through the indexer; arguments with
        /// no '=' are skipped.
        /// </summary>
        public void ProcessParameters(string[] param) {
            foreach (string p in param) {
                int i = p.IndexOf('=');
                if (i < 0) { continue; }
                // Splits at the first '=' only, so a value may itself contain '='; no batch is
                // opened, so each change raises Changed on its own.
                this[p.Substring(0, i)] = p.Substring(i + 1);
            }
        }
        #endregion

    }
}
