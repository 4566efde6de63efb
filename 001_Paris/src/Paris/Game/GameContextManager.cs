/*
 * Runs the game's context switching, per-frame update and loading screen on top of the engine's
 * ContextManager. Init loads the flash, outline, CRT and VCR shaders. Outside the editor it also
 * builds the multiplayer dash, the purchase menu, the title card and the loading overlay, so Init
 * must run before Tick or any render call. SwitchToContext fills in the title card for the stage
 * or survival dimension being entered, or reloads language packs when returning to the title.
 * While loading, Tick steps the card through fade-in, jingle, voice-over and countdown to
 * fade-out, and the DelayLoadingEnd and DelayGameSync overrides keep loading open until the card
 * has faded out. RenderLoading draws the card and the waiting-for-players overlay, and
 * ApplyDisplayFilter maps filter numbers to the CRT or VCR shader.
 */
using CalteRia.System.Localisation;
using System;
using System.Collections.Generic;
using System.Linq;
using Paris;
using Paris.Game;
using CalteRia;
using Paris.Game.Actor;
using CalteRia.Context;
using Paris.Game.Menu;
using Paris.Game.Menu.Control;
using CalteRia.System;
using Paris.Game.System;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;
using CalteRia.Graphics.Font;
using CalteRia.System.AssetPacks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Data;
using Paris.Game.Data;

using static CalteRia.Graphics.Particle;
using Paris.System.Utilities;
using Paris.Game.Effects;
using CalteRia.Scene;
using CalteRia.System.Helper;
using Microsoft.Xna.Framework.Audio;
using CalteRia.Audio;
using Microsoft.Xna.Framework.Media;
using CalteRia.System.Networking;

namespace Paris.Game
{
	public class GameContextManager : ContextManager
	{
		#region private-data
		/// <summary>
		/// Set by SwitchToContext when a card was prepared; Tick, RenderLoading and both delay
		/// overrides read it.
		/// </summary>
		private bool _showTitleCardDuringLoading = false;
		/// <summary>
		/// Seconds after the card is fully shown before the stage's title-card VO plays; zero or
		/// below means no VO is pending.
		/// </summary>
		private float _delayVO = -1;
		private bool _playedJingle = false;

		private GameMenu _titleCard = null;

		/// <summary>
		/// Indexed by episode number minus one, so episode 1 uses the first entry and episode 16
		/// the last.
		/// </summary>
		private string[] _titleCardLocation = new string[]
		{
			"lvlLocationChannelSix",
			"lvlLocationStreets",
			"lvlLocationBroadway",
			"lvlLocationCentralPark",
			"lvlLocationSewers",
			"lvlLocationCrystalPalace",
			"lvlLocationRooftops",
			"lvlLocationSkyline",
			"lvlLocationConeyIsland",
			"lvlLocationSiliconAlley",
			"lvlLocationMuseum",
			"lvlLocationLab",
			"lvlLocationBalaraphon",
			"lvlLocationAsteroid",
			"lvlLocationHideout",
			"lvlLocationTimeSquare"
		};
		/// <summary>
		/// Seconds the card must stay fully shown before Tick may start the fade-out; it only
		/// counts down while the fade is FadedIn.
		/// </summary>
		private float _songPlayingTimer;

		FadeFX _titleCardFade = new ColorFadeFX();
		MenuTitleHeader _episodeName = null;
		FloatTextControl _episodeNumber = null;
		MenuTextControl _titleCardChallengeTitle = null;
		DialogControl _titleCardChallengeTemplate1 = null;
		DialogControl _titleCardChallengeTemplate2 = null;
		MenuTextControl _episodeLocationTitle = null;
		MenuTextControl _episodeLocationName = null;

		VirtualButtonRenderer _virtualButtonRender = null;

		GameMenu _loadingOverlay = null;
		MenuObject _waitingForPlayers = null;
		#endregion

		public PaletteFlashShader PaletteFlashShader => _paletteFlashShader;

		public TintedFlashShader TintedFlashShader => _tintedFlashShader;

		public VirtualButtonRenderer VirtualButtonRender => _virtualButtonRender;

		public IndexedTintedFlashShader IndexedTintedFlashShader => _indexedTintedFlashShader;

		public OutlineShader OutlineShader => _outlineShader;

		/// <summary>
		/// Valid only when the engine's registered ContextManager is this class; otherwise the cast
		/// throws InvalidCastException.
		/// </summary>
		new public static GameContextManager Singleton => (GameContextManager)ContextManager.Singleton;

		#region new-data
		private const string PALETTE_FLASH_SHADER_PATH = "Shaders\\PaletteFlashEffect";
		private const string TINTED_FLASH_SHADER_PATH = "Shaders\\TintedFlashEffect";
		private const string INDEXED_TINTED_FLASH_SHADER_PATH = "Shaders\\IndexedTintedFlashEffect";
		private const string OUTLINE_SHADER_PATH = "Shaders\\OutlineEffect";
		private PaletteFlashShader _paletteFlashShader = null;
		private TintedFlashShader _tintedFlashShader = null;
		private IndexedTintedFlashShader _indexedTintedFlashShader = null;
		private OutlineShader _outlineShader = null;

		private const string CRT_SHADER_PATH = "Shaders\\CRTFilterEffect";
		private CRTShader _crtShader = null;
		private CRTShaderData _crtShaderData = null;

		private const string VCR_SHADER_PATH = "Shaders\\VCRFilterEffect";
		private VCRShader _vcrShader = null;
		private VCRShaderData _vcrShaderData = null;

		private global::Paris.Game.Menu.MultiplayerDash _multiDash = null;
		public MultiplayerDash MultiDash => _multiDash;

		private global::Paris.Game.Menu.BuyIAP _buyIAPMenu = null;
		public BuyIAP BuyIAPMenu => _buyIAPMenu;

		/// <summary>
		/// While a title card is shown, loading cannot end and game sync is held back until its
		/// fade reaches FadedOut.
		/// </summary>
		protected override bool DelayLoadingEnd => base.DelayLoadingEnd || (_showTitleCardDuringLoading && (_titleCardFade.Fadestate != FadeState.FadedOut));
		protected override bool DelayGameSync => base.DelayGameSync || (_showTitleCardDuringLoading && (_titleCardFade.Fadestate != FadeState.FadedOut));
        #endregion

        public GameContextManager(Microsoft.Xna.Framework.Game game) : base(game)
        {
        }
        public GameContextManager(IServiceProvider services)	: base(services)
        {
        }

        public override void Init()
        {
            base.Init();

            _paletteFlashShader = new PaletteFlashShader(PALETTE_FLASH_SHADER_PATH);
            _paletteFlashShader.Load();

            _tintedFlashShader = new TintedFlashShader(TINTED_FLASH_SHADER_PATH);
            _tintedFlashShader.Load();

            _indexedTintedFlashShader = new IndexedTintedFlashShader(INDEXED_TINTED_FLASH_SHADER_PATH);
            _indexedTintedFlashShader.Load();

            _outlineShader = new OutlineShader(OUTLINE_SHADER_PATH);
            _outlineShader.Load();

            _virtualButtonRender = new VirtualButtonRenderer();
            _virtualButtonRender.Init();

            _crtShader = new CRTShader(CRT_SHADER_PATH);
            _crtShader.Load();
            _crtShaderData = _crtShader.CreateData();

            _vcrShader = new VCRShader(VCR_SHADER_PATH);
            _vcrShader.Load();
            _vcrShaderData = _vcrShader.CreateData();

            // The editor builds none of these menus, so every later use of them is guarded by the
            // same EditorMode check.
            if (!EditorMode)
			{
                _multiDash = new MultiplayerDash();
                _multiDash.Init();
                _multiDash.Reset();

                _buyIAPMenu = new BuyIAP();
                _buyIAPMenu.Init();
                _buyIAPMenu.Reset();

                _titleCard = LoadContent<GameMenu>("Menu\\Project\\TitleCard");
				_titleCard.Init();
				_titleCard.Reset();

				// Cached so SwitchToContext can rewrite the card's texts without searching the
				// menu on each switch.
				_episodeName = (MenuTitleHeader)_titleCard.GetMenuObjectByName("EpisodeTitle");
				_episodeNumber = (FloatTextControl)_titleCard.GetMenuObjectByName("EpisodeNumber");
				_episodeLocationTitle = (MenuTextControl)_titleCard.GetMenuObjectByName("Location");
				_episodeLocationName = (MenuTextControl)_titleCard.GetMenuObjectByName("LocationName");
				_titleCardChallengeTitle = (MenuTextControl)_titleCard.GetMenuObjectByName("ChallengesTitle");
				_titleCardChallengeTemplate1 = (DialogControl)_titleCard.GetMenuObjectByName("ChallengeTemplate1");
				_titleCardChallengeTemplate2 = (DialogControl)_titleCard.GetMenuObjectByName("ChallengeTemplate2");

				_loadingOverlay = LoadContent<GameMenu>("Menu\\Project\\LoadingOverlay");
				_loadingOverlay.Init();
				_loadingOverlay.Reset();

				_waitingForPlayers = _loadingOverlay.GetMenuObjectByName("WaitingForPlayers");

                if (_popup != null)
                {
                    _popup.SetButtonDisplayFont(new FontID("NutshellNewsOutline"));
                    _popup.SetButtonDisplayIconAnimationPath("2d\\Animations\\Menu\\Common\\Icons\\Icons");
                    _popup.SetButtonDisplayIcon(MenuButtons.Accept, "OkWhite");
                    _popup.SetButtonDisplayIcon(MenuButtons.Back, "BackWhite");
                    _popup.SetupButtonDisplayText(Color.White, GameColors.ButtonDisplayOutlineColor, CalteRia.Menu.TextCase.Uppercase);
                }
            }

        }

        /// <summary>
        /// Every switch first resets the card state, so a context without a card never shows an
        /// earlier card or replays its jingle.
        /// </summary>
        public override void SwitchToContext(string newContext, bool add = false)
		{
			AudioManager.Singleton.ClearPreloadedMusic();
			_songPlayingTimer = 0;

			_showTitleCardDuringLoading = false;
			_delayVO = 0;
			_playedJingle = false;

			if (!EditorMode)
			{
				// The flag check lets a pending language-pack reload run even when the target is
				// not a stage or survival context.
				if (newContext.StartsWith("Paris.Game.System.Stage") || newContext.StartsWith("Paris.Game.System.Survival") || GameInfo.Singleton.ReloadAssetPacksOnReturnToTitle)
				{
					Type contextType = Helpers.GetType(newContext);
					// The language pack is enabled for content and sound, and the voice-over
					// language pack for voice. The flag is then cleared, so this runs once per
					// request.
					if (GameInfo.Singleton.ReloadAssetPacksOnReturnToTitle && (contextType == typeof(LogoScreen) || contextType == typeof(MainMenu)))
					{
						// reload language packs to ensure locdata is loaded properly
						AssetPackManager.Singleton.DisableActiveLanguagePacks();
						AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageCodeName), AssetPackEnableFlags.Content | AssetPackEnableFlags.Sound);
						AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.VoiceOverLanguageName), AssetPackEnableFlags.Voice);
						GameInfo.Singleton.ReloadAssetPacksOnReturnToTitle = false;
					}
					else if (contextType == typeof(Stage))
					{
						// Only "Header" is kept; the stage-specific object found below is then
						// made visible again.
						foreach (var m in _titleCard.ObjectList)
						{
							if (m.Name != "Header")
								m.Visible = false;
						}
						var stage = GameInfo.Singleton.CurrentStageData;
						Assert.Throw(stage != null, "Started a Stage without setting the CurrentStageData first.");
						if (stage != null)
						{
							bool enabled = false;
							foreach (var m in _titleCard.ObjectList)
							{
								// Object names drop their underscore before the compare, so the
								// object "Stage_3" matches a stage named "Stage3".
								if (stage.Name == m.Name.Replace("_",""))
								{
									OutroCard.LevelID = stage.Name;
									m.Visible = true;
									enabled = true;

									// For "Stage_3" this gives "3", so the title becomes
									// lvlEpisodeName3 and the location comes from
									// _titleCardLocation[2]. The text after "Stage_" must parse as
									// an integer, or Convert.ToInt32 throws.
									string episodeIndexStr = m.Name.Replace("Stage_", "");
									int episodeIndex = Convert.ToInt32(episodeIndexStr);
									_episodeName.Title.ID = "lvlEpisodeName" + episodeIndexStr;
									_episodeNumber.FormatLocID = new CalteRia.System.Localisation.LocID("lvlEpisodeNumber");
									_episodeNumber.Value = episodeIndex;
									_episodeNumber.Visible = true;

									_episodeLocationName.Text.ID = _titleCardLocation[episodeIndex - 1];
									_episodeLocationTitle.Text = new CalteRia.System.Localisation.LocID("lvlLocation");
								}
							}
							// If no menu object matched the stage, no card is shown and loading
							// runs without the title-card delay.
							_showTitleCardDuringLoading = enabled;
							if (_showTitleCardDuringLoading)
							{
								// The card stays fully shown for at least 6 seconds, and the VO
								// starts 1 second after it is fully shown.
								_songPlayingTimer = 6;
								_delayVO = 1.0f;
								_titleCardFade.StopFade(0.5f);

								// Both tracks are preloaded at zero volume; Tick later plays the
								// title-card music, and the preload list is cleared on the next
								// switch.
								AudioManager.Singleton.PreloadMusic("MISC_Title_Card", "", 0f);
								AudioManager.Singleton.PreloadMusic("MISC_Outro", "", 0f);
							}


							if (GameInfo.Singleton.CurrentStageData != null)
							{
								GameInfo.Singleton.CurrentStageData.Init();
							}

							if (GameSettings.Singleton.ShowChallengesOnTitleCard)
							{
								List<string> challengeTitles = GameInfo.Singleton.CurrentStageData.GetChallengeTitles().ToList();
								if (challengeTitles != null && challengeTitles.Count > 0)
								{
									_titleCardChallengeTitle.Visible = true;
									float yPos = _titleCardChallengeTemplate1.Position.Y;
									// The entries of an earlier card go first.
									_titleCardChallengeTitle.Children.RemoveAll(c => c is DialogControl);
									// Each challenge gets a fresh DialogControl that copies width,
									// line offset and X from the first template and is stacked
									// downward from its Y.
									for (int i = 0; i < challengeTitles.Count; ++i)
									{
										DialogControl dialogControl = new DialogControl();
										dialogControl.OverrideString = challengeTitles[i];
										dialogControl.BoxSize = new Vector2(_titleCardChallengeTemplate1.BoxSize.X, dialogControl.BoxSize.Y);
										dialogControl.IsInteractive = false;
										dialogControl.LineOffset = _titleCardChallengeTemplate1.LineOffset;
										dialogControl.Position = new Vector3(_titleCardChallengeTemplate1.Position.X, yPos, 0);

										float lineHeight = Renderer.Singleton.MeasureString(dialogControl.TextFont.GetFontIndex(), challengeTitles[i]).Y;
										// The gap between entries is the space between the first
										// template's bottom and the second template's top. With
										// template 1 at Y 100 and height 40, template 2 at Y 150,
										// and a two-line entry of 20-pixel lines with a
										// LineOffset.Y of 4, the next entry starts at 100 + 10 +
										// 44 = 154.
										yPos += _titleCardChallengeTemplate2.Position.Y - (_titleCardChallengeTemplate1.Position.Y + _titleCardChallengeTemplate1.BoxSize.Y);
										yPos += dialogControl.Dlg.LineCount * lineHeight + (dialogControl.Dlg.LineCount - 1) * dialogControl.LineOffset.Y;

										_titleCardChallengeTitle.AddChild(dialogControl);
									}
								}
							}
						}
					}
					else if (GameInfo.Singleton.GameMode == GameMode.Survival &&
						GameInfo.Singleton.SurvivalInfo.CurrentDimension != null &&
						contextType == typeof(global::Paris.Game.System.SurvivalContext))
					{
						// The survival card sets no song timer or VO delay; both stay at 0. Tick
						// therefore starts the fade-out as soon as loading reaches DelayEnd with
						// the card fully shown, and no VO plays.
						foreach (var m in _titleCard.ObjectList)
						{
							if (m.Name != "Header")
								m.Visible = false;
						}

                        // An object is shown only if the card has one named after the current
                        // dimension; the texts are replaced either way.
                        MenuObject dimension = _titleCard.GetMenuObjectByName("SurvivalDimension" + GameInfo.Singleton.SurvivalInfo.CurrentDimension.Name);

						if (dimension != null)
							dimension.Visible = true;

						_episodeName.Title = new CalteRia.System.Localisation.LocID("mnuSurvivalLoadingTravel");
						_episodeNumber.Visible = false;
						_episodeLocationTitle.Text = new CalteRia.System.Localisation.LocID("mnuSurvivalDimension");
						_episodeLocationName.Text = new CalteRia.System.Localisation.LocID("mnuDimension" + GameInfo.Singleton.SurvivalInfo.CurrentDimension.Name);

						_titleCardFade.StopFade(0.5f);
						_showTitleCardDuringLoading = true;
					}
				}
			}

			// Tutorial mode is set only by the target name containing "HowToPlay", and always
			// cleared in the editor.
			if (!EditorMode && newContext.Contains("HowToPlay"))
				ContextManager.Singleton.IsInTutorial = true;
			else
				ContextManager.Singleton.IsInTutorial = false;

			// Called last so the base switch and its loading already see the card flags set above.
			base.SwitchToContext(newContext, add);
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);

			if (_virtualButtonRender != null)
				_virtualButtonRender.Tick(deltaTime);

			if (_loadingOverlay != null)
				_loadingOverlay.Tick(deltaTime);

			if (Loading && _showTitleCardDuringLoading)
			{
				_titleCardFade.Tick(deltaTime);
				// The fade-out starts only when all three hold: loading is waiting in DelayEnd,
				// the card is fully shown, and the song timer has run out. Its finish then
				// releases DelayLoadingEnd.
				if (_loadingState == LoadingState.DelayEnd &&
					_titleCardFade.Fadestate == FadeState.FadedIn &&
					_songPlayingTimer <= 0)
				{
					_titleCardFade.StartFade(0.5f);
				}

				_titleCard.Tick(deltaTime);

				if (_titleCardFade.Fadestate == FadeState.FadedIn)
				{
					// The jingle plays once per switch, because _playedJingle is reset only in
					// SwitchToContext.
					if (!_playedJingle)
					{
						_playedJingle = true;
						AudioManager.Singleton.PlayMusic("MISC_Title_Card", "");
					}

					// The VO plays on the tick where the delay crosses zero. It needs
					// CurrentStageData, so a survival card never plays one.
					if (_delayVO > 0)
					{
						_delayVO -= deltaTime;
						if (_delayVO <= 0)
						{
							if (GameInfo.Singleton.CurrentStageData != null)
								AudioManager.Singleton.PlaySound(GameInfo.Singleton.CurrentStageData.TitleCardVO);
						}
					}

					if (_songPlayingTimer > 0)
						_songPlayingTimer -= deltaTime;
				}
			}

			if (!EditorMode)
			{
				// Not null-checked because Init creates both menus whenever EditorMode is false.
				_multiDash.Tick(deltaTime);

				_buyIAPMenu.Tick(deltaTime);
            }
        }

		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);

			// Messages reach the dash after the base class has handled them, and only once the
			// dash exists.
			if (_multiDash != null)
				_multiDash.ProcessMessage(sender, messageType, param);
		}

		/// <summary>
		/// A byte ID within range indexes the current Stage's scene list; any other ID or context
		/// falls back to the base lookup.
		/// </summary>
		public override Scene2d GetSceneByID(byte id)
		{
			var ctx = CurrentContext as global::Paris.Game.System.Stage;

			// Note: This needs to be able to access scenes on both active or unloaded stages.
			if (ctx != null && id < ctx.Scenes.Count)
			{
				return ctx.Scenes[id];
			}

			return base.GetSceneByID(id);
		}

		protected override void RenderBehindFade()
		{
			if (!EditorMode)
			{
				// Drawn before the base call, so both menus sit behind the screen fade.
				_multiDash.Render();

				_buyIAPMenu.Render();
            }

            base.RenderBehindFade();
		}

		protected override void RenderUI()
		{
			// The active scene's HUD draws its over-fade layer before the rest of the UI; either
			// may be absent.
			if (!EditorMode)
				CalteRia.Scene.Scene2d.Active?.HUD?.RenderOverFade();
			base.RenderUI();
		}

		protected override void RenderLoading()
		{
			base.RenderLoading();

			if (_showTitleCardDuringLoading)
			{
				// The card is drawn first and its fade over it, so the fade hides the card while
				// it is fading.
				_titleCard.Render();

				_titleCardFade.Render(Vector2.Zero, EngineSettings.Singleton.GameResolution);
			}

			// The editor has no loading overlay.
			if (EditorMode)
				return;

			// "Waiting for players" shows only in DelayEnd while someone is not ready and sync is
			// not held, so not while a title card is still fading out.
			_waitingForPlayers.Visible = State == LoadingState.DelayEnd &&
				NetworkManager.Singleton.EveryoneReadyToPlay == false &&
				DelayGameSync == false;

			_loadingOverlay.Render();
		}

		/// <summary>
		/// Filter 1 is the CRT shader with warp off, 2 the same shader with warp on, 3 the VCR
		/// shader; any other number goes to the base class. A filter whose shader failed to load
		/// leaves the current shader unchanged.
		/// </summary>
		public override void ApplyDisplayFilter(int filterID)
		{
			switch (filterID)
			{
				case 1:
					if (_crtShader != null)
					{
						DisplayShader = _crtShader;
						DisplayShaderData = _crtShaderData;
						_crtShaderData.WarpEnabled = false;
					}
					break;
				case 2:
					if (_crtShader != null)
					{
						DisplayShader = _crtShader;
						DisplayShaderData = _crtShaderData;
						_crtShaderData.WarpEnabled = true;
					}
					break;
				case 3:
					if (_vcrShader != null)
					{
						DisplayShader = _vcrShader;
						DisplayShaderData = _vcrShaderData;
					}
					break;
				default:
					base.ApplyDisplayFilter(filterID);
					break;
			}
		}
	}
}
