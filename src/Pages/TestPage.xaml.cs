/*
 * Builds a fixed sample grid to try out a DevExpress row format condition. Six in-memory rows are
 * bound through RealTimeSource, and any row with a Score of at least 92.5 is drawn in bold white
 * on red.
 */
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using UAClient.Models;

namespace UAClient.Pages
{
    public partial class TestPage : Window
    {
        public TestPage()
        {
            InitializeComponent();

            Test test = new Test();
            test.MinVal = 93.5;
            // A Test object with MinVal 93.5 becomes the data context; it is separate from the
            // hard-coded 92.5 threshold used by the condition below.
            this.DataContext = test;

            var History = new List<TestClass>();
            History.Add(new TestClass() { Code = "AAPL", Score = 90.9 });
            History.Add(new TestClass() { Code = "MSFT", Score = 91.9 });
            History.Add(new TestClass() { Code = "GBP", Score = 92.9 });
            History.Add(new TestClass() { Code = "USD", Score = 93.8 });
            History.Add(new TestClass() { Code = "AUD", Score = 94.9 });
            History.Add(new TestClass() { Code = "NZD", Score = 95.9 });

            Format newFormat = new Format();
            newFormat.FontWeight = FontWeights.Bold;
            newFormat.Background = (Brush)new BrushConverter().ConvertFrom("#ff0000");
            newFormat.Foreground = (Brush)new BrushConverter().ConvertFrom("#ffffff");
            var newCondition = new FormatCondition() { FieldName = "Score", ApplyToRow = true, Format = newFormat };
            // With these scores the rows at 92.9, 93.8, 94.9 and 95.9 match, so four of the six
            // rows are highlighted.
            newCondition.Expression = DevExpress.Data.Filtering.CriteriaOperator.Parse("[Score] >= ? ", 92.5).ToString();
            view1.FormatConditions.Add(newCondition);

            gridLeaderBoard.ItemsSource = new RealTimeSource() { DataSource = History };
        }
    }

    public class TestClass
    {
        public string Code { get; set; }
        public double Score { get; set; }
    }

    public class Test
    {
        public double MinVal { get; set; }
    }
}
