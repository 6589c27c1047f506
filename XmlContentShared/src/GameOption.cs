using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XmlContentShared
{
    /// <summary>
    /// Defines a game option for the menu screen layout.
    /// This class is a custom XML Content Compiler example.
    /// </summary>
    public class GameOption
    {
        #region FIELDS

        private string szText;

        private Vector2 position;

        private OptionActions action;

        private string actionDescription;

        private List<string> values;

        private int valueSelected;

        #endregion FIELDS

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GameOption()
        {
            // Starts empty, so an option without values shows only its text and ValueSelected
            // stays at 0.
            values = new List<string>();
        }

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
        /// Option item position.
        /// </summary>
        public Vector2 Position
        {
            get { return position;  }
            set { position = value; }
        }

        /// <summary>
        /// Action to be performed when pressed.
        /// </summary>
        public OptionActions Action
        {
            get { return action;  }
            set { action = value; }
        }

        /// <summary>
        /// Action description.
        /// </summary>
        public string ActionDescription
        {
            get { return actionDescription;  }
            set { actionDescription = value; }
        }

        /// <summary>
        /// Option values.
        /// </summary>
        public List<string> Values
        {
            get { return values;  }
            set { values = value; }
        }

        /// <summary>
        /// Set the current value.
        /// </summary>
        [ContentSerializerIgnore]
        public int ValueSelected
        {
            get
            {
                return valueSelected;
            }
            // Wraps around like OptionSelected. Math.Max keeps the result at 0 when there are no
            // values, so -1 never becomes an index.
            set
            {
                valueSelected = value;
                if (valueSelected >= values.Count) valueSelected = 0;
                else if (valueSelected < 0) valueSelected = Math.Max(0, values.Count - 1);
            }
        }

        #endregion PROPERTIES


        /// <summary>
        /// Get the option text.
        /// </summary>
        /// <returns>The option text.</returns>
        public string GetText()
        {
            string szReturn = szText;
            // With no values, only the bare text is returned. This avoids indexing an empty list.
            if (Values.Count > 0)
            {
                // The selected value is appended after three spaces in angle brackets. Example:
                // "Sound" with "On" selected becomes "Sound   <On>".
                szReturn += "   <" + values[valueSelected] + ">";
            }

            return szReturn;
        }

        /// <summary>
        /// Get the position of the text centered if position is horizontal aligned.
        /// </summary>
        /// <param name="font">The font used.</param>
        /// <param name="width">Game screen width.</param>
        /// <returns>The position to use.</returns>
        public Vector2 GetPosition(SpriteFont font, int width)
        {
            // A negative X means centre horizontally. Unlike MenuText, no scale is applied, so the
            // full measured width of GetText is used, including the value suffix.
            Vector2 pos = position;

            // Check for position fit
            if (pos.X < 0) pos.X = ((width >> 1) - ((int)font.MeasureString(GetText()).X >> 1));

            return pos;
        }

        /// <summary>
        /// Options action.
        /// </summary>
        public enum OptionActions
        {
            /// <summary>
            /// The reader casts a stored Int32 to this enum, so inserting or reordering members
            /// changes how existing compiled content is understood.
            /// </summary>
            None, GoToMenuScreenLayout, GoToPlayScreen, GoToScreenSizeScreen, Exit, ChangeStorageDevice, BuyGame, SignIn, GoToNetworkScreen, Toggle_Setting, Navigate_Between_Options
        };
    }

    /// <summary>
    /// GameOption content reader.
    /// </summary>
    public class GameOptionContentReader : ContentTypeReader<GameOption>
    {
        protected override GameOption Read(ContentReader input, GameOption existingInstance)
        {
            GameOption gameOption = new GameOption();
            gameOption.Text             = input.ReadString();
            gameOption.Position         = input.ReadVector2();
            // The integer is cast without a range check. A stored number outside the declared
            // members still becomes an OptionActions value.
            gameOption.Action           = (GameOption.OptionActions) input.ReadInt32();
            gameOption.ActionDescription   = input.ReadString();

            // Read Values
            gameOption.Values.AddRange(input.ReadObject<List<string>>());

            return gameOption;
        }
    }
}
