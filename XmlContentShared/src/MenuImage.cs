using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XmlContentShared
{
    /// <summary>
    /// Defines an image of the menu screen.
    /// This class is a custom XML Content Compiler example.
    /// </summary>
    public class MenuImage
    {
        #region FIELDS

        /// <summary>
        /// Holds the image name from the content. The drawable texture is kept separately in
        /// Texture.
        /// </summary>
        private string szImage;
        private Vector2 position;

        private Texture2D image;

        #endregion FIELDS


        #region PROPERTIES

        /// <summary>
        /// Image file.
        /// </summary>
        public string Image
        {
            get { return szImage;  }
            set { szImage = value; }
        }

        /// <summary>
        /// Image position.
        /// </summary>
        public Vector2 Position
        {
            get { return position;  }
            set { position = value; }
        }

        /// <summary>
        /// Loaded texture.
        /// </summary>
        [ContentSerializerIgnore]
        public Texture2D Texture
        {
            get { return image;  }
            set { image = value; }
        }

        #endregion PROPERTIES
    }

    /// <summary>
    /// Menu Image content reader.
    /// </summary>
    public class MenuImagecontentReader : ContentTypeReader<MenuImage>
    {
        /// <summary>
        /// Only the image name and position are read, in that order. The texture must be assigned
        /// after loading.
        /// </summary>
        protected override MenuImage Read(ContentReader input, MenuImage existingInstance)
        {
            MenuImage menuImage = new MenuImage();
            menuImage.Image = input.ReadString();
            menuImage.Position = input.ReadVector2();

            return menuImage;
        }
    }
}
