/*
 * Pairs image bytes with product and image identifiers. CombinationId is set only through its
 * property; the constructor leaves it 0.
 */
namespace LinkerObjects
{
    public class LinkerImage
    {
        public int ImageId { get; set; }

        public int ProductId { get; set; }

        public int CombinationId { get; set; }

        public byte[] Image { get; set; }

        public LinkerImage() { }

        public LinkerImage(int productId, int imageId, byte[] image)
        {
            ProductId = productId;
            ImageId = imageId;
            Image = image;
        }
    }
}
