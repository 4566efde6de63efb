using CalteRia;

namespace Paris.Game.Triggers
{
    /// <summary>
    /// A named place where players arrive in a room. A RoomExit names the target scene and the
    /// entrance there; Stage collects the entrances of each scene by name.
    /// </summary>
    public class RoomEntrance : GameObject2d
    {
        public override string GetEditorTexture() => "Editor\\Objects\\Spawn";
    }
}
