/*
 * Holds one character's editable data and fills in its defaults during Init: localisation IDs and
 * voice-over sound IDs are derived from InternalName, and five tinted flash animations are built
 * once from the character's colours and GameSettings. Palette stepping moves an animator's texture
 * ID forward or backward, skipping survival palettes whose crystal requirements the given hero has
 * not met. CharacterVORandomizer gathers the characters now in play, either from live actors or
 * from player infos, and picks one of their voice-over sound IDs at random. It reuses two scratch
 * lists, so each call overwrites the previous call's results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.Game.Actor;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.Game.Effects;
using Paris.System.Utilities;
using System.Xml.Serialization;

namespace Paris.Game.Data;

[ParisSerializable]
public class CharacterInfo : CharacterCommonInfo
{
    /// <summary>
    /// Built lazily in Init and exposed only through XmlIgnore getters, so these animations are
    /// never serialized and stay null until Init has run.
    /// </summary>
    private TintedFlashAnimation _infiniteNinjaPowerFlashAnimation;
    private TintedFlashAnimation _ninjaPowerGainFlashAnimation;
    private TintedFlashAnimation _superJumpFlashAnimation;
    private TintedFlashAnimation _reviveFlashAnimation;
    private TintedFlashAnimation _whirlwindFlashAnimation;

    [ActorPath] public string ActorTemplate { get; set; } = "";
    
    [Category("Internal")] public override string InternalName { get; set; } = "";

    [Category("Internal")] public string AnimationProjectName { get; set; } = "";
    
    [Category("Name")] public LocID ShortName { get; set; } = new();
    [Category("Name")] public LocID FullName { get; set; } = new();
    
    /// <summary>
    /// The default of 255 is the largest value a byte can hold.
    /// </summary>
    public byte ListPriority { get; set; } = 255; // For sorting in the lists
    public string UnlockCondition { get; set; } = "";
    
    public Color MenuColor { get; set; } = Color.Red;
    public Color MenuStarAColor { get; set; } = Color.Red;
    public Color MenuStarBColor { get; set; } = Color.Red;
    
    public DLCId DLCRequirement { get; set; } = new();

    [Category("Stats")] public int StatRange { get; set; }
    
    [Category("Stats")] public int StatSpeed { get; set; }
    
    [Category("Stats")] public int StatThrow { get; set; }

    // Sounds
    [Category("Sounds")] public SoundID SelectCharacterSound { get; set; } = new();
    [Category("Sounds")] public SoundID ShoulderThrowSound { get; set; } = new();
    [Category("Sounds")] public SoundID SwangAroundSound { get; set; } = new();
    [Category("Sounds")] public SoundID BittenSound { get; set; } = new();
    [Category("Sounds")] public SoundID GameOverSound { get; set; } = new();
    [Category("Sounds")] public SoundID CoopAttackSound { get; set; } = new();
    [Category("Sounds")] public SoundID CoopAttackReplySound { get; set; } = new();

    public Color SpecialFlashColor { get; set; } = Color.Blue;
    public Color SpecialTrailColor { get; set; } = Color.DarkBlue;

    public Color RadicalModeStartColor1 { get; set; } = new(64, 64, 225);
    public Color RadicalModeStartColor2 { get; set; } = new(32, 32, 179);
    public Color RadicalModeStartColor3 { get; set; } = new(16, 16, 139);
    public Color RadicalModeFlashBaseColor { get; set; } = new(64, 64, 225);
    
    public float RadicalModeFlashCycleDuration = 0.5f;
    public float RadicalModeFlashIntensity = 0.6f;
    
    public Color RadicalModeTrailColor1 { get; set; } = new(64, 64, 225);
    public Color RadicalModeTrailColor2 { get; set; } = new(32, 32, 179);
    public Color RadicalModeTrailColor3 { get; set; } = new(16, 16, 139);

    public string SuperJumpFXAnimation { get; set; } = "";       

    /// <summary>
    /// Derived on each read from MenuColor and never stored. The hue and value are kept and the
    /// saturation is scaled by 0.9 and truncated, so a saturation of 200 becomes 180.
    /// </summary>
    [XmlIgnore]
    public Color PlayerSpawnIDBaseColor
    {
        get
        {
            ColorHelper.ToHSV(MenuColor, out var h, out var s, out var v);
            return ColorHelper.FromHSV(h, (int) (s * 0.9f), v);
        }
    }
    
    /// <summary>
    /// Shifts the menu hue down by 32, cuts the saturation to 16 percent and forces the value to
    /// 255, so a saturation of 200 becomes (int)32.
    /// </summary>
    [XmlIgnore]
    public Color PlayerSpawnIDFlashColor
    {
        get
        {
            ColorHelper.ToHSV(MenuColor, out var h, out var s, out var v);
            return ColorHelper.FromHSV(h - 32, (int) (s * 0.16f), 255);
        }
    }
    
    [XmlIgnore]
    public TintedFlashAnimation InfiniteNinjaPowerFlash => _infiniteNinjaPowerFlashAnimation;
    
    [XmlIgnore]
    public TintedFlashAnimation SuperJumpFlash => _superJumpFlashAnimation;

    [XmlIgnore] public TintedFlashAnimation NinjaPowerGainFlash => _ninjaPowerGainFlashAnimation;

    [XmlIgnore]
    public TintedFlashAnimation ReviveFlash => _reviveFlashAnimation;

    [XmlIgnore]
    public TintedFlashAnimation WhirlwindFlash => _whirlwindFlashAnimation;
    
    [Category("Survival")]
    public int SurvivalPalette1 { get; set; }

    [Category("Survival")]
    public int SurvivalPalette2 { get; set; }
    
    [Category("Survival")]
    public int SurvivalPalette3 { get; set; }
    
    [Category("Survival")]
    public int SurvivalPalette4 { get; set; }

    [Category("Survival")]
    public int SurvivalPalette5 { get; set; }

    [Category("Internal")]
    public bool Disabled { get; set; }
    
    public enum PickupVO
    {
        None, 
        Pizza, 
        NinjaPower,
        SuperPizza,
        Sushi,
    }
    
    #region Constructors and Destructors

    public CharacterInfo() { }

    #endregion

    /// <summary>
    /// Each flash is built only while its field is null, so calling Init again keeps the existing
    /// animations. Sound IDs are filled before the name checks and flashes, and both steps depend
    /// on InternalName being set already.
    /// </summary>
    public override void Init()
    {
        base.Init();
        InitVOs();

        // An empty name falls back to an ID made from InternalName, so a character with the
        // internal name X gets chrShortX and chrX.
        if (ShortName.IsEmpty)
        {
            ShortName.ID = "chrShort" + InternalName;
        }
        if (FullName.IsEmpty)
        {
            FullName.ID = "chr" + InternalName;
        }

        if (_infiniteNinjaPowerFlashAnimation == null)
        {
            // The rainbow flash is sampled every 0.01 seconds. Ceiling rounds the frame count up
            // so the whole cycle is covered: an overall cycle of 1.005 gives 101 frames rather
            // than 100.
            var duration = 0.01f;
            var frames = (int) Math.Ceiling(GameSettings.Singleton.InfiniteNinjaPowerFlashOverallCycleDuration / duration);
            var colors = new Color[frames];
            for (var i = 0; i < frames; i++)
            {
                var time = i * duration;
                // The time within the hue cycle is mapped onto 0 to 360 degrees and added to the
                // base hue. With a hue cycle of 0.5 seconds, the frame at time 0.25 adds 180.
                var hue = GameSettings.Singleton.InfiniteNinjaPowerFlashHueBase + (int) ((time % GameSettings.Singleton.InfiniteNinjaPowerFlashHueCycleDuration) * 360f / GameSettings.Singleton.InfiniteNinjaPowerFlashHueCycleDuration);
                // The sine is remapped from -1..1 to 0..1 and then clamped between the configured
                // minimum and maximum alpha, so the alpha pulses once per alpha cycle but never
                // leaves that band.
                var alpha = ParisMath.Clamp(((float) Math.Sin(time / GameSettings.Singleton.InfiniteNinjaPowerFlashAlphaCycleDuration * MathF.PI * 2f) + 1f) / 2f, GameSettings.Singleton.InfiniteNinjaPowerFlashMinAlpha, GameSettings.Singleton.InfiniteNinjaPowerFlashMaxAlpha);
                var rgb = ColorHelper.FromHSV(hue, GameSettings.Singleton.InfiniteNinjaPowerFlashSaturation, GameSettings.Singleton.InfiniteNinjaPowerFlashValue);
                var adjusted = ColorHelper.AddRGB(rgb, GameSettings.Singleton.InfiniteNinjaPowerFlashColorAdjust);
                colors[i] = adjusted.WithAlpha(alpha);
            }
            _infiniteNinjaPowerFlashAnimation = new TintedFlashAnimation(TintedFlashMode.Flash, duration, colors);
        }

        if (_superJumpFlashAnimation == null)
        {
            // The super jump flash goes from the special colour up to near-white, back to the
            // special colour, and then fades to transparent. Its fade uses 16 steps and repeats as
            // many times as GameSettings specifies.
            _superJumpFlashAnimation = TintedFlashAnimation.CreateSmoothFlash(
                TintedFlashMode.Flash, 
                SpecialFlashColor, 
                Color.White.WithAlpha(0.9f),
                SpecialFlashColor, 
                Color.Transparent, 
                GameSettings.Singleton.SuperJumpFlashLightUpDuration, 
                8,
                GameSettings.Singleton.SuperJumpFlashDarkenDuration,
                8,
                0, 
                GameSettings.Singleton.SuperJumpFlashFadeDuration, 
                16, 
                GameSettings.Singleton.SuperJumpFlashFadeRepeats);
        }

        if (_ninjaPowerGainFlashAnimation == null)
        {
            // Same shape as the super jump flash but with its own durations, 8 fade steps and a
            // single fade pass.
            _ninjaPowerGainFlashAnimation = TintedFlashAnimation.CreateSmoothFlash(
                TintedFlashMode.Flash, 
                SpecialFlashColor, 
                Color.White.WithAlpha(0.9f),
                SpecialFlashColor, 
                Color.Transparent, 
                GameSettings.Singleton.NinjaPowerGainFlashLightupDuration, 
                8,
                GameSettings.Singleton.NinjaPowerGainFlashDarkenDuration,
                8,
                0, 
                GameSettings.Singleton.NinjaPowerGainFlashFadeDuration, 
                8, 
                1);
        }

        if (_reviveFlashAnimation == null)
        {
            _reviveFlashAnimation = TintedFlashAnimation.CreateSmoothFlash(
                TintedFlashMode.Flash, 
                SpecialFlashColor, 
                Color.White.WithAlpha(0.9f),
                SpecialFlashColor, 
                Color.Transparent, 
                GameSettings.Singleton.ReviveFlashLightupDuration, 
                8,
                GameSettings.Singleton.ReviveFlashDarkenDuration,
                8,
                0, 
                GameSettings.Singleton.ReviveFlashFadeDuration, 
                8, 
                1);
        }

        if (_whirlwindFlashAnimation == null)
        {
            // Unlike the other flashes, the whirlwind flash is a pulse of one colour: the special
            // flash colour shifted by an RGB adjustment from GameSettings.
            _whirlwindFlashAnimation = TintedFlashAnimation.CreatePulse(
                TintedFlashMode.Flash, 
                ColorHelper.AddRGB(SpecialFlashColor, GameSettings.Singleton.WhirlwindFlashColorAdjust), 
                GameSettings.Singleton.WhirlwindFlashFadeInDuration,
                GameSettings.Singleton.WhirlwindFlashFadeInHoldDuration, 
                GameSettings.Singleton.WhirlwindFlashFadeOutDuration,
                GameSettings.Singleton.WhirlwindFlashFadeOutHoldDuration,
                GameSettings.Singleton.WhirlwindPulseOpacityStepCount);
        }
    }

    /// <summary>
    /// Each call below fills a voice-over sound only when it is still empty, so sounds set in the
    /// data are kept.
    /// </summary>
    public void InitVOs()
    {
        SetVO(SelectCharacterSound, "Selected");
        SetVO(TauntSound, "Taunt");
        SetVO(ShoulderThrowSound, "ShoulderThrow");
        SetVO(FallInManholeSound, "FallingIntoManhole");
        SetVO(KOSound, "KO");
        SetVO(GameOverSound, "GameOver");
        SetVO(LevelIntroSound, "LevelIntro");
        SetVO(CoopAttackSound, "CoopAttack");
        SetVO(CoopAttackReplySound, "CoopAttackReply");
        SetVO(SpawnSound, "Spawn");
        SetVO(ComboFinisherSound, "ComboFinisher");
        SetVO(RevivingSound, "Reviving");
        SetVO(NinjaPowerDepletedSound, "NinjaPowerDepleted");
        SetVO(SwangAroundSound, "SwangAround");
        SetVO(BittenSound, "Bitten");
        SetVO(VictorySound, "Victory");
        SetVO(KnockDown, "KDown");
        SetVO(ActivateTrap, "ActivateTrap");    
    }

    /// <summary>
    /// Builds a path such as VO\X\Taunt and assigns it only when the audio manager reports an index
    /// of 0 or more for it. A voice-over with no matching entry leaves the sound empty instead of
    /// pointing at a missing name.
    /// </summary>
    private void SetVO(SoundID snd, string voName)
    {
        if (snd.IsEmpty)
        {
            var id = "VO\\" + InternalName + "\\" + voName;
            if (AudioManager.Singleton.GetSFXIDByName(id) >= 0)
            {
                snd.ID = id;
            }
        }
    }
    
    /// <summary>
    /// Steps the texture ID forward until IsValidPalette accepts it. If the incremented ID reads
    /// back as 0, the method sets AnimationTextureIDMin and returns at once, without checking that
    /// palette.
    /// </summary>
    public void ApplyNextValidPalette(AnimatedObject2d animator, HeroInfo hero)
    {
        do
        {
            if (++animator.CurrentAnimationTextureID == 0)
            {
                animator.CurrentAnimationTextureID = animator.AnimationTextureIDMin;
                return;
            }
        } while (!IsValidPalette(animator.CurrentAnimationTextureID, hero));
    }
    
    /// <summary>
    /// Steps the texture ID backward and wraps from the minimum to the maximum. The loop also stops
    /// once it reaches the minimum, even when that palette is not valid, so it ends after at most
    /// one full pass.
    /// </summary>
    public void ApplyPrevValidPalette(AnimatedObject2d animator, HeroInfo hero)
    {
        do
        {
            if (animator.CurrentAnimationTextureID > animator.AnimationTextureIDMin)
            {
                animator.CurrentAnimationTextureID--;
            }
            else
            {
                animator.CurrentAnimationTextureID = animator.AnimationTextureIDMax;
            }
        } while (animator.CurrentAnimationTextureID != animator.AnimationTextureIDMin && !IsValidPalette(animator.CurrentAnimationTextureID, hero));
    }
    
    /// <summary>
    /// With no hero, every palette counts as valid. Texture 0 is always valid, so survival palette
    /// fields left at 0 never lock anything.
    /// </summary>
    private bool IsValidPalette(int textureID, HeroInfo hero)
    {
        if (hero == null || textureID == 0)
        {
            return true;
        }

        // Palettes 1 to 3 each need two specific crystal slots to be above zero: slots 0 and 1, 2
        // and 3, and 4 and 5. The checks run in order, so if two palette fields hold the same ID,
        // the first match decides.
        if (textureID == SurvivalPalette1)
        {
            return hero.SurvivalCrystals[0] > 0 && hero.SurvivalCrystals[1] > 0;
        }
        
        if (textureID == SurvivalPalette2)
        {
            return hero.SurvivalCrystals[2] > 0 && hero.SurvivalCrystals[3] > 0;
        }
        
        if (textureID == SurvivalPalette3)
        {
            return hero.SurvivalCrystals[4] > 0 && hero.SurvivalCrystals[5] > 0;
        }
        
        if (textureID == SurvivalPalette4)
        {
            // Palettes 4 and 5 instead compare the hero's total crystal count with the requirement
            // of the palette-unlock power level whose Amount matches. If no such level exists, the
            // assert fires and the method falls through to return true.
            var powerLevel = SurvivalPowerLevelList.Singleton.Items.Find(x => x.Type == SurvivalPowerLevelUnlockType.PaletteUnlock && x.Amount == 4);
            Assert.Throw(powerLevel != null, "No valid power level for palette 4.");
            if (powerLevel != null)
            {
                return hero.GetSurvivalCrystalTotal() >= powerLevel.CrystalRequirement;
            }
        }
        else if (textureID == SurvivalPalette5)
        {
            var powerLevel = SurvivalPowerLevelList.Singleton.Items.Find(x => x.Type == SurvivalPowerLevelUnlockType.PaletteUnlock && x.Amount == 5);
            Assert.Throw(powerLevel != null, "No valid power level for palette 5.");
            if (powerLevel != null)
            {
                return hero.GetSurvivalCrystalTotal() >= powerLevel.CrystalRequirement;
            }
        }

        // Any texture ID that matches none of the survival palettes is a normal palette and is
        // always allowed.
        return true;
    }
}

/// <summary>
/// Pairs one sound with the character who must be in play for that sound to be chosen by the list
/// overload of GetRandomSoundID.
/// </summary>
[ParisSerializable]
public class CharacterVOInfo
{
    public SoundID Sound { get; set; } = new();
    public CharacterID Character { get; set; } = new();
    public CharacterVOInfo()
    {
        
    }
}

public class CharacterVORandomizer
{
    private static CharacterVORandomizer _singleton;
    /// <summary>
    /// Created on first access and then shared for the rest of the run.
    /// </summary>
    public static CharacterVORandomizer Singleton
    {
        get
        {
            if (_singleton == null)
            {
                _singleton = new CharacterVORandomizer();
            }
            return _singleton;
        }
    }
    
    public void Reset()
    {
        _tempCharacters.Clear();
        _tempSoundIDs.Clear();
    }
    
    /// <summary>
    /// Refills and returns the shared _tempCharacters list, not a copy. A null expectedCharacter
    /// accepts every character; otherwise only that one is kept. Two players using the same
    /// character add it twice, which gives that character's sounds more entries to be picked from.
    /// </summary>
    private List<CharacterInfo> GetAvailableCharacters(bool needsToBeAlive, CharacterInfo expectedCharacter)
    {
        _tempCharacters.Clear();
        // In the alive case, only active player actors that are not knocked out count. The other
        // branch reads every player info, whatever state its actor is in.
        if (needsToBeAlive)
        {
            // get characters from players' actor instances
            foreach (var player in Scene2d.Active.Players.Values)
            {
                var playerActor = (Player) player;
                if (playerActor is { Active: true, IsKO: false })
                {
                    var info = playerActor.CharacterInfo;
                    if (info != null)
                    {
                        if (info == null || expectedCharacter == null || (info == expectedCharacter))
                        {
                            _tempCharacters.Add(info);
                        }
                    }
                }
            }
        }
        else
        {
            // get characters from player infos
            foreach (var playerInfo in PlayerManager.Singleton.Players)
            {
                if (playerInfo != null)
                {
                    var info = CharacterManager.Singleton.GetCharacterInfo(playerInfo.PlayerID);
                    if (info != null)
                    {
                        if (info == null || expectedCharacter == null || (info == expectedCharacter))
                        {
                            _tempCharacters.Add(info);
                        }
                    }
                }
            }
        }

        return _tempCharacters;
    }

    /// <summary>
    /// Uses the same VO path format as SetVO and returns the audio manager's index, which is
    /// negative when the name is unknown.
    /// </summary>
    private int GetSoundID(CharacterInfo character, string vo)
    {
        var id = "VO\\" + character.InternalName + "\\" + vo;
        return AudioManager.Singleton.GetSFXIDByName(id);
    }

    /// <summary>
    /// Collects the named voice-over from each available character that has one and picks one at
    /// random. It returns -1 when no character has a matching sound.
    /// </summary>
    public int GetRandomSoundID(string vo, bool needsToBeAlive, CharacterInfo expectedCharacter = null)
    {
        GetAvailableCharacters(needsToBeAlive, expectedCharacter);
        _tempSoundIDs.Clear();
        foreach (var character in _tempCharacters)
        {
            var result = GetSoundID(character, vo);
            if (result >= 0)
            {
                _tempSoundIDs.Add(result);
            }
        }
        
        return (_tempSoundIDs.Count > 0) ? _tempSoundIDs[ParisMath.GetRandom(0, _tempSoundIDs.Count - 1)] : -1;
    }
    
    /// <summary>
    /// Ignores any expected character and keeps a listed sound only if its character is in play and
    /// its index is 0 or more. The same -1 result applies when nothing qualifies.
    /// </summary>
    public int GetRandomSoundID(List<CharacterVOInfo> sounds, bool needsToBeAlive)
    {
        GetAvailableCharacters(needsToBeAlive, null);
        _tempSoundIDs.Clear();
        foreach (var vo in sounds)
        {

            if (_tempCharacters.Contains(vo.Character.GetCharacter()))
            {
                var result = vo.Sound.GetIndex();
                if (result >= 0)
                {
                    _tempSoundIDs.Add(result);
                }
            }
        }
        
        return (_tempSoundIDs.Count > 0) ? _tempSoundIDs[ParisMath.GetRandom(0, _tempSoundIDs.Count - 1)] : -1;
    }

    /// <summary>
    /// These scratch lists are shared by every call, so a list returned by GetAvailableCharacters
    /// is only valid until the next call or Reset.
    /// </summary>
    private List<CharacterInfo> _tempCharacters = new();
    private List<int> _tempSoundIDs = new();
}
