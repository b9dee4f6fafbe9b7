/*
 * Plain data holder for an object's id, code, name, type, keyword and content.
 */
using System;

namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class RelatedObjViewModel
    {
        public Guid ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectKeyword { get; set; }
        public string ObjectContent { get; set; }
    }
}
