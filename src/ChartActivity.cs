/*
 * Draws a line chart for the current program from its Chart page settings. OnCreate fills the
 * Chart query with each query field's default value and draws it. The Query button creates one
 * QueryDialog on first use; each submit replaces the SQL with the dialog's text and redraws.
 * lineView runs the SQL, labels the x axis from the first visible key field, and plots each other
 * visible field marked for display as a series over row positions 1 to n.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.App;
using Android.OS;
using Android.Views;

using Android.Content.Res;
using Android.Graphics;
using Android.Widget;


using Newtonsoft.Json;
using System.Data;
using Android.Graphics.Drawables;
using Android.Provider;
using AChartEngine;
using AChartEngine.Model;
using AChartEngine.Renderer;
using AChartEngine.Chart;
using static AChartEngine.Renderer.XYMultipleSeriesRenderer;

namespace TalreVio
{
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class ChartActivity : Activity
    {
        /// <summary>
        /// Created on the first Query tap and reused after that, so the Submit handler is attached
        /// only once.
        /// </summary>
        private QueryDialog _qd;
        private string sql;
        private LinearLayout layout;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Chart);
            Common.Init(this, null);
            layout = FindViewById<LinearLayout>(Resource.Id.chartLayout);

            FindViewById<Button>(Resource.Id.QueryBtn).Click += (s, e) =>
            {
                if (this._qd == null)
                {
                    this._qd = new QueryDialog(this);
                    this._qd.Submit += new iEventHandler((s2, e2) =>
                    {
                        sql = s2.ToString();
                        lineView();
                    });
                }
                this._qd.Show();
            };  
            // Maps each query field to its default value, so the placeholders in the Chart SQL can
            // be filled before the user opens the dialog.
            Dictionary<string, string> de = new Dictionary<string, string>();
            foreach(FieldSettings f in Common.CurrentPro.QueryFields.Values)
            {
                de.Add(f.Field, f.DefaultValue);
            }
            sql = ProgramSettings.FormatFieldSign(Common.CurrentPro.PageSettings["Chart"].QuerySql,de);
            lineView();
        }

        public void lineView()
        {
            try
            {
                // The previous chart is removed, so each call replaces it instead of stacking
                // views.
                layout.RemoveAllViews();
                List<Dictionary<string,string>> list = DBHelper.GetDataList(sql);
                var renderer = new XYMultipleSeriesRenderer();
                renderer.YTitle = string.Empty;
                renderer.AxisTitleTextSize = 20;

                renderer.ChartTitle = Common.CurrentPro.ProName;
                renderer.ChartTitleTextSize = 30.0f;
                renderer.LabelsTextSize = 18.0f;
                renderer.LegendTextSize = 20.0f;
                renderer.PointSize = 10.0f;

                renderer.YLabels = 10;//y軸刻度數
                //設置x軸顯示全部數據
                renderer.XAxisMax = 5;
                renderer.XLabels = 0;

                renderer.SetOrientation(XYMultipleSeriesRenderer.Orientation.Horizontal);
                renderer.SetShowGrid(true);
                renderer.SetMargins(new int[] { 20, 30, 15, 20 });


                XYMultipleSeriesDataset xssd = new XYMultipleSeriesDataset();
                int i = 0;
                int o = 0;
                bool hasKey = false;
                // Seven colors, used in turn, one per series.
                List<int[]> colors = new List<int[]>();
                colors.Add(new int[] { 0, 0, 255 });
                colors.Add(new int[] { 0, 168, 0 });
                colors.Add(new int[] { 255, 0, 0 });
                colors.Add(new int[] { 158, 79, 0 });
                colors.Add(new int[] { 255, 88, 10 });
                colors.Add(new int[] { 79, 79, 79 });
                colors.Add(new int[] { 112, 0, 209 });
                foreach (FieldSettings f in Common.CurrentPro.Fields["Chart"].Values)
                {
                    if (f.Visible)
                    {
                        // Only the first visible key field supplies the x labels, one per row at
                        // positions 1, 2, 3 and so on; later key fields reach the series branch.
                        if (f.IsKey && !hasKey)
                        {
                            hasKey = true;
                            renderer.XTitle = f.Name;
                            i = 1;
                            foreach (Dictionary<string, string> d in list)
                            {
                                renderer.AddXTextLabel(i++, d[f.Field]);
                            }
                        }
                        else if (f.IsShowGrid)
                        {
                            XYSeries serie = new XYSeries(f.Name);

                            i = 1;
                            foreach (Dictionary<string, string> d in list)
                            {
                                // Each row's value must convert to a double; a value that does not
                                // throws and lands in the catch below.
                                double a = Convert.ToDouble(d[f.Field]);
                                serie.Add(i++, a);
                            }
                            xssd.AddSeries(serie);

                            XYSeriesRenderer xsriderar = new XYSeriesRenderer();
                            // o cycles from 0 to 6: after the seventh series o is 7 and is reset
                            // to 0, so the eighth series reuses the first color.
                            if(o>6)
                            {
                                o = 0;
                            }
                            xsriderar.Color = Color.Argb(255, colors[o][0], colors[o][1], colors[o][2]);
                            o++;
                            xsriderar.PointStyle = PointStyle.Circle;
                            xsriderar.FillPoints = true;
                            xsriderar.DisplayChartValues = true;
                            xsriderar.ChartValuesSpacing = 10;
                            xsriderar.ChartValuesTextSize = 25f;
                            xsriderar.LineWidth = 3;
                            renderer.AddSeriesRenderer(xsriderar);
                        }
                        
                    }
                }
                var view = ChartFactory.GetLineChartView(this, xssd, renderer);
                view.SetBackgroundColor(Color.Black);
                layout.AddView(view);
            }
            catch (Exception ex)
            {
                // Errors from the query, the conversion or the chart are logged and shown; the
                // layout stays empty after RemoveAllViews.
                Android.Util.Log.Error("Chart LineView Error:", ex.ToString());
                MessageBox.Show(this, "Error", ex.Message);
            }
        }
    }
}
