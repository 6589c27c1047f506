/*
 * Carries a screen-level message: a MessageType plus an untyped payload that the receiver casts
 * according to the type.
 */
using System;

namespace Bomber_Boing
{
    public class Message
    {
        private MessageType msgType;
        /// <summary>
        /// The payload is protected so derived classes can set it directly. It is null when the
        /// message is built with the type-only constructor.
        /// </summary>
        protected Object data;

        public enum MessageType
        {
            LoadContent,
            PlayStage,
            PlayerVictory,
            StartScreen,
            MenuScreen,
            ReturnToMenuScreen,
            ScreenSizeScreen
        }

        public Message(MessageType type, Object data)
        {
            msgType = type;
            this.data = data;
        }

        /// <summary>
        /// A message whose type needs no data.
        /// </summary>
        public Message(MessageType type)
            : this(type, null)
        {
        }

        public MessageType Type
        {
            get
            {
                return msgType;
            }
            set
            {
                msgType = value;
            }
        }

        public Object Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
    }
}
