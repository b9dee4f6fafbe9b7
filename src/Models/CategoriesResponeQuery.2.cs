/*
 * Holds a category's id and name as a plain pair.
 */
namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class CategoriesResponeQuery
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
