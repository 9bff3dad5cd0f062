namespace Brironix.ERPAnalyser.Schema
{
    /// <summary>
    /// The first part of a FileAsset's CloudFolder.
    /// </summary>
    public enum CloudFolderCategoryType
    {
        Logs
    }
}
