/*
 * Holds a named spreading curve whose point list also sets its WPF visibility, together with plain
 * containers and contracts used around the cashflow. AllowanceStreams and SalesStreams group
 * decimal arrays under one value. The interfaces declare small contracts for XML serialisation,
 * cell change notification, manual spreading data, access to a combined cashflow, and logging of
 * imbalance errors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LandscapeHelper;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValCashflow
{
    // cashflow
    public class cLightCashflowSpreadingCurveInfo : CalculatorBase
    {
        public cLightCashflowSpreadingCurveInfo(ICalculator parent,
                                                PropertyInfo parentProperty,
                                                Int32 propID)
            : base(parent,
            parentProperty,
            propID,
            null,
            null)
        {

        }

        public String Name
        {
            get;
            set;
        }

        public Guid? ID
        {
            get;
            set;
        }

        // for display in the UI
        private List<Point> _Points;

        public List<Point> Points
        {
            get
            {
                return _Points;
            }
            set
            {
                _Points = value;

                // A null or empty list hides the curve, and any non-empty list shows it.
                // Visibility changes only when the list is assigned here or Visibility is set
                // directly, so adding points to the current list does not update it. Hidden,
                // unlike Collapsed, keeps the element's layout space in WPF.
                if (_Points != null &&
                    _Points.Count > 0)
                {
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Hidden;
                }
            }
        }

        public Visibility Visibility
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Text shown wherever the curve is converted to a string. It is null while Name is
            // unset.
            return Name;
        }
    }

    /// <summary>
    /// Because this struct holds arrays, a copy shares the same arrays with the original, so an
    /// element written through either copy is seen by both.
    /// </summary>
    public struct AllowanceStreams
    {
        public Decimal[] managementStream;
        public Decimal[] maintenanceStream;
        public Decimal[] managingAgentStream;
        public Decimal[] reinstatementStream;
        public Decimal[] otherAllowanceStream;
        public Decimal[] majorRepairsStream;
        public Decimal[] serviceCostStream;
        public Decimal[] groundRentStream;
        public Decimal[] otherIncomeStream;

        public Decimal[] serviceChargesStream;
        public Decimal[] voidsStream;
    }

    /// <summary>
    /// As with AllowanceStreams, copies of this struct share their arrays.
    /// </summary>
    public struct SalesStreams
    {
        public decimal[] initialSalesStream;
        public decimal[] staircasingStream;
        public decimal[] setAsideStream;
        public decimal[] groundRentSalesStream;
        public decimal[] capitalReceiptsStream;
        public decimal[] salesProportionStream;

        public decimal[] valueStream;
        public decimal[] inflatedValueStream;
    }

    public interface ISerialiseXML
    {
        /// <summary>
        /// idx is optional and defaults to null.
        /// </summary>
        void Serialize(DRABETRO_XmlWriter writer, Int32? idx = null);
    }

    public interface ICashflowCellChanged
    {
        void CellChanged(IManualSpreadingItem item);
    }

    public interface IManualSpreadingItem
    {
        void GenerateManualSpreadingData();
    }

    public interface IHasCashflow
    {
        CombinedCashflow Cashflow
        {
            get;
        }

        System.Windows.Media.Brush Background
        {
            get;
        }

        /// <summary>The date of a milestone of the development cashflow (such as "FH"), if it has one.</summary>
        DateTime? GetCashflowDate(string cashflowEvent);
    }

    public interface ILogImbalanceError
    {
        void RemoveImbalanceErrors();
        void AddImbalanceError(Guid id, string display, decimal value, IWarningSource source);
    }
}
