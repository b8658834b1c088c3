/*
 * Flow-action button whose actions are carried out by FlowActivity. A click first saves the parent
 * form through SaveDatas, and the dialog appears only from the ButtonClick callback. The dialog is
 * built once. Each time it is shown, a count of WorkFlowTask rows whose InstanceID equals Value
 * decides the mode: with no rows only Submit is visible, otherwise only the six follow-up actions
 * are. Every action starts FlowActivity with Value as FlowKey plus a Mode or Command extra, and
 * then dismisses the dialog.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using static TalreVio.HttpRequest;

namespace TalreVio.Control
{
    /// <summary>
    /// Value holds the flow key sent to FlowActivity as FlowKey; Submit creates one when it is
    /// blank.
    /// </summary>
    internal class iRoadFlowButton : iButton, iControl
    {
        private FieldSettings _fs;

        public string Value { get; set; }

        iDialog d;
        public FieldSettings Field { get { return _fs; } }
        public iRoadFlowButton(Context context,  FieldSettings fs) : base(context)
        {
            _fs = fs;
            Text = fs.Name;
            Click += iFlowButton_Click;
        }

        /// <summary>
        /// These buttons are created once in ButtonClick, and their visibility is reset every time
        /// the dialog is shown.
        /// </summary>
        Button btnSubmitFlow, btnApprove, btnReturn, btnReject, btnNotify, btnPlus, btnHistory;
        public void iFlowButton_Click(object sender, EventArgs e)
        {
            // The dialog opens only when the parent's SaveDatas invokes ButtonClick.
            _fs.Parent.SaveDatas(Context, ButtonClick, false, false);
        }

        private void ButtonClick()
        {
            if (d == null)
            {
                d = new iDialog(Context, Resource.Layout.NoTitleDilaog);
                d.FindViewById<LinearLayout>(Resource.Id.field_other_buttons).Visibility = ViewStates.Gone;
                d.FindViewById<Button>(Resource.Id.undo_text).Click += (s, e2) =>
                {
                };

                Android.Widget.LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                btnSubmitFlow = new Button(Context) { Text = Context.GetString(Resource.String.flow_SubmitFlow), LayoutParameters = lp };
                btnSubmitFlow.Click += btnSubmitFlow_Click;
                d.AddView(btnSubmitFlow);

                btnApprove = new Button(Context) { Text = Context.GetString(Resource.String.flow_Approve), LayoutParameters = lp };
                btnApprove.Click += btnApprove_Click;
                d.AddView(btnApprove);

                btnReturn = new Button(Context) { Text = Context.GetString(Resource.String.flow_Return), LayoutParameters = lp };
                btnReturn.Click += btnReturn_Click;
                d.AddView(btnReturn);

                btnReject = new Button(Context) { Text = Context.GetString(Resource.String.flow_Reject), LayoutParameters = lp };
                btnReject.Click += btnReject_Click;
                d.AddView(btnReject);

                btnNotify = new Button(Context) { Text = Context.GetString(Resource.String.flow_Notify), LayoutParameters = lp };
                btnNotify.Click += btnNotify_Click;
                d.AddView(btnNotify);

                btnPlus = new Button(Context) { Text = Context.GetString(Resource.String.flow_Plus), LayoutParameters = lp };
                btnPlus.Click += btnPlus_Click;
                d.AddView(btnPlus);

                btnHistory = new Button(Context) { Text = Context.GetString(Resource.String.flow_History), LayoutParameters = lp };
                btnHistory.Click += BtnHistory_Click;
                d.AddView(btnHistory);
            }

            ViewStates btnStateSubmit, btnStateOther;
            // Example: a Value with no task rows gives the count "0", so only Submit is shown;
            // once any task row exists, Submit is hidden and the other six are shown. A null Value
            // passes through SqlLiteral as null.
            if (DBHelper.ExecuteScalar("SELECT COUNT(*) FROM dbo.WorkFlowTask WHERE InstanceID='{0}'", SqlLiteral(Value)) == "0")
            {
                btnStateSubmit = ViewStates.Visible;
                btnStateOther = ViewStates.Gone;
            }
            else
            {
                btnStateSubmit = ViewStates.Gone;
                btnStateOther = ViewStates.Visible;
            }

            btnSubmitFlow.Visibility = btnStateSubmit;
            btnApprove.Visibility = btnReturn.Visibility = btnReject.Visibility
                = btnNotify.Visibility = btnPlus.Visibility = btnHistory.Visibility = btnStateOther;

            d.Show();
        }
        /// <summary>
        /// Doubles single quotes so the text can sit between quotes in the formatted SQL; it's
        /// becomes it''s, and null stays null.
        /// </summary>
        private static string SqlLiteral(string text)
        {
            return text?.Replace("'", "''");
        }

        /// <summary>
        /// Starts FlowActivity in Apply mode for the parent program. A blank Value first gets a new
        /// GUID string as its key, and the activity then starts only from the callback of the
        /// current program's SaveDatas. An existing key starts the activity at once. The dialog is
        /// dismissed in both cases.
        /// </summary>
        private void btnSubmitFlow_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(FlowActivity));
            intent.PutExtra("Mode", "Apply");
            intent.PutExtra("ProID", Field.Parent.ProID);
            if (string.IsNullOrWhiteSpace(Value))
            {
                Value = Guid.NewGuid().ToString();
                intent.PutExtra("FlowKey", Value);
                Common.CurrentPro.SaveDatas(Context,()=> { Context.StartActivity(intent); }, false, true);
            }
            else
            {
                intent.PutExtra("FlowKey", Value);
                Context.StartActivity(intent);
            }
            d.Dismiss();
        }
        /// <summary>
        /// The follow-up actions differ only in the Command extra: review, plus, notify, reject,
        /// back and history.
        /// </summary>
        private void btnApprove_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(FlowActivity));
            intent.PutExtra("FlowKey", Value);
            intent.PutExtra("Command", "review");
            Context.StartActivity(intent);
            d.Dismiss();
        }
        private void btnPlus_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(FlowActivity));
            intent.PutExtra("FlowKey", Value);
            intent.PutExtra("Command", "plus");
            Context.StartActivity(intent);
            d.Dismiss();
        }
        private void btnNotify_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(FlowActivity));
            intent.PutExtra("FlowKey", Value);
            intent.PutExtra("Command", "notify");
            Context.StartActivity(intent);
            d.Dismiss();
        }
        private void btnReject_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(FlowActivity));
            intent.PutExtra("FlowKey", Value);
            intent.PutExtra("Command", "reject");
            Context.StartActivity(intent);
            d.Dismiss();
        }
        private void btnReturn_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(FlowActivity));
            intent.PutExtra("FlowKey", Value);
            intent.PutExtra("Command", "back");
            Context.StartActivity(intent);
            d.Dismiss();
        }
        private void BtnHistory_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(FlowActivity));
            intent.PutExtra("FlowKey", Value);
            intent.PutExtra("Command", "history");
            Context.StartActivity(intent);
            d.Dismiss();
        }

        #region iControl ????

        public void ChangeBy()
        {

        }
         
        public void SetChangeBy(bool enable = true)
        {

        }
        #endregion
    }
}
