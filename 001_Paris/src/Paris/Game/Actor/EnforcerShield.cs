using System.IO;
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using Paris.Game.Damage;
using Paris.Game.Data;

namespace Paris.Game.Actor
{
    /// <summary>
    /// The energy shield that a Triceraton enforcer (TriceratonEnforcer, Zorax) raises in front of
    /// itself. It has its own hit points and its own animator, drawn from the owner's animation set
    /// and placed at the owner's position plus Offset. Its vulnerability boxes are appended after the
    /// owner's while it is up. A hit on it that takes its last hit point, or a shield breaker, breaks it.
    /// </summary>
    public class EnforcerShield
    {
        public const string ANIM_IDLE = "Shieldidle";
        public const string ANIM_HIT = "Shieldhit";
        public const string ANIM_BREAK = "Shieldbreak";

        private Character _owner;
        private int _maxHP;
        private int _hp;
        private Vector3 _offset;
        private bool _isBreaking;
        private AnimatedObject2d _shieldAnimator = new AnimatedObject2d();

        /// <summary>
        /// True from CreateShield until the break animation has played out.
        /// </summary>
        public bool ShieldActive { get; private set; }

        /// <summary>
        /// True once the shield has no hit points left; it may still be playing its break animation.
        /// </summary>
        public bool IsDead => _hp <= 0;

        public AnimatedObject2d ShieldAnimator => _shieldAnimator;

        public bool AnimationPaused
        {
            get => _shieldAnimator.Paused;
            set => _shieldAnimator.Paused = value;
        }

        public bool IsVisibleOnScreen
        {
            get => _shieldAnimator.IsVisibleOnScreen;
            set => _shieldAnimator.IsVisibleOnScreen = value;
        }

        public void Init()
        {
            ShieldActive = false;
            _isBreaking = false;
        }

        /// <summary>
        /// The shield uses the owner's animation set; hp is its hit points when created.
        /// </summary>
        public void Setup(Character owner, int hp, Vector3 offset)
        {
            _owner = owner;
            _maxHP = hp;
            _hp = 0;
            _offset = offset;

            _shieldAnimator.AnimationSetPath = owner.AnimationSet;
            _shieldAnimator.Init();
            _shieldAnimator.Stop();
        }

        public void Uninit()
        {
            _shieldAnimator.Uninit();
            _owner = null;
        }

        public void Reset()
        {
            ShieldActive = false;
            _isBreaking = false;
            _hp = 0;
            _shieldAnimator.AnimColor = Color.White;
            _shieldAnimator.Stop();
        }

        public void CreateShield()
        {
            _hp = _maxHP;
            _isBreaking = false;
            ShieldActive = true;
            _shieldAnimator.AnimColor = Color.White;
            PlayShieldAnimation(ANIM_IDLE);
        }

        /// <summary>
        /// Takes the shield's hit points at once. The shield stays active while its break
        /// animation plays, or goes down at once when there is none.
        /// </summary>
        public void DestroyShield()
        {
            _hp = 0;
            if (!ShieldActive)
                return;

            _shieldAnimator.AnimColor = Color.White;
            if (PlayShieldAnimation(ANIM_BREAK))
            {
                _isBreaking = true;
            }
            else
            {
                ShieldActive = false;
                _shieldAnimator.Stop();
            }
        }

        /// <summary>
        /// Applies a blocked attack to the shield. Returns true when this hit broke it.
        /// </summary>
        public bool HurtShield(DamageInfoEx attackInfo)
        {
            if (!ShieldActive || IsDead || attackInfo == null)
                return false;

            _hp -= (int)attackInfo.GetDamage(_owner);
            if (_hp <= 0)
            {
                DestroyShield();
                return true;
            }

            // The hit tints the shield until its hit animation is over.
            _shieldAnimator.AnimColor = GameSettings.Singleton.EnforcerShieldDamageTextureModulateColor;
            if (!PlayShieldAnimation(ANIM_HIT))
            {
                _shieldAnimator.AnimColor = Color.White;
            }
            return false;
        }

        public void Tick(float deltaTime)
        {
            if (!ShieldActive || _owner == null)
                return;

            UpdatePosition();
            _shieldAnimator.Tick(deltaTime);

            if (_shieldAnimator.Finished)
            {
                if (_isBreaking)
                {
                    _isBreaking = false;
                    ShieldActive = false;
                    _shieldAnimator.Stop();
                }
                else if (_shieldAnimator.CurrentAnimationName == ANIM_HIT)
                {
                    _shieldAnimator.AnimColor = Color.White;
                    PlayShieldAnimation(ANIM_IDLE);
                }
            }
        }

        public void Render(float priority)
        {
            if (ShieldActive)
            {
                _shieldAnimator.Render(priority);
            }
        }

        public int GetVulnerabilityBoxCount()
        {
            return ShieldActive ? _shieldAnimator.GetVulnerabilityBoxCount() : 0;
        }

        public Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            return _shieldAnimator.GetVulnerabilityBox(index, global);
        }

        public string GetVulnerabilityBoxName(int index)
        {
            return _shieldAnimator.GetVulnerabilityBoxName(index);
        }

        public void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(ShieldActive);
            packetWriter.Write(_hp);
        }

        /// <summary>
        /// Brings the shield to the state read: created, broken or hit.
        /// </summary>
        public void ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            bool active = packetReader.ReadBoolean();
            int hp = packetReader.ReadInt32();

            if (active && !ShieldActive)
            {
                CreateShield();
            }
            else if (!active && ShieldActive && !_isBreaking)
            {
                DestroyShield();
            }

            if (active)
            {
                _hp = hp;
            }
        }

        private void UpdatePosition()
        {
            Vector3 offset = _offset;
            offset.X *= _owner.HorizontalValue;
            _shieldAnimator.SetPosition(_owner.Position + offset);
            _shieldAnimator.HorizontalFlipped = _owner.HorizontalFlipped;
        }

        /// <summary>
        /// False when the owner's animation set has no such animation.
        /// </summary>
        private bool PlayShieldAnimation(string name)
        {
            int id;
            if (!_shieldAnimator.TryGetAnimationByName(name, out id))
                return false;

            UpdatePosition();
            _shieldAnimator.Play(name);
            _shieldAnimator.Replay(true);
            return true;
        }
    }
}
