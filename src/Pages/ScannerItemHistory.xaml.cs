/*
 * Shows one instrument's history in a WebView2 chart page. GlobalManager.ChartModels holds one
 * ChartViewModel per code, so several windows for the same code share one series. Init loads the
 * history once and starts the browser control. It then wires two paths: whenever the page posts a
 * message the host replies with the whole series, and each live point added through AddNewPoint is
 * forwarded on its own.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using UAClient.Models;

namespace UAClient.Pages
{
    public partial class ScannerItemHistory : Window, INotifyPropertyChanged
    {
        string Code = "";
        private ChartViewModel model;
        private Models.ScannerOptions Options;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ScannerItemHistory(string code, Models.ScannerOptions options)
        {
            // Init is async void, so this catch only sees exceptions thrown before Init's first
            // await.
            try
            {
                Code = code;
                Title = Code;
                Options = options;
                Init();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private async void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            // The page is told to draw the change series only for category 3. The flag is spliced
            // into a JavaScript object literal together with the type and points.
            String changeSeriesOption = "addChangeSeries:false";
            if (Options.SubCategory.CatID == 3)
            {
                changeSeriesOption = "addChangeSeries:true";
            }
            // Any message from the page, whatever its content, triggers a full resend. The points
            // are sorted by time here because the collection keeps insertion order.
            await tvChart.CoreWebView2.ExecuteScriptAsync("window.postMessage({" + changeSeriesOption + ", type:'full',points:" + Newtonsoft.Json.JsonConvert.SerializeObject(model.DataPoints.OrderBy(x => x.time).ToList()) + "});");
        }


        private async void Init()
        {
            InitializeComponent();
            // A model is created and loaded only when no window has cached one for this code; an
            // existing model is reused as it is, without a reload.
            if (!GlobalManager.ChartModels.ContainsKey(Code))
            {
                model = new ChartViewModel(Code);
                //a failed load is not kept; a window that loaded the same code meanwhile is shared
                if (await getData() && !GlobalManager.ChartModels.TryAdd(Code, model))
                {
                    model = GlobalManager.ChartModels[Code];
                }
            }
            else
            {
                model = GlobalManager.ChartModels[Code];
            }
            try
            {
                // Must be set before EnsureCoreWebView2Async creates the browser environment.
                // Browser data then goes into a folder under the user's local application data.
                tvChart.CreationProperties = new CoreWebView2CreationProperties()
                {
                    UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "evvevio")
                };
                tvChart.Source = new Uri("https://live.evvevio.example/chart-ua.html");
                await tvChart.EnsureCoreWebView2Async(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                MessageBox.Show(ex.Source);
            }

            tvChart.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            model.NewDataPoint += Model_NewDataPoint;
            // The cached model can outlive this window, so the handler is detached on close.
            // Otherwise new points would still be sent to the closed window's browser.
            Closed += (s, e) => model.NewDataPoint -= Model_NewDataPoint;


        }

        private void TvChart_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {

        }

        private async void Model_NewDataPoint(object? sender, EventArgs e)
        {
            await tvChart.CoreWebView2.ExecuteScriptAsync("window.postMessage({type:'single',points:" + Newtonsoft.Json.JsonConvert.SerializeObject((e as NewDataEventArgs).point) + "});");
        }

        public async Task<string> ExecuteScriptFunctionAsync(WebView2 webView2, string functionName, params object[] parameters)
        {
            // Builds a call such as f(1, "a"); from functionName "f" and the arguments 1 and "a".
            // Each argument is JSON-encoded, so strings arrive quoted and escaped.
            string script = functionName + "(";
            for (int i = 0; i < parameters.Length; i++)
            {
                script += Newtonsoft.Json.JsonConvert.SerializeObject(parameters[i]);
                if (i < parameters.Length - 1)
                {
                    script += ", ";
                }
            }
            script += ");";

            return await webView2.CoreWebView2.ExecuteScriptAsync(script);
        }

        private async Task<bool> getData()
        {
            try
            {
                ApiOperations api = new ApiOperations();
                var result = await api.GetStockHistory(Code, Options);
                foreach (var item in result)
                {
                    // Category 5 times are treated as UTC whatever their Kind says; other
                    // categories are converted according to their Kind.
                    if (Options.SubCategory.CatID == 5)
                    {
                        item.StrikeDate = DateTime.SpecifyKind(item.StrikeDate, DateTimeKind.Utc).ToLocalTime();
                    }
                    else
                    {
                        if (item.StrikeDate.Kind == DateTimeKind.Utc)
                        {
                            item.StrikeDate = item.StrikeDate.ToLocalTime();
                        }
                        else if (item.StrikeDate.Kind == DateTimeKind.Local)
                        {
                            //do nothing
                        }
                        else
                        {
                            // Unspecified times are read as US Eastern time, daylight saving
                            // included. For example, 10:00 on a January date becomes 15:00 UTC,
                            // then the machine's local time.
                            item.StrikeDate = TimeZoneInfo.ConvertTimeToUtc(item.StrikeDate, TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time")).ToLocalTime();
                        }
                    }

                    model.AddPoint(item);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
                // Returning false keeps Init from caching a model whose load failed; an empty
                // result still returns true.
                return false;
            }
            return true;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            tvChart.Width = ActualWidth - 20;
            tvChart.Height = ActualHeight - 50;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Posts the raw, unsorted series with no type field, unlike the 'full' and 'single'
            // messages.
            await tvChart.CoreWebView2.ExecuteScriptAsync("window.postMessage(" + Newtonsoft.Json.JsonConvert.SerializeObject(model.DataPoints) + ");");
        }
    }
}
