using CalteRia;

namespace Paris.Game.Test
{
    /// <summary>
    /// Actor for testing the property scopes of the level data: one enum value stored per
    /// instance and one stored per class (see TestActorReadWriter).
    /// </summary>
    public class TestActor : Actor2d
    {
        public enum TestEnum
        {
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public TestEnum InstanceTestEnumVar { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public TestEnum ClassTestEnum { get; set; }
    }
}
