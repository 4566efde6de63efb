/*
 * Moves Value toward Target at a speed that starts at StartSpeed, grows by Acceleration per second
 * and is capped at MaxSpeed, each of them multiplied by SpeedScale; call Tick each frame until
 * Active turns false.
 */
using System;
using Paris;

namespace CalteRia.System.Helper
{
    public class AcceleratingTween
    {
        float speed = 0.0f;

        public AcceleratingTween()
        {
            StartSpeed = 0.0f;
            MaxSpeed = 6.0f;
            Acceleration = 24.0f;
            SpeedScale = 1.0f;
        }

        public float Value { get; set; }

        public float Target { get; set; }

        public float StartSpeed { get; set; }
        
        public float MaxSpeed { get; set; }
        
        public float Acceleration { get; set; }

        public float SpeedScale { get; set; }

        public bool Active
        {
            get { return Value != Target; }
        }

        public void Stop()
        {
            speed = 0.0f;
            Target = Value;
        }

        public void Tick(float deltaTime)
        {
            if (Value != Target)
            {
                int target_dir = Math.Sign(Target - Value);

                if (speed == 0)
                    speed = StartSpeed * SpeedScale * target_dir;

                // With the defaults, Value 0, Target 1 and deltaTime 0.1, speed goes to 2.4, then
                // 4.8, then is clamped from 7.2 to 6. Value goes 0.24, 0.72, then 1.32, which
                // passes the target, so the check below snaps Value to 1 and resets speed.
                speed = ParisMath.Clamp(speed + Acceleration * SpeedScale * deltaTime * target_dir, -MaxSpeed * SpeedScale, MaxSpeed * SpeedScale);

                Value += speed * deltaTime;

                if (Math.Sign(Target - Value) != target_dir)
                {
                    Value = Target;
                    speed = 0.0f;
                }
            }
        }
    }
}
