using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Ixroro.XML
{
    /// <summary>
    /// Helper class to serialize colours for XML storage.
    /// </summary>
    public class XmlSerializerColor
    {
        /// <summary>
        /// Default colour (opaque white).
        /// </summary>
        private Color _color = Color.FromArgb(255, 255, 255, 255);

        /// <summary>
        /// Default constructor for serialization only.
        /// </summary>
        public XmlSerializerColor()
        {
        }

        /// <summary>
        /// Constructor which sets the Valeur to the given Color.
        /// </summary>
        /// <param name="color">The Color value to serialize.</param>
        public XmlSerializerColor(Color color)
        {
            // Replaces the opaque white default used by the parameterless constructor.
            _color = color;
        }

        /// <summary>
        /// The color to serialize is stored in hex format to make it smaller on disk.
        /// </summary>
        [XmlAttribute]
        public string Valeur
        {
            // Color.ToString gives "#AARRGGBB", for example "#FFFFFFFF" for opaque white, and the
            // setter reads back the same form.
            get { return _color.ToString(); }
            set
            {
                // ColorConverter also accepts names such as "Red"; unparseable text throws and a
                // null result throws on the cast.
                _color = (Color)ColorConverter.ConvertFromString(value);
            }
        }

        /// <summary>
        /// Convert implicitly from a XmlSerializerColor to a Color.
        /// </summary>
        /// <param name="x">XmlSerializerColor instance to convert.</param>
        /// <returns>Color result of the conversion</returns>
        public static implicit operator Color(XmlSerializerColor x)
        {
            // A null XmlSerializerColor throws NullReferenceException here.
            return x.ToColor();
        }

        /// <summary>
        /// Convert implicitly from Color to XmlSerializerColor.
        /// </summary>
        /// <param name="c">Color instance to convert.</param>
        /// <returns>XmlSerializerColor result of the conversion</returns>
        public static implicit operator XmlSerializerColor(Color c)
        {
            return new XmlSerializerColor(c);
        }

        /// <summary>
        /// Returns the Color value that this class wraps.
        /// </summary>
        /// <returns>Color class.</returns>
        public Color ToColor()
        {
            return _color;
        }
    }
}
