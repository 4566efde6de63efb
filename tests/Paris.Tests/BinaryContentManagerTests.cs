using System.IO;
using CalteRia;
using CalteRia.Context;
using CalteRia.Game.Data;
using ParisSerializer;
using Xunit;

namespace Paris.Tests
{
    public class BinaryContentManagerTests
    {
        [Fact]
        public void ImpulseSavedThroughContentManagerLoadsBackWithSameValues()
        {
            // BinaryContentManager's constructor reads ContextManager.Singleton.EditorMode.
            if (ContextManager.Singleton == null)
                new ContextManager((global::System.IServiceProvider)null);

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, global::System.Text.Encoding.UTF8, true))
                BinaryContentManager.Singleton.Save(writer, new Impulse(480, 720), typeof(ImpulseReadWriter));

            stream.Position = 0;
            var loaded = (Impulse)BinaryContentManager.Singleton.Load(stream);

            Assert.Equal(480f, loaded.Speed);
            Assert.Equal(720f, loaded.Deceleration);
        }
    }
}
