using System.Windows.Media;
using NewsMakerEffects;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// The effects engine's CharacterFormat, plus whether the colour is still the default: then the text is
    /// drawn in the caller's colour. Setting Color clears it, so a [color:x] tag shows.
    /// </summary>
    public class CharacterStyle : CharacterFormat
    {
        public bool IsDefaultColor { get; set; }

        public new Color Color
        {
            get { return base.Color; }
            set
            {
                base.Color = value;
                IsDefaultColor = false;
            }
        }

        public CharacterStyle()
        {
        }

        public CharacterStyle(CharacterStyle src) : base(src)
        {
            IsDefaultColor = src.IsDefaultColor;
        }
    }
}
