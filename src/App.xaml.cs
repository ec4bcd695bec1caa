using System.Windows;

namespace UAClient
{
    public partial class App : Application
    {
    }
}
