using System.ComponentModel;
using CalteRia;
using CalteRia.System.Attributes;

namespace Paris.Game.Triggers
{
    /// <summary>
    /// Camera block placed in survival levels. Besides the plain block's behaviour it carries the
    /// factor that characters bouncing off the camera walls multiply their speed by while this
    /// block holds the camera (Character.BounceOffCameraBounds).
    /// </summary>
    [DirectInstanceAttribute]
    public class SurvivalCameraBlockTrigger : CameraBlockTrigger
    {
        /// <summary>
        /// Scale applied to a character's horizontal speed and max speed when it bounces off the
        /// camera bounds. 1 keeps the plain bounce.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance - Survival"), DescriptionAttribute("Speed factor for characters bouncing off the camera bounds")]
        public float CameraBounceFactor { get; set; } = 1f;
    }
}
