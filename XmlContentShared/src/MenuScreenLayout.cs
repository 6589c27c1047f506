using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XmlContentShared
{
    /// <summary>
    /// Defines a menu screen layout.
    /// This class is a custom XML Content Compiler example.
    /// </summary>
    public class MenuScreenLayout
    {

        #region FIELDS

        private List<MenuImage> menuImages;
        private List<MenuText> menuTexts;
        private List<GameOption> menuOptions;

        // Current option selected.
        private int optionSelected;

        #endregion FIELDS

        /// <summary>
        /// Every list starts empty, so the readers can append to them and callers never meet a null
        /// list.
        /// </summary>
        public MenuScreenLayout()
        {
            menuImages = new List<MenuImage>();
            menuTexts = new List<MenuText>();
            menuOptions = new List<GameOption>();

            // Starts on the first option, which is also where wrap-around leads when moving past
            // the last one.
            optionSelected = 0;
        }

        #region PROPERTIES

        /// <summary>
        /// Menu images.
        /// </summary>
        public List<MenuImage> Images
        {
            get { return menuImages;  }
            set { menuImages = value; }
        }

        /// <summary>
        /// Menu fixed texts.
        /// </summary>
        public List<MenuText> Texts
        {
            get { return menuTexts;  }
            set { menuTexts = value; }
        }

        /// <summary>
        /// Game options.
        /// </summary>
        public List<GameOption> Options
        {
            get { return menuOptions;  }
            set { menuOptions = value; }
        }

        /// <summary>
        /// Set the current option selected.
        /// </summary>
        [ContentSerializerIgnore]
        public int OptionSelected
        {
            get 
            {
                return optionSelected;
            }
            // Wraps instead of clamping, so stepping past either end moves to the other end. With
            // 3 options, 3 becomes 0 and -1 becomes 2. With no options, any value ends up as 0,
            // and so does -1.
            set
            {
                optionSelected = value;
                if (optionSelected >= menuOptions.Count) optionSelected = 0;
                else if (optionSelected < 0) optionSelected = Math.Max(0, menuOptions.Count - 1);
            }
        }

        #endregion PROPERTIES

        /// <summary>
        /// Menu inputs, one bit each, so several can be held in one mask.
        /// </summary>
        public enum Action : uint
        {
            Up = 1,
            Down = 2,
            Left = 4,
            Right = 8,
            Accept = 16,
            Back = 32
        }
    }


    /// <summary>
    /// Menu screen layout content reader.
    /// </summary>
    public class MenuScreenLayoutContentReader : ContentTypeReader<MenuScreenLayout>
    {
        /// <summary>
        /// Fields are read in the same order as they were written into the compiled content:
        /// images, then texts, then options. Reordering these calls would misread the stream.
        /// </summary>
        protected override MenuScreenLayout Read(ContentReader input, MenuScreenLayout existingInstance)
        {
            // Read images
            MenuScreenLayout menuScreenLayout = new MenuScreenLayout();
            // AddRange copies the loaded items into the list built by the constructor, so the
            // Images property keeps its own list.
            menuScreenLayout.Images.AddRange(input.ReadObject<List<MenuImage>>());

            // Read texts
            menuScreenLayout.Texts.AddRange(input.ReadObject<List<MenuText>>());

            // Read options
            menuScreenLayout.Options.AddRange(input.ReadObject<List<GameOption>>());

            return menuScreenLayout;
        }
    }
}
