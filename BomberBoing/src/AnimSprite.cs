using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Bomber_Boing
{
    /// <summary>
    /// Steps through frames of a sprite sheet laid out in columns by rows. Each sequence is a list
    /// of key frames; Update walks one frame per call toward the next key frame, and a -1 entry
    /// means jump straight to the following key frame without the frames in between.
    /// </summary>
    public class AnimSprite
    {
        // Codes
        public enum Codes
        {
            NextFrameNoIterpolation = -1
        }
        // Render information
        private Rectangle rectFrame;
        private int width;
        private int height;
        private int columns;
        private int rows;
        /// <summary>
        /// Size of one cell: [0] is width / columns, [1] is height / rows.
        /// </summary>
        private int[] drawSize;
        // Sequence information
        private int currentSequence;
        private int currentSequenceIndex;
        private int currentFrame;
        private int currentFrameOffset;
        private List<int[]> sequence;
        private bool bLoop;

        /// <summary>
        /// Constructor of an animated sprite
        /// </summary>
        /// <param name="width">Width of the sprite image</param>
        /// <param name="height">Height of the sprite image</param>
        /// <param name="columns">Number of columns of the animation</param>
        /// <param name="rows">Number of rows of the animation</param>
        /// <param name="seq">Animation sequences</param>
        public AnimSprite(int width, int height, int columns, int rows, List<int[]> seq)
        {
            this.width = width;
            this.height = height;
            this.columns = columns;
            this.rows = rows;
            sequence = new List<int[]>();
            sequence.AddRange(seq);
            currentSequence = 0;
            currentSequenceIndex = 0;
            // The constructor reads sequence 0 index 0, so seq must hold at least one non-empty
            // array.
            currentFrame = sequence[currentSequence][currentSequenceIndex];
            drawSize = new int[2];
            drawSize[0] = this.width / this.columns;
            drawSize[1] = this.height / this.rows;
        }

        //Sets and gets
        #region Sets and Gets
        /// <summary>
        /// Gets or sets the current sequence in the animated sprite
        /// </summary>
        public int CurrentSequence
        {
            get { return currentSequence; }
            set
            {
                // Negative values are made positive and large ones clamped to the last sequence;
                // selecting a sequence always restarts it at its first key frame.
                currentSequence = Math.Min(Math.Abs(value), sequence.Count - 1);
                currentSequenceIndex = 0;
                currentFrame = sequence[currentSequence][currentSequenceIndex];
            }
        }
        /// <summary>
        /// Gets or sets the relative index for the changing current sequence
        /// </summary>
        public int CurrentSequenceIndex
        {
            get { return currentSequenceIndex; }
            set
            {
                currentSequenceIndex = Math.Min(Math.Abs(value), sequence[currentSequence].Length - 1);
                currentFrame = sequence[currentSequence][currentSequenceIndex];
            }
        }
        /// <summary>
        /// Gets or sets the current offset in the animation
        /// </summary>
        public int CurrentFrameOffSet
        {
            get { return currentFrameOffset; }
            set { currentFrameOffset = value; }
        }
        /// <summary>
        /// Gets or sets the current frame of the animation
        /// </summary>
        public int CurrentFrame
        {
            get { return currentFrame; }
            set { currentFrame = value; }
        }
        /// <summary>
        /// Gets the current rendering frame
        /// </summary>
        public Rectangle Frame
        {
            get { return rectFrame; }
        }
        /// <summary>
        /// Animation sequence in this sprite
        /// </summary>
        public List<int[]> Sequence
        {
            get { return sequence; }
        }
        /// <summary>
        /// Gets if the sequence is finished
        /// </summary>
        public bool SequenceFinished
        {
            // True only for the Update call that wrapped the sequence back to its start; it is
            // reset to false on every other call.
            get { return bLoop; }
        }
        #endregion

        /// <summary>
        /// Gets the rendering rectangle, updates the animation and do it's specific action
        /// </summary>
        /// <returns>The rectangle will be used to draw</returns>
        public Rectangle Update()
        {
            int column, row;

            // The offset shifts the frame used for both the row and the column.
            row = (currentFrame + currentFrameOffset) / columns; // Integer division truncates the number ...
            if (row == 0)
            {
                column = currentFrame + currentFrameOffset;
            }
            else
            {
                // It selects the column ...
                column = (currentFrame + currentFrameOffset) % (row * columns);
            }
            row *= drawSize[1]; // and adapt to the real row
            column *= drawSize[0]; // and adapt to the real column
            rectFrame = new Rectangle(column, row, drawSize[0], drawSize[1]);
            // Next key frame index; wrapping past the end marks the loop as finished.
            int offset = currentSequenceIndex + 1;

            bLoop = false;
            if (offset >= sequence[currentSequence].Length)
            {
                offset = 0;
                bLoop = true;
            }
            // Moves one frame toward the next key frame, so sequences may run backwards as well as
            // forwards; a frame already on the key frame stays.
            if (currentFrame < sequence[currentSequence][offset])
            {
                currentFrame++;
            }
            else if (currentFrame > sequence[currentSequence][offset])
            {
                currentFrame--;
            }

            // A -1 key is skipped: the frame jumps to the value after it, wrapping to the start if
            // the -1 was last.
            if (sequence[currentSequence][offset] == (int)Codes.NextFrameNoIterpolation)
            {
                currentSequenceIndex = offset + 1;
                if (currentSequenceIndex >= sequence[currentSequence].Length)
                {
                    currentSequenceIndex = 0;
                    bLoop = true;
                }
                currentFrame = sequence[currentSequence][currentSequenceIndex];
            }
            // Reaching the key frame makes it the current one, so the next call aims at the key
            // after it.
            if (currentFrame == sequence[currentSequence][offset])
            {
                currentSequenceIndex = offset;
            }

            return rectFrame;
        }
    }
}
