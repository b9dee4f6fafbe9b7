namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    /// <summary>
    /// Describes a related object by id together with code, name, type, keyword and content
    /// strings.
    /// </summary>
    public class RelatedObjViewModel
    {
        public Guid ObjectId { get; set; }
        public String ObjectCode { get; set; }
        public String ObjectName { get; set;}
        public String ObjectType { get; set; }
        public String ObjectKeyword { get; set; }
        public String ObjectContent { get; set; }
    }
}
