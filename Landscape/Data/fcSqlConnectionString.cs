/*
 * Models a SQL Server connection string as a set of typed properties, each tagged with one or more
 * key aliases, and converts between that object and the key=value text form. On first construction
 * MapAliases reflects over the class and fills three static maps: alias to property, property to
 * the alias used for output, and property to default value. The ConnectionString setter resets
 * every property and then feeds each parsed pair through the string indexer. The indexer converts
 * the text to the property's type, or keeps an unknown key in a per-instance extra map. The getter
 * writes back only mapped properties whose values are set and differ from their defaults. Address
 * is also exposed as protocol, server, instance and port pieces that are parsed from it and
 * rebuilt by SetAddress, and changes raise Changed, batched into one notification between
 * BeginUpdate and EndUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Threading;
using LandscapeHelper;

namespace Landscape.Data
{
    /// <summary>
    /// Represents a SQL Server connection string.
    /// </summary>
	public class fcSqlConnectionString
	{
		/// <summary>
		/// Public delegate field rather than an event; OnChange invokes it with this object as
		/// sender and null event arguments, and callers assign or combine handlers on it directly.
		/// </summary>
		public EventHandler Changed;
        #region Class Members

        /// <summary>
        /// The default SQL Server TCP port.
        /// </summary>
        private const int TDSPort = 1433;

        /// <summary>
        /// Maintains a unique string instance per thread, this is because this class
        /// cannot be fully thread safe.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder = null;

        /// <summary>
        /// Gets or creates a string builder in a thread safe manner.
        /// </summary>
        private static StringBuilder threadSafeStringBuilder
        {
            // Created lazily because a [ThreadStatic] field's initializer does not run for each
            // thread, so a new thread starts with null and then keeps reusing its own builder.
            // SetAddress and the ConnectionString getter both clear and fill this one instance, so
            // on a given thread one must be finished with its contents before the other starts.
            get
            {
                if (_threadSafeStringBuilder == null)
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }

                return _threadSafeStringBuilder;
            }
        }

        /// <summary>
        /// Guards the update counter and queued flag shared by BeginUpdate, EndUpdate and OnChange;
        /// it is per instance, so separate connection string objects never contend for it.
        /// </summary>
        private object privateLock = new object();
        #endregion
        #region Constructors

        /// <summary>
        /// Creates an SQLConnectionString object with all the default value.
        /// </summary>
        public fcSqlConnectionString()
        {
            // The alias, property and default maps are static and built once from reflection, and
            // later constructions reuse them. Reset below reads _Defaults, so this has to run
            // first.
            if (_Aliases == null)
            {
                MapAliases();
            }

            // Applies the defaults, then fills in the entry assembly's name and the machine name,
            // all within one update batch.
            Reset();
        }

        /// <summary>
        /// Creates an SQLConnectionString object from a given connection string.
        /// </summary>
        /// <param name="connectionString">The SQL connection string.</param>
        public fcSqlConnectionString(String connectionString)
            : this()
        {
            // Chains to the parameterless constructor, so defaults are applied twice: once there
            // and again inside the ConnectionString setter before the text is parsed.
            this.ConnectionString = connectionString;
        }

        #endregion
        #region Known Properties

        /// <summary>
        /// Each alias attribute registers a key that the indexer and parser accept for this
        /// property, matched case-insensitively; MapAliases records one of them as the key written
        /// by the ConnectionString getter. Like the other public setters below, assigning an equal
        /// value returns early, so only real changes reach OnChange.
        /// </summary>
        [SqlConnectionPropertyAlias("app")]
        [SqlConnectionPropertyAlias("application name")]
        public String ApplicationName
        {
            get { return this._applicationName; }
            set
            {
                if (value == this._applicationName)
                    return;
                this._applicationName = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("async")]
        [SqlConnectionPropertyAlias("asynchronous processing")]
        public bool AsynchronousProcessing
        {
            get { return this._asynchronousProcessing; }
            set
            {
                if (value == this._asynchronousProcessing)
                    return;
                this._asynchronousProcessing = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("attachdbfilename")]
        [SqlConnectionPropertyAlias("initial file name")]
        public String AttachDBFilename
        {
            get { return this._attachDBFilename; }
            set
            {
                if (value == this._attachDBFilename)
                    return;
                this._attachDBFilename = value;
                OnChange();
            }
        }

        /// <summary>
        /// DefaultValue gives both the value Reset assigns and the value the ConnectionString
        /// getter leaves out: a timeout of 15 is not written, while 30 is written as one of these
        /// aliases followed by =30.
        /// </summary>
        [SqlConnectionPropertyAlias("connect timeout")]
        [SqlConnectionPropertyAlias("connection timeout")]
        [SqlConnectionPropertyAlias("timeout")]
        [DefaultValue(15)]
        public int ConnectTimeoutSeconds
        {
            get { return this._connectTimeoutSeconds; }
            set
            {
                if (value == this._connectTimeoutSeconds)
                    return;
                this._connectTimeoutSeconds = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("connection lifetime")]
        public int ConnectionPoolLifetime
        {
            get { return this._connectionPoolLifetime; }
            set
            {
                if (value == this._connectionPoolLifetime)
                    return;
                this._connectionPoolLifetime = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("context connection")]
        public bool ContextConnection
        {
            get { return this._contextConnection; }
            set
            {
                if (value == this._contextConnection)
                    return;
                this._contextConnection = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("current language")]
        [SqlConnectionPropertyAlias("language")]
        public String CurrentLanguage
        {
            get { return this._currentLanguage; }
            set
            {
                if (value == this._currentLanguage)
                    return;
                this._currentLanguage = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("addr")]
        [SqlConnectionPropertyAlias("address")]
        [SqlConnectionPropertyAlias("data source")]
        [SqlConnectionPropertyAlias("network address")]
        [SqlConnectionPropertyAlias("server")]
        public String Address
        {
            get { return this._address; }
            set
            {
                if (value == this._address)
                    return;
                this._address = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("encrypt")]
        public bool Encrypt
        {
            get { return this._encrypt; }
            set
            {
                if (value == this._encrypt)
                    return;
                this._encrypt = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("enlist")]
        [DefaultValue(true)]
        public bool Enlist
        {
            get { return this._enlist; }
            set
            {
                if (value == this._enlist)
                    return;
                this._enlist = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("failover partner")]
        public String FailoverPartnerName
        {
            get { return this._failoverPartnerName; }
            set
            {
                if (value == this._failoverPartnerName)
                    return;
                this._failoverPartnerName = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("database")]
        [SqlConnectionPropertyAlias("initial catalog")]
        public String Database
        {
            get { return this._databaseName; }
            set
            {
                if (value == this._databaseName)
                    return;
                this._databaseName = value;
                OnChange();
            }
        }

        /// <summary>
        /// Backed by the integrated security field; the indexer's ToBool also turns "sspi" or "yes"
        /// into true, so trusted_connection=SSPI sets this property.
        /// </summary>
        [SqlConnectionPropertyAlias("trusted_connection")]
        public bool TrustedConnection
        {
            get { return this._integratedSecurity; }
            set
            {
                if (value == this._integratedSecurity)
                    return;
                this._integratedSecurity = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("load balance timeout")]
        public int LoadBalanceTimeout
        {
            get { return this._loadBalanceTimeout; }
            set
            {
                if (value == this._loadBalanceTimeout)
                    return;
                this._loadBalanceTimeout = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("max pool size")]
        [DefaultValue(100)]
        public int MaxPoolSize
        {
            get { return this._maxPoolSize; }
            set
            {
                if (value == this._maxPoolSize)
                    return;
                this._maxPoolSize = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("min pool size")]
        public int MinPoolSize
        {
            get { return this._minPoolSize; }
            set
            {
                if (value == this._minPoolSize)
                    return;
                this._minPoolSize = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("multipleactiveresultsets")]
        public bool MultipleActiveResultSets
        {
            get { return this._multipleActiveResultSets; }
            set
            {
                if (value == this._multipleActiveResultSets)
                    return;
                this._multipleActiveResultSets = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("net")]
        [SqlConnectionPropertyAlias("network")]
        [SqlConnectionPropertyAlias("network library")]
        public String NetworkLibrary
        {
            get { return this._networkLibrary; }
            set
            {
                if (value == this._networkLibrary)
                    return;
                this._networkLibrary = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("packet size")]
        [DefaultValue(8192)]
        public int PacketSizeBytes
        {
            get { return this._packetSizeBytes; }
            set
            {
                if (value == this._packetSizeBytes)
                    return;
                this._packetSizeBytes = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("password")]
        [SqlConnectionPropertyAlias("pwd")]
        public String Password
        {
            get { return this._password; }
            set
            {
                if (value == this._password)
                    return;
                this._password = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("persist security info")]
        [SqlConnectionPropertyAlias("persistsecurityinfo")]
        public bool PersistSecurityInfo
        {
            get { return this._persistSecurityInfo; }
            set
            {
                if (value == this._persistSecurityInfo)
                    return;
                this._persistSecurityInfo = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("pooling")]
        [DefaultValue(true)]
        public bool Pooling
        {
            get { return this._pooling; }
            set
            {
                if (value == this._pooling)
                    return;
                this._pooling = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("replication")]
        public bool Replication
        {
            get { return this._replication; }
            set
            {
                if (value == this._replication)
                    return;
                this._replication = value;
                OnChange();
            }
        }

        /// <summary>
        /// Private, and unlike the public properties its setter raises no change notification.
        /// </summary>
        [SqlConnectionPropertyAlias("transaction binding")]
        [DefaultValue("implicit unbind")]
        private String TransactionBinding
        {
            get { return this._transactionBinding; }
            set
            {
                // Null is accepted and leaves both ImplicitTransactionUnbind and
                // ExplicitTransactionUnbind reading false, because String.Compare of null against
                // a non-null literal never returns zero.
                if (value == null)
                {
                    this._transactionBinding = null;
                }
                else
                {
                    // The field is assigned before the check; any text other than the two binding
                    // phrases, compared case-insensitively, then throws ArgumentException.
                    this._transactionBinding = value;
                    if (!this.ImplicitTransactionUnbind && !this.ExplicitTransactionUnbind)
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Reads and writes the same field as ExplicitTransactionUnbind, so the two act as a pair:
        /// setting either one to false sets the other to true.
        /// </summary>
        public bool ImplicitTransactionUnbind
        {
            // Case-insensitive, so "Implicit Unbind" also reads as true.
            get { return String.Compare(this._transactionBinding, "implicit unbind", true) == 0; }
            set
            {
                // Assigning false goes through ExplicitTransactionUnbind, which stores "explicit
                // unbind"; neither path calls OnChange.
                if (value)
                    this._transactionBinding = "implicit unbind";
                else
                    ExplicitTransactionUnbind = true;
            }
        }

        public bool ExplicitTransactionUnbind
        {
            get { return String.Compare(this._transactionBinding, "explicit unbind", true) == 0; }
            set
            {
                // Mirror of the implicit setter: false stores "implicit unbind" by way of that
                // property.
                if (value)
                    this._transactionBinding = "explicit unbind";
                else
                    ImplicitTransactionUnbind = true;
            }
        }

        [SqlConnectionPropertyAlias("trustservercertificate")]
        public bool TrustServerCertificate
        {
            get { return this._trustServerCertificate; }
            set
            {
                if (value == this._trustServerCertificate)
                    return;
                this._trustServerCertificate = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("type system version")]
        public String TypeSystemVersion
        {
            get { return this._typeSystemVersion; }
            set
            {
                if (value == this._typeSystemVersion)
                    return;
                this._typeSystemVersion = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("uid")]
        [SqlConnectionPropertyAlias("user id")]
        public String UserName
        {
            get { return this._userID; }
            set
            {
                if (value == this._userID)
                    return;
                this._userID = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("user instance")]
        public bool UserInstance
        {
            get { return this._userInstance; }
            set
            {
                if (value == this._userInstance)
                    return;
                this._userInstance = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("workstation id")]
        [SqlConnectionPropertyAlias("wsid")]
        public String WorkstationID
        {
            get { return this._workstationID; }
            set
            {
                if (value == this._workstationID)
                    return;
                this._workstationID = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("alwayson")]
        public bool AlwaysOn
        {
            get { return this._AlwaysOn; }
            set
            {
                if (value == this._AlwaysOn)
                    return;
                this._AlwaysOn = value;
                OnChange();
            }
        }

        [SqlConnectionPropertyAlias("multisubnetfailover")]
        public bool MultiSubnetFailover
        {
            get { return this._MultiSubnetFailover; }
            set
            {
                if (value == this._MultiSubnetFailover)
                    return;
                this._MultiSubnetFailover = value;
                OnChange();
            }
        }

        /// <summary>
        /// Empty index-argument array passed to PropertyInfo.GetValue and SetValue, since the
        /// mapped properties take no index.
        /// </summary>
        private static object[] _NullArray = new object[0];

        #endregion
        #region Network Address Helpers

        /// <summary>
        /// Extracts the Server portion of the Address property.
        /// </summary>
        [DefaultValue("localhost")]
        public String Server
        {
            get
            {
                // Takes the text after the first ':' (from the start when there is none) up to the
                // next ',' or '\'; for "tcp:db1\SQLX,1500", i is 4, j is 7 and the result is
                // "db1".
                String temp = this.Address;
                int i = temp.IndexOf(':') + 1;
                int j = temp.IndexOfAny(new char[] { ',', '\\' }, i);
                if (j < 0)
                    return temp.Substring(i);
                else
                    return temp.Substring(i, j - i);
            }
            set
            {
                // Rebuilds the whole Address from the current protocol, port and instance plus the
                // new server; a null server becomes an empty string.
                SetAddress(this.Protocol, value ?? String.Empty, this.Port, this.Instance);
            }
        }

        /// <summary>
        /// Extracts the protocol portion of the Address property. TCP, Named Pipes, etc.
        /// </summary>
        [DefaultValue("tcp")]
        public String Protocol
        {
            get
            {
                // Returns the text before the first ':', or null when Address is null or has no
                // colon; for "tcp:db1,1500" that is "tcp".
                String temp = this.Address;
                if (temp == null)
                    return null;
                int i = temp.IndexOf(':');
                if (i < 0)
                    return null;
                else
                    return temp.Substring(0, i);
            }
            set
            {
                // Setting null or an empty string drops the protocol prefix, because SetAddress
                // writes it only when it has text.
                SetAddress(value, this.Server, this.Port, this.Instance);
            }
        }

        /// <summary>
        /// Extracts the TCP port number portion of the Address property.
        /// </summary>
        [DefaultValue(TDSPort)]
        public int Port
        {
            get
            {
                // Reads the text after the first ',' up to a later '\' if one follows; with no
                // comma it reports 1433, so an address without a port and one ending in ",1433"
                // read the same. Converter.TryConvert is given 1433 as its fallback value.
                String temp = this.Address;
                if (temp == null)
                    return TDSPort;
                int i = temp.IndexOf(',');
                if (i < 0) return TDSPort;
                int j = temp.IndexOf('\\', i);
                if (j > i)
                    temp = temp.Substring(i + 1, j - i - 1);
                else
                    temp = temp.Substring(i + 1);
                return Converter.TryConvert(temp, TDSPort);
            }
            set
            {
                // A port of 0 or 1433 is not written by SetAddress, so either one reads back as
                // 1433.
                SetAddress(this.Protocol, this.Server, value, this.Instance);
            }
        }

        /// <summary>
        /// Extracts the service instance portion of the Address property.
        /// </summary>
        public String Instance
        {
            get
            {
                // Returns the text after the first '\' up to a following ',', or null if there is
                // no backslash; "db1\SQLX,1500" gives "SQLX".
                String temp = this.Address;
                if (temp == null)
                    return null;
                int i = temp.IndexOf('\\');
                if (i < 0)
                    return null;
                int j = temp.IndexOf(',', i);
                return j < 0 ? temp.Substring(i + 1) : temp.Substring(i + 1, j - i - 1);
            }
            set
            {
                // Setting null or an empty string removes the instance, since SetAddress appends
                // it only when it has text.
                SetAddress(this.Protocol, this.Server, this.Port, value);
            }
        }

        /// <summary>
        /// Sets the address portion of the connection string based on individual components.
        /// </summary>
        /// <param name="protocol">The desired network protocol, null if unknown.</param>
        /// <param name="serverNameOrIPaddress">Server name or IP address, required.</param>
        /// <param name="tcpPort">The TCP port number on which the server listens if using TPC protocol, 0 to use the default SQL Server port.</param>
        /// <param name="serviceInstance">The service instance, null if not using a custom instance.</param>
        public void SetAddress(String protocol, String serverNameOrIPaddress, int tcpPort, String serviceInstance)
        {
            // Builds protocol:server\instance,port in that order, leaving out each optional piece;
            // SetAddress("tcp", "db1", 1500, "SQLX") yields "tcp:db1\SQLX,1500", and the same call
            // with port 1433 yields "tcp:db1\SQLX".
            StringBuilder sb = threadSafeStringBuilder;
            sb.Clear();

            if (protocol != null && protocol.Length > 0)
                sb.AppendFormat("{0}:", protocol);

            sb.Append(serverNameOrIPaddress);

            // The instance is skipped when the server text already ends with it, so passing server
            // "db1\SQLX" together with instance "SQLX" does not double it.
            if (serviceInstance != null && serviceInstance.Length > 0 && !serverNameOrIPaddress.EndsWith(serviceInstance))
                sb.AppendFormat( "\\{0}", serviceInstance);

            // Port 0 and the default 1433 are left out, and so is a port whose ",port" text is
            // already present in what has been built.
            if (tcpPort > 0 && tcpPort != TDSPort && (!sb.ToString().Contains(string.Format(",{0}", tcpPort))))
                sb.AppendFormat(",{0}", tcpPort);

            // The string is taken from the builder before the Address setter runs; that setter can
            // raise Changed, and a handler on this thread that reuses the shared builder then
            // cannot disturb the result.
            this.Address = sb.ToString();
        }

        #endregion
        #region Connection String Management

        /// <summary>
        /// Gets or sets the connection string to apply to this object.  For the getter, only non-default values will be
        /// returned, so the returned string may not directly correspond to the current state of this object.
        /// </summary>
        public String ConnectionString
        {
            get
            {
                // Walks only the alias-mapped properties, each written under the single alias
                // MapAliases stored for it; entries held in _extra are not written. Every pair is
                // followed by ';'.
                StringBuilder sb = threadSafeStringBuilder;
                sb.Clear();
                foreach (PropertyInfo prop in _Props.Keys)
                {
                    String alias = _Props[prop];
                    // Reads through the indexer, so the value arrives boxed as the property's own
                    // type, and that type picks the branch below.
                    Object value = this[alias];
                    Object defaultValue = _Defaults[prop];

                    if (value == null)
                        continue;

                    Type type = value.GetType();
                    if (type == typeof(int))
                    {
                        int temp = (int)value;
                        // Zero is always skipped, even for a property whose default is not zero: a
                        // MaxPoolSize of 100 is omitted as the default, and 0 is omitted too.
                        if (temp != 0 && temp != (int)defaultValue)
                            sb.AppendFormat("{0}={1};", alias, temp);
                    }
                    else if (type == typeof(bool))
                    {
                        bool temp = (bool)value;
                        // Booleans are written in lowercase; Encrypt set to true produces
                        // "encrypt=true;", and Pooling set to false produces "pooling=false;"
                        // because its default is true.
                        if (temp != (bool)defaultValue)
                            sb.AppendFormat("{0}={1};", alias, temp ? "true" : "false");
                    }
                    else
                    {
                        String temp = value.ToString();
                        // String defaults are compared case-insensitively, and a null default
                        // never matches a value. The application name and workstation id that
                        // Reset fills in are therefore written whenever they are non-empty.
                        if (String.Compare(temp, defaultValue as String, true) == 0)
                            continue;
                        if (temp.Length == 0)
                            continue;
                        // Only a value containing ';' is quoted, with inner quotes doubled: a
                        // failover partner of x;"y is written as failover partner="x;""y";.
                        if (temp.IndexOf(';') >= 0)
                            sb.AppendFormat("{0}=\"{1}\";", alias, temp.Replace("\"", "\"\""));
                        else
                            sb.AppendFormat("{0}={1};", alias, temp);
                    }
                }
                return sb.ToString();
            }
            set
            {
                // The whole parse runs in one update batch, so it raises at most one Changed, from
                // EndUpdate in the finally block. That EndUpdate also runs when the value is null
                // or a conversion throws.
                BeginUpdate();
                try
                {
                    // Parsing starts from defaults, so a key missing from the new text loses its
                    // previous value, and all extra keys are cleared.
                    Reset();

                    if (value == null)
                        return;

                    // Character-by-character state machine. readKey says which side of '=' is
                    // being read, and quote marks a value that opened with '"'. ignore marks that
                    // the last stored character was a '"' that may be either a closing quote or
                    // the first half of a doubled one.
                    String key = String.Empty;
                    String val = String.Empty;
                    bool readKey = true;
                    bool quote = false;
                    bool ignore = false;

                    foreach (char ch in value)
                    {
                        if (readKey)
                        {
                            // The first '=' ends the key, and any later '=' becomes part of the
                            // value. Key text is kept raw, spaces included, and the indexer trims
                            // it.
                            if (ch == '=')
                            {
                                readKey = false;
                                val = String.Empty;
                            }
                            else
                                key += ch.ToString();
                        }
                        else
                        {
                            if (ch == '\"')
                            {
                                // A quote opens quoting only when it is the very first value
                                // character, so whitespace after '=' stops a quoted value from
                                // being recognised.
                                if (val.Length == 0 && !quote)
                                    quote = true;
                                else
                                {
                                    // Trace of "a""b": the first inner quote is stored and sets
                                    // ignore, and the second only clears it, so one quote remains.
                                    // A closing quote is stored too and is later cut off at the
                                    // terminator.
                                    if (ignore)
                                        ignore = false;
                                    else
                                    {
                                        val += ch.ToString();
                                        ignore = true;
                                    }
                                }
                            }
                            else if (ch == ';' && (!quote || ignore))
                            {
                                // A ';' ends the pair when not quoting, or right after a stored
                                // quote, which is then the closing quote and is dropped by the
                                // Substring; any other ';' inside quotes stays in the value.
                                this[key] = ignore ? val.Substring(0, val.Length - 1) : val;
                                readKey = true;
                                key = String.Empty;
                                quote = ignore = false;
                            }
                            else
                            {
                                // An ordinary character means a preceding stored quote was literal
                                // text, so ignore is cleared.
                                ignore = false;
                                val += ch.ToString();
                            }
                        }
                    }
                    // The last pair needs no trailing ';'; any text after the final ';' that never
                    // reached an '=' is dropped.
                    if (!readKey)
                        this[key] = ignore ? val.Substring(0, val.Length - 1) : val;
                }
                finally
                {
                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets an enumerable set of keys contained by this string.
        /// </summary>
        public IEnumerable<String> Keys
        {
            get
            {
                // Builds the static maps if no instance has done so yet. It then yields one stored
                // alias per mapped property, followed by the extra keys in the trimmed, lowercased
                // form the indexer stored them in.
                if (_Props == null) MapAliases();
                foreach (PropertyInfo prop in _Props.Keys)
                    yield return _Props[prop];
                foreach (String key in _extra.Keys)
                    yield return key;
            }
        }

        /// <summary>
        /// Converts a property to a string value.  Useful in getting connection string values.
        /// </summary>
        /// <param name="value">The property value to convert to a string.</param>
        /// <returns>The value's string representation.</returns>
        private String ToString(Object value)
        {
            if (value == null)
                return String.Empty;
            if (value is bool)
                return (bool)value ? "true" : "false";
            return value.ToString();
        }

        /// <summary>
        /// Converts a property to an integer value.  Useful in setting connection string values.
        /// </summary>
        /// <param name="value">The property value to convert to an int.</param>
        /// <returns>The value's int representation.</returns>
        private int ToInt(Object value)
        {
            // Converter.TryConvert is given 0 as its fallback value, and the ConnectionString
            // getter treats 0 as not set.
            return Converter.TryConvert(value, 0);
        }

        /// <summary>
        /// Converts a property to a boolean value.  Useful in setting connection string values.
        /// </summary>
        /// <param name="value">The property value to convert to a boolean.</param>
        /// <returns>The value's boolean representation.</returns>
        private bool ToBool(Object value)
        {
            // Only strings are trimmed. "yes" and "sspi" in any case give true; anything else goes
            // to Converter.TryConvert with false as the fallback value.
            String text = (value as String)?.Trim();
            if (String.Compare(text, "yes", true) == 0 || String.Compare(text, "sspi", true) == 0)
                return true;
            return Converter.TryConvert(value, false);
        }

        #endregion
        #region Indexers

        public Object this[String key]
        {
            get
            {
                // Unlike the setter, the key is used as given, without trimming, and both lookups
                // ignore case. Mapped keys read the live property through reflection, so "server"
                // and "data source" return the same Address.
                if (_Aliases.ContainsKey(key))
                    return _Aliases[key].GetValue(this, _NullArray);
                if (_extra.ContainsKey(key))
                    return _extra[key];
                return null;
            }
            set
            {
                // Extra keys are stored trimmed and lowercased, which is the form Keys later
                // yields.
                key = key.Trim().ToLower();
                if (_Aliases.ContainsKey(key))
                {
                    PropertyInfo property = _Aliases[key];
                    // Converts to the property's type: booleans through ToBool, ints through
                    // ToInt, and anything else through Convert.ChangeType, which throws when the
                    // conversion is unsupported.
                    if (property.PropertyType == typeof(bool))
                        value = ToBool(value);
                    else if (property.PropertyType == typeof(int))
                        value = ToInt(value);
                    else
                        value = Convert.ChangeType(value, property.PropertyType);
                    // The property's own setter raises OnChange only when the value differs, so no
                    // extra notification is needed here.
                    property.SetValue(this, value, _NullArray);
                    return;
                }
                // Unknown keys go into the per-instance extra map, replacing any earlier value for
                // the same key; this path raises OnChange even when the value is unchanged.
                if (_extra.ContainsKey(key))
                    _extra[key] = value;
                else
                    _extra.Add(key, value);
                OnChange();
            }
        }

        #endregion
        #region Reset Helpers

        /// <summary>
        /// Gets the name of the application running in the current context.
        /// </summary>
        /// <returns>The application name.</returns>
        private String GetApplicationName()
        {
            // With no entry assembly the application name is null.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
                return null;
            object[] attribs = entryAssembly.GetCustomAttributes(true);
            // The first product or title attribute met, in the order reflection returns them,
            // wins.
            foreach (Attribute attrib in attribs)
            {
                if (attrib is AssemblyProductAttribute)
                    return (attrib as AssemblyProductAttribute).Product;
                if (attrib is AssemblyTitleAttribute)
                    return (attrib as AssemblyTitleAttribute).Title;
            }
            // Otherwise falls back to the part of the full assembly name before the first ',' or
            // '=': "MyApp, Version=..." gives "MyApp".
            return entryAssembly.FullName.Split(new char[] { ',', '=' })[0];
        }

        /// <summary>
        /// Resets all property values to the specified default value.
        /// </summary>
        public void Reset()
        {
            // Batched so the many setter calls below yield at most one Changed, raised at
            // EndUpdate.
            BeginUpdate();
            // Defaults are applied through each property's setter, so a property with setter
            // logic, such as one that calls SetAddress, runs that logic here.
            foreach (PropertyInfo prop in _Defaults.Keys)
                prop.SetValue(this, _Defaults[prop], null);
            // Clearing the extra keys does not itself call OnChange.
            _extra.Clear();
            // Set after the defaults so they replace the null defaults, which is why a freshly
            // reset object usually writes these two keys.
            this.ApplicationName = GetApplicationName();
            this.WorkstationID = Environment.MachineName;
            EndUpdate();
        }

        #endregion
        #region Static Methods

        private static void MapAliases()
        {
            // Alias lookups ignore case using the current culture; the other two maps are keyed by
            // PropertyInfo.
            _Aliases = new Dictionary<string, PropertyInfo>(StringComparer.CurrentCultureIgnoreCase);
            _Props = new Dictionary<PropertyInfo, string>();
            _Defaults = new Dictionary<PropertyInfo, object>();
            // Only properties carrying an alias or a DefaultValue attribute end up in the maps.
            foreach (PropertyInfo prop in LandscapeHelper.DependencyObjectHelper.GetProperties(typeof(fcSqlConnectionString)).Values)
            {
                bool hasAlias = false;
                foreach (Attribute attrib in prop.GetCustomAttributes(false))
                {
                    if (attrib is SqlConnectionPropertyAliasAttribute)
                    {
                        hasAlias = true;
                        var alias = (attrib as SqlConnectionPropertyAliasAttribute).Alias;
                        // Add throws ArgumentException if two properties declare the same alias,
                        // so aliases must be unique across the class. _Props keeps the first alias
                        // seen for each property, in the order GetCustomAttributes returns them,
                        // and that alias is the one written to output.
                        _Aliases.Add(alias, prop);
                        if (!_Props.ContainsKey(prop))
                            _Props.Add(prop, alias);
                    }
                    else if (attrib is DefaultValueAttribute)
                    {
                        // A DefaultValue attribute alone also marks the property, so it gets a
                        // _Defaults entry and is set by Reset. Without an alias, though, it never
                        // appears in _Aliases or _Props.
                        hasAlias = true;
                        if (!_Defaults.ContainsKey(prop))
                            _Defaults.Add(prop, (attrib as DefaultValueAttribute).Value);
                    }
                }
                // Every marked property receives a default, which the ConnectionString getter
                // relies on when it reads _Defaults for each mapped property: false for bool, 0
                // for int, null for anything else.
                if (hasAlias && !_Defaults.ContainsKey(prop))
                {    // no explicit default value, use the type's default
                    if (prop.PropertyType == typeof(bool))
                        _Defaults.Add(prop, false);
                    else if (prop.PropertyType == typeof(int))
                        _Defaults.Add(prop, 0);
                    else
                        _Defaults.Add(prop, null);
                }
            }
        }

        #endregion
        #region Class Members
 
        /// <summary>
        /// Maps SQL connection keys to properties in this class.
        /// </summary>
        private static Dictionary<String, PropertyInfo> _Aliases;

        /// <summary>
        /// Maps properties defined in this class to connection keys.
        /// </summary>
        private static Dictionary<PropertyInfo, String> _Props;

        /// <summary>
        /// Maps properties to their default values
        /// </summary>
        private static Dictionary<PropertyInfo, object> _Defaults;

        #endregion
        #region Variables

        /// <summary>
        /// Backing fields for the properties above; the constructor's Reset replaces their starting
        /// values.
        /// </summary>
        private String _applicationName;
        private bool _asynchronousProcessing;
        private String _attachDBFilename;
        private int _connectTimeoutSeconds;
        private int _connectionPoolLifetime;
        private bool _contextConnection;
        private String _currentLanguage;
        private String _address;
        private bool _encrypt;
        private bool _enlist;
        private String _failoverPartnerName;
        private String _databaseName;
        /// <summary>
        /// Holds the TrustedConnection value.
        /// </summary>
        private bool _integratedSecurity;
        private int _loadBalanceTimeout;
        private int _maxPoolSize;
        private int _minPoolSize;
        private bool _multipleActiveResultSets;
        private String _networkLibrary;
        private int _packetSizeBytes;
        private String _password;
        private bool _persistSecurityInfo;
        private bool _pooling;
        private bool _replication;
        private String _transactionBinding;
        private bool _trustServerCertificate;
        private String _typeSystemVersion;
        private String _userID;
        private bool _userInstance;
        private String _workstationID;
        private bool _AlwaysOn;
        private bool _MultiSubnetFailover;
        /// <summary>
        /// Keys with no matching property, with values stored as given; lookups ignore case, Reset
        /// clears it, and the ConnectionString getter does not write it.
        /// </summary>
        private Dictionary<String, object> _extra = new Dictionary<String, object>(StringComparer.CurrentCultureIgnoreCase);
        #endregion
        #region Properties Placeholders

        /// <summary>
        /// Places an arbitrary object in this connection string for user applications.
        /// </summary>
        public object Tag { get; set; }

        #endregion 
        #region Update Events

		/// <summary>
		/// Calls nest, and only the outermost BeginUpdate clears the queued flag. Each call must be
		/// paired with an EndUpdate, placed in a finally block as the ConnectionString setter does.
		/// </summary>
		public void BeginUpdate()
        {
            lock (privateLock)
            {
                if (Interlocked.Increment(ref this._inUpdate) == 1)
                    _hasQueuedUpdates = false;
            }
        }

        public void EndUpdate()
        {
            lock (privateLock)
            {
                // When the count returns to zero and a change was queued meanwhile, one OnChange
                // runs. Handlers are then invoked while privateLock is held, and Monitor re-entry
                // lets OnChange take that lock again.
                if (Interlocked.Decrement(ref this._inUpdate) == 0 && _hasQueuedUpdates)
                    OnChange();
            }
        }

        private int _inUpdate;
        private bool _hasQueuedUpdates;

        protected virtual void OnChange()
        {
            lock (privateLock)
            {
                // Inside a batch the change is only recorded, and EndUpdate raises it later as a
                // single notification.
                if (this._inUpdate > 0)
                {
                    _hasQueuedUpdates = true;
                    return;
                }
            }
            // Outside a batch, the handler check and call happen after the lock is released.
            if (this.Changed != null)
            {
                this.Changed(this, null);
            }
        }

        #endregion
        #region Initialization

        /// <summary>
        /// Populates this string based on application parameters. Each element of the parameters array
        /// must follow the format &lt;name&gt;=&lt;value&gt;. Any parameters that do not follow this format
        /// will be ignored silently.
        /// </summary>
        /// <param name="param">The array of application parameters.</param>
        public void ProcessParameters(String[] param)
        {
            foreach (String p in param)
            {
                // Splits at the last '=', so "a=b=c" sets key "a=b" to "c"; entries with no '='
                // are skipped.
                int i = p.LastIndexOf('=');
                if (i < 0)
                    continue;
                // Goes through the indexer, so keys are trimmed and matched against aliases and
                // values are converted. There is no update batch, so each effective change raises
                // its own Changed.
                this[p.Substring(0, i)] = p.Substring(i + 1);
            }
        }
    #endregion
}
}
