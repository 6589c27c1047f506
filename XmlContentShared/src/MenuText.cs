using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XmlContentShared
{
    /// <summary>
    /// Defines a text of the menu screen.
    /// This class is a custom XML Content Compiler example.
    /// </summary>
    public class MenuText
    {    
        #region FIELDS

        private string szText;

        private Vector2 position;

        private int width;

        #endregion FIELDS

        #region PROPERTIES

        /// <summary>
        /// Description text.
        /// </summary>
        public string Text
        {
            get { return szText;  }
            set { szText = value; }
        }

        /// <summary>
        /// Text position.
        /// </summary>
        public Vector2 Position
        {
            get { return position;  }
            set { position = value; }
        }

        /// <summary>
        /// With of the text.
        /// </summary>
        public int Width
        {
            get { return width;  }
            set { width = value; }
        }

        #endregion PROPERTIES

        // METHODS

        /// <summary>
        /// Measure the scale to fit the text into the width.
        /// </summary>
        /// <param name="font">The font to use.</param>
        /// <param name="text">The text to be shown.</param>
        /// <param name="width">The maximum width.</param>
        /// <returns>A scaling factor of the string.</returns>
        public static Vector2 FontScale(SpriteFont font, string text, int width)
        {
            // Y always stays 1. Only the width is shrunk to fit, and the text is never enlarged.
            Vector2 scale = Vector2.One;
            Vector2 size = font.MeasureString(text);
            // Example: a string measuring 400 in a width of 300 gives a horizontal scale of 0.75.
            if (size.X > width) scale.X = width / size.X;
            return scale;
        }

        /// <summary>
        /// Get the valid position.
        /// </summary>
        /// <param name="position">Current position.</param>
        /// <param name="font">Text font.</param>
        /// <param name="width">Width of the container.</param>
        /// <param name="text">Text to show.</param>
        /// <param name="scale">Scaling factor.</param>
        /// <returns>The position to use.</returns>
        public static Vector2 GetPosition(Vector2 position, SpriteFont font, int width, string text, float scale)
        {
            // A negative X marks the text to be centred across the container. Any other position
            // is returned unchanged.
            Vector2 pos = position;

            // Check for position fit
            if (pos.X < 0) pos.X = ((width >> 1) - ((int)(font.MeasureString(text).X * scale) >> 1));

            return pos;
        }

        /// <summary>
        /// Get the position of the text.
        /// </summary>
        /// <param name="font">The font used.</param>
        /// <param name="width">Game screen width.</param>
        /// <returns>The position to use.</returns>
        public Vector2 GetPosition(SpriteFont font, int width)
        {
            // Centres using the same horizontal scale that FontScale gives for this text's own
            // Width.
            return GetPosition(this.position, font, width, szText, FontScale(font, szText, this.width).X);
        }
    }

    /// <summary>
    /// Menu text content reader.
    /// </summary>
    public class MenuTextContentReader : ContentTypeReader<MenuText>
    {
        /// <summary>
        /// The read order must match the order the fields were written: text, position, then width.
        /// </summary>
        protected override MenuText Read(ContentReader input, MenuText existingInstance)
        {
            MenuText menuText = new MenuText();
            menuText.Text     = input.ReadString();
            menuText.Position = input.ReadVector2();
            menuText.Width    = input.ReadInt32();

            return menuText;
        }
    }
}
