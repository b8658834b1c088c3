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
    public enum ProType { Single, MasterDetail, MasterDetail2, View, ViewDetail, MasterDetailView, Report, Chart, HtmlView, MobileHtml, Order, SimpleReport }
    public enum ReceiverType { None, FileUpload, Camera }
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
