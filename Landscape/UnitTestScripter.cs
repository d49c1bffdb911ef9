/*
 * Generates the C# source of a UI automation test. The test opens one appraisal through its
 * project tree and checks that every question in each top-level appraisal section can be found and
 * clicked. Script fills a template in two string.Format passes. The first pass inserts the class
 * name and appraisal ID; the second inserts the tree node IDs and the per-section blocks built by
 * ScriptSection. GetTopSectionSequences chooses the sections to visit, and GetSequencesBySection
 * gathers each one's questions, including those of nested sections.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Landscape.Data;

namespace Landscape
{
    public class UnitTestScripter
    {
        #region Script
        /// <summary>
        /// treePath lists node GUIDs from the outermost project down to the appraisal, which must
        /// come last. It cannot be empty, because Last() throws on an empty list.
        /// </summary>
        public static string Script(LandscapeDBDataContext context, List<System.Guid> treePath)
        {
            var sbOriginal = new StringBuilder();
            // Brace escaping spans both passes. In this pass "{{{{" becomes "{{" and "{{0}}"
            // becomes "{0}", so the result is itself a format string. The second pass at the end
            // then turns "{{" into "{" and fills {0} and {1}. Here {0} takes the fixed class-name
            // suffix and {1} the appraisal GUID.
            sbOriginal.Append(string.Format(@"using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LandscapeHelper;
using ProValLS.BusinessRules;
using System.Diagnostics;
using DRABETRO.BL.Core;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Controls;
using Microsoft.VisualStudio.TestTools.UITesting;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TestTools.UITest.Input;
using System.Drawing;

namespace DRABETRO.UnitTests
{{{{
    /// <summary>
    /// Summary description for {0}
    /// </summary>
    [TestClass]
    public class TestUI{0} : TestUIBase
    {{{{
        public TestUI{0}()
            : base(true)
        {{{{ }}}}

        [TestMethod]
        [TestCategory(""UI"")]
        [Priority(1)]
        public void TestUI_{0}()
        {{{{
            StartTest();
        }}}}

        internal override void PerformTest(AutomationElement mainWindow)
        {{{{
            Login(mainWindow);

            var appraisalID = new Guid(""{1}"");
            #region open appraisal
            {{{{
                //delete all snapshots for the testing appraisal
                //Landscape.Data.Connection.Context.DeleteAllSnapshotsByAppraisalID(appraisalID);

                #region check if snapshot exists
                {{{{
                    //if (Landscape.Data.Connection.Context.Appraisals.Any(a => a.aSnapshotOfAppraisalID == appraisalID))
                    //    Assert.Fail(""Snapshot still exist. They have not been deleted correctky."");
                }}}}
                #endregion

                var ids = new List<string>()
                {{{{
                    {{0}}
                }}}};

                var parent = mainWindow;
                for (var i = 0; i < ids.Count; i++)
                {{{{
                    var conditions = new PropertyCondition(AutomationElement.AutomationIdProperty, ids[i]);
                    var node = parent.FindDeepChildByCondition(conditions);
                    Delay(4000);

                    if (i == ids.Count - 1)
                    {{{{
                        var p = node.GetClickablePoint();
                        //This is only supported in the Premium version of VS
                        Microsoft.VisualStudio.TestTools.UITesting.Mouse.Move(new System.Drawing.Point((int)p.X, (int)p.Y));
                        Microsoft.VisualStudio.TestTools.UITesting.Mouse.DoubleClick(System.Windows.Forms.MouseButtons.Left);
                    }}}}
                    else
                    {{{{
                        var pattern = node.GetCurrentPattern(ExpandCollapsePattern.Pattern) as ExpandCollapsePattern;
                        pattern.Expand();
                    }}}}
                }}}}
                Delay(20000);
            }}}}
            #endregion

            #region futher checks
            {{{{
                {{1}}
            }}}}
            #endregion

            CloseApplication(mainWindow);
            CloseAppraisal(mainWindow);
        }}}}

        private void ProcessSection(IEnumerable<AutomationElement> children, Dictionary<string, string> alreadyProcessed, List<QuestionHelper> questions)
        {{{{
            var stillToProcess = new List<AutomationElement>();
            foreach (var child in children)
            {{{{
                var id = child.Current.AutomationId;
                if (!string.IsNullOrEmpty(id))
                {{{{
                    if (alreadyProcessed.ContainsKey(id))
                        continue;
                    else
                        alreadyProcessed.Add(id, id);
                }}}}

                var className = child.Current.ClassName;
                if (className == ""DRABETROSpecializedCombo"")
                {{{{
                    try
                    {{{{
                        child.EnsureElementIsScrolledIntoView();
                        var p = child.GetClickablePoint();
                        //This is only supported in the Premium version of VS
                        Microsoft.VisualStudio.TestTools.UITesting.Mouse.Move(new System.Drawing.Point((int)p.X, (int)p.Y));
                        Microsoft.VisualStudio.TestTools.UITesting.Mouse.Click(System.Windows.Forms.MouseButtons.Left);

                        if (!string.IsNullOrEmpty(id))
                        {{{{
                            var q = questions.FirstOrDefault(qq => qq.ID == id);
                            if (q == null) 
                                Assert.Fail(""Question not found"");
                            else
                                q.Found = true;
                        }}}}
                    }}}}
                    catch (NoClickablePointException ex)
                    {{{{
                        ex.WriteLine();
                    }}}}
                    catch(Exception ex)
                    {{{{
                        ex.WriteLine();
                        Assert.Fail(ex.Message);
                    }}}}
                }}}}
                else if (className.Contains(""Expander""))
                {{{{
                    var pattern = child.GetCurrentPattern(ExpandCollapsePattern.Pattern) as ExpandCollapsePattern;
                    pattern.Expand();
                    Delay(2000);

                    stillToProcess.Add(child);
                }}}}
            }}}}
            foreach(var child in stillToProcess)
                ProcessSection(child.FindAllDeepChildren(), alreadyProcessed, questions);
        }}}}

        private void GoToSection(AutomationElement mainWindow, string id)
        {{{{
            Condition conditions = new PropertyCondition(AutomationElement.AutomationIdProperty, id);
            var goTo = mainWindow.FindDeepChildByCondition(conditions);
            goTo.GetInvokePattern().Invoke();

            Delay(2000);
        }}}}
    }}}}

    public class QuestionHelper
    {{{{
        public QuestionHelper(string id, string fqName, bool isReadOnly, bool isCompulsory, bool isEnabled)
        {{{{
            ID = id;
            FqName = fqName;
            IsReadOnly = isReadOnly;
            IsCompulsory = isCompulsory;
            IsEnabled = isEnabled;
        }}}}

        public string ID {{{{ get; private set; }}}}
        public string FqName {{{{ get; private set; }}}}
        public bool IsReadOnly {{{{ get; private set; }}}}
        public bool IsCompulsory {{{{ get; private set; }}}}
        public bool IsEnabled {{{{ get; private set; }}}}
        public bool Found {{{{ get; set; }}}}
    }}}}
}}}}", "CheckDRABETROComboStates", treePath.Last()));

            // Builds the body of the generated ids list. Each GUID is lowercased and gets the
            // prefix "Project_" and a trailing comma, except the last, which gets "Appraisal_" and
            // no comma. Example: [A, B] gives "Project_a", then "Appraisal_b"; the generated test
            // expands the first node and double-clicks the second.
            var sbIds = new StringBuilder();
            for (var i = 0; i < treePath.Count; i++)
                if(i == treePath.Count - 1)
                    sbIds.Append(string.Format(@"
                    ""{1}_{0}""", treePath[i].ToString().ToLower(), "Appraisal"));
                else
                    sbIds.Append(string.Format(@"
                    ""{1}_{0}"",", treePath[i].ToString().ToLower(), "Project"));

            // Produces one block per top-level section, in the order that query returns them.
            var sbSections = new StringBuilder();
            foreach (var aqs in GetTopSectionSequences(context))
                ScriptSection(sbSections, context, aqs);

            // The id list and section texts are passed as arguments, not as part of the format
            // string, so this second pass does not reinterpret any braces inside them.
            return string.Format(sbOriginal.ToString(), sbIds.ToString(), sbSections.ToString());
        }

        /// <summary>
        /// Selects rows whose type and question IDs equal the literal GUIDs shown and whose section
        /// has no parent, ordered by aqsOrder. Each result drives one generated section block.
        /// </summary>
        private static IEnumerable<AppraisalQuestionSequence> GetTopSectionSequences(LandscapeDBDataContext context)
        {
            return context.AppraisalQuestionSequences.Where(aqs =>
                aqs.aqsTypeID == new System.Guid("0C92B53C-2DA1-48FB-81B5-5536FD855283") &&
                aqs.aqsQuestionID == new System.Guid("00000000-0000-0000-0000-000000000000") &&
                aqs.AppraisalSection.asParentID == null
            ).OrderBy(aqs => aqs.aqsOrder);
        }

        /// <summary>
        /// Collects a section's question rows depth-first. It takes the section's own rows with the
        /// same type GUID and a question ID different from the top-level query's literal, ordered
        /// by aqsOrder. It then appends each child section's rows, in the order that query returns
        /// the children.
        /// </summary>
        private static IEnumerable<AppraisalQuestionSequence> GetSequencesBySection(LandscapeDBDataContext context, AppraisalSection section)
        {
            var allSubsForSection = context.AppraisalQuestionSequences.Where(aqs => 
                aqs.aqsTypeID == new System.Guid("0C92B53C-2DA1-48FB-81B5-5536FD855283") &&
                aqs.aqsQuestionID != new System.Guid("00000000-0000-0000-0000-000000000000") && 
                aqs.aqsSectionID == section.asID
            ).OrderBy(aqs => aqs.aqsOrder).ToList();

            var subSections = context.AppraisalSections.Where(s => s.asParentID == section.asID);
            foreach (var subsection in subSections)
                allSubsForSection.AddRange(GetSequencesBySection(context, subsection));
            return allSubsForSection;
        }

        /// <summary>
        /// Appends one generated block per section. The block navigates through the automation ID
        /// "GoToSection_" plus the section's button label and registers a QuestionHelper, with all
        /// three flags false, for every collected question. It then walks the elements with
        /// ProcessSection and fails the test if any question was not marked as found.
        /// </summary>
        private static void ScriptSection(StringBuilder sb, LandscapeDBDataContext context, AppraisalQuestionSequence sequence)
        {
            var sbQuestions = new StringBuilder();
            foreach (var aqs in GetSequencesBySection(context, sequence.AppraisalSection))
                sbQuestions.Append(string.Format(@"
                questions.Add(new QuestionHelper(""{0}"",""{1}"", {2}, {3}, {4}));", aqs.aqsQuestionID, aqs.AppraisalQuestion.aqFqName, "false", "false", "false"));

            // This text is formatted only once, so "{{" and "}}" become single braces here. It
            // then goes in as an argument to the template's second pass, so it is not formatted
            // again.
            sb.Append(string.Format(@"
                #region section {0}
                {{
                    GoToSection(mainWindow, ""GoToSection_{0}"");

                    var questions = new List<QuestionHelper>();
                    {1}

                    #region 
                    var alreadyProcessed = new Dictionary<string, string>();
                    var children = mainWindow.FindAllDeepChildren();
                    ProcessSection(children, alreadyProcessed, questions);
                    #endregion

                    if (questions.Any(qq => !qq.Found))
                        Assert.Fail(""Questions not found"");

                    Delay(2000);
                }}
                #endregion
                ", sequence.AppraisalSection.asButtonLabel, sbQuestions.ToString()));
        }
        #endregion
    }
}
