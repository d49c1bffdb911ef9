/*
 * Moves appraisals, and the shared reference data they rely on, between the database reached
 * through Connection.Context and a portable XML or JSON text. Export collects each appraisal's own
 * XML and scans it for the life cycle costs, user-defined curves and depreciation sets it names.
 * It then wraps those definitions, plus the user-defined questions, around the appraisals inside
 * one Export element; JSON output carries only the appraisals. Import reads such a file, asks the
 * user before adding or changing each kind of reference data, then creates one Appraisal per
 * embedded appraisal. Every member is static, and all database reads and writes go through the
 * shared Connection.Context.
 */
using Interfaces;
using LandscapeHelper.International;
using Landscape.Data;
using DRABETRO.BL.Core;
using SelleRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using MessageBox = LandscapeHelper.International.MessageBox;

namespace ProValPlugin
{
    /// <summary>
    /// The import side expects the same section and attribute names that the export side writes, so
    /// renaming an attribute means changing both the writing method and the matching import method.
    /// </summary>
    public class AppraisalTools
    {
        #region Exporting
        /// <summary>
        /// Export an appraisal to an xml document
        /// </summary>
        public static bool Export(IEditableAppraisal appraisal, string toPath, Formats format = Formats.XML)
        {
            // Wraps the appraisal in a one-item list so the file is written like a multi-appraisal
            // export. For XML it is still one Appraisal inside an Export element; for JSON it is
            // the bare object with no array brackets.
            return AppraisalTools.Export(new List<IEditableAppraisal> { appraisal }, toPath, format);
        }

        /// <summary>
        /// Builds the XML for one life cycle cost detail and, recursively, for each child in its
        /// LifeCycleCostDetails. Each child element is nested inside its parent, so element depth
        /// mirrors the parent chain. importLifeCycleCostDetail walks the same nesting to rebuild
        /// the parent links.
        /// </summary>
        private static string SerialiseLifeCycleCostDetail(LifeCycleCostDetail detail)
        {
            StringBuilder propertyXml = new StringBuilder();
            // Only the name goes through HelperFuncs.Sanitise; the unit and numbers use default
            // ToString. A null nullable value is written as an empty attribute, which the import
            // side's TryParse turns back into null.
            propertyXml.Append(string.Format(@"
            <LifeCycleCostDetail lccdName=""{0}"" lccdQuantity=""{1}"" lccdUnit=""{2}"" lccdCurrentRate=""{3}"" lccdFirstRenewal=""{4}"" lccdCycle=""{5}"" lccdOrder=""{6}"">",
            HelperFuncs.Sanitise(detail.lccdName, true),
            detail.lccdQuantity,
            detail.lccdUnit,
            detail.lccdCurrentRate,
            detail.lccdFirstRenewal,
            detail.lccdCycle,
            detail.lccdOrder));

            // A detail with no children yields just its open and close tags with whitespace
            // between them.
            if (detail.LifeCycleCostDetails.Count() > 0)
                foreach (var child in detail.LifeCycleCostDetails)
                {
                    propertyXml.Append(string.Format(@"
                {0}", SerialiseLifeCycleCostDetail(child)));
                }

            propertyXml.Append(@"
            </LifeCycleCostDetail>");

            return propertyXml.ToString();
        }

        /// <summary>
        /// Pass-through to HelperFuncs.Sanitise. The export side calls it with true when writing
        /// attribute text, and the import side calls it with false when reading values back.
        /// </summary>
        public static string Sanitise(string str, bool isSerialising)
        {
            return HelperFuncs.Sanitise(str, isSerialising);
        }
        /// <summary>
        /// Export multiple appraisals to an xml document
        /// </summary>
        public static bool Export(IList<IEditableAppraisal> appraisals, string toPath, Formats format)
        {
            // The whole text is built before any file is opened. A null result (a null list, or an
            // exception logged inside the builder) or an empty string leaves the target file
            // untouched and makes this method return false.
            var xml = AppraisalTools.Export(appraisals, format);

            if (!string.IsNullOrEmpty(xml))
                using (var xmlWriter = new System.IO.StreamWriter(toPath))
                {
                    xmlWriter.WriteLine(xml);
                }

            return !string.IsNullOrEmpty(xml);
        }
        /// <summary>
        /// Single-appraisal overload that returns the text instead of writing it.
        /// </summary>
        public static string Export(IEditableAppraisal appraisal, Formats format)
        {
            return AppraisalTools.Export(new List<IEditableAppraisal> { appraisal }, format);
        }

        /// <summary>
        /// Returns null for a null list, and also when any exception escapes the body; such
        /// exceptions are logged, not rethrown, so callers must treat null as failure.
        /// </summary>
        public static string Export(IList<IEditableAppraisal> appraisals, Formats format)
        {
            try
            {
                if (appraisals == null)
                    return null;
                // Any format other than JSON falls through to the XML branch.
                if (format == Formats.JSON)
                {
                    //appraisals
                    if (appraisals.Count == 1)
                    {
                        return appraisals[0].GetAppraisalJson(true);
                    }
                    else
                    {
                        StringBuilder json = new StringBuilder();
                        json.Append("[");
                        bool first = true;
                        foreach (var appraisal in appraisals)
                        {
                            // The first flag puts a comma before every element except the first,
                            // so there is never a trailing comma.
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                json.Append(",");
                            }
                            json.AppendLine(appraisal.GetAppraisalJson(true));
                        }
                        json.Append("]");
                        return json.ToString();
                    }
                }
                //XML
                else
                {
                    // Each appraisal's XML is generated once here and reused for the life cycle
                    // cost, curve and depreciation scans. Indexes in xmls match indexes in
                    // appraisals, which the depreciation loop below relies on.
                    var xmls = new List<string>();
                    foreach (var appraisal in appraisals)
                    {
                        xmls.Add(appraisal.GetAppraisalXml(false));
                    }
                    var xml = new StringBuilder();
                    // The root element records the current user and the export time in
                    // day/month/year 24-hour form; both values go through Sanitise like other
                    // attribute text.
                    xml.Append(string.Format(@"<Export currentUser=""{0}"" currentTime=""{1}"">", Sanitise(Connection.CurrentUser.uName, true), Sanitise(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), true)));

                    // Sections are written in this order: questions, life cycle costs,
                    // user-defined curves, appraisals, then depreciation sets. Import handles
                    // sections in document order and creates the appraisals only after all
                    // reference data has been processed.
                    AppendUserDefinedQuestions(xml);
                    AppendLifeCycleCosts(xml, xmls);

                    var curveIDS = new List<Guid>();

                    //get the ids of the user defined curves
                    foreach (var appraisalXml in xmls)
                    {
                        // Blank appraisal XML is skipped rather than parsed, since XDocument.Parse
                        // would throw on it.
                        if (!string.IsNullOrWhiteSpace(appraisalXml))
                        {
                            var xdoc = XDocument.Parse(appraisalXml);
                            var cashflow = xdoc.Descendants("cDevCashflowItem");

                            // For each cashflow item, only its first SpreadMethod element is
                            // considered, because the inner loop always ends after one pass. If
                            // that value is not "Curve", the item contributes nothing.
                            foreach (var cashflowItem in cashflow)
                            {
                                var spreadType = cashflowItem.Descendants("SpreadMethod");
                                foreach (var element in spreadType)
                                {
                                    if (element.Attribute("Value").Value != "Curve")
                                        break;
                                    // Only the first CurrentCurveName is read. An empty name, a
                                    // name with no matching curve, a curve not flagged
                                    // cUserDefined, or one already collected adds nothing, so each
                                    // user-defined curve is listed once however many items use it.
                                    var currentCurveName = cashflowItem.Descendants("CurrentCurveName");
                                    foreach (var name in currentCurveName)
                                    {
                                        var nameValue = name.Attribute("Value").Value;
                                        if (string.IsNullOrEmpty(nameValue))
                                            break;
                                        var curve = Connection.Context.Curves.SingleEntity(c => c.cName == nameValue);
                                        if (curve == null || !curve.cUserDefined || curveIDS.Contains(curve.cID))
                                            break;
                                        curveIDS.Add(curve.cID);
                                        break;
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // The whole UserDefinedCurves section is left out when no user-defined curve
                    // is referenced.
                    if (curveIDS.Count > 0)
                    {
                        xml.Append(@"
    <UserDefinedCurves>");
                        foreach (var curveID in curveIDS)
                        {
                            // Curves are looked up again by ID; one that no longer resolves is
                            // skipped, leaving no empty Curve element.
                            var curve = Connection.Context.Curves.SingleEntity(c => c.cID == curveID);
                            if (curve != null)
                            {
                                var points = new StringBuilder();
                                // Points are written in the order CurvePoints yields them.
                                // importUserDefinedCurve compares point sets without regard to
                                // order, so reordering alone does not count as a change on import.
                                foreach (var pnt in curve.CurvePoints)
                                {
                                    points.Append(string.Format(@"
            <Point X=""{0}"" Y=""{1}"" />", pnt.cpXCoordinate, pnt.cpYCoordinate));
                                }
                                xml.Append(string.Format(@"
        <Curve Name=""{0}"">
            {1}
        </Curve>", Sanitise(curve.cName, true), points.ToString()));
                            }
                        }
                        xml.Append(@"
    </UserDefinedCurves>");
                    }

                    // Each appraisal's XML is generated again here rather than taken from xmls. It
                    // is embedded as raw markup inside an Appraisal element whose Name attribute
                    // Import reads back as the appraisal's name.
                    xml.Append(@"
    <Appraisals>");
                    foreach (var appraisal in appraisals)
                    {
                        xml.Append(string.Format(@"
        <Appraisal Name=""{0}"">
            {1}
        </Appraisal>", Sanitise(appraisal.Name, true), appraisal.GetAppraisalXml(false)));
                    }
                    xml.Append(@"
    </Appraisals>");

                    // Collects each depreciation set named by a DepreciationSet element's Value
                    // attribute in any appraisal, resolved against the database by exact name and
                    // kept once per name.
                    var depreciationSets = new List<DepreciationSet>();

                    for (int x = 0; x < appraisals.Count; x++)
                    {
                        var appraisal = appraisals[x];
                        var appraisalXml = xmls[x];

                        if (!string.IsNullOrWhiteSpace(appraisalXml))
                        {
                            var xdoc = XElement.Parse(appraisalXml);
                            foreach (var depreciationSetElement in xdoc.Descendants("DepreciationSet").Select(ds => ds))
                            {
                                var setAttribute = depreciationSetElement.Attribute("Value");
                                // A DepreciationSet element without a Value attribute is ignored.
                                if (setAttribute != null)
                                {
                                    // The attribute value is run through Sanitise with false
                                    // before it is compared with dsName.
                                    var depreciationSet = Sanitise(setAttribute.Value, false);
                                    // A name already collected is not looked up again. A name with
                                    // no matching set in the database is dropped, so the file
                                    // carries only sets that exist locally.
                                    if (depreciationSets.Count == 0 || !depreciationSets.Any(d => depreciationSet == d.dsName))
                                    {
                                        //look for the depreciation set on our system
                                        //load it only if it is not loaded already
                                        DepreciationSet existingSet = null;
                                        // Takes the first set in enumeration order whose dsName
                                        // equals the name exactly.
                                        foreach (var set in Connection.Context.DepreciationSets)
                                        {
                                            if (depreciationSet == set.dsName)
                                            {
                                                existingSet = set;
                                                break;
                                            }
                                        }

                                        //add it to the list if it is loaded
                                        if (existingSet != null)
                                            depreciationSets.Add(existingSet);
                                    }
                                }
                            }
                        }
                    }

                    // Each set is written with all of its components. importDepreciationSet treats
                    // that list as complete and deletes any local component the file does not
                    // name.
                    if (depreciationSets.Count > 0)
                    {
                        xml.Append(@"
    <DepreciationSets>");
                        foreach (var ds in depreciationSets)
                        {
                            xml.Append(string.Format(@"
        <DepreciationSet dsName=""{0}"" >", Sanitise(ds.dsName, true)));
                            foreach (var dc in ds.Components)
                            {
                                // Percent and life use default ToString and are read back on
                                // import with double.TryParse and int.TryParse.
                                xml.Append(string.Format(@"
            <DepreciationComponent dcName=""{0}"" dcPercent=""{1}"" dcLife=""{2}"" />", Sanitise(dc.dcName, true), dc.dcPercent, dc.dcLife));
                            }
                            xml.Append(@"
        </DepreciationSet>");
                        }
                        xml.Append(@"
    </DepreciationSets>");
                    }

                    xml.Append(@"
</Export>");
                    return xml.ToString();
                }
            }
            catch (Exception e)
            {
                // Any failure while building the text is logged and becomes the null return below.
                System.Converter.WriteToLog(() => e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Writes every question that passes the !aqProtected filter, together with the sequence
        /// row that links it to the fixed type ID in the lookup. ImportQuestion uses these to
        /// recreate both the question and its position.
        /// </summary>
        private static void AppendUserDefinedQuestions(StringBuilder xml)
        {
            xml.Append(@"
    <UserDefinedQuestions>");
            foreach (var question in Connection.Context.AppraisalQuestions.Filter(q => !q.aqProtected))
            {
                // When no sequence exists for this question under that type ID, all three sequence
                // attributes are written empty, and ImportQuestion then creates no sequence.
                var sequence = Connection.Context.AppraisalQuestionSequences.SingleEntity(s => s.aqsQuestionID == question.aqID && s.aqsTypeID == new Guid("0C92B53C-2DA1-48FB-81B5-5536FD855283"));
                // Free text and formulas go through Sanitise; numbers, flags and the default
                // answer use ToString. Booleans therefore appear as True or False, which
                // bool.TryParse reads back on import.
                xml.Append(string.Format(@"
        <Question aqQuestion=""{0}"" aqAnswerType=""{1}"" aqFqName=""{2}"" aqMeasurementUnit=""{3}"" aqValidationFormula=""{4}"" aqComments=""{5}"" aqHelpUrl=""{6}"" aqReadOnlyFormula=""{7}"" aqAnswerVariesByYear=""{8}"" aqFormat=""{9}"" aqProtected=""{10}"" aqVisibilityFormula=""{11}"" aqAnswerRequiredFormula=""{12}"" aqDefaultAnswer=""{13}"" aqTotalFormula=""{14}"" aqMaxLength=""{15}"" aqIsKeyPreview=""{16}"" aqIsKeySummary=""{17}"" aqMinValue=""{18}"" aqMaxValue=""{19}"" aqValidationMessage=""{20}"" aqKeySummaryOrder=""{21}"" aqEnableValidation=""{22}"" aqsTypeID=""{23}"" aqsSectionID=""{24}"" aqsOrder=""{25}"" />",
    Sanitise(question.aqQuestion, true),
    question.aqAnswerType,
    Sanitise(question.aqFqName, true),
    question.aqMeasurementUnit,
    Sanitise(question.aqValidationFormula, true),
    Sanitise(question.aqComments, true),
    Sanitise(question.aqHelpUrl, true),
    Sanitise(question.aqReadOnlyFormula, true),
    question.aqAnswerVariesByYear,
    Sanitise(question.aqFormat, true),
    question.aqProtected,
    Sanitise(question.aqVisibilityFormula, true),
    Sanitise(question.aqAnswerRequiredFormula, true),
    question.aqDefaultAnswer,
    Sanitise(question.aqTotalFormula, true),
    question.aqMaxLength,
    question.aqIsKeyPreview,
    question.aqIsKeySummary,
    question.aqMinValue,
    question.aqMaxValue,
    Sanitise(question.aqValidationMessage, true),
    question.aqKeySummaryOrder,
    question.aqEnableValidation,
    sequence != null ? sequence.aqsTypeID.ToString() : null,
    sequence != null ? sequence.aqsSectionID.ToString() : "",
    sequence != null ? sequence.aqsOrder.ToString() : ""));
            }
            xml.Append(@"
    </UserDefinedQuestions>");
        }

        /// <summary>
        /// Works out which database life cycle costs the appraisals use, from the first child
        /// element of each MajorRepairs_LifeCycleCostItem, and writes each cost with its whole
        /// detail tree. Failures are logged here so the rest of the export still goes ahead.
        /// </summary>
        private static void AppendLifeCycleCosts(StringBuilder xml, IList<string> xmls)
        {
            try
            {
                List<LifeCycleCost> lccs = new List<LifeCycleCost>();

                for (int x = 0; x < xmls.Count; x++)
                {
                    var appraisalXml = xmls[x];

                    if (!string.IsNullOrWhiteSpace(appraisalXml))
                    {
                        var xdoc = XElement.Parse(appraisalXml);
                        foreach (var lccCategory in xdoc.Descendants("MajorRepairs_LifeCycleCostItem").Select(lcc => lcc))
                        {
                            // Only the first child node is read, and only if it is an element; an
                            // item whose first node is text or a comment is skipped.
                            XElement lccItem = lccCategory.FirstNode as XElement;
                            if (lccItem != null)
                            {
                                // A database cost matches when the item's name starts with that
                                // cost's lccName. For an item named "Roof A" and costs "Roof" and
                                // "Roof A", both match, and the loop keeps whichever comes last in
                                // enumeration order because it does not stop at the first match.
                                var lccName = HelperFuncs.Sanitise(lccItem.Attribute("lccName").Value, false);
                                // An item is skipped when any cost already collected is a prefix
                                // of its name, which also keeps a cost from being listed twice.
                                if (lccs.Count == 0 || !lccs.Any(l => lccName.StartsWith(l.lccName)))
                                {
                                    LifeCycleCost lcc = null;
                                    foreach (var existingLcc in Connection.Context.LifeCycleCosts)
                                    {
                                        if (lccName.StartsWith(existingLcc.lccName))
                                        {
                                            lcc = existingLcc;
                                        }
                                    }
                                    if (lcc != null)
                                        lccs.Add(lcc);
                                }
                            }
                        }
                    }

                }

                if (lccs.Count > 0)
                {
                    xml.Append(@"
    <LifeCycleCosts>");
                    foreach (var lcc in lccs)
                    {
                        // Only top-level details (no lccdParentID) are written here.
                        // SerialiseLifeCycleCostDetail nests their descendants, so no detail
                        // appears twice.
                        xml.Append(string.Format(@"
        <LifeCycleCost lccName=""{0}"" lccFloorArea=""{1}"" >", Sanitise(lcc.lccName, true), (lcc.lccFloorArea)));
                        foreach (var lccd in lcc.LifeCycleCostDetails.Where(lccd => !lccd.lccdParentID.HasValue))
                        {
                            xml.Append(string.Format(@"
            {0}", SerialiseLifeCycleCostDetail(lccd)));
                        }
                        xml.Append(@"
        </LifeCycleCost>");
                    }
                    xml.Append(@"
    </LifeCycleCosts>");
                }
            }
            catch (Exception e)
            {
                // Both a fixed message and the exception text are logged.
                System.Converter.WriteToLog(() => "Unable to export the life cycle costs");
                System.Converter.WriteToLog(() => e.ToString());
            }
        }
        #endregion

        #region Importing
        /// <summary>
        /// Import the appraisal questions with user consent
        /// </summary>
        /// <param name="node"></param>
        private static bool ImportQuestions(XmlNode node)
        {
            //find questions not loaded
            bool imported = false;
            // The user is asked only if IsNewQuestion finds at least one new child; the scan stops
            // at the first one. After Yes, ImportQuestion runs for every child and rechecks each,
            // so existing questions are left alone. The method returns true whenever the user
            // agreed and the section had children, even if nothing was created.
            bool newQuestionFound = false;
            foreach (XmlNode questionNode in node.ChildNodes)
            {
                if (IsNewQuestion(questionNode))
                {
                    newQuestionFound = true;
                    break;
                }
            }
            if (newQuestionFound && MessageBox.Show("The imported appraisal uses some new User Defined Questions. Do you want to import them into your database?", "ProVal LS", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (XmlNode questionNode in node.ChildNodes)
                {
                    ImportQuestion(questionNode);
                    imported = true;
                }
            }
            return imported;
        }

        /// <summary>
        /// A question is matched by aqFqName first; the question text is used only when that
        /// attribute is missing or blank. A node with neither counts as not new, so it never
        /// triggers the prompt.
        /// </summary>
        private static bool IsNewQuestion(XmlNode question)
        {
            var fqname = question.Attributes.GetNamedItem("aqFqName");
            if (fqname != null && !string.IsNullOrWhiteSpace(fqname.Value))
            {
                return !Connection.Context.AppraisalQuestions.Any(qq => qq.aqFqName == fqname.Value);
            }
            var questionNode = question.Attributes.GetNamedItem("aqQuestion");
            if (questionNode != null && !string.IsNullOrWhiteSpace(questionNode.Value))
            {
                return !Connection.Context.AppraisalQuestions.Any(qq => qq.aqQuestion == questionNode.Value);
            }
            return false;
        }

        /// <summary>
        /// A cost whose exact name already exists is left unchanged, details included. Otherwise
        /// the cost is created, submitted, and its detail tree rebuilt beneath it. An exception
        /// such as a missing attribute is logged and abandons only this cost, after whatever
        /// details were already submitted.
        /// </summary>
        private static void importLifeCycleCost(XmlNode node)
        {
            try
            {
                var name = Sanitise(node.Attributes["lccName"].Value, false);
                double floorArea = 0;
                // An unparseable floor area leaves floorArea at 0, since TryParse sets its output
                // to 0 on failure.
                double.TryParse(node.Attributes["lccFloorArea"].Value, out floorArea);

                var lcc = Connection.Context.LifeCycleCosts.FirstOrDefault(l => l.lccName == name);
                if (lcc != null)
                    return;

                lcc = LifeCycleCost.Create(name, floorArea, Connection.Context);
                // The cost is submitted before any detail is created; details are then submitted
                // one by one as the tree is walked.
                Connection.SubmitChanges(Connection.Context, true);

                for (int x = 0; x < node.ChildNodes.Count; x++)
                {
                    importLifeCycleCostDetail(node.ChildNodes[x], lcc, null);
                }
            }
            catch (Exception e)
            {
                System.Converter.WriteToLog(() => e.ToString());
            }
        }

        /// <summary>
        /// Recreates one detail under the given parent (null for top level), then its children with
        /// itself as parent, mirroring the nesting SerialiseLifeCycleCostDetail writes. A numeric
        /// field that fails to parse is stored as null. First renewal and cycle must fit a byte, so
        /// "300" or "-1" becomes null.
        /// </summary>
        private static void importLifeCycleCostDetail(XmlNode node, LifeCycleCost lcc, LifeCycleCostDetail parent)
        {
            var name = Sanitise(node.Attributes["lccdName"].Value, false);

            double lccdQuantity;
            double? quantity = null;
            if (double.TryParse(node.Attributes["lccdQuantity"].Value, out lccdQuantity))
                quantity = lccdQuantity;

            // The unit is taken as raw text, so an empty attribute gives an empty string, not
            // null.
            var unit = node.Attributes["lccdUnit"].Value;

            double lccdCurrentRate;
            double? currentRate = null;
            if (double.TryParse(node.Attributes["lccdCurrentRate"].Value, out lccdCurrentRate))
                currentRate = lccdCurrentRate;

            byte lccdFirstRenewal;
            byte? firstRenewal = null;
            if (byte.TryParse(node.Attributes["lccdFirstRenewal"].Value, out lccdFirstRenewal))
                firstRenewal = lccdFirstRenewal;

            byte lccdCycle;
            byte? cycle = null;
            if (byte.TryParse(node.Attributes["lccdCycle"].Value, out lccdCycle))
                cycle = lccdCycle;

            int lccdOrder;
            int? order = null;
            if (int.TryParse(node.Attributes["lccdOrder"].Value, out lccdOrder))
                order = lccdOrder;

            var lccd = LifeCycleCostDetail.Create(lcc, name, parent, quantity, unit, currentRate, firstRenewal, cycle, order, Connection.Context);
            // Each detail is submitted before its children are created.
            Connection.SubmitChanges(Connection.Context, true);

            for (int x = 0; x < node.ChildNodes.Count; x++)
            {
                importLifeCycleCostDetail(node.ChildNodes[x], lcc, lccd);
            }
        }

        /// <summary>
        /// Import the life cycle costs with user consent
        /// </summary>
        /// <param name="node"></param>
        private static bool ImportLifeCycleCosts(XmlNode node)
        {
            // This prompt appears whenever the file has a LifeCycleCosts section, with no check
            // first for missing costs; after Yes, importLifeCycleCost skips existing names one by
            // one.
            if (MessageBox.Show("The imported appraisal uses some Life Cycle Costs. Do you want to import them if they do not exist in your database?", "ProVal LS", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                for (int x = 0; x < node.ChildNodes.Count; x++)
                {
                    importLifeCycleCost(node.ChildNodes[x]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds or creates the set by name, then makes its components match the file. Each listed
        /// component is created or has its percent and life overwritten, and each existing
        /// component the file does not list is deleted. With local A, B, C and a file listing A, C,
        /// D, A and C are updated, D is added and B is removed.
        /// </summary>
        private static void importDepreciationSet(XmlNode node)
        {
            try
            {
                var name = Sanitise(node.Attributes["dsName"].Value, false);
                var depreciationSet = Connection.Context.DepreciationSets.FirstOrDefault(d => d.dsName == name);
                if (depreciationSet == null)
                {
                    depreciationSet = DepreciationSet.Create(name, Connection.Context);
                    Connection.SubmitChanges(Connection.Context, true);
                }

                // ToList takes a snapshot, so removing matched components from toDelete leaves the
                // set's own Components collection alone.
                var toDelete = depreciationSet.Components.ToList();
                for (int x = 0; x < node.ChildNodes.Count; x++)
                {
                    var dc = importDepreciationComponent(node.ChildNodes[x], depreciationSet);
                    // Removal relies on importDepreciationComponent returning the same component
                    // object already held in Components when a name matches.
                    toDelete.Remove(dc);
                }

                foreach (var component in toDelete)
                {
                    component.DeleteOnSubmit(Connection.Context);
                }

                Connection.SubmitChanges(Connection.Context, true);
            }
            catch (Exception e)
            {
                // Errors go to HelperFuncs.Writeline, and the set keeps whatever was submitted
                // before the failure.
                HelperFuncs.Writeline(e);
            }
        }

        /// <summary>
        /// Components are matched by exact name within the set. Unparseable percent or life is
        /// stored as 0 through GetValueOrDefault, not as null, and each component's change is
        /// submitted at once.
        /// </summary>
        private static DepreciationComponent importDepreciationComponent(XmlNode node, DepreciationSet depreciationSet)
        {
            var name = Sanitise(node.Attributes["dcName"].Value, false);

            double percentValue;
            double? percent = null;
            if (double.TryParse(node.Attributes["dcPercent"].Value, out percentValue))
                percent = percentValue;

            int lifeValue;
            int? life = null;
            if (int.TryParse(node.Attributes["dcLife"].Value, out lifeValue))
                life = lifeValue;

            var dc = depreciationSet.Components.FirstOrDefault(d => d.dcName == name);
            if (dc == null)
            {
                dc = DepreciationComponent.Create(depreciationSet, name, percent.GetValueOrDefault(), life.GetValueOrDefault(), Connection.Context);
            }
            else
            {
                dc.dcPercent = percent.GetValueOrDefault();
                dc.dcLife = life.GetValueOrDefault();
            }

            Connection.SubmitChanges(Connection.Context, true);
            return dc;
        }

        /// <summary>
        /// Import the depreciation sets with user consent
        /// </summary>
        /// <param name="node"></param>
        private static bool ImportDepreciationSets(XmlNode node)
        {
            //find depreciation sets not loaded
            bool importNewSets = false;
            // Shows the prompt if any set is missing by name, or any file component is missing
            // from its local set or differs in percent or life. Local components absent from the
            // file do not trigger it, though importDepreciationSet deletes them if the prompt is
            // answered Yes for another reason.
            foreach (XmlNode depSetNode in node.ChildNodes)
            {
                var nameSet = Sanitise(depSetNode.Attributes["dsName"].Value, false);

                if (!Connection.Context.DepreciationSets.Any(ds => ds.dsName == nameSet))
                {
                    importNewSets = true;
                    // A missing set ends the whole scan. The inner breaks below end only that
                    // set's component loop, which is enough because the flag is already set.
                    break;
                }

                // The set exists here because the Any check above passed.
                var set = Connection.Context.DepreciationSets.FirstOrDefault(ds => ds.dsName == nameSet);

                foreach (XmlNode depSetComponent in depSetNode.ChildNodes)
                {
                    var nameComponent = Sanitise(depSetComponent.Attributes["dcName"].Value, false);
                    var component = set.Components.FirstOrDefault(dc => dc.dcName == nameComponent);
                    if (component == null)
                    {
                        importNewSets = true;
                        break;
                    }

                    double percentValue;
                    double? percent = null;
                    if (double.TryParse(depSetComponent.Attributes["dcPercent"].Value, out percentValue))
                        percent = percentValue;

                    // Percent and life are compared with exact equality on the values parsed from
                    // the file.
                    if (component.dcPercent != percent)
                    {
                        importNewSets = true;
                        break;
                    }

                    int lifeValue;
                    int? life = null;
                    if (int.TryParse(depSetComponent.Attributes["dcLife"].Value, out lifeValue))
                        life = lifeValue;

                    if (component.dcLife != life)
                    {
                        importNewSets = true;
                        break;
                    }
                }
            }
            // After Yes, every set in the section is processed, not only those that differed, so
            // matching sets are rewritten with the same values.
            if (importNewSets && MessageBox.Show("The imported appraisal uses some Depreciation Sets. Do you want to import them if they do not exist in your database?", "ProVal LS", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                for (int x = 0; x < node.ChildNodes.Count; x++)
                {
                    importDepreciationSet(node.ChildNodes[x]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds a curve by exact name. For an existing curve, the file's points replace the stored
        /// ones only when the two differ as sets. For a new curve, the curve is created and
        /// submitted, then its points are added. A point value that double.Parse rejects throws, is
        /// logged, and stops this curve.
        /// </summary>
        private static void importUserDefinedCurve(XmlNode node)
        {
            try
            {
                var name = Sanitise(node.Attributes["Name"].Value, false);
                bool update = false;
                var curve = Connection.Context.Curves.FirstOrDefault(c => c.cName == name);

                if (curve != null)
                {
                    //points in the file
                    List<Point> points = new List<Point>();
                    // All points are parsed before anything changes, so a bad point leaves an
                    // existing curve untouched.
                    for (int x = 0; x < node.ChildNodes.Count; x++)
                    {
                        var pntNode = node.ChildNodes[x];
                        var pntX = double.Parse(pntNode.Attributes["X"].Value);
                        var pntY = double.Parse(pntNode.Attributes["Y"].Value);
                        points.Add(new Point(pntX, pntY));
                    }

                    //check if they are the same
                    bool isDiff = false;
                    // The sets are equal when the counts match and each point in either list has
                    // an exact X and Y match in the other; order is ignored. Stored (0,0),(1,1)
                    // and file (1,1),(0,0) count as equal, so nothing is written.
                    if (curve.Points.Count != points.Count)
                    {
                        isDiff = true;
                    }
                    else
                    {
                        foreach (var point in points)
                        {
                            if (!curve.Points.Any(p => p.X == point.X && p.Y == point.Y))
                            {
                                isDiff = true;
                                break;
                            }
                        }
                        if (!isDiff)
                        {
                            foreach (var point in curve.Points)
                            {
                                if (!points.Any(p => p.X == point.X && p.Y == point.Y))
                                {
                                    isDiff = true;
                                    break;
                                }
                            }
                        }
                    }

                    //update the points if they differ
                    if (isDiff)
                    {
                        // The old points are deleted and that deletion is submitted directly on
                        // the DataContext before the new points are created.
                        foreach (var point in curve.CurvePoints)
                        {
                            Connection.Context.DeleteOnSubmit(point);
                        }
                        ((System.Data.Linq.DataContext)Connection.Context).SubmitChanges();

                        foreach (var point in points)
                        {
                            CurvePoint.Create(curve, point.X, point.Y, Connection.Context);
                        }
                    }
                }
                else
                {
                    curve = Curve.Create(name, Connection.Context);
                    Connection.SubmitChanges(Connection.Context, true);

                    for (int x = 0; x < node.ChildNodes.Count; x++)
                    {
                        var pntNode = node.ChildNodes[x];
                        var pntX = double.Parse(pntNode.Attributes["X"].Value);
                        var pntY = double.Parse(pntNode.Attributes["Y"].Value);
                        CurvePoint.Create(curve, pntX, pntY, Connection.Context);
                    }
                    // update is set only on this branch, so the closing SubmitChanges runs only
                    // for a newly created curve.
                    update = true;
                }

                if (update)
                {
                    Connection.SubmitChanges(Connection.Context, true);
                }
            }
            catch (Exception e)
            {
                System.Converter.WriteToLog(() => e.ToString());
            }
        }

        /// <summary>
        /// Import the user defined curves with user consent
        /// </summary>
        /// <param name="node"></param>
        private static bool ImportUserDefinedCurves(XmlNode node)
        {
            // The user is asked whenever the section exists, without checking for differences
            // first.
            if (MessageBox.Show("The imported appraisal uses some User Defined Curves. Do you want to import them if they do not exist in your database?", "ProVal LS", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                for (int x = 0; x < node.ChildNodes.Count; x++)
                {
                    importUserDefinedCurve(node.ChildNodes[x]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Import method for importing appraisals
        /// </summary>
        /// <param name="path">the path to the file</param>
        /// <param name="type">the type of appraisal to be imported as</param>
        /// <param name="region">the region of the appraisals</param>
        /// <param name="project">the project of the appraisals</param>
        public static List<Appraisal> Import(string path, AppraisalType type, Region region, Project project)
        {
            // A null, empty or missing path returns null rather than throwing. The extension test
            // ignores case, so .JSON files are converted as well; the rest of the method treats
            // the text as XML.
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
                return null;

            //read the file
            string xml = new System.IO.StreamReader(path).ReadToEnd();

            //check if it's JSON, and convert to XML
            if (System.IO.Path.GetExtension(path).ToLower() == ".json")
                xml = JSonConverter.ConvertJsonToXml(xml);

            //escape & with &amp; for XML compatibility
            if (!string.IsNullOrEmpty(xml))
                xml = xml.Replace(" & ", " &amp; ");

            //check if it is not an appraisal file
            if (!xml.Contains("<cBusinessAppraisal") && MessageBox.Show("This file does not appear to be an appraisal. Are you sure you want to import it?", "Import file", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                // Reached only when the text lacks "<cBusinessAppraisal" and the user answers No;
                // Yes carries on to parsing. Before this check, an ampersand with a space on each
                // side was escaped, so "A & B" parses while "A&B" does not.
                throw new Exception("This is not an appraisal");
            }

            // The catch only rethrows, so LoadXml parse errors, and exceptions the helper imports
            // do not log themselves, reach the caller.
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(xml);
                XmlNode node = xdoc.DocumentElement;
                // The file is rejected only when the root is not Export and has fewer than two
                // children. A cBusinessAppraisal root with more children passes and is imported
                // whole.
                if (node.Name != "Export" && node.ChildNodes.Count < 2)
                    return null;//not a valid import file
                // appraisalNode starts as the root. If no Appraisals section or cBusinessAppraisal
                // child is found, a file whose root is itself the appraisal is imported as one
                // appraisal.
                XmlNode appraisalsNode = null;
                XmlNode appraisalNode = node;

                // Sections are handled in document order, and each reference-data section prompts
                // separately. Answering No to any prompt does not stop the appraisals being
                // imported afterwards.
                for (int x = 0; x < node.ChildNodes.Count; x++)
                {
                    var group = node.ChildNodes[x];
                    if (group.Name == "UserDefinedQuestions")
                    {
                        ImportQuestions(group);
                    }
                    else if (group.Name == "LifeCycleCosts")
                    {
                        ImportLifeCycleCosts(group);
                    }
                    else if (group.Name == "DepreciationSets")
                    {
                        ImportDepreciationSets(group);
                    }
                    else if (group.Name == "UserDefinedCurves")
                    {
                        ImportUserDefinedCurves(group);
                    }
                    else if (group.Name == "Appraisals")
                    {
                        appraisalsNode = group;
                    }
                    else if (group.Name == "cBusinessAppraisal")
                    {
                        appraisalNode = group;
                    }
                }
                var appraisals = new List<Appraisal>();

                // An Appraisals section takes precedence over any single appraisal node.
                if (appraisalsNode != null)
                {
                    foreach (XmlNode appraisal in appraisalsNode.ChildNodes)
                    {
                        var name = appraisal.Attributes.GetNamedItem("Name");
                        // Each child gives one appraisal, named from its Name attribute or a
                        // localised default. When the content starts with a CDATA section, the
                        // text of that first child is used instead of the raw inner markup.
                        var a = ImportAppraisal(name != null ? name.Value : International.LocalisedWithComment("New Imported Appraisal", "Default name for an imported appraisal"), type, project, region, appraisal.InnerXml.StartsWith("<![CDATA") ? appraisal.FirstChild.Value : appraisal.InnerXml);
                        if (a != null)
                            appraisals.Add(a);
                    }
                }
                else
                {
                    var name = appraisalNode.Attributes.GetNamedItem("Name");
                    // Without a Name attribute, the file name without its extension is used, so
                    // "Site A.xml" yields "Site A". The node's full outer markup is stored.
                    var a = ImportAppraisal(name != null ? name.Value : System.IO.Path.GetFileNameWithoutExtension(path), type, project, region, appraisalNode.OuterXml);
                    if (a != null)
                        appraisals.Add(a);
                }
                // The list may be empty, for example when the Appraisals section has no children;
                // this differs from the null returned for a missing file or a rejected root.
                return appraisals;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// imports the appraisal to the database
        /// </summary>
        public static Appraisal ImportAppraisal(string name, AppraisalType type, Project project, Region region, string xml)
        {
            // Creates the appraisal for the current user with the given type, project and region,
            // then stores the parsed XML in aAppraisal; nothing is submitted here. Text that is
            // not well-formed XML makes XElement.Parse throw to the caller.
            var appraisal = Appraisal.Create(name, type, project, region, Connection.CurrentUser, false, null, Connection.Context);
            appraisal.aAppraisal = XElement.Parse(sanitiseXml(xml));
            return appraisal;
        }

        private static string sanitiseXml(string xml)
        {
            // Each apostrophe becomes the text "&amp;apos;", so after parsing, a text or
            // double-quoted attribute value holds the literal entity "&apos;" where the apostrophe
            // was.
            if (xml.Contains("'"))
                xml = xml.Replace("'", "&amp;apos;");
            return xml;
        }

        private static void ImportQuestion(XmlNode questionNode)
        {
            // Novelty is rechecked here, so calling this for every child after the user agreed
            // leaves existing questions alone.
            if (!IsNewQuestion(questionNode))
                return;

            var fqname = questionNode.Attributes.GetNamedItem("aqFqName");
            // A question is created only when the aqFqName attribute is present and its exact
            // value is not yet in the database. A node without that attribute is not created, even
            // if IsNewQuestion found its question text new.
            if (fqname != null && !Connection.Context.AppraisalQuestions.Any(qq => qq.aqFqName == fqname.Value))
            {
                Guid? aqsTypeID = null;
                Guid? aqsSectionID = null;
                int? aqsOrder = null;
                var newQuestion = AppraisalQuestion.Create(fqname.Value, Connection.Context);

                // Attributes are matched by name in any order, and unknown names are ignored. Text
                // fields go through Sanitise with false, the reverse of the export side. Flags
                // that fail to parse become false; numbers become null, except the measurement
                // unit, which becomes 0.
                foreach (XmlAttribute attribute in questionNode.Attributes)
                {
                    switch (attribute.Name)
                    {
                        case "aqQuestion":
                            newQuestion.aqQuestion = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqAnswerType":
                            newQuestion.aqAnswerType = convertToByte(attribute.Value);
                            break;
                        case "aqMeasurementUnit":
                            newQuestion.aqMeasurementUnit = convertToByte(attribute.Value).GetValueOrDefault();
                            break;
                        case "aqValidationFormula":
                            newQuestion.aqValidationFormula = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqComments":
                            newQuestion.aqComments = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqHelpUrl":
                            newQuestion.aqHelpUrl = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqReadOnlyFormula":
                            newQuestion.aqReadOnlyFormula = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqAnswerVariesByYear":
                            newQuestion.aqAnswerVariesByYear = convertToBool(attribute.Value).GetValueOrDefault();
                            break;
                        case "aqFormat":
                            newQuestion.aqFormat = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqProtected":
                            newQuestion.aqProtected = convertToBool(attribute.Value).GetValueOrDefault();
                            break;
                        case "aqVisibilityFormula":
                            newQuestion.aqVisibilityFormula = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqAnswerRequiredFormula":
                            newQuestion.aqAnswerRequiredFormula = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqDefaultAnswer":
                            // The default answer is stored as raw text, as the export side writes
                            // it without Sanitise.
                            newQuestion.aqDefaultAnswer = attribute.Value;
                            break;
                        case "aqTotalFormula":
                            newQuestion.aqTotalFormula = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqMaxLength":
                            newQuestion.aqMaxLength = convertToShort(attribute.Value);
                            break;
                        case "aqIsKeyPreview":
                            newQuestion.aqIsKeyPreview = convertToBool(attribute.Value).GetValueOrDefault();
                            break;
                        case "aqIsKeySummary":
                            newQuestion.aqIsKeySummary = convertToBool(attribute.Value).GetValueOrDefault();
                            break;
                        case "aqMinValue":
                            newQuestion.aqMinValue = convertToDouble(attribute.Value);
                            break;
                        case "aqMaxValue":
                            newQuestion.aqMaxValue = convertToDouble(attribute.Value);
                            break;
                        case "aqValidationMessage":
                            newQuestion.aqValidationMessage = ProValPlugin.AppraisalTools.Sanitise(attribute.Value, false);
                            break;
                        case "aqKeySummaryOrder":
                            newQuestion.aqKeySummaryOrder = convertToByte(attribute.Value);
                            break;
                        case "aqEnableValidation":
                            newQuestion.aqEnableValidation = convertToBool(attribute.Value).GetValueOrDefault();
                            break;
                        case "aqsTypeID":
                            aqsTypeID = convertToGuid(attribute.Value);
                            break;
                        case "aqsSectionID":
                            aqsSectionID = convertToGuid(attribute.Value);
                            break;
                        case "aqsOrder":
                            aqsOrder = convertToInt(attribute.Value);
                            break;
                    }
                }

                // A sequence is created only when all three sequence values parse. The type and
                // section are looked up by ID and passed as found, and the sequence is included in
                // appraisals and in both templates. Nothing is submitted here.
                if (aqsTypeID != null && aqsSectionID != null && aqsOrder != null)
                {
                    var sequence = AppraisalQuestionSequence.Create(Connection.Context.AppraisalTypes.FirstOrDefault(t => t.atID == aqsTypeID.Value), Connection.Context.AppraisalSections.FirstOrDefault(s => s.asID == aqsSectionID.Value), newQuestion, Connection.Context);
                    sequence.aqsOrder = aqsOrder.Value;
                    sequence.IncludeInAppraisals = true;
                    sequence.IncludeInAppraisalTemplate = true;
                    sequence.IncludeInUnitTemplate = true;
                }
            }
        }

        /// <summary>
        /// All the convertTo helpers follow this pattern: TryParse, returning null on failure so
        /// each caller chooses its own default. For example, "256" gives null here because it does
        /// not fit in a byte.
        /// </summary>
        private static byte? convertToByte(string value)
        {
            byte result;
            if (byte.TryParse(value, out result))
                return result;
            return null;
        }

        /// <summary>
        /// bool.TryParse accepts True or False in any letter case, which covers the values written
        /// on export; other text such as "1" gives null.
        /// </summary>
        private static bool? convertToBool(string value)
        {
            bool result;
            if (bool.TryParse(value, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Values outside the short range, such as "70000", give null.
        /// </summary>
        private static short? convertToShort(string value)
        {
            short result;
            if (short.TryParse(value, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Used for the minimum and maximum values, which therefore stay null when the attribute is
        /// blank.
        /// </summary>
        private static double? convertToDouble(string value)
        {
            double result;
            if (double.TryParse(value, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Used for the sequence order; blank or non-numeric text gives null, and then no sequence
        /// is created.
        /// </summary>
        private static int? convertToInt(string value)
        {
            int result;
            if (int.TryParse(value, out result))
                return result;
            return null;
        }

        /// <summary>
        /// An empty attribute, as written when no sequence existed at export, gives null, so no
        /// sequence is created on import.
        /// </summary>
        private static Guid? convertToGuid(string value)
        {
            Guid result;
            if (Guid.TryParse(value, out result))
                return result;
            return null;
        }
        #endregion
    }
}
