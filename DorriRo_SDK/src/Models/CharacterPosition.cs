/*
 * Plain data holder for a character's position, given as X and Y coordinates, and its size.
 */
namespace DorriRo_SDK.Models
{
    public class CharacterPosition
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Size { get; set; }

        public CharacterPosition( double x, double y, double size )
        {
            X = x;
            Y = y;
            Size = size;
        }
    }
}
