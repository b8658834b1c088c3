/*
 * Implements a flow-action button that opens a dialog of sign-off actions, and a separate activity
 * where the user fills in and sends the chosen action. Each action handler in the dialog records a
 * FlowState in _State, fetches any extra selection field through Flow calls, and calls ShowView.
 * ShowView can run the field's checksql command first. It then copies Field, the extra fields, the
 * state and Value into FlowButtonActivity's static fields and starts that activity. The activity
 * builds a form from those fields plus comment, signature and attachment fields, and on
 * confirmation sends the data through Flow.
 */
using TalreVio.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.App;
using static TalreVio.HttpRequest;
using Newtonsoft.Json;

namespace TalreVio.Control
{
    /// <summary>
    /// Value holds the flow's comment ID. The dialog and its action buttons are created on the
    /// first click and reused on every later click.
    /// </summary>
    class iFlowButton : iButton, iControl
    {
        /// <summary>
        /// The action chosen in the dialog. Each handler sets it just before ShowView, which hands
        /// it to FlowButtonActivity and passes its name to the checksql query.
        /// </summary>
        private FlowState _State;

        public string Value { get; set; }

        iDialog d;
        public FieldSettings Field { get; }
        public iFlowButton(Context context, FieldSettings fs) : base(context)
        {
            Field = fs;
            Text = fs.Name;
            // The whole button is hidden only when the parent form has a permission object that
            // denies AllowRev; a missing parent or permission leaves it visible.
            if (Field.Parent != null && Field.Parent.Permission != null && !Field.Parent.Permission.AllowRev)
                Visibility = ViewStates.Gone;

            Click += iFlowButton_Click;
        }

        Button btnSubmitFlow, btnApprove, btnReturn, btnReject, btnNotify, btnPlus;
        public void iFlowButton_Click(object sender, EventArgs e)
        {
            // The dialog is built only once; later clicks skip this block and only recompute which
            // buttons are visible before showing it again.
            if (d == null)
            {
                d = new iDialog(Context, Resource.Layout.NoTitleDilaog);
                d.FindViewById<LinearLayout>(Resource.Id.field_other_buttons).Visibility = ViewStates.Gone;

                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                btnSubmitFlow = new Button(Context) { Text = Context.GetString(Resource.String.flow_SubmitFlow), LayoutParameters = lp };
                btnSubmitFlow.Click += (s, e2) =>
                {
                    // A record still being appended has no saved row yet, so submission is refused
                    // until it is saved.
                    if (Field.Parent != null && Field.Parent.State == DataState.Append)
                    {
                        MessageBox.Show(Context, null, Context.GetString(Resource.String.save_first));
                        return;
                    }
                    // Only a Value of exactly 36 characters is checked against the database. Any
                    // result other than "N", including null, is taken to mean a flow already
                    // exists, and submission stops.
                    if (!string.IsNullOrEmpty(Value) && Value.Length == 36)
                    {
                        string result = DBHelper.ExecuteScalar("SELECT dbo.fn_CanChangeDataOfFlow2('{0}')", SqlLiteral(Value));
                        if (result != "N")
                        {
                            MessageBox.Show(Context, null, "流程已存在，不得再次申請!");
                            return;
                        }
                    }
                    _State = FlowState.Submit;
                    // Role(false) fetches the single-role list and supplies the "role" combo box
                    // that _Submit requires for the Submit action.
                    ShowView(Role(false));
                };
                d.AddView(btnSubmitFlow);

                btnApprove = new Button(Context) { Text = Context.GetString(Resource.String.flow_Approve), LayoutParameters = lp };
                btnApprove.Click += (s, e2) =>
                {
                    _State = FlowState.Approve;
                    ShowView();
                };
                d.AddView(btnApprove);

                btnReturn = new Button(Context) { Text = Context.GetString(Resource.String.flow_Return), LayoutParameters = lp };
                btnReturn.Click += (s, e2) =>
                {
                    try
                    {
                        // CheckFlowStatus returns false for a rescinded sign-off, so Return,
                        // Reject, Notify and Plus all stop before changing _State.
                        if (!CheckFlowStatus())
                            return;
                        _State = FlowState.Return;

                        var data = new Dictionary<string, string>();
                        data.Add("NO_COMP", Common.UD.NO_COMP);
                        data.Add("CommentID", Value);
                        // The reply is expected to be an object whose "Data" entry is a list of
                        // rows. Each row becomes an option of the SeqID combo box, with SeqId as
                        // the value and SeqName as the text. Exceptions here, including parse
                        // errors, are caught below, shown and logged.
                        var list = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, string>>>>(Flow("ReturnSeq", data));
                        // An empty reply object or an empty Data list means there is no earlier
                        // step to return to.
                        if (list.Count == 0 || list["Data"].Count == 0)
                        {
                            MessageBox.Show(Context, null, "沒有可以退回的步驟！");
                            return;
                        }
                        FieldSettings fs = new FieldSettings()
                        {
                            Field = "SeqID",
                            Name = Context.GetString(Resource.String.flow_ReturnTo),
                            ValueField = "SeqId",
                            DisplayField = "SeqName",
                            ControlType = ControlType.ComboBox,
                            Datas = list["Data"]
                        };
                        ShowView(fs);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        MessageBox.Show(Context, null, ex.Message);
                        WriteError(ex.ToString());
                    }

                };
                d.AddView(btnReturn);

                btnReject = new Button(Context) { Text = Context.GetString(Resource.String.flow_Reject), LayoutParameters = lp };
                btnReject.Click += (s, e2) =>
                {
                    if (!CheckFlowStatus())
                        return;
                    _State = FlowState.Reject;
                    ShowView();
                };
                d.AddView(btnReject);

                btnNotify = new Button(Context) { Text = Context.GetString(Resource.String.flow_Notify), LayoutParameters = lp };
                btnNotify.Click += (s, e2) =>
                {
                    if (!CheckFlowStatus())
                        return;
                    _State = FlowState.Notify;

                    var fs = Role(true);

                    // Renaming the field to "Roles" and making it multi-select matches the key
                    // _Submit checks for the Notify action.
                    fs.Field = "Roles";
                    fs.ControlType = ControlType.MultiSelector;
                    ShowView(fs);
                };
                d.AddView(btnNotify);

                btnPlus = new Button(Context) { Text = Context.GetString(Resource.String.flow_Plus), LayoutParameters = lp };
                btnPlus.Click += (s, e2) =>
                {
                    if (!CheckFlowStatus())
                        return;
                    _State = FlowState.Plus;

                    var fs = Role(true);
                    // Plus uses the same role list, renamed to "list", which is the key _Submit
                    // checks for this action.
                    fs.Field = "list";
                    fs.ControlType = ControlType.MultiSelector;
                    ShowView(fs);
                };
                d.AddView(btnPlus);

                var btnHistory = new Button(Context) { Text = Context.GetString(Resource.String.flow_History), LayoutParameters = lp };
                btnHistory.Click += (s, e2) =>
                {
                    var url = GetUrl("FlowHistory");
                    // Company and comment ID are appended to the history URL as plain query
                    // values.
                    url += $"?NO_COMP={Common.UD.NO_COMP}&CommentID={Value}";
                    Intent intent = new Intent(Context, typeof(CommonActivity));
                    intent.PutExtra("Type", "HtmlView");
                    intent.PutExtra("Url", url);
                    intent.PutExtra("Title", Context.GetString(Resource.String.flow_History));
                    var a = Context as Activity;
                    // The history page opens in CommonActivity's HtmlView mode, started for a
                    // result with request code 5, and the dialog is hidden.
                    a.StartActivityForResult(intent, 5);
                    d.Hide();
                };
                d.AddView(btnHistory);
            }

            ViewStates state;
            // Example: an empty Value, or one of 20 characters, hides the five follow-up actions.
            // A 36-character Value that differs from Field.DefaultValue shows them, but the next
            // check hides them again whenever Field.Parent is set.
            if (Value == Field.DefaultValue || string.IsNullOrEmpty(Value) || Value.Length < 32)
                state = ViewStates.Gone;
            else
                state = ViewStates.Visible;
            if (Field.Parent != null)
                state = ViewStates.Gone;
            // Submit and History are not touched here, so they stay visible in every case.
            btnApprove.Visibility = btnReturn.Visibility = btnReject.Visibility = btnNotify.Visibility = btnPlus.Visibility = state;

            d.Show();
        }

        /// <summary>
        /// Hands the chosen action to FlowButtonActivity. fss are the extra form fields for that
        /// action; the array is empty when Approve or Reject call it with no arguments.
        /// </summary>
        public void ShowView(params FieldSettings[] fss)
        {
            // When the field defines a checksql command, its placeholders are filled from the
            // parent form's data plus NO_COMP, NO_USER and CommentID. The query then runs with the
            // state name, such as "Approve", as its argument.
            if (Field != null && Field.Command != null && Field.Command.ContainsKey("checksql"))
            {
                Dictionary<string, string> data2 = Field.Parent != null ? Field.Parent.GetFormDatas() : new Dictionary<string, string>();
                data2["NO_COMP"] = Common.UD.NO_COMP;
                data2["NO_USER"] = Common.UD.NO_USER;
                data2["CommentID"] = Value;

                var result = DBHelper.ExecuteScalar(
                    ProgramSettings.FormatFieldSign(Field.Command["checksql"].ToString(), data2),
                    _State.ToString());
                // A null, empty, "N" or "n" result lets the action go ahead. Any other text is
                // shown to the user as the reason, and the activity is not opened.
                switch (result ?? string.Empty)
                {
                    case "":
                    case "N":
                    case "n":
                        break;
                    default:
                        MessageBox.Show(result);
                        return;
                }
            }
            // The activity gets its inputs only through these static fields, so they must be set
            // before StartActivity. A later call overwrites them for every reader.
            FlowButtonActivity.Field = Field;
            FlowButtonActivity.OtherFields = fss;
            FlowButtonActivity.State = _State;
            FlowButtonActivity.Value = Value;
            d.Hide();
            Context.StartActivity(new Intent(Context, typeof(FlowButtonActivity)));
        }

        /// <summary>
        /// Returns false only when the user's "Waiting" list contains this CommentID with ExStatus
        /// "Rescind", after showing a message. A null reply, a reply of two characters or fewer
        /// such as "[]", or no matching entry all return true.
        /// </summary>
        private bool CheckFlowStatus()
        {
            var data = new Dictionary<string, string>();
            data.Add("NO_COMP", Common.UD.NO_COMP);
            data.Add("NO_USER", Common.UD.NO_USER);
            string result = Flow("Waiting", data);
            if (result != null && result.Length > 2)
            {
                var dt = DBHelper.JsonToList(result);
                foreach (var item in dt)
                {
                    // Only the first entry whose CommentID matches Value decides the result.
                    if (item["CommentID"] != Value) continue;
                    if (item["ExStatus"] == "Rescind")
                    {
                        MessageBox.Show(Context, string.Empty, "撤銷的簽核無法做此操作");
                        return false;
                    }
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Doubles single quotes so the text can sit between quotes in a formatted SQL string; for
        /// example it's becomes it''s, and null stays null.
        /// </summary>
        private static string SqlLiteral(string text)
        {
            return text?.Replace("'", "''");
        }

        /// <summary>
        /// Fetches the roles for the flow named by Field.DefaultValue, using the "RoleList" call
        /// when isList is true and "Role" otherwise. It wraps the rows in a combo box field named
        /// "role", with GROUPID as the value and GROUPNAME as the text. Callers may rename the
        /// field and change its control type.
        /// </summary>
        private FieldSettings Role(bool isList = true)
        {
            var data = new Dictionary<string, string>();
            data.Add("NO_COMP", Common.UD.NO_COMP);
            data.Add("NO_USER", Common.UD.NO_USER);
            data.Add("FlowName", Field.DefaultValue);
            string result = Flow(isList ? "RoleList" : "Role", data);
            FieldSettings fs = new FieldSettings()
            {
                Field = "role",
                Name = Context.GetString(Resource.String.flow_Role),
                ValueField = "GROUPID",
                DisplayField = "GROUPNAME",
                ControlType = ControlType.ComboBox,
                Datas = DBHelper.JsonToList(result)
            };
            return fs;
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

    /// <summary>
    /// Form screen for one flow action; it reads Field, OtherFields, State and Value, which
    /// ShowView sets just before starting it. With SingleTop launch mode, an instance already at
    /// the top of the task is reused, and OnCreate does not run again for it.
    /// </summary>
    [Activity(LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class FlowButtonActivity : Activity
    {
        /// <summary>
        /// Settings object for the form built here. Its HeadFields define the controls, and its
        /// GetFormDatas supplies the values _Submit sends.
        /// </summary>
        ProgramSettings _FlowPro;

        public static FieldSettings Field;
        public static FieldSettings[] OtherFields;
        public static FlowState State;
        public static string Value;
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.popup_detail);

            Common.Init(this);
            Common.CurrentActivity = this;

            FindViewById<Button>(Resource.Id.btnComment).Visibility = ViewStates.Invisible;
            FindViewById<Button>(Resource.Id.btnSave).Click += (s, e) =>
            {
                Submit();
            };
            Title = GetString(Resource.String.flow_sign);
            FindViewById<TextView>(Resource.Id.flow_name_text).Text = GetString(Resource.String.flow_sign);
            _FlowPro = new ProgramSettings()
            {
                ProID = "Flow",
                HeadFields = new Dictionary<string, FieldSettings>()
            };
            // Each extra field is re-parented to this form and keyed by its Field name.
            // Dictionary.Add throws on a repeated name, including the sign, Memo, signature and
            // filePath keys added afterwards.
            foreach (var item in OtherFields)
            {
                item.Parent = _FlowPro;
                _FlowPro.HeadFields.Add(item.Field, item);
            }
            // Common phrases for the company, ordered by NO_ORDER. When there are none, the phrase
            // picker is left out and the other fields are still added.
            var data = DBHelper.GetDataList(@"SELECT NO_SEQ,NM_TEXT,YN_FLAG 
                    FROM dbo.SY0_CODED WHERE NO_CODE='SIGN' AND NO_COMP='{0}' ORDER BY NO_ORDER", Common.UD.NO_COMP);
            if (data.Count > 0)
            {
                // Picking a phrase triggers Memo through ChangeBy. Memo's SQL default looks up the
                // phrase text for the selected sign value.
                FieldSettings sign = new FieldSettings()
                {
                    Field = "sign",
                    PageID = "Head",
                    Name = "常用片語",
                    ControlType = ControlType.ComboBox,
                    DisplayField = "NM_TEXT",
                    ValueField = "NO_SEQ",
                    Datas = data,
                    Parent = _FlowPro,
                    DefaultType = DefaultType.Content,
                    ChangeBy = "Memo"
                };
                _FlowPro.Data = new Dictionary<string, string>();
                // A row flagged YN_FLAG "Y" is preselected, and its text becomes the initial
                // comment. If several rows are flagged, the last one in order wins because each
                // overwrites the one before.
                foreach (var item in data)
                {
                    if (item.ContainsKey("YN_FLAG") && item["YN_FLAG"] == "Y")
                    {
                        _FlowPro.Data["sign"] = item["NO_SEQ"];
                        _FlowPro.Data["Memo"] = item["NM_TEXT"];
                    }
                }
                _FlowPro.HeadFields.Add("sign", sign);
            }
            // Memo is the comment text; for the Submit action, _Submit moves it to the "remark"
            // key.
            _FlowPro.HeadFields.Add("Memo", new FieldSettings()
            {
                Field = "Memo",
                PageID = "Head",
                Name = GetString(Resource.String.flow_Comment),
                ControlType = ControlType.TextArea,
                Parent = _FlowPro,
                DefaultType = DefaultType.Sql,
                OriginalDefaultValue = @"SELECT NM_TEXT FROM dbo.SY0_CODED 
                        WHERE NO_CODE='SIGN' AND NO_COMP='@@NO_COMP#s@@' AND NO_SEQ='@@sign#r@@' ORDER BY NO_ORDER"
            });
            _FlowPro.HeadFields.Add("signature", new FieldSettings { Field = "signature", Name = GetString(Resource.String.imzalama), ControlType = ControlType.Signature, Parent = _FlowPro });
            _FlowPro.HeadFields.Add("filePath", new FieldSettings
            {
                Field = "filePath",
                Name = GetString(Resource.String.upload_attachment),
                ControlType = ControlType.FileUpload,
                Parent = _FlowPro
            });

            var container = FindViewById<LinearLayout>(Resource.Id.data_container);
            // The form is built into the container first and set to Edit; the values are applied
            // afterwards.
            _FlowPro.BuildForm(container, this);
            _FlowPro.State = DataState.Edit;

            Android.OS.Handler h = new Android.OS.Handler();

            // SetValues runs about one second later on the UI thread. The Handler is created here
            // on the UI thread, and the background thread only sleeps and then posts to it.
            Common.Thread(() =>
            {
                System.Threading.Thread.Sleep(1000);
                h.Post(() =>
                {
                    _FlowPro.SetValues();
                });
            });
        }

        /// <summary>
        /// Asks for confirmation and runs _Submit only from the confirm callback.
        /// </summary>
        private void Submit()
        {
            MessageBox.Confirm(this, string.Empty, GetString(Resource.String.flow_Confirm), (s, e2) =>
            {
                _Submit();
            });
        }

        private void _Submit()
        {
            // Form values plus company, user and comment ID make up the request; which further
            // keys are required depends on the static State.
            var data = _FlowPro.GetFormDatas();
            data["NO_COMP"] = Common.UD.NO_COMP;
            data["NO_USER"] = Common.UD.NO_USER;
            data["CommentID"] = Value;

            switch (FlowButtonActivity.State)
            {
                case FlowState.Submit:
                    // Submit needs a non-empty value from the "role" combo box built by
                    // Role(false).
                    if (string.IsNullOrEmpty(data["role"]))
                    {
                        MessageBox.Show(this, string.Empty, GetString(Resource.String.flow_SelectRole));
                        return;
                    }
                    // Submit sends the parent program's ID twice (proid and proid2), the flow name
                    // from Field.DefaultValue, and the comment under "remark" instead of "Memo".
                    data.Add("proid", Field.Parent.ProID);
                    data.Add("proid2", Field.Parent.ProID);
                    data.Add("fileName", Field.DefaultValue);
                    data.Add("remark", data["Memo"]);
                    data.Remove("Memo");
                    var keys = new Dictionary<string, string>();
                    // The parent form's key fields are sent as a JSON object that maps each field
                    // name to its control's current value, for example {"ID":"A01"}.
                    foreach (var f in Field.Parent.HeadFields.Values)
                    {
                        if (f.IsKey)
                            keys.Add(f.Field, f.Control.Value);
                    }
                    data.Add("keys", JsonConvert.SerializeObject(keys));

                    // Submit calls Flow("Submit") on the calling thread and returns without
                    // reaching the shared path below. The reply is read for msg, status and, on
                    // success, CommentID.
                    var dataResult = JsonConvert.DeserializeObject<Dictionary<string, string>>(Flow("Submit", data));
                    MessageBox.Show(this, string.Empty, dataResult["msg"], (s, e) => Finish());
                    // On status "true", the new comment ID is written to the static Value, the
                    // parent form's data and the field's control.
                    if (dataResult["status"] == "true")
                    {
                        Value = dataResult["CommentID"];
                        Field.Parent.Data[Field.Field] = dataResult["CommentID"];
                        Field.Control.Value = dataResult["CommentID"];
                    }
                    return;

                // The other actions add a mode value and use the shared background request.
                // Return, Notify and Plus first require their selection fields, SeqID, Roles and
                // list, to be non-empty.
                case FlowState.Approve:
                    data.Add("mode", "approve");
                    break;
                case FlowState.Return:
                    if (string.IsNullOrEmpty(data["SeqID"]))
                    {
                        MessageBox.Show(this, string.Empty, GetString(Resource.String.flow_PersleState));
                        return;
                    }
                    data.Add("mode", "return");
                    break;

                case FlowState.Reject:
                    data.Add("mode", "reject");
                    break;

                case FlowState.Notify:
                    if (string.IsNullOrEmpty(data["Roles"]))
                    {
                        MessageBox.Show(this, string.Empty, GetString(Resource.String.flow_SelectPerson));
                        return;
                    }
                    data.Add("mode", "notify");
                    break;

                case FlowState.Plus:
                    if (string.IsNullOrEmpty(data["list"]))
                    {
                        MessageBox.Show(this, string.Empty, GetString(Resource.String.flow_SelectPerson));
                        return;
                    }
                    data.Add("mode", "plus");
                    data.Add("PlusType", "Role");
                    break;
            }
            // An empty "Role" key is added when the form has none, and a null filePath is replaced
            // by an empty string before sending.
            if (!data.ContainsKey("Role")) data.Add("Role", string.Empty);
            if (data["filePath"] == null)
                data["filePath"] = string.Empty;
            try
            {
                MessageBox.OpenProgress(this);
                Android.OS.Handler handler = new Android.OS.Handler();
                // The request runs through Common.ThreadPool, and the handler created here posts
                // the outcome back to the UI thread. After a reply, dismissing the message flags
                // MenuGrid for a refresh, fires the field's command event and closes the activity.
                Common.ThreadPool(() =>
                {
                    string result = Flow(string.Empty, data);

                    handler.Post(() =>
                    {
                        MessageBox.CloseProgress();
                        MessageBox.Show(this, string.Empty, result, (s, e) =>
                        {
                            MenuGrid.RequestRefresh = true;
                            Command.Event(Field);
                            Finish();
                        });
                    });
                }, () => handler.Post(() =>
                {
                    MessageBox.CloseProgress();
                    MessageBox.Show(this, string.Empty, GetString(Resource.String.flow_FailedToComplete));
                }));
            }
            catch (Exception ex)
            {
                MessageBox.CloseProgress();
                MessageBox.Show(this, string.Empty, GetString(Resource.String.flow_FailedToComplete));
                Console.WriteLine(ex.ToString());
                WriteError(ex.ToString());
            }
        }

    }
}
