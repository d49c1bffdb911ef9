/*
 * Maps a row of dbo.LicensedProducts, keyed by the pair lpProductID and lpOrganisationID, with
 * lazily loaded links to its Product and Organisation. Setting either link writes that entity's id
 * into the matching key column. Once a link is loaded or assigned, the key setter refuses a
 * different value. The script methods emit SQL that matches rows on both key columns, and Create
 * wires both links before queuing the insert. The getters load missing entities from
 * LandscapeDBDataContext.Default and turn a SqlException into a logged null.
 */
using System;

using System.Linq;
using System.Text;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Linq.Expressions;
using Landscape.Helper.ThreadedCollections.old;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;

namespace Landscape.Data
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LicensedProducts")]
	public class LicensedProduct : LightBindingDataSource, IDeletable, IScriptUpdate {
		
		private System.Guid _lpProductID;
		
		private System.Guid _lpOrganisationID;
		
		private string _lpProductName;
		
		private System.Data.Linq.Binary _lpLogo;
		
		private System.Data.Linq.Binary _lpLicense;
		
		private EntityRef<Product> _Product;
		
		private EntityRef<Organisation> _Organisation;

        /// <summary>
        /// The links are assigned before InsertOnSubmit, so both key columns are already filled
        /// from org.oID and product.pID when the row is queued. A null license leaves lpLicense
        /// unassigned.
        /// </summary>
        public static LicensedProduct Create(Organisation org, Product product, string productName, Binary license, LandscapeDBDataContext context)
        {
            LicensedProduct lp = new LicensedProduct();
            lp.Organisation = org;
            lp.Product = product;
            lp.lpProductName = productName;
            if (license != null) lp.lpLicense = license;
            context.InsertOnSubmit(lp);
            return lp;
        }

        public override string ToString()
        {
            return lpProductName;
        }


        /// <summary>
        /// Both key columns appear in the where clause because the key is the pair, not either id
        /// alone.
        /// </summary>
        public void ScriptDelete(System.Text.StringBuilder output)
        {
            output.AppendFormat(@"
Delete	dbo.LicensedProducts 
where	lpProductID = {0}
	and	lpOrganisationID = {1}", LandscapeDBDataContext.ToSql(this.lpProductID), LandscapeDBDataContext.ToSql(this.lpOrganisationID));
        }

        public void ScriptInsert(System.Text.StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;

            // "dbo.LicensedProducts".Substring(4) gives "LicensedProducts", so the emitted call is
            // Exec Upsert_LicensedProducts with five positional arguments in column order.
            string proc = "dbo.LicensedProducts".Substring(4);
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}", proc, LandscapeDBDataContext.ToSql(this.lpProductID)			, LandscapeDBDataContext.ToSql(this.lpOrganisationID)			, LandscapeDBDataContext.ToSql(this.lpProductName)			, LandscapeDBDataContext.ToSql(this.lpLogo)			, LandscapeDBDataContext.ToSql(this.lpLicense));		}

        public void ScriptUpdate(System.Text.StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;

            // Only the three non-key columns are set; the two keys fill {3} and {4} in the where
            // clause.
            output.AppendFormat(@"
Update	dbo.LicensedProducts
	set		lpProductName = {0}, lpLogo = {1}, lpLicense = {2}
	where	lpProductID = {3}
	and	lpOrganisationID = {4}", LandscapeDBDataContext.ToSql(this.lpProductName)			, LandscapeDBDataContext.ToSql(this.lpLogo)			, LandscapeDBDataContext.ToSql(this.lpLicense), LandscapeDBDataContext.ToSql(this.lpProductID), LandscapeDBDataContext.ToSql(this.lpOrganisationID));		}

        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies the name, logo and license but neither key nor link, so the row's identity and
        /// associations stay as they are.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            LicensedProduct o = (LicensedProduct)other;
            this.lpProductName = o.lpProductName;
            this.lpLogo = o.lpLogo;
            this.lpLicense = o.lpLicense;
        }

        public LicensedProduct() : this(true)
		{
		}

        /// <summary>
        /// Both links start with no loaded or assigned value, so the first Product or Organisation
        /// assignment is free to set the keys.
        /// </summary>
        public LicensedProduct(bool subscribeToChanges)
		{
			this._Product = default(EntityRef<Product>);
			this._Organisation = default(EntityRef<Organisation>);
            if (subscribeToChanges) OnCreated();
		}

        /// <summary>
        /// Clears both links before base disposal, dropping references to any loaded Product and
        /// Organisation.
        /// </summary>
        public override void Dispose()
        {
			this._Product = default(EntityRef<Product>);
			this._Organisation = default(EntityRef<Organisation>);
            base.Dispose();
        }
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lpProductID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        [PropID(289)]
		public System.Guid lpProductID
		{
			get
			{
				return this._lpProductID;
			}
			set
			{
				if (!((object)this._lpProductID).IsEquivalentTo((object)value))
				{
					// Once the Product link holds a value, changing the key directly throws
					// ForeignKeyReferenceAlreadyHasValueException. Assign through Product instead,
					// because its setter empties the link first.
					if ((this._Product.HasLoadedOrAssignedValue))
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._lpProductID = value;
                    OnChange(289, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lpOrganisationID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        [PropID(290)]
		public System.Guid lpOrganisationID
		{
			get
			{
				return this._lpOrganisationID;
			}
			set
			{
				if (!((object)this._lpOrganisationID).IsEquivalentTo((object)value))
				{
					// Same rule as lpProductID, tied to the Organisation link.
					if ((this._Organisation.HasLoadedOrAssignedValue))
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._lpOrganisationID = value;
                    OnChange(290, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lpProductName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
        [PropID(291)]
		public string lpProductName
		{
			get
			{
				return this._lpProductName;
			}
			set
			{
				if (!this._lpProductName.IsEquivalentTo(value, StringComparison.InvariantCulture))
				{
					this._lpProductName = value;
					OnChange(291, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lpLogo", DbType="Image", UpdateCheck=UpdateCheck.Never)]
        [PropID(292)]
		public System.Data.Linq.Binary lpLogo
		{
			get
			{
				return this._lpLogo;
			}
			set
			{
				if (!((object)this._lpLogo).IsEquivalentTo((object)value))
				{
					this._lpLogo = value;
					OnChange(292, value);
				}
			}
		}
				
		/// <summary>
		/// lpLicense is NOT NULL while lpLogo may be null; neither column takes part in update
		/// checks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lpLicense", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        [PropID(293)]
		public System.Data.Linq.Binary lpLicense
		{
			get
			{
				return this._lpLicense;
			}
			set
			{
				if (!((object)this._lpLicense).IsEquivalentTo((object)value))
				{
					this._lpLicense = value;
					OnChange(293, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Product_LicensedProduct", Storage="_Product", ThisKey="lpProductID", OtherKey="pID", IsForeignKey=true)]
		[System.Xml.Serialization.XmlIgnore()]
		public Product Product
		{
			get
			{
                try
                {
                    // The load runs only while the link is empty. A loaded or assigned value,
                    // including null set through the setter, is returned without a query.
                    if (!_Product.HasLoadedOrAssignedValue)
                    {
                        if (!_Product.HasLoadedOrAssignedValue)
                        {
                            // Takes the first entity that the Default context's Products indexer
                            // returns for lpProductID and keeps it in the link for later reads.
                            _Product.Entity = LandscapeDBDataContext.Default.Products[lpProductID].First();
                        }
                    }
                    return _Product.Entity;
                }
                catch (SqlException x)
                {
                    // A SqlException numbered 4060 also sets Connection.ConnectionIsDown. Any
                    // SqlException is logged and yields null, and because the link stays unloaded,
                    // the next read queries again.
                    if (x.Number == 4060) Connection.ConnectionIsDown = true;
                    x.WriteToLog();
                    return null;
                }

			}
			set
			{
				Product previousValue = this._Product.Entity;
				// Runs when the entity changes or when the link has never been loaded or assigned,
				// so a first assignment of the same object still fills the key.
				if (((previousValue != value) 
							|| (this._Product.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Product.Entity = null;
					}
					// The link is reset before lpProductID is written because that setter throws
					// while the link holds a value.
					this._Product = default(EntityRef<Product>);
					if ((value != null))
					{
						this.lpProductID = value.pID;
					}
					else
					{
						// A null Product sets the key to default(Guid), and the link then records
						// null as its assigned value.
						this.lpProductID = default(System.Guid);
					}
					this._Product.Entity = value;
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Organisation_LicensedProduct", Storage="_Organisation", ThisKey="lpOrganisationID", OtherKey="oID", IsForeignKey=true)]
		[System.Xml.Serialization.XmlIgnore()]
		public Organisation Organisation
		{
			get
			{
                try
                {
                    if (!_Organisation.HasLoadedOrAssignedValue)
                    {
                        if (!_Organisation.HasLoadedOrAssignedValue)
                        {
                            // Same lazy load as Product, using the Default context's Organisations
                            // indexer keyed by lpOrganisationID.
                            _Organisation.Entity = LandscapeDBDataContext.Default.Organisations[lpOrganisationID].First();
                        }
                    }
                    return _Organisation.Entity;
                }
                catch (SqlException x)
                {
                    // Handled as in Product: number 4060 flags the connection as down, and the
                    // error is logged and null returned with the link still unloaded.
                    if (x.Number == 4060) Connection.ConnectionIsDown = true;
                    x.WriteToLog();
                    return null;
                }
            }
			set
			{
				Organisation previousValue = this._Organisation.Entity;
				if (((previousValue != value) 
							|| (this._Organisation.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Organisation.Entity = null;
					}
					// As in Product, resetting the link before writing lpOrganisationID keeps that
					// setter from throwing.
					this._Organisation = default(EntityRef<Organisation>);
					if ((value != null))
					{
						this.lpOrganisationID = value.oID;
					}
					else
					{
						this.lpOrganisationID = default(System.Guid);
					}
					this._Organisation.Entity = value;
				}
			}
		}
        /// <summary>
        /// Static per-type flags: LicensedProduct sets Cacheable to true and KeepInSync to false.
        /// </summary>
        public static bool Cacheable = true;
        public static bool KeepInSync = false;
    }

    /// <summary>
    /// Declares the same two static flags for Postcodes with no mapped columns; both start as
    /// false.
    /// </summary>
    public class Postcodes
    {
        public static bool Cacheable;
        public static bool KeepInSync;

    }
}
