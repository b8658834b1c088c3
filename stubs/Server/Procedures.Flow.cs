// Part of the stand-in for the back-end server: the function of the approval flow the app asks before a submission.
namespace TalreVio.Server
{
    public static partial class Procedures
    {
        // SELECT dbo.fn_CanChangeDataOfFlow2('<CommentID>') -> 'N' when no flow holds the document (none, rejected or
        // rescinded: it may be submitted), else 'Y' (running or approved: iFlowButton refuses a new submission).
        public static string fn_CanChangeDataOfFlow2(Db db, string commentId)
        {
            Row w = db.First("SELECT State, ExStatus FROM WFComment WHERE id=@0", commentId ?? string.Empty);
            return w == null || w.Text("State") == "Rejected" || w.Text("ExStatus") == "Rescind" ? "N" : "Y";
        }
    }
}
