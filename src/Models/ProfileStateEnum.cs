/*
 * Lists two profile states: tracking started, or modified.
 */
namespace UAClient.Models
{
    public enum ProfileStateEnum
    {
        StartTracking,
        IsModified
    }
}
