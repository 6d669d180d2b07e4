/*
 * A named item with a string Id and a deleted flag.
 */
namespace soldaRo.Models
{
    public class NomenklaturaItemModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Deleted { get; set; }
    }
}
