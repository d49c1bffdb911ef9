/*
 * Builds a flat, orderable list of one section's questions and direct child sections for one
 * appraisal type. MoveUp and MoveDown shift entries by one place, and SaveOrder writes the
 * resulting order back as one batch of SQL updates. Load must be called to fill the list, and it
 * clears the list first. Each row is a UDQQuestionsInSection holding a name, order, protection and
 * section flag, plus the sequence it came from, which SaveOrder uses for its keys.
 */
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;
using System;
using System.Linq;
using System.Text;

namespace Landscape.Business.Data
{
    public class UDQQuestionsInSections : ThreadSafeCollection<UDQQuestionsInSection>
    {
        public enum Props
        {
            /// <summary>
            /// The propID passed to the base collection.
            /// </summary>
            MySelf = 92345623,
        }
        /// <summary>
        /// ThreadStatic gives each thread its own builder. It is created lazily in the getter,
        /// because a field initializer would run for only one thread. The builder is reused across
        /// calls.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder;
        private static StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null)
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }


        public UDQQuestionsInSections(AppraisalSection section, AppraisalType type, LandscapeDBDataContext context, ILightBindingSource parent) : base(parent, (int)Props.MySelf)
        {
            Type = type;
            Section = section;
            Context = context;
        }
        public AppraisalType Type { get; set; }
        public AppraisalSection Section { get; set; }
        public LandscapeDBDataContext Context { get; set; }

        public void Load()
        {
            // With no section, the list is left as it was rather than cleared.
            if (Section == null) return;
            Clear();
            //retrieve all AppraisalQuestionSequences
            var sqnc = Context.AppraisalQuestionSequences.Filter(aqs => aqs.aqsTypeID == Type.atID && (aqs.aqsSectionID == Section.asID || (aqs.AppraisalSection.asParentID == Section.asID && aqs.aqsQuestionID == System.Guid.Empty))).OrderBy(aqs => aqs.aqsOrder);
            //Now add the sections and questions into the correct section
            foreach (var item in sqnc)
            {
                // Rows without a question are child sections. They use the section id and are
                // marked both protected and a section. Question rows take their protection from
                // aqProtected.
                if (item.AppraisalQuestion == null || item.aqsQuestionID == System.Guid.Empty)
                {
                    Add(new UDQQuestionsInSection(item.aqsSectionID, item.AppraisalSection.ToString(), item.aqsOrder, true, true,item));
                }
                else
                {
                    Add(new UDQQuestionsInSection(item.aqsQuestionID, item.AppraisalQuestion.ToString(), item.aqsOrder, item.AppraisalQuestion.aqProtected, false,item));

                }
            }

        }
        public void SaveOrder()
        {
            var text = threadSafeStringBuilder; text.Clear();
            // Orders go 10, 20, 30 and so on by list position. Section rows use up a step without
            // being written, so [Q1, S, Q2] gives Q1 order 10 and Q2 order 30. Null items use no
            // step.
            int startOrder = 10;
            int order = startOrder;
            foreach (var item in this)
            {
                if (item != null)
                {

                    if (!item.IsSection)
                    {
                        // Each update is keyed by the item's sequence type, section and question
                        // ids. All values go through ToSql.
                        text.AppendLine($@"
update          AppraisalQuestionSequence
set             aqsOrder = {LandscapeDBDataContext.ToSql(order)}
where           aqsTypeID = {LandscapeDBDataContext.ToSql(item.Sequence.aqsTypeID)} and aqsSectionID = {LandscapeDBDataContext.ToSql(item.Sequence.aqsSectionID)} and aqsQuestionID = {LandscapeDBDataContext.ToSql(item.Sequence.aqsQuestionID)}");
                    }
                    order += startOrder;
                }
            }
            // If there are no question rows, no command is sent.
            if (text.Length > 0)
            {
                this.Context.ExecuteCommand(text.ToString());
            }
        }
        public void MoveUp(UDQQuestionsInSection question)
        {
            // An item already at the top, or not in the list (IndexOf gives -1), is left where it
            // is.
            var pos = this.IndexOf(question);
            if (pos > 0)
            {
                Move(pos, pos - 1);
            }
        }
        public void MoveDown(UDQQuestionsInSection question)
        {
            var pos = this.IndexOf(question);
            // The last item is left where it is.
            if (pos < this.Count - 1)
            {
                Move(pos, pos + 1);
            }
        }

    }
    public class UDQQuestionsInSection : LightBindingSource
    {

        private string _Name;
        private int _Order;
        private bool _IsSection;
        private bool _Protected;

        public enum Props
        {
            Order = 92345723,
            Name = 92345724,
            IsSection = 92345725,
            Protected = 92345726,
        }


        /// <summary>
        /// isProtected comes before isSection. Load passes true, true for section rows.
        /// </summary>
        public UDQQuestionsInSection(Guid id, string name, int order, bool isProtected, bool isSection,AppraisalQuestionSequence sequence)
        {
            ID = id;
            Name = name;
            Order = order;
            IsSection = isSection;
            Protected = isProtected;
            Sequence = sequence;
        }
        /// <summary>
        /// The row's source sequence; SaveOrder reads its ids to build the update keys.
        /// </summary>
        public AppraisalQuestionSequence Sequence { get; set; }
        public Guid ID { get; set; }
        [PropID((int)Props.Name)]
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value) return;
                _Name = value;
                OnChange((int)Props.Name, value);
            }
        }
        [PropID((int)Props.Order)]
        public int Order
        {
            get { return _Order; }
            set
            {
                if (_Order == value) return;
                _Order = value;
                OnChange((int)Props.Order, value);
            }
        }
        [PropID((int)Props.IsSection)]
        public bool IsSection
        {
            get { return _IsSection; }
            set
            {
                if (_IsSection == value) return;
                _IsSection = value;
                OnChange((int)Props.IsSection, value);
            }
        }
        [PropID((int)Props.Protected)]
        public bool Protected
        {
            get { return _Protected; }
            set
            {
                if (_Protected == value) return;
                _Protected = value;
                OnChange((int)Props.Protected, value);
            }
        }
    }

}
