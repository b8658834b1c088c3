/*
 * Attaches server-side validation to form controls and tracks the outcome in IsVerified and Msg.
 * Verify picks its path once, from VerifyType at the time of the call: either no check, or a check
 * run by HttpRequest.Verify on the thread pool. A text control is checked when it loses focus
 * after a change, and a checkbox on each state change. The reply is posted back to the control's
 * UI thread. A non-blank reply becomes Msg and is shown in a message box, and a blank reply marks
 * the field verified.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TalreVio.Control
{
    public class ControlVerify
    {
        /// <summary>
        /// 验证类型
        /// </summary>
        public string VerifyType;
        /// <summary>
        /// 验证未通过返回的提示信息
        /// </summary>
        public string Msg;
        public FieldSettings Parent;
        /// <summary>
        /// True when no check is pending and the last reply was blank. While it is false, Msg holds
        /// either the waiting text or the server's reply.
        /// </summary>
        public bool IsVerified =true;

        public ControlVerify()
        {
        }

        /// <summary>
        /// Subscribes a handler, so each call on the same control adds another one. A control that
        /// is not an Android View gets no validation.
        /// </summary>
        public void Verify(iControl c)
        {
            Android.Views.View v = c as Android.Views.View;
            if (v == null)
            {
                return;
            }

            switch (VerifyType)
            {
                case null:
                case "":
                case "None":
                    //无需验证
                    break;
                default:
                    //默认使用服务器验证
                    bool focus = false; IsVerified = true; string value = null;
                    v.FocusChange += (s, e) =>
                    {
                        if (v.IsFocused)
                        {
                            focus = true;
                            value = c.Value;
                        }
                        else
                        {
                            if (focus)
                            {
                                // Leaving the field with the same Value and a passing state skips
                                // the request. If the last check failed, even an unchanged value
                                // is sent again.
                                if (value == c.Value && IsVerified)
                                {
                                    focus = false;
                                }
                                else
                                {

                                    //服务器验证在后台执行，结果回到主线程；回复之前不算通过，此时存档会被挡下（已有的错误讯息保留）
                                    if (IsVerified) Msg = v.Context.GetString(Resource.String.waiting);
                                    IsVerified = false;
                                    Common.ThreadPool(() =>
                                    {
                                        string r = HttpRequest.Verify(c.Field);
                                        // Post runs the reply handling on the view's UI thread,
                                        // where IsVerified, Msg and the message box are used.
                                        v.Post(() =>
                                        {
                                            if (!string.IsNullOrWhiteSpace(r))
                                            {
                                                IsVerified = false;
                                                Msg = r;
                                                // After the user dismisses the box, focus returns to
                                                // the field, so leaving it again sends a new check.
                                                MessageBox.Show(v.Context, "Verify", r).DismissEvent += (s2, e2) =>
                                                {
                                                    v.RequestFocus();
                                                };
                                            }
                                            else
                                            {
                                                IsVerified = true;
                                            }
                                        });
                                    });
                                    focus = false;
                                }
                            }
                        }

                    };
                    break;
            }
        }

        /// <summary>
        /// Unlike the focus-based overload, every CheckedChange sends a request, with no comparison
        /// against an earlier value.
        /// </summary>
        public void Verify(iCheckBox c)
        {
            switch (VerifyType)
            {
                case null:
                case "":
                case "None":
                    //无需验证
                    break;
                default:
                    //默认使用服务器验证
                    c.CheckedChange += (s, e) =>
                    {
                        if (IsVerified) Msg = c.Context.GetString(Resource.String.waiting);
                        IsVerified = false;
                        Common.ThreadPool(() =>
                        {
                            string r = HttpRequest.Verify(c.Field);
                            c.Post(() =>
                            {
                                if (!string.IsNullOrWhiteSpace(r))
                                {
                                    IsVerified = false;
                                    Msg = r;
                                    MessageBox.Show(c.Context, "Verify", r).DismissEvent += (s2, e2) =>
                                    {
                                        c.RequestFocus();
                                    };
                                }
                                else
                                {
                                    IsVerified = true;
                                }
                            });
                        });
                    };
                    break;
            }
        }
    }
}
