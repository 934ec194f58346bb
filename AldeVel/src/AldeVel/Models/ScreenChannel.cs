/*
 * Ties a Layer to an area identifier under its own Id.
 */
namespace AldeVel.Models
{
    public class ScreenChannel
    {
        public int Id { get; set; }

        public Layer Layer { get; set; }

        public string AreaIdentifier { get; set; }

        public ScreenChannel()
        {
        }
    }
}
