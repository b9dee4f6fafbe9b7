namespace GALREVAN.NewsMng.ExtendDb
{
    /// <summary>
    /// The "NewsExtendDBSettings" configuration section.
    /// </summary>
    public class NewsExtendDBSettings
    {
        public string ConnectionString { get; set; }
    }
}
