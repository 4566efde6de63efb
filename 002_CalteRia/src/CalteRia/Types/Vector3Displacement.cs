using CalteRia.Scene;
using Paris.System.Utilities;
using System;
using System.IO;
using Xna = Microsoft.Xna.Framework;

namespace CalteRia.Types
{
    /// <summary>
    /// Moves a 3D position with per-axis speeds that approach MaxSpeed at a fixed rate. Rates are
    /// kept as non-negative magnitudes, and the direction of each change comes from comparing speed
    /// with max speed.
    /// </summary>
    public class Vector3Displacement
    {
        private Xna.Vector3 _acceleration;

        /// <summary>
        /// Gets or sets a factor that modifies speed and acceleration.
        /// </summary>
        public float Factor { get; set; } = 1.0f;

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector3Displacement"/> class.
        /// </summary>
        public Vector3Displacement(GameObject2d owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector3Displacement"/> class.
        /// </summary>
        public Vector3Displacement()
        {
        }

        /// <summary>
        /// Gets the owner of this <see cref="Vector3Displacement"/>.
        /// </summary>
        public GameObject2d Owner { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="Xna.Vector3"/> position.
        /// </summary>
        public Xna.Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets whether to enable this <see cref="Vector3Displacement"/>.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the acceleration <see cref="Xna.Vector3"/>. 
        /// </summary>
        public Xna.Vector3 Acceleration
        {
            get
            {
                return _acceleration;
            }
            set
            {
                // Only magnitudes are accepted; UpdateSpeed takes the sign from whether speed is
                // below or above MaxSpeed.
                Assert.Throw(value.X >= 0 && value.Y >= 0 && value.Z >= 0, "Unsupported negative acceleration component.");

                _acceleration = value;
            }
        }

        /// <summary>
        /// Gets or sets the speed <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3 Speed { get; set; }

        /// <summary>
        /// Gets or sets the max speed <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3 MaxSpeed { get; set; }

        /// <summary>
        /// Gets or sets the override deceleration <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3? OverrideDeceleration { get; set; }

        /// <summary>
        /// Gets the local speed at the time of the last received packet <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3 LocalSpeedAtLastPacketReceived { get; set; }

        /// <summary>
        /// Gets the max speed at the time of the last received packet <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3 LocalMaxSpeedAtLastPacketReceived { get; set; }

        /// <summary>
        /// Gets the remote speed at the time of the last received packet <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3 RemoteSpeedAtLastPacketReceived { get; set; }

        /// <summary>
        /// Gets the max remote speed at the time of the last received packet <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3 RemoteMaxSpeedAtLastPacketReceived { get; set; }

        /// <summary>
        /// Gets the remote acceleration at the time of the last received packet <see cref="Xna.Vector3"/>.
        /// </summary>
        public Xna.Vector3 RemoteAccelerationAtLastPacketReceived { get; set; }

        /// <summary>
        /// Resets speed, acceleration, max speed, etc to zero.
        /// </summary>
        public void ResetSpeed()
        {
            // Zero passes the setter's non-negative check. Position and Enabled are left as they
            // are.
            Acceleration = Xna.Vector3.Zero;
            Speed = Xna.Vector3.Zero;
            MaxSpeed = Xna.Vector3.Zero;
            OverrideDeceleration = null;
            Factor = 1.0f;
        }

        /// <summary>
        /// Computes the time to reach a certain position from a certain position
        /// with a certain acceleration, deceleration, and maxspeed.
        /// </summary>
        public static float CalculateTimeToReachPosition(float currentPosition, float acceleration, float speed,
            float maxspeed, float endPosition)
        {
            // Steps at a fixed 1/60 s and uses the same rate for speeding up and slowing down, so
            // the result is always a whole number of steps. Example: going from 0 to 1 with
            // acceleration 0, speed 0 and max speed 60, the first step snaps speed to 60 and moves
            // 1, giving 1/60. A max speed pointing away from the target ends the loop after one
            // step.
            float position = currentPosition;
            float deltaTime = 1.0f / 60;
            float result = 0;
            bool predictUpwards = currentPosition < endPosition;

            while (true)
            {
                result += deltaTime;
                speed = UpdateSpeed(deltaTime, speed, acceleration, acceleration, maxspeed);
                position += (speed * deltaTime);

                if (predictUpwards)
                {
                    if (position >= endPosition || maxspeed < 0 || (maxspeed == 0 && speed == 0))
                    {
                        break;
                    }
                }
                else
                {
                    if (position <= endPosition || maxspeed > 0 || (maxspeed == 0 && speed == 0))
                    {
                        break;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Apply acceleration and speed to this <see cref="Vector3Displacement"/> and update position.
        /// </summary>
        public bool Tick(float deltaTime)
        {
            if (Enabled)
            {
                // Factor scales both rates here and the position step below; MaxSpeed is not
                // scaled. A Factor of 0 makes both rates zero, so UpdateSpeed snaps speed straight
                // to MaxSpeed while the position stays put.
                Xna.Vector3 actualAcceleration = Acceleration * Factor;
                // The override replaces only the slowing-down rate, and UpdateSpeed drops its
                // sign.
                Xna.Vector3 actualDeceleration = OverrideDeceleration ?? Acceleration;
                actualDeceleration *= Factor;

                Speed = new Xna.Vector3
                (
                    UpdateSpeed(deltaTime, Speed.X, actualAcceleration.X, actualDeceleration.X, MaxSpeed.X),
                    UpdateSpeed(deltaTime, Speed.Y, actualAcceleration.Y, actualDeceleration.Y, MaxSpeed.Y),
                    UpdateSpeed(deltaTime, Speed.Z, actualAcceleration.Z, actualDeceleration.Z, MaxSpeed.Z)
                );

                // True means the updated speed is non-zero; with a Factor of 0 the position is not
                // changed even then.
                if (Speed != Xna.Vector3.Zero)
                {
                    Position += (Speed * deltaTime * Factor);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes packet information with a <see cref="BinaryWriter"/>.
        /// </summary>
        public void WritePacket(BinaryWriter packetWriter)
        {
            // The field order is the wire format and must match ReadPacket: Enabled, then speed,
            // acceleration and max speed for X, the same three for Y, then a flag saying whether
            // the Z triple follows. Position is not sent.
            packetWriter.Write(Enabled);

            Assert.Throw(Acceleration.X >= 0 && Acceleration.Y >= 0 && Acceleration.Z >= 0, "Unsupported negative acceleration component.");

            packetWriter.Write(Speed.X);
            packetWriter.Write(Acceleration.X);
            packetWriter.Write(MaxSpeed.X);

            packetWriter.Write(Speed.Y);
            packetWriter.Write(Acceleration.Y);
            packetWriter.Write(MaxSpeed.Y);

            // Z is sent only in 3D scenes; the reader leaves missing Z values at zero.
            if (Scene2d.Active.Is3D)
            {
                packetWriter.Write(true);
                packetWriter.Write(Speed.Z);
                packetWriter.Write(Acceleration.Z);
                packetWriter.Write(MaxSpeed.Z);
            }
            else
            {
                packetWriter.Write(false);
            }
        }

        /// <summary>
        /// Reads packet information with a <see cref="BinaryReader"/>.
        /// </summary>
        public void ReadPacket(BinaryReader packetReader)
        {
            Enabled = packetReader.ReadBoolean();
            Xna.Vector3 remoteSpeed = Xna.Vector3.Zero;
            Xna.Vector3 remoteAcceleration = Xna.Vector3.Zero;
            Xna.Vector3 remoteMaxSpeed = Xna.Vector3.Zero;

            remoteSpeed.X = packetReader.ReadSingle();
            remoteAcceleration.X = packetReader.ReadSingle();
            remoteMaxSpeed.X = packetReader.ReadSingle();

            remoteSpeed.Y = packetReader.ReadSingle();
            remoteAcceleration.Y = packetReader.ReadSingle();
            remoteMaxSpeed.Y = packetReader.ReadSingle();

            // The writer sets this when the Z triple follows.
            bool isInit = packetReader.ReadBoolean();

            if (isInit)
            {
                remoteSpeed.Z = packetReader.ReadSingle();
                remoteAcceleration.Z = packetReader.ReadSingle();
                remoteMaxSpeed.Z = packetReader.ReadSingle();
            }

            // Every field is read before this check so the stream stays aligned even when
            // replicated speed is ignored. An instance with no owner always applies the packet.
            if (Owner == null || !Owner.IgnoreReplicatedSpeed)
            {
                // The local values are captured here before the remote ones overwrite them below.
                LocalSpeedAtLastPacketReceived = Speed;
                LocalMaxSpeedAtLastPacketReceived = MaxSpeed;
                RemoteSpeedAtLastPacketReceived = remoteSpeed;
                RemoteMaxSpeedAtLastPacketReceived = remoteMaxSpeed;

                Assert.Throw(remoteAcceleration.X >= 0 && remoteAcceleration.Y >= 0 && remoteAcceleration.Z >= 0,
                    "Unsupported negative acceleration component");

                // Each axis is signed the way UpdateSpeed would move the remote speed: positive
                // while below its max, negative otherwise. Example: speed 5, max 10, rate 3 gives
                // +3; speed 10, max 10 gives -3.
                RemoteAccelerationAtLastPacketReceived = new Xna.Vector3(
                    remoteSpeed.X < remoteMaxSpeed.X ? remoteAcceleration.X : -remoteAcceleration.X,
                    remoteSpeed.Y < remoteMaxSpeed.Y ? remoteAcceleration.Y : -remoteAcceleration.Y,
                    remoteSpeed.Z < remoteMaxSpeed.Z ? remoteAcceleration.Z : -remoteAcceleration.Z);

                Speed = remoteSpeed;
                Acceleration = remoteAcceleration;
                MaxSpeed = remoteMaxSpeed;
            }
        }

        /// <summary>
        /// Moves speed one step toward maxSpeed and clamps it so it never overshoots. The
        /// deceleration rate is used while |speed| exceeds |maxSpeed|. Example: speed 12, max 10,
        /// deceleration 120, dt 1/60 gives 12 - 2 = 10. At maxSpeed the step is clamped straight
        /// back, so speed stays there. A zero rate snaps speed straight to maxSpeed.
        /// </summary>
        private static float UpdateSpeed(float deltaTime, float speed, float acceleration, float deceleration, float maxSpeed)
        {
            bool decelerate = Math.Abs(speed) > Math.Abs(maxSpeed);
            float change = speed < maxSpeed ? Math.Abs(decelerate ? deceleration : acceleration) : -Math.Abs(decelerate ? deceleration : acceleration);
            if (change != 0)
            {
                speed += change * deltaTime;
                if ((change > 0 && speed > maxSpeed) || (change < 0 && speed < maxSpeed))
                {
                    speed = maxSpeed;
                }
            }
            else
            {
                speed = maxSpeed;
            }

            return speed;
        }

        public void LogDump()
        {
        }
    }
}
