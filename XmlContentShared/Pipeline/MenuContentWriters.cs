using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using XmlContentShared;

namespace XmlContentPipeline
{
    /// <summary>
    /// Writes a menu screen layout in the order its reader reads it: images, texts, then options.
    /// </summary>
    [ContentTypeWriter]
    public class MenuScreenLayoutContentWriter : ContentTypeWriter<MenuScreenLayout>
    {
        protected override void Write(ContentWriter output, MenuScreenLayout value)
        {
            output.WriteObject(value.Images);
            output.WriteObject(value.Texts);
            output.WriteObject(value.Options);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(MenuScreenLayoutContentReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes a menu image: the image name, then its position.
    /// </summary>
    [ContentTypeWriter]
    public class MenuImageContentWriter : ContentTypeWriter<MenuImage>
    {
        protected override void Write(ContentWriter output, MenuImage value)
        {
            output.Write(value.Image);
            output.Write(value.Position);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(MenuImagecontentReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes a menu text: text, position, then width.
    /// </summary>
    [ContentTypeWriter]
    public class MenuTextContentWriter : ContentTypeWriter<MenuText>
    {
        protected override void Write(ContentWriter output, MenuText value)
        {
            output.Write(value.Text);
            output.Write(value.Position);
            output.Write(value.Width);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(MenuTextContentReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes a game option: text, position, the action as an Int32, its description, then the values.
    /// </summary>
    [ContentTypeWriter]
    public class GameOptionContentWriter : ContentTypeWriter<GameOption>
    {
        protected override void Write(ContentWriter output, GameOption value)
        {
            output.Write(value.Text);
            output.Write(value.Position);
            output.Write((int)value.Action);
            output.Write(value.ActionDescription);
            output.WriteObject(value.Values);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(GameOptionContentReader).AssemblyQualifiedName;
        }
    }
}
