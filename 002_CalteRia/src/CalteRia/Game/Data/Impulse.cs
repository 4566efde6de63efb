/*
 * Holds a speed and a deceleration. The copy constructor duplicates both values, and IsEmpty
 * reports whether both are exactly zero.
 */
namespace CalteRia.Game.Data
{
    [global::System.Serializable]
    [ParisSerializable]
    public class Impulse
    {
        public float Speed { get; set; } = 0.0f;
        public float Deceleration { get; set; } = 0.0f;
        
        public Impulse() { }
        public Impulse(float speed, float deceleration)
        {
            this.Speed = speed;
            this.Deceleration = deceleration;
        }

        public Impulse(Impulse other)
        {
            this.Speed = other.Speed;
            this.Deceleration = other.Deceleration;
        }
        
        /// <summary>
        /// Hidden from property browsers and skipped by XML serialization, because it is computed
        /// from the other two properties.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                return Speed == 0.0f && Deceleration == 0.0f;
            }
        }
    }
}
