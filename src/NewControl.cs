using Android.App;
using Newtonsoft.Json;
using TalreVio.Control;
using System;
using System.Net.Http;

namespace TalreVio
{
    #region Enum & Delegate
    public delegate void iEventHandler(object sender, EventArgs e);
    public delegate void iListViewAdapterEventHandler(Android.Views.ViewGroup vg, int position);
    public enum MobileEvent { None, Change = 1, KeyDown = 2 }
    /// <summary>
    /// None is 0, so an unset QueryType reads as None.
    /// </summary>
    public enum QueryType { None, Equal = 1, Between = 2, UnEqual = 3, Like = 4, NotLike = 5, In = 6 }
    /// <summary>
    /// With no None member, an unset ProType defaults to Single.
    /// </summary>
    public enum ProType { Single, MasterDetail, MasterDetail2, View, ViewDetail, MasterDetailView, Report, Chart, HtmlView, MobileHtml, Order, SimpleReport, OneForm, Picture }
    public enum ReceiverType { None, FileUpload, Camera, Scan, Vlc }
    /// <summary>
    /// Names come from Mobile_FieldSettings.ControlType (Enum.Parse, case-sensitive); TextBox is 0,
    /// so an unset type builds a text box.
    /// </summary>
    public enum ControlType
    {
        TextBox, Camere, CascadeChange, CheckBox, ComboBox, CommandButton, CustSelector, DateField, DateField2, DateText,
        FaceButton, FileUpload, FileUploadMultiple, FlowButton, HtmlView, Image, MultiSelector, NumberField, PayCode, Phone,
        Position, QRCodeText, Selector, Signature, Special, SqlButton, TextArea, TimeField, UrlButton, UserSelector, VideoView
    }
    /// <summary>
    /// Browse is 0, so a page with no state reads as Browse. Only New and Edit are assigned;
    /// Insert and Append are the names the new-record checks compare with, so they share New's value.
    /// </summary>
    public enum DataState { Browse = 0, New = 1, Insert = New, Append = New, Edit = 2 }
    /// <summary>
    /// None is 0: an unset default type falls to the plain DefaultValue.
    /// </summary>
    public enum DefaultType { None, AutoID, AutoID2, Constant, Content, Formula, Guid, NowTime, ProID, Session, Sql, ThisDateString, ThisTime, ToDay, True, YearMonth }
    public enum ListType { Normal, Card }
    public enum DataOrderBy { None = 0, Asc, Desc }
    /// <summary>
    /// Names are sent as {0} of a flow button's checksql.
    /// </summary>
    public enum FlowState { Submit, Approve, Return, Reject, Notify, Plus }
    public enum EventType { EditPause, EditResume }
    /// <summary>
    /// Names are the SQLite cache tables of DBHelper.InitDBLite.
    /// </summary>
    public enum FileSqlTable { UploadFile, Thumbnail }
    /// <summary>
    /// Names are sent to Mobile2.ashx as RequestMode.
    /// </summary>
    public enum HttpRequestMode
    {
        Login2, Log, Logout, SingleLogin, Info, GetUrl, WriteError, GetDataTable, Paging, ExecuteSql, ExecuteCommand,
        QuerySqlBuilder, UpdateDatas, SplicingSql, GetAutoID, Upload, UploadImage, DownLoad, DownLoadThumbnail, DeleteFile, Flow
    }
    #endregion

}

namespace TalreVio.Control
{
    public interface iControl
    {
        FieldSettings Field { get; }
        string Value { get; set; }
        void ChangeBy();
        /// <summary>
        /// Called without an argument, enable is true.
        /// </summary>
        void SetChangeBy(bool enable = true);
    }
}
