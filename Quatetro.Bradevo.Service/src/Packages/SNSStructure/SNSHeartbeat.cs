namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSHeartbeat.
    /// </summary>
    public class SNSHeartbeat : SNSPackageItem
    {
    }
}
