/*
 * Animates a texture centred on a point. After a delay of frames it ramps scale and alpha linearly
 * over a set number of frames, then snaps to the targets and plays the optional sound cue once. It
 * then counts down a hold period before flagging itself finished. Update should run once per
 * frame, and Draw renders whatever scale and alpha Update last left.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Bomber_Boing
{
    public class FaddingPoster
    {
        private Vector2 position;

        private float scale;
        private float alpha;

        private float scaleTo;
        private float scaleIncrement;
        private float alphaIncrement;
        private int alphaTo;

        private int numFramesToBegin;
        private int numFramesAppear;
        private int numFramesHold;
        private int iterationCount;

        private bool bFinish;
        private bool bSoundPlayed;

        private Texture2D  sprite;
        private Cue sound;

        public FaddingPoster(Vector2 position, float scaleFrom, float scaleTo, int alphaFrom, int alphaTo, 
                                 int numFramesToBegin, int numFramesAppear, int numFramesHold, Texture2D sprite, Cue sound = null)
        {
            this.position = position;
            this.scale = scaleFrom;
            this.scaleTo = scaleTo;
            this.alpha = alphaFrom;
            this.alphaTo = alphaTo;
            this.numFramesToBegin = numFramesToBegin;
            this.numFramesAppear = numFramesAppear;
            this.numFramesHold = numFramesHold;

            this.sprite = sprite;
            this.sound = sound;

            // The alpha step is computed in float, so integer alphas don't truncate; e.g. 0 to 255
            // over 10 frames gives 25.5 per frame. With numFramesAppear of zero the steps become
            // infinite or NaN, but the ramp branch is then never taken and the values snap
            // straight to the targets.
            this.scaleIncrement = (scaleTo - scaleFrom) / numFramesAppear;
            this.alphaIncrement = (alphaTo - alphaFrom) / (float)numFramesAppear;

        }

        public bool IsFInished
        {
            get
            {
                return bFinish;
            }
        }

        public Texture2D Sprite
        {
            get
            {
                return sprite;
            }
        }

        // Update the game
        public void Update()
        {
            // This is a post-decrement, so a delay of 3 returns on three calls and the fourth call
            // proceeds; after that the counter keeps dropping below zero.
            if (numFramesToBegin-- > 0) return;

            if (iterationCount < numFramesAppear)
            {
                alpha += alphaIncrement;
                scale += scaleIncrement;
                iterationCount++;
            }
            else
            {
                if (!bSoundPlayed && sound != null)
                {
                    bSoundPlayed = true;
                    sound.Play();
                }

                alpha = alphaTo;
                scale = scaleTo;

                // A hold of 3 finishes on the third frame after the ramp (3→2, 2→1, 1→0). A hold
                // of 0 or 1 finishes on the first such frame.
                if (numFramesHold > 0) numFramesHold--;

                // When this value is over, the image finishes
                if (numFramesHold < 1)
                {
                    bFinish = true;
                }
            }

            
        }

        // Draw the Sprite
        public void Draw(SpriteBatch spriteBatch)
        {
            // Alpha is cast to a byte. The origin is half the texture size, so position marks the
            // centre and scaling grows about it.
            spriteBatch.Draw(sprite, position, null, Color.FromNonPremultiplied(255, 255, 255, (byte)alpha), 0, new Vector2(sprite.Width >> 1,
                                                           sprite.Height >> 1),
                                                            scale, SpriteEffects.None, 0);
        }
    }
}
