/*
 * Builds the questions branch of the permissions tree: appraisal types, their nested sections and
 * the questions within them. The header loads lazily behind a null placeholder child and fills
 * itself once on first expansion. From each appraisal type downward, the subtree is built eagerly
 * in constructors. Each type is tagged with an AQSType that is passed down unchanged, so every
 * section picks its child sections and questions for that type. Sections and questions carry one
 * PermissionRole per managed role; appraisal types carry none.
 */
using System.Collections.Concurrent;
using System.Linq;
using Interfaces;
using SelleRia;

using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    public class PermissionQuestionHeader : Permission
    {
        private Landscape.Data.LandscapeDBDataContext _context;
        private int _level;
        private bool _loaded;

        public override string LocalName { get { return "Questions"; } }

        public PermissionQuestionHeader(PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, Landscape.Data.LandscapeDBDataContext context, int level)
            : base(permissions, parent, level)
        {
            _context = context;
            _level = level;
            Name = International.LocalisedWithComment("Questions", "Security settings");
            // This placeholder makes the node show as expandable. Populate removes it.
            Children.Add(null);
        }

        internal override void Populate()
        {
            // Runs once per header instance; later expansions reuse the children already loaded.
            if (_loaded) return;

            _loaded = true;

            Children.Clear();

            // Only visible appraisal types are listed, in their atOrder sequence.
            foreach (Landscape.Data.AppraisalType appraisalType in _context.AppraisalTypes.Filter(t => t.atIsVisible).OrderBy(t => t.atOrder))
            {
                AQSType aqsType = AQSType.Appraisal;

                // A dwelling type is treated as a unit template and any other type as an
                // appraisal. For example, a type with atIsDwellingType true gives
                // AQSType.UnitTemplate to every section beneath it.
                if (appraisalType.atIsDwellingType)
                    aqsType = AQSType.UnitTemplate;

                Children.Add(new PermissionAppraisalType(appraisalType, aqsType, Permissions, this, _level + 1));
            }
        }
    }

    public class PermissionAppraisalType : Permission
    {
        /// <summary>See <see cref="AppraisalType"/></summary>
        private Landscape.Data.AppraisalType _AppraisalType;
        /// <summary>The appraisal type.</summary>
        [PropID((int)Props2.AppraisalType)]
        public Landscape.Data.AppraisalType AppraisalType { get { return _AppraisalType; } set { if (_AppraisalType == value) return; _AppraisalType = value; OnChange((int)Props2.AppraisalType, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props2 { AppraisalType = 0 }

        public override string LocalName
        {
            get { return AppraisalType.atName; }
        }

        /// <summary>
        /// aqsType is not stored on the type node; it is only passed on to each section.
        /// </summary>
        public PermissionAppraisalType(Landscape.Data.AppraisalType appraisalType, AQSType aqsType, PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, int level)

            : base(permissions, parent, level)
        {
            AppraisalType = appraisalType;

            // Only top-level sections are attached here. Deeper sections are reached as
            // PermissionAppraisalSection recurses on its own.
            foreach (Landscape.Data.AppraisalSection section in appraisalType.TopLevelSections)
            {
                Children.Add(new PermissionAppraisalSection(appraisalType, aqsType, section, permissions, this, level + 1));
            }
        }
    }

    public class PermissionAppraisalSection : Permission
    {
        /// <summary>See <see cref="AppraisalSection"/></summary>
        private Landscape.Data.AppraisalSection _AppraisalSection;
        /// <summary>The Appraisal Section</summary>
        [PropID((int)Props2.AppraisalSection)]
        public Landscape.Data.AppraisalSection AppraisalSection { get { return _AppraisalSection; } set { if (_AppraisalSection == value) return; _AppraisalSection = value; OnChange((int)Props2.AppraisalSection, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props2 { AppraisalSection = 0 }

        public override string LocalName
        {
            get { return AppraisalSection.asName; }
        }

        public PermissionAppraisalSection(Landscape.Data.AppraisalType appraisalType, AQSType aqsType, Landscape.Data.AppraisalSection section, PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, int level)

            : base(permissions, parent, level)
        {
            AppraisalSection = section;

            // Child sections are built before questions, so a section's subsections come first in
            // the tree and its questions follow.
            foreach (Landscape.Data.AppraisalSection childSection in section.GetChildSections(appraisalType, aqsType))
            {
                Children.Add(new PermissionAppraisalSection(appraisalType, aqsType, childSection, permissions, this, level + 1));
            }

            foreach (Landscape.Data.AppraisalQuestion question in section.GetQuestions(appraisalType, aqsType))
            {
                Children.Add(new PermissionAppraisalQuestion(question, permissions, this, level + 1));
            }

            Security security = null;

            foreach (Role role in permissions.Roles)
            {
                // Reset on each pass so that a role with no stored security gets null rather than
                // the previous role's value.
                security = null;

                if (_Securities.ContainsKey(role.rID) && _Securities[role.rID].ContainsKey(section.asID))
                    security = _Securities[role.rID][section.asID];

                Add(new PermissionRole(this, role, security, section.asID, role.rID));
            }

            // These calls run only after all of this section's role entries exist. Question nodes
            // do not make these calls.
            foreach (PermissionRole role in this)
            {
                role.SetVisibleVisibility();
                role.SetEditableVisibility();
            }
        }
    }

    public class PermissionAppraisalQuestion : Permission
    {
        /// <summary>See <see cref="AppraisalQuestion"/></summary>
        private Landscape.Data.AppraisalQuestion _AppraisalQuestion;
        /// <summary>The appraisal question</summary>
        [PropID((int)Props2.AppraisalQuestion)]
        public Landscape.Data.AppraisalQuestion AppraisalQuestion { get { return _AppraisalQuestion; } set { if (_AppraisalQuestion == value) return; _AppraisalQuestion = value; OnChange((int)Props2.AppraisalQuestion, value); } }

        /// <summary>The properties of this class.</summary>
        public enum Props2 { AppraisalQuestion = 0 }

        public override string LocalName
        {
            get { return AppraisalQuestion.aqQuestion; }
        }

        public PermissionAppraisalQuestion(Landscape.Data.AppraisalQuestion question, PermissionsManager permissions, LandscapeHelper.ILightBindingSource parent, int level)
            : base(permissions, parent, level)
        {
            AppraisalQuestion = question;

            Security security = null;

            foreach (Role role in permissions.Roles)
            {
                security = null;

                if (_Securities.ContainsKey(role.rID) && _Securities[role.rID].ContainsKey(question.aqID))
                    security = _Securities[role.rID][question.aqID];

                // One entry is added per role, in the manager's role order, so the entries line up
                // with the header's role names.
                Add(new PermissionRole(this, role, security, question.aqID, role.rID));
            }
        }
    }
}
