/*
 * A window that names a workspace and saves it through ApiOperations, with the WorkspaceEditType
 * given at construction choosing how. Update renames the given profile and saves it. SaveAs sends
 * a new profile holding ProfileState's current settings. Any other type sends a new profile with
 * only the name. The window closes only when the save completes; a failure shows a message, logs
 * the exception and leaves the window open.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using UAClient.Models;

namespace UAClient.Pages
{
    public partial class EditWorkspace : Window
    {
        private readonly WorkspaceEditType editType;
        private readonly StrikeProfilesUA profile;

        public EditWorkspace(WorkspaceEditType editType, StrikeProfilesUA profile)
        {
            InitializeComponent();
            this.editType = editType;
            this.profile = profile;
            if (editType == WorkspaceEditType.Update)
            {
                tbxName.Text = profile.Name;
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var op = new ApiOperations();
                if (editType == WorkspaceEditType.Update)
                {
                    // The passed profile is renamed before the await, so the caller's object keeps
                    // the new name even when the save then fails.
                    profile.Name = tbxName.Text;
                    await op.SaveWorkspace(profile);
                }
                else
                {
                    var newProfile = new StrikeProfilesUA() { Name = tbxName.Text };
                    if (editType == WorkspaceEditType.SaveAs)
                    {
                        newProfile.Settings = ProfileState.GetState();
                    }
                    await op.SaveAsWorkspace(newProfile);
                }
                Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There were an error saving your workspace.");
                Globals.LogError(ex, "Error saving the workspace");
            }
        }
    }
}
