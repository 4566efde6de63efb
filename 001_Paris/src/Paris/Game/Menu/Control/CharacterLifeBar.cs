/*
 * Drives one HUD life bar of a character selection panel, showing either the player's own HP or
 * the active mutation's HP depending on BarType. UpdateLifeBar reads HP through the owner's
 * PlayerInfo, sizes the bar, swaps between the normal and low-HP gauge controls and starts a fade
 * transition when the bar appears or changes primary status. Tick then advances that transition
 * every frame, pulses the panel frame and name colors at low HP, and applies the position offset
 * and tint. SetupLifeBarSize sets the width scale from power-level upgrades, and Setup must run
 * first because every other method uses the gauges it stores.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Menu.Control;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.Game.System.Progression;

namespace Paris.Game.Menu.Control;

public class CharacterLifeBar
{
    private const float MUTATION_BAR_OFFSET_Y = 3f;
    private const float TRANSITION_IN_DURATION = 0.3f;
    private const float TRANSITION_OUT_DURATION = 0.3f;
    /// <summary>
    /// Grey tint given to the bar that is not primary once no transition is running.
    /// </summary>
    private static readonly Color INACTIVE_TINT_COLOR = new(112, 112, 112);

    public enum LifeBarType
    {
        Player,
        Mutation
    }

    private CharacterSelectionPanel _owner;
    private GroupControl _panel;
    private AnimatedGaugeBar _lifeBar;
    private AnimatedGaugeBar _lifeBarLow;
    public GamePlayerInfo PlayerInfo => _owner.PlayerInfo;
    public LifeBarType BarType { get; set; }
    public bool Visible { get; set; }
    private bool _lifeBarVisible;
    /// <summary>
    /// Accumulates only while the low-HP gauge is shown; resetting it to 0 restarts the pulse at
    /// sin(0).
    /// </summary>
    private float _lowHPPulseTimer = 0;
    /// <summary>
    /// Width in pixels that matches _trueMaxHP; narrower bars are this scaled by current over true
    /// max HP.
    /// </summary>
    private float _lifeBarMaxSize;

    // Transition state
    private bool _transitionActive;
    private bool _transitionOpening;
    private float _transitionTimer;
    /// <summary>
    /// Previous visibility and primary state, kept by UpdateLifeBar so it can detect when either
    /// changes.
    /// </summary>
    private bool _wasVisible;
    private bool _wasPrimary;

    public void Setup(CharacterSelectionPanel owner, GroupControl panel, AnimatedGaugeBar lifeBar, AnimatedGaugeBar lifeBarLow)
    {
        _owner = owner;
        _panel = panel;
        _lifeBarMaxSize = 62;
        _lifeBar = lifeBar;
        _lifeBarLow = lifeBarLow;
        // Both gauges stay hidden until UpdateLifeBar decides which one to show.
        _lifeBar.Visible = false;
        _lifeBarLow.Visible = false;
    }

    /// <summary>
    /// Clearing _wasVisible makes the next UpdateLifeBar that shows the bar start an opening
    /// transition again.
    /// </summary>
    public void Reset()
    {
        _lowHPPulseTimer = 0;
        _wasVisible = false;
        _transitionActive = false;
        _transitionOpening = false;
        _transitionTimer = 0;
    }

    public void Tick(
        float deltaTime, 
        AnimatedObjectControl characterPanel, 
        MenuTextControl characterName)
    {
        // Without player info nothing is touched, not even the pulse colors.
        if (PlayerInfo == null)
        {
            return;
        }

        bool isPrimary = IsPrimaryHealthBar();

        // Valeur de transition (0 = invisible, 1 = pleine visibilité)
        float transitionAlpha = 1f;
        // Alpha ramps 0 to 1 over 0.3 s when opening and 1 to 0 when closing; a timer of 0.15
        // gives 0.5 or 0.5. Once the duration is passed the flag clears and alpha returns to 1 in
        // that frame.
        if (_transitionActive)
        {
            _transitionTimer += deltaTime;
            if (_transitionOpening && _transitionTimer < TRANSITION_IN_DURATION)
            {
                transitionAlpha = ParisMath.Clamp(_transitionTimer / TRANSITION_IN_DURATION, 0f, 1f);
            }
            else if (!_transitionOpening && _transitionTimer < TRANSITION_OUT_DURATION)
            {
                transitionAlpha = 1f - ParisMath.Clamp(_transitionTimer / TRANSITION_OUT_DURATION, 0f, 1f);
            }
            else
            {
                _transitionActive = false;
            }
        }

        // The property pattern also guards against a null low-HP gauge.
        if (Visible && _lifeBarLow is { Visible: true })
        {
            _lowHPPulseTimer += deltaTime;
            if (isPrimary)
            {
                // The sine is quantized into levels: with a step count of 8, sin = 0.6 gives
                // round(2.4) = 2, divided by 4 is 0.5, which is then scaled by the intensity,
                // offset by the base alpha and clamped to 0..1.
                float pulseOpacity = ParisMath.Clamp(
                        (MathF.Round((float)Math.Sin(
                                 _lowHPPulseTimer * GameSettings.Singleton.PlayerHUDLowHPPulseSpeed) *
                             GameSettings.Singleton.PlayerHUDLowHPPulseOpacityStepCount / 2))
                        / (GameSettings.Singleton.PlayerHUDLowHPPulseOpacityStepCount / 2)
                        * GameSettings.Singleton.PlayerHUDLowHPPulseFrameAlphaIntensity
                        + GameSettings.Singleton.PlayerHUDLowHPPulseFrameBaseAlpha, 0f, 1f);

                // The opacity becomes a 0..255 blend amount between the configured start and end
                // frame colors.
                if (characterPanel != null)
                    characterPanel.Animator.AnimColor = ColorHelper.AlphaBlendPreserve(
                    GameSettings.Singleton.PlayerHUDLowHPPulseFrameColorEnd,
                    GameSettings.Singleton.PlayerHUDLowHPPulseFrameColorStart,
                    (int)MathF.Round(pulseOpacity * 255));

                if (characterName != null)
                    characterName.TextColor = ColorHelper.AlphaBlendPreserve(
                    GameSettings.Singleton.PlayerHUDLowHPPulseFrameColorEnd,
                    GameSettings.Singleton.PlayerHUDLowHPPulseFrameColorStart,
                    (int)MathF.Round(pulseOpacity * 255));
            }
        }
        else
        {
            // Only the primary bar writes the panel and name colors, both here and in the pulse
            // above.
            _lowHPPulseTimer = 0;
            if (isPrimary)
            {
                if(characterPanel != null)
                    characterPanel.Animator.AnimColor = Color.White;
                if(characterName != null)
                    characterName.TextColor = Color.White;
            }
        }

        // Position et teinte
        if (Visible)
        {
            // Position du life bar
            if (BarType == LifeBarType.Mutation)
            {
                // Easing applied to position
                float eased = transitionAlpha * transitionAlpha * transitionAlpha; // cubic easing
                // Position is the panel's current position plus the bar's original offset from the
                // panel, plus a downward offset of up to 3 px eased cubically; alpha 0.5 gives
                // 0.125 × 3 = 0.375 px. The low-HP gauge uses the same offset so both overlap.
                _lifeBar.Position2D = _panel.Position.ToVector2() 
                                    + (_lifeBar.InitialPosition.ToVector2() - _panel.InitialPosition.ToVector2())
                                    + eased * MUTATION_BAR_OFFSET_Y * Vector2.UnitY;
                _lifeBarLow.Position2D = _panel.Position.ToVector2()
                                         + (_lifeBar.InitialPosition.ToVector2() - _panel.InitialPosition.ToVector2())
                                         + eased * MUTATION_BAR_OFFSET_Y * Vector2.UnitY;
            }

            // Teinte
            float tintAlpha = (transitionAlpha < 1f) ? transitionAlpha : (isPrimary ? 1f : 0f);
            // During a transition the tint follows alpha; afterwards it is white for the primary
            // bar and grey for the other.
            var tintColor = ParisMath.Lerp(INACTIVE_TINT_COLOR, Color.White, tintAlpha);
            _lifeBar.ForcedTintColor = tintColor;
            _lifeBarLow.ForcedTintColor = tintColor;
        }
        else
        {
            // A hidden bar has its forced tint reset to white.
            _lifeBar.ForcedTintColor = Color.White;
            _lifeBarLow.ForcedTintColor = Color.White;
        }
    }

    /// <summary>
    /// Base HP before upgrades; both values are recomputed by SetupLifeBarSize.
    /// </summary>
    private float _currentMaxHP = 16;
    private float _trueMaxHP = 16;

    public void SetupLifeBarSize()
    {
        _currentMaxHP = 16;
        _trueMaxHP = 16;

        var info = PlayerInfo;
        if (info == null)
        {
            return;
        }
        
        // Unlocked levels count only when GameMode is Story. Otherwise the current size stays at the
        // base 16 while the true maximum still sums every upgrade.
        int powerLevel = GameInfo.Singleton.GameMode == GameMode.Story ? info.PowerLevel : 0;
        // Walks power levels from 1 until GetPowerLevel returns null; because of the
        // post-increment, level - 1 is the level just fetched. With power level 2 and ExtraHP of 4
        // at levels 1 and 3, current becomes 20 and true 24.
        for (int level = 1;;)
        {
            var upgradeInfo = PowerLevelList.Singleton.GetPowerLevel(level++);
            if (upgradeInfo == null)
            {
                break;
            }

            if (upgradeInfo.Type == PowerLevelUnlockType.ExtraHP)
            {
                if (level - 1 <= powerLevel)
                {
                    _currentMaxHP += upgradeInfo.Amount;
                }

                _trueMaxHP += upgradeInfo.Amount;
            }
        }

        // For 20 of 24 HP: 62 × 20 / 24 = 51.67, truncated to 51.
        int barWidth = (int)(_lifeBarMaxSize * (_currentMaxHP / _trueMaxHP));

        // Life bar width must be 8 + a multiple of 3
        _lifeBar.Width = barWidth;
        // Snaps down to 8 plus a multiple of 3: (51 - 8) % 3 = 1, so 51 becomes 50, while 62 stays
        // 62.
        _lifeBar.Width -= (_lifeBar.Width - 8) % 3;
        _lifeBarLow.Width = _lifeBar.Width;
    }

    public void StopAnimation()
    {
        _lifeBar.StopAnimation();
        _lifeBarLow.StopAnimation();
    }

    private bool IsPrimaryHealthBar()
    {
        var info = PlayerInfo;
        if (info != null)
        {
            switch (BarType)
            {
                case LifeBarType.Player:
                    // ActiveMutationIndex 255 is treated as no active mutation.
                    return info.ActiveMutationIndex == 255;
                case LifeBarType.Mutation:
                    return (info.ActiveMutationIndex != 255);
            }
        }

        return false;
    }

    /// <summary>
    /// Fails with zeros when there is no player info, or for a mutation bar while no mutation is
    /// active.
    /// </summary>
    private bool GetHPInfo(out int hp, out int maxHP)
    {
        GamePlayerInfo info = PlayerInfo;
        if (info != null)
        {
            switch (BarType)
            {
                case LifeBarType.Player:
                    hp = PlayerInfo.HP;
                    maxHP = PlayerInfo.MaxHP;
                    return true;
                
                case LifeBarType.Mutation:
                    if (info.ActiveMutationIndex != 255)
                    {
                        hp = info.MutationHP;
                        maxHP = info.MutationMaxHP;
                        return true;
                    }
                    break;
            }
        }

        hp = maxHP = 0;
        return false;
    }

    public void UpdateLifeBar(bool updateVisibility, bool updateSize)
    {
        var isPrimary = IsPrimaryHealthBar();
        // The player bar is always shown, the mutation bar only while it is primary.
        var show = isPrimary || BarType == LifeBarType.Player;

        if (updateVisibility)
        {
            Visible = show;
        }

        // GetHPInfo runs only when the bar should be visible; otherwise both gauges are hidden.
        if (!Visible || !show || !GetHPInfo(out var currentStatValue, out var currentMaxStatValue))
        {
            _lifeBar.Visible = false;
            _lifeBarLow.Visible = false;
        }
        else
        {
            // Resizes when asked or when the max HP changed, scaling against the _trueMaxHP from
            // SetupLifeBarSize; _currentMaxHP now holds the live max HP rather than the upgrade
            // sum.
            if (updateSize || _currentMaxHP != currentMaxStatValue)
            {
                _currentMaxHP = currentMaxStatValue;
                _lifeBar.Width = (int)(_lifeBarMaxSize * (_currentMaxHP / _trueMaxHP));

                // Life bar width must be 8 + a multiple of 3
                _lifeBar.Width -= (_lifeBar.Width - 8) % 3;
                _lifeBarLow.Width = _lifeBar.Width;
            }

            // Low health?
            float hpRatio = (float)currentStatValue / Math.Max(currentMaxStatValue, 1);
            // Math.Max keeps a zero max HP from dividing by zero; at or under the configured ratio
            // the low-HP gauge replaces the normal one.
            if (hpRatio <= GameSettings.Singleton.PlayerHealthBlinkHPRatio)
            {
                _lifeBarLow.Visible = true;
                // At exactly zero HP both end caps are switched off; null leaves the gauge's own
                // choice.
                _lifeBarLow.OverrideBarLeftEnabled = hpRatio == 0 ? false : null;
                _lifeBarLow.OverrideBarRightEnabled = hpRatio == 0 ? false : null;
                _lifeBar.Visible = false;
            }
            else
            {
                _lifeBar.Visible = true;
                _lifeBarLow.Visible = false;
            }

            // And finally, update ratio.
            _lifeBar.SetRatio(hpRatio, 0, AnimatedGaugeBar.AnimationMethod.Cubic);
            // Both gauges get the ratio even when hidden, so swapping them shows the same fill.
            _lifeBarLow.SetRatio(hpRatio, 0, AnimatedGaugeBar.AnimationMethod.Cubic);
        }

        // A transition starts when the bar appears, or when it stays visible but its primary
        // status flips; it opens only when the bar ends up visible and primary, otherwise it
        // closes.
        if ((!_wasVisible && Visible) || (_wasVisible && _wasPrimary != isPrimary))
        {
            _transitionActive = true;
            _transitionOpening = (Visible && isPrimary);
            _transitionTimer = 0;
        }

        // Recorded after the check so the next call compares against this one.
        _wasVisible = Visible;
        _wasPrimary = isPrimary;
    }
}
