/*
 * Describes a saved profile as an item that WPF can bind to. Its button and check-mark
 * visibilities are derived from its default flag and from whether its ID matches the ID of
 * Globals.CurrentProfile. These values are recomputed on each read, so the UI shows a change only
 * when a binding reads them again. NotifyDefaultChanged is the sole public way to raise
 * PropertyChanged, and it raises it for IsDefault.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace UAClient.Models
{
    public class StrikeProfilesUA : INotifyPropertyChanged
    {
        public int StrikeProfileUAID { get; set; }
        public string Name { get; set; } = "";
        public string DeviceID { get; set; } = "";
        public string Settings { get; set; } = "";
        public bool IsDefault { get; set; }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's layout space when this profile is the
        /// default.
        /// </summary>
        public System.Windows.Visibility DefaultButtonVisibility
        {
            get
            {
                if (IsDefault == true)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The profile in use offers no delete, while the check mark and save button below use the
        /// same ID test inverted.
        /// </summary>
        public System.Windows.Visibility DeleteButtonVisibility
        {
            get
            {
                if (StrikeProfileUAID == Globals.CurrentProfile.StrikeProfileUAID)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }



        public System.Windows.Visibility IsCheckedVisibility
        {
            get
            {
                if (StrikeProfileUAID == Globals.CurrentProfile.StrikeProfileUAID)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }
        public System.Windows.Visibility SaveButtonVisibility
        {
            get
            {
                if (StrikeProfileUAID == Globals.CurrentProfile.StrikeProfileUAID)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public void NotifyDefaultChanged()
        {
            NotifyPropertyChanged("IsDefault");
        }
    }
}
