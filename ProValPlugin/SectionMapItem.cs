/*
 * A tree node for a section map; each node is a collection of its child nodes and stands for
 * either a section or a question. The main constructor builds the whole subtree by recursion from
 * a flat list of SectionMapItemInfo rows, adding child sections first and then questions, each
 * group sorted by Order. Each PropID setter raises OnChange with its Props id only when the value
 * really changes, and ChildrenVisibilityChanged, which carries DependsOn, recomputes
 * IsChildrenVisible from the children's Visibility. Filter walks the tree depth-first, sets each
 * node's Visibility from the search text, and returns whether the node counts as shown under the
 * FilterOptions flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Landscape.Helper.ThreadedCollections.old;

using Landscape.Data;

using LandscapeHelper;


namespace ProValPlugin
{
    public class SectionMapItem : ThreadSafeCollection<SectionMapItem>
    {
        /// <summary>
        /// Only MySelf and ID have explicit values; each later member takes the next integer after
        /// ID. MySelf is the id passed to the base constructor and used in DependsOn.
        /// </summary>
        public enum Props
        {
            MySelf = 78334683,
            ID = 78334684,
            Parent,
            Display,
            IsSection,
            Visibility,
            Foreground,
            IsChildrenVisible
        }

        Guid _ID;
        [PropID((int)Props.ID)]
        public Guid ItemID
        {
            get
            {
                return _ID;
            }
            set
            {
                if (_ID == value)
                    return;

                _ID = value;
                OnChange((int)Props.ID, value);
            }
        }

        SectionMapItem _Parent;
        [PropID((int)Props.Parent)]
        public SectionMapItem Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                if (_Parent == value)
                    return;

                _Parent = value;
                OnChange((int)Props.Parent, value);
            }
        }

        /// <summary>
        /// Builds the list from the root down on every call and ends with this node's own id; for a
        /// chain root R, section S, question Q, it returns [R, S, Q].
        /// </summary>
        public List<Guid> ParentSections
        {
            get
            {
                var list = new List<Guid>();
                if (Parent != null)
                    list.AddRange(Parent.ParentSections);
                list.Add(ItemID);
                return list;
            }
        }


        string _Display;
        [PropID((int)Props.Display)]
        public string Display
        {
            get
            {
                return _Display;
            }
            set
            {
                if (_Display == value)
                    return;

                _Display = value;
                OnChange((int)Props.Display, value);
            }
        }

        /// <summary>
        /// A plain property with no PropID and no change notification.
        /// </summary>
        public bool IsInput { get; set; }

        bool _IsSection;
        [PropID((int)Props.IsSection)]
        public bool IsSection
        {
            get
            {
                return _IsSection;
            }
            set
            {
                if (_IsSection == value)
                    return;

                _IsSection = value;
                OnChange((int)Props.IsSection, value);
            }
        }

        /// <summary>
        /// Starts Collapsed; only the section branch of the constructor or Filter makes a node
        /// visible.
        /// </summary>
        Visibility _Visibility = Visibility.Collapsed;
        [PropID((int)Props.Visibility)]
        public Visibility Visibility
        {
            get
            {
                return _Visibility;
            }
            set
            {
                if (_Visibility == value)
                    return;

                _Visibility = value;
                OnChange((int)Props.Visibility, value);
            }
        }

        Brush _Foreground;
        [PropID((int)Props.Foreground)]
        public Brush Foreground
        {
            get
            {
                return _Foreground;
            }
            set
            {
                if (_Foreground == value)
                    return;

                _Foreground = value;
                OnChange((int)Props.Foreground, value);
            }
        }

        bool _IsChildrenVisible;
        [PropID((int)Props.IsChildrenVisible)]
        public bool IsChildrenVisible
        {
            get
            {
                return _IsChildrenVisible;
            }
            set
            {
                if (_IsChildrenVisible == value)
                    return;

                _IsChildrenVisible = value;
                OnChange((int)Props.IsChildrenVisible, value);
            }
        }

        public SectionMapItem()
        {
        }

        public SectionMapItem(ILightBindingSource parent, List<SectionMapItemInfo> sequences, SectionMapItemInfo This, bool loadAnswerLightBase, Dictionary<Guid, AppraisalQuestion> allQuestions)
            : base(parent, (int)Props.MySelf)
        {
            try
            {
                Parent = parent as SectionMapItem;
                // A row with no QuestionID is a section; any other row is a question leaf with no
                // children of its own.
                if (!This.QuestionID.HasValue)
                {
                    IsSection = true;
                    IsInput = false;
                    Visibility = Visibility.Visible;
                    Foreground = Application.Current.Resources["DRABETRODarkGray"] as Brush;
                    ItemID = This.SectionID;
                    Display = This.SectionName;
                    // Child sections are rows whose ParentSectionID is this section and that have
                    // no question.
                    foreach (var next in sequences.Where(s => s.ParentSectionID == This.SectionID && !s.QuestionID.HasValue).OrderBy(s => s.Order))
                    {
                        this.Add(new SectionMapItem(this, sequences, next, loadAnswerLightBase, allQuestions));
                    }
                    // Questions are rows whose SectionID is this section and that have a
                    // QuestionID.
                    foreach (var next in sequences.Where(s => s.SectionID == This.SectionID && s.QuestionID.HasValue).OrderBy(s => s.Order))
                    {
                        // When loadAnswerLightBase is false, a question is skipped if its property
                        // is not an answer property of cBusinessAppraisal (empty header) or of
                        // cUnitType ("UnitType" header). Questions with any other header, or
                        // missing from allQuestions, are still added.
                        if (!loadAnswerLightBase)
                        {
                            AppraisalQuestion aq = next.QuestionID.HasValue && allQuestions.ContainsKey(next.QuestionID.Value) ? allQuestions[next.QuestionID.Value] : null;
                            if (aq != null)
                                if (aq.FqNameHeader == "")
                                {
                                    if (!DRABETRO.BL.Core.CalculatorBase.GetAnswerProperties(typeof(ProValLS.BusinessRules.cBusinessAppraisal)).ContainsKey(aq.FqNameProperty))
                                        continue;
                                }
                                else if (aq.FqNameHeader == "UnitType")
                                {
                                    if (!DRABETRO.BL.Core.CalculatorBase.GetAnswerProperties(typeof(ProValLS.BusinessRules.cUnitType)).ContainsKey(aq.FqNameProperty))
                                        continue;
                                }
                        }
                        this.Add(new SectionMapItem(this, sequences, next, loadAnswerLightBase, allQuestions));
                    }

                    // Questions start Collapsed and sections Visible, so right after construction
                    // this is true only when the node has at least one child section.
                    if (Count > 0)
                    {
                        foreach (var next in this)
                        {
                            if (next.Visibility == Visibility.Visible)
                            {
                                IsChildrenVisible = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    IsSection = false;
                    IsInput = true;
                    Visibility = Visibility.Collapsed;
                    // High-contrast mode uses the Error_Cell_Background resource brush instead of
                    // blue.
                    if (System.Windows.SystemParameters.HighContrast)
                        Foreground = Application.Current.Resources["Error_Cell_Background"] as System.Windows.Media.Brush;
                    else
                        Foreground = Brushes.Blue;

                    ItemID = This.QuestionID.Value;
                    Display = This.QuestionName;
                    // Replaces the earlier default of true: a question is an input only when
                    // allQuestions holds it and it is not always read-only.
                    IsInput = allQuestions.ContainsKey(This.QuestionID.Value) ? !allQuestions[This.QuestionID.Value].IsAlwaysReadOnly : false;
                    Parent = parent as SectionMapItem;
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the node keeps whatever was set before it.
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }

        [DependsOn((int)SectionMapItem.Props.MySelf, (int)SectionMapItem.Props.Visibility)]
        void ChildrenVisibilityChanged()
        {
            // True as soon as any child is visible, false when none is or when there are no
            // children.
            foreach (var next in this)
            {
                if (next.Visibility == Visibility.Visible)
                {
                    IsChildrenVisible = true;
                    return;
                }
            }

            IsChildrenVisible = false;
        }

        /// <summary>
        /// Returns a (first) item in the table by the section id
        /// </summary>
        public SectionMapItem GetItemBySectionID(Guid id)
        {
            // Searches descendants depth-first in preorder and matches section and question ids
            // alike; this node's own id is never compared.
            foreach (var next in this)
            {
                if (next.ItemID == id)
                    return next;
                var result = next.GetItemBySectionID(id);
                if (result != null)
                    return result;
            }
            return null;
        }


        /// <summary>
        /// Applies the filter on the provided section table.
        /// Returns if this section is visible according to the filter.
        /// </summary>
        public bool Filter(string filter, FilterOptions options)
        {
            bool show_questions = (options & FilterOptions.ShowQuestions) != 0,
                show_input = (options & FilterOptions.ShowInputs) != 0,
                show_output = (options & FilterOptions.ShowOutputs) != 0;

            bool hasChildren = false;
            foreach (var next in this)
            {
                // The |= operator does not short-circuit, so every child is filtered and every
                // descendant's Visibility is updated.
                hasChildren |= next.Filter(filter, options);
            }
            if (String.IsNullOrEmpty(filter))
            {
                //have a bit of a workout to do here, depending on the settings
                if (IsSection || show_questions)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // With a filter, a node is visible if any child returned true or, when it has a
                // parent, if its own or its parent's Display contains the text, ignoring case. For
                // filter "rate", the question "Loan Rate" matches. The root has no parent, so only
                // its children can make it visible.
                if (hasChildren)
                {
                    Visibility = Visibility.Visible;
                }
                else if (Parent != null && Parent.Display.ToLower().Contains(filter.ToLower()) || Parent != null && Display.ToLower().Contains(filter.ToLower()))
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }
            }

            if (Visibility == Visibility.Visible)
            {
                // Visible sections always return true. A visible question returns true when
                // neither ShowInputs nor ShowOutputs is set, or when the set flag matches IsInput.
                // Under ShowInputs alone, a read-only question stays visible but returns false, so
                // it does not make its parent visible.
                if (IsSection || ((!show_input) && (!show_output))) // If this is a section or show BOTH input and output answers.
                {
                    return true;
                }
                else if (show_output && !IsInput || show_input && IsInput) //show ONLY input or output answers, check if this is an input answer or not and return accordingly.
                {
                    return true;
                }
                else // else, there is no need to show this answer.
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
