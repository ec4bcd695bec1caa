// Stand-in for DevExpress.Data, DevExpress.Data.Filtering and DevExpress.Xpf.Core (DevExpress is licensed
// and not served here): only the members that UAClient calls. It holds values and draws nothing.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Data
{
    public class RealTimeSource
    {
        public object DataSource { get; set; }
    }
}

namespace DevExpress.Data.Filtering
{
    public class CriteriaOperator
    {
        private readonly string criteria;

        private CriteriaOperator(string criteria)
        {
            this.criteria = criteria;
        }

        /// <summary>
        /// DevExpress parses this text into an operator tree and throws on bad syntax, but this
        /// stub only swaps each ? for the next parameter's invariant text. As a result, ToString
        /// shows the values unquoted.
        /// </summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            int index = 0;
            return new CriteriaOperator(Regex.Replace(criteria, @"\?", m => System.Convert.ToString(parameters[index++], CultureInfo.InvariantCulture)));
        }

        public override string ToString()
        {
            return criteria;
        }
    }
}

namespace DevExpress.Xpf.Core
{
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }
    }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    public class Format
    {
        public FontWeight FontWeight { get; set; }
        public System.Windows.Media.Brush Background { get; set; }
        public System.Windows.Media.Brush Foreground { get; set; }
    }

    public class FormatConditionBase
    {
        public bool ApplyToRow { get; set; }
    }

    public class FormatCondition : FormatConditionBase
    {
        public string FieldName { get; set; }
        public Format Format { get; set; }
        public string Expression { get; set; }
    }
}
