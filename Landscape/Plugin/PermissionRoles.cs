/*
 * Builds and saves the per-role permissions for one secured element, identified by a Guid. The
 * constructor works out a readable label for that Guid by trying several tables in turn. It then
 * adds one PermissionRole for every role that is not an admin role, each seeded from the role's
 * stored Security row. Save turns every row into SQL, runs the batch in one call, and pushes each
 * role's type down the visual tree of CurrentObject. It then asks the Securities collection to
 * synchronise.
 */
namespace Landscape.Plugin
{
    using Images;
	using LandscapeHelper;
	using Landscape.Data;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Linq.Expressions;
    using System.Linq;
    using System.Text;
    using Helper.ThreadedCollections.old;

    public class PermissionRoles : ThreadSafeCollection<PermissionRole>
    {
        public enum Props
        {
            MySelf = 0,
            WhatID,
            Context,
            CurrentObject,
            ApplyingSecurityTo,
            IsApplyingSecurityToVisible,
        }

        /// <summary>
        /// Each thread gets its own builder, which is reused across calls. Callers must clear it
        /// first, because it still holds the text from the last use on that thread.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder;

        private static StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null) // only the first time for this thread
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }

                return _threadSafeStringBuilder;
            }
        }

        #region Declarations

        private LandscapeDBDataContext _Context;
        [PropID((Int32)Props.Context)]
        public LandscapeDBDataContext Context
        {
            get { return _Context; }
            set
            {
                if (_Context == value) return;
                _Context = value;
                OnChange((Int32)Props.Context, value);
            }
        }

        private Guid _WhatID;
        [PropID((Int32)Props.WhatID)]
        public Guid WhatID
        {
            get { return _WhatID; }
            set
            {
                if (_WhatID == value) return;
                _WhatID = value;
                OnChange((Int32)Props.WhatID, value);
            }
        }


        private FrameworkElement _CurrentObject;
        [PropID((Int32)Props.CurrentObject)]
        public FrameworkElement CurrentObject
        {
            get { return _CurrentObject; }
            set
            {
                if (_CurrentObject == value) return;
                _CurrentObject = value;
                OnChange((Int32)Props.CurrentObject, value);
            }
        }

        private String _ApplyingSecurityTo;
        [PropID((Int32)Props.ApplyingSecurityTo)]
        public String ApplyingSecurityTo
        {
            get { return _ApplyingSecurityTo; }
            set
            {
                if (_ApplyingSecurityTo == value) return;
                _ApplyingSecurityTo = value;
                OnChange((Int32)Props.ApplyingSecurityTo, value);
            }
        }

        private Boolean _IsApplyingSecurityToVisible;
        [PropID((Int32)Props.IsApplyingSecurityToVisible)]
        public Boolean IsApplyingSecurityToVisible
        {
            get { return _IsApplyingSecurityToVisible; }
            set
            {
                if (_IsApplyingSecurityToVisible == value) return;
                _IsApplyingSecurityToVisible = value;
                OnChange((Int32)Props.IsApplyingSecurityToVisible, value);
            }
        }
        


        #endregion

        /// <summary>
        /// For a given appraisal return the list of 
        /// </summary>
        public PermissionRoles(Guid whatID, FrameworkElement obj, ILightBindingSource parent, LandscapeDBDataContext context)
            : base(parent)
        {
            // These are assigned before anything else, so Save and SetSecurityToChildren can read
            // them later.
            WhatID = whatID;
            Context = context;
            CurrentObject = obj;

            var sectionSet = true;

            #region WhatID information
            // The label is visible unless no table recognises the Guid.
            IsApplyingSecurityToVisible = true;

            // The lookups run in a fixed order: SecurityElements, AppraisalQuestions,
            // AppraisalSections, Projects, then Appraisals. The first match sets the label, for
            // example "<entity text> (Project)".
            var security = context.SecurityElements.SingleEntity(i => i.seID == whatID);
            if (security != null)
            {
                ApplyingSecurityTo = String.Format("{0} (SecurityElement)", security);
            }
            else
            {
                // This lookup goes through Connection.Context, not the context passed to the
                // constructor.
                var aquestion = Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqID == whatID);
                if (aquestion != null)
                {
                    ApplyingSecurityTo = String.Format("{0} (AppraisalQuestion)", aquestion);

                    if (!String.IsNullOrEmpty(aquestion.aqReadOnlyFormula) && aquestion.aqReadOnlyFormula.ToLower().Trim() == "=true")
                    {
                    }

                }
                else
                {
                    var section = context.AppraisalSections.SingleEntity(i => i.asID == whatID);
                    if (section != null)
                    {
                        ApplyingSecurityTo = String.Format("{0} (AppraisalSection)", section);
                    }
                    else
                    {
                        var project = context.Projects.SingleEntity(i => i.pID == whatID);
                        if (project != null)
                        {
                            ApplyingSecurityTo = String.Format("{0} (Project)", project);
                        }
                        else
                        {
                            var appraisal = context.Appraisals.SingleEntity(i => i.aID == whatID);
                            if (appraisal != null)
                            {
                                ApplyingSecurityTo = String.Format("{0} (Appraisal)", appraisal);
                            }
                            else
                            {
                                // No table matched, so the label is hidden.
                                ApplyingSecurityTo = "What are you?";
                                IsApplyingSecurityToVisible = false;
                            }
                        }
                    }
                }
            }
            #endregion

            if (!sectionSet) return;

            // Go through the full list of roles - add any not yet defined in a security context
            // Dont add the Admin role - it cant be changed anyhow
            foreach (var role in context.Roles.OrderBy(r => r.rName))
            {
                // Admin roles get no row, so Save never writes Security rows for them.
                if (role.rIsAdmin) continue;

                // The third argument is the role's Security row for this Guid, or null when none
                // exists. The PermissionRole constructor turns null into Editable.
                Add(new PermissionRole
                    (
                    this,
                    role,
                    context.Securities.SingleEntity(s => s.sWhatID == whatID && s.sWhoID == role.rID)
                ) );
            }
        }

        /// <summary>
        /// Nothing is written until this runs. Every row produces SQL, and the whole batch is sent
        /// in a single ExecuteNonQuery call.
        /// </summary>
        public void Save()
        {
            var sb = threadSafeStringBuilder;
            // Clearing is needed because the builder is shared per thread with earlier calls.
            sb.Clear();

            foreach (var i in this)
            {
                // Editable means no restriction, so any stored row for this role and element is
                // deleted instead of being kept with zeros.
                if (i.Type == PermissionType.Editable)
                {
                    /*remove*/
                    sb.Append(String.Format(@"
Delete from Security where sWhoID = {0} and sWhatID = {1};",
                    LandscapeDBDataContext.ToSql(i.Role.rID),
                    LandscapeDBDataContext.ToSql(WhatID)));
                }
                else if (i.Type == PermissionType.Hidden || i.Type == PermissionType.ReadOnly)
                {
                    /*MERGE*/
                    // Without SERIALISABLE, there could be duplicate rows
                    // I.e. READ COMMITTED
                    var readonly_val = i.Type == PermissionType.ReadOnly ? 1 : 0;
                    // The two flags never both come out as 1. ReadOnly gives sReadOnly 1 and
                    // sHidden 0, and Hidden gives sReadOnly 0 and sHidden 1.
                    var hidden_val = i.Type == PermissionType.Hidden ? 1 : 0;
                    // This is an upsert. The update runs under a serializable hint, and a new row
                    // with a fresh Guid is inserted only when @@rowcount shows that no row was
                    // updated.
                    sb.Append(String.Format(@"
Update  Security with (serializable) 
set     sReadOnly = {0}
    ,   sHidden = {1}
where   sWhoID = {2}
    and sWhatID = {3}

if @@rowcount = 0
begin
    insert Security     (sID, sWhoID, sWhatID, sReadOnly, sHidden) 
    values              ({4}, {2}, {3}, {0}, {1});
end;"
                    , readonly_val, hidden_val
                    , LandscapeDBDataContext.ToSql(i.Role.rID), LandscapeDBDataContext.ToSql(WhatID)
                    , LandscapeDBDataContext.ToSql(Guid.NewGuid())
                    ));
                }
            }

            // The batch runs before the visual tree is updated.
            Connection.ExecuteNonQuery(sb.ToString());
            // After the batch, each role's type is applied to every element under CurrentObject
            // that carries a WhatID.
            SetSecurityToChildren();

            Connection.Context.Securities.SynchNow();
        }

        /// <summary>
        /// Calls SetSecurityToChildren on every PermissionRole in the collection, in order.
        /// </summary>
        private void SetSecurityToChildren()
        {
            foreach (var role in this)
                role.SetSecurityToChildren();
        }
    }
}
