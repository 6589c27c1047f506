// Stand-in for the XNA 3.1 graphics members that MonoGame 3.8 lacks: indexed render targets,
// GetTexture(), the separate depth-stencil buffer, the creation parameters and MultiSampleType.
// Each member hands on to MonoGame, where render targets carry their own depth buffer.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// XNA 3.1 multisampling kinds; the game asks only for none.
    /// </summary>
    public enum MultiSampleType
    {
        None
    }

    /// <summary>
    /// A depth-stencil buffer description. MonoGame keeps the depth buffer inside each render
    /// target, so this only carries its format.
    /// </summary>
    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Format = format;
        }

        public DepthFormat Format { get; private set; }
    }

    /// <summary>
    /// The parameters the device was created with; the game reads only the adapter.
    /// </summary>
    public class GraphicsDeviceCreationParameters
    {
        public GraphicsDeviceCreationParameters(GraphicsAdapter adapter)
        {
            Adapter = adapter;
        }

        public GraphicsAdapter Adapter { get; private set; }
    }

    public static class XnaGraphicsExtensions
    {
        // The buffer last attached with the DepthStencilBuffer setter; null means the back buffer's.
        private static DepthStencilBuffer attachedDepthStencilBuffer;

        extension(GraphicsDevice graphicsDevice)
        {
            /// <summary>
            /// XNA 3.1 bound targets by index; MonoGame has one 2D target at a time.
            /// </summary>
            public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
            {
                graphicsDevice.SetRenderTarget(renderTarget);
            }

            public DepthStencilBuffer DepthStencilBuffer
            {
                get
                {
                    if (attachedDepthStencilBuffer != null)
                        return attachedDepthStencilBuffer;
                    PresentationParameters parameters = graphicsDevice.PresentationParameters;
                    return new DepthStencilBuffer(graphicsDevice, parameters.BackBufferWidth, parameters.BackBufferHeight, parameters.DepthStencilFormat, MultiSampleType.None, 0);
                }
                set
                {
                    attachedDepthStencilBuffer = value;
                }
            }

            public GraphicsDeviceCreationParameters CreationParameters
            {
                get { return new GraphicsDeviceCreationParameters(graphicsDevice.Adapter); }
            }
        }

        extension(RenderTarget2D renderTarget)
        {
            /// <summary>
            /// In MonoGame a render target is already the texture of what was drawn into it.
            /// </summary>
            public Texture2D GetTexture()
            {
                return renderTarget;
            }
        }
    }
}
