/*
 * Holds a font and three message strings; the array slots stay null until a caller fills them.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Bomber_Boing
{
    public class ScreenSizeScreenData
    {
        public SpriteFont font;
        public String[] msgs;

        public ScreenSizeScreenData()
	    {
            msgs = new String[3];
	    }
    }
}
