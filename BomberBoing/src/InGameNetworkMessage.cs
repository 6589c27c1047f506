using System;
using Microsoft.Xna.Framework;

namespace Bomber_Boing
{
    /// <summary>
    /// A game event with its payload, so a local game and a network game can handle the same events
    /// in the same way.
    /// </summary>
    public class InGameNetworkMessage
    {
        public enum MessageType
        {
            FireBomb, 	                        // Fired a bomb
            BombExplode, 	                    // Exploded a bomb
            FireMeteor, 	                    // Fired a meteor
            MeteorExplode, 	                    // Exploded a meteor
            SetExplosion, 	                    // Set the explosion in motion
            SetMeteor,  	                    // Set the meteor in motion
            DestroyFloor,  	                    // Destroy the floor with stones explosion
            BomberDead,  	                    // A bomber is dead
            PlayerWins,  	                    // A player wins
            FloorRemove,                        // Remove a line of floor
            RequestDraw,                        // Request to end the game as a draw
            RequestQuit                         // Request quit game
        }

        /// <summary>
        /// Type and Data are both settable, so one instance can be reused for another event.
        /// </summary>
        private MessageType msgType;
        private Object data;

        public InGameNetworkMessage(MessageType type, Object data)
        {
            msgType = type;
            this.data = data;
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

        // Used to create a virtual bomb. The virtual bomb is used with the purpose
        // of creating a bomb in a network game in an agnostic way. This way, the 
        // game doesn't have to care about it if it is a network game or not. It
        // will keep the same behaviour in both cases
        public class VirtualBomb
        {
            /// <summary>
            /// The position is copied when the bomb is created, so later moves by the bomber do not
            /// change it.
            /// </summary>
            private Vector2 position;
            private bool bLeft;
            private bool bDown;
            /// <summary>
            /// The ID is built from the stage ID plus one million times the bomber index, so bombs
            /// from different bombers get different IDs while a stage issues fewer than a million
            /// of them.
            /// </summary>
            public UInt32 ID;

            public VirtualBomb(Vector2 position, bool left, bool down, UInt32 ID)
            {
                this.position = position;
                this.bLeft = left;
                this.bDown = down;
                this.ID = ID;
            }

            public Vector2 Position
            {
                get
                {
                    return position;
                }
            }

            public bool IsLeft
            {
                get
                {
                    return bLeft;
                }
            }

            public bool IsDown
            {
                get
                {
                    return bDown;
                }
            }
        }

        // Used to create a virtual meteor. The virtual meteor is used with the purpose
        // of creating a meteor in a network game in an agnostic way. This way, the 
        // game doesn't have to care about it if it is a network game or not. It
        // will keep the same behaviour in both cases
        public class VirtualMeteor
        {
            private Vector2 position;
            /// <summary>
            /// The ID is public and writable, so it can be matched against the meteor it stands
            /// for.
            /// </summary>
            public UInt32 ID;

            public VirtualMeteor(Vector2 position, UInt32 ID)
            {
                this.position = position;
                this.ID = ID;
            }

            public Vector2 Position
            {
                get
                {
                    return position;
                }
            }
        }

        // Used to create a virtual explosion. The virtual explosion is used with the purpose
        // of creating an explosion in a network game in an agnostic way. This way, the 
        // game doesn't have to care about it if it is a network game or not. It
        // will keep the same behaviour in both cases
        public class VirtualExplosion
        {
            /// <summary>
            /// A collision coordinate carried along with the explosion; its meaning is set by
            /// whoever fills it in.
            /// </summary>
            private int coordCollide;
            private Vector2 position;
            public UInt32 ID;

            public VirtualExplosion(int coordCollide, Vector2 position, UInt32 ID)
            {
                this.coordCollide = coordCollide;
                this.position = position;
                this.ID = ID;
            }

            public int CoordCollide
            {
                get
                {
                    return coordCollide;
                }
            }

            public Vector2 Position
            {
                get
                {
                    return position;
                }
            }
        }
    }
}
