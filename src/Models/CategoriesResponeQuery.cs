/*
 * Holds a category's Guid id and its name, with no logic.
 */
using System;

namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class CategoriesResponeQuery
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
