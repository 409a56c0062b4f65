namespace CRM.Models
{
    /// <summary>
    /// One picture of the gallery: the name shown and the address it loads from.
    /// </summary>
    public class ImageViewModel
    {
        public string ImageName { get; set; }
        public string ImageUrl { get; set; }
    }
}
