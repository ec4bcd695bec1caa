namespace UAClient.Models
{
    public enum ProfielStateEnum
    {
        StartTracking,
        IsModified
    }
}
