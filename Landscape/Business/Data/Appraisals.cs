/*
 * Wraps a data context for creating and deleting appraisals. The static deletes first log the
 * action against the appraisal's project with the current user's logon name, then delete through a
 * short-lived instance.
 */
using System;
using Landscape.Data;

namespace Landscape.Business.Data {
    public class Appraisals : DataAccessor {
        public Appraisals(LandscapeDBDataContext ctx) : base(ctx) { }


        public Appraisal CreateAppraisal(string name, AppraisalType type, Project project, Region region, User owner, bool isDefault, Appraisal defaultAppraisal) {
           return  Appraisal.Create(name, type, project, region, owner, isDefault, defaultAppraisal, db);
        }

        public static void DeleteAppraisal(LandscapeDBDataContext ctx, Appraisal app) {
            using (var m = new Appraisals(ctx)) {
                if (app != null) {
                    Connection.Log(app.aProjectID, ActionType.Delete, app.ToString(), $"{Connection.CurrentUser.uLogOnName} deleted {app.aName}");
                }
                m.DeleteAppraisal(app);
            }
        }


        public static void DeleteAppraisal(LandscapeDBDataContext ctx, Guid appID) {
           DeleteAppraisal(ctx,  ctx.Appraisals.SingleEntity(a=>a.aID == appID));
        }

        /// <summary>
        /// A null appraisal is neither marked for deletion nor logged, but Save is still called.
        /// </summary>
        public void DeleteAppraisal(Appraisal app) {
            if (app != null) {
                app.DeleteOnSubmit(db);           
            }
            Save();
        }



    }
}
