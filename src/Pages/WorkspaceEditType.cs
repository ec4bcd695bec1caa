/*
 * Selects how a workspace edit is stored: insert, update or save-as.
 */
namespace UAClient.Pages
{
    public enum WorkspaceEditType
    {
        Insert,
        Update,
        SaveAs
    }
}
